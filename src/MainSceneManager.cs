/*
 * Prepares the main scene. Start marks the account as logged in on the network manager, builds the
 * scroll-menu button list, restores the saved audio and invitation toggles and fills the top bar
 * from the PlayFab user. The scroll menu keeps the selected button at full scale and shrinks the
 * one it leaves to 0.8. The settings methods write choices to PlayerPrefs: LangId as 1 or 2 plus
 * SLanguageL, and Audio and Invitation as 1 or -1, and apply them right away.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using DoozyUI;
using UnityEngine.UI.Extensions;
using Sirenix.OdinInspector;
using UnityEngine.SceneManagement;

public class MainSceneManager : MonoBehaviour
{
    public static MainSceneManager Instance;

    /// <summary>
    /// Index into scrollMenuButtonList of the button now at full scale; it starts at the snap's
    /// StartingScreen.
    /// </summary>
    private int currentSelectedBtnIndex;

    [SerializeField] private HorizontalScrollSnap hss;
    /// <summary>
    /// Filled once by InitMiddleMenuUi, in child order, so position i is the button for page i.
    /// </summary>
    List<GameObject> scrollMenuButtonList = new List<GameObject>();
    [SerializeField] private float selectedBtnScaleTime = 0.5f;

    public void Awake()
    {
        Instance = this;
    }

    private void Start()
    {

        Debug.Log( PlayerPrefs.GetInt("LangId") + "  " + LocalizationManager.Instance.GetLang());

        NetworkManager.Instance.accountLogged = true;
        InitMiddleMenuUi();
        InitSavedSetting();

        InitTopUi();
    }

    public void InitTopUi()
    {
        // Without the account connection object the top bar keeps its inspector values.
        if (AccountConnectionManager.Instance != null)
        {
            FireBaseManager.Instance.UpdateGameJokePutUi();

            PlayFabUser user = AccountConnectionManager.Instance.playFabUser;
            MainSceneReferenceManager.Instance.playerName_txt.text = user.AccountInfo.TitleInfo.DisplayName;
            // Shows the balance of the TK virtual currency.
            MainSceneReferenceManager.Instance.playerToken_txt.text = user.userVirtualCurrency["TK"].ToString();

            // The avatar is loaded only when a URL is set; otherwise the image keeps its current
            // sprite.
            if (user.AccountInfo.TitleInfo.AvatarUrl != null)
            {
                ImageLoader.Instance.LoadImageFromNet(user.AccountInfo.TitleInfo.AvatarUrl, MainSceneReferenceManager.Instance.playerImage_image);
            }
        }
        else
        {
            Debug.LogWarning("You need to be connected or the user data won't get collected");
        }
    }

    void InitMiddleMenuUi()
    {
        //Get current screen and list of all buttons in the scrollMenu
        currentSelectedBtnIndex = hss.StartingScreen;
        // The buttons are the children of the snap's first child.
        GameObject btnHolder = hss.transform.GetChild(0).gameObject;
        for (int i = 0; i < btnHolder.transform.childCount; i++)
        {
            scrollMenuButtonList.Add(btnHolder.transform.GetChild(i).gameObject);
        }

        //Scale the first selected btn
        scrollMenuButtonList[currentSelectedBtnIndex].transform.DOScale(1, selectedBtnScaleTime);

    }


    /// <summary>
    /// The new page is read from hss.CurrentPage rather than from index. For example, moving from
    /// page 0 to page 2 shrinks button 0 to 0.8 and grows button 2 to 1.
    /// </summary>
    public void OnSelectionChangeChanged(int index)
    {
        //Scale down the previously selected Btn
        scrollMenuButtonList[currentSelectedBtnIndex].transform.DOScale(0.8f, selectedBtnScaleTime);

        //Scale up the new selected BTN
        currentSelectedBtnIndex = hss.CurrentPage;        
        scrollMenuButtonList[currentSelectedBtnIndex].transform.DOScale(1, selectedBtnScaleTime);
    }


    public void RemoveOnlineUsersListener()
    {
        FireBaseManager.Instance.RemoveListenerForOnlineUsers();
    }

    #region SettingsData
    [Button]
    public void SetLanguageToEnglish()
    {
        PlayerPrefs.SetInt("LangId", 1);
        LocalizationManager.Instance.SetLang("EN");

        PlayerPrefs.SetString("SLanguageL", "EN");
    }

    [Button]
    public void SetLanguageToFrensh()
    {
        PlayerPrefs.SetInt("LangId", 2);
        LocalizationManager.Instance.SetLang("FR");

        PlayerPrefs.SetString("SLanguageL", "FR");
    }

    public void ChangeAudioSetting()
    {
        if (MainSceneReferenceManager.Instance.isAudioOn.isOn)
        {

            PlayerPrefs.SetInt("Audio", 1);
            AudioListener.volume = 1f;
            Soundy.Instance.masterVolume = 1;
        }
        else
        {
            // Off is stored as -1 rather than 0, so it differs from an unset key, which GetInt
            // reads as 0.
            PlayerPrefs.SetInt("Audio", -1);
            AudioListener.volume = 0f;
            Soundy.Instance.masterVolume = 0;
        }
    }

    public void ChangeInvitationSetting()
    {
        if (MainSceneReferenceManager.Instance.isInvitationOn.isOn)
        {
            PlayerPrefs.SetInt("Invitation", 1);
        }
        else
        {
            PlayerPrefs.SetInt("Invitation", -1);
        }
    }

    public void InitSavedSetting()
    {
        // Only -1 means off, so a missing key (read as 0) leaves audio on by default; the same
        // holds for Invitation below.
        if(PlayerPrefs.GetInt("Audio") == -1)
        {
            MainSceneReferenceManager.Instance.isAudioOn.isOn = false;
        }
        else
        {
            MainSceneReferenceManager.Instance.isAudioOn.isOn = true;
        }

        if (PlayerPrefs.GetInt("Invitation") == -1)
        {
            MainSceneReferenceManager.Instance.isInvitationOn.isOn = false;
        }
        else
        {
            MainSceneReferenceManager.Instance.isInvitationOn.isOn = true;
        }
    }
    #endregion

}
