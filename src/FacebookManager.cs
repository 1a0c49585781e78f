/*
 * Wraps the Facebook SDK for the login flow. It starts the SDK once and logs in with public
 * profile and email permissions. It then stores the access token and the user's id, name, email
 * and picture address in user. Callers poll its public flags instead of getting callbacks:
 * userInfoArrived turns true once the profile is stored, and loginFailed turns true when SDK init
 * or login fails. The first instance is kept across scene loads through the static singelton.
 */
using Facebook.Unity;
using Facebook.MiniJSON;
using System.Collections.Generic;
using UnityEngine;

public class FacebookManager : MonoBehaviour
{
    public static FacebookManager singelton;

    [HideInInspector]
    public bool userInfoArrived;
    [HideInInspector]
    public bool loginFailed;
    [HideInInspector]
    public string accessToken;

    [HideInInspector]
    public User user = new User();

    private void Awake()
    {
        if (singelton == null)
        {
            singelton = this;
        }
        else
        {
            Destroy(gameObject);
        }

        DontDestroyOnLoad(this.gameObject);
        
        // Init runs only while the SDK is not yet initialised; otherwise only an app activation is
        // logged.
        if (!FB.IsInitialized)
        {
            FB.Init(InitFb, OnHideUnity);
        }
        else
        {
            FB.ActivateApp();
        }
        
        
    }

    public void InitFb()
    {
        Debug.Log("SetInit");
        if (FB.IsInitialized)
        {
            FB.ActivateApp();
        }
        else
        {
            Debug.Log("Failed to Initialize the Facebook SDK");
            // A failed init sets loginFailed, so a waiting account coroutine reports a connection
            // problem.
            loginFailed = true;
        }
    }

    public void Logout()
    {
        if (FB.IsLoggedIn)
        {
            FB.LogOut();
        }

    }

    /// <summary>
    /// An existing session skips the login dialog and goes straight to reading the profile.
    /// </summary>
    public void Login()
    {
        if (FB.IsLoggedIn)
        {
            Debug.Log("Already logged in");
            GetTheUserInfo();
            return;
        }

        var perms = new List<string>() { "public_profile", "email" };
        FB.LogInWithReadPermissions(perms, LoginCallback);
    }

    /// <summary>
    /// Read straight from the SDK on every access, so it always reflects the current session.
    /// </summary>
    public bool isUserLoggedIn
    {
        get
        {
            return FB.IsLoggedIn;
        }
    }

    /// <summary>
    /// Freezes game time while the SDK covers the game, and sets it back to 1 when the game is
    /// shown again.
    /// </summary>
    private void OnHideUnity(bool isGameShown)
    {
        Debug.Log("OnHideUnity");
        if (!isGameShown)
        {
            Time.timeScale = 0;
        }
        else
        {
            Time.timeScale = 1;
        }
    }

    void LoginCallback(ILoginResult result)
    {
        Debug.Log("LoginCallback");
        if (FB.IsLoggedIn)
        {
            foreach (var permission in AccessToken.CurrentAccessToken.Permissions)
            {
                Debug.Log("|||---Fb Prem---||| : " + permission);
            }
            GetTheUserInfo();
        }
        else
        {
            Debug.Log("Login Failed");
            // A cancelled or failed login leaves userInfoArrived false and sets loginFailed.
            loginFailed = true;
        }
        
    }

    /// <summary>
    /// Expects a current access token, so it is only called after a successful login. The token
    /// string saved here is what the PlayFab Facebook login sends.
    /// </summary>
    public void GetTheUserInfo()
    {
        Debug.Log("Logged in. ID: " + AccessToken.CurrentAccessToken.UserId);
        accessToken = AccessToken.CurrentAccessToken.TokenString;
        FB.API("/me?fields=id,name,email", HttpMethod.GET, OnUserInfoArrived);
    }
    
    void OnUserInfoArrived(IGraphResult result)
    {
        Debug.Log("<Color=yellow>FaceBook Manager Debug: Trying to Get Data From Facebook</Color>");
        if (result.Error != null)
        {
            Debug.Log("<Color=red>FaceBook Manager Debug: something went wrong when we tried to Get Data From Facebook</Color>");
            Debug.LogError(result.Error);
            // On a Graph error the same request is sent again at once, and userInfoArrived stays
            // false until a reply succeeds.
            FB.API("/me?fields=id,name,email", HttpMethod.GET, OnUserInfoArrived);
        }
        else
        {
            Debug.Log("<Color=green>FaceBook Manager Debug: Data loaded succefly From Facebook</Color>");
            Dictionary<string, string> profile = DeserializeJSONProfile(result.RawResult);
            // A missing name or email leaves that field of user unchanged.
            if (profile.ContainsKey("name"))
            {
                user.userName = profile["name"];
            }
            else
            {
                Debug.Log("User name is null");
            }
            if (profile.ContainsKey("email"))
            {
                user.userEmail = profile["email"];
            }
            else
            {
                Debug.Log("User email is null");
            }
            user.userId =  AccessToken.CurrentAccessToken.UserId;
            // The picture address is built from the user id, not read from the Graph reply.
            user.userProfilePicture = "https://graph.facebook.com/" + user.userId + "/picture?type=large";
            user.isConnected = true;
            userInfoArrived = true;
        }
    }

    /// <summary>
    /// Keeps only the name and email, cast to strings; any other field in the reply is ignored.
    /// </summary>
    Dictionary<string, string> DeserializeJSONProfile(string response)
    {
        var dict = Json.Deserialize(response) as Dictionary<string, object>;
        object temp;
        Dictionary<string, string> profile = new Dictionary<string, string>();

        if (dict.TryGetValue("name", out temp))
        {
            profile["name"] = (string)temp;
        }
        if (dict.TryGetValue("email", out temp))
        {
            profile["email"] = (string)temp;
        }
        return profile;
    }

    /// <summary>
    /// Returns the "data" array, or an empty list when the key is absent.
    /// </summary>
    List<object> DeserializeScores(string response)
    {
        var dict = Json.Deserialize(response) as Dictionary<string, object>;
        object temp;
        List<object> scores = new List<object>();

        if (dict.TryGetValue("data", out temp))
        {
            scores = (List<object>)temp;
        }

        return scores;
    }

    /// <summary>
    /// Returns the list under friends.data, or an empty list when there is no "friends" key.
    /// </summary>
    List<object> DeserializeJSONFriends(string response)
    {
        var dict = Json.Deserialize(response) as Dictionary<string, object>;
        object temp;
        List<object> friends = new List<object>();

        if (dict.TryGetValue("friends", out temp))
        {
            friends = (List<object>)((Dictionary<string, object>)temp)["data"];
        }

        return friends;
    }
}
