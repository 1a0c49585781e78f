/*
 * Waits one second and then branches on the stored language id: with none stored, it shows the
 * splash element for 1.8 seconds and then the language picker; otherwise it shows the splash and
 * loads the login scene. Each language button stores its id (1 or 2), sets the localization
 * language and loads the login scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DoozyUI;
using UnityEngine.SceneManagement;

public class FirstTimeLoginManager : MonoBehaviour
{
    [Space]
    public UIElement slashElement;
    public UIElement SelectLanguageElemnt;

    // Use this for initialization
    IEnumerator Start()
    {
        yield return new WaitForSecondsRealtime(1f);

        // GetInt returns 0 for a missing key, so only a first launch, before any language is
        // chosen, takes this branch.
        if (PlayerPrefs.GetInt("LangId") == 0)
        {
            slashElement.Show(false);
            yield return new WaitForSecondsRealtime(1.8f);

            slashElement.Hide(true);

            SelectLanguageElemnt.Show(false);
        }
        else
        {
            SelectLanguageElemnt.Hide(true);

            slashElement.Show(false);
            yield return new WaitForSecondsRealtime(1.8f);
            SceneManager.LoadScene("01_LoginScene");
        }
       
    }

    static void NewMenuOption()
    {
        PlayerPrefs.DeleteAll();
    }

    public void SetLanguageToEnglish()
    {
        PlayerPrefs.SetInt("LangId", 1);
        LocalizationManager.Instance.SetLang("EN");

        SceneManager.LoadScene("01_LoginScene");
    }

    public void SetLanguageToFrensh()
    {
        PlayerPrefs.SetInt("LangId", 2);
        LocalizationManager.Instance.SetLang("FR");

        SceneManager.LoadScene("01_LoginScene");
    }
}
