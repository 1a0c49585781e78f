/*
 * Plays the lobby and the room screen of the main scene through the host's commands, starting from
 * a signed-in account. Other players make rooms, join, leave, kick and send RPCs through "player"
 * commands. Entries under Online_Users are written with "db" to play invitations. Assertions read
 * the list rows, the room texts, the Photon room and the RPCs sent. OtherRoom hands back a room's
 * id so a test can fill, join or invite into that very room.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Firebase.Database;
using Host;
using Photon;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>The lobby of 02_MainScene: the room list, joining, creating, the room screen and invitations.</summary>
    public class LobbyTests : GameTest
    {
        /// <summary>
        /// Key of the signed-in account under Online_Users; Invite writes here to reach the local
        /// lobby.
        /// </summary>
        private const string Me = "7A3F0C92B1D84E65";

        /// <summary>
        /// Every test starts signed in, in the lobby of the main scene.
        /// </summary>
        public LobbyTests() => SignIn();

        /// <summary>Another player's room; gives its id.</summary>
        private string OtherRoom(string who, string args) =>
            Regex.Match(Run("player " + who + " room " + args), "created the room (\\S+)").Groups[1].Value;

        /// <summary>
        /// Opens the create dialog, names the room MyRoom, applies the settings in order, creates
        /// it and waits a second for the room screen.
        /// </summary>
        private void CreateRoom(params string[] settings) =>
            Run(new[] { "click CreateRoomBtn", "type RoomNameInput MyRoom" }.Concat(settings).Concat(new[] { "click CreateBtn", "wait 1" }).ToArray());

        private static string Text(string name) => Get<Text>(name).text;

        private static string Sprite(string name) => Get<Image>(name).sprite.name;

        /// <summary>
        /// Counts only visible objects, since each listed room or user is a clone carrying the same
        /// child names.
        /// </summary>
        private static int Count(string name) => Engine.AllObjects.Count(o => o.name == name && Session.IsVisible(o));

        /// <summary>
        /// Rewrites the local user's whole entry with lastInviteRoomId and lastInvitePlayerName
        /// set, as another player's invitation would, then waits for the lobby to react.
        /// </summary>
        private void Invite(string from, string roomId) =>
            Run("db Online_Users/" + Me + " {\"isInLobby\":true,\"userName\":\"KnightRider\",\"userId\":\"" + Me + "\",\"lastInviteRoomId\":\"" + roomId + "\",\"lastInvitePlayerName\":\"" + from + "\"}", "wait 0.2");

        /// <summary>
        /// Gives the raw JSON at that path, so string values come back in quotes.
        /// </summary>
        private static string Db(string path) => FirebaseServer.Read("Online_Users/" + path);

        [Fact]
        public void RoomListShowsEachRoomAndJoinsAPublicOne()
        {
            // The arguments are name, tokens, bets, time per turn in seconds and an optional
            // password. -1 bets or time is listed as ∞, and 125 s as 02:05.
            OtherRoom("Bob", "BobRoom 10 -1 125");
            OtherRoom("Carol", "CarolRoom 100 3 -1 secret");
            // Refreshing twice must not duplicate rows: two rooms, two name texts.
            Run("click RefreshBtn", "click RefreshBtn");
            string shown = Run("show");
            Assert.Equal(2, Count("LobbyRoomName"));
            Assert.Contains("[text] LobbyRoomName: BobRoom\n[text] LobbyRoomTokens: 10\n[text] LobbyRoomBets: ∞\n[text] LobbyRoomTimePerTurn: 02:05\n[text] LobbyRoomPlayers: 1 / 2", shown);
            Assert.Contains("[text] LobbyRoomName: CarolRoom\n[text] LobbyRoomTokens: 100\n[text] LobbyRoomBets: 3\n[text] LobbyRoomTimePerTurn: ∞\n[text] LobbyRoomPlayers: 1 / 2", shown);
            // Only the password room shows a lock, found through the row it sits under.
            GameObject lockIcon = Engine.AllObjects.Single(o => o.name == "LobbyRoomLock" && Session.IsVisible(o));
            Assert.Equal("CarolRoom", lockIcon.transform.parent.GetComponent<LobbyRoom>().roomName_txt.text);

            // Once its owner leaves, a refresh drops the room's row and its lock.
            Run("player Carol leave", "click RefreshBtn");
            Assert.Equal(1, Count("LobbyRoomName"));
            Assert.Equal(0, Count("LobbyRoomLock"));

            Run("click JoinBtn", "wait 1");
            Assert.True(Visible("Room"));
            Assert.False(Visible("Lobby") || Visible("MiddleScrollMenu") || Visible("Shop"));   // the room screen alone
            // The room screen repeats the list's values, the owner is player 1, and the guest's
            // button offers Ready.
            Assert.Equal(("BobRoom", "10", "∞", "02:05"), (Text("RoomName"), Text("RoomTokens"), Text("RoomBets"), Text("RoomTimePerTurn")));
            Assert.Equal(("Bob", "KnightRider", "Ready"), (Text("Player1Name"), Text("Player2Name"), Text("StartOrReadyTxt")));
            NoScriptErrors();
        }

        [Fact]
        public void PasswordRoomJoinsOnlyWithItsPassword()
        {
            OtherRoom("Carol", "CarolRoom 100 3 60 secret");
            Run("click RefreshBtn", "click JoinBtn");
            Assert.True(Visible("PasswordPopup"));

            // A wrong password keeps the popup open with a notice and joins nothing.
            Run("type PasswordInput wrong", "click AcceptBtn", "wait 1");
            Assert.Equal("Wrong password.", Text("NotificationTxt"));
            Assert.True(Visible("PasswordPopup"));
            Assert.Null(PhotonNetwork.room);

            // The right one closes the popup and enters as guest.
            Run("type PasswordInput secret", "click AcceptBtn", "wait 1");
            Assert.False(Visible("PasswordPopup"));
            Assert.Equal("CarolRoom", Text("RoomName"));
            Assert.Equal("Carol", Text("Player1Name"));
        }

        [Fact]
        public void FullOrVanishedRoomsAreRefusedWithAFreshList()
        {
            string bob = OtherRoom("Bob", "BobRoom 10 3 60");
            OtherRoom("Carol", "CarolRoom 10 3 60");
            // A fourth player fills the first room's two places, and JoinBtn:1 is refused as full
            // with no room joined.
            Run("player Dan join " + bob, "click RefreshBtn", "click JoinBtn:1");
            Assert.Equal("This room is full.", Text("NotificationTxt"));
            Assert.Null(PhotonNetwork.room);

            // Carol's room is gone while Bob's is still listed, then no room is left at all.
            Run("player Carol leave", "click JoinBtn:2");
            // Joining a room gone since the last refresh is refused and the list is refreshed,
            // leaving one row.
            Assert.Equal("This room no longer exists.", Text("NotificationTxt"));
            Assert.Equal(1, Count("LobbyRoomName"));
            Run("player Dan leave", "player Bob leave", "click JoinBtn");
            // With every member gone, the last stale row is refused the same way and the list ends
            // empty.
            Assert.Equal("This room no longer exists.", Text("NotificationTxt"));
            Assert.Equal(0, Count("LobbyRoomName"));

            string eve = OtherRoom("Eve", "EveRoom 10 3 60");
            Run("click RefreshBtn");
            // A fresh room passes the full-or-missing check and can be joined.
            Assert.False(NetworkManager.Instance.isRoomFullOrNotExist(eve));
            Run("click JoinBtn", "wait 1");
            Assert.Equal(eve, PhotonNetwork.room.Name);
        }

        [Fact]
        public void CreatedRoomOpensTheRoomScreenAsItsMaster()
        {
            // Slider positions 2, 3 and 3 give 100 tokens, 3 bets and 02:00 per turn, in a private
            // room with password pw1.
            CreateRoom("toggle PublicToggle off", "type RoomPasswordInput pw1", "slide TokenSlider 2", "slide BetsSlider 3", "slide TimePerTurnSlider 3");
            Assert.True(Visible("Room"));
            // The id shown is the first four characters of the Photon room name.
            Assert.Equal(PhotonNetwork.room.Name.Substring(0, 4), Text("RoomId"));
            Assert.Equal(("MyRoom", "100", "3", "02:00"), (Text("RoomName"), Text("RoomTokens"), Text("RoomBets"), Text("RoomTimePerTurn")));
            Assert.Equal(("KnightRider", "Waiting for an opponent...", "Start"), (Text("Player1Name"), Text("Player2Name"), Text("StartOrReadyTxt")));
            // With no guest, the master's second-player button invites.
            Assert.Equal("invite_icon", Sprite("InviteKickTeamBtn"));
            // The lobby lists the room's properties to everyone: the password is not among them.
            Assert.DoesNotContain("pw1", PhotonNetwork.room.CustomProperties.Values.Select(v => v.ToString()));
            Assert.True(PhotonNetwork.isMasterClient);
            NoScriptErrors();
        }

        [Fact]
        public void RoomNameAndPasswordRulesAreCheckedInOrder()
        {
            const string nameError = "The room name must have 3 to 20 characters and must not start with a space.";
            Run("click CreateRoomBtn", "toggle PublicToggle off");
            // 2 characters, 21 characters and a leading space each fail the name rule.
            foreach (string name in new[] { "ab", "abcdefghijklmnopqrstu", " abc" })
            {
                Run("type RoomNameInput " + name, "click CreateBtn");
                Assert.Equal(nameError, Text("NotificationTxt"));
            }
            // 3 and 20 characters pass the name check and meet the password one.
            foreach (string name in new[] { "abc", "abcdefghijklmnopqrst" })
            {
                Run("type RoomNameInput " + name, "click CreateBtn");
                Assert.Equal("A private room needs a password.", Text("NotificationTxt"));
            }
            // After a second, none of the attempts has made a room.
            Run("wait 1");
            Assert.Null(PhotonNetwork.room);
            Assert.False(Visible("Room"));
        }

        [Fact]
        public void MasterSeesTheGuestAndStartsOnceItIsReady()
        {
            // Token slider position 1 gives a 10-token room.
            CreateRoom("slide TokenSlider 1");
            Run("player Bob join", "wait 1");
            // A joined guest shows its name and the default picture, and the master's button turns
            // into kick.
            Assert.Equal(("Bob", "default_profile", "kick_icon"), (Text("Player2Name"), Sprite("Player2Image"), Sprite("InviteKickTeamBtn")));
            // The master is black and the guest white until the guest's colour change swaps them.
            Assert.Equal(("Black", "White"), (Text("Player1Color"), Text("Player2Color")));

            Run("player Bob rpc RPC_ChangeReadyState true", "wait 0.2");
            Assert.True(Visible("ReadyTxt"));
            Run("player Bob rpc RPC_ChangeTeamColor true", "wait 0.2");
            Assert.Equal(("White", "Black"), (Text("Player1Color"), Text("Player2Color")));

            Run("click StartOrReadyBtn", "wait 1.5");
            // Start goes to every member through the server and loads the game scene.
            Assert.Contains("rpc RPC_StartGame -> AllViaServer", PhotonServer.SentRpcs);
            Assert.Equal("03_MultiplayerChessGame", Engine.ActiveScene);
        }

        [Fact]
        public void StartIsRefusedWhileTheGuestIsNotReady()
        {
            CreateRoom();
            // Start with no guest, and with a guest that is not ready, gives the same notice.
            Run("click StartOrReadyBtn");
            Assert.Equal("The other player is not ready yet.", Text("NotificationTxt"));
            Run("player Bob join", "wait 1", "click StartOrReadyBtn", "wait 1");
            Assert.Equal("The other player is not ready yet.", Text("NotificationTxt"));

            // Ready then not ready leaves the start button disabled and no start RPC sent.
            Run("player Bob rpc RPC_ChangeReadyState true", "player Bob rpc RPC_ChangeReadyState false", "wait 0.2");
            Assert.False(Get<Button>("StartOrReadyBtn").interactable);
            Assert.True(Visible("NotReadyTxt"));
            Assert.DoesNotContain(PhotonServer.SentRpcs, r => r.Contains("RPC_StartGame"));
            Assert.Equal("02_MainScene", Engine.ActiveScene);
        }

        [Fact]
        public void GuestGetsReadyChangesColoursAndIsKicked()
        {
            OtherRoom("Bob", "BobRoom 10 3 60");
            // As guest, the button sends ready to all through the server and then offers to undo
            // it.
            Run("click RefreshBtn", "click JoinBtn", "wait 1", "click StartOrReadyBtn", "wait 0.2");
            Assert.Equal("rpc RPC_ChangeReadyState -> AllViaServer: true", PhotonServer.SentRpcs.Last());
            Assert.Equal("Not ready", Text("StartOrReadyTxt"));
            Assert.True(Visible("ReadyTxt"));
            // While the guest is ready its team button is hidden.
            Assert.False(Visible("InviteKickTeamBtn"));

            // Undoing ready brings the team button back; its click asks all to swap colours, so
            // the guest becomes black.
            Run("click StartOrReadyBtn", "wait 0.2", "click InviteKickTeamBtn", "wait 0.2");
            Assert.Equal("Ready", Text("StartOrReadyTxt"));
            Assert.True(Visible("NotReadyTxt"));
            Assert.Equal("rpc RPC_ChangeTeamColor -> AllViaServer: true", PhotonServer.SentRpcs.Last());
            Assert.Equal(("White", "Black"), (Text("Player1Color"), Text("Player2Color")));

            // The owner's kick returns the guest to the lobby with a notice.
            Run("player Bob kick", "wait 0.5");
            Assert.Equal("The room owner removed you from the room.", Text("NotificationTxt"));
            Assert.True(Visible("Lobby"));
            Assert.False(Visible("Room"));
            NoScriptErrors();
        }

        [Fact]
        public void MasterKicksTheGuestThenLeaves()
        {
            CreateRoom();
            // The master's kick leaves one member, and the slot invites again.
            Run("player Bob join", "wait 1", "click InviteKickTeamBtn", "wait 1");
            Assert.Equal(1, PhotonNetwork.room.PlayerCount);
            Assert.Equal(("Waiting for an opponent...", "invite_icon"), (Text("Player2Name"), Sprite("InviteKickTeamBtn")));

            // Leaving restores the lobby panels and no room remains.
            Run("click LeaveRoomBtn", "wait 1.5");
            Assert.Null(PhotonNetwork.room);
            Assert.True(Visible("Lobby") && Visible("MiddleScrollMenu") && Visible("Shop"));
            Assert.False(Visible("Room"));
            NoScriptErrors();
        }

        [Fact]
        public void MasterLeavingHandsTheRoomToTheGuest()
        {
            OtherRoom("Bob", "BobRoom 10 3 60");
            // The local player gets ready, then the owner leaves. The room passes to the local
            // player, who becomes player 1 with a Start button and an empty slot.
            Run("click RefreshBtn", "click JoinBtn", "wait 1", "click StartOrReadyBtn", "player Bob leave", "wait 1");
            Assert.True(PhotonNetwork.isMasterClient);
            Assert.Equal(("KnightRider", "Waiting for an opponent...", "Start"), (Text("Player1Name"), Text("Player2Name"), Text("StartOrReadyTxt")));
            Assert.Equal("invite_icon", Sprite("InviteKickTeamBtn"));

            // A new guest who gets ready makes the slot a kick button, and start works as before.
            Run("player Carol join", "wait 1", "player Carol rpc RPC_ChangeReadyState true", "wait 0.2");
            Assert.Equal(("Carol", "kick_icon"), (Text("Player2Name"), Sprite("InviteKickTeamBtn")));
            Run("click StartOrReadyBtn", "wait 1.5");
            Assert.Equal("03_MultiplayerChessGame", Engine.ActiveScene);
        }

        [Fact]
        public void MasterInvitesAnOnlineUserOfTheLobby()
        {
            CreateRoom();
            // The local entry is marked as in the lobby. Three users are written, one of them
            // outside the lobby.
            Run("db Online_Users/" + Me + "/isInLobby true");
            foreach (var (id, name, inLobby) in new[] { ("C4R01", "Carol", true), ("D4N01", "Dan", false), ("E1V01", "Eve", true) })
                Run("db Online_Users/" + id + " {\"isInLobby\":" + (inLobby ? "true" : "false") + ",\"userName\":\"" + name + "\",\"userId\":\"" + id + "\",\"lastInviteRoomId\":\"null\",\"lastInvitePlayerName\":\"null\"}");
            Run("click InviteKickTeamBtn", "wait 0.2");
            Assert.True(Visible("InvitationPopup"));
            // Only lobby users are offered: two rows, each with an invite button.
            Assert.Equal(2, Count("PlayerInvitationName"));
            Assert.Contains("PlayerInvitationName: Carol\n[button] PlayerInvitationBtn(Clone)\n[text] PlayerInvitationName: Eve", Run("show"));

            // A user leaving the lobby drops from the popup while it is open.
            Run("db Online_Users/E1V01/isInLobby false", "wait 0.2");
            Assert.Equal(1, Count("PlayerInvitationName"));
            Assert.DoesNotContain("PlayerInvitationName: Eve", Run("show"));

            // The invitation writes the room name and the inviter, JSON-quoted, into the invited
            // user's entry and disables that button.
            Run("click PlayerInvitationBtn(Clone)", "wait 0.2");
            Assert.Equal("\"" + PhotonNetwork.room.Name + "\"", Db("C4R01/lastInviteRoomId"));
            Assert.Equal("\"KnightRider\"", Db("C4R01/lastInvitePlayerName"));
            Assert.False(Get<Button>("PlayerInvitationBtn(Clone)").interactable);

            // The offline check (an inspector button) stamps the server's time of its run.
            Run("db Public/lastOnlineCheckTime 0");
            Engine.RunOnLoop(FireBaseManager.Instance.CheckOffLineUsers);
            Run("wait 0.2");
            Assert.True(long.Parse(FirebaseServer.Read("Public/lastOnlineCheckTime")) > 0);
            NoScriptErrors();
        }

        [Fact]
        public void InvitationInTheLobbyIsRefusedOrAcceptedIntoThatRoom()
        {
            string bob = OtherRoom("Bob", "BobRoom 10 3 60");
            // The invitation raises a prompt naming the inviter.
            Invite("Bob", bob);
            Assert.True(Visible("Prompt"));
            Assert.Equal("Bob invites you to play a game.", Text("PromptDescription"));
            // Cancel writes the string "null" back as the invited room and joins nothing.
            Run("click PromptCancelBtn", "wait 0.2");
            Assert.False(Visible("Prompt"));
            Assert.Equal("\"null\"", Db(Me + "/lastInviteRoomId"));
            Assert.Null(PhotonNetwork.room);

            // A room joined from the list before must not lend its data to the invited room.
            Run("click RefreshBtn", "click JoinBtn", "wait 1", "click LeaveRoomBtn", "wait 1.5");
            // This room differs from the first one in every listed value: 100 tokens, bets -1 and
            // 30 s turns.
            string carol = OtherRoom("Carol", "CarolRoom 100 -1 30");
            Invite("Carol", carol);
            // Accepting joins the invited room by its id, shows its own values, and clears the
            // inviter's name.
            Run("click PromptOkBtn", "wait 1");
            Assert.Equal(carol, PhotonNetwork.room.Name);
            Assert.Equal(("CarolRoom", "100", "∞", "00:30"), (Text("RoomName"), Text("RoomTokens"), Text("RoomBets"), Text("RoomTimePerTurn")));
            Assert.Equal("Carol", Text("Player1Name"));
            Assert.Equal("\"null\"", Db(Me + "/lastInvitePlayerName"));
            NoScriptErrors();
        }

        [Fact]
        public void InvitationIsIgnoredWhenInvitationsAreOff()
        {
            string bob = OtherRoom("Bob", "BobRoom 10 3 60");
            // With invitations switched off in the settings, the written invitation raises no
            // prompt.
            Run("click SettingsMenuBtn", "toggle InvitationToggle off");
            Invite("Bob", bob);
            Assert.False(Visible("Prompt"));
            Assert.Null(PhotonNetwork.room);
        }
    }
}
