/*
 * Keeps one persistent Google Play Games object that configures the platform and signs the user
 * in. The result of sign-in arrives in a callback and is only reported through public fields: the
 * user's name, id, picture, email and server auth code, then userInfoArrived on success or
 * loginFailed on failure.
 */
using UnityEngine;
using GooglePlayGames;
using GooglePlayGames.BasicApi;

public class GooglePlayManager : MonoBehaviour
{

    /// <summary>
    /// Set by the first Awake; any later copy destroys its own game object.
    /// </summary>
    public static GooglePlayManager Instance;

    [HideInInspector]
    public User user = new User();

    [HideInInspector]
    public bool userInfoArrived;

    [HideInInspector]
    public bool loginFailed;

    [HideInInspector]
    public string serverAuth;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
           
        DontDestroyOnLoad(gameObject);
    }


    /// <summary>
    /// Method to Logout
    /// </summary>
    public void Logout()
    {
        if (PlayGamesPlatform.Instance.IsAuthenticated())
        {
            PlayGamesPlatform.Instance.SignOut();
        }
    }

    // Init Google Play
    public void InitAndLogin()
    {

        //This is to create the Client Configuration
        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()



          //Add Oauth2 Scopes
          .AddOauthScope("email")
          .AddOauthScope("profile")


          //Enable Saved Games
          .EnableSavedGames()


          //Set Server Auth
          .RequestServerAuthCode(false)

          //Set the Email Option
          .RequestEmail()


          //Build Config
          .Build();


        PlayGamesPlatform.InitializeInstance(config);
        PlayGamesPlatform.DebugLogEnabled = true;
        PlayGamesPlatform.Activate();
        // Authentication completes asynchronously, so InitAndLogin returns before either handler
        // runs.
        PlayGamesPlatform.Instance.localUser.Authenticate((bool success) =>
        {
            if (success)
            {
                OnGooglePlayLogin();
            }
            else
            {
                OnGooglePlayLoginFail();
            }
        });
    }


    private void OnGooglePlayLogin()
    {
        user.userName = PlayGamesPlatform.Instance.GetUserDisplayName();
        user.userId = PlayGamesPlatform.Instance.GetUserId();
        user.userProfilePicture = PlayGamesPlatform.Instance.GetUserImageUrl();
        user.userEmail = PlayGamesPlatform.Instance.GetUserEmail();

        Debug.Log("userName:  " + PlayGamesPlatform.Instance.GetUserDisplayName());
        Debug.Log("userId:  " + PlayGamesPlatform.Instance.GetUserId());
        Debug.Log("userProfilePicture:  " + PlayGamesPlatform.Instance.GetUserImageUrl());
        Debug.Log("userEmail:  " + PlayGamesPlatform.Instance.GetUserEmail());

        //Set Server Auth String
        serverAuth = PlayGamesPlatform.Instance.GetServerAuthCode();



        // Set last, after the user fields and serverAuth are filled, so a reader that sees true
        // also finds them filled.
        userInfoArrived = true;
    }

    /// <summary>
    /// Raises the failure flag and signs out any session left authenticated, so IsUserLoggedIn
    /// reports false afterwards.
    /// </summary>
    private void OnGooglePlayLoginFail()
    {
        loginFailed = true;

        if (PlayGamesPlatform.Instance.IsAuthenticated())
        {
            PlayGamesPlatform.Instance.SignOut();
        }

    }

    /// <summary>
    /// Reads the platform's live state directly rather than userInfoArrived, so it turns false
    /// after Logout.
    /// </summary>
    public bool IsUserLoggedIn()
    {
        return PlayGamesPlatform.Instance.IsAuthenticated();
    }

}
