/*
 * Exercises the login scene from the language choice to the main scene. It covers password sign-in
 * and sign-up checks, social sign-in through scripted fake users, the Firebase account behind each
 * player, the version gate, failing PlayFab calls and the ad banner. Most tests start with a
 * three-second wait and the English button, then drive the form through Run commands and read the
 * error label after each click. Fake PlayFab calls are made unreachable by name to force the error
 * paths, and a small local HTTP server supplies the avatar picture for the Google case.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Firebase.Auth;
using Firebase.Database;
using GoogleMobileAds.Api;
using PlayFab;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class SignInTests : GameTest
    {
        /// <summary>
        /// The login scene's error label, read right after each click or short wait.
        /// </summary>
        private string ErrorMsg => Get<Text>("ErrorMsg").text;

        [Fact]
        public void PasswordSignInAnswersEmptyFieldsAndWrongPasswordsThenOpensTheMainScene()
        {
            // Empty fields are rejected before any account is signed in, as the null PlayFab id
            // below shows.
            Run("wait 3", "click EnglishBtn", "click LoginBtn");
            Assert.Equal("Empty UserName", ErrorMsg);
            Run("type LoginUserName knightrider", "click LoginBtn");
            Assert.Equal("Empty Password", ErrorMsg);
            Assert.Null(PlayFabServer.SignedInPlayFabId);

            // A wrong password shows the PlayFab error name and hides the loading panel again.
            Run("type LoginPassword wrong", "click LoginBtn", "wait 0.5");
            Assert.Equal("InvalidUsernameOrPassword", ErrorMsg);
            Assert.False(Visible("LoadingPanel"));

            // The right password loads the main scene with the seeded name, 420 tokens and a pot
            // of 120. Photon connects under the display name, and Online_Users marks the player as
            // in the lobby.
            Run("type LoginPassword knightrider1", "click LoginBtn", "wait 3");
            Assert.Equal("02_MainScene", Engine.ActiveScene);
            Assert.Equal("KnightRider", Get<Text>("PlayerName").text);
            Assert.Equal("420", Get<Text>("PlayerTokens").text);
            Assert.Equal("120", Get<Text>("Jokeput").text);
            Assert.False(Visible("Loading"));
            Assert.True(PhotonNetwork.connected);
            Assert.Equal("KnightRider", PhotonNetwork.player.NickName);
            Assert.Contains("\"isInLobby\":true", FirebaseServer.Read("Online_Users/" + PlayFabServer.SignedInPlayFabId));

            // Writing Jokeput in the database updates the label without a reload.
            Run("db Jokeput 175");
            Assert.Equal("175", Get<Text>("Jokeput").text);
            NoScriptErrors();
        }

        [Fact]
        public void SignUpChecksComeInTheirOrderThenPlayFabRefusesTakenNames()
        {
            // All fields are wrong at once, so each click shows only the first failing rule: two
            // letters is under the minimum of 3.
            Run("wait 3", "click EnglishBtn", "type SignUpUserName ab", "type SignUpPassword short", "type SignUpPasswordConfirmation other", "click SignUpBtn");
            Assert.Equal("UserName should have at least 3 characters", ErrorMsg);
            // 21 letters is over the limit.
            Run("type SignUpUserName abcdefghijklmnopqrstu", "click SignUpBtn");
            Assert.Equal("UserName must be less than 20 character", ErrorMsg);
            // The confirmation mismatch is checked before the password length.
            Run("type SignUpUserName knightrider", "click SignUpBtn");
            Assert.Equal("Wrong Password Confirmation", ErrorMsg);
            // A matching 5-character password fails the 8-character minimum.
            Run("type SignUpPasswordConfirmation short", "click SignUpBtn");
            Assert.Equal("Password should have at least 8 characters", ErrorMsg);
            // An address without @ fails the email check.
            Run("type SignUpPassword longenough", "type SignUpPasswordConfirmation longenough", "type SignUpEmail nobody.example.com", "click SignUpBtn");
            Assert.Equal("Invalide email address", ErrorMsg);

            // With the local checks passed, PlayFab refuses the taken username, and then the taken
            // email.
            Run("type SignUpEmail new@example.com", "click SignUpBtn", "wait 0.5");
            Assert.Equal("Username not available", ErrorMsg);
            Run("type SignUpUserName newplayer", "type SignUpEmail knightrider@example.com", "click SignUpBtn", "wait 0.5");
            Assert.Equal("Email address not available", ErrorMsg);

            // A free name and email create the account, which starts with 100 tokens.
            Run("type SignUpEmail new@example.com", "click SignUpBtn", "wait 3");
            Assert.Equal("newplayer", Get<Text>("PlayerName").text);
            Assert.Equal("100", Get<Text>("PlayerTokens").text);
        }

        [Fact]
        public void FacebookFailsWithoutAUserTimesOutWithoutAnAnswerAndMakesTheAccountTheFirstTime()
        {
            // With no social user the sign-in fails within 2 s and the loading panel is cleared.
            Run("wait 3", "click EnglishBtn", "fb-user none", "click FacebookBtn", "wait 2");
            Assert.Equal("Connection problem, please try again.", ErrorMsg);
            Assert.False(Visible("LoadingPanel"));

            // A sign-in that never answers keeps the panel up at 5 s and drops it by 11 s, so the
            // timeout falls between the two.
            Run("fb-user silent", "click FacebookBtn", "wait 5");
            Assert.True(Visible("LoadingPanel"));
            Run("wait 6");
            Assert.False(Visible("LoadingPanel"));

            // The first sign-in creates a PlayFab account of the Facebook type. The display name
            // and email come from the profile, and the numeric id becomes both the username and
            // the base of the avatar URL.
            Run("fb-user 1029384756 Fiona fiona@example.com", "click FacebookBtn", "wait 3");
            Assert.Equal("02_MainScene", Engine.ActiveScene);
            var user = AccountConnectionManager.Instance.playFabUser;
            Assert.Equal(PlayFabUser.accountType.Facebook, user.userAccountType);
            Assert.Equal("Fiona", user.AccountInfo.TitleInfo.DisplayName);
            Assert.Equal("https://graph.facebook.com/1029384756/picture?type=large", user.AccountInfo.TitleInfo.AvatarUrl);
            Assert.Equal("1029384756", user.AccountInfo.Username);
            Assert.Equal("fiona@example.com", user.AccountInfo.PrivateInfo.Email);
            Assert.Equal("Fiona", Get<Text>("PlayerName").text);
        }

        [Fact]
        public void GooglePlayFailsWithoutAUserThenSignsInAndLoadsTheAvatar()
        {
            using (var server = new PictureServer())
            {
                // As with Facebook, a missing user ends in the connection message.
                Run("wait 3", "click EnglishBtn", "google-user none", "click GoogleBtn", "wait 2");
                Assert.Equal("Connection problem, please try again.", ErrorMsg);

                // The user's picture URL points at the local server, and the downloaded texture is
                // 2 by 3, matching the bytes the server sends.
                Run("google-user 1122334455 Gary gary@example.com " + server.Url, "click GoogleBtn", "wait 3");
                Assert.Equal(PlayFabUser.accountType.Google, AccountConnectionManager.Instance.playFabUser.userAccountType);
                Assert.Equal("Gary", Get<Text>("PlayerName").text);
                Image avatar = Get<Image>("PlayerImage");
                Assert.True(avatar.enabled);
                Assert.Equal((2, 3), (avatar.sprite.texture.width, avatar.sprite.texture.height));
            }
        }

        [Fact]
        public void AnAvatarUrlWithoutHttpHidesTheImage()
        {
            // A picture value that does not start with http leaves the avatar image disabled.
            Run("wait 3", "click EnglishBtn", "google-user 998877 Hana hana@example.com no-picture", "click GoogleBtn", "wait 3");
            Assert.False(Get<Image>("PlayerImage").enabled);
        }

        [Fact]
        public void TheFirebaseAccountIsMadeOnTheFirstSignInAndReusedOnTheNext()
        {
            // The first sign-in creates a Firebase user with the account's email. After logout and
            // a new sign-in the same Firebase user id comes back.
            SignIn();
            FirebaseUser first = FirebaseAuth.DefaultInstance.CurrentUser;
            Assert.Equal("knightrider@example.com", first.Email);

            Run("click LogoutBtn", "wait 1");
            Assert.Null(FirebaseAuth.DefaultInstance.CurrentUser);
            Run("type LoginUserName knightrider", "type LoginPassword knightrider1", "click LoginBtn", "wait 3");
            Assert.Equal("02_MainScene", Engine.ActiveScene);
            Assert.Equal(first.UserId, FirebaseAuth.DefaultInstance.CurrentUser.UserId);
        }

        [Fact]
        public void AnOutdatedClientStaysOnTheUpdatePanelWhoseButtonOpensTheStore()
        {
            // Published version 2.0 stops the sign-in on the update panel before any Firebase
            // sign-in, and the panel's button opens the store page.
            PlayFabServer.SetTitleData("LastGameVersion", "2.0");
            Run("wait 3", "click EnglishBtn", "type LoginUserName knightrider", "type LoginPassword knightrider1", "click LoginBtn", "wait 3");
            Assert.Equal("01_LoginScene", Engine.ActiveScene);
            Assert.True(Visible("UpdatePanel"));
            Assert.Null(FirebaseAuth.DefaultInstance.CurrentUser);
            Assert.Contains("open URL: market://details?id=", Run("click UpdateBtn"));
        }

        [Fact]
        public void AFailedCallAfterTheLoginIsShownThenTheVersionIsReadAsPublishedWhereACommaIsTheDecimalSeparator()
        {
            Run("wait 3", "click EnglishBtn", "type LoginUserName knightrider", "type LoginPassword knightrider1");
            // Each of the two calls made after login fails in turn. The scene stays,
            // ServiceUnavailable is shown and the loading panel is hidden.
            foreach (string call in new[] { "GetAccountInfo", "GetTitleData" })
            {
                PlayFabServer.Unreachable(call);
                Run("click LoginBtn", "wait 3");
                Assert.Equal("01_LoginScene", Engine.ActiveScene);
                Assert.Equal("ServiceUnavailable", ErrorMsg);
                Assert.False(Visible("LoadingPanel"));
            }

            // Called with no name, this lets calls succeed again, as reaching the main scene below
            // shows.
            PlayFabServer.Unreachable();
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            // Under fr-FR the decimal separator is a comma, and sign-in must still reach the main
            // scene. The culture is restored in finally so later tests keep their own.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("fr-FR");
            try { Run("click LoginBtn", "wait 3"); }
            finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
            Assert.Equal("02_MainScene", Engine.ActiveScene);
        }

        [Fact]
        public void TheBannerIsSetUpAtLoginAndShownOrHiddenThroughTheAdsController()
        {
            // The banner is created and shown on the login scene.
            Assert.Contains("ad banner shown", Run("wait 3", "click EnglishBtn"));
            Assert.True(BannerView.Visible);
            SignIn();
            // Opening the create-room panel hides the banner, and closing it shows the banner
            // again.
            Run("click CreateRoomBtn");
            Assert.False(BannerView.Visible);
            Run("click CloseCreateRoomBtn");
            Assert.True(BannerView.Visible);
        }

        /// <summary>Serves a 2x3 PNG on 127.0.0.1 for the avatar download.</summary>
        private sealed class PictureServer : IDisposable
        {
            /// <summary>
            /// Answers every request with the same picture bytes until Dispose stops it.
            /// </summary>
            private readonly HttpListener listener = new HttpListener();
            public readonly string Url;

            public PictureServer()
            {
                // Binding port 0 lets the OS pick a free loopback port, which is read and then
                // released for the HttpListener.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                Url = "http://127.0.0.1:" + port + "/avatar.png";
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                // Answers on a background task. GetContext throws HttpListenerException once the
                // listener is stopped, which ends the task.
                Task.Run(() =>
                {
                    byte[] png = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13, 0x49, 0x48, 0x44, 0x52, 0, 0, 0, 2, 0, 0, 0, 3, 8, 6, 0, 0, 0 };
                    while (listener.IsListening)
                    {
                        HttpListenerContext context;
                        try { context = listener.GetContext(); }
                        catch (HttpListenerException) { return; }
                        // Each response is only the picture bytes, with no content type, and is
                        // closed at once.
                        context.Response.OutputStream.Write(png, 0, png.Length);
                        context.Response.Close();
                    }
                });
            }

            /// <summary>
            /// Stopping the listener unblocks GetContext and ends the answering loop.
            /// </summary>
            public void Dispose() => listener.Stop();
        }
    }
}
