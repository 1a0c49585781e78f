/*
 * Keeps a single persistent Photon manager for a two-player chess game, covering lobby rooms,
 * in-game play and the reconnect prompts. Photon callbacks are routed by the flags isLeaveCalled,
 * isInGame, gameOver and isDisconnected, so each flag must be set before the call whose callback
 * reads it. The two seats are roomMasterNetworkPlayer (the UI's player 1) and normalNetworkPlayer
 * (player 2), with any other in-game users kept in spectatorsList; each seat is filled from room
 * custom properties and an asynchronous PlayFab account lookup keyed by the Photon UserId. RPCs
 * through the shared photonView carry readiness, team colour and game start in the lobby room,
 * then moves, history sync, power-ups, surrender, draw offers and chat during a game.
 */
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using PlayFab.ClientModels;
using PlayFab;
using DG.Tweening;
using Firebase.Auth;
using Firebase.Database;
using UnityEngine.UI;

/// <summary>
/// A MonoBehaviour singleton whose PUN callbacks and [PunRPC] methods are found by name, so
/// renaming any of them silently stops it from being called.
/// </summary>
public class NetworkManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to run Awake; later instances destroy their GameObject and leave
    /// this unchanged.
    /// </summary>
    public static NetworkManager Instance;

    AccountConnectionManager accountManager;
    PhotonView photonView;

    /// <summary>
    /// Set in OnJoinedRoom and read later by InitRoomInteractionBtn and the join handlers, so those
    /// depend on a room having been joined first.
    /// </summary>
    Room currentRoom;

    /// <summary>
    /// Read once by OnJoinRoomAndTheGameDidntStarted when it contains an "RN" key, then cleared
    /// there.
    /// </summary>
    public Dictionary<string, string> lastJoinedRoomData = new Dictionary<string, string>();

    /// <summary>
    /// Set by LeaveLobbyRoom just before leaving, so that OnLeftRoom treats the departure as a
    /// deliberate lobby-room exit; OnLeaveLobbyRoom resets it.
    /// </summary>
    bool isLeaveCalled;
    /// <summary>
    /// True from game start (RPC_StartGame or joining a room whose RT is "Game") until
    /// OnLeaveGameRoom; it decides whether joins and leaves count as lobby or game events.
    /// </summary>
    bool isInGame;
    /// <summary>
    /// Checked by OnLeftRoom and OnOpponentDc; OnGameOver clears it once the room is left.
    /// </summary>
    public bool gameOver;

    /// <summary>
    /// The master-client seat, shown in the player1 UI fields; in a running game it holds the user
    /// whose UserId equals room property P1.
    /// </summary>
    public NetworkPlayer roomMasterNetworkPlayer = new NetworkPlayer();
    /// <summary>
    /// The second seat, shown in the player2 UI fields; its isReadyToStartTheGame gates the
    /// master's start button, and in a game it holds room property P2's user.
    /// </summary>
    public NetworkPlayer normalNetworkPlayer = new NetworkPlayer();

    /// <summary>
    /// Users in a running game who are neither P1 nor P2; cleared whenever this client leaves a
    /// game room.
    /// </summary>
    public List<NetworkPlayer> spectatorsList = new List<NetworkPlayer>();

    /// <summary>
    /// Filled only when this client finds itself among the spectators in
    /// OnJoinRoomAndTheGameStarted; OnLeftRoom clears its isSpectator.
    /// </summary>
    public NetworkPlayer spectatorNetworkPlayer = new NetworkPlayer();

    /// <summary>
    /// Set by Reconnect so that the next OnJoinedLobby rejoins the running match rather than
    /// refreshing the room list.
    /// </summary>
    bool isDisconnected;

    /// <summary>
    /// Together with a lost connection, it decides whether resuming the app shows the reconnect
    /// prompt.
    /// </summary>
    public bool accountLogged;

    [Header("Photon Params")]
    public string photonAppId;

    public string photonVersion;

    public float gameVersion;

    /// <summary>
    /// The first instance claims Instance, and any duplicate destroys its own GameObject. The first
    /// object is then kept across scene loads.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(this.gameObject);
        }

        DontDestroyOnLoad(this.gameObject);
    }

    void Start()
    {
        // The RPC helpers below all send through this view, so Start must run before any Send
        // method is called.
        photonView = PhotonView.Get(this);
        Screen.sleepTimeout = SleepTimeout.NeverSleep; //disable the deep sleep mode of the device

        // Set audio volume on start
        if (PlayerPrefs.GetInt("Audio") != -1)
        {
            // PlayerPrefs.GetInt returns 0 for a missing "Audio" key, so audio is on unless -1 has
            // been stored; both Unity's listener and Soundy's master volume are set to 1 or to 0
            // together.
            AudioListener.volume = 1;
            DoozyUI.Soundy.Instance.masterVolume = 1;
        }
        else
        {
            AudioListener.volume = 0;
            DoozyUI.Soundy.Instance.masterVolume = 0;
        }
    }

    #region StandardCallBacks


    /// <summary>
    /// Only resuming is handled. If Photon dropped while the app was paused and the user is logged
    /// in, the lobby reconnect prompt is shown.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
        }
        else
        {
            if (!PhotonNetwork.connected && accountLogged)
            {
                ReconnectToLobby();
            }
        }
    }

    #endregion

    #region Photon Callbacks

    /// <summary>
    /// Runs after connecting or reconnecting to the Photon lobby. It marks the user as in the lobby
    /// in Firebase, starts listening for their online-state changes, and then either lists rooms or
    /// rejoins a match.
    /// </summary>
    void OnJoinedLobby()
    {
        Debug.Log("Connected to photon Lobby");
        Debug.Log("countOfPlayers  : " + PhotonNetwork.countOfPlayers);
        Debug.Log("countOfPlayersInRooms  : " + PhotonNetwork.countOfPlayersInRooms);
        Debug.Log("countOfPlayersOnMaster  : " + PhotonNetwork.countOfPlayersOnMaster);
        Debug.Log("countOfRooms  : " + PhotonNetwork.countOfRooms);
        Debug.Log("NickName  : " + PhotonNetwork.player.NickName);
        Debug.Log("UserId  : " + PhotonNetwork.player.UserId);

        if (MainSceneReferenceManager.Instance != null)
        {
            MainSceneReferenceManager.Instance.LoadingUi.Hide();
        }

        // The lobby state set here to true is set back to false in OnJoinedRoom, and the listener
        // added next is removed there too.
        FireBaseManager.Instance.ChangeOnlineUserInLobbyState(true);

        FireBaseManager.Instance.AddListenerForOnlineStateChangeOfThisUser();

        // After Reconnect has set isDisconnected, the flag is consumed here and the client rejoins
        // the room named by MultiplayerGameManager.matchId, which OnJoinedRoom then routes to the
        // game branch.
        if (!isDisconnected)
        {
            RefreshRoomList();
        }
        else
        {
            isDisconnected = false;
            Debug.Log("cheking match : " + MultiplayerGameManager.Instance.matchId);
            PhotonNetwork.JoinRoom(MultiplayerGameManager.Instance.matchId);
        }


    }

    /// <summary>
    /// Decides from room property RT whether the joined room is a waiting lobby room or a running
    /// game.
    /// </summary>
    void OnJoinedRoom()
    {
        Debug.Log("On Joinned Room");

        // Leaving the lobby for a room reverses the Firebase state set in OnJoinedLobby.
        FireBaseManager.Instance.ChangeOnlineUserInLobbyState(false);

        FireBaseManager.Instance.RemoveListenerForOnlineStateChangeOfThisUser();

        currentRoom = PhotonNetwork.room;

        // "Game" goes to the running-game path; any other RT goes to the lobby-room path only
        // while isInGame is false. When isInGame is true and RT is not "Game", neither handler
        // runs.
        if (!isInGame && currentRoom.CustomProperties["RT"].ToString() != "Game")
        {
            OnJoinRoomAndTheGameDidntStarted();
        }
        else if (currentRoom.CustomProperties["RT"].ToString() == "Game")
        {
            OnJoinRoomAndTheGameStarted();
        }
    }

    /// <summary>
    /// A newcomer is a lobby opponent while no game is running, and during a game is a spectator or
    /// a returning player, which OnSpectatorJoinTheGame tells apart.
    /// </summary>
    void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
    {
        if (!isInGame)
        {
            OnPlayerJoinLobbyRoom(newPlayer);
        }
        else
        {
            OnSpectatorJoinTheGame(newPlayer);
        }
    }

    /// <summary>
    /// Compares Photon UserIds with PlayFab ids, because the join handlers use each UserId as the
    /// PlayFabId of the account lookup.
    /// </summary>
    void OnPhotonPlayerDisconnected(PhotonPlayer player)
    {
        Debug.Log("a player Dc. Id:" + player.UserId + "  |");

        // This reads the master seat's playfabUser.AccountInfo, which the asynchronous account
        // lookup fills in after the seat is assigned.
        if (!isInGame && player.UserId == roomMasterNetworkPlayer.playfabUser.AccountInfo.PlayFabId)
        {
            OnGameMasterLeaveTheLobbyRoom();
        }
        else if (!isInGame && player.UserId != roomMasterNetworkPlayer.playfabUser.AccountInfo.PlayFabId)
        {
            OnNormalPlayerLeaveTheLobbyRoom();
        }
        else if (isInGame && MultiplayerGameManager.Instance != null)
        {
            // In a game, only the opponent seat's user counts as an opponent disconnect, and only
            // while a ChatManager exists; anyone else who leaves is handled as a spectator.
            if (MultiplayerGameManager.Instance.opponentNetworkPlayer.photonPlayer.UserId == player.UserId
            && ChatManager.Instance != null)
            {
                OnOpponentDc(player);
            }
            else
            {
                OnSpectatorDc(player);
            }
        }
    }

    /// <summary>
    /// The order of the checks matters. A lost connection during a game comes first, then a
    /// requested lobby leave, a game-room leave and game over. Still being connected with no flag
    /// set means the master closed this client's connection (see KickPlayer2), and the last case is
    /// a lobby-room disconnect.
    /// </summary>
    void OnLeftRoom()
    {
        spectatorNetworkPlayer.isSpectator = false;

        // Put before the isLeaveCalled check so that a network drop during a game offers a match
        // reconnect even if a leave had been requested.
        if (!PhotonNetwork.connected && isInGame)
        {
            Reconnect();
        }
        else if (isLeaveCalled)
        {
            // isLeaveCalled is checked before isInGame, so a requested lobby leave is cleaned up
            // even if isInGame is also set.
            OnLeaveLobbyRoom();
        }
        else if (isInGame)
        {
            OnLeaveGameRoom();
        }
        else if (gameOver)
        {
            OnGameOver();
        }
        else if (PhotonNetwork.connected)
        {
            // No leave was requested, no game is running or ended, and the link is still up, so
            // the server removed this client; KickPlayer2's CloseConnection on the master leads
            // here.
            OnKickedByRoomMaster();
        }
        else
        {
            Debug.Log("<Color='blue'>Disconnected ........................</Color>");
            ReconnectToLobby();
        }
    }

    /// <summary>
    /// Handles a lost connection during a game. It marks the match for rejoin and stops the game
    /// manager's coroutines and sync, then lets the user either retry or log out.
    /// </summary>
    void Reconnect()
    {
        Debug.Log("PhotonNetwork Problem : Connection Problem");
        // OnJoinedLobby reads this flag after the retry reconnects, and then joins matchId.
        isDisconnected = true;
        MultiplayerGameManager.Instance.isSynced = false;
        // isSynced is cleared so that game state is fetched again after the rejoin, and coroutines
        // such as turn timers are stopped while offline.
        MultiplayerGameManager.Instance.StopAllCoroutines();

        // Confirm starts the game manager's own reconnect and shows the loading UI. Cancel adds a
        // LogoutManager to this object and logs out.
        NotificationManager.Instance.ShowPromp(LocalizationManager.Instance.GetWord("reconnectPrompt_title"), LocalizationManager.Instance.GetWord("reconnectPrompt_description"), LocalizationManager.Instance.GetWord("reconnectPrompt_ok"), LocalizationManager.Instance.GetWord("reconnectPrompt_cancel"), delegate
        {
            // on Confirm Btn click
            MultiplayerGameManager.Instance.TryToReconnect();
            MultiplayerGameSceneReference.Instance.LoadingUi.Show();
            NotificationManager.Instance.HidePrompt();

        }, delegate
        {
            // on Cancel Btn click
            gameObject.AddComponent<LogoutManager>().Logout();

        });

    }

    /// <summary>
    /// The lobby-side prompt: confirm calls PhotonNetwork.Reconnect and shows the main scene's
    /// loading UI, and cancel logs out. It uses MainSceneReferenceManager, so it expects the main
    /// scene to be loaded.
    /// </summary>
    void ReconnectToLobby()
    {
        Debug.Log("PhotonNetwork Problem : Connection Problem");

        NotificationManager.Instance.ShowPromp(LocalizationManager.Instance.GetWord("reconnectPrompt_title"), LocalizationManager.Instance.GetWord("reconnectPrompt_description"), LocalizationManager.Instance.GetWord("reconnectPrompt_ok"), LocalizationManager.Instance.GetWord("reconnectPrompt_cancel"), delegate
        {
            // on Confirm Btn click

            PhotonNetwork.Reconnect();
            MainSceneReferenceManager.Instance.LoadingUi.Show();
            NotificationManager.Instance.HidePrompt();

        }, delegate
        {
            // on Cancel Btn click
            gameObject.AddComponent<LogoutManager>().Logout();

        });

    }

    /// <summary>
    /// A MultiplayerGameManager exists only in the game scene, so its presence picks the match
    /// reconnect; otherwise, when still disconnected, the lobby prompt is shown and the main scene
    /// is loaded.
    /// </summary>
    void OnConnectionFail(DisconnectCause cause)
    {
        Debug.Log("PhotonNetwork Problem :Reconnection fail");
        if (MultiplayerGameManager.Instance != null)
        {
            Reconnect();
        }
        else if (!PhotonNetwork.connected)
        {
            ReconnectToLobby();
            // The prompt is shown before the scene change, so NotificationManager has to survive
            // that change for the prompt to stay visible.
            SceneController.Instance.ChangeScene("02_MainScene");
        }
    }
    #endregion

    #region My CallBacks

    /// <summary>
    /// Runs on the client already in the lobby room when a second player joins. It seats the
    /// newcomer as player 2, fetches their PlayFab account, and then fills the player 2 name,
    /// avatar, colour and bets.
    /// </summary>
    void OnPlayerJoinLobbyRoom(PhotonPlayer newPlayer)
    {
        Debug.Log("a player connected. Id:" + newPlayer.UserId);

        // The Photon UserId is passed as the PlayFabId, which needs the room to publish user ids;
        // CreateLobbyRoom sets PublishUserId.
        GetAccountInfoRequest request = new GetAccountInfoRequest();
        request.PlayFabId = newPlayer.UserId;
        // The seat gets its photonPlayer and an unready state at once, but playfabUser arrives
        // later in the callback, so code that runs in between sees the previous playfabUser.
        normalNetworkPlayer.photonPlayer = newPlayer;
        normalNetworkPlayer.isReadyToStartTheGame = false;

        PlayFabClientAPI.GetAccountInfo(request, delegate (GetAccountInfoResult userAccountInfo)
        {
            Debug.Log("user Info Arrived");

            PlayFabUser player = new PlayFabUser();
            player.AccountInfo = userAccountInfo.AccountInfo;

            normalNetworkPlayer.playfabUser = player;

            // In an ordinary room player 2 starts white, matching
            // InitRoomColorReadyStateToStartValues. In the tournament room player 2 is black and
            // the master's side is redrawn as white.
            if (PhotonNetwork.room.Name != GameConstants.Values.challange_TournamentRoomName)
            {
                normalNetworkPlayer.isPlayerWhite = true;
            }
            else
            {
                //change the normal player to black
                normalNetworkPlayer.isPlayerWhite = false;
                ChangeMasterTeamGraphicsToWhite();
            }

            // BN is parsed as an int; -1 stands for unlimited bets and is displayed as "∞" and
            // never decremented in RPC_SendPowerUpUsed.
            normalNetworkPlayer.nbrOfRemainingBets = int.Parse(PhotonNetwork.room.CustomProperties["BN"].ToString());

            if (MainSceneReferenceManager.Instance.player2Name_txt != null)
            {
                MainSceneReferenceManager.Instance.player2Name_txt.text = player.AccountInfo.TitleInfo.DisplayName;
            }

            // A null AvatarUrl falls back to the default sprite, but only if the image reference
            // exists.
            if (player.AccountInfo.TitleInfo.AvatarUrl != null)
            {
                ImageLoader.Instance.LoadImageFromNet(player.AccountInfo.TitleInfo.AvatarUrl, MainSceneReferenceManager.Instance.player2Image_image);
            }
            else if (MainSceneReferenceManager.Instance.player2Image_image != null)
            {
                MainSceneReferenceManager.Instance.player2Image_image.sprite = MainSceneReferenceManager.Instance.defaultProfileImage;
            }


        }, delegate (PlayFabError userAccountInfoError)
        {
            Debug.Log(userAccountInfoError);
        });

        // Runs without waiting for the account callback; with the room now at MaxPlayers 2, the
        // master's button becomes a kick button.
        InitRoomInteractionBtn();
    }

    /// <summary>
    /// A newcomer whose UserId matches neither P1 nor P2 is added to spectatorsList. A match means
    /// a seated player has come back: a system chat message is shown and, unless the game is over,
    /// the disconnect counter started in OnOpponentDc is stopped.
    /// </summary>
    void OnSpectatorJoinTheGame(PhotonPlayer newPlayer)
    {
        // P1 and P2 must be set on the room before a game starts, or ToString here throws on a
        // missing key.
        if (newPlayer.UserId != currentRoom.CustomProperties["P1"].ToString() &&
            newPlayer.UserId != currentRoom.CustomProperties["P2"].ToString())
        {
            NetworkPlayer spectator = new NetworkPlayer();
            spectator.photonPlayer = newPlayer;
            spectator.isSpectator = true;

            spectatorsList.Add(spectator);
        }
        else
        {
            // means reconnect

            DoozyUI.Soundy.Instance.PlaySound("Reconnect");

            //show msg
            ChatManager.Instance.WriteSystemMsgInChatBox("'" + newPlayer.NickName + "' "
                + LocalizationManager.Instance.GetWord("inChat_Reconnected"), Color.yellow);


            if (!gameOver)
            {
                MultiplayerGameManager.Instance.StopDcCounter();
            }

        }
    }

    /// <summary>
    /// Cleans up after this client asks to leave a lobby room. Both seats are replaced with blank
    /// NetworkPlayers and the room UI goes back to its starting buttons, texts and colours.
    /// </summary>
    void OnLeaveLobbyRoom()
    {
        Debug.Log("I leaved the lobby room");

        // Reset first, so that a later leave which is not requested is not taken for a lobby exit.
        isLeaveCalled = false;

        roomMasterNetworkPlayer = new NetworkPlayer();
        normalNetworkPlayer = new NetworkPlayer();

        InitRoomInteractionBtn();
        InitRoomToStartState();
        InitRoomColorReadyStateToStartValues();

        // inform user that he left the room
        Debug.Log("<Color='orange'>You just left the room</Color>");

    }

    /// <summary>
    /// Only the in-game flag and the spectator list are reset here; the seats keep their previous
    /// data until the next join overwrites them.
    /// </summary>
    void OnLeaveGameRoom()
    {
        Debug.Log("I leaved the game room");

        isInGame = false;

        //refresh the list of spectators every time we leave the game
        spectatorsList.Clear();

    }

    /// <summary>
    /// Clears gameOver so that the next OnLeftRoom is not routed here again.
    /// </summary>
    void OnGameOver()
    {
        gameOver = false;
    }

    /// <summary>
    /// Tells the kicked user, switches the main scene from the room panels back to the lobby
    /// panels, and then resets both seats and the room UI like a requested leave.
    /// </summary>
    void OnKickedByRoomMaster()
    {
        Debug.Log("<Color='Red'>The room master kicked you out</Color>");

        // The third argument is passed through to ShowNotification unchanged.
        NotificationManager.Instance.ShowNotification
        (LocalizationManager.Instance.GetWord("inRoomNotification_MasterKickedYou"), Color.red, 500f);

        MainSceneReferenceManager.Instance.topMenuScene.Show();
        MainSceneReferenceManager.Instance.lobbyScene.Show();

        MainSceneReferenceManager.Instance.roomTopMenuScene.Hide();
        MainSceneReferenceManager.Instance.roomScene.Hide();

        roomMasterNetworkPlayer = new NetworkPlayer();
        normalNetworkPlayer = new NetworkPlayer();

        InitRoomInteractionBtn();
        InitRoomToStartState();
        InitRoomColorReadyStateToStartValues();
    }


    /// <summary>
    /// When the master leaves a lobby room, the remaining client's data moves from the player 2
    /// seat into the master seat. Its name and avatar move from the player 2 UI to player 1, and
    /// player 2 goes back to waiting.
    /// </summary>
    void OnGameMasterLeaveTheLobbyRoom()
    {
        Debug.Log("Game master Left the LobbyRoom");

        roomMasterNetworkPlayer = new NetworkPlayer();

        // These are reference assignments: the new master seat shares the PhotonPlayer and
        // PlayFabUser objects that the old normal seat held before it was replaced.
        roomMasterNetworkPlayer.photonPlayer = normalNetworkPlayer.photonPlayer;
        roomMasterNetworkPlayer.playfabUser = normalNetworkPlayer.playfabUser;
        roomMasterNetworkPlayer.isPlayerWhite = false;
        roomMasterNetworkPlayer.isReadyToStartTheGame = false;

        normalNetworkPlayer = new NetworkPlayer();

        InitRoomInteractionBtn();
        // The UI is copied before player 2's text and sprite are reset, because the copy reads
        // them.
        MainSceneReferenceManager.Instance.player1Name_txt.text = MainSceneReferenceManager.Instance.player2Name_txt.text;
        MainSceneReferenceManager.Instance.player1Image_image.sprite = MainSceneReferenceManager.Instance.player2Image_image.sprite;
        MainSceneReferenceManager.Instance.player2Name_txt.text = LocalizationManager.Instance.GetWord("inRoom_WaitingForOpponent");
        MainSceneReferenceManager.Instance.player2Image_image.sprite = MainSceneReferenceManager.Instance.defaultProfileImage;
        InitRoomColorReadyStateToStartValues();
        InitRoomToStartState();
    }

    /// <summary>
    /// The master keeps its seat but loses the opponent: the colour goes back to black and the
    /// ready flag is cleared, as in the default layout InitRoomColorReadyStateToStartValues draws.
    /// </summary>
    void OnNormalPlayerLeaveTheLobbyRoom()
    {
        Debug.Log("Opponent Left the LobbyRoom");

        normalNetworkPlayer = new NetworkPlayer();

        roomMasterNetworkPlayer.isPlayerWhite = false;
        roomMasterNetworkPlayer.isReadyToStartTheGame = false;

        InitRoomInteractionBtn();
        InitRoomToStartState();
        InitRoomColorReadyStateToStartValues();
    }


    /// <summary>
    /// Fills the room screen for a lobby room that has not started. The master client in the player
    /// list goes to seat 1 and every other listed player to seat 2, and for each one the room
    /// settings are shown and a PlayFab account lookup fills the seat's UI.
    /// </summary>
    void OnJoinRoomAndTheGameDidntStarted()
    {
        MainSceneReferenceManager.Instance.LoadingUi.Hide();
        MainSceneReferenceManager.Instance.roomScene.Show();
        MainSceneReferenceManager.Instance.roomTopMenuScene.Show();
        MainSceneReferenceManager.Instance.topMenuScene.Hide();
        MainSceneReferenceManager.Instance.lobbyScene.Hide();
        MainSceneReferenceManager.Instance.lobbyPopupScene.Hide();

        // The room name comes from the server, because CreateLobbyRoom passes null; only its first
        // 4 characters are shown as the room id, and the tournament room shows none.
        if (PhotonNetwork.room.Name != GameConstants.Values.challange_TournamentRoomName)
        {
            MainSceneReferenceManager.Instance.roomId.text = currentRoom.Name.Substring(0, 4);
        }
        else
        {
            MainSceneReferenceManager.Instance.roomId.text = string.Empty;
        }

        // loop thought currentRoom player list and found the master
        for (int i = 0; i < PhotonNetwork.playerList.Length; i++)
        {
            // When the master joins its own new room the list holds only itself, so only this
            // branch runs and seat 2 stays on the waiting state.
            if (PhotonNetwork.playerList[i].IsMasterClient)
            {
                MainSceneReferenceManager.Instance.roomName.text = currentRoom.CustomProperties["RN"].ToString();
                MainSceneReferenceManager.Instance.roomToken.text = currentRoom.CustomProperties["TN"].ToString();
                // Example: BN "5" shows "5", and BN "-1" shows "∞".
                MainSceneReferenceManager.Instance.roomBetNbr.text =
                int.Parse(PhotonNetwork.room.CustomProperties["BN"].ToString()) == -1 ? "∞" : PhotonNetwork.room.CustomProperties["BN"].ToString();

                MainSceneReferenceManager.Instance.roomTimePerTurn.text = RoomUtilityManager.Instance.FromSecondsToTimeFormat((int)currentRoom.CustomProperties["TPT"]);

                // The master's account lookup; the callback also decides the colour, which is
                // black in an ordinary room and white in the tournament room.
                GetAccountInfoRequest roomMasterRequest = new GetAccountInfoRequest();
                roomMasterRequest.PlayFabId = PhotonNetwork.playerList[i].UserId;
                roomMasterNetworkPlayer.photonPlayer = PhotonNetwork.playerList[i];
                roomMasterNetworkPlayer.isReadyToStartTheGame = false;

                PlayFabClientAPI.GetAccountInfo(roomMasterRequest, delegate (GetAccountInfoResult userAccountInfo)
                {
                    Debug.Log("user Info Arrived");

                    PlayFabUser player = new PlayFabUser();
                    player.AccountInfo = userAccountInfo.AccountInfo;

                    roomMasterNetworkPlayer.playfabUser = player;

                    if (PhotonNetwork.room.Name != GameConstants.Values.challange_TournamentRoomName)
                    {
                        roomMasterNetworkPlayer.isPlayerWhite = false;
                    }
                    else
                    {
                        //change the master player to white
                        roomMasterNetworkPlayer.isPlayerWhite = true;
                        ChangeMasterTeamGraphicsToWhite();
                    }

                    // Each seat starts with the room's BN count of remaining bets.
                    roomMasterNetworkPlayer.nbrOfRemainingBets = int.Parse(PhotonNetwork.room.CustomProperties["BN"].ToString());

                    if (MainSceneReferenceManager.Instance.player1Name_txt != null)
                    {
                        MainSceneReferenceManager.Instance.player1Name_txt.text = player.AccountInfo.TitleInfo.DisplayName;
                    }

                    if (player.AccountInfo.TitleInfo.AvatarUrl != null)
                    {
                        ImageLoader.Instance.LoadImageFromNet(player.AccountInfo.TitleInfo.AvatarUrl, MainSceneReferenceManager.Instance.player1Image_image);
                    }
                    else if (MainSceneReferenceManager.Instance.player1Image_image != null)
                    {
                        MainSceneReferenceManager.Instance.player1Image_image.sprite = MainSceneReferenceManager.Instance.defaultProfileImage;
                    }


                }, delegate (PlayFabError userAccountInfoError)
                {
                    Debug.Log(userAccountInfoError);
                });

            }
            else
            {
                //get the last joined room data
                //because the current room contain the old data
                if (lastJoinedRoomData.ContainsKey("RN"))
                {
                    // The saved values are used for RN, TN and BN, but the time per turn is still
                    // read from currentRoom.
                    MainSceneReferenceManager.Instance.roomName.text = lastJoinedRoomData["RN"];
                    MainSceneReferenceManager.Instance.roomToken.text = lastJoinedRoomData["TN"];
                    MainSceneReferenceManager.Instance.roomBetNbr.text =
                    int.Parse(lastJoinedRoomData["BN"]) == -1 ? "∞" : lastJoinedRoomData["BN"];
                    // TPT is cast straight to int, so it must have been stored as an int;
                    // CreateLobbyRoom stores the TimePerTurn parameter.
                    MainSceneReferenceManager.Instance.roomTimePerTurn.text = RoomUtilityManager.Instance.FromSecondsToTimeFormat((int)currentRoom.CustomProperties["TPT"]);
                }
                else
                {
                    MainSceneReferenceManager.Instance.roomName.text = PhotonNetwork.room.CustomProperties["RN"].ToString();
                    MainSceneReferenceManager.Instance.roomToken.text = PhotonNetwork.room.CustomProperties["TN"].ToString();
                    MainSceneReferenceManager.Instance.roomBetNbr.text =
                    int.Parse(PhotonNetwork.room.CustomProperties["BN"].ToString()) == -1 ? "∞" : PhotonNetwork.room.CustomProperties["BN"].ToString();
                    MainSceneReferenceManager.Instance.roomTimePerTurn.text = RoomUtilityManager.Instance.FromSecondsToTimeFormat((int)PhotonNetwork.room.CustomProperties["TPT"]);
                }
                //the data is for this join only, a join from an invitation has none
                lastJoinedRoomData.Clear();

                // The non-master's ready button is enabled; the master's start button stays
                // disabled until an RPC_ChangeReadyState(true) arrives.
                MainSceneReferenceManager.Instance.startOrReady_Btn.interactable = true;


                // Seat 2 holds whichever non-master entry the loop finds; with MaxPlayers 2 that
                // is the joining client itself.
                GetAccountInfoRequest normalPlayerRequest = new GetAccountInfoRequest();
                normalPlayerRequest.PlayFabId = PhotonNetwork.playerList[i].UserId;
                normalNetworkPlayer.photonPlayer = PhotonNetwork.playerList[i];
                normalNetworkPlayer.isReadyToStartTheGame = false;

                PlayFabClientAPI.GetAccountInfo(normalPlayerRequest, delegate (GetAccountInfoResult userAccountInfo)
                {
                    Debug.Log("user Info Arrived");

                    PlayFabUser player = new PlayFabUser();
                    player.AccountInfo = userAccountInfo.AccountInfo;

                    normalNetworkPlayer.playfabUser = player;

                    // As in OnPlayerJoinLobbyRoom: white in an ordinary room, black in the
                    // tournament room with the master redrawn as white.
                    if (PhotonNetwork.room.Name != GameConstants.Values.challange_TournamentRoomName)
                    {
                        normalNetworkPlayer.isPlayerWhite = true;
                    }
                    else
                    {
                        //change the normal player to black
                        normalNetworkPlayer.isPlayerWhite = false;
                        ChangeMasterTeamGraphicsToWhite();
                    }

                    normalNetworkPlayer.nbrOfRemainingBets = int.Parse(PhotonNetwork.room.CustomProperties["BN"].ToString());

                    if (MainSceneReferenceManager.Instance.player2Name_txt != null)
                    {
                        MainSceneReferenceManager.Instance.player2Name_txt.text = player.AccountInfo.TitleInfo.DisplayName;
                    }

                    if (player.AccountInfo.TitleInfo.AvatarUrl != null)
                    {
                        ImageLoader.Instance.LoadImageFromNet(player.AccountInfo.TitleInfo.AvatarUrl, MainSceneReferenceManager.Instance.player2Image_image);
                    }
                    else if (MainSceneReferenceManager.Instance.player2Image_image != null)
                    {
                        MainSceneReferenceManager.Instance.player2Image_image.sprite = MainSceneReferenceManager.Instance.defaultProfileImage;
                    }

                }, delegate (PlayFabError userAccountInfoError)
                {
                    Debug.Log(userAccountInfoError);
                });

            }

        }

        //init the ready to start Txt
        MainSceneReferenceManager.Instance.notReady_Txt.gameObject.SetActive(false);

        // Runs after the loop, using the updated currentRoom and the master-client status to
        // choose between the start and ready buttons.
        InitRoomInteractionBtn();

    }

    /// <summary>
    /// Joining a room whose RT is "Game" sorts the player list into P1 (the master seat), P2 (the
    /// normal seat) and spectators, then marks the game as running and loads the game scene.
    /// </summary>
    void OnJoinRoomAndTheGameStarted()
    {

        #region SearchingAndSave_PlayersData


        //loop thought currentRoom player list and found the P1 , P2 and spectator
        for (int i = 0; i < PhotonNetwork.playerList.Length; i++)
        {
            // Unlike the lobby path, seating here uses the P1 and P2 properties and not
            // master-client status, and only playfabUser is fetched; colour and bets come from the
            // game scene's history sync.
            if (PhotonNetwork.playerList[i].UserId == currentRoom.CustomProperties["P1"].ToString())
            {
                GetAccountInfoRequest roomMasterRequest = new GetAccountInfoRequest();
                roomMasterRequest.PlayFabId = PhotonNetwork.playerList[i].UserId;
                roomMasterNetworkPlayer.photonPlayer = PhotonNetwork.playerList[i];

                PlayFabClientAPI.GetAccountInfo(roomMasterRequest, delegate (GetAccountInfoResult userAccountInfo)
                {
                    Debug.Log("user Info Arrived");

                    PlayFabUser player = new PlayFabUser();
                    player.AccountInfo = userAccountInfo.AccountInfo;

                    roomMasterNetworkPlayer.playfabUser = player;

                }, delegate (PlayFabError userAccountInfoError)
                {
                    Debug.Log(userAccountInfoError);
                });

            }
            else if (PhotonNetwork.playerList[i].UserId == currentRoom.CustomProperties["P2"].ToString())
            {
                // The account lookups are asynchronous, so playfabUser may arrive after the scene
                // change below.
                GetAccountInfoRequest normalPlayerRequest = new GetAccountInfoRequest();
                normalPlayerRequest.PlayFabId = PhotonNetwork.playerList[i].UserId;
                normalNetworkPlayer.photonPlayer = PhotonNetwork.playerList[i];

                PlayFabClientAPI.GetAccountInfo(normalPlayerRequest, delegate (GetAccountInfoResult userAccountInfo)
                {
                    Debug.Log("user Info Arrived");

                    PlayFabUser player = new PlayFabUser();
                    player.AccountInfo = userAccountInfo.AccountInfo;

                    normalNetworkPlayer.playfabUser = player;

                }, delegate (PlayFabError userAccountInfoError)
                {
                    Debug.Log(userAccountInfoError);
                });

            }
            else
            {
                // Every other user, this client included when it holds neither seat, is added as a
                // spectator.
                NetworkPlayer spectator = new NetworkPlayer();

                spectator.photonPlayer = PhotonNetwork.playerList[i];

                spectator.isSpectator = true;

                spectatorsList.Add(spectator);

                // check if you are a spectator or not
                if (PhotonNetwork.player.UserId == PhotonNetwork.playerList[i].UserId)
                {
                    Debug.Log("I'm a Spectator");

                    // A new object is created, so spectatorNetworkPlayer is not the same object as
                    // the entry just added to spectatorsList.
                    spectatorNetworkPlayer = new NetworkPlayer();

                    spectatorNetworkPlayer.photonPlayer = PhotonNetwork.playerList[i];
                    spectatorNetworkPlayer.isSpectator = true;
                }
            }

        }
        #endregion

        // Set before the scene change, so that joins and leaves from now on go to the in-game
        // handlers.
        isInGame = true;
        SceneController.Instance.ChangeScene("03_MultiplayerChessGame");

    }

    /// <summary>
    /// If gameOver is set, only a chat message is written. Otherwise the DC sound plays, a message
    /// is shown and the game manager's disconnect counter starts; OnSpectatorJoinTheGame stops it
    /// if the player comes back.
    /// </summary>
    void OnOpponentDc(PhotonPlayer player)
    {
        Debug.Log("Opponent Left the Game");

        // if == one of the players left the game
        if (gameOver)
        {
            ChatManager.Instance.WriteSystemMsgInChatBox("'" + player.NickName + "' "
            + LocalizationManager.Instance.GetWord("inChat_SomeOneLeftWhitoutWarning"), Color.yellow);
        }
        else
        {
            // Play DC Sound
            DoozyUI.Soundy.Instance.PlaySound("DC");

            //show msg
            ChatManager.Instance.WriteSystemMsgInChatBox("'" + player.NickName + "' "
            + LocalizationManager.Instance.GetWord("inChat_SomeOneLeft"), Color.yellow);

            MultiplayerGameManager.Instance.StartDcCounter();
        }
    }

    /// <summary>
    /// Removes only the first spectator whose UserId matches; the break ends the loop so indexes
    /// after the RemoveAt are not visited.
    /// </summary>
    void OnSpectatorDc(PhotonPlayer player)
    {
        Debug.Log("Spectator Left the Game");

        for (int i = 0; i < spectatorsList.Count; i++)
        {
            if (spectatorsList[i].photonPlayer.UserId == player.UserId)
            {
                spectatorsList.RemoveAt(i);
                break;
            }

        }
    }


    #endregion

    #region Photon Core Functions

    /// <summary>
    /// The flag must be set before LeaveRoom, because OnLeftRoom reads it to pick OnLeaveLobbyRoom.
    /// </summary>
    public void LeaveLobbyRoom()
    {
        isLeaveCalled = true;
        PhotonNetwork.LeaveRoom(true);
    }

    /// <summary>
    /// The loading UI shown here is hidden by OnJoinRoomAndTheGameDidntStarted once the join
    /// succeeds.
    /// </summary>
    public void JoinRoom(string roomId)
    {
        MainSceneReferenceManager.Instance.LoadingUi.Show();
        AdsManager.Instance.HideBanner();
        PhotonNetwork.JoinRoom(roomId);
    }

    /// <summary>
    /// Creates a two-seat Photon room with RT set to "Lobby" and this room's settings as custom
    /// properties. Then it resets the local seats' ready flags and the room UI.
    /// </summary>
    public void CreateLobbyRoom(bool isPublic, string roomName, int TokenNbr, int betsNbr, int TimePerTurn, string roomPassword)
    {
        MainSceneReferenceManager.Instance.LoadingUi.Show();
        AdsManager.Instance.HideBanner();

        // Keys stored: RT "Lobby", RN roomName, TN TokenNbr, BN betsNbr (with -1 read elsewhere as
        // unlimited), TPT TimePerTurn in seconds, and PW.
        ExitGames.Client.Photon.Hashtable roomProperties = new ExitGames.Client.Photon.Hashtable();

        roomProperties["RT"] = "Lobby";
        roomProperties["RN"] = roomName;
        roomProperties["TN"] = TokenNbr;
        roomProperties["BN"] = betsNbr;
        roomProperties["TPT"] = TimePerTurn;

        // The lobby lists every client's rooms, so a private room publishes a hash of its
        // password, never the password itself.
        if (!isPublic)
            roomProperties["PW"] = HashRoomPassword(roomName, roomPassword);
        else
            roomProperties["PW"] = "null";


        // PublishUserId lets every client read the others' UserIds, which this class uses as
        // PlayFab ids and to match P1 and P2.
        RoomOptions roomOptions = new RoomOptions() { MaxPlayers = 2, PublishUserId = true };
        // Only properties listed here can be read from RoomInfo in the lobby, which
        // RefreshRoomList and LobbyRoom.SetRoomData use; all six keys are exposed.
        string[] roomPropsInLobby = { "RT", "RN", "TN", "BN", "TPT", "PW" };

        roomOptions.CustomRoomPropertiesForLobby = roomPropsInLobby;

        roomOptions.CustomRoomProperties = roomProperties;
        roomOptions.EmptyRoomTtl = 0; // if it's zero the room will de deleted at the moment it's empty
        // A null name makes the server generate a unique room name, which is where the 4-character
        // room id comes from.
        PhotonNetwork.CreateRoom(null, roomOptions, TypedLobby.Default);

        Debug.Log("<Color='green'>Room Created</Color>");

        //in case of the room, just got created
        if (roomMasterNetworkPlayer != null)
        {
            // The seats may still hold data from an earlier room, so only the ready flags are
            // cleared here; the join handlers fill the rest later.
            roomMasterNetworkPlayer.isReadyToStartTheGame = false;
        }
        if (normalNetworkPlayer != null)
        {
            normalNetworkPlayer.isReadyToStartTheGame = false;
        }

        // Runs right after CreateRoom, before the join callback, so the UI starts in its waiting
        // state.
        InitRoomToStartState();
        InitRoomColorReadyStateToStartValues();

    }

    /// <summary>
    /// SHA-256 of the room name and the password, in hex. The join popup compares the same hash of
    /// what the player types.
    /// </summary>
    public static string HashRoomPassword(string roomName, string password)
    {
        // The SHA256 object is disposed when the using block ends.
        using (SHA256 sha = SHA256.Create())
        {
            // Hashes the UTF-8 bytes of roomName, ":" and password. BitConverter gives uppercase
            // hex pairs joined by dashes, and removing the dashes leaves 64 characters for the
            // 32-byte digest. roomName is the RN value and not the server-made room name, so a
            // check must hash RN.
            return System.BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(roomName + ":" + password))).Replace("-", string.Empty);
        }
    }

    /// <summary>
    /// Rebuilds the lobby list from PhotonNetwork.GetRoomList; it does nothing if the main scene's
    /// reference manager is missing.
    /// </summary>
    public void RefreshRoomList()
    {
        RoomInfo[] rooms = PhotonNetwork.GetRoomList();

        if (MainSceneReferenceManager.Instance == null)
        {
            return;
        }

        // Room elements are siblings of the template element, under the template's parent.
        GameObject roomContainer = MainSceneReferenceManager.Instance.lobbyRoomElement.transform.parent.gameObject;

        // 1 beacuse the first elemente is the original (in unity the element will be not active)
        for (int i = 1; i < roomContainer.transform.childCount; i++)
        {
            // Destroy takes effect at the end of the frame, so childCount and the indexes do not
            // change during this loop.
            Destroy(roomContainer.transform.GetChild(i).gameObject);
        }

        if (rooms.Length > 0)
        {
            for (int i = 0; i < rooms.Length; i++)
            {

                Debug.Log(rooms[i].CustomProperties["RN"]);
                Debug.Log(rooms[i].CustomProperties["TN"]);
                Debug.Log(rooms[i].CustomProperties["BN"]);
                Debug.Log(rooms[i].CustomProperties["TPT"]);
                Debug.Log(rooms[i].CustomProperties["PW"]);
                Debug.Log(rooms[i].PlayerCount + " / " + rooms[i].MaxPlayers);

                //Create Lobby list element
                GameObject roomElement = Instantiate(MainSceneReferenceManager.Instance.lobbyRoomElement);
                // With false as the second argument, the element keeps its local layout values
                // under the container.
                roomElement.transform.SetParent(roomContainer.transform, false);

                roomElement.GetComponent<LobbyRoom>().SetRoomData(rooms[i]);

                roomElement.SetActive(true);

            }
        }
        else
        {
            Debug.Log("There is 0 room");
        }
    }

    /// <summary>
    /// Returns true when a join should not go ahead, after refreshing the list and showing a
    /// notice. Returns false only when a room with this exact name exists and has a free seat; for
    /// example, 1/2 returns false and 2/2 returns true.
    /// </summary>
    public bool isRoomFullOrNotExist(string roomId)
    {
        RoomInfo[] rooms = PhotonNetwork.GetRoomList();

        // With an empty cached list, the room is treated as missing.
        if (rooms.Length > 0)
        {
            for (int i = 0; i < rooms.Length; i++)
            {
                if (rooms[i].Name == roomId)
                {
                    if (rooms[i].PlayerCount == rooms[i].MaxPlayers)
                    {
                        RefreshRoomList();
                        NotificationManager.Instance.ShowNotification(LocalizationManager.Instance.GetWord("inLobby_fullRoom"));
                        return true;
                    }
                    else
                    {
                        // The first name match decides the result; later rooms are not checked.
                        return false;
                    }
                }
            }

            //reach here if the Room didn't find
            Debug.Log("Room Not Exist");
            // Reached only when no room name matched.
            RefreshRoomList();
            NotificationManager.Instance.ShowNotification(LocalizationManager.Instance.GetWord("inLobby_RoomNotExist"));
            return true;


        }
        else
        {
            Debug.Log("There is 0 room");
            RefreshRoomList();
            NotificationManager.Instance.ShowNotification(LocalizationManager.Instance.GetWord("inLobby_RoomNotExist"));
            return true;
        }
    }

    #endregion

    #region PhotonEventsFunctions
    /// <summary>
    /// The master closes the second player's connection. On that client OnLeftRoom then sees no
    /// flag set while still connected, and calls OnKickedByRoomMaster.
    /// </summary>
    void KickPlayer2()
    {
        PhotonNetwork.CloseConnection(normalNetworkPlayer.photonPlayer);
    }

    /// <summary>
    /// Opens the invitation popup and starts the Firebase listener for online users that fills it.
    /// </summary>
    void OpenInvitePopup()
    {
        MainSceneReferenceManager.Instance.invitationPopup.Show(animated: true);
        FireBaseManager.Instance.AddListenerForOnlineUsers();
    }

    /// <summary>
    /// Wires the two room buttons for this client's role. The master gets kick or invite, plus
    /// start, which only works once player 2 is ready; the other player gets change-team and ready.
    /// </summary>
    void InitRoomInteractionBtn()
    {
        // Listeners are removed first, because this runs on every join and leave; without it each
        // call would add another handler and one click would run the action several times.
        MainSceneReferenceManager.Instance.InviteOrKickOrChangeTeam_Btn.onClick.RemoveAllListeners();
        MainSceneReferenceManager.Instance.startOrReady_Btn.onClick.RemoveAllListeners();

        // if PhotonNetwork.player is the room master
        // show start btn
        if (PhotonNetwork.player.IsMasterClient)
        {
            // The tournament room has no invite, kick or team change, so the master's button is
            // hidden there.
            if (PhotonNetwork.room.Name != GameConstants.Values.challange_TournamentRoomName)
            {
                MainSceneReferenceManager.Instance.InviteOrKickOrChangeTeam_Btn.gameObject.SetActive(true);

                // Full means both seats are taken (2 of 2), so the button kicks; otherwise it
                // opens the invite popup.
                if (currentRoom.PlayerCount == currentRoom.MaxPlayers)
                {
                    MainSceneReferenceManager.Instance.InviteOrKickOrChangeTeam_Image.sprite = MainSceneReferenceManager.Instance.kick_icon;

                    MainSceneReferenceManager.Instance.InviteOrKickOrChangeTeam_Btn.onClick.AddListener(() =>
                    {
                        // kick out the other player
                        KickPlayer2();
                    }
                    );
                }
                else
                {
                    MainSceneReferenceManager.Instance.InviteOrKickOrChangeTeam_Image.sprite = MainSceneReferenceManager.Instance.invite_icon;

                    MainSceneReferenceManager.Instance.InviteOrKickOrChangeTeam_Btn.onClick.AddListener(() =>
                    {
                        // open invite mennu
                        OpenInvitePopup();
                    }
                    );
                }
            }
            else
            {
                MainSceneReferenceManager.Instance.InviteOrKickOrChangeTeam_Btn.gameObject.SetActive(false);
            }


            MainSceneReferenceManager.Instance.startOrReady_Txt.text = LocalizationManager.Instance.GetWord("start");

            // The start click is checked against player 2's ready flag at the moment of the click,
            // because that flag changes through RPC_ChangeReadyState.
            MainSceneReferenceManager.Instance.startOrReady_Btn.onClick.AddListener(() =>
            {
                //check if the other pleayer ready
                if (normalNetworkPlayer.isReadyToStartTheGame)
                {
                    Debug.Log("Start Game");
                    SendStartGame();
                }
                else
                {
                    NotificationManager.Instance.ShowNotification(LocalizationManager.Instance.GetWord("inRoom_OtherPlayerNotReady"), Color.black, NotificationManager.Instance.notificationDelayTime);
                }
            }
            );
        }
        else
        {
            // show change team btn
            // show ready btn
            MainSceneReferenceManager.Instance.InviteOrKickOrChangeTeam_Image.sprite = MainSceneReferenceManager.Instance.changeTeam_icon;
            MainSceneReferenceManager.Instance.InviteOrKickOrChangeTeam_Btn.onClick.AddListener(() =>
            {
                //change team
                SendChangeTeamColorRpc();
            }
            );

            // The change-team listener is still attached in the tournament room; it is only the
            // button that is hidden there.
            if (PhotonNetwork.room != null)
                if (PhotonNetwork.room.Name == GameConstants.Values.challange_TournamentRoomName)
                {
                    MainSceneReferenceManager.Instance.InviteOrKickOrChangeTeam_Btn.gameObject.SetActive(false);

                }

            MainSceneReferenceManager.Instance.startOrReady_Txt.text = LocalizationManager.Instance.GetWord("ready");

            MainSceneReferenceManager.Instance.startOrReady_Btn.onClick.AddListener(() =>
            {
                SendChangeReadyState();
            }
            );
        }
    }

    /// <summary>
    /// Draws the tournament layout: player 1 is labelled white with the white outline colour, and
    /// player 2 is labelled black.
    /// </summary>
    void ChangeMasterTeamGraphicsToWhite()
    {
        MainSceneReferenceManager.Instance.player1Color_txt.text = LocalizationManager.Instance.GetWord("white");
        MainSceneReferenceManager.Instance.player2Color_txt.text = LocalizationManager.Instance.GetWord("black");

        MainSceneReferenceManager.Instance.player1Color_outline.effectColor = MainSceneReferenceManager.Instance.whitePlayerOutline_Color;
        MainSceneReferenceManager.Instance.player2Color_outline.effectColor = Color.black;
    }

    /// <summary>
    /// Shows the invite/kick/team button and resets player 2's name and avatar to the waiting
    /// state; colours and ready texts are handled separately by
    /// InitRoomColorReadyStateToStartValues.
    /// </summary>
    public void InitRoomToStartState()
    {
        // show change btn
        MainSceneReferenceManager.Instance.InviteOrKickOrChangeTeam_Btn.gameObject.SetActive(true);

        // init player 2 name and img
        MainSceneReferenceManager.Instance.player2Name_txt.text = LocalizationManager.Instance.GetWord("inRoom_WaitingForOpponent");
        MainSceneReferenceManager.Instance.player2Image_image.sprite = MainSceneReferenceManager.Instance.defaultProfileImage;
    }

    /// <summary>
    /// The default layout is player 1 black and player 2 white, matching the starting isPlayerWhite
    /// values (master false, normal true) in ordinary rooms.
    /// </summary>
    public void InitRoomColorReadyStateToStartValues()
    {
        // init colors
        MainSceneReferenceManager.Instance.player1Color_txt.text = LocalizationManager.Instance.GetWord("black");
        MainSceneReferenceManager.Instance.player2Color_txt.text = LocalizationManager.Instance.GetWord("white");

        MainSceneReferenceManager.Instance.player1Color_outline.effectColor = Color.black;
        MainSceneReferenceManager.Instance.player2Color_outline.effectColor = MainSceneReferenceManager.Instance.whitePlayerOutline_Color;

        // The master's start button is disabled until player 2 signals ready; the other client
        // only has its button text reset to "ready".
        if (!PhotonNetwork.isMasterClient)
        {
            MainSceneReferenceManager.Instance.startOrReady_Txt.text = LocalizationManager.Instance.GetWord("ready");
        }
        else
        {
            //init the start Btn to be disable
            MainSceneReferenceManager.Instance.startOrReady_Btn.interactable = false;
        }

        //init ready and notready Txt
        MainSceneReferenceManager.Instance.ready_Txt.gameObject.SetActive(false);
        MainSceneReferenceManager.Instance.notReady_Txt.gameObject.SetActive(false);

    }

    /// <summary>
    /// AllViaServer sends the start to every client, the sender included, through the server, so
    /// both clients switch scenes from the same event.
    /// </summary>
    void SendStartGame()
    {
        photonView.RPC("RPC_StartGame", PhotonTargets.AllViaServer);
    }

    /// <summary>
    /// On each client this marks the game as running before loading the game scene, so that later
    /// joins and leaves go to the in-game handlers.
    /// </summary>
    [PunRPC]
    void RPC_StartGame()
    {
        //Play StartSound
        DoozyUI.Soundy.Instance.PlaySound("Start");

        MainSceneReferenceManager.Instance.LoadingUi.Show();
        isInGame = true;
        SceneController.Instance.ChangeScene("03_MultiplayerChessGame");
    }


    /// <summary>
    /// Sends the opposite of the current ready flag. For example, false sends true, every client
    /// stores true, and the master's start button becomes active.
    /// </summary>
    void SendChangeReadyState()
    {
        photonView.RPC("RPC_ChangeReadyState", PhotonTargets.AllViaServer, !normalNetworkPlayer.isReadyToStartTheGame);
    }

    /// <summary>
    /// Every client applies the same value to the player 2 seat. The non-master swaps its button
    /// text and hides or shows the team button, the master enables or disables start, and both
    /// clients show the matching ready or not-ready text.
    /// </summary>
    [PunRPC]
    void RPC_ChangeReadyState(bool isPlayer2Ready)
    {
        //Play Switch Sound
        DoozyUI.Soundy.Instance.PlaySound("switch");

        normalNetworkPlayer.isReadyToStartTheGame = isPlayer2Ready;

        if (isPlayer2Ready)
        {
            if (!PhotonNetwork.isMasterClient)
            {
                //Change ReadyBtn Txt to UnReady
                MainSceneReferenceManager.Instance.startOrReady_Txt.text = LocalizationManager.Instance.GetWord("unready");

                //Hide The change Team btn
                MainSceneReferenceManager.Instance.InviteOrKickOrChangeTeam_Btn.gameObject.SetActive(false);
            }
            else
            {
                // enable the start button
                MainSceneReferenceManager.Instance.startOrReady_Btn.interactable = true;
            }

            //show the ready txt
            MainSceneReferenceManager.Instance.ready_Txt.gameObject.SetActive(true);
            MainSceneReferenceManager.Instance.notReady_Txt.gameObject.SetActive(false);

        }
        else
        {
            if (!PhotonNetwork.isMasterClient)
            {
                //Change ReadyBtn Txt to Ready
                MainSceneReferenceManager.Instance.startOrReady_Txt.text = LocalizationManager.Instance.GetWord("ready");

                //Show The change Team btn
                MainSceneReferenceManager.Instance.InviteOrKickOrChangeTeam_Btn.gameObject.SetActive(true);
            }
            else
            {
                // disable the start button
                MainSceneReferenceManager.Instance.startOrReady_Btn.interactable = false;
            }

            //show the not ready txt
            MainSceneReferenceManager.Instance.ready_Txt.gameObject.SetActive(false);
            MainSceneReferenceManager.Instance.notReady_Txt.gameObject.SetActive(true);

        }
    }

    /// <summary>
    /// Sends the opposite of the master's colour. For example, master black (false) sends true, the
    /// master becomes white and player 2 black on both clients.
    /// </summary>
    void SendChangeTeamColorRpc()
    {
        photonView.RPC("RPC_ChangeTeamColor", PhotonTargets.AllViaServer, !roomMasterNetworkPlayer.isPlayerWhite);
    }

    /// <summary>
    /// The two seats are kept opposite: player 2 is set to the negation of player 1.
    /// </summary>
    [PunRPC]
    void RPC_ChangeTeamColor(bool isPlayer1White)
    {
        //Play Switch Sound
        DoozyUI.Soundy.Instance.PlaySound("switch");

        roomMasterNetworkPlayer.isPlayerWhite = isPlayer1White;
        normalNetworkPlayer.isPlayerWhite = !isPlayer1White;

        if (isPlayer1White)
        {
            MainSceneReferenceManager.Instance.player1Color_txt.text = LocalizationManager.Instance.GetWord("white");
            MainSceneReferenceManager.Instance.player2Color_txt.text = LocalizationManager.Instance.GetWord("black");

            MainSceneReferenceManager.Instance.player1Color_outline.effectColor = MainSceneReferenceManager.Instance.whitePlayerOutline_Color;
            MainSceneReferenceManager.Instance.player2Color_outline.effectColor = Color.black;
        }
        else
        {
            MainSceneReferenceManager.Instance.player1Color_txt.text = LocalizationManager.Instance.GetWord("black");
            MainSceneReferenceManager.Instance.player2Color_txt.text = LocalizationManager.Instance.GetWord("white");

            MainSceneReferenceManager.Instance.player1Color_outline.effectColor = Color.black;
            MainSceneReferenceManager.Instance.player2Color_outline.effectColor = MainSceneReferenceManager.Instance.whitePlayerOutline_Color;
        }
    }


    /// <summary>
    /// Others excludes the sender, who has already made the move on its own board.
    /// </summary>
    public void SendChessmanMovement(Vector2 from, Vector2 to)
    {
        photonView.RPC("RPC_SendChessmanMovement", PhotonTargets.Others, from, to);

    }

    /// <summary>
    /// Board coordinates arrive as Vector2 and are cast to int indexes, so they must be whole
    /// numbers. The piece at from is selected first and then moved to to.
    /// </summary>
    [PunRPC]
    void RPC_SendChessmanMovement(Vector2 from, Vector2 to)
    {
        Debug.Log(from + "  " + to);
        BoardManager.Instance.SelectChessman((int)from.x, (int)from.y);
        BoardManager.Instance.MoveChessman((int)to.x, (int)to.y);

    }

    /// <summary>
    /// Only the master client receives this request. The master replies to the asker alone with its
    /// move history and game state, through RPC_SendMovementHistory.
    /// </summary>
    public void SendGiveMeMovementHistory()
    {
        ChatManager.Instance.WriteDebugMsgInChatBox("Asking game master for Movement history and game data", Color.green);
        // send RPC Only to room master
        photonView.RPC("RPC_GiveMeMovementHistory", PhotonTargets.MasterClient);

    }

    /// <summary>
    /// Answers a history request on the master. The move list is split into parallel from and to
    /// arrays, the remaining bets are put in white and black order, and everything is sent back to
    /// info.sender.
    /// </summary>
    [PunRPC]
    void RPC_GiveMeMovementHistory(PhotonMessageInfo info)
    {
        ChatManager.Instance.WriteDebugMsgInChatBox("the other player is asking for Movement history and game data", Color.green);

        // convert the moveHistoryList in two arrays
        Vector2[] fromPositions = new Vector2[BoardManager.Instance.moveHistoryList.Count];
        // Parallel arrays of the same length: index i of each holds the same move.
        Vector2[] toPositions = new Vector2[BoardManager.Instance.moveHistoryList.Count];

        for (short i = 0; i < BoardManager.Instance.moveHistoryList.Count; i++)
        {
            fromPositions[i] = BoardManager.Instance.moveHistoryList[i].fromPosition;
            toPositions[i] = BoardManager.Instance.moveHistoryList[i].toPosition;
        }

        // The master's own seat decides the mapping: if the master is white its bets go to
        // whiteRemainingBets, otherwise to blackRemainingBets.
        int whiteRemainingBets = -1;
        int blackRemainingBets = -1;

        if (MultiplayerGameManager.Instance.localNetworkPlayer.isPlayerWhite)
        {
            whiteRemainingBets = MultiplayerGameManager.Instance.localNetworkPlayer.nbrOfRemainingBets;
            blackRemainingBets = MultiplayerGameManager.Instance.opponentNetworkPlayer.nbrOfRemainingBets;
        }
        else
        {
            blackRemainingBets = MultiplayerGameManager.Instance.localNetworkPlayer.nbrOfRemainingBets;
            whiteRemainingBets = MultiplayerGameManager.Instance.opponentNetworkPlayer.nbrOfRemainingBets;
        }

        ChatManager.Instance.WriteDebugMsgInChatBox("(gameTime : " + MultiplayerGameManager.Instance.gameTime + ")", Color.green);
        ChatManager.Instance.WriteDebugMsgInChatBox("(timePerTurn : " + MultiplayerGameManager.Instance.timePerTurn + ")", Color.green);
        ChatManager.Instance.WriteDebugMsgInChatBox("(whitePlayerCurrentTimePerTurn : " + MultiplayerGameManager.Instance.whitePlayerCurrentTimePerTurn + ")", Color.green);
        ChatManager.Instance.WriteDebugMsgInChatBox("(blackPlayerCurrentTimePerTurn : " + MultiplayerGameManager.Instance.blackPlayerCurrentTimePerTurn + ")", Color.green);

        // isPlayerWhite is the master's own colour; the receiver takes the opposite colour from
        // it.
        photonView.RPC("RPC_SendMovementHistory", info.sender, fromPositions, toPositions,
            MultiplayerGameManager.Instance.localNetworkPlayer.isPlayerWhite, MultiplayerGameManager.Instance.jokeputToken, MultiplayerGameManager.Instance.gameTime, MultiplayerGameManager.Instance.timePerTurn, MultiplayerGameManager.Instance.whitePlayerCurrentTimePerTurn, MultiplayerGameManager.Instance.blackPlayerCurrentTimePerTurn, whiteRemainingBets, blackRemainingBets);

    }

    /// <summary>
    /// Applies the master's reply on the requester. It takes the opposite colour and that colour's
    /// remaining bets, and adopts the clocks and jackpot tokens unless a zero time shows the reply
    /// is unusable. It then passes the move arrays on through syncMovementHistoryEvent.
    /// </summary>
    [PunRPC]
    void RPC_SendMovementHistory(Vector2[] fromPositions, Vector2[] toPositions, bool isPlayerWhite, int jokeputToken, int gameTime, int timePerTurn, int whitePlayerCurrentTimePerTurn, int blackPlayerCurrentTimePerTurn, int whiteRemainingBets, int blackRemainingBets)
    {
        // change the player team
        if (!isPlayerWhite)
        {
            // The master is black, so this client is white. For example, whiteRemainingBets 2 with
            // matchBets 3 shows "2/3".
            MultiplayerGameManager.Instance.localNetworkPlayer.isPlayerWhite = true;
            MultiplayerGameManager.Instance.opponentNetworkPlayer.isPlayerWhite = false;

            MultiplayerGameManager.Instance.localNetworkPlayer.nbrOfRemainingBets = whiteRemainingBets;
            MultiplayerGameManager.Instance.opponentNetworkPlayer.nbrOfRemainingBets = blackRemainingBets;

            MultiplayerGameSceneReference.Instance.betsNbr_txt.text = whiteRemainingBets + "/" + MultiplayerGameManager.Instance.matchBets;

            // With no bets left, the show-king button is disabled.
            if (whiteRemainingBets == 0)
            {
                MultiplayerGameSceneReference.Instance.showKing_Btn.interactable = false;
            }

        }
        else
        {
            // The master is white, so this client is black and receives blackRemainingBets.
            MultiplayerGameManager.Instance.localNetworkPlayer.isPlayerWhite = false;
            MultiplayerGameManager.Instance.opponentNetworkPlayer.isPlayerWhite = true;

            MultiplayerGameManager.Instance.localNetworkPlayer.nbrOfRemainingBets = blackRemainingBets;
            MultiplayerGameManager.Instance.opponentNetworkPlayer.nbrOfRemainingBets = whiteRemainingBets;

            MultiplayerGameSceneReference.Instance.betsNbr_txt.text = blackRemainingBets + "/" + MultiplayerGameManager.Instance.matchBets;

            if (blackRemainingBets == 0)
            {
                MultiplayerGameSceneReference.Instance.showKing_Btn.interactable = false;
            }

        }

        //set other game data from Master
        if (gameTime == 0 || timePerTurn == 0)
        {
            // If the game time or the time per turn is 0, the tokens, times and per-turn clocks
            // from the master are all ignored and the local values are kept; only debug lines are
            // written.
            ChatManager.Instance.WriteDebugMsgInChatBox("something went wrong when trying to get data from master ,use room values", Color.green);
            ChatManager.Instance.WriteDebugMsgInChatBox("(room gameTime : " + MultiplayerGameManager.Instance.gameTime + ")", Color.green);
            ChatManager.Instance.WriteDebugMsgInChatBox("(room timePerTurn : " + MultiplayerGameManager.Instance.timePerTurn + ")", Color.green);
            ChatManager.Instance.WriteDebugMsgInChatBox("(synced gameTime : " + gameTime + ")", Color.green);
            ChatManager.Instance.WriteDebugMsgInChatBox("(synced timePerTurn : " + timePerTurn + ")", Color.green);

        }
        else
        {
            MultiplayerGameManager.Instance.jokeputToken = jokeputToken;
            MultiplayerGameSceneReference.Instance.jokePut_txt.text = MultiplayerGameManager.Instance.jokeputToken.ToString();
            MultiplayerGameManager.Instance.gameTime = gameTime;
            MultiplayerGameManager.Instance.timePerTurn = timePerTurn;

            MultiplayerGameManager.Instance.whitePlayerCurrentTimePerTurn = whitePlayerCurrentTimePerTurn;
            MultiplayerGameManager.Instance.blackPlayerCurrentTimePerTurn = blackPlayerCurrentTimePerTurn;

            ChatManager.Instance.WriteDebugMsgInChatBox("we recieved this data from the room master", Color.green);
            ChatManager.Instance.WriteDebugMsgInChatBox("(gameTime : " + MultiplayerGameManager.Instance.gameTime + ")", Color.green);
            ChatManager.Instance.WriteDebugMsgInChatBox("(timePerTurn : " + MultiplayerGameManager.Instance.timePerTurn + ")", Color.green);
            ChatManager.Instance.WriteDebugMsgInChatBox("(whitePlayerCurrentTimePerTurn : " + MultiplayerGameManager.Instance.whitePlayerCurrentTimePerTurn + ")", Color.green);
            ChatManager.Instance.WriteDebugMsgInChatBox("(blackPlayerCurrentTimePerTurn : " + MultiplayerGameManager.Instance.blackPlayerCurrentTimePerTurn + ")", Color.green);
        }

        // The move list is passed on in both cases, after colours and clocks have been set.
        MultiplayerGameManager.Instance.syncMovementHistoryEvent.Invoke(fromPositions, toPositions);
    }

    /// <summary>
    /// Others excludes the sender, who has already promoted locally.
    /// </summary>
    public void SendPromotePiece(int newChessmanId, Vector2 pos)
    {
        photonView.RPC("RPC_PromotePiece", PhotonTargets.Others, newChessmanId, pos);
    }

    /// <summary>
    /// The pawn comes from the board's current selection, which the preceding
    /// RPC_SendChessmanMovement sets through SelectChessman; the position is cast to int indexes.
    /// </summary>
    [PunRPC]
    void RPC_PromotePiece(int newChessmanId, Vector2 pos, PhotonMessageInfo info)
    {
        BoardManager.Instance.PromotePawn(BoardManager.Instance.selectedChessman, newChessmanId, (int)pos.x, (int)pos.y, true);
    }

    /// <summary>
    /// Sent to All, so the user of the power-up runs the same update as everyone else and keeps its
    /// own counters in step.
    /// </summary>
    public void SendPowerUpUsed(bool isPowerUpUserWhite)
    {
        photonView.RPC("RPC_SendPowerUpUsed", PhotonTargets.All, isPowerUpUserWhite);
    }

    /// <summary>
    /// Each use adds matchTokens to the jackpot tokens and takes one bet from the user's side. For
    /// example, with matchTokens 10 and 3 bets left, the jackpot grows by 10 and the count drops to
    /// 2. The call is skipped outside the game scene.
    /// </summary>
    [PunRPC]
    void RPC_SendPowerUpUsed(bool isPowerUpUserWhite)
    {
        if (MultiplayerGameManager.Instance != null)
        {
            // increase jokeputToken plyers Data
            MultiplayerGameManager.Instance.jokeputToken += MultiplayerGameManager.Instance.matchTokens;

            //Update Jokeput ui
            MultiplayerGameSceneReference.Instance.jokePut_txt.text = MultiplayerGameManager.Instance.jokeputToken.ToString();

            // decrease the remaining bet by 1 for the poweUpuser
            if (isPowerUpUserWhite == MultiplayerGameManager.Instance.localNetworkPlayer.isPlayerWhite)
            {
                // -1 means unlimited bets, so it is never decremented.
                if (MultiplayerGameManager.Instance.localNetworkPlayer.nbrOfRemainingBets != -1)
                {
                    MultiplayerGameManager.Instance.localNetworkPlayer.nbrOfRemainingBets--;
                }

                //Update Bets nbrUi
                MultiplayerGameSceneReference.Instance.betsNbr_txt.text = MultiplayerGameManager.Instance.localNetworkPlayer.nbrOfRemainingBets
                + "/" + MultiplayerGameManager.Instance.matchBets;
            }
            else
            {
                if (MultiplayerGameManager.Instance.opponentNetworkPlayer.nbrOfRemainingBets != -1)
                {
                    MultiplayerGameManager.Instance.opponentNetworkPlayer.nbrOfRemainingBets--;
                }
            }

            //play PowerUp Sound
            // check if he already plying audio or no 
            if (!MultiplayerGameSceneReference.Instance.audioSource.isPlaying)
            {
                // The power-up sound is skipped if the game's audio source is already playing.
                MultiplayerGameSceneReference.Instance.audioSource.clip = MultiplayerGameSceneReference.Instance.powerUp;
                MultiplayerGameSceneReference.Instance.audioSource.Play();
            }

        }

    }

    /// <summary>
    /// Others: the surrendering player handles its own surrender, and this only tells the other
    /// clients.
    /// </summary>
    public void SendSurrender(bool isWhite)
    {
        photonView.RPC("RPC_SendSurrender", PhotonTargets.Others, isWhite);
    }

    [PunRPC]
    void RPC_SendSurrender(bool isWhite)
    {

        // The state records which colour surrendered, and GameUiManager shows it on the receiving
        // client.
        GameState.State surrenderState;

        if (isWhite)
        {
            surrenderState = GameState.State.WhiteSurrender;

        }
        else
        {
            surrenderState = GameState.State.BlackSurrender;
        }
        GameUiManager.Instance.UpdateStateUi(surrenderState, false);
    }

    /// <summary>
    /// Sent only to the given opponent, who gets the draw prompt from MultiplayerGameManager.
    /// </summary>
    public void SendAskForDraw(PhotonPlayer opponent)
    {
        photonView.RPC("RPC_SendAskForDraw", opponent);
    }

    [PunRPC]
    void RPC_SendAskForDraw()
    {
        //show Prompt of DrawChose
        MultiplayerGameManager.Instance.ShowAskForDrawPrompt();
    }

    /// <summary>
    /// An accepted draw is sent to All, so both players show the DrawDeal state at the same time.
    /// </summary>
    public void SendDealDraw()
    {
        photonView.RPC("RPC_SendDealDraw", PhotonTargets.All);
    }

    [PunRPC]
    void RPC_SendDealDraw()
    {
        GameUiManager.Instance.UpdateStateUi(GameState.State.DrawDeal, false);
    }

    /// <summary>
    /// A refusal goes only to the player who offered the draw.
    /// </summary>
    public void SendNoDealDraw(PhotonPlayer opponent)
    {
        photonView.RPC("RPC_SendNoDealDraw", opponent);
    }

    [PunRPC]
    void RPC_SendNoDealDraw()
    {
        // The DC sound and the refusal message play only while a ChatManager exists.
        if (ChatManager.Instance != null)
        {
            DoozyUI.Soundy.Instance.PlaySound("DC");
            ChatManager.Instance.WriteSystemMsgInChatBox(LocalizationManager.Instance.GetWord("inChat_NoDeal"), Color.yellow);
        }
    }

    /// <summary>
    /// Private chat to one player; the receiver shows it under the sender's Photon nickname.
    /// </summary>
    public void SendChatMsgToOtherPlayer(PhotonPlayer opponentPlayer, string msg)
    {
        photonView.RPC("RPC_SendChatMsgToOtherPlayer", opponentPlayer, msg);
    }

    [PunRPC]
    void RPC_SendChatMsgToOtherPlayer(string msg, PhotonMessageInfo info)
    {
        Debug.Log(info.sender.NickName + "  :  " + msg);
        ChatManager.Instance.WriteUserMsgInChatBox(info.sender.NickName, msg, false);
    }


    /// <summary>
    /// Sent to everyone else, and filtered on each receiver by RPC_SendChatMsgToOtherSpectators.
    /// </summary>
    public void SendChatMsgToOtherSpectators(string msg)
    {
        photonView.RPC("RPC_SendChatMsgToOtherSpectators", PhotonTargets.Others, msg);
    }

    /// <summary>
    /// Receivers whose UserId matches P1 or P2 only log the message; only spectators add it to
    /// their chat box.
    /// </summary>
    [PunRPC]
    void RPC_SendChatMsgToOtherSpectators(string msg, PhotonMessageInfo info)
    {
        // ignore if receiver is one of the real players 
        if (PhotonNetwork.player.UserId == PhotonNetwork.room.CustomProperties["P1"].ToString() ||
        PhotonNetwork.player.UserId == PhotonNetwork.room.CustomProperties["P2"].ToString())
        {
            Debug.Log(info.sender.NickName + "  :  " + msg);
            Debug.Log("this Msg is for spectators Ignore it , ok ??");
        }
        else
        {
            ChatManager.Instance.WriteUserMsgInChatBox(info.sender.NickName, msg, false);
        }
    }
    #endregion
}
