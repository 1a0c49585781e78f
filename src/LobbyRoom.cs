using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One room of the lobby list. The element is a copy of MainSceneReferenceManager.lobbyRoomElement
/// and goes into the same list. Its button joins the room, through the password popup when the room
/// has a password ("PW" is "null" for a public room, else the hash of its password).
/// </summary>
public class LobbyRoom : MonoBehaviour
{
    public Text roomName_txt;
    public Text roomToken_txt;
    public Text roomBets_txt;
    public Text roomTimePerTurn_txt;
    public Text roomPlayers_txt;
    public GameObject roomPassword_icon;
    public Button join_Btn;

    RoomInfo roomInfo;

    public void SetRoomData(RoomInfo room)
    {
        roomInfo = room;

        roomName_txt.text = room.CustomProperties["RN"].ToString();
        roomToken_txt.text = room.CustomProperties["TN"].ToString();
        roomBets_txt.text = int.Parse(room.CustomProperties["BN"].ToString()) == -1 ? "∞" : room.CustomProperties["BN"].ToString();
        roomTimePerTurn_txt.text = RoomUtilityManager.Instance.FromSecondsToTimeFormat(int.Parse(room.CustomProperties["TPT"].ToString()));
        roomPlayers_txt.text = room.PlayerCount + " / " + room.MaxPlayers;
        roomPassword_icon.SetActive(room.CustomProperties["PW"].ToString() != "null");

        join_Btn.onClick.AddListener(OnJoinClicked);
    }

    void OnJoinClicked()
    {
        if (NetworkManager.Instance.isRoomFullOrNotExist(roomInfo.Name))
        {
            return;
        }

        string passwordHash = roomInfo.CustomProperties["PW"].ToString();
        if (passwordHash == "null")
        {
            JoinRoom();
            return;
        }

        MainSceneReferenceManager.Instance.password_If.text = string.Empty;
        MainSceneReferenceManager.Instance.passwordPopup.Show(false);
        MainSceneReferenceManager.Instance.accept_Btn.onClick.RemoveAllListeners();
        MainSceneReferenceManager.Instance.accept_Btn.onClick.AddListener(() =>
        {
            if (NetworkManager.HashRoomPassword(roomInfo.CustomProperties["RN"].ToString(), MainSceneReferenceManager.Instance.password_If.text) == passwordHash)
            {
                MainSceneReferenceManager.Instance.passwordPopup.Hide(false);
                JoinRoom();
            }
            else
            {
                NotificationManager.Instance.ShowErrorNotification(LocalizationManager.Instance.GetWord("roomLobby_WrongPassword"));
            }
        });
    }

    void JoinRoom()
    {
        // OnJoinRoomAndTheGameDidntStarted shows these, since the joined room's own data may be old.
        NetworkManager.Instance.lastJoinedRoomData["RN"] = roomInfo.CustomProperties["RN"].ToString();
        NetworkManager.Instance.lastJoinedRoomData["TN"] = roomInfo.CustomProperties["TN"].ToString();
        NetworkManager.Instance.lastJoinedRoomData["BN"] = roomInfo.CustomProperties["BN"].ToString();

        NetworkManager.Instance.JoinRoom(roomInfo.Name);
    }
}
