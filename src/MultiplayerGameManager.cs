/*
 * Runs one networked chess match scene. A second after load (real time), it reads the match
 * settings from the Photon room's custom properties, decides which network player is local and
 * which is the opponent, and sets up the top menu, camera side, king sprites and event listeners.
 * It then fires the board's game-start event. A non-master client keeps asking for the move
 * history and replays it onto the board, while the master counts as synced at once. Syncing starts
 * the per-turn and whole-match countdown coroutines, and each turn end refills both turn clocks.
 * The same class also handles timeouts, pause compensation, the show-king power-up, surrender,
 * leave and draw prompts, and a countdown that runs while the opponent is disconnected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class MultiplayerGameManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so it holds the most recently awakened manager; other scene code reaches the
    /// match through it.
    /// </summary>
    public static MultiplayerGameManager Instance;

    /// <summary>
    /// Both are assigned in InitLocalAndOpponentPlayer from whether the room master's player is
    /// this client.
    /// </summary>
    public NetworkPlayer localNetworkPlayer;
    public NetworkPlayer opponentNetworkPlayer;
    /// <summary>
    /// Set in Start before InitForPlayer runs, because the top menu, king visibility and move
    /// sending all read it.
    /// </summary>
    public bool isLocalPlayerSpectator;

    /// <summary>
    /// Ends the request loop in AskForMovementHistory and makes OnReciveMovementHistory ignore any
    /// later duplicate reply.
    /// </summary>
    public bool isMovementHistoryArrived;

    //time limit stuff
    public int gameTime; //time of the whole match
    /// <summary>
    /// Overwritten from the room's "TPT" property only when that value is nonzero. The value -1
    /// means no turn clock, and then TimeCounter is never started.
    /// </summary>
    public int timePerTurn;
    /// <summary>
    /// Seconds left in the current turn for each colour. Both are refilled to timePerTurn on every
    /// turn end, and the side not moving is held at the full value while TimeCounter runs.
    /// </summary>
    public int whitePlayerCurrentTimePerTurn;
    public int blackPlayerCurrentTimePerTurn;

    /// <summary>
    /// Only set in the tournament room, where it equals matchTokens and is shown in jokePut_txt.
    /// </summary>
    public int jokeputToken;
    public string matchId;
    /// <summary>
    /// matchTokens picks the cost text of the show-king prompt and is passed to the power-up
    /// purchase. matchBets is the denominator of the bets counter text.
    /// </summary>
    public int matchTokens;
    public int matchBets;

    /// <summary>
    /// Renderers on the first child of each king, cached on first use in InitKingsVisibility.
    /// Methods that recolour the kings assume that method has already run.
    /// </summary>
    SpriteRenderer whitekingSprite;
    SpriteRenderer BlackkingSprite;

    /// <summary>
    /// White tints at alpha 1, 0.5 and 0. Full opacity also serves as the marker that
    /// isOpponentKingVisible tests.
    /// </summary>
    Color normalTransparency;
    Color halfTransparent;
    Color transparent;

    public SyncMovementHistoryEvent syncMovementHistoryEvent;
    public UnityEvent gameSyncEvent;
    public UnityEvent whiteTimeoutEvent;
    public UnityEvent blackTimeoutEvent;
    public UnityEvent drawTimeoutEvent;

    /// <summary>
    /// Set true by OnGameSynced. Until then, OnTurnEnd ignores turn changes, such as those produced
    /// while replaying history.
    /// </summary>
    public bool isSynced;

    DateTime gameEndTime;
    DateTime blackTurnEndTime;
    DateTime whiteTurnEndTime;
    /// <summary>
    /// Wall-clock time of the last pause, read back on resume to work out how long the app was
    /// away.
    /// </summary>
    DateTime timeOnLastPause;

    /// <summary>
    /// Extra seconds a turn loop keeps running after a clock hits zero. Each such second takes one
    /// from it, so with 3 the loop runs three more seconds at zero before the timeout check.
    /// </summary>
    int lagTimer = 3;

    /// <summary>
    /// Seconds an opponent who left has to come back before it counts as their surrender.
    /// </summary>
    public float dcCounterDuration = 30f;

    /// <summary>
    /// Runs before any Start, so Instance is ready before other objects' Start methods look it up.
    /// </summary>
    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Waits one unscaled second before touching the room, then runs the setup in a fixed order.
    /// The room values come first, then the spectator flag, then the player roles, and last the UI
    /// and timers that depend on all three.
    /// </summary>
    IEnumerator Start()
    {
        yield return new WaitForSecondsRealtime(1f);
        InitVars();

        if (NetworkManager.Instance.spectatorNetworkPlayer.isSpectator)
        {
            Debug.Log("Yay I'm a Spectator");
            isLocalPlayerSpectator = true;
        }
        InitLocalAndOpponentPlayer();    
        InitForPlayer();
    }
    void InitVars()
    {
        // Cleared so a flag left over from an earlier match does not block the surrender prompt in
        // this one.
        NetworkManager.Instance.gameOver = false;

        //read variables from room
        matchId = PhotonNetwork.room.Name;
        // int.Parse throws if a property does not hold a plain integer, which would stop Start
        // before any UI is set up.
        matchTokens = int.Parse(PhotonNetwork.room.CustomProperties["TN"].ToString());
        matchBets = int.Parse(PhotonNetwork.room.CustomProperties["BN"].ToString());
        // The tournament room is recognised only by its name matching the constant.
        if (PhotonNetwork.room.Name==GameConstants.Values.challange_TournamentRoomName)
        {
            jokeputToken= int.Parse(PhotonNetwork.room.CustomProperties["TN"].ToString());
            MultiplayerGameSceneReference.Instance.jokePut_txt.text = jokeputToken.ToString();
        }
 

        normalTransparency = new Color(1f, 1f, 1f, 1f);
        halfTransparent = new Color(1f, 1f, 1f, 0.5f);
        transparent = new Color(1, 1, 1, 0);
    }
    void InitLocalAndOpponentPlayer()
    {
        // Only the room master configures the room for spectators; the other client simply takes
        // the normal player slot.
        if(NetworkManager.Instance.roomMasterNetworkPlayer.IsMe())
        {
            localNetworkPlayer = NetworkManager.Instance.roomMasterNetworkPlayer;
            opponentNetworkPlayer = NetworkManager.Instance.normalNetworkPlayer;
            ConfigurateRoomForSpectators();
        }
        else
        {
            opponentNetworkPlayer = NetworkManager.Instance.roomMasterNetworkPlayer;
            localNetworkPlayer = NetworkManager.Instance.normalNetworkPlayer;
        }
    }
    /// <summary>
    /// Publishes the room type and both players' user ids as room properties "RT", "P1" and "P2".
    /// It also raises the room limit to 50 clients, which leaves room beyond the two players.
    /// </summary>
    void ConfigurateRoomForSpectators()
    {
        ExitGames.Client.Photon.Hashtable infoProperty = new ExitGames.Client.Photon.Hashtable();
        infoProperty["RT"] = "Game";
        infoProperty["P1"] = NetworkManager.Instance.roomMasterNetworkPlayer.photonPlayer.UserId;
        infoProperty["P2"] = NetworkManager.Instance.normalNetworkPlayer.photonPlayer.UserId;

        PhotonNetwork.room.SetCustomProperties(infoProperty);
        PhotonNetwork.room.MaxPlayers = 50;
    }
    void InitForPlayer()
    {
        //handle gaming time
        if (int.Parse(PhotonNetwork.room.CustomProperties["TPT"].ToString()) != 0)
        {
            timePerTurn = int.Parse(PhotonNetwork.room.CustomProperties["TPT"].ToString());
        }

        whitePlayerCurrentTimePerTurn = timePerTurn;
        blackPlayerCurrentTimePerTurn = timePerTurn;

        //handle power up
        if (int.Parse(PhotonNetwork.room.CustomProperties["TN"].ToString()) != 0)
        {
            // Power-ups equal the user's "TK" balance divided by the match token cost, rounded
            // down. For example, a balance of 250 with a "TN" of 100 gives 2. The nonzero check
            // above keeps this from dividing by zero.
            localNetworkPlayer.nbrOfRemainingPowerUp =
           Mathf.FloorToInt(int.Parse(AccountConnectionManager.Instance.playFabUser.userVirtualCurrency["TK"].ToString()) / int.Parse(PhotonNetwork.room.CustomProperties["TN"].ToString()));
        }
        else
        {
            localNetworkPlayer.nbrOfRemainingPowerUp = 0;
        }
        MultiplayerGameSceneReference.Instance.showKing_btn_txt.text = localNetworkPlayer.nbrOfRemainingPowerUp + "";

        //handle bets
        localNetworkPlayer.nbrOfRemainingBets = int.Parse(PhotonNetwork.room.CustomProperties["BN"].ToString());

        // A bet count of -1 means unlimited and leaves the counter hidden. Otherwise it reads
        // remaining over total, for example "5/5".
        if (localNetworkPlayer.nbrOfRemainingBets != -1)
        {
            MultiplayerGameSceneReference.Instance.betsNbr_txt.gameObject.SetActive(true);
            MultiplayerGameSceneReference.Instance.betsNbr_txt.text = localNetworkPlayer.nbrOfRemainingBets + "/" + matchBets;
        }

        // InitEventsListeners must run before GameStartEvent is invoked below, or OnGameStart
        // would miss the start. InitKingsVisibility relies on the colours set in InitVars.
        InitGameTopMenuUi();
        InitKingsVisibility();
        InitEventsListeners();
        InitViewDirection();
        InitGameTime();
        if (PhotonNetwork.room.Name == GameConstants.Values.challange_TournamentRoomName)
        {
            FireBaseManager.Instance.ChangeTournementState(GameConstants.Values.challange_Started);
        }
        // This call reaches OnGameStart through the listener added a few lines above.
        BoardManager.Instance.GameStartEvent.Invoke();
    }
    void InitViewDirection()
    {
        // White views the board from the normal camera side, black from the inverse side.
        if(localNetworkPlayer.isPlayerWhite)
        {
            CameraSizeAndPositionManager.Instance.UpdateCameraPositionToBoardposition();
        }
        else
        {
            CameraSizeAndPositionManager.Instance.UpdateCameraPositionToBoardpositionInverse();
        }
    }
    void InitGameTime()
    {
        if (PhotonNetwork.room.Name == GameConstants.Values.challange_TournamentRoomName)
        {
            // The configured maximum is in minutes, so 10 becomes 600 seconds of match time.
            gameTime = PlayFabInventoryManager.Instance.challengeGameMaxTime * 60;
        }
        else
        {
            gameTime = PlayFabInventoryManager.Instance.chessGameMaxTime * 60;
        }

        gameEndTime = DateTime.Now.AddSeconds(gameTime);
        MultiplayerGameSceneReference.Instance.gameTimer_TopMenu_Txt.text = RoomUtilityManager.Instance.FromSecondsToTimeFormat(gameTime);
    }
    /// <summary>
    /// Fills names, avatars, team icons, the token balance and both turn clocks at their full
    /// value. It then strips controls that do not apply to the role: spectators lose power-up,
    /// token and draw controls and see a home icon on the surrender button, while tournament
    /// players also lose surrender.
    /// </summary>
    void InitGameTopMenuUi()
    {
        //inits top menu texts and images
        MultiplayerGameSceneReference.Instance.localPlayerName_TopMenu_Txt.text = localNetworkPlayer.playfabUser.AccountInfo.TitleInfo.DisplayName;
        MultiplayerGameSceneReference.Instance.opponentPlayerName_TopMenu_Txt.text = opponentNetworkPlayer.playfabUser.AccountInfo.TitleInfo.DisplayName;
        MultiplayerGameSceneReference.Instance.localPlayerTimePerTurn_TopMenu_Txt.text = RoomUtilityManager.Instance.FromSecondsToTimeFormat(timePerTurn);
        MultiplayerGameSceneReference.Instance.opponentPlayerTimePerTurn_TopMenu_Txt.text = RoomUtilityManager.Instance.FromSecondsToTimeFormat(timePerTurn);
        MultiplayerGameSceneReference.Instance.clientTokenNbr_txt.text = AccountConnectionManager.Instance.playFabUser.userVirtualCurrency["TK"].ToString();
        if (localNetworkPlayer.isPlayerWhite)
        {
            MultiplayerGameSceneReference.Instance.localPlayerTeamIcon_TopMenu_Image.sprite = MultiplayerGameSceneReference.Instance.whiteKing_Icon;
            MultiplayerGameSceneReference.Instance.opponentPlayerTeamIcon_Image.sprite = MultiplayerGameSceneReference.Instance.blackKing_Icon;
        }
        else
        {
            MultiplayerGameSceneReference.Instance.localPlayerTeamIcon_TopMenu_Image.sprite = MultiplayerGameSceneReference.Instance.blackKing_Icon;
            MultiplayerGameSceneReference.Instance.opponentPlayerTeamIcon_Image.sprite = MultiplayerGameSceneReference.Instance.whiteKing_Icon;
        }
        // The avatar download is skipped when no URL is set, so the image keeps its default.
        if(localNetworkPlayer.playfabUser.AccountInfo.TitleInfo.AvatarUrl!=null)
        {
            ImageLoader.Instance.LoadImageFromNet(localNetworkPlayer.playfabUser.AccountInfo.TitleInfo.AvatarUrl, MultiplayerGameSceneReference.Instance.localPlayerProfilePic_TopMenu_Image);
        }
        if (opponentNetworkPlayer.playfabUser.AccountInfo.TitleInfo.AvatarUrl != null)
        {
            ImageLoader.Instance.LoadImageFromNet(opponentNetworkPlayer.playfabUser.AccountInfo.TitleInfo.AvatarUrl, MultiplayerGameSceneReference.Instance.opponentPlayerProfilePic_Image);
        }

        if (isLocalPlayerSpectator)
        {
            MultiplayerGameSceneReference.Instance.showKing_Btn.gameObject.SetActive(false);
            MultiplayerGameSceneReference.Instance.clientTokenNbr_txt.transform.parent.gameObject.SetActive(false);
            MultiplayerGameSceneReference.Instance.askForDraw_Btn.gameObject.SetActive(false);
            MultiplayerGameSceneReference.Instance.surrender_Img.sprite = MultiplayerGameSceneReference.Instance.homeBtn_Img;
        }

        else if (PhotonNetwork.room.Name == GameConstants.Values.challange_TournamentRoomName)
        {
            MultiplayerGameSceneReference.Instance.clientTokenNbr_txt.transform.parent.gameObject.SetActive(false);
            MultiplayerGameSceneReference.Instance.showKing_Btn.gameObject.SetActive(false);
            MultiplayerGameSceneReference.Instance.askForDraw_Btn.gameObject.SetActive(false);
            MultiplayerGameSceneReference.Instance.surrender_Btn.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// A player sees their own king half transparent and the opponent's king fully hidden, while a
    /// spectator sees neither king. It can be called again, because renderers are only looked up
    /// while still null.
    /// </summary>
    public void InitKingsVisibility()
    {
        if(whitekingSprite==null)
        {
            whitekingSprite = BoardManager.Instance.whiteKing.transform.GetChild(0).GetComponent<SpriteRenderer>();
        }
        if (BlackkingSprite == null)
        {
            BlackkingSprite = BoardManager.Instance.blackKing.transform.GetChild(0).GetComponent<SpriteRenderer>();
        }

        if (!isLocalPlayerSpectator)
        {
            if (localNetworkPlayer.isPlayerWhite)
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
            whitekingSprite.color = transparent;
            BlackkingSprite.color = transparent;
        }
    }
    public void InitEventsListeners()
    {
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
    /// Shows the loading UI and resends the history request every 5 unscaled seconds until a reply
    /// sets the flag. A reply arriving after 7 seconds therefore follows two requests.
    /// </summary>
    IEnumerator AskForMovementHistory()
    {
        isMovementHistoryArrived = false;
        MultiplayerGameSceneReference.Instance.LoadingUi.Show(false);
        while (!isMovementHistoryArrived)
        {
            Debug.Log("Waiting for movement history");
            NetworkManager.Instance.SendGiveMeMovementHistory();
            yield return new WaitForSecondsRealtime(5);
        }

    }
    //Events handles

    void OnGameStart()
    {
        Debug.Log("Game Start Event");
        // Clients are compared by user id. Only the master skips the history request, since its
        // own board already holds the moves.
        if(PhotonNetwork.player.UserId != PhotonNetwork.masterClient.UserId)
        {
            StartCoroutine(AskForMovementHistory());
        }
        else
        {
            gameSyncEvent.Invoke();
        }

        //register player action msg to chat
        ChatManager.Instance.ClearChatBox();
        ChatManager.Instance.WriteSystemMsgInChatBox(LocalizationManager.Instance.GetWord("inChat_WelcomeMsg"), Color.red);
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
    /// The two arrays are paired by index, one move per index, and toPositions must be at least as
    /// long as fromPositions. Each move is replayed by selecting the piece at its from square and
    /// moving it, in array order.
    /// </summary>
    void OnReciveMovementHistory(Vector2[] fromPositions , Vector2[] toPositions)
    {
        // A reply slower than the 5-second resend comes twice: the board and the clocks are
        // already synced by the first.
        if (isMovementHistoryArrived) return;
        isMovementHistoryArrived = true;

        BoardManager.Instance.moveHistoryList.Clear();

        for (short i = 0; i < fromPositions.Length; i++)
        {

            // Positions arrive as floats and are truncated to board indices.
            BoardManager.Instance.SelectChessman((int)fromPositions[i].x, (int)fromPositions[i].y);

            if (BoardManager.Instance.selectedChessman is King)
            {
                //if castle left syn rok
                if (fromPositions[i].x - toPositions[i].x == 2)
                {
                    Debug.Log("King Castle Move 1");
                    BoardManager.Instance.MoveChessman((int)toPositions[i].x - 2, (int)toPositions[i].y);
                }
                //if castle right syn rok
                else if (toPositions[i].x - fromPositions[i].x == 2)
                {
                    Debug.Log("King Castle Move 2");
                    BoardManager.Instance.MoveChessman((int)toPositions[i].x + 1, (int)toPositions[i].y);
                }
                //if normal king move
                else
                {
                    Debug.Log("King Normal Move");
                    BoardManager.Instance.MoveChessman((int)toPositions[i].x, (int)toPositions[i].y);
                }
            }

            else
            {
                BoardManager.Instance.MoveChessman((int)toPositions[i].x, (int)toPositions[i].y);
            }



        }
        // Hiding the loading UI and raising the sync event starts the timers only after the whole
        // history is on the board.
        MultiplayerGameSceneReference.Instance.LoadingUi.Hide();
        gameSyncEvent.Invoke();
    }
    /// <summary>
    /// Always starts the match clock, but starts the turn clock only when turns are timed.
    /// </summary>
    void OnGameSynced()
    {
        ChatManager.Instance.WriteDebugMsgInChatBox("game data synced", Color.green);
        isSynced = true;
        if (timePerTurn != -1)
        {
            ChatManager.Instance.WriteDebugMsgInChatBox("turn timer started", Color.green);
            StartCoroutine(TimeCounter());
        }
        StartCoroutine(GameTimeCounter());
    }
    /// <summary>
    /// Refills both turn clocks and starts a new TimeCounter for the side now to move. The previous
    /// coroutine leaves its loop once it sees the turn has passed.
    /// </summary>
    void OnTurnEnd()
    {
        // Turn changes that are not the latest position are ignored, and so are those replayed
        // from history before the game is synced, so they do not reset clocks or start extra
        // timer coroutines.
        if (!BoardManager.Instance.IsLast || !isSynced) return;

        whitePlayerCurrentTimePerTurn = timePerTurn;
        blackPlayerCurrentTimePerTurn = timePerTurn;
        UpdateTimeUi();
        if (isSynced && timePerTurn != -1)
        {
            ChatManager.Instance.WriteDebugMsgInChatBox("turn timer refresh", Color.green);
                StartCoroutine(TimeCounter());
        }
            ChatManager.Instance.WriteDebugMsgInChatBox("Remaining PowerUps : " + localNetworkPlayer.nbrOfRemainingPowerUp, Color.green);
            ChatManager.Instance.WriteDebugMsgInChatBox("Remaining Bets : " + localNetworkPlayer.nbrOfRemainingBets, Color.green);
            
        // The show-king button comes back only if power-ups remain or are unlimited (-1), and the
        // same holds for bets.
        if(localNetworkPlayer.nbrOfRemainingPowerUp > 0 || localNetworkPlayer.nbrOfRemainingPowerUp == -1)
        {
            if(localNetworkPlayer.nbrOfRemainingBets > 0 || localNetworkPlayer.nbrOfRemainingBets==-1)
                MultiplayerGameSceneReference.Instance.showKing_Btn.interactable = true;
        }

        // Re-hides the opponent's king at every turn end, which is what limits a revealed king to
        // one turn.
        if (localNetworkPlayer.isPlayerWhite)
        {
            BlackkingSprite.color = transparent;
        }
        else
        {
            whitekingSprite.color = transparent;
        }
    }
    void OnChessmanMove(Vector2 from, Vector2 to)
    {
        // Spectators also produce board movement events, but only the two players broadcast their
        // moves.
        if (isLocalPlayerSpectator) return;
        NetworkManager.Instance.SendChessmanMovement(from, to);
        Debug.Log(from + "  " + to);
    }
    void OnWhiteTimeOut()
    {
        Debug.Log("<Color='red'>White TimeOut</Color>");
        ChatManager.Instance.WriteDebugMsgInChatBox("White TimeOut", Color.green);
        GameUiManager.Instance.UpdateStateUi(GameState.State.WhiteTimeOut);

    }
    void OnBlackTimeOut()
    {
        Debug.Log("<Color='red'>Black TimeOut</Color>");
        ChatManager.Instance.WriteDebugMsgInChatBox("Black TimeOut", Color.green);

        GameUiManager.Instance.UpdateStateUi(GameState.State.BlackTimeOut);
    }
    void OnDrawTimeOut()
    {
        Debug.Log("<Color='red'>Draw TimeOut</Color>");

        ChatManager.Instance.WriteDebugMsgInChatBox("Draw TimeOut", Color.green);
        GameUiManager.Instance.UpdateStateUi(GameState.State.DrawTimeOut); 
    }
    /// <summary>
    /// One coroutine per turn, bound to the side that was moving when it started. The loop also
    /// keeps running while the board is not on its latest position, so stepping through older moves
    /// does not stop the clock.
    /// </summary>
    IEnumerator TimeCounter()
    {
        if (timePerTurn == -1) yield return null;

        Debug.Log("Coroutine running");
        if (BoardManager.Instance.Status.WhiteTurn)
        {
            while (
              whitePlayerCurrentTimePerTurn + lagTimer > 0 &&
              (
                BoardManager.Instance.Status.WhiteTurn ||
                (
                !BoardManager.Instance.Status.WhiteTurn &&
                !BoardManager.Instance.IsLast
                )
              )
            )
            {
                Debug.Log("White :" + whitePlayerCurrentTimePerTurn);
                // Waits in unscaled time, so the clock runs at the same speed whatever the
                // timeScale.
                yield return new WaitForSecondsRealtime(1);
                // The side not moving is held at a full turn on every tick.
                blackPlayerCurrentTimePerTurn = timePerTurn;
                UpdateTimeUi();
                // For example, with timePerTurn 30 and lagTimer 3, white's clock reaches 0 after
                // 30 seconds, runs 3 more seconds at zero, and the loop exits at 33 seconds.
                if (whitePlayerCurrentTimePerTurn > 0)
                {
                    whitePlayerCurrentTimePerTurn -= 1;
                }
                else
                {
                    lagTimer -= 1;
                }

                //in case of expired game time
                if (gameTime <= 0)
                {
                    drawTimeoutEvent.Invoke();
                }
            }
        }
        else
        {
            while (
             blackPlayerCurrentTimePerTurn + lagTimer > 0 &&
            (
                !BoardManager.Instance.Status.WhiteTurn ||
                (
                BoardManager.Instance.Status.WhiteTurn &&
                !BoardManager.Instance.IsLast
                )
             )
            )
            {
                Debug.Log("Black :" + blackPlayerCurrentTimePerTurn);
                yield return new WaitForSecondsRealtime(1);
                whitePlayerCurrentTimePerTurn = timePerTurn;
                UpdateTimeUi();
                if (blackPlayerCurrentTimePerTurn > 0)
                {
                    blackPlayerCurrentTimePerTurn -= 1;
                }else
                {
                    lagTimer -= 1;
                }
                //in case of expired game time
                if (gameTime <= 0)
                {
                    drawTimeoutEvent.Invoke();
                }
            }
        }
        // Only a clock below 1 raises a timeout. A loop that ended because the turn passed finds
        // both clocks already refilled by OnTurnEnd, so no timeout fires.
        if (whitePlayerCurrentTimePerTurn < 1 && whitePlayerCurrentTimePerTurn!=-1 )
        {
            whiteTimeoutEvent.Invoke();
        }

        else if (blackPlayerCurrentTimePerTurn < 1 && blackPlayerCurrentTimePerTurn != -1)
        {
            blackTimeoutEvent.Invoke();
        }
    }

    /// <summary>
    /// On resume, whole elapsed seconds are taken off the match clock, which floors at 0. For
    /// example, 600 seconds left and a 75.8-second pause give 525. The per-turn clocks are not
    /// adjusted here.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        if(pause)
        {
            timeOnLastPause = DateTime.Now;
            ChatManager.Instance.WriteDebugMsgInChatBox("Game paused with time = " + DateTime.Now, Color.green);
        }
        else
        {
            int timeDifference = (int)(DateTime.Now - timeOnLastPause).TotalSeconds;
            int gameTimeResult = gameTime - timeDifference;
            gameTime = gameTimeResult < 0 ? 0 : gameTimeResult;
            ChatManager.Instance.WriteDebugMsgInChatBox("Game conintued with time = " + DateTime.Now, Color.green);
            ChatManager.Instance.WriteDebugMsgInChatBox("Diff between pause & conintue time = " + timeDifference, Color.green);
        }
    }
    /// <summary>
    /// Counts the match clock down once per unscaled second and refreshes the top menu text. When
    /// the clock reaches zero the match is declared a draw.
    /// </summary>
    IEnumerator GameTimeCounter()
    {

        ChatManager.Instance.WriteDebugMsgInChatBox("game timer started", Color.green);

        while (gameTime > 0)
        {
            yield return new WaitForSecondsRealtime(1);
            gameTime -= 1;
            MultiplayerGameSceneReference.Instance.gameTimer_TopMenu_Txt.text = RoomUtilityManager.Instance.FromSecondsToTimeFormat(gameTime);
        }

        if (gameTime <= 0)
        {
            drawTimeoutEvent.Invoke();
        }
        MultiplayerGameSceneReference.Instance.gameTimer_TopMenu_Txt.text = RoomUtilityManager.Instance.FromSecondsToTimeFormat(gameTime);

    }
    /// <summary>
    /// The local text always shows the clock of the local player's own colour, and the opponent
    /// text shows the other colour.
    /// </summary>
    void UpdateTimeUi()
    {
        if (localNetworkPlayer.isPlayerWhite)
        {
            MultiplayerGameSceneReference.Instance.localPlayerTimePerTurn_TopMenu_Txt.text =
            RoomUtilityManager.Instance.FromSecondsToTimeFormat(whitePlayerCurrentTimePerTurn);
            MultiplayerGameSceneReference.Instance.opponentPlayerTimePerTurn_TopMenu_Txt.text =
                RoomUtilityManager.Instance.FromSecondsToTimeFormat(blackPlayerCurrentTimePerTurn);
        }
        else if(!localNetworkPlayer.isPlayerWhite)
        {
            MultiplayerGameSceneReference.Instance.localPlayerTimePerTurn_TopMenu_Txt.text =
             RoomUtilityManager.Instance.FromSecondsToTimeFormat(blackPlayerCurrentTimePerTurn);

            MultiplayerGameSceneReference.Instance.opponentPlayerTimePerTurn_TopMenu_Txt.text =
         RoomUtilityManager.Instance.FromSecondsToTimeFormat(whitePlayerCurrentTimePerTurn);
        }

    }
    public void LeaveGameAndBackToHome()
    {
        PhotonNetwork.LeaveRoom();
        // Loads the scene with build index 2 after leaving the room.
        SceneController.Instance.ChangeScene(2);
    }
    /// <summary>
    /// The prompt text names the cost for 1, 10 or 100 tokens; any other token value keeps the
    /// 1-token text. Confirming only starts the purchase, and the king is revealed separately by
    /// OnPowerUpPurshaced.
    /// </summary>
    public void ShowOpponentKingForOneTurn()
    {
        string showOpponentKingPrompt_txt = "showOpponentKingPrompt_1Token";
        switch (matchTokens)
        {
            case 1:
                showOpponentKingPrompt_txt = "showOpponentKingPrompt_1Token";
                break;
            case 10:
                showOpponentKingPrompt_txt = "showOpponentKingPrompt_10Token";
                break;
            case 100:
                showOpponentKingPrompt_txt = "showOpponentKingPrompt_100Token";
                break;

            default:

                break;
        }

        NotificationManager.Instance.ShowPromp
        (
            LocalizationManager.Instance.GetWord("showOpponentKingPrompt_title"),
            LocalizationManager.Instance.GetWord("showOpponentKingPrompt_description_part1") + " " + LocalizationManager.Instance.GetWord(showOpponentKingPrompt_txt) + " " + LocalizationManager.Instance.GetWord("showOpponentKingPrompt_description_part2")
            ,
            LocalizationManager.Instance.GetWord("showOpponentKingPrompt_ok"),
            LocalizationManager.Instance.GetWord("showOpponentKingPrompt_cancel"),

            () =>
            {
                PlayFabInventoryManager.Instance.PurchaseShowKingPowerUp(matchTokens);
                NotificationManager.Instance.HidePrompt();
            },
            () =>
            {
                NotificationManager.Instance.HidePrompt();
            }
        );
    }
    /// <summary>
    /// Makes the opponent's king opaque until the next OnTurnEnd hides it again. It spends one
    /// power-up, locks the button for this turn and tells the other client which colour used it.
    /// </summary>
    public void OnPowerUpPurshaced()
    {
        if (localNetworkPlayer.isPlayerWhite)
        {
            BlackkingSprite.color = normalTransparency;
        }
        else
        {
            whitekingSprite.color = normalTransparency;
        }
        localNetworkPlayer.nbrOfRemainingPowerUp--;

        MultiplayerGameSceneReference.Instance.showKing_btn_txt.text = localNetworkPlayer.nbrOfRemainingPowerUp + "";

        MultiplayerGameSceneReference.Instance.showKing_Btn.interactable = false;

        NetworkManager.Instance.SendPowerUpUsed(localNetworkPlayer.isPlayerWhite);
    }
    /// <summary>
    /// Returns true only when the opponent king's sprite is exactly opaque white, the colour set by
    /// OnPowerUpPurshaced or ShowKings.
    /// </summary>
    public bool isOpponentKingVisible()
    {
        if (localNetworkPlayer.isPlayerWhite)
        {
            if (BlackkingSprite.color == normalTransparency)
            {
                return true;
            }
        }
        else
        {
            if (whitekingSprite.color == normalTransparency)
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Makes both kings fully opaque, whatever the local player's colour or spectator status.
    /// </summary>
    public void ShowKings()
    {
        BlackkingSprite.color = normalTransparency;
        whitekingSprite.color = normalTransparency;
    }
    public void TryToReconnect()
    {
        PhotonNetwork.Reconnect();
        // The loading UI is shown only if a main-scene reference manager exists.
        if (MainSceneReferenceManager.Instance != null)
        {
            MainSceneReferenceManager.Instance.LoadingUi.Show(false);
        }
    }
    /// <summary>
    /// A player whose game is still running is asked to surrender; confirming sends the surrender
    /// with their colour and then leaves. Spectators, and anyone after the game is over, get a
    /// plain leave prompt.
    /// </summary>
    public void ShowSurrenderOrLeavePrompt()
    {
        if (!isLocalPlayerSpectator && !NetworkManager.Instance.gameOver)
        {
            NotificationManager.Instance.ShowPromp
            (
                LocalizationManager.Instance.GetWord("surrenderPrompt_title"),
                LocalizationManager.Instance.GetWord("surrenderPrompt_description"),
                LocalizationManager.Instance.GetWord("surrenderPrompt_ok"),
                LocalizationManager.Instance.GetWord("surrenderPrompt_cancel"),

                () =>
                {
                    NetworkManager.Instance.SendSurrender(localNetworkPlayer.isPlayerWhite);
                    LeaveGameAndBackToHome();
                }
                ,
                 () =>
                 {
                     NotificationManager.Instance.HidePrompt();
                 }
            );
        }
        else
        {
            NotificationManager.Instance.ShowPromp
            (
               LocalizationManager.Instance.GetWord("leaveGamePrompt_title"),
               LocalizationManager.Instance.GetWord("leaveGamePrompt_description"),
               LocalizationManager.Instance.GetWord("leaveGamePrompt_ok"),
               LocalizationManager.Instance.GetWord("leaveGamePrompt_cancel"),
               () =>
               {
                   LeaveGameAndBackToHome();
               },
               () =>
               {
                   NotificationManager.Instance.HidePrompt();
               }
            );
        }

        
    }
    public void AskForDraw()
    {
        // The button is locked so the request cannot be sent again while it is pending; the
        // request goes to the opponent only.
        MultiplayerGameSceneReference.Instance.askForDraw_Btn.interactable = false;
        NetworkManager.Instance.SendAskForDraw(opponentNetworkPlayer.photonPlayer);
    }
    public void ShowAskForDrawPrompt()
    {
        // Accepting sends the deal draw with no target player, while declining answers the
        // opponent directly.
        NotificationManager.Instance.ShowPromp
           (
               LocalizationManager.Instance.GetWord("askForDrawPrompt_title"),
               LocalizationManager.Instance.GetWord("askForDrawPrompt_description"),
               LocalizationManager.Instance.GetWord("askForDrawPrompt_ok"),
               LocalizationManager.Instance.GetWord("askForDrawPrompt_cancel"),
               () =>
               {
                   NotificationManager.Instance.HidePrompt();
                   NetworkManager.Instance.SendDealDraw();
               },
               () =>
               {
                   NetworkManager.Instance.SendNoDealDraw(opponentNetworkPlayer.photonPlayer);
                   NotificationManager.Instance.HidePrompt();
               }
           );
    }
    public void StartDcCounter()
    {
        // Invoke finds the method by its name as a string, so renaming
        // OpponentLeftTheGameAndDidntBack breaks the countdown without any compile error.
        Invoke("OpponentLeftTheGameAndDidntBack", dcCounterDuration);
    }
    public void StopDcCounter()
    {
        // CancelInvoke with a name cancels every pending call of that method, including ones from
        // repeated StartDcCounter calls.
        if (IsInvoking("OpponentLeftTheGameAndDidntBack"))
        {
            CancelInvoke("OpponentLeftTheGameAndDidntBack");
        }
    }
    /// <summary>
    /// Records the opponent's surrender: a white local player wins by BlackSurrender, and a black
    /// local player by WhiteSurrender.
    /// </summary>
    public void OpponentLeftTheGameAndDidntBack()
    {
        GameState.State gameState;

        if (localNetworkPlayer.isPlayerWhite)
        {
            gameState = GameState.State.BlackSurrender;
        }
        else
        {
            gameState = GameState.State.WhiteSurrender;
        }
        GameUiManager.Instance.UpdateStateUi(gameState);
    }
}
/// <summary>
/// Carries the from and to position arrays of a move history. It is marked Serializable so the
/// event field can be set up in the Inspector.
/// </summary>
[Serializable]
public class SyncMovementHistoryEvent : UnityEvent<Vector2[], Vector2[]>
{

}
