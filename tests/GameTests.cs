/*
 * Plays the online chess scene end to end through the host's commands. Each test reaches a synced
 * game as guest (white), as master (black) or as spectator, using the GameTest helpers or
 * Spectate. The other players are then driven with "player" commands that send their RPCs, set
 * room properties and leave. The tests check the scene's texts, sprites, panels and the RPCs it
 * sends, and read tokens and statistics back from the PlayFab server object and the shared pot
 * from the Firebase one. Every test ends with NoScriptErrors, which fails on any engine error
 * logged meanwhile.
 */
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Photon;
using PlayFab;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>The online game (03_MultiplayerChessGame) for either colour and for a spectator, the other side played through the Photon stand-in.</summary>
    public class GameTests : GameTest
    {
        private static string Txt(string name) => Get<Text>(name).text;
        /// <summary>
        /// Keeps the order of the names, so an array assertion pairs each expected string with its
        /// object.
        /// </summary>
        private static string[] Txts(params string[] names) => names.Select(Txt).ToArray();
        /// <summary>
        /// The tests read 0 as a hidden king, 0.5 as one's own king and 1 as the opponent's king
        /// revealed by the power-up.
        /// </summary>
        private static float Alpha(string king) => Get<SpriteRenderer>(king).color.a;
        /// <summary>
        /// The same id is used as the PlayFab player id, which is how the room's P1 property and
        /// the server reads below line up.
        /// </summary>
        private static string Me => PhotonNetwork.player.UserId;
        /// <summary>
        /// Balance of the TK currency on the server, compared with ClientTokens_Txt on screen.
        /// </summary>
        private static int Tokens => PlayFabServer.GetVirtualCurrency(Me, "TK");

        /// <summary>The local player joins, as a spectator, the game Alice (master, black) and Bob (white) have started.</summary>
        private string Spectate()
        {
            SignIn();
            // One player makes a room with 10 tokens, 3 bets and 60 s turns, and a second joins.
            // The props turn it into a game room with both players in place. Raising the limit to
            // 50 lets the local player in as a third member, which the scene treats as a
            // spectator. The output is returned so the caller can look for the history request.
            return Run("player Alice room AliceRoom 10 3 60", "player Bob join AliceRoom", "player Alice props RT Game P1 @Alice P2 @Bob",
                "player Alice maxplayers 50", "click RefreshBtn", "click JoinBtn", "wait 2.5");
        }

        [Fact]
        public void TheMasterStartsOnItsSideInARoomMadeIntoAGameRoom()
        {
            EnterGameAsMaster();
            // Slider positions 1, 3 and 2 give 10 tokens, 3 bets and 01:00 per turn. The 10:00
            // match clock, 420 tokens and 42 show-king uses are the starting values later
            // purchases bring down to 410 and 41.
            Assert.Equal(new[] { "KnightRider", "Bob", "01:00", "01:00", "10:00", "420", "3/3", "42" },
                Txts("LocalPlayerName", "OpponentName", "LocalPlayerClock", "OpponentClock", "GameClock", "ClientTokens_Txt", "BetsCount", "ShowKingCount"));
            Assert.Equal("black_king_icon", Get<Image>("LocalPlayerTeam").sprite.name);
            Assert.Equal("white_king_icon", Get<Image>("OpponentTeam").sprite.name);
            // As black, the master sees its own king at half alpha and the white king hidden, with
            // the camera on black's side.
            Assert.Equal(0.5f, Alpha("BlackKingSprite"));
            Assert.Equal(0f, Alpha("WhiteKingSprite"));
            Assert.False(CameraSizeAndPositionManager.Instance.IsCamInWhiteDirection);
            Room room = PhotonNetwork.room;
            // Starting rewrites the room: RT becomes Game, and P1 and P2 hold the master's and the
            // opponent's PlayFab ids. Other tests copy this with "props RT Game P1 ... P2 ..." to
            // mark a game room.
            Assert.Equal(new object[] { "Game", Me, PlayFabServer.EnsurePlayer("Bob") }, new[] { "RT", "P1", "P2" }.Select(k => room.CustomProperties[k]));
            // The limit of 50 leaves space for spectators after the two players.
            Assert.Equal(50, room.MaxPlayers);

            // The master answers the guest's request to that player alone, with empty move lists,
            // false and a pot of 0.
            Assert.Contains("rpc RPC_SendMovementHistory -> Bob: [], [], false, 0, ", Run("player Bob rpc RPC_GiveMeMovementHistory"));
            NoScriptErrors();
        }

        [Fact]
        public void AGuestAsksForTheHistoryUntilItComesThenReplaysItOnTheMastersClocks()
        {
            SignIn();
            // Bets of -1 are listed as ∞ in the lobby; turns are 30 s. No history reply is sent
            // yet.
            Run("player Bob room BobRoom 10 -1 30", "click RefreshBtn", "click JoinBtn", "wait 1", "click StartOrReadyBtn", "player Bob rpc RPC_StartGame");
            // Over 6.5 s without an answer the guest asks twice, and the Loading overlay stays up
            // meanwhile.
            Assert.Equal(2, Regex.Matches(Run("wait 1.5", "wait 5"), "rpc RPC_GiveMeMovementHistory -> MasterClient").Count);
            Assert.True(Visible("Loading"));

            // The fields used here are: the from squares, the to squares, false, the pot (10), the
            // match time left (300 s), three times in seconds of which 25 is white's time left,
            // and two bet counts of -1. Squares are file,rank pairs from 0, so 4,1;4,6 to 4,3;4,4
            // is e2-e4 then e7-e5.
            Run("player Bob rpc RPC_SendMovementHistory 4,1;4,6 4,3;4,4 false 10 300 30 25 30 -1 -1", "wait 1.05");
            string board = Run("board");
            Assert.Contains("....p...", board);
            Assert.Contains("....P...", board);
            Assert.False(Visible("Loading"));
            // The replayed turns do not reset the master's clocks: white had 25 s left.
            Assert.Equal(new[] { "00:25", "04:59", "10" }, Txts("LocalPlayerClock", "GameClock", "Jokeput"));
            // With bets of -1 the counter is hidden. The guest plays white, so its own king is at
            // half alpha and the camera faces from white's side.
            Assert.False(Visible("BetsCount"));
            Assert.Equal(0.5f, Alpha("WhiteKingSprite"));
            Assert.Equal(0f, Alpha("BlackKingSprite"));
            Assert.True(CameraSizeAndPositionManager.Instance.IsCamInWhiteDirection);
            // Once synced the resend stops: five more seconds bring no request.
            Assert.DoesNotContain("RPC_GiveMeMovementHistory", Run("wait 5"));

            // A reply slower than the resend comes again: the board is not replayed twice and one
            // clock still runs, from the master's time the reply carries.
            Run("player Bob rpc RPC_SendMovementHistory 4,1;4,6 4,3;4,4 false 10 300 30 25 30 -1 -1", "wait 2.05");
            // The board text equals the first replay's. The clock reading 00:24 after 2.05 s is
            // counted from the 25 s in this reply; continuing the earlier count through the 5 s
            // wait would leave it well below that.
            Assert.Equal(board, Run("board"));
            Assert.Equal("00:24", Txt("LocalPlayerClock"));
            NoScriptErrors();
        }

        [Fact]
        public void TheSideToMoveLosesOnTimeOnlyAfterItsGrace()
        {
            // Turns of 10 s; white, the local guest, is to move from the sync.
            EnterGameAsGuest(timePerTurn: 10);
            Run("wait 11");
            // The running clock hits 00:00 while the opponent's, not running, still shows its full
            // 00:10.
            Assert.Equal(new[] { "00:00", "00:10" }, Txts("LocalPlayerClock", "OpponentClock"));
            Run("wait 1.5");
            // No defeat at 12.5 s but one by 13 s: running out of the 10 s does not end the game
            // at once.
            Assert.False(Visible("DefeatPanel"));
            Run("wait 0.5");
            Assert.True(Visible("DefeatPanel"));
            Assert.Equal("White ran out of time.", Txt("DefeatTxt"));
            NoScriptErrors();
        }

        [Fact]
        public void TheMatchClockFromTitleDataLosesThePauseAndEndsInADraw()
        {
            // The value counts minutes: 1 gives a 01:00 match clock instead of the 10:00 other
            // tests show.
            PlayFabServer.SetTitleData("ChessGameMaxTime", "1");
            EnterGameAsMaster();
            Assert.Equal("01:00", Txt("GameClock"));
            Run("wait 10", "pause");
            // A real 2.1 s sleep while the engine is paused; the match clock must count it.
            Thread.Sleep(2100);
            Run("resume", "wait 1");
            // 60 s less 10 s and 1 s of game time would read 00:49. 00:47 or lower shows the
            // paused 2.1 s was taken off too. Ordinal comparison orders these fixed-width mm:ss
            // strings by time.
            Assert.True(string.CompareOrdinal(Txt("GameClock"), "00:47") <= 0, Txt("GameClock"));
            // 48 more seconds carry the clock past zero, which ends the game in a draw rather than
            // a loss.
            Run("wait 48");
            Assert.True(Visible("DrawPanel"));
            Assert.Equal("The match time is over: the game is a draw.", Txt("DrawTxt"));

            // The Challenge room takes its match time from ChallengeGameMaxTime.
            Launch();
            SignIn();
            // The properties are RT Lobby, the name Challenge, 0 tokens, bets -1, 60 s turns and
            // PW "null". The listed keys, the limit of 2 and the flag are passed straight to the
            // Photon server object.
            var properties = new ExitGames.Client.Photon.Hashtable { ["RT"] = "Lobby", ["RN"] = "Challenge", ["TN"] = 0, ["BN"] = -1, ["TPT"] = 60, ["PW"] = "null" };
            PhotonServer.CreateRoom(Host.Commands.OtherPlayer("Bob"), "Challenge", properties, new[] { "RT", "RN", "TN", "BN", "TPT", "PW" }, 2, true);
            Run("click RefreshBtn", "click JoinBtn", "wait 1", "click StartOrReadyBtn", "player Bob rpc RPC_StartGame", "wait 1.5");
            // 15:00 here, against the 01:00 and 10:00 of ordinary rooms in these tests.
            Assert.Equal("15:00", Txt("GameClock"));
            NoScriptErrors();
        }

        [Fact]
        public void ShowingTheKingIsBoughtRaisesThePotOnBothSidesAndIsRefusedWithoutTokens()
        {
            EnterGameAsGuest();
            // The prompt quotes the 10-token price.
            Run("click ShowKingBtn");
            Assert.Equal("For 10 tokens you can see your opponent's king until the next turn.", Txt("PromptDescription"));
            Assert.Contains("rpc RPC_SendPowerUpUsed -> All: true", Run("click PromptOkBtn", "wait 0.5"));
            // The purchase reveals the black king fully and disables the button until the next
            // turn.
            Assert.Equal(1f, Alpha("BlackKingSprite"));
            Assert.False(Get<Button>("ShowKingBtn").interactable);
            // One purchase moves show-king uses from 42 to 41, bets from 3/3 to 2/3, the pot from
            // 0 to 10 and tokens from 420 to 410, on screen and on the server alike.
            Assert.Equal(new[] { "41", "2/3", "10", "410" }, Txts("ShowKingCount", "BetsCount", "Jokeput", "ClientTokens_Txt"));
            Assert.Equal(410, Tokens);

            // The opponent's power-up raises the pot, not the local bets; the next turn hides the king again.
            Run("player Bob rpc RPC_SendPowerUpUsed false", "square 4 1", "square 4 3", "player Bob rpc RPC_SendChessmanMovement 4,6 4,4", "wait 0.2");
            // The opponent's purchase adds its 10 to the pot (20) but leaves the local 2/3. After
            // e2-e4 and e7-e5 the king hides and the button returns.
            Assert.Equal(new[] { "20", "2/3" }, Txts("Jokeput", "BetsCount"));
            Assert.Equal(0f, Alpha("BlackKingSprite"));
            Assert.True(Get<Button>("ShowKingBtn").interactable);

            // Tokens spent elsewhere: PlayFab refuses the purchase.
            PlayFabServer.SetVirtualCurrency(Me, "TK", 5);
            // With 5 tokens against a price of 10 the purchase is refused: no RPC goes out and
            // pot, count and king stay as they were.
            Assert.DoesNotContain("RPC_SendPowerUpUsed", Run("click ShowKingBtn", "click PromptOkBtn", "wait 0.5"));
            Assert.Equal("You do not have enough tokens.", Txt("NotificationTxt"));
            Assert.False(Get<Button>("ShowKingBtn").interactable);
            Assert.Equal(0f, Alpha("BlackKingSprite"));
            Assert.Equal(new[] { "20", "41" }, Txts("Jokeput", "ShowKingCount"));
            NoScriptErrors();
        }

        [Fact]
        public void APlayerSurrendersBackToTheLobby()
        {
            EnterGameAsGuest();
            Run("click SurrenderBtn");
            Assert.Equal("Do you really want to give up this game?", Txt("PromptDescription"));
            // The surrender goes to the others only, and the local player is sent back to the main
            // scene.
            Assert.Contains("rpc RPC_SendSurrender -> Others: true", Run("click PromptOkBtn", "wait 1"));
            Assert.Equal("02_MainScene", Engine.ActiveScene);
            NoScriptErrors();
        }

        [Fact]
        public void ADrawIsOfferedRefusedAndAcceptedWithThePotGoingToTheSharedPot()
        {
            EnterGameAsGuest();
            // The offer goes to the opponent alone, and the button is disabled once it is sent.
            Assert.Contains("rpc RPC_SendAskForDraw -> Bob", Run("click DrawBtn"));
            Assert.False(Get<Button>("DrawBtn").interactable);
            Run("player Bob rpc RPC_SendNoDealDraw", "wait 0.2");
            // A refusal is reported in the chat.
            Assert.Contains("Your opponent refused the draw.", Txt("ChatBox"));

            // The show-king purchase puts 10 in the pot before the opponent offers, so an accepted
            // draw has something to add.
            Run("click ShowKingBtn", "click PromptOkBtn", "player Bob rpc RPC_SendAskForDraw", "wait 0.2");
            Assert.Equal("Your opponent offers a draw. Do you accept?", Txt("PromptDescription"));
            // Cancel answers with a refusal to the opponent, and no draw panel opens.
            Assert.Contains("rpc RPC_SendNoDealDraw -> Bob", Run("click PromptCancelBtn"));
            Assert.False(Visible("DrawPanel"));
            Run("player Bob rpc RPC_SendAskForDraw", "wait 0.2");
            // Another game adds its pot to the shared one while the draw's addition is on its way:
            // both count.
            Engine.Post(() => Firebase.Database.FirebaseServer.Write("Jokeput", "200"));
            Assert.Contains("rpc RPC_SendDealDraw -> All", Run("click PromptOkBtn", "wait 0.5"));
            Assert.True(Visible("DrawPanel"));
            Assert.Equal("Draw agreed.", Txt("DrawTxt"));
            // 210 is the 200 written meanwhile plus this game's pot of 10, so neither addition is
            // lost.
            Assert.Equal("210", Firebase.Database.FirebaseServer.Read("Jokeput"));
            NoScriptErrors();
        }

        [Fact]
        public void ChatGoesToTheOpponentUnderEachNameAndDebugLinesOnlyWhileTitleDataSaysSo()
        {
            EnterGameAsGuest();
            // The second click of SendChatBtn sends no second chat RPC.
            string sent = Run("type ChatInput Good luck!", "click SendChatBtn", "player Bob rpc RPC_SendChatMsgToOtherPlayer Thanks, you too", "wait 0.2", "click SendChatBtn");
            Assert.Single(Regex.Matches(sent, "rpc RPC_SendChatMsgToOtherPlayer"));
            Assert.Contains("rpc RPC_SendChatMsgToOtherPlayer -> Bob: \"Good luck!\"", sent);
            string chat = Txt("ChatBox");
            // The local name uses #797C7F and the opponent's #244357, both at size 45, with each
            // message at size 40.
            Assert.Contains("<Color='#797C7F'><Size='45'>KnightRider :</Size></Color> <Color='#797C7F'><Size='40'>Good luck!</Size></Color>", chat);
            Assert.Contains("<Color='#244357'><Size='45'>Bob :</Size></Color> <Color='#797C7F'><Size='40'>Thanks, you too</Size></Color>", chat);
            Assert.Contains("<B>System</B> :</Color><Color='#FF0000FF'>Be polite to your opponent.</Color>", chat);
            // No debug lines while chessChatDebug is unset.
            Assert.DoesNotContain("Debug", chat);

            // The purchase refreshes the title data; the next turn writes its debug lines.
            PlayFabServer.SetTitleData("chessChatDebug", "1");
            // The purchase reads the title data again; the local e2-e4 then writes a green debug
            // line with the remaining 41 uses.
            Run("click ShowKingBtn", "click PromptOkBtn", "wait 0.5", "square 4 1", "square 4 3");
            Assert.Contains("</B> :</Color><Color='#00FF00FF'>Remaining PowerUps : 41</Color>", Txt("ChatBox"));
            NoScriptErrors();
        }

        [Fact]
        public void AnOpponentWhoLeftHasTheCounterStoppedByItsReturnOrLosesWhenItRunsOut()
        {
            // Turns of 300 s keep the turn clock from ending the game during the long waits.
            EnterGameAsGuest(timePerTurn: 300);
            // The props make this a game room with the opponent as P1 and the local player as P2,
            // so the leave counts as leaving the game.
            Run("player Bob props RT Game P1 @Bob P2 @me", "player Bob maxplayers 50", "player Bob leave", "wait 0.2");
            Assert.Contains("'Bob' left the game. Waiting for them to come back...", Txt("ChatBox"));
            Run("wait 20", "player Bob join BobRoom", "wait 0.2");
            Assert.Contains("'Bob' is back in the game.", Txt("ChatBox"));
            // 20 s away plus 15 s back is 35 s, past the 30 s that later ends the game: the return
            // stopped the counter and left nothing on it.
            Run("wait 15");
            Assert.False(Visible("VictoryPanel"));

            // A new leave counts from zero again: no win at 29.5 s, a win by 30.5 s, reported as
            // black giving up.
            Run("player Bob leave", "wait 29.5");
            Assert.False(Visible("VictoryPanel"));
            Run("wait 1");
            Assert.True(Visible("VictoryPanel"));
            Assert.Equal("Black gave up.", Txt("VictoryTxt"));
            NoScriptErrors();
        }

        [Fact]
        public void OnesOwnLostConnectionOffersToReconnectIntoTheGameOrToQuit()
        {
            EnterGameAsGuest(timePerTurn: 300);
            // The local e2-e4 is made before the drop, so the history reply below carries it.
            Run("player Bob props RT Game P1 @Bob P2 @me", "player Bob maxplayers 50", "square 4 1", "square 4 3", "drop", "wait 0.2");
            Assert.True(Visible("Prompt"));
            Assert.Equal("Connection lost", Txt("PromptTitle"));
            // OK reconnects into the same game and asks the master for the history again.
            Assert.Contains("rpc RPC_GiveMeMovementHistory -> MasterClient", Run("click PromptOkBtn", "wait 3"));
            // Replaying that move restores the board, hides Loading and marks the game synced.
            Assert.Contains("....P...", Run("player Bob rpc RPC_SendMovementHistory 4,1 4,3 false 0 590 300 300 290 3 3", "wait 0.2", "board"));
            Assert.False(Visible("Loading"));
            Assert.True(MultiplayerGameManager.Instance.isSynced);

            // A second drop answered with Cancel quits to the login scene, from which signing in
            // reaches the lobby again.
            Run("drop", "wait 0.2", "click PromptCancelBtn", "wait 0.5");
            Assert.Equal("01_LoginScene", Engine.ActiveScene);
            Run("type LoginUserName knightrider", "type LoginPassword knightrider1", "click LoginBtn", "wait 3");
            Assert.Equal("02_MainScene", Engine.ActiveScene);
            NoScriptErrors();
        }

        [Fact]
        public void ASpectatorWatchesWithoutControlsChatsWithSpectatorsAndSeesTheWinner()
        {
            // A third member of a game room is a spectator and, like a guest, asks the master for
            // the history.
            Assert.Contains("rpc RPC_GiveMeMovementHistory -> MasterClient", Spectate());
            Assert.True(MultiplayerGameManager.Instance.isLocalPlayerSpectator);
            // A spectator gets no power-up, draw button or token display; the surrender button
            // becomes a home button and both kings stay hidden.
            Assert.False(Visible("ShowKingBtn") || Visible("DrawBtn") || Visible("ClientTokens_Txt"));
            Assert.Equal("home_icon", Get<Image>("SurrenderBtn").sprite.name);
            Assert.Equal(new[] { 0f, 0f }, new[] { Alpha("WhiteKingSprite"), Alpha("BlackKingSprite") });
            // The history replays f2-f3 (5,1 to 5,2). A tap on e7 is refused with a notice, and
            // the board stays as replayed.
            Run("player Alice rpc RPC_SendMovementHistory 5,1 5,2 false 0 590 60 60 55 3 3", "wait 0.2", "square 4 6");
            Assert.Equal("Spectators cannot play.", Txt("NotificationTxt"));
            Assert.Contains(".....P..", Run("board"));

            // Spectator chat uses its own RPC to all others in the room, and another spectator's
            // message shows under that spectator's name.
            Assert.Contains("rpc RPC_SendChatMsgToOtherSpectators -> Others: \"nice\"", Run("type ChatInput nice", "click SendChatBtn"));
            Run("player Carol join AliceRoom", "player Carol rpc RPC_SendChatMsgToOtherSpectators indeed", "wait 0.2");
            Assert.Contains("KnightRider :</Size></Color> <Color='#797C7F'><Size='40'>nice", Txt("ChatBox"));
            Assert.Contains("Carol :</Size></Color> <Color='#797C7F'><Size='40'>indeed", Txt("ChatBox"));

            // Fool's mate: black wins.
            Run("player Alice rpc RPC_SendChessmanMovement 4,6 4,4", "player Bob rpc RPC_SendChessmanMovement 6,1 6,3",
                "player Alice rpc RPC_SendChessmanMovement 3,7 7,3", "wait 0.5");
            // After the replayed f2-f3 these moves are e7-e5, g2-g4 and Qd8-h4 mate. The spectator
            // sees the victory panel naming black, but no move history toggle.
            Assert.True(Visible("VictoryPanel"));
            Assert.StartsWith("Black ", Txt("WhoWinTxt"));
            Assert.False(Visible("MoveHistoryToggle"));
            Run("click SurrenderBtn");
            // For a spectator the home button asks to leave.
            Assert.Equal("Leave", Txt("PromptTitle"));
            NoScriptErrors();
        }

        [Fact]
        public void TheOpponentsSurrenderWinsThePotAndTheStatisticsAndClosesTheRoom()
        {
            EnterGameAsGuest();
            int wins = PlayFabServer.GetStatistic(Me, "WinsLeaderBoard") ?? 0;
            // The local purchase (tokens 420 to 410, pot 10) and the opponent's (pot 20) come
            // before the opponent surrenders.
            Run("click ShowKingBtn", "click PromptOkBtn", "wait 0.5", "player Bob rpc RPC_SendPowerUpUsed false", "player Bob rpc RPC_SendSurrender false", "wait 0.5");
            Assert.True(Visible("VictoryPanel"));
            // The winner takes the whole pot of +20, so 410 + 20 = 430 on screen and on the
            // server, plus one more win on the leaderboard statistic.
            Assert.Equal(new[] { "Black gave up.", "+20", "430" }, Txts("VictoryTxt", "PrizeTxt", "ClientTokens_Txt"));
            Assert.Equal(430, Tokens);
            Assert.Equal(wins + 1, PlayFabServer.GetStatistic(Me, "WinsLeaderBoard"));
            Assert.Equal(370, PlayFabServer.GetStatistic(Me, "TokenCollectors"));
            // The finished game's room is closed and hidden from the list.
            Assert.False(PhotonNetwork.room.IsOpen || PhotonNetwork.room.IsVisible);
            // A player gets the move history toggle after the game, while the in-game controls go
            // and surrender becomes home.
            Assert.True(Visible("MoveHistoryToggle"));
            Assert.False(Visible("ShowKingBtn") || Visible("DrawBtn") || Visible("BetsCount"));
            Assert.Equal("home_icon", Get<Image>("SurrenderBtn").sprite.name);
            Run("click SurrenderBtn");
            Assert.Equal("Leave", Txt("PromptTitle"));
            NoScriptErrors();
        }

        [Fact]
        public void CheckmateRewardsTheWinnerOnly()
        {
            EnterGameAsMaster();
            int wins = PlayFabServer.GetStatistic(Me, "WinsLeaderBoard") ?? 0;
            // The master buys the power-up (pot 10, tokens 410), then as black mates after f2-f3
            // and g2-g4 with e7-e5 and Qd8-h4.
            Run("click ShowKingBtn", "click PromptOkBtn", "wait 0.5", "player Bob rpc RPC_SendChessmanMovement 5,1 5,2", "wait 0.2", "square 4 6", "square 4 4",
                "player Bob rpc RPC_SendChessmanMovement 6,1 6,3", "wait 0.2", "square 3 7", "square 7 3", "wait 0.5");
            Assert.True(Visible("VictoryPanel"));
            Assert.Equal(new[] { "Checkmate!", "+10" }, Txts("VictoryTxt", "PrizeTxt"));
            // The prize of +10 is the pot, taking 410 back to 420.
            Assert.Equal(420, Tokens);
            Assert.Equal(wins + 1, PlayFabServer.GetStatistic(Me, "WinsLeaderBoard"));
            Assert.Equal(360, PlayFabServer.GetStatistic(Me, "TokenCollectors"));

            // A relaunch plays the same mate from the white guest's side, which loses.
            Launch();
            EnterGameAsGuest();
            wins = PlayFabServer.GetStatistic(Me, "WinsLeaderBoard") ?? 0;
            Run("click ShowKingBtn", "click PromptOkBtn", "wait 0.5", "square 5 1", "square 5 2", "player Bob rpc RPC_SendChessmanMovement 4,6 4,4", "wait 0.2",
                "square 6 1", "square 6 3", "player Bob rpc RPC_SendChessmanMovement 3,7 7,3", "wait 0.5");
            Assert.True(Visible("DefeatPanel"));
            Assert.False(Visible("VictoryPanel"));
            Assert.Equal("Checkmate!", Txt("DefeatTxt"));
            // The loser gets no prize: 410 is what remains after its purchase, and the win count
            // does not move.
            Assert.Equal(410, Tokens);
            Assert.Equal(wins, PlayFabServer.GetStatistic(Me, "WinsLeaderBoard") ?? 0);
            Assert.Equal(350, PlayFabServer.GetStatistic(Me, "TokenCollectors"));
            NoScriptErrors();
        }

        [Fact]
        public void ThePingIsColouredByRangeTheCameraSwitchesSidesAndOffTurnTapsAreRefused()
        {
            EnterGameAsMaster();
            // Ping starts at 60 ms in green; 150 turns it yellow and 250 red, each read after a
            // further second.
            Assert.Equal("60 ms", Txt("PingTxt"));
            Assert.True(Get<Text>("PingTxt").color == Color.green);
            Run("ping 150", "wait 1");
            Assert.True(Get<Text>("PingTxt").color == Color.yellow);
            Run("ping 250", "wait 1");
            Assert.Equal("250 ms", Txt("PingTxt"));
            Assert.True(Get<Text>("PingTxt").color == Color.red);

            // The master plays black; the switch turns the camera to white's side with white's
            // letters, and a second click turns it back.
            Run("click SwitchCameraBtn");
            Assert.True(CameraSizeAndPositionManager.Instance.IsCamInWhiteDirection);
            Assert.True(Visible("WhiteSideLetters") && !Visible("BlackSideLetters"));
            Run("click SwitchCameraBtn");
            Assert.False(CameraSizeAndPositionManager.Instance.IsCamInWhiteDirection);

            // White moves first, so the black master's tap is refused with a visible notice.
            Run("square 4 6");
            Assert.Equal("It is not your turn.", Txt("NotificationTxt"));
            Assert.True(Visible("NotificationTxt"));
            NoScriptErrors();
        }
    }
}
