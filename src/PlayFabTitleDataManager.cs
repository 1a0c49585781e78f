/*
 * Reads the latest published game version from PlayFab title data and compares it with the local
 * NetworkManager.gameVersion. An up-to-date game goes on to start Firebase and log in with the
 * PlayFab account's email and PlayFab id. An outdated game gets the update panel in place of the
 * loading panel. A failed request is handled as a PlayFab login error.
 */
using PlayFab;
using PlayFab.ClientModels;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class PlayFabTitleDataManager : MonoBehaviour
{
    public static PlayFabTitleDataManager Instance;

    [ConditionalHide(false)]
    public string playFabData_LastGameVersion;

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
    }

    public void GetGameVersion()
    {
        GetTitleDataRequest request = new GetTitleDataRequest();
        request.Keys = new List<string>();
        // Only this one key is requested, so result.Data holds just the version entry.
        request.Keys.Add(GameConstants.Values.playFabData_LastGameVersion);

        PlayFabClientAPI.GetTitleData(request, OnGetGameVersionSuccess, OnGetGameVersionFail);
    }

    private void OnGetGameVersionSuccess(GetTitleDataResult result)
    {
        playFabData_LastGameVersion = result.Data[GameConstants.Values.playFabData_LastGameVersion];

        // The published version is written with a dot, so it is read the same on every device culture.
        if(NetworkManager.Instance.gameVersion >= float.Parse(playFabData_LastGameVersion, CultureInfo.InvariantCulture))
        {
            FireBaseManager.Instance.InitializeFirebase();
            FireBaseManager.Instance.LoginUsingFireBaseAccount(AccountConnectionManager.Instance.playFabUser.AccountInfo.PrivateInfo.Email, AccountConnectionManager.Instance.playFabUser.AccountInfo.PlayFabId);
        }
        else
        {
            LoginReferenceManager.Instance.loadingPanel.Hide(false);
            LoginReferenceManager.Instance.gameNeedUpdatePanel.Show(false);
        }
    }

    private void OnGetGameVersionFail(PlayFabError error)
    {
        // Shown as a failed login is: the loading panel goes and the error is written.
        Debug.Log(error.ErrorDetails);
        AccountConnectionManager.Instance.OnPlayFabLoginError(error);
    }
}
