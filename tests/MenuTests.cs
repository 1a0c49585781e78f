/*
 * Drives the main scene through scripted clicks, waits and fake-player commands, then checks the
 * visible labels against the fake PlayFab, Firebase and Photon state. Tests seed the fake servers
 * (server time, title data, statistics, currency, transactions) before SignIn, because the menu
 * reads them while it loads. Launch restarts the game, so a second case inside the same test
 * starts from a fresh load. Small helpers read a label by object name, join the countdown fields,
 * count visible row clones and write transaction records straight into the database. Every test
 * ends with NoScriptErrors, so an exception logged by the game fails it even when all asserts
 * pass.
 */
using System;
using System.Linq;
using DoozyUI;
using Firebase.Auth;
using Firebase.Database;
using GoogleMobileAds.Api;
using Host;
using PlayFab;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>The main menu of 02_MainScene: tournament, shop, selling tokens, admin, settings, scroll menu, logout.</summary>
    public class MenuTests : GameTest
    {
        /// <summary>
        /// PlayFab ids of the three seeded accounts. They are the keys for currency and statistics
        /// and for the Firebase paths under UsersTransactions and Online_Users. SignIn with no
        /// arguments signs in as the Knight account, which is why its tokens are the ones read
        /// back.
        /// </summary>
        private const string Knight = "7A3F0C92B1D84E65", Pawn = "1C5E8B40F9A27D36", Admin = "A0D1B2C3D4E5F607";

        private static string Text(string name) => Get<Text>(name).text;

        /// <summary>
        /// Joins days, hours and minutes with spaces. Seconds are left out because they tick
        /// between reads, so the first test checks them separately around a two-second wait.
        /// </summary>
        private static string Countdown => Text("Days") + " " + Text("Hours") + " " + Text("Minutes");

        /// <summary>
        /// Unity names instantiated copies with a (Clone) suffix, so this counts the rows spawned
        /// from one prefab. Hidden copies are skipped, which lets rows the menu removes drop out of
        /// the count.
        /// </summary>
        private static int Rows(string name) => Engine.AllObjects.Count(o => o.name == name + "(Clone)" && Session.IsVisible(o));

        /// <summary>
        /// Writes one transaction record straight into the database under
        /// UsersTransactions/user/key, without going through the sell flow. The price goes in as a
        /// JSON number and the other fields as strings, and state is fixed at 0.
        /// </summary>
        private static void Transaction(string user, string key, string id, string type, int price, string state) =>
            FirebaseServer.Write("UsersTransactions/" + user + "/" + key, "{\"paymentId\":\"" + id + "\",\"paymentType\":\"" + type + "\",\"price\":" + price +
                ",\"paymentState\":\"" + state + "\",\"state\":0,\"userId\":\"" + user + "\",\"userName\":\"x\"}");

        [Fact]
        public void TheTournamentCountsDownThenTheTopTwoPlayTheHiddenChallengeAndTheWinnerIsShown()
        {
            PlayFabServer.ServerTime = new DateTime(2026, 12, 19, 17, 59, 50, DateTimeKind.Utc); // Saturday, 10 s before the 18:00 start
            SignIn();
            // KnightRider leads with 350 and PawnStorm follows with 120, so the signed-in player
            // is in the top two. The third slot, which holds the player's own rank, stays hidden.
            Assert.Equal("KnightRider Won: 350 tokens", Text("TournamentPlayer1Name") + " " + Text("TournamentPlayer1Wins"));
            Assert.Equal("PawnStorm Won: 120 tokens", Text("TournamentPlayer2Name") + " " + Text("TournamentPlayer2Wins"));
            Assert.False(Visible("TournamentPlayer3"));
            // Ten seconds remain, so days, hours and minutes all read zero and only the seconds
            // field moves.
            Assert.Equal("0 0 0", Countdown);
            int seconds = int.Parse(Text("Seconds"));
            Run("wait 2");
            // Two waited seconds take 2 off the seconds field, which shows the countdown follows
            // the game clock.
            Assert.Equal((seconds - 2).ToString(), Text("Seconds"));
            // Before the start the join button stays hidden, even for a top-two player.
            Assert.False(Visible("JoinTournamentBtn"));

            Run("wait 8");
            // Eight more seconds pass the start, so the join button appears. The 120 minute window
            // less a few seconds reads as 0 d 1 h 59 min.
            Assert.True(Visible("JoinTournamentBtn"));
            Assert.Equal("0 1 59", Countdown); // now the online window counts down
            // The fake opponent joins the room after the player does. The asserts below check that
            // the room is named Challenge and is not visible in the room list.
            Run("click JoinTournamentBtn", "wait 1", "player PawnStorm join Challenge", "wait 1");
            Assert.Equal("Challenge", PhotonNetwork.room.Name);
            Assert.False(PhotonNetwork.room.IsVisible);
            Assert.Equal("KnightRider White PawnStorm Black", Text("Player1Name") + " " + Text("Player1Color") + " " + Text("Player2Name") + " " + Text("Player2Color"));

            // Once the opponent reports ready and the player starts, the game writes Started to
            // tournamentState.
            Run("player PawnStorm rpc RPC_ChangeReadyState true", "click StartOrReadyBtn", "wait 2");
            Assert.Equal("\"Started\"", FirebaseServer.Read("tournamentState"));
            // The opponent's surrender ends the match. tournamentState becomes Ended, the Jokeput
            // pot drops to 0, and its 120 tokens are recorded as KnightRider's prize.
            Run("player PawnStorm rpc RPC_SendSurrender false", "wait 2");
            Assert.Equal("\"Ended\"", FirebaseServer.Read("tournamentState"));
            Assert.Equal("0", FirebaseServer.Read("Jokeput"));
            Assert.Contains("\"winnerName\":\"KnightRider\",\"winnerPrize\":\"120\"", FirebaseServer.Read("LastPlayedTournementData"));

            // Leaving the board brings back the menu in its after-tournament state. It shows the
            // next-week message and puts the winner in the third slot with rank 1 and prize 120,
            // while the leader slots are hidden.
            Run("click SurrenderBtn", "click PromptOkBtn", "wait 3");
            Assert.Equal("Well played to the winner!\nThe next challenge starts next week.", Text("WaitingForWinners"));
            Assert.True(Visible("TournamentPlayer3Name"));
            Assert.Equal("KnightRider Rank : 1 Prize : 120", Text("TournamentPlayer3Name") + " " + Text("TournamentPlayer3Rank") + " " + Text("TournamentPlayer3Wins"));
            Assert.False(Visible("TournamentPlayer1"));
            Assert.Equal("0 0 0", Countdown);
            NoScriptErrors();
        }

        [Fact]
        public void TheCountdownGoesToTheTitleWeekdayAcrossTheWeekEndOrCountsTheWindowOnTheDay()
        {
            PlayFabServer.ServerTime = new DateTime(2027, 1, 1, 12, 0, 0, DateTimeKind.Utc); // Friday noon; Monday (1) 18:00 is 3 d 6 h away
            // Title data moves the tournament to weekday 1, so from Friday noon the wait runs
            // across the week end.
            PlayFabServer.SetTitleData("TournementDayOfTheWeek", "1");
            SignIn();
            // A moment after sign-in slightly less than 3 d 6 h is left, so the fields read 3, 5
            // and 59.
            Assert.Equal("3 5 59", Countdown);

            // Restarts the game so that the next server time and sign-in start from a fresh load.
            Launch();
            PlayFabServer.ServerTime = new DateTime(2026, 12, 19, 19, 0, 0, DateTimeKind.Utc); // the Saturday itself, an hour after the start
            SignIn();
            Assert.Equal("0 0 59", Countdown); // the 120 minute window ends at 20:00
            // Inside the window the join button is already shown when the menu loads.
            Assert.True(Visible("JoinTournamentBtn"));
            NoScriptErrors();
        }

        [Fact]
        public void OnlyTheTopTwoGetTheJoinButtonAtTheStartOthersWhileTheStateIsStarted()
        {
            // Gives ChessAdmin 50, which ranks it third behind 350 and 120, so at the start it is
            // outside the top two.
            PlayFabServer.SetStatistic(Admin, "TokenCollectors", 50);
            PlayFabServer.ServerTime = new DateTime(2026, 12, 19, 18, 0, 30, DateTimeKind.Utc);
            SignIn("chessadmin", "chessadmin1");
            Assert.Equal("ChessAdmin Rank : 3 Won: 50 tokens", Text("TournamentPlayer3Name") + " " + Text("TournamentPlayer3Rank") + " " + Text("TournamentPlayer3Wins"));
            Assert.True(Visible("TournamentPlayer3"));
            // Thirty seconds into the window, a third-ranked player sees the waiting message
            // instead of the join button.
            Assert.Equal("Waiting for the two best players to play the challenge...", Text("WaitingForWinners"));
            Assert.False(Visible("JoinTournamentBtn"));

            // The db command writes tournamentState directly and the menu reacts to the change.
            // Started opens the join button to everyone and hides the third slot and the waiting
            // message.
            Run("db tournamentState \"Started\"", "wait 0.5");
            Assert.True(Visible("JoinTournamentBtn"));
            Assert.False(Visible("TournamentPlayer3"));
            Assert.False(Visible("WaitingForWinners"));
            // Ended takes the button away again.
            Run("db tournamentState \"Ended\"", "wait 0.5");
            Assert.False(Visible("JoinTournamentBtn"));

            Launch(); // a leaderboard of one: the second slot has nobody
            // With PawnStorm's statistic cleared, the second slot shows Nobody yet and its prize
            // label is hidden.
            PlayFabServer.SetStatistic(Pawn, "TokenCollectors", null);
            PlayFabServer.ServerTime = new DateTime(2026, 12, 14, 12, 0, 0, DateTimeKind.Utc);
            SignIn();
            Assert.Equal("KnightRider Nobody yet", Text("TournamentPlayer1Name") + " " + Text("TournamentPlayer2Name"));
            Assert.False(Visible("TournamentPlayer2Wins"));

            Launch(); // the rank request fails: the player waits as one outside the top two
            PlayFabServer.Unreachable("GetLeaderboardAroundPlayer");
            PlayFabServer.ServerTime = new DateTime(2026, 12, 19, 18, 0, 30, DateTimeKind.Utc);
            SignIn("chessadmin", "chessadmin1");
            Assert.True(Visible("WaitingForWinners"));
            // Even without a known rank, a Started state still lets the player join the Challenge
            // room.
            Run("db tournamentState \"Started\"", "wait 0.5", "click JoinTournamentBtn", "wait 1");
            Assert.Equal("Challenge", PhotonNetwork.room.Name);
            NoScriptErrors();
        }

        [Fact]
        public void TheShopListsTheStorePacksAndAPaidPurchaseIsValidatedAndGrantsItsTokens()
        {
            // Each pack row shows the store name and localized price. PackName:1 to PackName:3 are
            // the three rows in order.
            SignIn();
            Assert.Equal("100 token 0.99 $|500 tokens 3.99 $|1500 tokens 9.99 $",
                string.Join("|", Enumerable.Range(1, 3).Select(i => Text("PackName:" + i) + " " + Text("PackPrice:" + i))));

            // Sets the next store purchase to be paid in USD at 9.99, so the click on the third
            // pack completes.
            UnityPurchasingStandIn.PayNextPurchase("USD", 9.99m);
            string seen = Run("click PackBtn:3", "wait 1");
            Assert.Contains("purchase confirmed: big_token_pack (9.99 USD)", seen);
            // The big pack adds 1500 to the seeded 420, giving 1920 both on the server and in the
            // menu label.
            Assert.Equal(1920, PlayFabServer.GetVirtualCurrency(Knight, "TK"));
            Assert.Equal("1920", Text("PlayerTokens"));
            NoScriptErrors();
        }

        [Fact]
        public void AnUnpaidPurchaseGrantsNothingAndConfirmsNothing()
        {
            SignIn();
            // No payment is set up, so neither click completes. No confirmation is logged and the
            // balance stays at the seeded 420.
            string seen = Run("click PackBtn:1", "wait 1", "click PackBtn:3", "wait 1");
            Assert.DoesNotContain("purchase confirmed", seen);
            Assert.Equal(420, PlayFabServer.GetVirtualCurrency(Knight, "TK"));
            Assert.Equal("420", Text("PlayerTokens"));
            NoScriptErrors();
        }

        [Fact]
        public void SellingTokensByIbanSavesTheIdTakesTheTokensAndRecordsAPendingTransaction()
        {
            // 1200 tokens, so that selling 1000 leaves 200.
            PlayFabServer.SetVirtualCurrency(Knight, "TK", 1200);
            SignIn();
            // The toggle picks the IBAN kind, and the slider at 1 asks for 1000 tokens, as the
            // recorded price shows.
            Run("click IbanToggle", "type SellIdInput FR7630006000011234567890189", "slide SellAmountSlider 1", "click SellBtn");
            // The sell button only opens a confirmation prompt, and the sale runs after
            // PromptOkBtn.
            Assert.Equal("Sell tokens", Text("PromptTitle"));
            Run("click PromptOkBtn", "wait 1");
            Assert.Equal("Your request has been recorded.", Text("NotificationTxt"));
            // 1200 − 1000 = 200, both on the server and in the label. The transaction is stored as
            // pending, with the IBAN as paymentId and price 1000.
            Assert.Equal(200, PlayFabServer.GetVirtualCurrency(Knight, "TK"));
            Assert.Equal("200", Text("PlayerTokens"));
            Assert.Contains("\"paymentId\":\"FR7630006000011234567890189\",\"paymentState\":\"pending\",\"paymentType\":\"IBAN\",\"price\":1000",
                FirebaseServer.Read("UsersTransactions/" + Knight));

            // In the history the state reads Pending, with a capital, and its label is compared by
            // exact color.
            Run("click TransactionHistoryBtn", "wait 1");
            Assert.Equal("FR7630006000011234567890189 IBAN 1000 Pending",
                Text("TransactionId:2") + " " + Text("TransactionType:2") + " " + Text("TransactionPrice:2") + " " + Text("TransactionState:2"));
            Assert.True(Get<Text>("TransactionState:2").color == Color.HSVToRGB(0.1f, 0.8f, 0.8f));

            // the saved id comes back from PlayFab at the next sign-in, in the field of its toggle
            Run("click LogoutBtn", "wait 1", "type LoginUserName knightrider", "type LoginPassword knightrider1", "click LoginBtn", "wait 3");
            // The field stays empty until the toggle is switched, so the saved id is filled in per
            // kind and not at sign-in.
            Assert.Equal("", Get<InputField>("SellIdInput").text);
            Run("click IbanToggle");
            Assert.Equal("FR7630006000011234567890189", Get<InputField>("SellIdInput").text);
            NoScriptErrors();
        }

        [Fact]
        public void TheSellChecksComeInOrderTokensThenEmailThenIbanAndNoneTakesAnything()
        {
            // 600 tokens is enough for the slider at 0 but not for the 1000 asked at 1.
            PlayFabServer.SetVirtualCurrency(Knight, "TK", 600);
            SignIn();
            // Runs the given setup lines, then sells with the prompt confirmed and returns the
            // notification, so each check shows the first rule that fails.
            string Sell(params string[] lines)
            {
                Run(lines);
                Run("click SellBtn", "click PromptOkBtn", "wait 0.5");
                return Text("NotificationTxt");
            }
            // The slider at 1 asks 1000 of 600, so the token check fails first, even though the id
            // is neither an email nor an IBAN.
            Assert.Equal("You do not have enough tokens.", Sell("type SellIdInput nobody", "slide SellAmountSlider 1"));
            // At 0 the token check passes, and the kind in use before any toggle rejects the id as
            // a PayPal email.
            Assert.Equal("Please enter a valid PayPal email address.", Sell("slide SellAmountSlider 0"));
            // With IBAN chosen, the short number fails the IBAN check.
            Assert.Equal("Please enter a valid IBAN.", Sell("click IbanToggle", "type SellIdInput FR763000600001"));

            // Saving the id fails: the loading panel goes and the player is told, for either kind.
            PlayFabServer.Unreachable("UpdateUserData");
            // A full IBAN passes the checks, and the failed save of the id reports a connection
            // problem and clears the loading panel.
            Assert.Equal("Connection problem, please try again.", Sell("type SellIdInput FR7630006000011234567890189"));
            Assert.False(Visible("Loading"));
            // The same failure with a PayPal email also clears the loading panel.
            Sell("click PaypalToggle", "type SellIdInput me@example.com");
            Assert.False(Visible("Loading"));
            PlayFabServer.Unreachable("PurchaseItem");
            // With PurchaseItem failing as well, the message shown is the not-enough-tokens one.
            Assert.Equal("You do not have enough tokens.", Sell());
            Assert.False(Visible("Loading"));
            // None of the attempts took tokens or wrote a record: the balance stays at 600 and
            // UsersTransactions is absent.
            Assert.Equal(600, PlayFabServer.GetVirtualCurrency(Knight, "TK"));
            Assert.Null(FirebaseServer.Read("UsersTransactions"));
            NoScriptErrors();
        }

        [Fact]
        public void TheAdminApprovesOrCancelsPendingTransactionsAndTheirRowsGo()
        {
            // Writes two pending records straight into the database, one per player, before the
            // admin signs in.
            Transaction(Knight, "t1", "knight@example.com", "Paypal", 500, "pending");
            Transaction(Pawn, "t2", "FR7630006000011234567890189", "IBAN", 1000, "pending");
            SignIn("chessadmin", "chessadmin1");
            Run("click AdminBtn", "click PendingBtn", "wait 1");
            // Both pending rows are listed, and the IBAN record's fields appear in the labels
            // numbered 2.
            Assert.Equal(2, Rows("AdminTransactionRow"));
            Assert.Equal("FR7630006000011234567890189 IBAN 1000 pending", Text("TransactionId:2") + " " + Text("TransactionType:2") + " " + Text("TransactionPrice:2") + " " + Text("TransactionState:2"));

            // ApproveBtn:1 acts on the IBAN record, which is set to approved and leaves the
            // pending list.
            Run("click ApproveBtn:1", "wait 1");
            Assert.Equal(1, Rows("AdminTransactionRow"));
            Assert.Equal("\"approved\"", FirebaseServer.Read("UsersTransactions/" + Pawn + "/t2/paymentState"));
            // The remaining PayPal record is canceled the same way, which leaves no rows.
            Run("click CancelBtn:1", "wait 1");
            Assert.Equal(0, Rows("AdminTransactionRow"));
            Assert.Equal("\"canceled\"", FirebaseServer.Read("UsersTransactions/" + Knight + "/t1/paymentState"));
            NoScriptErrors();
        }

        [Fact]
        public void TheAdminPanelIsForAdminsOnlyAndListsTheRowsOfTheChosenStateOnly()
        {
            SignIn();
            // A player without the admin role gets no AdminBtn at all, so Find throws.
            Assert.Throws<HostException>(() => Session.Find("AdminBtn"));

            Launch();
            // Writes one record per state, spread over two players, so each state filter must find
            // exactly one row across all users.
            Transaction(Knight, "t1", "p1@example.com", "Paypal", 500, "pending");
            Transaction(Knight, "t2", "a2@example.com", "Paypal", 1000, "approved");
            Transaction(Pawn, "t3", "c3@example.com", "Paypal", 2000, "canceled");
            SignIn("chessadmin", "chessadmin1");
            Run("click AdminBtn");
            foreach (string state in new[] { "approved", "canceled", "pending" })
            {
                // The button name is the state with its first letter upper-cased, for example
                // approved becomes ApprovedBtn.
                Run("click " + char.ToUpperInvariant(state[0]) + state.Substring(1) + "Btn", "wait 1");
                Assert.Equal(1, Rows("AdminTransactionRow"));
                Assert.Equal(state, Text("TransactionState:2"));
                // Approve can be clicked only on pending rows.
                Assert.Equal(state == "pending", Get<Button>("ApproveBtn:1").interactable);
            }
            NoScriptErrors();
        }

        [Fact]
        public void SettingsChangeTheLanguageTheSoundAndWhetherInvitationsAreShown()
        {
            SignIn();
            // Chooses French, then opens the sell prompt to see its title translated.
            Run("click SettingsFrenchBtn", "click SellBtn");
            Assert.Equal("Vendre des jetons", Text("PromptTitle"));
            // The choice is kept in PlayerPrefs as LangId 2 and SLanguageL FR.
            Assert.Equal(2, PlayerPrefs.GetInt("LangId"));
            Assert.Equal("FR", PlayerPrefs.GetString("SLanguageL"));

            Run("click PromptCancelBtn");
            // With audio off, opening and closing the prompt logs no sound lines. The listener and
            // the Soundy master volume are both 0 and the label turns white, and turning audio on
            // again gives volume 1 and a black label.
            string seen = Run("click AudioToggle", "click SellBtn", "click PromptCancelBtn");
            Assert.DoesNotContain("sound:", seen);
            Assert.Equal(0f, AudioListener.volume);
            Assert.Equal(0f, Soundy.Instance.masterVolume);
            Assert.True(Get<Text>("AudioToggle_Txt").color == Color.white);
            Run("click AudioToggle");
            Assert.Equal(1f, AudioListener.volume);
            Assert.True(Get<Text>("AudioToggle_Txt").color == Color.black);

            // With invitations off, an invite written to this player's Online_Users entry shows no
            // prompt, and Invitation is stored as -1.
            Run("click InvitationToggle", "player Bob room BobRoom 10 3 60", "db Online_Users/" + Knight + "/lastInviteRoomId \"BobRoom\"",
                "db Online_Users/" + Knight + "/lastInvitePlayerName \"Bob\"", "wait 1");
            Assert.False(Visible("Prompt"));
            Assert.Equal(-1, PlayerPrefs.GetInt("Invitation"));
            // After invitations are turned on, the inviter name is written again with a trailing
            // space, so the value changes and this time the prompt appears.
            Run("click InvitationToggle", "db Online_Users/" + Knight + "/lastInvitePlayerName \"Bob \"", "wait 1");
            Assert.True(Visible("Prompt"));
            NoScriptErrors();
        }

        [Fact]
        public void TheSettingsAreRestoredAtTheNextLaunch()
        {
            SignIn();
            // Sets audio off, invitations off and French, all before the restart.
            Run("click AudioToggle", "click InvitationToggle", "click SettingsFrenchBtn");
            Launch();
            SignIn();
            // After Launch the two toggles, the master volume and the French settings title all
            // come back from storage.
            Assert.False(Get<Toggle>("AudioToggle").isOn);
            Assert.False(Get<Toggle>("InvitationToggle").isOn);
            Assert.Equal(0f, Soundy.Instance.masterVolume);
            Assert.Equal("Paramètres", Text("SettingsTitle"));
            NoScriptErrors();
        }

        [Fact]
        public void TheScrollMenuScalesUpTheSelectedPageButtonAndDownTheLastOne()
        {
            SignIn();
            // The lobby page starts selected, at scale 1.
            Assert.Equal(1f, Get<Button>("LobbyMenuBtn").transform.localScale.x);
            Run("click ShopMenuBtn", "wait 1");
            Assert.Equal(1f, Get<Button>("ShopMenuBtn").transform.localScale.x);
            // Opening another page scales its button to 1 and the previous one to 0.8, compared to
            // three decimals.
            Assert.Equal(0.8f, Get<Button>("LobbyMenuBtn").transform.localScale.x, 3);
            Run("click SettingsMenuBtn", "wait 1");
            Assert.Equal(1f, Get<Button>("SettingsMenuBtn").transform.localScale.x);
            Assert.Equal(0.8f, Get<Button>("ShopMenuBtn").transform.localScale.x, 3);
            NoScriptErrors();
        }

        [Fact]
        public void LogoutSignsOutOfEverythingAndANewSignInWorks()
        {
            SignIn();
            // Logout returns to the login scene and clears Photon, Firebase auth, the Online_Users
            // entry and the banner.
            Run("click LogoutBtn", "wait 1");
            Assert.Equal("01_LoginScene", Engine.ActiveScene);
            Assert.False(PhotonNetwork.connected);
            Assert.Null(FirebaseAuth.DefaultInstance.CurrentUser);
            Assert.Null(FirebaseServer.Read("Online_Users/" + Knight));
            Assert.False(BannerView.Visible);

            // Signing in as another player in the same run shows that player's name and 160
            // tokens.
            Run("type LoginUserName pawnstorm", "type LoginPassword pawnstorm1", "click LoginBtn", "wait 3");
            Assert.Equal("02_MainScene", Engine.ActiveScene);
            Assert.Equal("PawnStorm 160", Text("PlayerName") + " " + Text("PlayerTokens"));
            // Only one FireBaseManager exists after the main scene loads again, so the reload does
            // not duplicate it.
            Assert.Single(Engine.AllObjects.Where(o => o.name == "FireBaseManager"));
            NoScriptErrors();
        }
    }
}
