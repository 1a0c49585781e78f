using PlayFab;
using PlayFab.ClientModels;
using System.Collections.Generic;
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
        request.Keys.Add(GameConstants.Values.playFabData_LastGameVersion);

        PlayFabClientAPI.GetTitleData(request, OnGetGameVersionSuccess, OnGetGameVersionFail);
    }

    private void OnGetGameVersionSuccess(GetTitleDataResult obj)
    {
        // The indexer throws KeyNotFoundException if the title data lacks the version key.
        playFabData_LastGameVersion = obj.Data[GameConstants.Values.playFabData_LastGameVersion];

        // float.Parse follows the device culture, so a version such as "1.5" may parse differently
        // where the comma is the decimal separator.
        if(NetworkManager.Instance.gameVersion >= float.Parse(playFabData_LastGameVersion))
        {
            // Firebase is started and signed in only when the local version is at least the
            // published one, using the PlayFab email and id.
            FireBaseManager.Instance.InitializeFirebase();
            FireBaseManager.Instance.LoginUsingFireBaseAccount(AccountConnectionManager.Instance.playFabUser.AccountInfo.PrivateInfo.Email, AccountConnectionManager.Instance.playFabUser.AccountInfo.PlayFabId);
        }
        else
        {
            // Outdated clients stay on the update panel and do not go on to the Firebase sign-in.
            LoginReferenceManager.Instance.loadingPanel.Hide(false);
            LoginReferenceManager.Instance.gameNeedUpdatePanel.Show(false);
        }
    }

    private void OnGetGameVersionFail(PlayFabError obj)
    {
        // Only logged; the loading panel stays shown.
        Debug.Log(obj.ErrorDetails);
    }
}
