using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Gives the words of the chosen language ("EN" or "FR") from Resources/Localization. Only the
/// first instance is kept across scene loads. The language saved as LangId (1 English, 2 French)
/// is restored when it wakes.
/// </summary>
public class LocalizationManager : MonoBehaviour
{
    public static LocalizationManager Instance;

    private Dictionary<string, Dictionary<string, string>> words;
    private string currentLang = "EN";

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            words = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(Resources.Load<TextAsset>("Localization").text);
            currentLang = PlayerPrefs.GetInt("LangId") == 2 ? "FR" : "EN";
        }
        else
        {
            Destroy(gameObject);
        }
        DontDestroyOnLoad(gameObject);
    }

    public void SetLang(string lang)
    {
        currentLang = lang;
    }

    public string GetLang()
    {
        return currentLang;
    }

    /// <summary>
    /// An unknown key is logged and comes back as it is.
    /// </summary>
    public string GetWord(string key)
    {
        string word;
        if (words[currentLang].TryGetValue(key, out word))
        {
            return word;
        }
        Debug.LogWarning("No " + currentLang + " word for the key " + key);
        return key;
    }
}
