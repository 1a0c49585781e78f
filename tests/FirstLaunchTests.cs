/*
 * Drives a first launch and a later one through the host's commands. The splash shows at 1.2 s and
 * gives way to the language picker by 3.2 s. Choosing French saves language id 2, so the next
 * launch skips the picker.
 */
using UnityEngine;
using Xunit;

namespace Tests
{
    public class FirstLaunchTests : GameTest
    {
        [Fact]
        public void FirstLaunchShowsTheSplashThenThePicker()
        {
            Run("wait 1.2");
            Assert.True(Visible("Splash"));
            Assert.False(Visible("LanguagePicker"));

            Run("wait 2");
            Assert.False(Visible("Splash"));
            Assert.Contains("[button] FrenchBtn", Run("show"));
        }

        [Fact]
        public void FrenchIsSavedAndOpensTheLoginSceneThenLaterLaunchesSkipThePicker()
        {
            Run("wait 3", "click FrenchBtn");
            Assert.Equal(2, PlayerPrefs.GetInt("LangId"));
            Assert.Equal("01_LoginScene", Engine.ActiveScene);
            Assert.Equal("Blancs", LocalizationManager.Instance.GetWord("white"));

            // Launch keeps the same prefs file, so the saved id is read again.
            Launch();
            Run("wait 1.2");
            Assert.False(Visible("LanguagePicker"));
            Run("wait 2");
            Assert.Equal("01_LoginScene", Engine.ActiveScene);
            Assert.Equal("FR", LocalizationManager.Instance.GetLang());
            NoScriptErrors();
        }
    }
}
