/*
 * Turns game-state changes in a networked chess match into notifications and end-of-game panels,
 * and also provides a camera shake and a bottom toast message. UpdateStateUi picks a victory,
 * defeat or draw panel from the state, from whether the local player is white and from whether
 * they only spectate. OnDraw may then report the stake, and OnGameOver shuts the match down.
 * OnGameOver sets NetworkManager.gameOver, so once an end state has been shown, later multiplayer
 * calls to UpdateStateUi return early. The toast methods share one timed Invoke named
 * HideBottomToastPopup.
 */
using UnityEngine;
using DG.Tweening;
using DoozyUI;
using PlayFab.ClientModels;
using UnityEngine.UI;
using UnityEngine.Purchasing;

public class GameUiManager : MonoBehaviour {
    public static GameUiManager Instance;
    public Text informationText;
    public GameObject informationTextParent;
    /// <summary>
    /// Stops ShakeCamera from starting a shake while one is running; it is cleared when the tween
    /// completes.
    /// </summary>
    private bool isCamShake;



    private void Awake () {
        Instance = this;
    }

    public void UpdateStateUi (GameState.State gameState, bool isTurnForWhite = false) {

        if (BoardManager.Instance.isMultiplayerGame) {
            // In multiplayer, shows nothing while the game is over, while the viewer is at an
            // earlier point in the move history rather than its end, or before the game is synced.
            if (NetworkManager.Instance.gameOver || BoardManager.Instance.moveHistoryList.Count != BoardManager.Instance.currentPositionInMoveHistoryList || !MultiplayerGameManager.Instance.isSynced) {
                return;
            }
        }

        switch (gameState) {
            case GameState.State.Check:
                // Check only shows a 1.5 second notification and does not end the game.
                NotificationManager.Instance.ShowNotification (LocalizationManager.Instance.GetWord ("gameState_check"), Color.black, 1.5f);
                break;

            case GameState.State.Checkmate:
                if (MultiplayerGameManager.Instance.isLocalPlayerSpectator) {
                    MultiplayerGameSceneReference.Instance.victoryUi.Show (false);
                    // isTurnForWhite is the side to move, which is the side that is mated; white
                    // to move means black wins.
                    if (isTurnForWhite) {
                        MultiplayerGameSceneReference.Instance.whoWin.text = LocalizationManager.Instance.GetWord ("black") + " gagne";
                    } else {
                        MultiplayerGameSceneReference.Instance.whoWin.text = LocalizationManager.Instance.GetWord ("white") + " gagne";
                    }
                } else {
                    // The local player wins when the mated side is the other colour, for example
                    // black to move with the local player white, or white to move with the local
                    // player black.
                    if ((!isTurnForWhite && MultiplayerGameManager.Instance.localNetworkPlayer.isPlayerWhite) || (isTurnForWhite && !MultiplayerGameManager.Instance.localNetworkPlayer.isPlayerWhite)) {
                        DisplayVictoryUi ();
                    } else {
                        MultiplayerGameSceneReference.Instance.defeatUi.Show (false);
                        MultiplayerGameSceneReference.Instance.defeatText.text = LocalizationManager.Instance.GetWord ("gameState_checkmate");
                    }
                }

                // Runs after DisplayVictoryUi, so the reward calls there still read matchId before
                // OnGameOver clears it.
                OnGameOver ();
                break;

            case GameState.State.Stalemate:
                // Every draw state follows this pattern: draw panel, localized reason, stake
                // report, then shutdown.
                MultiplayerGameSceneReference.Instance.drawUi.Show (false);
                MultiplayerGameSceneReference.Instance.drawText.text = LocalizationManager.Instance.GetWord ("gameState_stalemate");
                OnDraw ();
                OnGameOver ();
                break;

            case GameState.State.DrawRepetition:
                MultiplayerGameSceneReference.Instance.drawUi.Show (false);
                MultiplayerGameSceneReference.Instance.drawText.text = LocalizationManager.Instance.GetWord ("gameState_drawRepetition");
                OnDraw ();
                OnGameOver ();
                break;

            case GameState.State.Draw50Move:
                MultiplayerGameSceneReference.Instance.drawUi.Show (false);
                MultiplayerGameSceneReference.Instance.drawText.text = LocalizationManager.Instance.GetWord ("gameState_draw_50_move");
                OnDraw ();
                OnGameOver ();
                break;

            case GameState.State.DrawInsufficientMaterial:
                MultiplayerGameSceneReference.Instance.drawUi.Show (false);
                MultiplayerGameSceneReference.Instance.drawText.text = LocalizationManager.Instance.GetWord ("gameState_drawInsufficientMaterial");
                OnDraw ();
                OnGameOver ();
                break;

            case GameState.State.DrawTimeOut:
                MultiplayerGameSceneReference.Instance.drawUi.Show (false);
                MultiplayerGameSceneReference.Instance.drawText.text = LocalizationManager.Instance.GetWord ("gameState_drawTimeOut");
                OnDraw ();
                OnGameOver ();
                break;

            case GameState.State.BlackTimeOut:
                if (MultiplayerGameManager.Instance.isLocalPlayerSpectator) {
                    MultiplayerGameSceneReference.Instance.victoryUi.Show (false);
                    // Spectators get the victory panel with the reason text, but DisplayVictoryUi
                    // is not run, so no reward is granted.
                    MultiplayerGameSceneReference.Instance.checkmateText.text = LocalizationManager.Instance.GetWord ("gameState_blackTimeOut");
                } else {
                    if (MultiplayerGameManager.Instance.localNetworkPlayer.isPlayerWhite) {
                        DisplayVictoryUi ();
                        // Set after DisplayVictoryUi, which writes the checkmate text, so the
                        // timeout reason replaces it.
                        MultiplayerGameSceneReference.Instance.checkmateText.text = LocalizationManager.Instance.GetWord ("gameState_blackTimeOut");
                    } else {
                        MultiplayerGameSceneReference.Instance.defeatUi.Show (false);
                        MultiplayerGameSceneReference.Instance.defeatText.text = LocalizationManager.Instance.GetWord ("gameState_blackTimeOut");
                    }
                }

                OnGameOver ();
                break;

            case GameState.State.WhiteTimeOut:
                if (MultiplayerGameManager.Instance.isLocalPlayerSpectator) {
                    MultiplayerGameSceneReference.Instance.victoryUi.Show (false);
                    MultiplayerGameSceneReference.Instance.checkmateText.text = LocalizationManager.Instance.GetWord ("gameState_whiteTimeOut");
                } else {
                    // The test is reversed here: white running out of time means the black player
                    // wins.
                    if (!MultiplayerGameManager.Instance.localNetworkPlayer.isPlayerWhite) {
                        DisplayVictoryUi ();
                        MultiplayerGameSceneReference.Instance.checkmateText.text = LocalizationManager.Instance.GetWord ("gameState_whiteTimeOut");
                    } else {
                        MultiplayerGameSceneReference.Instance.defeatUi.Show (false);
                        MultiplayerGameSceneReference.Instance.defeatText.text = LocalizationManager.Instance.GetWord ("gameState_whiteTimeOut");
                    }
                }
                OnGameOver ();
                break;


            case GameState.State.WhiteSurrender:
                if (MultiplayerGameManager.Instance.isLocalPlayerSpectator) {
                    MultiplayerGameSceneReference.Instance.victoryUi.Show (false);
                    MultiplayerGameSceneReference.Instance.checkmateText.text = LocalizationManager.Instance.GetWord ("gameState_whiteSurrender");
                } else {
                    // White surrendering means the black player wins; this mirrors the
                    // BlackSurrender case below.
                    if (!MultiplayerGameManager.Instance.localNetworkPlayer.isPlayerWhite) {
                        DisplayVictoryUi ();
                        MultiplayerGameSceneReference.Instance.checkmateText.text = LocalizationManager.Instance.GetWord ("gameState_whiteSurrender");
                    } else {
                        MultiplayerGameSceneReference.Instance.defeatUi.Show (false);
                        MultiplayerGameSceneReference.Instance.defeatText.text = LocalizationManager.Instance.GetWord ("gameState_whiteSurrender");
                    }
                }
                OnGameOver ();
                break;

            case GameState.State.BlackSurrender:
                if (MultiplayerGameManager.Instance.isLocalPlayerSpectator) {
                    MultiplayerGameSceneReference.Instance.victoryUi.Show (false);
                    MultiplayerGameSceneReference.Instance.checkmateText.text = LocalizationManager.Instance.GetWord ("gameState_blackSurrender");
                } else {
                    if (MultiplayerGameManager.Instance.localNetworkPlayer.isPlayerWhite) {
                        DisplayVictoryUi ();
                        MultiplayerGameSceneReference.Instance.checkmateText.text = LocalizationManager.Instance.GetWord ("gameState_blackSurrender");
                    } else {
                        MultiplayerGameSceneReference.Instance.defeatUi.Show (false);
                        MultiplayerGameSceneReference.Instance.defeatText.text = LocalizationManager.Instance.GetWord ("gameState_blackSurrender");
                    }
                }
                OnGameOver ();
                break;

            case GameState.State.DrawDeal:
                MultiplayerGameSceneReference.Instance.drawUi.Show (false);
                MultiplayerGameSceneReference.Instance.drawText.text = LocalizationManager.Instance.GetWord ("gameState_DrawDeal");
                OnDraw ();
                OnGameOver ();
                break;
        }
    }

