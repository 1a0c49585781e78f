/*
 * Holds inspector-assigned references for the main scene: player info texts and images, UI
 * sprites, scene panels, lobby room creation fields, room display texts and buttons, popups,
 * tournament slots, shop selling fields and settings toggles. Each Awake overwrites the static
 * Instance, and managers such as MainSceneManager and RoomUtilityManager read and write these
 * objects through it.
 */
using DoozyUI;
using UnityEngine;
using UnityEngine.UI;

public class MainSceneReferenceManager : MonoBehaviour
{
    public static MainSceneReferenceManager Instance;

    /// <summary>
    /// Filled by MainSceneManager.InitTopUi from the PlayFab display name, with the image loaded
    /// from the avatar URL when one exists.
    /// </summary>
    public Text playerName_txt;
    public Image playerImage_image;

    [Space(10)]
    public Text gameToken_txt;

    [Space(10)]
    public Text playerToken_txt;

    [Header("Ui Sprite")]
    public Sprite defaultProfileImage;
    public Sprite invite_icon;
    public Sprite kick_icon;
    public Sprite changeTeam_icon;

    [Header("Scenes")]
    public UIElement middleScrolMenu;
    public UIElement roomScene;
    public UIElement roomTopMenuScene;
    public UIElement topMenuScene;
    public UIElement lobbyScene;
    public UIElement lobbyPopupScene;
    public UIElement LoadingUi;

    [Header("Room In Lobby Reference")]
    public GameObject lobbyRoomElement;
    /// <summary>
    /// When this is off the room is private, and CreateLobbyRoom refuses an empty roomPassword_If.
    /// </summary>
    public Toggle isPublic_Toggle;
    /// <summary>
    /// CreateLobbyRoom accepts 3 to 20 characters here, with no leading space.
    /// </summary>
    public InputField roomName_If;

    public Slider tokenNbr_Slider;
    public Slider timePerTurn_Slider;
    public InputField roomPassword_If;

    [Header("Room Reference")]

    //Ui Reference
    public Image player1Image_image;
    public Image player2Image_image;
    public Text player1Name_txt;
    public Text player2Name_txt;

    [Space (10)]
    public Text roomId;
    public Text roomName;
    public Text roomTimePerTurn;
    public Text roomToken;
    public Text roomBetNbr;

    [Space(10)]
    public Button startOrReady_Btn;
    public Text startOrReady_Txt;
    public Text ready_Txt;
    public Text notReady_Txt;


    [Space(10)]
    public Button InviteOrKickOrChangeTeam_Btn;
    public Image InviteOrKickOrChangeTeam_Image;

    [Space(10)]
    public Text player1Color_txt;
    public Text player2Color_txt;
    public Outline player1Color_outline;
    public Outline player2Color_outline;
    public Color whitePlayerOutline_Color;

    [Header("PasswordPopUp")]
    public UIElement passwordPopup;
    public Button accept_Btn;
    public InputField password_If;

    [Header("Invitation_Popup")]
    public UIElement invitationPopup;
    public Button playerInvitation_Btn;

    [Header("Invitation_Popup")]
    public UIElement transactionPopup;
    public GameObject transaction;

    [Header("Tornement Reference")]
    public UIElement tornement;
    public Image tornement_Player1Image_image;
    public Image tornement_Player2Image_image;
    public Image tornement_Player3Image_image;
    public Text tornement_Player1Name_txt;
    public Text tornement_Player2Name_txt;
    public Text tornement_Player3Name_txt;
    public Text tornement_Player3Rank_txt;
    public Text tornement_Player1Wins_txt;
    public Text tornement_Player2Wins_txt;
    public Text tornement_Player3Wins_txt;

    [Header("Shop Selling")]
    public Toggle tokenSell_shop_PaypalToggle;
    public Toggle tokenSell_IBANToggle;
    public InputField tokenSell_id_txt;
    public Text tokenSell_id_placeHolder;


    [Header("Setting")]
    public Toggle isAudioOn;
    public Toggle isInvitationOn;


    void Awake()
    {
        Instance = this;    
    }
}
