/*
 * Fills the assigned Text once, in Start, with the localized word for key.
 */
using UnityEngine;
using UnityEngine.UI;

public class LanguageChanger : MonoBehaviour
{
    public string key;
    public Text text_txt;

    private void Start()
    {
        text_txt.text = LocalizationManager.Instance.GetWord(key);
    }
}
