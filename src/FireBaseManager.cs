/*
 * Connects a Unity client to Firebase Auth and the Firebase Realtime Database, using the PlayFab
 * account id held by AccountConnectionManager as this player's key. InitializeFirebase must run
 * first. It subscribes to auth changes, and a sign-in seen while the account manager reports
 * connected loads the post-connection scene, takes the database root, publishes this player under
 * Online_Users and starts listening to the shared Jokeput counter. The listener and presence
 * methods return early until InitializeFirebase has run, and per-listener flags keep each handler
 * attached at most once. dataBaseReference is assigned only in OnLoginSuccess, so every method
 * that uses it depends on an earlier sign-in. Other sections drive lobby invitations, sell-token
 * transaction records, a shared tournament state string and last-played tournament data stamped
 * with PlayFab server time, with results handed back through ContinueWithOnMainThread so UI work
 * runs on Unity's main thread.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Firebase;
using Firebase.Auth;
using System;
using Firebase.Database;
using Firebase.Extensions;
using Newtonsoft.Json;
using PlayFab.ClientModels;
using PlayFab;
using Sirenix.OdinInspector;
using DG.Tweening;
using Photon;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using DoozyUI;
using PhotonHashtable = ExitGames.Client.Photon.Hashtable;
using TMPro;
using System.Threading;
using UnityEngine.UI;

public class FireBaseManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance's Awake; later copies destroy themselves, so this stays the
    /// surviving manager.
    /// </summary>
    public static FireBaseManager Instance;

    /// <summary>
    /// Database URL given to the editor-only Firebase setup in InitializeFirebase.
    /// </summary>
    public string rdbUrl;
    /// <summary>
    /// InitializeFirebase builds the editor P12 file name and the service-account name from this
    /// id.
    /// </summary>
    public string fireBaseId;

    /// <summary>
    /// Assigned in InitializeFirebase; Logout and AuthStateChanged use it, so neither may run
    /// before that call.
    /// </summary>
    private FirebaseAuth auth;
    /// <summary>
    /// Last CurrentUser seen by AuthStateChanged, which compares against it to detect sign-in and
    /// sign-out; OnApplicationPause only acts while it is non-null.
    /// </summary>
    private FirebaseUser user;
    /// <summary>
    /// Database root, assigned only in OnLoginSuccess; every Child(...) call in this class goes
    /// through it.
    /// </summary>
    private DatabaseReference dataBaseReference;

    /// <summary>
    /// Local copy of the Jokeput node, refreshed from transaction results, the value listener and
    /// ResetGameJokePut, and shown by UpdateGameJokePutUi.
    /// </summary>
    public int gameJokePutValue = 0;

    #region FB referenceChilds
    /// <summary>
    /// Child key names under the database root shared by the methods below.
    /// </summary>
    private string ref_jokeputChild = "Jokeput";
    private string ref_onlineUsers = "Online_Users";
    private string ref_tournamentState = "tournamentState";
    #endregion

    /// <summary>
    /// Parallel to firebaseOnlineUserGameObjectList: entry i and button i belong to the same remote
    /// user, so both lists must always be added to and removed from together.
    /// </summary>
    List<FirebaseOnlineUser> firebaseOnlineUserList = new List<FirebaseOnlineUser>();
    List<GameObject> firebaseOnlineUserGameObjectList = new List<GameObject>();

    /// <summary>
    /// True while an invitation prompt is open, so later changes to this user's node don't stack a
    /// second prompt; both prompt callbacks clear it.
    /// </summary>
    bool isInvitePopupActive;
    /// <summary>
    /// Set by InitializeFirebase; the guarded methods do nothing while it is false.
    /// </summary>
    bool isFireBaseInitialized;

    /// <summary>
    /// Value that ResetGameJokePut writes into Jokeput; nothing in this class assigns it.
    /// </summary>
    int resetvalue;

    /// <summary>
    /// Attach-once flags: each Add method returns while its flag is true and each Remove method
    /// clears it; the Jokeput flag has no Remove method here, so that listener is attached once per
    /// instance.
    /// </summary>
    bool isIntiGameJokePutValueChangeListenerActive;
    bool isIntiTournamentStateValueChangeListenerActive;
    bool isAddListenerForOnlineStateChangeOfThisUserActive;
    bool isAddListenerForOnlineUsersActive;

    /// <summary>
    /// Filled by the PlayFab GetTime callback and used to stamp the tournament record.
    /// </summary>
    private DateTime serverDateTime;
    /// <summary>
    /// Holds the prize from SetTournamentData until the server time arrives and the record can be
    /// built.
    /// </summary>
    private string prizeInToken;


    [HideInInspector]
    public string lastTournamentState = "null";

    /// <summary>
    /// Only the first instance becomes Instance. DontDestroyOnLoad keeps it alive through the scene
    /// load in OnLoginSuccess and later scene changes.
    /// </summary>
    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(this.gameObject);
        }
        DontDestroyOnLoad(this);
    }

    // Start is called before the first frame update
    void Start()
    {

    }

    /// <summary>
    /// Detaches the handlers this instance may hold; RemoveGameTournamentStateValueChangeListener
    /// itself does nothing unless Firebase was initialized.
    /// </summary>
    private void OnDestroy()
    {
        FirebaseDatabase.DefaultInstance
                .GetReference(ref_jokeputChild).ValueChanged -= HandleGameJokePutValueChanged;
        RemoveGameTournamentStateValueChangeListener();
        // A copy destroyed in Awake, or one destroyed before the sign-in, has no database reference.
        if (dataBaseReference != null)
            dataBaseReference.Child(ref_onlineUsers).Child(AccountConnectionManager.Instance.playFabUser.AccountInfo.PlayFabId).ValueChanged -= ListenForOnlineStateChangeOfThisUser;
    }
    /// <summary>
    /// The FirebaseEditorExtensions calls configure the database and credentials used when running
    /// in the Unity editor. isFireBaseInitialized is set before the auth subscription because the
    /// direct AuthStateChanged call can reach OnLoginSuccess and AddOnlineUsers, which check that
    /// flag.
    /// </summary>
    public void InitializeFirebase()
    {
        Firebase.Unity.Editor.FirebaseEditorExtensions.SetEditorDatabaseUrl(FirebaseApp.DefaultInstance, rdbUrl);

        Firebase.Unity.Editor.FirebaseEditorExtensions.SetEditorP12FileName(FirebaseApp.DefaultInstance, fireBaseId + "-P12.p12");
        Firebase.Unity.Editor.FirebaseEditorExtensions.SetEditorServiceAccountEmail(FirebaseApp.DefaultInstance,
                                                                                    "cyrono@" + fireBaseId + ".iam.gserviceaccount.com");
        Firebase.Unity.Editor.FirebaseEditorExtensions.SetEditorP12Password(FirebaseApp.DefaultInstance,
                                                                                         "notasecret");
        isFireBaseInitialized = true;
        auth = FirebaseAuth.DefaultInstance;
        auth.StateChanged += AuthStateChanged;
        // Runs the handler once by hand so a user who is already signed in when the subscription
        // is made still goes through OnLoginSuccess.
        AuthStateChanged(this, null);
    }


    //--Tournament Timer And setAvailable---------------------------------------------------
    void IntiGameJokePutValueChangeListener()
    {
        if (!isFireBaseInitialized)
            return;
        if (isIntiGameJokePutValueChangeListenerActive)
            return;
        FirebaseDatabase.DefaultInstance
                .GetReference(ref_jokeputChild).ValueChanged += HandleGameJokePutValueChanged;
        isIntiGameJokePutValueChangeListenerActive = true;
    }
    /// <summary>
    /// Subscribes to the shared tournament state; the matching Remove clears the flag so it can be
    /// attached again later.
    /// </summary>
    public void AddGameTournamentStateValueChangeListener()
    {
        if (!isFireBaseInitialized)
            return;
        if (isIntiTournamentStateValueChangeListenerActive)
            return;
        FirebaseDatabase.DefaultInstance
                .GetReference(ref_tournamentState).ValueChanged += ListenForTournementStateChange;
        isIntiTournamentStateValueChangeListenerActive = true;
    }
    public void RemoveGameTournamentStateValueChangeListener()
    {
        if (!isFireBaseInitialized)
            return;
        FirebaseDatabase.DefaultInstance
                .GetReference(ref_tournamentState).ValueChanged -= ListenForTournementStateChange;
        isIntiTournamentStateValueChangeListenerActive = false;
    }
    /// <summary>
    /// Watches this player's own Online_Users node, where other clients write invitations; needs
    /// dataBaseReference and the PlayFab account, so it must follow a successful login.
    /// </summary>
    public void AddListenerForOnlineStateChangeOfThisUser()
    {
        if (!isFireBaseInitialized)
            return;
        if (isAddListenerForOnlineStateChangeOfThisUserActive)
            return;
        dataBaseReference.Child(ref_onlineUsers).Child(AccountConnectionManager.Instance.playFabUser.AccountInfo.PlayFabId).ValueChanged += ListenForOnlineStateChangeOfThisUser;
        isAddListenerForOnlineStateChangeOfThisUserActive = true;
    }
    public void RemoveListenerForOnlineStateChangeOfThisUser()
    {
        if (!isFireBaseInitialized)
            return;
        dataBaseReference.Child(ref_onlineUsers).Child(AccountConnectionManager.Instance.playFabUser.AccountInfo.PlayFabId).ValueChanged -= ListenForOnlineStateChangeOfThisUser;
        isAddListenerForOnlineStateChangeOfThisUserActive = false;
    }
    /// <summary>
    /// Old buttons are destroyed and both lists emptied first, because subscribing to ChildAdded
    /// replays every child already matching the query. The query keeps users whose isInLobby is
    /// true, capped at the last 50, so a user who leaves the lobby, is deleted or falls outside the
    /// cap raises ChildRemoved.
    /// </summary>
    public void AddListenerForOnlineUsers()
    {
        if (!isFireBaseInitialized)
            return;
        if (isAddListenerForOnlineUsersActive)
            return;
        for (int i = 0; i < firebaseOnlineUserGameObjectList.Count; i++)
        {
            Destroy(firebaseOnlineUserGameObjectList[i]);
        }
        firebaseOnlineUserGameObjectList.Clear();
        firebaseOnlineUserList.Clear();

        //https://firebase.google.com/docs/database/unity/lists-of-data
        var queryOnlineUsers = dataBaseReference.Child(ref_onlineUsers).OrderByChild("isInLobby").EqualTo(true).LimitToLast(50);
        queryOnlineUsers.ChildAdded += ListenForAddedOnlineUsers;
        queryOnlineUsers.ChildRemoved += ListenForRemovedOnlineUsers;
        isAddListenerForOnlineUsersActive = true;
    }
    /// <summary>
    /// Only detaches the handlers; the lists and buttons stay until the next
    /// AddListenerForOnlineUsers clears them.
    /// </summary>
    public void RemoveListenerForOnlineUsers()
    {
        if (!isFireBaseInitialized)
            return;
        var queryOnlineUsers = dataBaseReference.Child(ref_onlineUsers).OrderByChild("isInLobby").EqualTo(true).LimitToLast(50);
        queryOnlineUsers.ChildAdded -= ListenForAddedOnlineUsers;
        queryOnlineUsers.ChildRemoved -= ListenForRemovedOnlineUsers;
        isAddListenerForOnlineUsersActive = false;
    }
    //--EndTournament Timer And setAvailable---------------------------------------------------

    //--Login & Logout ----------------------------
    public void Logout()
    {
        RemoveListenerForOnlineStateChangeOfThisUser();
        RemoveFromOnlineUsers();
        auth.SignOut();
    }
    /// <summary>
    /// Example: with user null and CurrentUser A, signedIn is true, so user becomes A and
    /// OnLoginSuccess runs. With user A and CurrentUser null, signedIn is false, the sign-out is
    /// logged and user becomes null. If both are the same, nothing happens.
    /// </summary>
    void AuthStateChanged(object sender, System.EventArgs eventArgs)
    {
        if (auth.CurrentUser != user)
        {
            bool signedIn = user != auth.CurrentUser && auth.CurrentUser != null;
            if (!signedIn && user != null)
            {
                Debug.Log("FireBase Signed out " + user.UserId);
            }
            user = auth.CurrentUser;
            if (signedIn)
            {
                Debug.Log("FireBase Signed in " + user.UserId);
                Debug.Log(user.DisplayName ?? "");
                Debug.Log(user.Email ?? "");
                OnLoginSuccess();
            }
        }
    }
    /// <summary>
    /// A successful creation signs the new account in, so StateChanged fires and AuthStateChanged
    /// runs OnLoginSuccess; this continuation only logs.
    /// </summary>
    void CreateNewFireBaseAccount(string email, string password)
    {
        auth.CreateUserWithEmailAndPasswordAsync(email, password).ContinueWithOnMainThread(task =>
        {
            Debug.Log(task.IsCanceled + " " + task.IsCompleted + " " + task.IsFaulted);
            if (task.IsCanceled)
            {
                Debug.LogError("CreateUserWithEmailAndPasswordAsync was canceled.");
                return;
            }
            if (task.IsFaulted)
            {

                Debug.LogError("CreateUserWithEmailAndPasswordAsync encountered an error: " + task.Exception);
                return;
            }

            // Firebase user has been created.
            Firebase.Auth.FirebaseUser newUser = task.Result;
            Debug.LogFormat("Firebase user created successfully: {0} ({1})",
                newUser.DisplayName, newUser.UserId);
        });
    }
    /// <summary>
    /// Any sign-in fault, not only an unknown account, leads to an account-creation attempt with
    /// the same credentials. A successful sign-in is handled through AuthStateChanged rather than
    /// this continuation.
    /// </summary>
    public void LoginUsingFireBaseAccount(string email, string password)
    {
        auth.SignInWithEmailAndPasswordAsync(email, password).ContinueWithOnMainThread(task =>
        {

            Debug.Log(task.IsCanceled + " " + task.IsCompleted + " " + task.IsFaulted);
            if (task.IsCanceled)
            {
                Debug.LogError("SignInWithEmailAndPasswordAsync was canceled.");
                return;
            }
            if (task.IsFaulted)
            {
                Debug.Log("SignInWithEmailAndPasswordAsync encountered an error: " + task.Exception);

                CreateNewFireBaseAccount(email, password);
                return;
            }

            Firebase.Auth.FirebaseUser newUser = task.Result;
            Debug.LogFormat("User signed in successfully: {0} ({1})",
                newUser.DisplayName, newUser.UserId);
        });
    }
    /// <summary>
    /// Returns before touching the database when the account manager is not connected, leaving
    /// dataBaseReference unset. dataBaseReference must be assigned before AddOnlineUsers, which
    /// writes through it; LoadScene finishes on a later frame, so the calls after it still run now.
    /// </summary>
    public void OnLoginSuccess()
    {
        if (!AccountConnectionManager.Instance.isConnected)
            return;
        SceneManager.LoadScene(AccountConnectionManager.Instance.onConnectionSuccessScene);
        dataBaseReference = FirebaseDatabase.DefaultInstance.RootReference;
        AddOnlineUsers();
        IntiGameJokePutValueChangeListener();
    }
    //--End Login & Logout ----------------------------

    //--GameJokePut Connection -----------------------

    /// <summary>
    /// The addition runs as a transaction, so two clients adding at once both count.
    /// </summary>
    public void AddTokenToGameJokePut(int valueToAdd)
    {
        FirebaseDatabase.DefaultInstance
            .GetReference(ref_jokeputChild).RunTransaction(mutableData =>
            {
                // The value may not be known yet on the first call (null counts as 0); the server
                // then calls again with the stored one.
                mutableData.Value = Convert.ToInt32(mutableData.Value) + valueToAdd;
                return TransactionResult.Success(mutableData);
            }).ContinueWithOnMainThread(task =>
              {
                  Debug.Log(task.IsCanceled + " " + task.IsCompleted + " " + task.IsFaulted);
                  if (task.IsFaulted)
                  {
                  }
                  else if (task.IsCompleted)
                  {
                      DataSnapshot snapshot = task.Result;
                      Debug.Log("Tokens == " + snapshot.Key + "  " + snapshot.Value);

                      // The database returns whole numbers as long, so the value is turned into
                      // text and parsed back to int.
                      gameJokePutValue = int.Parse(snapshot.Value + "");

                      UpdateGameJokePutUi();
                  }

              });
    }
    /// <summary>
    /// Fires once with the current value when subscribed and again after every change, including
    /// changes from other clients and this client's own transactions. A missing node gives a null
    /// Value, which becomes "", and int.Parse throws on it.
    /// </summary>
    void HandleGameJokePutValueChanged(object sender, ValueChangedEventArgs args)
    {

        if (args.DatabaseError != null)
        {
            Debug.LogError(args.DatabaseError.Message);
            return;
        }
        Debug.Log("new value " + args.Snapshot.Value);

        gameJokePutValue = int.Parse(args.Snapshot.Value + "");

        Debug.Log("new value " + gameJokePutValue);

        UpdateGameJokePutUi();
    }

    /// <summary>
    /// The label is updated only when MainSceneManager.Instance exists; otherwise the value waits
    /// in gameJokePutValue for a later call.
    /// </summary>
    public void UpdateGameJokePutUi()
    {
        if (MainSceneManager.Instance != null)
        {
            MainSceneReferenceManager.Instance.gameToken_txt.text = gameJokePutValue.ToString();
        }
    }

    /// <summary>
    /// The value that is read is only logged. resetvalue is then written with a plain
    /// SetValueAsync, and the Jokeput value listener reports the result as well.
    /// </summary>
    public void ResetGameJokePut()
    {
        FirebaseDatabase.DefaultInstance
            .GetReference(ref_jokeputChild).GetValueAsync().ContinueWithOnMainThread(task =>
            {
                Debug.Log(task.IsCanceled + " " + task.IsCompleted + " " + task.IsFaulted);
                if (task.IsFaulted)
                {
                }
                else if (task.IsCompleted)
                {
                    DataSnapshot snapshot = task.Result;
                    Debug.Log("Tokens == " + snapshot.Key + "  " + snapshot.Value);

                    gameJokePutValue = resetvalue;

                    dataBaseReference.Child(ref_jokeputChild).SetValueAsync(gameJokePutValue);
                    UpdateGameJokePutUi();
                }

            });
    }
    //--End GameJokePut Connection -----------------------

    //--Tournement State Connection -----------------------
    public void ChangeTournementState(string newState)
    {
        if (!isFireBaseInitialized)
            return;
        dataBaseReference.Child(ref_tournamentState).SetValueAsync(newState);
    }
    /// <summary>
    /// The string is always kept in lastTournamentState, so it can be read later when no
    /// TornementManager exists yet to be told.
    /// </summary>
    void ListenForTournementStateChange(object sender, ValueChangedEventArgs args)
    {
        if (args.DatabaseError != null)
        {
            Debug.LogError(args.DatabaseError.Message);
            return;
        }
        Debug.Log("new Tournament State value " + args.Snapshot.Value);
        lastTournamentState = args.Snapshot.Value + "";
        if (TornementManager.Instance != null)
        {
            TornementManager.Instance.OnTournamentStateChanged(lastTournamentState);
        }
    }
    //--End Tournement State Connection -----------------------

    [ButtonAttribute]
    public void CheckOffLineUsers()
    {
        dataBaseReference.Child("Public").GetValueAsync().ContinueWithOnMainThread(task =>
       {
           Debug.Log(task.IsCanceled + " " + task.IsCompleted + " " + task.IsFaulted);
           if (task.IsCanceled)
           {
               Debug.LogError("canceled.");
               return;
           }
           if (task.IsFaulted)
           {
               Debug.LogError("encountered an error: " + task.Exception);

               MainSceneReferenceManager.Instance.LoadingUi.Hide(false);
               NotificationManager.Instance.ShowNotification("encountered an error: " + task.Exception);
               return;
           }

           string json = task.Result.GetRawJsonValue(); //Just see the Json that you Deserialize

           Debug.Log(json);
           Dictionary<string, long> publicValues = JsonConvert.DeserializeObject<Dictionary<string, long>>(json);
           Debug.Log(publicValues["lastOnlineCheckTime"]);
           // ServerValue.Timestamp is only a placeholder the server fills in on a write, so the
           // device's clock stands for now.
           if (publicValues["lastOnlineCheckTime"] + 15 > DateTimeOffset.UtcNow.ToUnixTimeMilliseconds())
           {
               Debug.Log("+15 sec");
           }
           dataBaseReference.Child("Public").UpdateChildrenAsync(new Dictionary<string, object>
               {
                   {
                     "lastOnlineCheckTime",ServerValue.Timestamp
                   }
               });
           Debug.Log("Update");
       });
    }
    #region Online User
    /// <summary>
    /// SetRawJsonValueAsync replaces the whole node, so any pending invitation is overwritten with
    /// the "null" strings that ListenForOnlineStateChangeOfThisUser treats as no invite.
    /// lastActiveTime is then written through UpdateChildrenAsync, where the server swaps
    /// ServerValue.Timestamp for its own clock.
    /// </summary>
    public void AddOnlineUsers()
    {
        if (!isFireBaseInitialized)
            return;
        var onlineUser = new FirebaseOnlineUser(true, AccountConnectionManager.Instance.playFabUser.AccountInfo.TitleInfo.DisplayName, AccountConnectionManager.Instance.playFabUser.AccountInfo.PlayFabId, "null", "null", ServerValue.Timestamp);
        string json = JsonUtility.ToJson(onlineUser);

        dataBaseReference.Child(ref_onlineUsers).Child(AccountConnectionManager.Instance.playFabUser.AccountInfo.PlayFabId).SetRawJsonValueAsync(json);
        dataBaseReference.Child(ref_onlineUsers).Child(AccountConnectionManager.Instance.playFabUser.AccountInfo.PlayFabId).UpdateChildrenAsync(new Dictionary<string, object>
                {
        	        {
        	          "lastActiveTime",ServerValue.Timestamp
        	        }
                });
    }
    /// <summary>
    /// Flipping isInLobby moves this user into or out of other clients' lobby query, firing
    /// ChildAdded or ChildRemoved on their side; lastActiveTime is refreshed with server time.
    /// </summary>
    public void ChangeOnlineUserInLobbyState(bool isInLobby)
    {
        if (!isFireBaseInitialized)
            return;
        dataBaseReference.Child(ref_onlineUsers).Child(AccountConnectionManager.Instance.playFabUser.AccountInfo.PlayFabId).Child("isInLobby").SetValueAsync(isInLobby);
        dataBaseReference.Child(ref_onlineUsers).Child(AccountConnectionManager.Instance.playFabUser.AccountInfo.PlayFabId).UpdateChildrenAsync(new Dictionary<string, object>
                {
        	        {
        	          "lastActiveTime",ServerValue.Timestamp
        	        }
                });
    }
    /// <summary>
    /// Deleting the node raises ChildRemoved on other clients that list this user.
    /// </summary>
    public void RemoveFromOnlineUsers()
    {
        if (!isFireBaseInitialized)
            return;
        dataBaseReference.Child(ref_onlineUsers).Child(AccountConnectionManager.Instance.playFabUser.AccountInfo.PlayFabId).RemoveValueAsync();
    }
    /// <summary>
    /// Fires on every change to this player's own node, including lastActiveTime updates and the
    /// invite resets below. A prompt opens only while in the lobby, with no prompt already open, a
    /// room id that is neither "null" nor empty, a name other than "null", and a stored Invitation
    /// preference other than -1; GetInt returns 0 when the key is absent, so invites are allowed by
    /// default. Accepting a joinable room hides the lobby and room UI, joins the room and writes
    /// "null" back to both fields, as declining does, so the next change shows no prompt.
    /// </summary>
    void ListenForOnlineStateChangeOfThisUser(object sender, ValueChangedEventArgs args)
    {
        if (args.DatabaseError != null)
        {
            Debug.LogError(args.DatabaseError.Message);
            return;
        }
        string json = args.Snapshot.GetRawJsonValue();
        FirebaseOnlineUser fuser = JsonUtility.FromJson<FirebaseOnlineUser>(json);
        if (fuser.isInLobby && !isInvitePopupActive)
        {
            if (fuser.lastInviteRoomId != "null" && !string.IsNullOrEmpty(fuser.lastInviteRoomId) && fuser.lastInvitePlayerName != "null" && PlayerPrefs.GetInt("Invitation") != -1)
            {
                isInvitePopupActive = true;
                DoozyUI.Soundy.Instance.PlaySound("invite");
                NotificationManager.Instance.ShowPromp(LocalizationManager.Instance.GetWord("invitationPrompt_title"), fuser.lastInvitePlayerName + " " + LocalizationManager.Instance.GetWord("invitationPrompt_description"), LocalizationManager.Instance.GetWord("invitationPrompt_ok"), LocalizationManager.Instance.GetWord("invitationPrompt_cancel"),
                    () =>
                    {
                        if (NetworkManager.Instance.isRoomFullOrNotExist(fuser.lastInviteRoomId))
                        {
                            NotificationManager.Instance.HidePrompt();
                            isInvitePopupActive = false;
                        }
                        else
                        {
                            MainSceneReferenceManager.Instance.lobbyPopupScene.Hide(true);
                            MainSceneReferenceManager.Instance.roomScene.Hide(true);
                            MainSceneReferenceManager.Instance.roomTopMenuScene.Hide(true);
                            MainSceneReferenceManager.Instance.lobbyScene.Hide(true);
                            MainSceneReferenceManager.Instance.topMenuScene.Hide(true);
                            MainSceneReferenceManager.Instance.passwordPopup.Hide(true);
                            MainSceneReferenceManager.Instance.middleScrolMenu.Hide(true);

                            NetworkManager.Instance.RefreshRoomList();
                            NetworkManager.Instance.JoinRoom(fuser.lastInviteRoomId);
                            dataBaseReference.Child(ref_onlineUsers).Child(AccountConnectionManager.Instance.playFabUser.AccountInfo.PlayFabId).Child("lastInvitePlayerName").SetValueAsync("null");
                            dataBaseReference.Child(ref_onlineUsers).Child(AccountConnectionManager.Instance.playFabUser.AccountInfo.PlayFabId).Child("lastInviteRoomId").SetValueAsync("null");
                            NotificationManager.Instance.HidePrompt();
                            isInvitePopupActive = false;
                        }
                    },
                     () =>
                     {
                         dataBaseReference.Child(ref_onlineUsers).Child(AccountConnectionManager.Instance.playFabUser.AccountInfo.PlayFabId).Child("lastInvitePlayerName").SetValueAsync("null");
                         dataBaseReference.Child(ref_onlineUsers).Child(AccountConnectionManager.Instance.playFabUser.AccountInfo.PlayFabId).Child("lastInviteRoomId").SetValueAsync("null");
                         NotificationManager.Instance.HidePrompt();
                         isInvitePopupActive = false;
                     });
                Debug.Log("FireBase Log : " + fuser.lastInvitePlayerName + " invited you to Room " + fuser.lastInviteRoomId);
            }
            else
            {
                Debug.Log("FireBase Log : No Invite");
            }
        }
    }
    /// <summary>
    /// This player's own node is skipped, so the two lists only ever hold other users. Each
    /// remaining user gets a clone of the template button under the same parent, with its name in
    /// the first child's Text. A click writes this player's name and current Photon room onto the
    /// target's node, which opens the prompt in that user's ListenForOnlineStateChangeOfThisUser,
    /// and then disables the button.
    /// </summary>
    void ListenForAddedOnlineUsers(object sender, ChildChangedEventArgs args)
    {
        if (args.DatabaseError != null)
        {
            Debug.LogError(args.DatabaseError.Message);
            return;
        }
        string json = args.Snapshot.GetRawJsonValue();
        FirebaseOnlineUser fuser = JsonUtility.FromJson<FirebaseOnlineUser>(json);
        if (fuser.userId != AccountConnectionManager.Instance.playFabUser.AccountInfo.PlayFabId)
        {
            firebaseOnlineUserList.Add(fuser);
            Debug.Log(fuser.userName + " is added to the online user List");

            GameObject invitationButton = Instantiate(MainSceneReferenceManager.Instance.playerInvitation_Btn.gameObject);
            invitationButton.transform.SetParent(MainSceneReferenceManager.Instance.playerInvitation_Btn.transform.parent, false);
            Button playerToInvite_Btn = invitationButton.GetComponent<Button>();
            Text userName_txt = invitationButton.transform.GetChild(0).GetComponent<Text>();
            invitationButton.SetActive(true);
            userName_txt.text = fuser.userName;
            playerToInvite_Btn.onClick.AddListener(() =>
            {
                Debug.Log("Invite");
                dataBaseReference.Child(ref_onlineUsers).Child(fuser.userId).Child("lastInvitePlayerName").SetValueAsync(AccountConnectionManager.Instance.playFabUser.AccountInfo.TitleInfo.DisplayName);
                dataBaseReference.Child(ref_onlineUsers).Child(fuser.userId).Child("lastInviteRoomId").SetValueAsync(PhotonNetwork.room.Name);
                playerToInvite_Btn.interactable = false;
            });
            firebaseOnlineUserGameObjectList.Add(invitationButton);
        }
    }
    /// <summary>
    /// Finds the user by userId and drops the entry and the button at the same index. Destroy takes
    /// effect at the end of the frame, so the button is still in the list and Remove by reference
    /// removes slot i. A user not in the list, such as this player, only gets logged.
    /// </summary>
    void ListenForRemovedOnlineUsers(object sender, ChildChangedEventArgs args)
    {
        if (args.DatabaseError != null)
        {
            Debug.LogError(args.DatabaseError.Message);
            return;
        }
        string json = args.Snapshot.GetRawJsonValue();
        FirebaseOnlineUser fuser = JsonUtility.FromJson<FirebaseOnlineUser>(json);
        for (int i = 0; i < firebaseOnlineUserList.Count; i++)
        {
            if (firebaseOnlineUserList[i].userId == fuser.userId)
            {
                firebaseOnlineUserList.RemoveAt(i);
                Destroy(firebaseOnlineUserGameObjectList[i]);
                firebaseOnlineUserGameObjectList.Remove(firebaseOnlineUserGameObjectList[i]);
                break;
            }
        }
        Debug.Log(fuser.userName + " is Removed from the online user List");
    }
    #endregion

    /// <summary>
    /// Only acts while signed in. On pause, this player stops listening and deletes the presence
    /// node so others stop offering invites. On resume, presence is restored at once if
    /// NetworkManager reports the account logged, or else once after one second; Invoke finds the
    /// method by its name string.
    /// </summary>
    private void OnApplicationPause(bool pause)
    {
        if (user != null)
        {
            if (pause)
            {
                RemoveListenerForOnlineStateChangeOfThisUser();
                RemoveFromOnlineUsers();
            }
            else
            {
                if (NetworkManager.Instance.accountLogged)
                    OnApplicationContinue();
                else
                    Invoke("OnApplicationContinue", 1f);
            }
        }
    }

    /// <summary>
    /// AddOnlineUsers rewrites the whole node, so isInLobby and the invite fields go back to their
    /// initial values before the listener is attached again.
    /// </summary>
    private void OnApplicationContinue()
    {
        AddOnlineUsers();
        AddListenerForOnlineStateChangeOfThisUser();
    }

    #region UserSellToken
    /// <summary>
    /// Push() creates a unique, time-ordered key on the client, and the record is stored under it
    /// with state "pending". The loading UI is hidden on success or fault, but not on cancel.
    /// </summary>
    public void AddUserSellTokenRequest(int price, string paymentType, string paymentId)
    {
        var firebaseTransaction = new FirebaseTransaction(AccountConnectionManager.Instance.playFabUser.AccountInfo.PlayFabId, AccountConnectionManager.Instance.playFabUser.AccountInfo.TitleInfo.DisplayName, price, paymentType, paymentId, "pending");
        string json = JsonUtility.ToJson(firebaseTransaction);
        string push = dataBaseReference.Child("UsersTransactions").Child(AccountConnectionManager.Instance.playFabUser.AccountInfo.PlayFabId).Push().Key;
        Debug.Log(push);
        dataBaseReference.Child("UsersTransactions").Child(AccountConnectionManager.Instance.playFabUser.AccountInfo.PlayFabId).Child(push).SetRawJsonValueAsync(json).ContinueWithOnMainThread(task =>
        {
            Debug.Log(task.IsCanceled + " " + task.IsCompleted + " " + task.IsFaulted);
            if (task.IsCanceled)
            {
                Debug.LogError("AddUserSellTokenRequest was canceled.");
                return;
            }
            if (task.IsFaulted)
            {
                Debug.LogError("AddUserSellTokenRequest encountered an error: " + task.Exception);
                MainSceneReferenceManager.Instance.LoadingUi.Hide(false);
                NotificationManager.Instance.ShowNotification("AddUserSellTokenRequest encountered an error: " + task.Exception);
                return;
            }
            MainSceneReferenceManager.Instance.LoadingUi.Hide(false);
            NotificationManager.Instance.ShowNotification(LocalizationManager.Instance.GetWord("transactionSuccess"));
        });
    }

    /// <summary>
    /// Builds one row per stored transaction from the template, with id, type, price and state in
    /// child Texts 0 to 3. Children come back in key order, which for pushed keys is creation
    /// order. Rows are added without removing earlier ones.
    /// </summary>
    public void GetUserTransactions()
    {
        dataBaseReference.Child("UsersTransactions").Child(AccountConnectionManager.Instance.playFabUser.AccountInfo.PlayFabId).GetValueAsync().ContinueWithOnMainThread(task =>
        {
            Debug.Log(task.IsCanceled + " " + task.IsCompleted + " " + task.IsFaulted);
            if (task.IsCanceled)
            {
                Debug.LogError("GetUserTransactions was canceled.");
                return;
            }
            if (task.IsFaulted)
            {
                Debug.LogError("GetUserTransactions encountered an error: " + task.Exception);
                return;
            }
            foreach (DataSnapshot child in task.Result.Children)
            {
                Debug.Log(child.GetRawJsonValue());
                FirebaseTransaction firebaseTransaction = JsonUtility.FromJson<FirebaseTransaction>(child.GetRawJsonValue());
                GameObject transactionRow = Instantiate(MainSceneReferenceManager.Instance.transaction);
                transactionRow.transform.SetParent(MainSceneReferenceManager.Instance.transaction.transform.parent, false);
                Text id_txt = transactionRow.transform.GetChild(0).GetComponent<Text>();
                Text type_txt = transactionRow.transform.GetChild(1).GetComponent<Text>();
                Text price_txt = transactionRow.transform.GetChild(2).GetComponent<Text>();
                Text state_txt = transactionRow.transform.GetChild(3).GetComponent<Text>();
                id_txt.text = firebaseTransaction.paymentId;
                type_txt.text = firebaseTransaction.paymentType;
                price_txt.text = firebaseTransaction.price + "";
                state_txt.text = LocalizationManager.Instance.GetWord(firebaseTransaction.paymentState);

                // State text is the localized word for the raw state, and its colour comes from
                // the raw value: pending gets hue 0.1 (about 36 degrees, an amber tone), canceled
                // red, approved green, and any other value black.
                switch (firebaseTransaction.paymentState)
                {
                    case "pending":
                        state_txt.color = Color.HSVToRGB(0.1f, 0.8f, 0.8f);
                        break;
                    case "canceled":
                        state_txt.color = Color.red;
                        break;
                    case "approved":
                        state_txt.color = Color.green;
                        break;
                    default:
                        state_txt.color = Color.black;
                        break;
                }

                transactionRow.SetActive(true);
            }
        });
    }

    /// <summary>
    /// Reads every user's transactions; the outer key of the map is the user id and the inner key
    /// is the pushed transaction key. OnDataArrive is not called on cancel or fault.
    /// </summary>
    [ButtonAttribute]
    public void GetTransactions(FirebaseTransaction.State state, Action<Dictionary<string, Dictionary<string, FirebaseTransaction>>> OnDataArrive)
    {
        dataBaseReference.Child("UsersTransactions").GetValueAsync().ContinueWithOnMainThread(task =>
        {
            Debug.Log(task.IsCanceled + " " + task.IsCompleted + " " + task.IsFaulted);
            if (task.IsCanceled)
            {
                Debug.LogError("GetUserTransactions was canceled.");
                return;
            }
            if (task.IsFaulted)
            {
                Debug.LogError("GetUserTransactions encountered an error: " + task.Exception);
                return;
            }
            string json = task.Result.GetRawJsonValue();
            Debug.Log(json);
            OnDataArrive(JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, FirebaseTransaction>>>(json));
        });
    }

    /// <summary>
    /// Only the paymentState child is overwritten, so the other fields of the record stay as they
    /// are; onComplete runs only on success.
    /// </summary>
    public void UpdateTransaction(string userId, string transactionId, string newState, Action onComplete)
    {
        dataBaseReference.Child("UsersTransactions").Child(userId).Child(transactionId).Child("paymentState").SetValueAsync(newState).ContinueWithOnMainThread(task =>
       {
           Debug.Log(task.IsCanceled + " " + task.IsCompleted + " " + task.IsFaulted);
           if (task.IsCanceled)
           {
               Debug.LogError("UpdateTransaction was canceled.");
               return;
           }
           if (task.IsFaulted)
           {
               Debug.LogError("UpdateTransaction encountered an error: " + task.Exception);
               return;
           }
           onComplete();
       });
    }
    #endregion

    #region TournementData
    /// <summary>
    /// Stores the prize, asks PlayFab for the server time, then builds the record in
    /// OnInitServerTimeSuccess and overwrites the single LastPlayedTournementData node, so the last
    /// writer wins. A GetTime failure is only logged and nothing is written.
    /// </summary>
    public void SetTournamentData(string prize)
    {
        prizeInToken = prize;
        InitServerTime();
    }
    void InitServerTime()
    {
        var request = new GetTimeRequest();
        PlayFabClientAPI.GetTime(request, OnInitServerTimeSuccess, OnInitServerTimeFail);
    }
    private void OnInitServerTimeFail(PlayFabError error)
    {
        Debug.Log(error.ErrorDetails);
    }
    /// <summary>
    /// The date part uses the current culture's short date format, and TimeOfDay prints as hours,
    /// minutes, seconds and fraction, for example 13:05:42.1234567.
    /// </summary>
    void OnInitServerTimeSuccess(GetTimeResult result)
    {
        serverDateTime = result.Time;
        var tournementdata = new FireBaseLastPlayedTournementData(serverDateTime.Date.ToShortDateString(), serverDateTime.TimeOfDay.ToString(), AccountConnectionManager.Instance.playFabUser.AccountInfo.PlayFabId, AccountConnectionManager.Instance.playFabUser.AccountInfo.TitleInfo.DisplayName, AccountConnectionManager.Instance.playFabUser.AccountInfo.TitleInfo.AvatarUrl, prizeInToken);
        SetTournamentDataToFirebase(tournementdata);
    }

    void SetTournamentDataToFirebase(FireBaseLastPlayedTournementData fireBaseLastPlayedTournementData)
    {
        string json = JsonUtility.ToJson(fireBaseLastPlayedTournementData);
        dataBaseReference.Child("LastPlayedTournementData").SetRawJsonValueAsync(json);
    }

    //-------------------------Get Updated Timer Of Last Game Played -------
    public void GetTournamentData()
    {
        Debug.Log("-----Start Getting Tournement Data");
        dataBaseReference.Child("LastPlayedTournementData").GetValueAsync().ContinueWithOnMainThread(task =>
        {
            Debug.Log(task.IsCanceled + " " + task.IsCompleted + " " + task.IsFaulted);
            if (task.IsCanceled)
            {
                Debug.LogError("CreateUserWithEmailAndPasswordAsync was canceled.");
                return;
            }
            if (task.IsFaulted)
            {
                Debug.LogError("CreateUserWithEmailAndPasswordAsync encountered an error: " + task.Exception);
                return;
            }
            Debug.Log("-----Tournement Data Arrived");
            string json = task.Result.GetRawJsonValue();//Just see the Json that you Deserialize 
            Debug.Log(json);
            FireBaseLastPlayedTournementData tournementData = JsonUtility.FromJson<FireBaseLastPlayedTournementData>(json);
            Debug.Log("-----2222222222222222222");
            if (TornementManager.Instance != null)
            {
                TornementManager.Instance.OnTournementDataArrived(tournementData);
                Debug.Log("-----Called");
            }
            else
            {
                Debug.Log("-----Null");
            }
        });
    }
    #endregion
}
