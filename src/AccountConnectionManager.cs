/*
 * Signs the player in to PlayFab in one of three ways: a username and password typed on the login
 * screen, a Facebook account, or a Google account. Each path first validates its input or waits
 * for its provider manager, then sends a PlayFab login or register request and tags playFabUser
 * with the account type. It then calls GetUserAccountInfo, which stores the account info, gets a
 * Photon token, connects to Photon and marks the session connected. The login screen's loading
 * panel and error text are reached through LoginReferenceManager.Instance. Login, account-info and
 * Photon-token failures are all reported through OnPlayFabLoginError.
 */
using PlayFab;
using PlayFab.ClientModels;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

public class AccountConnectionManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; any later copy destroys its own game object.
    /// </summary>
    public static AccountConnectionManager Instance;
    public string onConnectionSuccessScene;
    /// <summary>
    /// Number of one-second polls the Facebook coroutine makes before giving up; the Google
    /// coroutine does not read it.
    /// </summary>
    public int timeoutDuration = 10;

    /// <summary>
    /// Set to true only in loadConnectionSuccesScene, after the Photon connection has been started.
    /// </summary>
    [HideInInspector]
    public bool isConnected;

    [Space(10)]
    [Header("User data")]
    public PlayFabUser playFabUser;

    /// <summary>
    /// Each enumerator is kept in a field so that its coroutine can pass itself to StopCoroutine on
    /// timeout or failure.
    /// </summary>
    IEnumerator ConnectWithGoogleAccountCoroutineReference;
    IEnumerator ConnectWithFacebookAccountCoroutineReference;

    /// <summary>
    /// A field rather than a local, so it keeps its count across Facebook attempts; it is reset to
    /// zero only when it reaches timeoutDuration.
    /// </summary>
    int counter;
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
        DontDestroyOnLoad(this.gameObject);
    }

    public void ConnectWithNormalAccount()
    {

        // An empty name or password sets the error text and returns before the loading panel is
        // shown, so no request is sent.
        if (LoginReferenceManager.Instance.userNameLoginInputField.text.Length < 1)
        {
            LoginReferenceManager.Instance.errorMsg.text = "Empty UserName";
            return;
        }
        if (LoginReferenceManager.Instance.passwordLoginInputField.text.Length < 1)
        {
            LoginReferenceManager.Instance.errorMsg.text = "Empty Password";
            return;
        }

        // The loading panel stays up during the request; the error handlers hide it again.
        LoginReferenceManager.Instance.loadingPanel.Show(false);
        PlayFabClientAPI.LoginWithPlayFab(new LoginWithPlayFabRequest
        {
            TitleId = PlayFabSettings.TitleId,
            Username = LoginReferenceManager.Instance.userNameLoginInputField.text,
            Password = LoginReferenceManager.Instance.passwordLoginInputField.text,
        }, result => OnPlayFabLoginResult(result), error => OnPlayFabLoginError(error));
    }
    // Login Callbacks //
    void OnPlayFabLoginResult(LoginResult result)
    {
        Debug.Log(result.ToString());
        // The account type is set before the shared account-info step, which the register path
        // also uses.
        playFabUser.userAccountType = PlayFabUser.accountType.Custom;
        GetUserAccountInfo();
    }
    public void OnPlayFabLoginError(PlayFabError error)
    {
        // Shows the error code's name rather than the server's message. This handler also serves
        // the Facebook, Google, account-info and Photon-token failures.
        string errorMsg = error.Error.ToString();
        Debug.Log(error);
        Debug.Log(error.HttpCode);

        LoginReferenceManager.Instance.errorMsg.text = errorMsg;
        LoginReferenceManager.Instance.loadingPanel.Hide(false);
    }

    /// <summary>
    /// The rules run in order: name length 3 to 20, confirmation match, password length at least 8,
    /// then the email. The first rule that fails sets errorMsg and returns. For example, a
    /// 2-character name stops at the first check even if the password is also short, and a
    /// 21-character name is rejected while a 20-character name passes.
    /// </summary>
    public void CreateANormalAccount()
    {
        if (LoginReferenceManager.Instance.userNameSignUpInputField.text.Length < 3)
        {
            LoginReferenceManager.Instance.errorMsg.text = "UserName should have at least 3 characters";
            return;
        }
        else if (LoginReferenceManager.Instance.userNameSignUpInputField.text.Length > 20)
        {
            LoginReferenceManager.Instance.errorMsg.text = "UserName must be less than 20 character";
            return;
        }

        // The confirmation check is skipped when the screen has no confirmation field.
        if (LoginReferenceManager.Instance.passwordConfirmationSignUpInputField != null && LoginReferenceManager.Instance.passwordSignUpInputField.text != LoginReferenceManager.Instance.passwordConfirmationSignUpInputField.text)
        {
            LoginReferenceManager.Instance.errorMsg.text = "Wrong Password Confirmation";
            return;
        }

        if (LoginReferenceManager.Instance.passwordSignUpInputField.text.Length < 8)
        {
            LoginReferenceManager.Instance.errorMsg.text = "Password should have at least 8 characters";
            return;
        }

        // Only tests that '@' and '.' both appear somewhere, so "a.b@c" passes.
        if (!LoginReferenceManager.Instance.emailInputField.text.Contains("@") || !LoginReferenceManager.Instance.emailInputField.text.Contains("."))
        {
            LoginReferenceManager.Instance.errorMsg.text = "Invalide email address";
            return;
        }


        LoginReferenceManager.Instance.loadingPanel.Show(false);
        // The username also becomes the display name, and PlayFab is asked to require both
        // username and email.
        var registerRequest = new RegisterPlayFabUserRequest
        {
            TitleId = PlayFabSettings.TitleId,
            DisplayName = LoginReferenceManager.Instance.userNameSignUpInputField.text,
            Username = LoginReferenceManager.Instance.userNameSignUpInputField.text,
            Password = LoginReferenceManager.Instance.passwordSignUpInputField.text,
            Email = LoginReferenceManager.Instance.emailInputField.text,
            RequireBothUsernameAndEmail = true
        };
        PlayFabClientAPI.RegisterPlayFabUser(registerRequest, result => OnRegisterPlayFabUserResult(result), error => OnPlayFabRegisterError(error));

    }
    // Create account Callbacks //
    void OnRegisterPlayFabUserResult(RegisterPlayFabUserResult result)
    {
        Debug.Log(result.ToString());
        playFabUser.userAccountType = PlayFabUser.accountType.Custom;
        GetUserAccountInfo();
    }
    /// <summary>
    /// Shows the server's readable message, unlike the login error handler, which shows the code.
    /// </summary>
    void OnPlayFabRegisterError(PlayFabError error)
    {
        Debug.Log(error);
        LoginReferenceManager.Instance.errorMsg.text = error.ErrorMessage;
        LoginReferenceManager.Instance.loadingPanel.Hide(false);
    }

    // facebook coonection handling //
    public void ConnectWithFacebookAccount()
    {
        LoginReferenceManager.Instance.loadingPanel.Show(false);
        // The enumerator is stored before it is started so the coroutine can later stop itself by
        // reference.
        ConnectWithFacebookAccountCoroutineReference = ConnectWithFacebookAccountCoroutine();
        StartCoroutine(ConnectWithFacebookAccountCoroutineReference); 
    }
    IEnumerator ConnectWithFacebookAccountCoroutine()
    {
        Debug.Log("<color=Yellow>Account Connection Debug: trying to login using a Facebook account</color>");
        print(FacebookManager.singelton.isUserLoggedIn);
        // With no Facebook session, Login opens the SDK flow; with one, the token and profile are
        // read directly. Both routes end with FacebookManager setting userInfoArrived or
        // loginFailed.
        if (!FacebookManager.singelton.isUserLoggedIn)
        {
            FacebookManager.singelton.Login();
        }
        else
        {
            FacebookManager.singelton.GetTheUserInfo();
        }

        // Polls once per second of real time, so it still advances when FacebookManager sets
        // Time.timeScale to 0. The loop ends when the profile has arrived, the user is logged in
        // and no failure is flagged.
        while (!FacebookManager.singelton.userInfoArrived || !FacebookManager.singelton.isUserLoggedIn || FacebookManager.singelton.loginFailed)
        {
            yield return new WaitForSecondsRealtime(1);
            if (!FacebookManager.singelton.loginFailed)
            {
                Debug.Log("Check for infinity loop fb");
                counter++;
                // With timeoutDuration 10, the tenth poll without a result hides the panel and
                // stops the coroutine; no error text is set.
                if (counter >= timeoutDuration)
                {
                    counter = 0;
                    LoginReferenceManager.Instance.loadingPanel.Hide(false);
                    StopCoroutine(ConnectWithFacebookAccountCoroutineReference);
                }
            }
            else
            {
                Debug.Log("<color=Red>Account Connection Debug: Connection To Facebook account failed</color>");
                LoginReferenceManager.Instance.loadingPanel.Hide(false);
                LoginReferenceManager.Instance.errorMsg.text = LocalizationManager.Instance.GetWord("inLogin_ConnectionProblem");
                // The flag is cleared so the next attempt does not see the old failure and stop at
                // once.
                FacebookManager.singelton.loginFailed = false;
                StopCoroutine(ConnectWithFacebookAccountCoroutineReference);
            }
        }
        Debug.Log("<color=Green>Account Connection Debug: Connection To Facebook account succed</color>");
        ConnectToPlayFabUsingFaceBookAccount();
    }

    void ConnectToPlayFabUsingFaceBookAccount()
    {
        var loginRequest = new LoginWithFacebookRequest
        {
            TitleId = PlayFabSettings.TitleId,
            AccessToken = FacebookManager.singelton.accessToken,
            CreateAccount = true,
        };
        PlayFabClientAPI.LoginWithFacebook(loginRequest, result => OnFacebookPlayFabLoginResult(result), error => OnPlayFabLoginError(error));
    }

    void OnFacebookPlayFabLoginResult(LoginResult result)
    {
        Debug.Log(result.ToString());
        playFabUser.userAccountType = PlayFabUser.accountType.Facebook;
        // Only a newly created PlayFab account gets the Facebook picture, name and a
        // username/password login. These requests are sent without waiting, and GetUserAccountInfo
        // runs straight after them.
        if (result.NewlyCreated)
        {
            ChangeAvatarUrl(FacebookManager.singelton.user.userProfilePicture);
            ChangeDisplayName(FacebookManager.singelton.user.userName);
            // The Facebook user id becomes the PlayFab username, and the generated password is not
            // kept anywhere in this class.
            AddEmailAndUserName(FacebookManager.singelton.user.userEmail, FacebookManager.singelton.user.userId, GenerateAccountPassword());
        }
        GetUserAccountInfo();
    }

    // android coonection handling //
    public void ConnectWithGoogleAccount()
    {
        Debug.Log("dfsfsd");
        LoginReferenceManager.Instance.loadingPanel.Show(false);
        ConnectWithGoogleAccountCoroutineReference = ConnectWithGoogleAccountCoroutine();
        StartCoroutine(ConnectWithGoogleAccountCoroutineReference);
    }
    IEnumerator ConnectWithGoogleAccountCoroutine()
    {
        Debug.Log("<color=Yellow>Account Connection Debug: trying to login using an android account</color>");
        GooglePlayManager.Instance.InitAndLogin();
        // Same one-second polling as the Facebook path but with no counter, so it ends only on
        // success or when loginFailed is set.
        while (!GooglePlayManager.Instance.userInfoArrived || !GooglePlayManager.Instance.IsUserLoggedIn() || GooglePlayManager.Instance.loginFailed)
        {
            Debug.Log("is user info arrived : " + GooglePlayManager.Instance.userInfoArrived + "      is user logged in : " + GooglePlayManager.Instance.IsUserLoggedIn()+"    is login fail: "+ GooglePlayManager.Instance.loginFailed);
            yield return new WaitForSecondsRealtime(1);
            if (!GooglePlayManager.Instance.loginFailed)
            {
                Debug.Log("Check for infinity loop android");
            }
            else
            {
                Debug.Log("<color=Red>Account Connection Debug: Connection To google account failed</color>");
                LoginReferenceManager.Instance.loadingPanel.Hide(false);
                LoginReferenceManager.Instance.errorMsg.text = LocalizationManager.Instance.GetWord("inLogin_ConnectionProblem");
                // Clearing the flag lets a later attempt start fresh.
                GooglePlayManager.Instance.loginFailed = false;
                StopCoroutine(ConnectWithGoogleAccountCoroutineReference);
            }
        }
        Debug.Log("<color=Green>Account Connection Debug: Connection To google account succed</color>");
        ConnectToPlayFabUsingGoogleAccount();
    }

    void ConnectToPlayFabUsingGoogleAccount()
    {
        LoginWithGoogleAccountRequest loginRequest = new LoginWithGoogleAccountRequest();
        loginRequest.TitleId = PlayFabSettings.TitleId;
        // Logs only whether a server auth code exists, not the code itself.
        Debug.Log("auth code received: " + !string.IsNullOrEmpty(GooglePlayManager.Instance.serverAuth));
        loginRequest.ServerAuthCode = GooglePlayManager.Instance.serverAuth;
        loginRequest.CreateAccount = true;
        // Asks PlayFab to return title data and account info in the login payload; the result
        // handler still fetches account info through GetUserAccountInfo.
        loginRequest.InfoRequestParameters = new GetPlayerCombinedInfoRequestParams
        {
            GetTitleData = true,
            GetUserAccountInfo = true,
        };

        PlayFabClientAPI.LoginWithGoogleAccount(loginRequest, result => OnGooglePlayFabLoginResult(result), error => OnPlayFabLoginError(error));
    }

    void OnGooglePlayFabLoginResult(LoginResult result)
    {
        Debug.Log(result.ToString());
        playFabUser.userAccountType = PlayFabUser.accountType.Google;
        if (result.NewlyCreated)
        {
            // As on the Facebook path, profile data is copied only when PlayFab has just created
            // the account.
            ChangeAvatarUrl(GooglePlayManager.Instance.user.userProfilePicture);
            ChangeDisplayName(GooglePlayManager.Instance.user.userName);
            AddEmailAndUserName(GooglePlayManager.Instance.user.userEmail, GooglePlayManager.Instance.user.userId, GenerateAccountPassword());
        }
        GetUserAccountInfo();
    }

    void ConnectToPhoton()
    {
        Debug.Log("trying to connect to photon");
        // Trades the PlayFab session for a Photon custom-auth token for the configured app id,
        // with surrounding whitespace trimmed.
        PlayFabClientAPI.GetPhotonAuthenticationToken(new GetPhotonAuthenticationTokenRequest
        {
            PhotonApplicationId = NetworkManager.Instance.photonAppId.Trim()
        },
            (GetPhotonAuthenticationTokenResult result) =>
            {
                Debug.Log("photon connecetion succed");
                AuthenticationValues photonAuthVal = new AuthenticationValues();
                photonAuthVal.AuthType = CustomAuthenticationType.Custom;
                // Photon receives the PlayFab id as username and the token, so it can check this
                // player against PlayFab.
                photonAuthVal.AddAuthParameter("username", playFabUser.AccountInfo.PlayFabId);
                photonAuthVal.AddAuthParameter("token", result.PhotonCustomAuthenticationToken);
                PhotonNetwork.AuthValues = photonAuthVal;
                // Reads playFabUser.AccountInfo, which is why this runs only after
                // GetUserAccountInfo has stored it.
                PhotonNetwork.playerName = playFabUser.AccountInfo.TitleInfo.DisplayName;
                PhotonNetwork.ConnectUsingSettings(NetworkManager.Instance.photonVersion);
                // Called as soon as ConnectUsingSettings is issued, not when Photon reports that
                // it is connected.
                loadConnectionSuccesScene();
            },
            OnPlayFabLoginError
        );
    }

    /// <summary>
    /// Every successful login ends here. Photon is opened only after account info arrives; if it
    /// fails, the error is shown as a failed login is.
    /// </summary>
    void GetUserAccountInfo()
    {
        Debug.Log("waiting for user info");
        // The inventory refresh is started here and not waited on.
        PlayFabInventoryManager.Instance.GetOrRefreshUserInventory();
        PlayFabClientAPI.GetAccountInfo(new GetAccountInfoRequest(),
            (GetAccountInfoResult userAccountInfo) =>
            {
                Debug.Log("user Info Arrived");
                // Stored before ConnectToPhoton, which needs the PlayFab id and display name.
                playFabUser.AccountInfo = userAccountInfo.AccountInfo;
                ConnectToPhoton();
             },
            (PlayFabError userAccountInfoError) =>
            {
                Debug.Log(userAccountInfoError);
                // An account-info failure is shown to the player as a login failure, and the
                // loading panel is hidden.
                OnPlayFabLoginError(userAccountInfoError);
            }
            );
    }

    private static string GenerateAccountPassword()
    {
        // 24 random bytes become 48 lowercase hex characters. Each byte gives two digits with
        // "x2": 10 gives "0a" and 255 gives "ff".
        byte[] bytes = new byte[24];
        using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
        {
            rng.GetBytes(bytes);
        }
        StringBuilder builder = new StringBuilder(bytes.Length * 2);
        foreach (byte b in bytes)
        {
            builder.Append(b.ToString("x2"));
        }
        return builder.ToString();
    }

    void AddEmailAndUserName(string email, string userName, string password)
    {
        AddUsernamePasswordRequest request = new AddUsernamePasswordRequest
        {
            Username = userName,
            Email = email,
            Password = password
        };

        // Failures are only logged, so the account keeps working through its social login even if
        // this link fails.
        PlayFabClientAPI.AddUsernamePassword(request,
            (AddUsernamePasswordResult result) =>
            {
                Debug.Log("Email and UserName Updated.");
            },
            error =>
            {
                Debug.Log(error.ErrorMessage);
            }
        );
    }

    public void ChangeDisplayName(string newName)
    {
        UpdateUserTitleDisplayNameRequest request = new UpdateUserTitleDisplayNameRequest
        {
            DisplayName = newName
        };

        // The reply is only logged; nothing waits on the name change.
        PlayFabClientAPI.UpdateUserTitleDisplayName(request,
            (UpdateUserTitleDisplayNameResult result) =>
            {
                Debug.Log("Display Name Updated.");
            },
            error =>
            {
                Debug.Log(error.ErrorMessage);
            }
        );
    }

    public void ChangeAvatarUrl(string newUrl)
    {
        UpdateAvatarUrlRequest request = new UpdateAvatarUrlRequest
        {
            ImageUrl = newUrl
        };
        // The reply is only logged; nothing waits on the avatar change.
        PlayFabClientAPI.UpdateAvatarUrl(request,
            (EmptyResult result) =>
            {
                Debug.Log("Avatar Url Updated.");
            },
            error =>
            {

                Debug.Log(error.ErrorMessage);
            }
        );
    }

    public void loadConnectionSuccesScene()
    {
        // Marks the session connected, then hands on to PlayFabTitleDataManager to fetch the game
        // version.
        isConnected = true;
        PlayFabTitleDataManager.Instance.GetGameVersion();
    }
}
