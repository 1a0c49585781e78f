/*
 * Appends Unity rich-text lines to one chat Text and sends typed messages over the network. A
 * player's or spectator's message is written to the local log first. It is then forwarded through
 * NetworkManager, to the opponent or, for spectators, to the other spectators, and the input field
 * is cleared. Other components reach the log through the static Instance to add system lines, and
 * debug lines appear only while a PlayFabInventoryManager flag equals 1.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

public class ChatManager : MonoBehaviour
{
    /// <summary>
    /// Awake assigns this, so it points at the last ChatManager to wake.
    /// </summary>
    public static ChatManager Instance;

    [SerializeField] private Text chatBox;
    [SerializeField] private InputField chat_if;

    /// <summary>
    /// These strings go unchanged into rich-text Color tags, so each needs its leading '#'.
    /// </summary>
    [SerializeField] string msgColorHex = "#797C7F";
    [SerializeField] string senderNameColorHex = "#797C7F";
    /// <summary>
    /// Name colour used when isLocal is false, which sets the other sender apart from the local
    /// one.
    /// </summary>
    [SerializeField] string sender2NameColorHex = "#244357";

    [SerializeField] int msgTextSize = 40;
    [SerializeField] int senderNameTextSize = 45;


    void Awake()
    {
        Instance = this;
    }


    public void ClearChatBox()
    {
        chatBox.text = string.Empty;
    }


    /// <summary>
    /// Both branches build the same markup and differ only in the name colour. Each call adds a
    /// newline, then "name :" and the message, so the text keeps growing until ClearChatBox empties
    /// it.
    /// </summary>
    public void WriteUserMsgInChatBox(string senderName, string msg, bool isLocal = true)
    {


        string senderNameColor;
        if (isLocal)
        {
            senderNameColor = senderNameColorHex;
            chatBox.text = chatBox.text +
                "\n<Color='" + senderNameColor + "'><Size='" + senderNameTextSize + "'>" + senderName + " :</Size></Color>" +
                " <Color='" + msgColorHex + "'><Size='" + msgTextSize + "'>" + msg + "</Size></Color>";
        }
        else
        {
            senderNameColor = sender2NameColorHex;
            chatBox.text = chatBox.text +
            "\n<Color='" + senderNameColor + "'><Size='" + senderNameTextSize + "'>" + senderName + " :</Size></Color>" +
            " <Color='" + msgColorHex + "'><Size='" + msgTextSize + "'>" + msg + "</Size></Color>";
        }



    }


    public void WriteSystemMsgInChatBox(string msg, Color color)
    {
        // ToHtmlStringRGBA gives eight hex digits without '#'; for example Color.red becomes
        // FF0000FF, so the tag reads '#FF0000FF'.
        chatBox.text = chatBox.text +
            "\n<Color='red'><B>System</B> :</Color>" +
            "<Color='#" + ColorUtility.ToHtmlStringRGBA(color) + "'>" + msg + "</Color>";
    }


    public void WriteDebugMsgInChatBox(string msg, Color color)
    {
        if (PlayFabInventoryManager.Instance.chessChatDebug != 1)
            return;

        // The UTC timestamp uses the invariant culture and millisecond precision, so its format
        // does not depend on the device locale.
        chatBox.text = chatBox.text +
            "\n<Color='blue'><B>Debug (" + System.DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + ")</B> :</Color>" +
            "<Color='#" + ColorUtility.ToHtmlStringRGBA(color) + "'>" + msg + "</Color>";
    }

    public void SendMsgUsingPhotonRPC()
    {
        // Empty or whitespace-only input is dropped, but any message with text is sent untrimmed.
        if (chat_if.text.Trim() == string.Empty)
            return;


        // Spectators sign with their PlayFab display name and players with their Photon nickname.
        if (MultiplayerGameManager.Instance.isLocalPlayerSpectator)
        {
            WriteUserMsgInChatBox(AccountConnectionManager.Instance.playFabUser.AccountInfo.TitleInfo.DisplayName, chat_if.text);
            NetworkManager.Instance.SendChatMsgToOtherSpectators(chat_if.text);
        }
        else
        {
            WriteUserMsgInChatBox(MultiplayerGameManager.Instance.localNetworkPlayer.photonPlayer.NickName, chat_if.text);
            NetworkManager.Instance.SendChatMsgToOtherPlayer(MultiplayerGameManager.Instance.opponentNetworkPlayer.photonPlayer, chat_if.text);
        }

        chat_if.text = string.Empty;
    }




}