    /// <summary>
    /// Only a white player who is not spectating sends the stake, parsed from jokePut_txt as an
    /// integer; a stake text of "0" sends nothing.
    /// </summary>
    private void OnDraw () {
        if (!MultiplayerGameManager.Instance.isLocalPlayerSpectator) {
            if (MultiplayerGameManager.Instance.localNetworkPlayer.isPlayerWhite) {
                if (MultiplayerGameSceneReference.Instance.jokePut_txt.text != "0") {
                    FireBaseManager.Instance.AddTokenToGameJokePut (int.Parse (MultiplayerGameSceneReference.Instance.jokePut_txt.text));
                }
            }
        }
    }

    private void OnGameOver () {
        // Clearing matchId ends the match's id, so any reward call that needs it must run before
        // this method.
        MultiplayerGameManager.Instance.matchId = string.Empty;
        NetworkManager.Instance.gameOver = true;
        MultiplayerGameSceneReference.Instance.showKing_Btn.gameObject.SetActive (false);
        MultiplayerGameSceneReference.Instance.askForDraw_Btn.gameObject.SetActive (false);
        MultiplayerGameSceneReference.Instance.betsNbr_txt.gameObject.SetActive (false);
        // After the game the surrender button is reused as a home button, with its icon swapped.
        MultiplayerGameSceneReference.Instance.surrender_Img.sprite = MultiplayerGameSceneReference.Instance.homeBtn_Img;
        MultiplayerGameSceneReference.Instance.surrender_Btn.gameObject.SetActive (true);
        if (!MultiplayerGameManager.Instance.isLocalPlayerSpectator) {
            // Spectators do not get the movement button.
            MultiplayerGameSceneReference.Instance.movement_Btn.gameObject.SetActive (true);
        }

        // In the tournament room, the tournament state is set to ended.
        if (PhotonNetwork.room.Name == GameConstants.Values.challange_TournamentRoomName) {
            FireBaseManager.Instance.ChangeTournementState (GameConstants.Values.challange_Ended);
        }

        // Stops every coroutine running on MultiplayerGameManager before the kings are shown.
        MultiplayerGameManager.Instance.StopAllCoroutines ();
        MultiplayerGameManager.Instance.ShowKings ();
        // Closing and hiding the room keeps new players from joining or finding it; the IsOpen
        // check means this happens once.
        if (PhotonNetwork.room.IsOpen) {
            PhotonNetwork.room.IsOpen = false;
            PhotonNetwork.room.IsVisible = false;
        }
    }

