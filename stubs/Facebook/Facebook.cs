// Stand-in for the Facebook SDK for Unity (Facebook.Unity): init, login with read permissions, logout,
// the access token and the "/me" Graph query. Who signs in is a setting (FacebookStandIn); answers come
// on the frame loop.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod
    {
        GET,
        POST,
        DELETE
    }

    public interface IResult
    {
        string Error { get; }
        string RawResult { get; }
    }

    public interface ILoginResult : IResult { }

    public interface IGraphResult : IResult { }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; }
        public string UserId { get; }
        public IEnumerable<string> Permissions { get; }

        internal AccessToken(string userId, IEnumerable<string> permissions)
        {
            UserId = userId;
            // The token string here is built from the user id, whereas the Facebook SDK receives
            // an opaque token issued by Facebook.
            TokenString = "fbtoken:" + userId;
            Permissions = permissions.ToList();
        }
    }

    internal sealed class Result : ILoginResult, IGraphResult
    {
        public string Error { get; set; }
        public string RawResult { get; set; }
    }

    /// <summary>Which Facebook account the player signs in with; by default nobody, and the login fails.</summary>
    public static class FacebookStandIn
    {
        internal static string Id, Name, Email;

        static FacebookStandIn()
        {
            Engine.OnReset(Reset);
        }

        /// <summary>When set, a login call never calls back.</summary>
        public static bool NeverAnswers;

        public static void SignInAs(string id, string name, string email)
        {
            if (string.IsNullOrEmpty(id)) throw new ArgumentException("A Facebook user needs an id.");
            Id = id;
            Name = name;
            Email = email;
        }

        public static void SignInNobody()
        {
            Id = Name = Email = null;
        }

        internal static void Reset()
        {
            SignInNobody();
            NeverAnswers = false;
            FB.Reset();
        }
    }

    public static class FB
    {
        private static string userName, userEmail;

        static FB()
        {
            Engine.OnReset(FacebookStandIn.Reset);
        }

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;

        /// <summary>
        /// The onHideUnity callback is ignored in this stub, while the SDK calls it when its own
        /// dialogs cover or uncover the game.
        /// </summary>
        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null)
        {
            IsInitialized = true;
            if (onInitComplete != null) Engine.Post(() => onInitComplete());
        }

        public static void ActivateApp()
        {
            CheckInitialized();
            // This only logs in this stub; the SDK sends an app activation event to Facebook.
            Debug.Log("Facebook: app activated");
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            CheckInitialized();
            if (FacebookStandIn.NeverAnswers) return;
            string id = FacebookStandIn.Id, name = FacebookStandIn.Name, email = FacebookStandIn.Email;
            // Every permission asked for is granted, and email only when the account has an email;
            // the SDK instead shows a login dialog where the player can cancel or decline
            // permissions.
            List<string> granted = (permissions ?? Enumerable.Empty<string>()).Where(p => p != "email" || !string.IsNullOrEmpty(email)).Distinct().ToList();
            Engine.Post(() =>
            {
                var result = new Result();
                if (id == null)
                {
                    result.Error = "Login failed: no Facebook account is signed in on this device";
                }
                else
                {
                    userName = name;
                    userEmail = email;
                    AccessToken.CurrentAccessToken = new AccessToken(id, granted);
                }
                callback?.Invoke(result);
            });
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
            userName = userEmail = null;
        }

        /// <summary>Answers "/me" with the fields asked for (id, name, email) of the signed-in user.</summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, IDictionary<string, string> formData = null)
        {
            CheckInitialized();
            AccessToken token = AccessToken.CurrentAccessToken;
            string name = userName, email = userEmail;
            Engine.Post(() =>
            {
                var result = new Result();
                string path = query ?? "";
                int q = path.IndexOf('?');
                string fieldsText = "id,name";
                if (q >= 0)
                {
                    foreach (string pair in path.Substring(q + 1).Split('&'))
                        if (pair.StartsWith("fields=")) fieldsText = Uri.UnescapeDataString(pair.Substring(7));
                    path = path.Substring(0, q);
                }
                // Only a GET of /me with an access token is answered, and formData is ignored; the
                // real Graph API serves many other paths and methods.
                if (token == null)
                    result.Error = "An active access token must be used to query information about the current user.";
                else if (method != HttpMethod.GET || path.Trim('/') != "me")
                    result.Error = "Unsupported request: " + method + " " + query;
                else
                {
                    var me = new Dictionary<string, object>();
                    foreach (string field in fieldsText.Split(',').Select(f => f.Trim()))
                    {
                        if (field == "id") me["id"] = token.UserId;
                        else if (field == "name" && name != null) me["name"] = name;
                        else if (field == "email" && !string.IsNullOrEmpty(email) && token.Permissions.Contains("email")) me["email"] = email;
                    }
                    result.RawResult = JsonConvert.SerializeObject(me);
                }
                if (result.Error != null)
                    result.RawResult = JsonConvert.SerializeObject(new Dictionary<string, object> { { "error", new Dictionary<string, object> { { "message", result.Error } } } });
                callback?.Invoke(result);
            });
        }

        private static void CheckInitialized()
        {
            if (!IsInitialized) throw new InvalidOperationException("Facebook object is not yet loaded. Did you call FB.Init()?");
        }

        internal static void Reset()
        {
            IsInitialized = false;
            LogOut();
        }
    }
}
