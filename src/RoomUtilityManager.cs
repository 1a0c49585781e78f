using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Holds the token, bet and time-per-turn values chosen for a new lobby room, formats turn times
/// and checks the room form before asking NetworkManager to create the room. The setters only store
/// values; CreateLobbyRoom reads whatever they hold at that moment.
/// </summary>
public class RoomUtilityManager : MonoBehaviour
{
    public static RoomUtilityManager Instance;

    /// <summary>
    /// Defaults: one token, and -1 for bets and time per turn; FromSecondsToTimeFormat shows a time
    /// of -1 as unlimited.
    /// </summary>
    int token = 1;
    int bets = -1;
    int timePerTurn = -1;
    public int Token => token;
    public int Bets => bets;
    public int TimePerTurn => timePerTurn;

    void Awake()
    {
        Instance = this;
    }

    public void SetTokenNbr(int value)
    {
        token = value;
    }

    public void SetBetsNbr(int value)
    {
        bets = value;
    }

    public void SetTimePerTurn(int value)
    {
        timePerTurn = value;
    }

    public string FromSecondsToTimeFormat(int seconds)
    {
        if(seconds == -1)
        {
            return "∞";
        }
        else
        {
            // seconds / 60 is integer division, so 125 seconds gives "02" and 125 % 60 gives "05",
            // shown as "02:05".
            string minutes = Mathf.Floor(seconds / 60).ToString("00");
            string second = (seconds % 60).ToString("00");
            return minutes + ":" + second;
        }
    }

    public void CreateLobbyRoom()
    {
        // The name must be 3 to 20 characters and must not start with a space, so "ab" or " room"
        // is rejected.
        if (MainSceneReferenceManager.Instance.roomName_If.text.Length < 3 || MainSceneReferenceManager.Instance.roomName_If.text.Length > 20 || MainSceneReferenceManager.Instance.roomName_If.text == null || MainSceneReferenceManager.Instance.roomName_If.text[0] == ' ')
        {
            NotificationManager.Instance.ShowErrorNotification(LocalizationManager.Instance.GetWord("roomLobby_WrongRoomNameField"));
        }
        else if(MainSceneReferenceManager.Instance.roomPassword_If.text.Length == 0 && !MainSceneReferenceManager.Instance.isPublic_Toggle.isOn){
            NotificationManager.Instance.ShowErrorNotification(LocalizationManager.Instance.GetWord("roomLobby_WrongPasswordField"));
        }
        else
        {
            NetworkManager.Instance.CreateLobbyRoom(MainSceneReferenceManager.Instance.isPublic_Toggle.isOn, MainSceneReferenceManager.Instance.roomName_If.text, Token,Bets,TimePerTurn, MainSceneReferenceManager.Instance.roomPassword_If.text);
        }
    }

    public void RefreshLobby()
    {
        NetworkManager.Instance.RefreshRoomList();
    }

    public void LeaveLobbyRoom()
    {
        NetworkManager.Instance.LeaveLobbyRoom();
    }
}