    /// <summary>
    /// Grants the win. It plays the victory sound, shows the prize as +jokeputToken, credits that
    /// amount to the user and updates the win-count and token leaderboards, all keyed by matchId.
    /// In the tournament room it also records the result and resets the stake.
    /// </summary>
    private void DisplayVictoryUi () {
        DoozyUI.Soundy.Instance.PlaySound ("Victory");
        MultiplayerGameSceneReference.Instance.victoryUi.Show (false);
        MultiplayerGameSceneReference.Instance.whoWin.gameObject.SetActive (false);
        MultiplayerGameSceneReference.Instance.tokenImage.gameObject.SetActive (true);
        MultiplayerGameSceneReference.Instance.prizeText.gameObject.SetActive (true);
        MultiplayerGameSceneReference.Instance.prizeText.text = "+" + MultiplayerGameManager.Instance.jokeputToken.ToString ();
        MultiplayerGameSceneReference.Instance.checkmateText.text = LocalizationManager.Instance.GetWord ("gameState_checkmate");
        PlayFabInventoryManager.Instance.AddVirtualCurrencyToUser (MultiplayerGameManager.Instance.matchId, MultiplayerGameManager.Instance.jokeputToken);
        PlayFabInventoryManager.Instance.UpdatePlayerStatisticInLeaderBoard_winNbr (MultiplayerGameManager.Instance.matchId);
        PlayFabInventoryManager.Instance.UpdatePlayerStatisticInLeaderBoard_tokenColected (MultiplayerGameManager.Instance.matchId, MultiplayerGameManager.Instance.jokeputToken);
        if (PhotonNetwork.room.Name == GameConstants.Values.challange_TournamentRoomName) {
            FireBaseManager.Instance.SetTournamentData (MultiplayerGameManager.Instance.jokeputToken.ToString ());
            FireBaseManager.Instance.ResetGameJokePut ();
        }
    }

