/*
 * Builds the main menu scene. It creates the scene's managers and a MainSceneReferenceManager on
 * the canvas, then hands them to one builder per page (lobby, tournament, shop, settings) and
 * finally to the room screen. Slider positions become game values through the step arrays, so each
 * such slider runs from 0 to its array length minus one and a position is used as an index.
 * Buttons and toggles get persistent listeners that call straight into the managers, and several
 * also chain panel show and hide calls. RoomScreen runs last because its leave button binds to
 * panels that the earlier steps create.
 */
using DoozyUI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>What the room creation sliders and the sell amount slider stand for, by position.</summary>
        public static readonly int[] RoomTokenSteps = { 1, 10, 100 };
        /// <summary>
        /// A slider at position 2 gives 60 and at position 0 gives -1.
        /// </summary>
        public static readonly int[] TimePerTurnSteps = { -1, 30, 60, 120, 300 };
        /// <summary>
        /// The sell amount slider at position 3 gives 5000.
        /// </summary>
        public static readonly int[] SellAmountSteps = { 500, 1000, 2000, 5000 };

        /// <summary>The PlayFab ids the admin panel is open to (the seeded admin account).</summary>
        public static readonly string[] AdminIds = { "A0D1B2C3D4E5F607" };

        /// <summary>
        /// 02_MainScene: the top bar, the middle scroll menu and its pages (shop, lobby, tournament,
        /// settings), the room screen drawn over them all, and the popups.
        /// </summary>
        private static void MainScene()
        {
            Ui.Script<SceneController>("SceneController");
            Ui.Script<ImageLoader>("ImageLoader");
            var rooms = Ui.Script<RoomUtilityManager>("RoomUtilityManager");
            var main = Ui.Script<MainSceneManager>("MainSceneManager");
            var logout = Ui.Script<LogoutManager>("LogoutManager");
            var ads = Ui.Script<AdsController>("AdsController");
            var toggles = Ui.Script<ToggleManager>("ToggleManager");

            Transform canvas = Ui.Obj("Canvas").transform;
            Transform prefabs = Ui.Obj("Prefabs", null, false).transform;
            // The reference manager is placed on the canvas and receives the shared icons first.
            var refs = Ui.Script<MainSceneReferenceManager>("MainSceneReferenceManager", canvas);
            refs.defaultProfileImage = Ui.Sprite("default_profile");
            refs.invite_icon = Ui.Sprite("invite_icon");
            refs.kick_icon = Ui.Sprite("kick_icon");
            refs.changeTeam_icon = Ui.Sprite("change_team_icon");

            // The top bar shows the player's picture, name and token counts, and has a logout
            // button.
            refs.topMenuScene = Ui.Panel("TopMenu", canvas);
            Transform top = refs.topMenuScene.transform;
            refs.playerImage_image = Ui.Image("PlayerImage", top, "default_profile");
            refs.playerName_txt = Ui.Text("PlayerName", top);
            refs.playerToken_txt = Ui.Text("PlayerTokens", top);
            refs.gameToken_txt = Ui.Text("Jokeput", top);
            Ui.Button("LogoutBtn", top, logout, l => l.Logout(), "Logout");

            refs.middleScrolMenu = Ui.Panel("MiddleScrollMenu", canvas);
            var snap = Ui.Script<HorizontalScrollSnap>("ScrollSnap", refs.middleScrolMenu.transform);
            // StartingScreen 1 matches LobbyMenuBtn's index in the page list below.
            snap.StartingScreen = 1;
            // hss is set through Ui.Set rather than by direct assignment.
            Ui.Set(main, "hss", snap);
            // Each page change on the scroll snap is reported to MainSceneManager.
            snap.OnSelectionPageChangedEvent.AddPersistentListener(main, (m, page) => m.OnSelectionChangeChanged(page));
            Transform menu = Ui.Obj("MenuButtons", snap.transform).transform;
            string[] pages = { "ShopMenuBtn", "LobbyMenuBtn", "TournamentMenuBtn", "SettingsMenuBtn" };
            for (int i = 0; i < pages.Length; i++)
            {
                // page is a copy because a for variable is shared by all iterations; capturing i
                // would leave every button calling GoToScreen(4).
                int page = i;
                // The menu buttons are scaled to 0.8.
                Ui.Button(pages[i], menu, snap, s => s.GoToScreen(page)).transform.localScale = Vector3.one * 0.8f;
            }

            // The pages are built in this order so that RoomScreen can bind to the lobby panel,
            // top menu and middle menu that already exist by then.
            LobbyPage(canvas, refs, rooms, ads);
            TournamentPage(canvas, refs);
            ShopPage(canvas, prefabs, refs, toggles);
            SettingsPage(canvas, refs, main, toggles);
            RoomScreen(canvas, refs, rooms, ads, main);

            // The loading panel is created visible, unlike the loading panel in the login scene.
            refs.LoadingUi = Ui.Panel("Loading", canvas);
            Ui.Label("LoadingTxt", refs.LoadingUi.transform, "loading");
            Notifications(canvas);
        }

        private static void LobbyPage(Transform canvas, MainSceneReferenceManager refs, RoomUtilityManager rooms, AdsController ads)
        {
            refs.lobbyScene = Ui.Panel("Lobby", canvas);
            Transform lobby = refs.lobbyScene.transform;
            Ui.Button("RefreshBtn", lobby, rooms, r => r.RefreshLobby(), "Refresh");

            Transform list = Ui.Obj("RoomList", lobby).transform;
            // The lobby row is a hidden template kept in lobbyRoomElement.
            var element = Ui.Script<LobbyRoom>("LobbyRoomElement", list);
            element.gameObject.SetActive(false);
            element.roomName_txt = Ui.Text("LobbyRoomName", element.transform);
            element.roomToken_txt = Ui.Text("LobbyRoomTokens", element.transform);
            element.roomBets_txt = Ui.Text("LobbyRoomBets", element.transform);
            element.roomTimePerTurn_txt = Ui.Text("LobbyRoomTimePerTurn", element.transform);
            element.roomPlayers_txt = Ui.Text("LobbyRoomPlayers", element.transform);
            element.roomPassword_icon = Ui.Image("LobbyRoomLock", element.transform, "lock_icon").gameObject;
            element.join_Btn = Ui.Button("JoinBtn", element.transform, "Join");
            refs.lobbyRoomElement = element.gameObject;

            refs.lobbyPopupScene = Ui.Panel("CreateRoomPopup", canvas, false);
            Transform popup = refs.lobbyPopupScene.transform;
            // The create button shows the popup and hides the ad banner, and the close button
            // below reverses both.
            Ui.Button("CreateRoomBtn", lobby, refs.lobbyPopupScene, p => p.Show(false), "Create a room").onClick.AddPersistentListener(ads, a => a.HideBanner());
            refs.roomName_If = Ui.Input("RoomNameInput", popup, "Room name");
            refs.isPublic_Toggle = Ui.Toggle("PublicToggle", popup, true, "Public");
            refs.roomPassword_If = Ui.Input("RoomPasswordInput", popup, "Password");
            refs.tokenNbr_Slider = Ui.Slider("TokenSlider", popup, 0, RoomTokenSteps.Length - 1, 0);
            // The slider value v is truncated to an index, so position 1 sets 10 tokens.
            refs.tokenNbr_Slider.onValueChanged.AddPersistentListener(rooms, (r, v) => r.SetTokenNbr(RoomTokenSteps[(int)v]));
            refs.timePerTurn_Slider = Ui.Slider("TimePerTurnSlider", popup, 0, TimePerTurnSteps.Length - 1, 0);
            refs.timePerTurn_Slider.onValueChanged.AddPersistentListener(rooms, (r, v) => r.SetTimePerTurn(TimePerTurnSteps[(int)v]));
            var bets = Ui.Slider("BetsSlider", popup, 0, 10, 0);
            // Position 0 becomes -1, and positions 1 to 10 pass through unchanged.
            bets.onValueChanged.AddPersistentListener(rooms, (r, v) => r.SetBetsNbr(v == 0 ? -1 : (int)v));
            Ui.Button("CreateBtn", popup, rooms, r => r.CreateLobbyRoom(), "Create");
            Ui.Button("CloseCreateRoomBtn", popup, refs.lobbyPopupScene, p => p.Hide(false), "Close").onClick.AddPersistentListener(ads, a => a.ShowBanner());

            // The password popup's OK button has no listener here.
            refs.passwordPopup = Ui.Panel("PasswordPopup", canvas, false);
            refs.password_If = Ui.Input("PasswordInput", refs.passwordPopup.transform, "Password");
            refs.accept_Btn = Ui.Button("AcceptBtn", refs.passwordPopup.transform, "OK");
            Ui.Button("ClosePasswordBtn", refs.passwordPopup.transform, refs.passwordPopup, p => p.Hide(false), "Close");
        }

        private static void RoomScreen(Transform canvas, MainSceneReferenceManager refs, RoomUtilityManager rooms, AdsController ads, MainSceneManager main)
        {
            // The room screen and its top menu both start hidden.
            refs.roomScene = Ui.Panel("Room", canvas, false, true);
            refs.roomTopMenuScene = Ui.Panel("RoomTopMenu", canvas, false);
            Transform room = refs.roomScene.transform;
            refs.roomId = Ui.Text("RoomId", room);
            refs.roomName = Ui.Text("RoomName", room);
            refs.roomToken = Ui.Text("RoomTokens", room);
            refs.roomBetNbr = Ui.Text("RoomBets", room);
            refs.roomTimePerTurn = Ui.Text("RoomTimePerTurn", room);

            refs.player1Image_image = Ui.Image("Player1Image", room, "default_profile");
            refs.player1Name_txt = Ui.Text("Player1Name", room);
            // Player 1 is first labelled black and player 2 white, and each colour label gets an
            // Outline.
            refs.player1Color_txt = Ui.Label("Player1Color", room, "black");
            refs.player1Color_outline = refs.player1Color_txt.gameObject.AddComponent<Outline>();
            refs.player2Image_image = Ui.Image("Player2Image", room, "default_profile");
            refs.player2Name_txt = Ui.Text("Player2Name", room);
            refs.player2Color_txt = Ui.Label("Player2Color", room, "white");
            refs.player2Color_outline = refs.player2Color_txt.gameObject.AddComponent<Outline>();
            refs.whitePlayerOutline_Color = Color.white;

            refs.startOrReady_Btn = Ui.Button("StartOrReadyBtn", room);
            refs.startOrReady_Txt = Ui.Text("StartOrReadyTxt", refs.startOrReady_Btn.transform);
            refs.ready_Txt = Ui.Label("ReadyTxt", room, "ready");
            refs.notReady_Txt = Ui.Label("NotReadyTxt", room, "unready");
            // The ready and not-ready labels start hidden.
            refs.ready_Txt.gameObject.SetActive(false);
            refs.notReady_Txt.gameObject.SetActive(false);
            refs.InviteOrKickOrChangeTeam_Btn = Ui.Button("InviteKickTeamBtn", room);
            // The invite/kick/team button's own Image is kept so its icon can be swapped between
            // the three icons loaded in MainScene.
            refs.InviteOrKickOrChangeTeam_Image = refs.InviteOrKickOrChangeTeam_Btn.image;

            // Leaving runs LeaveLobbyRoom, then hides the room screen and room top menu, shows the
            // top menu, lobby and middle menu again, and restores the banner.
            var leave = Ui.Button("LeaveRoomBtn", room, rooms, r => r.LeaveLobbyRoom(), "Leave");
            leave.onClick.AddPersistentListener(refs.roomScene, p => p.Hide(false));
            leave.onClick.AddPersistentListener(refs.roomTopMenuScene, p => p.Hide(false));
            leave.onClick.AddPersistentListener(refs.topMenuScene, p => p.Show(false));
            leave.onClick.AddPersistentListener(refs.lobbyScene, p => p.Show(false));
            leave.onClick.AddPersistentListener(refs.middleScrolMenu, p => p.Show(false));
            leave.onClick.AddPersistentListener(ads, a => a.ShowBanner());

            refs.invitationPopup = Ui.Panel("InvitationPopup", canvas, false);
            Transform invitations = Ui.Obj("InvitationList", refs.invitationPopup.transform).transform;
            // The invitation button is a hidden template with a name text child.
            refs.playerInvitation_Btn = Ui.Button("PlayerInvitationBtn", invitations);
            Ui.Text("PlayerInvitationName", refs.playerInvitation_Btn.transform);
            refs.playerInvitation_Btn.gameObject.SetActive(false);
            var closeInvitations = Ui.Button("CloseInvitationBtn", refs.invitationPopup.transform, refs.invitationPopup, p => p.Hide(false), "Close");
            // Closing the invitation popup also removes MainSceneManager's online users listener.
            closeInvitations.onClick.AddPersistentListener(main, m => m.RemoveOnlineUsersListener());
        }

        private static void TournamentPage(Transform canvas, MainSceneReferenceManager refs)
        {
            var tournament = Ui.Script<TornementManager>("TornementManager");
            refs.tornement = Ui.Panel("Tournament", canvas);
            Transform panel = refs.tornement.transform;
            // Each name becomes a capitalised Text starting at "0", stored in the tournament
            // manager's field of the lower-case name; for example, "days" gives the text Days in
            // the field days.
            foreach (string field in new[] { "days", "hours", "minutes", "seconds" })
                Ui.Set(tournament, field, Ui.Text(char.ToUpperInvariant(field[0]) + field.Substring(1), panel, "0"));
            // The waiting text and the join button start hidden and are set into private fields
            // through Ui.Set.
            Text waiting = Ui.Label("WaitingForWinners", panel, "waitingForWinners");
            waiting.gameObject.SetActive(false);
            Ui.Set(tournament, "waitingForWinners_Txt", waiting);
            var join = Ui.Button("JoinTournamentBtn", panel, "Join");
            join.gameObject.SetActive(false);
            Ui.Set(tournament, "joinTornement_Btn", join);

            for (int i = 1; i <= 3; i++)
            {
                Transform card = Ui.Obj("TournamentPlayer" + i, panel).transform;
                Image image = Ui.Image("TournamentPlayer" + i + "Image", card, "default_profile");
                Text name = Ui.Text("TournamentPlayer" + i + "Name", card);
                Text wins = Ui.Text("TournamentPlayer" + i + "Wins", card);
                // Each card's image, name and wins texts go to the player fields matching i.
                if (i == 1) { refs.tornement_Player1Image_image = image; refs.tornement_Player1Name_txt = name; refs.tornement_Player1Wins_txt = wins; }
                if (i == 2) { refs.tornement_Player2Image_image = image; refs.tornement_Player2Name_txt = name; refs.tornement_Player2Wins_txt = wins; }
                if (i == 3)
                {
                    refs.tornement_Player3Image_image = image; refs.tornement_Player3Name_txt = name; refs.tornement_Player3Wins_txt = wins;
                    // Only the third card also gets a rank text.
                    refs.tornement_Player3Rank_txt = Ui.Text("TournamentPlayer3Rank", card);
                }
            }
        }

        private static void ShopPage(Transform canvas, Transform prefabs, MainSceneReferenceManager refs, ToggleManager toggles)
        {
            Transform shop = Ui.Panel("Shop", canvas).transform;
            var store = Ui.Script<ShopManager>("ShopManager");
            // The three token pack templates are built under the hidden Prefabs object, while
            // tokenPackParent is the visible list in the shop.
            store.tokenPackParent = Ui.Obj("TokenPacks", shop).gameObject;
            store.smallTokenPack_btn = TokenPack("SmallTokenPack", prefabs);
            store.mediumTokenPack_btn = TokenPack("MediumTokenPack", prefabs);
            store.bigTokenPack_btn = TokenPack("BigTokenPack", prefabs);

            var seller = Ui.Script<TokenSellManager>("TokenSellManager");
            Transform sell = Ui.Panel("SellTokens", canvas).transform;
            // The shared ToggleGroup lets only one of the PayPal and IBAN toggles be on at a time.
            var group = sell.gameObject.AddComponent<ToggleGroup>();
            refs.tokenSell_shop_PaypalToggle = Ui.Toggle("PaypalToggle", sell, true, "PayPal");
            refs.tokenSell_IBANToggle = Ui.Toggle("IbanToggle", sell, false, "IBAN");
            foreach (Toggle t in new[] { refs.tokenSell_shop_PaypalToggle, refs.tokenSell_IBANToggle })
            {
                t.group = group;
                // The caption is read as the toggle's first child, and each change asks
                // ToggleManager to recolour that caption.
                Text caption = t.transform.GetChild(0).GetComponent<Text>();
                t.onValueChanged.AddPersistentListener(toggles, (m, on) => m.UpdateTextColor(caption));
            }
            refs.tokenSell_shop_PaypalToggle.onValueChanged.AddPersistentListener(seller, (s, on) => s.OnPayPalToggleSelected());
            refs.tokenSell_IBANToggle.onValueChanged.AddPersistentListener(seller, (s, on) => s.OnIBANToggleSelected());
            refs.tokenSell_id_txt = Ui.Input("SellIdInput", sell, "Paypal Email");
            // The input field's placeholder is cast to Text so the sell manager can change its
            // wording between PayPal and IBAN.
            refs.tokenSell_id_placeHolder = (Text)refs.tokenSell_id_txt.placeholder;
            var amount = Ui.Slider("SellAmountSlider", sell, 0, SellAmountSteps.Length - 1, 0);
            // Slider position 2 sells 2000 tokens.
            amount.onValueChanged.AddPersistentListener(seller, (s, v) => s.OnTokenToSellNbrChange(SellAmountSteps[(int)v]));
            Ui.Button("SellBtn", sell, seller, s => s.SellToken(), "Sell");
            Ui.Button("TransactionHistoryBtn", sell, seller, s => s.OpenTransactionHistory(), "History");

            refs.transactionPopup = Ui.Panel("TransactionPopup", canvas, false);
            Transform history = Ui.Obj("TransactionList", refs.transactionPopup.transform).transform;
            // The header row is made active, while the row kept in refs.transaction stays an
            // inactive template.
            TransactionRow("TransactionHeader", history, false).SetActive(true);
            refs.transaction = TransactionRow("TransactionRow", history, false);
            Ui.Button("CloseTransactionsBtn", refs.transactionPopup.transform, refs.transactionPopup, p => p.Hide(false), "Close");

            var admin = Ui.Script<AdminManager>("AdminManager");
            // Adds the admin ids to the admin manager's list.
            admin.adminIdsList.AddRange(AdminIds);
            var adminPanel = Ui.Panel("AdminPanel", canvas, false);
            admin.adminBtn = Ui.Button("AdminBtn", sell, adminPanel, p => p.Show(false), "Admin").gameObject;
            string[] states = { "PendingBtn", "ApprovedBtn", "CanceledBtn" };
            for (int i = 0; i < states.Length; i++)
            {
                // state is copied for the same reason as page in MainScene, so the buttons pass 0,
                // 1 and 2.
                int state = i;
                Ui.Button(states[i], adminPanel.transform, admin, a => a.ChangeCurrentState(state));
            }
            Transform adminList = Ui.Obj("AdminTransactionList", adminPanel.transform).transform;
            TransactionRow("AdminTransactionHeader", adminList, false).SetActive(true);
            // Only the admin template row keeps its approve and cancel buttons active.
            admin.transactionObject = TransactionRow("AdminTransactionRow", adminList, true);
            Ui.Button("CloseAdminBtn", adminPanel.transform, adminPanel, p => p.Hide(false), "Close");
        }

        /// <summary>A token pack prefab: the UIButton on child 0, the name at 0/0/0 and the price at 0/0/2.</summary>
        private static GameObject TokenPack(string name, Transform prefabs)
        {
            GameObject pack = Ui.Obj(name, prefabs);
            var button = Ui.Script<UIButton>("PackBtn", pack.transform);
            Transform content = Ui.Obj("PackContent", button.transform).transform;
            Ui.Text("PackName", content);
            Ui.Image("PackIcon", content, "token_icon");
            Ui.Text("PackPrice", content);
            return pack;
        }

        /// <summary>A transaction row (inactive): id, type, price and state, then the approve and cancel buttons.</summary>
        private static GameObject TransactionRow(string name, Transform list, bool withButtons)
        {
            GameObject row = Ui.Obj(name, list, false);
            Ui.Text("TransactionId", row.transform, "Id");
            Ui.Text("TransactionType", row.transform, "Type");
            Ui.Text("TransactionPrice", row.transform, "Price");
            Ui.Text("TransactionState", row.transform, "State");
            // The button holder is created active only when withButtons is true, but both buttons
            // are always made.
            Transform buttons = Ui.Obj("TransactionButtons", row.transform, withButtons).transform;
            Ui.Button("ApproveBtn", buttons, "Approve");
            Ui.Button("CancelBtn", buttons, "Cancel");
            return row;
        }

        private static void SettingsPage(Transform canvas, MainSceneReferenceManager refs, MainSceneManager main, ToggleManager toggles)
        {
            Transform settings = Ui.Panel("Settings", canvas).transform;
            Ui.Label("SettingsTitle", settings, "settings");
            Ui.Button("SettingsEnglishBtn", settings, main, m => m.SetLanguageToEnglish(), "English");
            // The settings language buttons call MainSceneManager, not the first-launch manager.
            Ui.Button("SettingsFrenchBtn", settings, main, m => m.SetLanguageToFrensh(), "Français");
            refs.isAudioOn = Ui.Toggle("AudioToggle", settings, true, "Audio");
            // Each toggle change calls the matching MainSceneManager setting method without
            // passing the new value.
            refs.isAudioOn.onValueChanged.AddPersistentListener(main, (m, on) => m.ChangeAudioSetting());
            refs.isInvitationOn = Ui.Toggle("InvitationToggle", settings, true, "Invitations");
            refs.isInvitationOn.onValueChanged.AddPersistentListener(main, (m, on) => m.ChangeInvitationSetting());
            foreach (Toggle t in new[] { refs.isAudioOn, refs.isInvitationOn })
            {
                // Uses the same first-child caption pattern as the shop's payment toggles.
                Text caption = t.transform.GetChild(0).GetComponent<Text>();
                t.onValueChanged.AddPersistentListener(toggles, (m, on) => m.UpdateTextColor(caption));
            }
        }
    }
}
