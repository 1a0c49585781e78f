/*
 * Builds the multiplayer chess scene by creating each manager component and filling its public
 * fields with newly made objects. These cover the camera and light, an 8 by 8 board plane with a
 * collider, twelve chessman prefabs with matching sprites, highlights, promotion buttons, move
 * history, status texts, top-menu references, chat, ping display and notifications. Templates sit
 * under a Prefabs object created inactive, so they never show in the scene themselves. Order
 * matters where one part looks up another: the MoveHistory panel is built before GameReferences
 * finds it by name.
 */
using DoozyUI;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>The chessman prefabs in SpawnChessman's order: white 0-5, black 6-11.</summary>
        private static readonly string[] PieceNames = { "King", "Queen", "Rook", "Bishop", "Knight", "Pawn" };

        /// <summary>
        /// 03_MultiplayerChessGame: the camera over the board, the board with its ChessPlane and the
        /// twelve chessman prefabs, the highlights, the promotion panel, the move history, the top
        /// menu, the chat and the game-over panels.
        /// </summary>
        private static void GameScene()
        {
            Ui.Script<SceneController>("SceneController");
            Ui.Script<ImageLoader>("ImageLoader");
            Transform prefabs = Ui.Obj("Prefabs", null, false).transform;
            Transform canvas = Ui.Obj("Canvas").transform;

            var cam = new GameObject("MainCamera") { tag = "MainCamera" };
            cam.AddComponent<Camera>();
            // The camera stands 10 units above the board's centre (4, 4), and the 90 degree pitch
            // on x points it straight down.
            cam.transform.position = new Vector3(4, 10, 4);
            cam.transform.eulerAngles = new Vector3(90, 0, 0);

            var view = Ui.Script<CameraSizeAndPositionManager>("CameraSizeAndPositionManager");
            view.directionalLight = new GameObject("DirectionalLight").transform;
            view.directionalLight.eulerAngles = new Vector3(50, 325, 0);
            view.whitePlayerLetter = new GameObject("WhiteSideLetters");
            view.blackPlayerLetter = new GameObject("BlackSideLetters");
            // These two fields are set through Ui.Set rather than by direct assignment, with the
            // GameUi object and the canvas itself.
            Ui.Set(view, "UiRectTransform", Ui.Obj("GameUi", canvas).transform);
            Ui.Set(view, "uiCanvas", canvas);

            var board = Ui.Script<BoardManager>("BoardManager");
            board.chessBoard = new GameObject("ChessBoard");
            // The plane is put on the ChessPlane layer, and its box collider spans 8 by 8 units
            // centred at (4, 0, 4), that is, x and z from 0 to 8, with a thin 0.1 height.
            var plane = new GameObject("ChessPlane") { layer = LayerMask.NameToLayer("ChessPlane") };
            plane.transform.SetParent(board.chessBoard.transform);
            var collider = plane.AddComponent<BoxCollider>();
            collider.center = new Vector3(4, 0, 4);
            collider.size = new Vector3(8, 0.1f, 8);
            board.chessmanPrefabs = new System.Collections.Generic.List<GameObject>();
            board.chessmanSprites = new System.Collections.Generic.List<Sprite>();
            // The index decides both colour and kind: i < 6 is white and i % 6 picks the
            // PieceNames entry. For example, i = 7 gives BlackQueen with the sprite "blackqueen",
            // and both lists share that index.
            for (int i = 0; i < 12; i++)
            {
                string name = (i < 6 ? "White" : "Black") + PieceNames[i % 6];
                board.chessmanPrefabs.Add(Chessman(name, i % 6, i < 6, prefabs));
                board.chessmanSprites.Add(Ui.Sprite(name.ToLowerInvariant()));
            }

            var highlight = Ui.Script<BoardHighlight>("BoardHighlight");
            highlight.highlightPrefab = new GameObject("Highlight");
            highlight.highlightPrefab.transform.SetParent(prefabs);
            highlight.highlightPrefab.AddComponent<MeshRenderer>();
            // The highlight template is raised 0.01 above the plane's y of 0.
            highlight.highlightPrefab.transform.position = new Vector3(0, 0.01f, 0);
            highlight.selectedPieceHighlight = new GameObject("SelectedPieceMark");
            highlight.selectedPieceHighlight.AddComponent<MeshRenderer>();
            highlight.selectedPieceHighlight.SetActive(false);
            highlight.pieceInDangerColor = Color.red;
            highlight.originalHighlightColor = Color.green;
            // The danger texture is a blank 64 by 64 texture, named so that it can be told apart.
            highlight.dangerousPlaceTexture = new Texture2D(64, 64) { name = "danger_texture" };
            highlight.enableHighLightAllowedMoves = true;
            highlight.enablePieceInDangerHighlight = true;

            // The four promotion buttons sit under a panel that starts hidden.
            board.promotionUIParent = Ui.Obj("PromotionPanel", canvas, false);
            board.queen_Btn = Ui.Button("PromoteQueenBtn", board.promotionUIParent.transform);
            board.rook_Btn = Ui.Button("PromoteRookBtn", board.promotionUIParent.transform);
            board.bishop_Btn = Ui.Button("PromoteBishopBtn", board.promotionUIParent.transform);
            board.kight_Btn = Ui.Button("PromoteKnightBtn", board.promotionUIParent.transform);

            Transform history = Ui.Panel("MoveHistory", canvas).transform;
            board.whiteSideMoveHistory = Ui.Obj("WhiteHistory", history);
            board.blackSideMoveHistory = Ui.Obj("BlackHistory", history);
            // The history button is a template under Prefabs with a move text and a hidden number
            // text.
            board.historyBtn = Ui.Button("HistoryBtn", prefabs);
            Ui.Text("HistoryMove", board.historyBtn.transform);
            Ui.Text("HistoryNumber", board.historyBtn.transform).gameObject.SetActive(false);
            board.selectedBtnColor = Color.yellow;
            // The four navigation buttons call BoardManager's history stepping methods, and the
            // last argument is the caption.
            Ui.Button("FirstBtn", history, board, b => b.GoToFirst(), "|<");
            Ui.Button("PreviousBtn", history, board, b => b.Previous(), "<");
            Ui.Button("NextBtn", history, board, b => b.Next(), ">");
            Ui.Button("LastBtn", history, board, b => b.GoToLast(), ">|");

            board.TurnIsForWho_txt = Ui.Text("TurnTxt", canvas);
            board.GameState_txt = Ui.Text("GameStateTxt", canvas);
            board.IsKingHasSafeMovement_txt = Ui.Text("KingSafeMoveTxt", canvas);
            board.WeCanEliminateTheThreat_txt = Ui.Text("EliminateThreatTxt", canvas);
            board.PathCanBeBocked_txt = Ui.Text("PathBlockTxt", canvas);
            board.NbrOfLegalMoves_txt = Ui.Text("LegalMovesTxt", canvas);
            // The five diagnostic texts stay assigned so BoardManager can still write them, but
            // they start hidden; only TurnTxt stays visible.
            foreach (Text debug in new[] { board.GameState_txt, board.IsKingHasSafeMovement_txt, board.WeCanEliminateTheThreat_txt, board.PathCanBeBocked_txt, board.NbrOfLegalMoves_txt })
                debug.gameObject.SetActive(false);

            var ui = Ui.Script<GameUiManager>("GameUiManager");
            ui.informationTextParent = Ui.Obj("Information", canvas, false);
            ui.informationText = Ui.Text("InformationTxt", ui.informationTextParent.transform);

            var game = Ui.Script<MultiplayerGameManager>("MultiplayerGameManager");
            // GameReferences needs the game manager for the top-menu button bindings and the
            // camera manager for the side switch.
            GameReferences(canvas, game, view);

            var chat = Ui.Script<ChatManager>("ChatManager");
            Transform chatPanel = Ui.Panel("Chat", canvas).transform;
            Ui.Set(chat, "chatBox", Ui.Text("ChatBox", chatPanel));
            Ui.Set(chat, "chat_if", Ui.Input("ChatInput", chatPanel, "Message"));
            // The send button calls the chat manager's Photon RPC sender.
            Ui.Button("SendChatBtn", chatPanel, chat, c => c.SendMsgUsingPhotonRPC(), "Send");

            var ping = Ui.Script<GKCPhotonPingManager>("GKCPhotonPingManager");
            ping.text_ref = Ui.Text("PingTxt", canvas);
            // These are the three colours for the ping text.
            ping.goodPing = Color.green;
            ping.moyPing = Color.yellow;
            ping.badPing = Color.red;

            Notifications(canvas);
        }

        /// <summary>A chessman prefab; a king's first child holds the SpriteRenderer whose alpha hides it.</summary>
        private static GameObject Chessman(string name, int kind, bool isWhite, Transform prefabs)
        {
            var go = new GameObject(name);
            go.transform.SetParent(prefabs);
            Chessman piece;
            // kind follows PieceNames order; the default branch covers 5 (Pawn) and any other
            // value.
            switch (kind)
            {
                case 0: piece = go.AddComponent<King>(); break;
                case 1: piece = go.AddComponent<Queen>(); break;
                case 2: piece = go.AddComponent<Rook>(); break;
                case 3: piece = go.AddComponent<Bishop>(); break;
                case 4: piece = go.AddComponent<Knight>(); break;
                default: piece = go.AddComponent<Pawn>(); break;
            }
            // isWhite is set once on the base Chessman type after the switch, so it serves all six
            // kinds.
            piece.isWhite = isWhite;
            go.AddComponent<MeshRenderer>();
            // Only the king, kind 0, gets the child sprite object described in the summary.
            if (kind == 0)
            {
                var sprite = new GameObject(name + "Sprite");
                sprite.transform.SetParent(go.transform);
                sprite.AddComponent<SpriteRenderer>();
            }
            return go;
        }

        /// <summary>
        /// Fills the MultiplayerGameSceneReference placed on the canvas with the loading panel, top
        /// menu, game-over panels and sounds. Its buttons bind directly to the game manager and
        /// camera manager passed in.
        /// </summary>
        private static void GameReferences(Transform canvas, MultiplayerGameManager game, CameraSizeAndPositionManager view)
        {
            var refs = Ui.Script<MultiplayerGameSceneReference>("MultiplayerGameSceneReference", canvas);
            refs.LoadingUi = Ui.Panel("Loading", canvas, false);
            Ui.Label("LoadingTxt", refs.LoadingUi.transform, "loading");

            Transform top = Ui.Panel("TopMenu", canvas).transform;
            refs.localPlayerProfilePic_TopMenu_Image = Ui.Image("LocalPlayerImage", top, "default_profile");
            refs.localPlayerName_TopMenu_Txt = Ui.Text("LocalPlayerName", top);
            refs.localPlayerTeamIcon_TopMenu_Image = Ui.Image("LocalPlayerTeam", top);
            refs.localPlayerTimePerTurn_TopMenu_Txt = Ui.Text("LocalPlayerClock", top);
            refs.opponentPlayerProfilePic_Image = Ui.Image("OpponentImage", top, "default_profile");
            refs.opponentPlayerName_TopMenu_Txt = Ui.Text("OpponentName", top);
            refs.opponentPlayerTeamIcon_Image = Ui.Image("OpponentTeam", top);
            refs.opponentPlayerTimePerTurn_TopMenu_Txt = Ui.Text("OpponentClock", top);
            refs.gameTimer_TopMenu_Txt = Ui.Text("GameClock", top);
            refs.whiteKing_Icon = Ui.Sprite("white_king_icon");
            refs.blackKing_Icon = Ui.Sprite("black_king_icon");
            refs.whosTurn_Image = Ui.Image("WhosTurn", top);

            // The show-king button holds its count text as a child.
            refs.showKing_Btn = Ui.Button("ShowKingBtn", top, game, g => g.ShowOpponentKingForOneTurn());
            refs.showKing_btn_txt = Ui.Text("ShowKingCount", refs.showKing_Btn.transform);
            Transform tokens = Ui.Obj("ClientTokens", top).transform;
            Ui.Image("ClientTokensIcon", tokens, "token_icon");
            refs.clientTokenNbr_txt = Ui.Text("ClientTokens_Txt", tokens);
            refs.betsNbr_txt = Ui.Text("BetsCount", top);
            // The bets count starts hidden, and jokePut starts at "0".
            refs.betsNbr_txt.gameObject.SetActive(false);
            refs.jokePut_txt = Ui.Text("Jokeput", top, "0");

            refs.homeBtn_Img = Ui.Sprite("home_icon");
            refs.surrender_Btn = Ui.Button("SurrenderBtn", top, game, g => g.ShowSurrenderOrLeavePrompt());
            // The surrender button's own Image is reused and given the surrender icon.
            refs.surrender_Img = refs.surrender_Btn.image;
            refs.surrender_Img.sprite = Ui.Sprite("surrender_icon");
            refs.askForDraw_Btn = Ui.Button("DrawBtn", top, game, g => g.AskForDraw(), "Draw");
            Ui.Button("SwitchCameraBtn", top, view, v => v.ChangeCamDirection(), "Switch side");

            // Relies on the MoveHistory panel that GameScene built earlier. The toggle starts on
            // and flips that panel's visibility on each click, but the toggle itself starts
            // hidden.
            var movesPanel = Engine.Find("MoveHistory").GetComponent<UIElement>();
            refs.movement_Btn = Ui.Script<UIToggle>("MoveHistoryToggle", top);
            refs.movement_Btn.isOn = true;
            refs.movement_Btn.OnClick.AddPersistentListener(movesPanel, p => { if (p.isVisible) p.Hide(false); else p.Show(false); });
            refs.movement_Btn.gameObject.SetActive(false);

            refs.victoryUi = Ui.Panel("VictoryPanel", canvas, false);
            refs.checkmateText = Ui.Text("VictoryTxt", refs.victoryUi.transform);
            refs.whoWin = Ui.Text("WhoWinTxt", refs.victoryUi.transform);
            refs.tokenImage = Ui.Image("PrizeTokenIcon", refs.victoryUi.transform, "token_icon");
            // The prize icon and prize text on the victory panel start hidden.
            refs.tokenImage.gameObject.SetActive(false);
            refs.prizeText = Ui.Text("PrizeTxt", refs.victoryUi.transform);
            refs.prizeText.gameObject.SetActive(false);
            refs.defeatUi = Ui.Panel("DefeatPanel", canvas, false);
            refs.defeatText = Ui.Text("DefeatTxt", refs.defeatUi.transform);
            refs.drawUi = Ui.Panel("DrawPanel", canvas, false);
            refs.drawText = Ui.Text("DrawTxt", refs.drawUi.transform);

            // Both sounds play through the GameAudio source's references.
            refs.audioSource = Ui.Script<AudioSource>("GameAudio");
            refs.powerUp = Ui.Sound("power_up");
            refs.pieceMovement = Ui.Sound("piece_move");
        }
    }
}
