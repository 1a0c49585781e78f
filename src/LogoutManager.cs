/*
 * Signs the user out of Firebase, Google Play and Facebook, hides the banner ad, destroys the
 * persistent manager objects, disconnects Photon and changes to logoutScene.
 */
using UnityEngine;

public class LogoutManager : MonoBehaviour
{
    public string logoutScene = "01_LoginScene";

    public void Logout()
    {
        FireBaseManager.Instance.Logout();
        GooglePlayManager.Instance.Logout();
        FacebookManager.singelton.Logout();
        AdsManager.Instance.HideBanner();
        // The destroys come after the logout calls, which go through these same instances.
        Destroy(AccountConnectionManager.Instance.gameObject);
        Destroy(FireBaseManager.Instance.gameObject);
        Destroy(FacebookManager.singelton.gameObject);
        Destroy(GooglePlayManager.Instance.gameObject);
        Destroy(NetworkManager.Instance.gameObject);
        Destroy(PlayFabInventoryManager.Instance.gameObject);
        PhotonNetwork.Disconnect();

        SceneController.Instance.ChangeScene(logoutScene);
    }
}
