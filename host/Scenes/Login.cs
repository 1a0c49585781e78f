/*
 * Builds the login scene in two parts. It first creates the account, network, Firebase, PlayFab,
 * Facebook, Google Play, ads and update managers with their settings. It then builds a canvas with
 * the login and sign-up forms, error text, and loading and update panels, whose fields go into
 * LoginReferenceManager. The shared notifications come last. The sign-in buttons call
 * AccountConnectionManager directly, and the update button calls UpdateGame.
 */
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// 01_LoginScene: the sign-in forms and the managers that live on from here (account, network
        /// with its PhotonView, Firebase, inventory, Facebook, Google Play, ads).
        /// </summary>
        private static void LoginScene()
        {
            var account = Ui.Script<AccountConnectionManager>("AccountConnectionManager");
            // The account manager is given the name of the scene to load after a successful
            // connection.
            account.onConnectionSuccessScene = "02_MainScene";

            var network = Ui.Script<NetworkManager>("NetworkManager");
            // The PhotonView is added to the NetworkManager's own object.
            network.gameObject.AddComponent<PhotonView>();
            // The Photon app id, Photon version and game version are set here as fixed values.
            network.photonAppId = "chess-photon-app";
            network.photonVersion = "1.0";
            network.gameVersion = 1.0f;

            // The Firebase manager gets its database URL and project id.
            var firebase = Ui.Script<FireBaseManager>("FireBaseManager");
            firebase.rdbUrl = "https://chess-game.firebaseio.test";
            firebase.fireBaseId = "chess-game";

            Ui.Script<PlayFabInventoryManager>("PlayFabInventoryManager");
            Ui.Script<PlayFabTitleDataManager>("PlayFabTitleDataManager");
            Ui.Script<FacebookManager>("FacebookManager");
            Ui.Script<GooglePlayManager>("GooglePlayManager");
            // The ads initializer gets an app id and the ads manager a banner unit id.
            Ui.Script<AdsInitializer>("AdsInitializer").appId = "ca-app-pub-test~app";
            Ui.Script<AdsManager>("AdsManager").adUnitId = "ca-app-pub-test/banner";
            Ui.Script<SceneController>("SceneController");
            Ui.Script<ImageLoader>("ImageLoader");
            var updateGame = Ui.Script<UpdateGame>("UpdateGame");

            Transform canvas = Ui.Obj("Canvas").transform;
            // The reference manager sits on the canvas and collects the form fields below.
            var refs = Ui.Script<LoginReferenceManager>("LoginReferenceManager", canvas);

            Transform login = Ui.Panel("LoginPanel", canvas).transform;
            Ui.Label("LoginTitle", login, "loginTitle");
            refs.userNameLoginInputField = Ui.Input("LoginUserName", login, "User name");
            refs.passwordLoginInputField = Ui.Input("LoginPassword", login, "Password");
            // The three sign-in buttons bind to the account manager created above: normal account,
            // Facebook and Google Play.
            refs.LoginBtn = Ui.Button("LoginBtn", login, account, a => a.ConnectWithNormalAccount(), "Login");
            Ui.Button("FacebookBtn", login, account, a => a.ConnectWithFacebookAccount(), "Facebook");
            Ui.Button("GoogleBtn", login, account, a => a.ConnectWithGoogleAccount(), "Google Play");

            Transform signUp = Ui.Panel("SignUpPanel", canvas).transform;
            Ui.Label("SignUpTitle", signUp, "signUpTitle");
            refs.userNameSignUpInputField = Ui.Input("SignUpUserName", signUp, "User name");
            refs.passwordSignUpInputField = Ui.Input("SignUpPassword", signUp, "Password");
            // Sign-up asks for the password twice, and both fields go to the reference manager.
            refs.passwordConfirmationSignUpInputField = Ui.Input("SignUpPasswordConfirmation", signUp, "Password again");
            refs.emailInputField = Ui.Input("SignUpEmail", signUp, "Email");
            refs.SignUpBtn = Ui.Button("SignUpBtn", signUp, account, a => a.CreateANormalAccount(), "Sign up");

            refs.errorMsg = Ui.Text("ErrorMsg", canvas);

            refs.loadingPanel = Ui.Panel("LoadingPanel", canvas, false);
            Ui.Label("LoadingTxt", refs.loadingPanel.transform, "loading");

            // The update panel starts hidden, and its button calls UpdateGame.OpenGooglePlay.
            refs.gameNeedUpdatePanel = Ui.Panel("UpdatePanel", canvas, false);
            Ui.Label("UpdateTxt", refs.gameNeedUpdatePanel.transform, "updateNeeded");
            Ui.Button("UpdateBtn", refs.gameNeedUpdatePanel.transform, updateGame, u => u.OpenGooglePlay(), "Update");

            Notifications(canvas);
        }

        /// <summary>NotificationManager with its notification and its prompt, as every scene has them.</summary>
        private static NotificationManager Notifications(Transform canvas)
        {
            // Every scene calls this once, each time placing a new manager on its own canvas.
            var notifications = Ui.Script<NotificationManager>("NotificationManager", canvas);
            notifications.notificationUi = Ui.Panel("Notification", canvas, false);
            notifications.notificationText = Ui.Text("NotificationTxt", notifications.notificationUi.transform);

            notifications.PromptUi = Ui.Panel("Prompt", canvas, false);
            Transform prompt = notifications.PromptUi.transform;
            notifications.PromptTitle_Text = Ui.Text("PromptTitle", prompt);
            notifications.PromptDescription_Text = Ui.Text("PromptDescription", prompt);
            // The prompt's OK and cancel buttons are built with no target and no action, and each
            // gets a text child for its caption.
            notifications.PromptOk_Btn = Ui.UIButton<Object>("PromptOkBtn", prompt, null, null);
            notifications.PromptOk_Text = Ui.Text("PromptOkTxt", notifications.PromptOk_Btn.transform);
            notifications.PromptCancel_Btn = Ui.UIButton<Object>("PromptCancelBtn", prompt, null, null);
            notifications.PromptCancel_Text = Ui.Text("PromptCancelTxt", notifications.PromptCancel_Btn.transform);
            // The shown callers ignore the returned manager.
            return notifications;
        }
    }
}