    public void ShakeCamera () {
        if (!isCamShake) {
            // Shakes the rotation for 0.5 seconds with strength 5, vibrato 20 and randomness 90,
            // fading out; the flag is set right after the shake starts and cleared when it
            // completes.
            Camera.main.transform.DOShakeRotation (0.5f, 5f, 20, 90f, true).OnComplete (() => { isCamShake = false; });
            isCamShake = true;
        }
    }

    public void DisplayBottomToastPopup (string msg) {
        // Each call cancels the pending hide before scheduling a new one, so the toast stays for 4
        // seconds after the latest message.
        DisplayBottomToastPopupWithNoTime (msg);
        if (IsInvoking ("HideBottomToastPopup")) {
            CancelInvoke ("HideBottomToastPopup");
        }
        Invoke ("HideBottomToastPopup", 4f);
    }

    public void DisplayBottomToastPopupWithNoTime (string msg) {
        informationText.text = msg;
        informationTextParent.SetActive (true);

        // Scale is set to 1 first because From() tweens from 0 up to the current scale; even after
        // a hide left the popup at 0, it still grows to full size over 0.5 seconds.
        informationTextParent.transform.localScale = Vector3.one;
        informationTextParent.transform.DOScale (0, 0.5f).From ();
    }

    public void HideBottomToastPopup () {
        // Cancels any pending timed hide, so a manual hide is not followed by a second one.
        if (IsInvoking ("HideBottomToastPopup")) {
            CancelInvoke ("HideBottomToastPopup");
        }
        // The object is deactivated only after the 0.5 second shrink finishes.
        informationTextParent.transform.DOScale (0, 0.5f).OnComplete (() => { informationTextParent.SetActive (false); });
    }
}
