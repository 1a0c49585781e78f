/*
 * Holds inspector-assigned references to the multiplayer scene's UI, sprites and audio, exposed
 * through a static Instance. Managers such as MultiplayerGameManagerOld and ChatManager's callers
 * read these fields instead of searching the scene. The Header attributes group them into
 * top-menu, game-over and audio sections.
 */
using DoozyUI;
using UnityEngine;
using UnityEngine.UI;

public class MultiplayerGameSceneReference : MonoBehaviour
{
    public static MultiplayerGameSceneReference Instance;

    [Header("Scenes")]
    public UIElement LoadingUi;

    [Header("Ui Top Menu")]
    public Image localPlayerProfilePic_TopMenu_Image;
    public Image opponentPlayerProfilePic_Image;
    [Space]
    public Image localPlayerTeamIcon_TopMenu_Image;
    public Image opponentPlayerTeamIcon_Image;
    [Space]
    public Text localPlayerName_TopMenu_Txt;
    public Text opponentPlayerName_TopMenu_Txt;
    [Space]
    public Text localPlayerTimePerTurn_TopMenu_Txt;
    public Text opponentPlayerTimePerTurn_TopMenu_Txt;
    [Space]
    public Text gameTimer_TopMenu_Txt;

    [Space]
    public Button showKing_Btn;
    public Text showKing_btn_txt;
    [Space]
    public Text clientTokenNbr_txt;
    public Text betsNbr_txt;
    [Space]
    public Text jokePut_txt;
    [Space]
    public Image whosTurn_Image;
    public Sprite whiteKing_Icon;
    public Sprite blackKing_Icon;
    [Space]
    public Sprite homeBtn_Img;
    public Image surrender_Img;
    public Button surrender_Btn;
    public Button askForDraw_Btn;
    [Space]
    public DoozyUI.UIToggle movement_Btn;

    [Header("Game Over UI")]
    public UIElement victoryUi;
    public Text checkmateText;
    public Text prizeText;
    public Text whoWin;
    public Image tokenImage;

    public UIElement defeatUi;
    public Text defeatText;

    public UIElement drawUi;
    public Text drawText;

    [Header("Audio")]
    public AudioSource audioSource;
    public AudioClip powerUp;
    public AudioClip pieceMovement;

    /// <summary>
    /// Scene UI References
    /// </summary>
    void Awake()
    {
        // The last instance to wake becomes the one every caller uses.
        Instance = this;
    }
}
