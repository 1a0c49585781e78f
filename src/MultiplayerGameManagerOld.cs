/*
 * Sets up and runs a networked chess match from Photon room properties. Start waits a second,
 * reads the match id and tokens, matches the local user to slot P1 or P2 to store both Photon
 * players, then branches. Players take their accounts and colour from NetworkManager, while
 * spectators first fetch both accounts from PlayFab. Both paths then call InitForPlayer, which
 * fills the top menu, sets king transparency, wires listeners, orients the camera and fires the
 * board's start event. OnGameStart then either requests the move history or marks the game synced,
 * and syncing starts the turn and match clocks, whose timeouts become UI game states.
 */
using PlayFab.ClientModels;
using PlayFab;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MultiplayerGameManagerOld : MonoBehaviour
{
    public static MultiplayerGameManagerOld Instance;

    /// <summary>
    /// For a player these are the player's own account and the opponent's. For a spectator,
    /// InitForSpectator fills localPlayer with P1 and opponentPlayer with P2.
    /// </summary>
    private PlayFabUser localPlayer;
    private PlayFabUser opponentPlayer;

    /// <summary>
    /// Filled in Start by matching player UserIds to slots P1 and P2. They stay unset when the
    /// local user is in neither slot.
    /// </summary>
    private PhotonPlayer localPhotonPlayer;
    private PhotonPlayer opponentPhotonPlayer;

    public PhotonPlayer LocalPhotonPlayer => localPhotonPlayer;
    public PhotonPlayer OpponentPhotonPlayer => opponentPhotonPlayer;

    /// <summary>
    /// Start sets this only for players. For a spectator, its existing value decides the camera
    /// direction and which clock each label shows.
    /// </summary>
    public bool isLocalPlayerWhite;
    public bool isLocalPlayerSpectator;
    /// <summary>
    /// Set to false when the history request loop starts and to true by the first history reply.
    /// That reply ends the loop and makes any later replies be ignored.
    /// </summary>
    public bool isMovementHistoryArrived;

    /// <summary>
    /// Remaining match time in seconds; InitGameTime sets it to 5400.
    /// </summary>
    public int gameTime;
    /// <summary>
    /// Seconds per turn, read from room property TPT. A value of -1 makes OnGameSynced skip the
    /// turn clock.
    /// </summary>
    public int timePerTurn;
    public int whitePlayerCurrentTimePerTurn;
    public int blackPlayerCurrentTimePerTurn;
    /// <summary>
    /// Show-king uses left. It starts from the same TN property as matchTokens and drops by one per
    /// use.
    /// </summary>
    public int localPlayerToken;

    public string matchId;
    public int matchTokens;

    private SpriteRenderer whitekingSprite;
    private SpriteRenderer BlackkingSprite;

    /// <summary>
    /// Each colour is white with a different alpha, 1, 0.5 or 0, so it changes only the sprite's
    /// opacity.
    /// </summary>
    private Color normalTransparency;
    private Color halfTransparent;
    private Color transparent;

    /// <summary>
    /// Raised with received from/to arrays; OnReciveMovementHistory listens to it.
    /// </summary>
    public SyncMovementHistoryEvent syncMovementHistoryEvent = new SyncMovementHistoryEvent();
    public UnityEvent gameSyncEvent = new UnityEvent();
    public UnityEvent whiteTimeoutEvent = new UnityEvent();
    public UnityEvent blackTimeoutEvent = new UnityEvent();
    public UnityEvent drawTimeoutEvent = new UnityEvent();

    void Awake()
    {
        Instance = this;
    }

    private IEnumerator Start()
    {
        // Waits in real time, so a zero Time.timeScale does not stall setup.
        yield return new WaitForSecondsRealtime(1);

        Debug.Log("Master Id : " + PhotonNetwork.masterClient.UserId);
        Debug.Log("this user Id : " + PhotonNetwork.player.UserId);

        Debug.Log("P1 : " + PhotonNetwork.room.CustomProperties["P1"].ToString());
        Debug.Log("P2 : " + PhotonNetwork.room.CustomProperties["P2"].ToString());

        NetworkManager.Instance.gameOver = false;
        matchId = PhotonNetwork.room.Name;
        // TN must parse as an int, or int.Parse throws and the rest of Start never runs.
        matchTokens = int.Parse(PhotonNetwork.room.CustomProperties["TN"].ToString());

        // Getting Users Profiles Infos !!
        if (PhotonNetwork.player.UserId == PhotonNetwork.room.CustomProperties["P1"].ToString())
        {
            // Store The Local Photon Player
            for (int i = 0; i < PhotonNetwork.playerList.Length; i++)
            {
                // Each listed player is compared with both slots, and players in neither slot,
                // such as spectators, are skipped.
                if (PhotonNetwork.playerList[i].UserId == PhotonNetwork.room.CustomProperties["P1"].ToString())
                {
                    localPhotonPlayer = PhotonNetwork.playerList[i];
                }
                else if (PhotonNetwork.playerList[i].UserId == PhotonNetwork.room.CustomProperties["P2"].ToString())
                {
                    opponentPhotonPlayer = PhotonNetwork.playerList[i];
                }
            }
        }
        else if (PhotonNetwork.player.UserId == PhotonNetwork.room.CustomProperties["P2"].ToString())
        {
            // Store The Local Photon Player
            for (int i = 0; i < PhotonNetwork.playerList.Length; i++)
            {
                // Same search as above with the slots swapped, for a local user sitting in P2.
                if (PhotonNetwork.playerList[i].UserId == PhotonNetwork.room.CustomProperties["P2"].ToString())
                {
                    localPhotonPlayer = PhotonNetwork.playerList[i];
                }
                else if (PhotonNetwork.playerList[i].UserId == PhotonNetwork.room.CustomProperties["P1"].ToString())
                {
                    opponentPhotonPlayer = PhotonNetwork.playerList[i];
                }
            }
        }

        normalTransparency = new Color(1f, 1f, 1f, 1f);
        halfTransparent = new Color(1f, 1f, 1f, 0.5f);
        transparent = new Color(1f, 1f, 1f, 0f);

        // If I'm Only A Spectator !!
        if (!isLocalPlayerSpectator)
        {
            // isLocalPlayerSpectator is never set in this class, so it has to be assigned before
            // this line runs. A player's own account, the opponent's and the colour come from the
            // room's two NetworkManager players.
            NetworkPlayer me = NetworkManager.Instance.roomMasterNetworkPlayer.IsMe() ? NetworkManager.Instance.roomMasterNetworkPlayer : NetworkManager.Instance.normalNetworkPlayer;
            // The opponent is whichever of the two NetworkManager players isn't the local one.
            NetworkPlayer opponent = me == NetworkManager.Instance.roomMasterNetworkPlayer ? NetworkManager.Instance.normalNetworkPlayer : NetworkManager.Instance.roomMasterNetworkPlayer;
            localPlayer = me.playfabUser;
            opponentPlayer = opponent.playfabUser;
            isLocalPlayerWhite = me.isPlayerWhite;
            InitForPlayer();
        }
        else
        {
            InitForSpectator();
        }

    }

    private void InitForPlayer()
    {
        // TPT must parse as an int. Copying it into both clocks starts each side's turn with the
        // full allowance.
        timePerTurn = int.Parse(PhotonNetwork.room.CustomProperties["TPT"].ToString());
        whitePlayerCurrentTimePerTurn = timePerTurn;
        blackPlayerCurrentTimePerTurn = timePerTurn;

        localPlayerToken = int.Parse(PhotonNetwork.room.CustomProperties["TN"].ToString());
        MultiplayerGameSceneReference.Instance.showKing_btn_txt.text = localPlayerToken + "";

        // Listeners must be added before GameStartEvent fires on the last line of this method,
        // because OnGameStart is reached only through the listener InitEventsListeners adds.
        InitGameTopMenuUi();
        InitKingsVisibility();
        InitEventsListeners();
        InitViewDirection();
        InitGameTime();
        BoardManager.Instance.GameStartEvent.Invoke();
    }

    private void InitViewDirection()
    {
        // White keeps the normal camera position and black gets the inverse one.
        if (isLocalPlayerWhite)
        {
            CameraSizeAndPositionManager.Instance.UpdateCameraPositionToBoardposition();
        }
        else
        {
            CameraSizeAndPositionManager.Instance.UpdateCameraPositionToBoardpositionInverse();
        }
    }

    private void InitForSpectator()
    {
        // The requests are chained: P2 is fetched only after P1 arrives, and InitForPlayer runs
        // only once both are stored. If either request fails, the error is only logged and setup
        // stops there.
        GetAccountInfoRequest player1AccountRequest = new GetAccountInfoRequest
        {
            PlayFabId = PhotonNetwork.room.CustomProperties["P1"].ToString()
        };
        PlayFabClientAPI.GetAccountInfo(player1AccountRequest,
            (userAccountInfo) =>
            {
                Debug.Log("user 1 Info Arrived");
                // Only AccountInfo is filled in, which is all InitGameTopMenuUi reads.
                localPlayer = new PlayFabUser();
                localPlayer.AccountInfo = userAccountInfo.AccountInfo;

                GetAccountInfoRequest player2AccountRequest = new GetAccountInfoRequest
                {
                    PlayFabId = PhotonNetwork.room.CustomProperties["P2"].ToString()
                };
                PlayFabClientAPI.GetAccountInfo(player2AccountRequest,
                    (userAccountInfo2) =>
                    {
                        Debug.Log("user 2 Info Arrived");
                        opponentPlayer = new PlayFabUser();
                        opponentPlayer.AccountInfo = userAccountInfo2.AccountInfo;

                        InitForPlayer();

                    }, (userAccountInfoError) =>
                    {
                        Debug.Log(userAccountInfoError);
                    });
            }, (userAccountInfoError) =>
            {
                Debug.Log(userAccountInfoError);
            });
    }

    private void InitGameTime()
    {
        // 90 × 60 = 5400 seconds.
        gameTime = 90 * 60; // 90 Minutes
        MultiplayerGameSceneReference.Instance.gameTimer_TopMenu_Txt.text = RoomUtilityManager.Instance.FromSecondsToTimeFormat(gameTime);
    }

    /// <summary>
    /// 1- Assign Players Nicknames.
    /// 2- Assing Players Profile Image.
    /// 3- Assing Players TimePerTurns.
    /// </summary>
    private void InitGameTopMenuUi()
    {
        // Start fills localPlayer and opponentPlayer in for a player, InitForSpectator for a
        // spectator.
        MultiplayerGameSceneReference.Instance.localPlayerName_TopMenu_Txt.text = localPlayer.AccountInfo.TitleInfo.DisplayName;
        MultiplayerGameSceneReference.Instance.opponentPlayerName_TopMenu_Txt.text = opponentPlayer.AccountInfo.TitleInfo.DisplayName;

        MultiplayerGameSceneReference.Instance.localPlayerTimePerTurn_TopMenu_Txt.text = RoomUtilityManager.Instance.FromSecondsToTimeFormat(timePerTurn);
        MultiplayerGameSceneReference.Instance.opponentPlayerTimePerTurn_TopMenu_Txt.text = RoomUtilityManager.Instance.FromSecondsToTimeFormat(timePerTurn);

        // Get Players Images.
        if (localPlayer.AccountInfo.TitleInfo.AvatarUrl != null)
        {
            ImageLoader.Instance.LoadImageFromNet(localPlayer.AccountInfo.TitleInfo.AvatarUrl, MultiplayerGameSceneReference.Instance.localPlayerProfilePic_TopMenu_Image);
        }
        if (opponentPlayer.AccountInfo.TitleInfo.AvatarUrl != null)
        {
            ImageLoader.Instance.LoadImageFromNet(opponentPlayer.AccountInfo.TitleInfo.AvatarUrl, MultiplayerGameSceneReference.Instance.opponentPlayerProfilePic_Image);
        }

        // Spectators have no show-king tokens to spend, so the button is hidden.
        if (isLocalPlayerSpectator)
        {
            MultiplayerGameSceneReference.Instance.showKing_Btn.gameObject.SetActive(false);
        }

    }

    /// <summary>
    /// Adding this class methods to Unity Events:
    /// 1- GameStartEvent.
    /// 2- syncMovementHistoryEvent.
    /// 3- gameSyncEvent.
    /// 4- whiteTimeoutEvent.
    /// 5- blackTimeoutEvent.
    /// 6- drawTimeoutEvent.
    /// </summary>
    public void InitEventsListeners()
    {
        // GameStartEvent, turnEndEvent and chessmanMovementEvent belong to BoardManager; the other
        // four are this class's own events.
        BoardManager.Instance.GameStartEvent.AddListener(OnGameStart);
        syncMovementHistoryEvent.AddListener(OnReciveMovementHistory);
        gameSyncEvent.AddListener(OnGameSynced);
        whiteTimeoutEvent.AddListener(OnWhiteTimeOut);
        blackTimeoutEvent.AddListener(OnBlackTimeOut);
        drawTimeoutEvent.AddListener(OnDrawTimeOut);
        BoardManager.Instance.turnEndEvent.AddListener(OnTurnEnd);
        BoardManager.Instance.chessmanMovementEvent.AddListener(OnChessmanMove);
    }

    /// <summary>
    /// Show King To Local Player 50%.
    /// Hide King From Remote Player 100%.
    /// Hide Both From Spectator Player 0%.
    /// </summary>
    public void InitKingsVisibility()
    {

        // The sprite is the king object's first child. It is looked up once and then cached.
        if (whitekingSprite == null)
        {
            whitekingSprite = BoardManager.Instance.whiteKing.transform.GetChild(0).GetComponent<SpriteRenderer>();
        }
        if (BlackkingSprite == null)
        {
            BlackkingSprite = BoardManager.Instance.blackKing.transform.GetChild(0).GetComponent<SpriteRenderer>();
        }


        // A player sees their own king at half opacity and not the opponent's at all.
        if (!isLocalPlayerSpectator)
        {
            if (isLocalPlayerWhite)
            {
                whitekingSprite.color = halfTransparent;
                BlackkingSprite.color = transparent;
            }
            else
            {
                whitekingSprite.color = transparent;
                BlackkingSprite.color = halfTransparent;
            }
        }
        else
        {
            // Spectators see neither king.
            whitekingSprite.color = transparent;
            BlackkingSprite.color = transparent;
        }
    }

    IEnumerator AskoForMovementHistory()
    {
        // The loading UI stays up until OnReciveMovementHistory hides it.
        isMovementHistoryArrived = false;
        MultiplayerGameSceneReference.Instance.LoadingUi.Show();
        while (!isMovementHistoryArrived)
        {
            Debug.Log("Waiting for movement history");
            // The request is resent every 5 real seconds until a reply sets the flag. For example,
            // a reply after 7 seconds means two requests were sent.
            NetworkManager.Instance.SendGiveMeMovementHistory();
            yield return new WaitForSecondsRealtime(5);
        }
    }

    void OnGameStart()
    {
        Debug.Log("Game Start Event");

        // If I'm the slave then i need to get the movement history,
        // else just synced as I'm the master.
        if (PhotonNetwork.player.UserId != PhotonNetwork.masterClient.UserId)
        {
            StartCoroutine(AskoForMovementHistory());
        }
        else
        {
            gameSyncEvent.Invoke();
        }

        // The log is cleared, then it shows the welcome line and one line for the local role.
        ChatManager.Instance.ClearChatBox();
        ChatManager.Instance.WriteSystemMsgInChatBox(LocalizationManager.Instance.GetWord("inChat_WelcomeMsg"), Color.red);

        // Sending System Message Just To Players !!
        if (!isLocalPlayerSpectator)
        {
            ChatManager.Instance.WriteSystemMsgInChatBox(LocalizationManager.Instance.GetWord("inChat_PlayersMsg"), Color.red);
        }
        else
        {
            ChatManager.Instance.WriteSystemMsgInChatBox(LocalizationManager.Instance.GetWord("inChat_SpectatorMsg"), Color.red);
        }


    }

    /// <summary>
    /// Clears the history and replays each from/to pair through the normal select-and-move path,
    /// which rebuilds the board. fromPositions and toPositions are read by the same index, so
    /// toPositions must be at least as long as fromPositions.
    /// </summary>
    void OnReciveMovementHistory(Vector2[] fromPositions, Vector2[] toPositions)
    {
        // A reply slower than the 5-second resend comes twice: the board and the clocks are
        // already synced by the first.
        if (isMovementHistoryArrived) return;
        isMovementHistoryArrived = true;
        // Cleared so that the replay starts from an empty history.
        BoardManager.Instance.moveHistoryList.Clear();
        for (short i = 0; i < fromPositions.Length; i++)
        {
            // Each pair goes through the same select-then-move calls as a local move.
            BoardManager.Instance.SelectChessman((int)fromPositions[i].x, (int)fromPositions[i].y);
            BoardManager.Instance.MoveChessman((int)toPositions[i].x, (int)toPositions[i].y);
        }
        MultiplayerGameSceneReference.Instance.LoadingUi.Hide();
        gameSyncEvent.Invoke();
    }

    void OnGameSynced()
    {
        // The match clock always runs. The turn clock is skipped when TPT is -1.
        if (timePerTurn != -1)
        {
            StartCoroutine(TimeCounter());
        }
        StartCoroutine(GameTimeCounter());
    }

    void OnTurnEnd()
    {
        // Resetting the time for each turn.
        whitePlayerCurrentTimePerTurn = timePerTurn;
        blackPlayerCurrentTimePerTurn = timePerTurn;
        // Shows the reset clocks before the new turn count starts.
        UpdateTimeUi();
        // Starting the turn counting again.
        StartCoroutine(TimeCounter());

        // Unlock the show king if the 1- player doesn't use before and 2- still have a card.
        if (localPlayerToken > 0)
        {
            // ShowOpponentKingForOneTurn disables the button, and it comes back only while tokens
            // remain.
            MultiplayerGameSceneReference.Instance.showKing_Btn.interactable = true;
        }

        // Resetting the king transparancy
        if (isLocalPlayerWhite)
        {
            // Hides the opponent's king again in case it was revealed. The player's own king keeps
            // its half opacity.
            BlackkingSprite.color = transparent;
        }
        else
        {
            whitekingSprite.color = transparent;
        }
    }

    void OnChessmanMove(Vector2 from, Vector2 to)
    {
        // Only players send their moves over the network.
        if (isLocalPlayerSpectator)
        {
            return;
        }
        NetworkManager.Instance.SendChessmanMovement(from, to);
        Debug.Log(from + "  " + to);
    }


    void OnWhiteTimeOut()
    {
        Debug.Log("<Color='red'>White TimeOut</Color>");
        GameUiManager.Instance.UpdateStateUi(GameState.State.WhiteTimeOut);
    }

    void OnBlackTimeOut()
    {
        Debug.Log("<Color='red'>Black TimeOut</Color>");

        GameUiManager.Instance.UpdateStateUi(GameState.State.BlackTimeOut);
    }

    void OnDrawTimeOut()
    {
        Debug.Log("<Color='red'>Draw TimeOut</Color>");
        GameUiManager.Instance.UpdateStateUi(GameState.State.DrawTimeOut);
    }

    IEnumerator TimeCounter()
    {
        // The side is chosen once, from whose turn it is at the start. The loop ticks while that
        // side's clock and the match time are above zero, and while it is still that side's turn
        // or IsLast is false. Each tick updates the labels before decrementing, so with
        // timePerTurn 30 the clock reaches 0 after 30 ticks and the loop ends.
        if (BoardManager.Instance.Status.WhiteTurn)
        {
            while (whitePlayerCurrentTimePerTurn > 0 && gameTime > 0 && (BoardManager.Instance.Status.WhiteTurn || (!BoardManager.Instance.Status.WhiteTurn && !BoardManager.Instance.IsLast)))
            {
                yield return new WaitForSecondsRealtime(1);
                UpdateTimeUi();
                whitePlayerCurrentTimePerTurn--;
                // This only checks gameTime, which GameTimeCounter decreases. The draw event can
                // fire here as well as there, once: the loop ends with the match time.
                if (gameTime < 1)
                {
                    drawTimeoutEvent.Invoke();
                }
            }
        }
        else
        {
            while (blackPlayerCurrentTimePerTurn > 0 && gameTime > 0 && (!BoardManager.Instance.Status.WhiteTurn || (BoardManager.Instance.Status.WhiteTurn && !BoardManager.Instance.IsLast)))
            {
                yield return new WaitForSecondsRealtime(1);
                UpdateTimeUi();
                blackPlayerCurrentTimePerTurn--;
                if (gameTime < 1)
                {
                    drawTimeoutEvent.Invoke();
                }
            }
        }

        // White is checked first, so if both clocks are at 0 only the white timeout fires. A clock
        // value of -1 never raises a timeout.
        if (whitePlayerCurrentTimePerTurn < 1 && whitePlayerCurrentTimePerTurn != -1)
        {
            whiteTimeoutEvent.Invoke();
        }
        else if (blackPlayerCurrentTimePerTurn < 1 && blackPlayerCurrentTimePerTurn != -1)
        {
            blackTimeoutEvent.Invoke();
        }
    }

    IEnumerator GameTimeCounter()
    {
        // Counts down once per real second, so 5400 ticks make 90 minutes.
        while (gameTime > 0)
        {
            yield return new WaitForSecondsRealtime(1);
            gameTime--;
            MultiplayerGameSceneReference.Instance.gameTimer_TopMenu_Txt.text = RoomUtilityManager.Instance.FromSecondsToTimeFormat(gameTime);
        }

        if (gameTime < 1)
        {
            drawTimeoutEvent.Invoke();
        }

        // Shows the final value, which is 0 when the countdown runs out.
        MultiplayerGameSceneReference.Instance.gameTimer_TopMenu_Txt.text = RoomUtilityManager.Instance.FromSecondsToTimeFormat(gameTime);
    }

    /// <summary>
    /// The local label shows the local player's clock and the opponent label the other one.
    /// </summary>
    void UpdateTimeUi()
    {
        // For example, a local white player sees the white clock on the local label.
        MultiplayerGameSceneReference.Instance.localPlayerTimePerTurn_TopMenu_Txt.text = RoomUtilityManager.Instance.FromSecondsToTimeFormat(isLocalPlayerWhite ? whitePlayerCurrentTimePerTurn : blackPlayerCurrentTimePerTurn);
        MultiplayerGameSceneReference.Instance.opponentPlayerTimePerTurn_TopMenu_Txt.text = RoomUtilityManager.Instance.FromSecondsToTimeFormat(isLocalPlayerWhite ? blackPlayerCurrentTimePerTurn : whitePlayerCurrentTimePerTurn);
    }


    public void LeaveGameAndBackToHome()
    {
        // The scene changes right after LeaveRoom is called, without waiting for the leave to
        // finish.
        PhotonNetwork.LeaveRoom();
        SceneController.Instance.ChangeScene(2);
    }

    public void ShowOpponentKingForOneTurn()
    {
        if (isLocalPlayerWhite)
        {
            BlackkingSprite.color = normalTransparency;
        }
        else
        {
            whitekingSprite.color = normalTransparency;
        }


        // This method doesn't check the count itself. The button it disables here is re-enabled by
        // OnTurnEnd only while tokens remain above zero.
        localPlayerToken--;
        MultiplayerGameSceneReference.Instance.showKing_btn_txt.text = localPlayerToken + "";
        MultiplayerGameSceneReference.Instance.showKing_Btn.interactable = false;
    }

    public void ShowKings()
    {
        BlackkingSprite.color = normalTransparency;
        whitekingSprite.color = normalTransparency;
    }

}
