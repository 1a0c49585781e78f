/*
 * Builds scene 0 by adding the localization and first-login managers, then giving the manager its
 * splash and language panels, both created hidden under one canvas.
 */
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>Scene 0: the splash, and the language picker on the first launch.</summary>
        private static void FirstLaunchScene()
        {
            Ui.Script<LocalizationManager>("LocalizationManager");
            var manager = Ui.Script<FirstTimeLoginManager>("FirstTimeLoginManager");

            Transform canvas = Ui.Obj("Canvas").transform;
            manager.slashElement = Ui.Panel("Splash", canvas, false);
            Ui.Image("SplashLogo", manager.slashElement.transform, "splash_logo");

            manager.SelectLanguageElemnt = Ui.Panel("LanguagePicker", canvas, false);
            Transform picker = manager.SelectLanguageElemnt.transform;
            Ui.Label("LanguagePickerTitle", picker, "selectLanguage");
            // Each button calls a language setter on the manager instance created above, and its
            // last argument is the shown caption.
            Ui.Button("EnglishBtn", picker, manager, m => m.SetLanguageToEnglish(), "English");
            Ui.Button("FrenchBtn", picker, manager, m => m.SetLanguageToFrensh(), "Français");
        }
    }
}
