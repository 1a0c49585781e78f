// Stand-in for Google Play Games services for Unity (GooglePlayGames, GooglePlayGames.BasicApi): the client
// configuration, the platform and its local user's sign-in. Who signs in is a setting (GooglePlayStandIn);
// the sign-in answers on the frame loop.
using System;
using GooglePlayGames.BasicApi;
using UnityEngine;

namespace GooglePlayGames.BasicApi
{
    /// <summary>Only the email and server auth code requests change what the platform gives.</summary>
    public sealed class PlayGamesClientConfiguration
    {
        public static readonly PlayGamesClientConfiguration DefaultConfiguration = new Builder().Build();

        public bool IsRequestingAuthCode { get; private set; }
        public bool IsRequestingEmail { get; private set; }

        private PlayGamesClientConfiguration() { }

        public sealed class Builder
        {
            private bool authCode, email;

            /// <summary>
            /// The scope is dropped here; the real builder adds it to the configuration's scopes.
            /// </summary>
            public Builder AddOauthScope(string scope) => this;

            /// <summary>
            /// Saved games are not turned on here; the real builder sets the configuration to use
            /// them.
            /// </summary>
            public Builder EnableSavedGames() => this;

            /// <summary>
            /// The forceRefresh argument is ignored here.
            /// </summary>
            public Builder RequestServerAuthCode(bool forceRefresh)
            {
                authCode = true;
                return this;
            }

            public Builder RequestEmail()
            {
                email = true;
                return this;
            }

            public PlayGamesClientConfiguration Build() => new PlayGamesClientConfiguration { IsRequestingAuthCode = authCode, IsRequestingEmail = email };
        }
    }
}

namespace GooglePlayGames
{
    /// <summary>Which Google account the player signs in with; by default nobody, and Authenticate answers false.</summary>
    public static class GooglePlayStandIn
    {
        internal static string Id, Name, Email, ImageUrl;

        static GooglePlayStandIn()
        {
            Engine.OnReset(Reset);
        }

        public static void SignInAs(string id, string name, string email, string imageUrl)
        {
            if (string.IsNullOrEmpty(id)) throw new ArgumentException("A Google Play user needs an id.");
            Id = id;
            Name = name;
            Email = email;
            ImageUrl = imageUrl;
        }

        public static void SignInNobody()
        {
            Id = Name = Email = ImageUrl = null;
        }

        internal static void Reset()
        {
            SignInNobody();
            PlayGamesPlatform.Reset();
        }
    }

    public sealed class PlayGamesLocalUser
    {
        private readonly PlayGamesPlatform platform;

        internal PlayGamesLocalUser(PlayGamesPlatform platform)
        {
            this.platform = platform;
        }

        public void Authenticate(Action<bool> callback) => platform.Authenticate(callback);
    }

    public sealed class PlayGamesPlatform
    {
        private static PlayGamesPlatform instance;
        private static PlayGamesClientConfiguration configuration = PlayGamesClientConfiguration.DefaultConfiguration;

        private string userId, userName, userEmail, userImageUrl;

        static PlayGamesPlatform()
        {
            Engine.OnReset(GooglePlayStandIn.Reset);
        }

        private PlayGamesPlatform()
        {
            localUser = new PlayGamesLocalUser(this);
        }

        public static bool DebugLogEnabled { get; set; }

        public static PlayGamesPlatform Instance => instance ?? (instance = new PlayGamesPlatform());

        public PlayGamesClientConfiguration Configuration => configuration;
        public PlayGamesLocalUser localUser { get; }

        public static void InitializeInstance(PlayGamesClientConfiguration config)
        {
            configuration = config ?? PlayGamesClientConfiguration.DefaultConfiguration;
        }

        /// <summary>
        /// The real call also makes the platform Unity's Social.Active; this one only logs when
        /// debug logging is on and gives the instance.
        /// </summary>
        public static PlayGamesPlatform Activate()
        {
            if (DebugLogEnabled) Debug.Log("Play Games: activated");
            return Instance;
        }

        internal void Authenticate(Action<bool> callback)
        {
            string id = GooglePlayStandIn.Id, name = GooglePlayStandIn.Name, email = GooglePlayStandIn.Email, image = GooglePlayStandIn.ImageUrl;
            Engine.Post(() =>
            {
                bool success = IsAuthenticated() || id != null;
                if (!IsAuthenticated() && id != null)
                {
                    userId = id;
                    userName = name;
                    userEmail = email;
                    userImageUrl = image;
                }
                if (DebugLogEnabled) Debug.Log("Play Games: authentication " + (success ? "succeeded for " + userId : "failed"));
                callback?.Invoke(success);
            });
        }

        public bool IsAuthenticated() => userId != null;

        public void SignOut()
        {
            userId = userName = userEmail = userImageUrl = null;
        }

        public string GetUserId() => userId;
        public string GetUserDisplayName() => userName;
        public string GetUserImageUrl() => userImageUrl;

        /// <summary>Only with RequestEmail in the configuration.</summary>
        public string GetUserEmail() => Configuration.IsRequestingEmail ? userEmail : null;

        /// <summary>Only with RequestServerAuthCode in the configuration.</summary>
        public string GetServerAuthCode() => IsAuthenticated() && Configuration.IsRequestingAuthCode ? "gpgauth:" + userId : null;

        internal static void Reset()
        {
            instance = null;
            configuration = PlayGamesClientConfiguration.DefaultConfiguration;
            DebugLogEnabled = false;
        }
    }
}
