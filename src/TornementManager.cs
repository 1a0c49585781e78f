/*
 * Drives the weekly tournament panel: counts down to its start, decides who may join, then counts
 * down to its end or shows the last winner. Start asks FireBaseManager for the last tournament's
 * data; its arrival requests PlayFab server time, whose success starts a one-second clock and a
 * title-data request, whose success starts UpdateTimer. UpdateTimer runs StartTournementTimer,
 * then OnTournementWaitingTimeEnd, then the end countdown, all reading the shared serverDateTime,
 * schedule fields and myRank. Leaderboard and rank replies arrive asynchronously, and state-change
 * callbacks toggle isTournamentStarted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using PlayFab;
using PlayFab.ClientModels;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class TornementManager : MonoBehaviour
{
    public static TornementManager Instance;

    /// <summary>
    /// These four texts show the day, hour, minute and second parts of whichever countdown is
    /// running, and are zeroed when the start countdown ends or the tournament is over.
    /// </summary>
    [SerializeField] [Space(10)] Text days = default;
    [SerializeField] Text hours = default;
    [SerializeField] Text minutes = default;
    [SerializeField] Text seconds = default;

    [SerializeField] Text waitingForWinners_Txt = default;
    /// <summary>
    /// Fetched in UpdateTimer; disabled while a composed message is shown, since an enabled
    /// LanguageChanger that has not yet run Start would overwrite the text with its own word.
    /// </summary>
    LanguageChanger waitingForWinners_LaguageChanger;
    
    [SerializeField] Button joinTornement_Btn = default;

    /// <summary>
    /// Seeded from PlayFab server time and advanced one second per real second by
    /// TimeUpdateCoroutine; every countdown and the ended check compare against it, not the device
    /// clock.
    /// </summary>
    public DateTime serverDateTime;
    /// <summary>
    /// Set from title data: start time of day as text, weekday as the DayOfWeek number (Sunday 0),
    /// and how many minutes the tournament stays open.
    /// </summary>
    string tornementStartTime;

    int tournementDayOfTheWeek;
    int tornementOnlineTimeInMinutes;

    FireBaseLastPlayedTournementData currentFireBaseLastPlayedTournementData;
    
    /// <summary>
    /// True between the Started and Ended state callbacks; gates the join button and holds back the
    /// end countdown in UpdateTimer.
    /// </summary>
    bool isTournamentStarted;

    DateTime now;
    int daysDiffrent;
    DateTime tornementDateOnly;
    DateTime tornementDateTime;
    TimeSpan counterDate;
    DateTime tornementEndDateTime;

    /// <summary>
    /// -1 means no rank reply yet; otherwise the zero-based leaderboard position, or int.MaxValue
    /// when none came back.
    /// </summary>
    int myRank = -1;

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Only begins the data chain; nothing else here runs until OnTournementDataArrived receives
    /// the data.
    /// </summary>
    private void Start()
    {
        FireBaseManager.Instance.GetTournamentData();
    }

    
    private void OnDestroy()
    {
        FireBaseManager.Instance.RemoveGameTournamentStateValueChangeListener();
    }


    #region TournementData

    public void OnTournementDataArrived(FireBaseLastPlayedTournementData fireBaseLastPlayedTournementData)
    {
        Debug.Log("tournemant data action");
        if (fireBaseLastPlayedTournementData != null)
        {
            // Stored before the time request because UpdateTimer, started further down the chain,
            // reads endDate and the winner fields.
            currentFireBaseLastPlayedTournementData = fireBaseLastPlayedTournementData;
            InitServerTime();

            // Registered only after data arrives; with null data neither the timers nor this
            // listener start.
            FireBaseManager.Instance.AddGameTournamentStateValueChangeListener();
        }
        else
        {
            Debug.Log("------Null Tournement Data");
        }
    }

    public void OnTournamentStateChanged(string tournamentState)
    {
        if (tournamentState ==  GameConstants.Values.challange_Started)
        {
            OnGameStarted();
        }
        else if (tournamentState == GameConstants.Values.challange_Ended)
        {
            OnGameEnded();
        }    
    }



    /// <summary>
    /// ToShortDateString follows the current culture, so endDate must be stored in that same
    /// short-date format for Contains to match on the end day.
    /// </summary>
    bool IsTournamentEnded()
    {
        return serverDateTime.Date.ToShortDateString().Contains(currentFireBaseLastPlayedTournementData.endDate);
    }

    /// <summary>
    /// Freezes the countdown at zero, hides both leader panels and reuses the player panel to show
    /// the stored winner, with the rank fixed at 1 and the prize text.
    /// </summary>
    void OnTournamentEnd()
    {
        Debug.Log("Tournemant ended");

        days.text = "0";
        hours.text = "0";
        minutes.text = "0";
        seconds.text = "0";

        MainSceneReferenceManager.Instance.tornement_Player1Name_txt.transform.parent.gameObject.SetActive(false);
        MainSceneReferenceManager.Instance.tornement_Player2Name_txt.transform.parent.gameObject.SetActive(false);

        waitingForWinners_LaguageChanger.enabled = false;
        waitingForWinners_Txt.gameObject.SetActive(true);
        waitingForWinners_Txt.text = LocalizationManager.Instance.GetWord("gg") + "\n" + LocalizationManager.Instance.GetWord("ChallengeRestartAt");


        if (!string.IsNullOrEmpty(currentFireBaseLastPlayedTournementData.winnerImageUrl))
        {
            ImageLoader.Instance.LoadImageFromNet(currentFireBaseLastPlayedTournementData.winnerImageUrl, MainSceneReferenceManager.Instance.tornement_Player3Image_image);
        }
        else
        {
            MainSceneReferenceManager.Instance.tornement_Player3Image_image.sprite = MainSceneReferenceManager.Instance.defaultProfileImage;
        }

        MainSceneReferenceManager.Instance.tornement_Player3Rank_txt.text = LocalizationManager.Instance.GetWord("rank") + " : 1";

        MainSceneReferenceManager.Instance.tornement_Player3Name_txt.text = currentFireBaseLastPlayedTournementData.winnerName;

        MainSceneReferenceManager.Instance.tornement_Player3Wins_txt.text = LocalizationManager.Instance.GetWord("prize") + " : " + currentFireBaseLastPlayedTournementData.winnerPrize;
    }

    /// <summary>
    /// Shows the two leader panels, hides the player panel, sends the leaderboard and rank
    /// requests, then counts down once a second until server time reaches the start.
    /// </summary>
    IEnumerator StartTournementTimer()
    {
        MainSceneReferenceManager.Instance.tornement_Player1Name_txt.transform.parent.gameObject.SetActive(true);
        MainSceneReferenceManager.Instance.tornement_Player2Name_txt.transform.parent.gameObject.SetActive(true);
        MainSceneReferenceManager.Instance.tornement_Player3Name_txt.transform.parent.gameObject.SetActive(false);
        waitingForWinners_Txt.gameObject.SetActive(false);
        waitingForWinners_LaguageChanger.enabled = true;

        // Both calls only send requests; their replies fill the panels and set myRank later, while
        // this countdown is already running.
        GetTheFirstAndLastPlayer();
        GetMyRank();

        now = DateTime.Now;

        // Days until the target weekday, 0 to 6: a target of 5 on server weekday 3 gives (5 - 3 +
        // 7) % 7 = 2; on the target day itself it gives 0.
        daysDiffrent = (tournementDayOfTheWeek - (int)serverDateTime.DayOfWeek + 7) % 7;
        tornementDateOnly = serverDateTime.AddDays(daysDiffrent);

        Debug.Log(tornementDateOnly.Year + "-" + tornementDateOnly.Month + "-" + tornementDateOnly.Day);
        // Rebuilds the start from that day's year, month and day plus "T" and the title-data time
        // string, dropping the server's time of day.
        tornementDateTime = DateTime.Parse(tornementDateOnly.Year + "-" + tornementDateOnly.Month + "-" + tornementDateOnly.Day + "T" + tornementStartTime);

        
        counterDate = new TimeSpan();
        tornementEndDateTime = tornementDateTime;
        tornementEndDateTime = tornementEndDateTime.AddMinutes(tornementOnlineTimeInMinutes);
        Debug.Log("First Init");
        // If the start has already passed, as on the target day after the start time, the body
        // never runs and the display keeps what it last showed.
        while (tornementDateTime > serverDateTime)
        {     
            counterDate = tornementDateTime - serverDateTime;

            days.text = counterDate.Days.ToString();
            hours.text = counterDate.Hours.ToString();
            minutes.text = counterDate.Minutes.ToString();
            seconds.text = counterDate.Seconds.ToString();

            yield return new WaitForSecondsRealtime(1);
        }
    }


    /// <summary>
    /// Blocks until the rank reply sets myRank. A failed or empty reply sets it past the top two.
    /// </summary>
    IEnumerator OnTournementWaitingTimeEnd()
    {

        // Zeroed here because the start countdown stops without writing a final zero.
        days.text = "0";
        hours.text = "0";
        minutes.text = "0";
        seconds.text = "0";

        while (myRank == -1)
        {
            Debug.Log("Waitng for my rank");
            yield return new WaitForSecondsRealtime(1);
        }
        Debug.Log("Second Init");
        // Each click joins or creates one fixed-named, hidden two-player room carrying these
        // properties, hides the tournament view and resets the network manager's room state.
        joinTornement_Btn.onClick.AddListener(() => {
            Hashtable roomProperties = new Hashtable();
            roomProperties["RT"] = "Tournament";
            roomProperties["RN"] = GameConstants.Values.challange_TournamentRoomName;
            roomProperties["TN"] = FireBaseManager.Instance.gameJokePutValue;
            roomProperties["BN"] = -1;
            roomProperties["TPT"] = PlayFabInventoryManager.Instance.challengeTimePerTurn;

            roomProperties["PW"] = "null";

            RoomOptions roomOptions = new RoomOptions();
            roomOptions.MaxPlayers = 2;
            roomOptions.PublishUserId = true;
            // Only the keys listed here are exposed to lobby listings; the room itself is
            // invisible, so players reach it by its fixed name.
            string[] roomPropsInLobby = { "RT", "RN", "TN", "BN", "TPT", "PW" };

            roomOptions.CustomRoomPropertiesForLobby = roomPropsInLobby;
            roomOptions.CustomRoomProperties = roomProperties;
            roomOptions.EmptyRoomTtl = 0;
            roomOptions.IsVisible = false;

            PhotonNetwork.JoinOrCreateRoom(GameConstants.Values.challange_TournamentRoomName, roomOptions, TypedLobby.Default);

            MainSceneReferenceManager.Instance.tornement.Hide(false);

            NetworkManager.Instance.InitRoomToStartState();
            NetworkManager.Instance.InitRoomColorReadyStateToStartValues();

        });

        // Positions 0 and 1, the top two, get the join button at once; anyone else sees the
        // waiting text unless the tournament has already started.
        if (myRank == 0 || myRank == 1)
        {
            joinTornement_Btn.gameObject.SetActive(true);
        }
        else
        {
            if(!isTournamentStarted)
            {
                waitingForWinners_Txt.gameObject.SetActive(true);
            }
        }


    }

    /// <summary>
    /// Once the tournament starts, players outside the top two also get the join button, and the
    /// waiting text and player panel are hidden.
    /// </summary>
    void OnGameStarted()
    {
        Debug.Log("Game Started");

        isTournamentStarted = true;

        if (myRank != 0 && myRank != 1)
        {
            joinTornement_Btn.gameObject.SetActive(true);
            waitingForWinners_Txt.gameObject.SetActive(false);
            MainSceneReferenceManager.Instance.tornement_Player3Name_txt.transform.parent.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Hides the join button only for players outside the top two; the top two keep theirs until
    /// UpdateTimer's end countdown finishes.
    /// </summary>
    void OnGameEnded()
    {
        Debug.Log("Game Ended");

        isTournamentStarted = false;

        if (myRank != 0 && myRank != 1)
        {
            joinTornement_Btn.gameObject.SetActive(false);
        }
    }



    /// <summary>
    /// Shows the winner and halts if the tournament already ended; otherwise runs the start
    /// countdown and the join decision, waits while a started tournament runs, counts down to the
    /// end, then hides the join button.
    /// </summary>
    IEnumerator UpdateTimer()
    {

        Debug.Log("Start Timer  |"+ currentFireBaseLastPlayedTournementData.endDate + "|" + serverDateTime.Date.ToShortDateString() + "|" + serverDateTime.Date.ToShortDateString().Contains(currentFireBaseLastPlayedTournementData.endDate));
        // Fetched before OnTournamentEnd, which disables this component.
        waitingForWinners_LaguageChanger = waitingForWinners_Txt.gameObject.GetComponent<LanguageChanger>();
        bool isTournamentEnded = IsTournamentEnded();
        if (isTournamentEnded)
        {
            OnTournamentEnd();
        }

        // Nothing changes this local, so once the tournament is over the coroutine stays here and
        // the winner view remains.
        while (isTournamentEnded)
        {
            //stop the timer and just show the winner 
            yield return new WaitForSecondsRealtime(5);
        }

        Debug.Log("Start Timer for real");
        // Yielding an IEnumerator makes Unity run it to completion before continuing, so these two
        // phases run strictly in order.
        yield return StartTournementTimer();
        yield return OnTournementWaitingTimeEnd();

        Debug.Log(tornementDateTime.ToString());
        Debug.Log(tornementEndDateTime.ToString());
        Debug.Log(serverDateTime.ToString());

        while (isTournamentStarted)
        {
            //just wait until the game finish
            yield return new WaitForSecondsRealtime(5);
        }

        while(tornementEndDateTime>serverDateTime)
        {
            counterDate = tornementEndDateTime - serverDateTime;

            days.text = counterDate.Days.ToString();
            hours.text = counterDate.Hours.ToString();
            minutes.text = counterDate.Minutes.ToString();
            seconds.text = counterDate.Seconds.ToString();

            yield return new WaitForSecondsRealtime(1);
        }


        // After the end time, every player, the top two included, loses the join button.
        joinTornement_Btn.gameObject.SetActive(false);
    }


    #endregion

    #region PlayFabData

    void InitServerTime()
    {
        GetTimeRequest getTimeRequest = new GetTimeRequest();
        PlayFabClientAPI.GetTime(getTimeRequest, OnInitServerTimeSuccess, OnInitServerTimeFail);
    }

    /// <summary>
    /// On failure only the error is logged, so no clock, title data or timer ever starts.
    /// </summary>
    void OnInitServerTimeFail(PlayFabError error)
    {
        Debug.Log(error.ErrorDetails);
    }

    /// <summary>
    /// Starts the local clock before requesting title data, so serverDateTime is already advancing
    /// when UpdateTimer begins.
    /// </summary>
    void OnInitServerTimeSuccess(GetTimeResult result)
    {
        serverDateTime = result.Time;
        StartCoroutine(TimeUpdateCoroutine());
        RefreshTornementPlayFabData();
    }

    /// <summary>
    /// WaitForSecondsRealtime ignores Time.timeScale, so pausing the game does not stop this clock.
    /// </summary>
    IEnumerator TimeUpdateCoroutine()
    {
        while (true)
        {
            serverDateTime = serverDateTime.AddSeconds(1);
            yield return new WaitForSecondsRealtime(1.0f);
        }
    }

    void RefreshTornementPlayFabData()
    {
        GetTitleDataRequest getTitleDataRequest = new GetTitleDataRequest();
        getTitleDataRequest.Keys = new List<string>();
        getTitleDataRequest.Keys.Add(GameConstants.Values.playFabData_TornementStartTime);
        getTitleDataRequest.Keys.Add(GameConstants.Values.playFabData_TournementDayOfTheWeek);
        getTitleDataRequest.Keys.Add(GameConstants.Values.playFabData_tornementOnlineTimeInMinutes);
        PlayFabClientAPI.GetTitleData(getTitleDataRequest, OnRefreshTornementPlayFabDataSuccess, OnRefreshTornementPlayFabDataFail);
    }

    void OnRefreshTornementPlayFabDataSuccess(GetTitleDataResult result)
    {
        // Each indexer throws if its key is missing, and int.Parse throws on non-numeric text,
        // which stops the handler before UpdateTimer starts.
        tornementStartTime = result.Data[GameConstants.Values.playFabData_TornementStartTime];
        tournementDayOfTheWeek = int.Parse(result.Data[GameConstants.Values.playFabData_TournementDayOfTheWeek]);
        tornementOnlineTimeInMinutes = int.Parse(result.Data[GameConstants.Values.playFabData_tornementOnlineTimeInMinutes]);
        Debug.Log("<Color='red'>" + tournementDayOfTheWeek + "</Color>");

        //---if stoped object continue;
        if (this != null)
        {
            // Unity's overloaded comparison makes a destroyed component equal null, so the timer
            // starts only if this object still exists when the reply arrives.
            StartCoroutine(UpdateTimer());
        }
    }

    void OnRefreshTornementPlayFabDataFail(PlayFabError error)
    {
        Debug.Log(error.ErrorDetails);
    }

    void GetTheFirstAndLastPlayer()
    {
        GetLeaderboardRequest getLeaderboardRequest = new GetLeaderboardRequest();
        getLeaderboardRequest.MaxResultsCount = 2;
        getLeaderboardRequest.ProfileConstraints = new PlayerProfileViewConstraints();
        getLeaderboardRequest.ProfileConstraints.ShowAvatarUrl = true;
        getLeaderboardRequest.ProfileConstraints.ShowDisplayName = true;
        getLeaderboardRequest.StartPosition = 0;
        getLeaderboardRequest.StatisticName = GameConstants.Values.playFabStatisticName_TokenCollectors;
        PlayFabClientAPI.GetLeaderboard(getLeaderboardRequest, OnGetTheFirstAndLastPlayerSuccess, OnGetTheFirstAndLastPlayerFail);
    }

    void OnGetTheFirstAndLastPlayerFail(PlayFabError error)
    {
        Debug.Log(error);
        Debug.Log(error.Error);
        Debug.Log(error.ErrorMessage);
    }

    void OnGetTheFirstAndLastPlayerSuccess(GetLeaderboardResult result)
    {
        // Entry 0 fills the first panel and entry 1 the second; a missing entry shows the
        // localized "inexistant" word and hides its wins text.
        if (result.Leaderboard.Count > 0)
        {
            if (result.Leaderboard[0].Profile.AvatarUrl != null)
            {
                ImageLoader.Instance.LoadImageFromNet(result.Leaderboard[0].Profile.AvatarUrl, MainSceneReferenceManager.Instance.tornement_Player1Image_image);
            }
            else
            {
                MainSceneReferenceManager.Instance.tornement_Player1Image_image.sprite = MainSceneReferenceManager.Instance.defaultProfileImage;
            }

            MainSceneReferenceManager.Instance.tornement_Player1Name_txt.text = result.Leaderboard[0].DisplayName;
            // Adds "s" only when StatValue is above 1, so 1 and 0 both get the bare token word.
            MainSceneReferenceManager.Instance.tornement_Player1Wins_txt.text = LocalizationManager.Instance.GetWord("inTornement_tokenWon") + " " + result.Leaderboard[0].StatValue + " " + LocalizationManager.Instance.GetWord("token") + (result.Leaderboard[0].StatValue > 1 ? "s" : string.Empty);
        }
        else
        {
            MainSceneReferenceManager.Instance.tornement_Player1Name_txt.text = LocalizationManager.Instance.GetWord("inexistant");
            MainSceneReferenceManager.Instance.tornement_Player1Wins_txt.gameObject.SetActive(false);
        }

        if (result.Leaderboard.Count > 1)
        {
            if (result.Leaderboard[1].Profile.AvatarUrl != null)
            {
                ImageLoader.Instance.LoadImageFromNet(result.Leaderboard[1].Profile.AvatarUrl, MainSceneReferenceManager.Instance.tornement_Player2Image_image);
            }
            else
            {
                MainSceneReferenceManager.Instance.tornement_Player2Image_image.sprite = MainSceneReferenceManager.Instance.defaultProfileImage;
            }
            MainSceneReferenceManager.Instance.tornement_Player2Name_txt.text = result.Leaderboard[1].DisplayName;
            MainSceneReferenceManager.Instance.tornement_Player2Wins_txt.text = LocalizationManager.Instance.GetWord("inTornement_tokenWon") + " " + result.Leaderboard[1].StatValue + " "+ LocalizationManager.Instance.GetWord("token") + (result.Leaderboard[1].StatValue > 1 ? "s" : string.Empty);

        }
        else
        {
            MainSceneReferenceManager.Instance.tornement_Player2Name_txt.text = LocalizationManager.Instance.GetWord("inexistant");
            MainSceneReferenceManager.Instance.tornement_Player2Wins_txt.gameObject.SetActive(false);
        }

    }

    /// <summary>
    /// Requests one entry centered on the current player, so the reply holds the player's own
    /// position and token count.
    /// </summary>
    void GetMyRank()
    {
        GetLeaderboardAroundPlayerRequest getLeaderboardRequest = new GetLeaderboardAroundPlayerRequest();
        getLeaderboardRequest.MaxResultsCount = 1;
        getLeaderboardRequest.StatisticName = GameConstants.Values.playFabStatisticName_TokenCollectors;
        PlayFabClientAPI.GetLeaderboardAroundPlayer(getLeaderboardRequest, OnGetMyRankSuccess, OnGetMyRankFail);
    }

    void OnGetMyRankFail(PlayFabError error)
    {
        Debug.Log(error);
        // Without a rank the player is not one of the top two, so OnTournementWaitingTimeEnd goes on.
        myRank = int.MaxValue;
    }

    void OnGetMyRankSuccess(GetLeaderboardAroundPlayerResult result)
    {
        if (result.Leaderboard.Count > 0)
        {
            Debug.Log("Stats " + result.Leaderboard[0].StatValue);
            // Set before the panel null check below, so the waiting loop in
            // OnTournementWaitingTimeEnd is released even when the panel text is gone.
            myRank = result.Leaderboard[0].Position;
            if (MainSceneReferenceManager.Instance.tornement_Player3Name_txt == null)
                return;

            // The top two already appear in the leader panels, so the player panel is hidden for
            // them and shown to others only before the tournament starts.
            if (result.Leaderboard[0].Position == 0 || result.Leaderboard[0].Position == 1)
            {
                MainSceneReferenceManager.Instance.tornement_Player3Name_txt.transform.parent.gameObject.SetActive(false);
            }
            else
            {

                if (!isTournamentStarted)
                {
                    MainSceneReferenceManager.Instance.tornement_Player3Name_txt.transform.parent.gameObject.SetActive(true);
                }
            }

            if (AccountConnectionManager.Instance.playFabUser.AccountInfo.TitleInfo.AvatarUrl != null)
            {
                ImageLoader.Instance.LoadImageFromNet(AccountConnectionManager.Instance.playFabUser.AccountInfo.TitleInfo.AvatarUrl, MainSceneReferenceManager.Instance.tornement_Player3Image_image);
            }
            else
            {
                MainSceneReferenceManager.Instance.tornement_Player3Image_image.sprite = MainSceneReferenceManager.Instance.defaultProfileImage;
            }

            if(result.Leaderboard[0].StatValue == 0)
            {
                MainSceneReferenceManager.Instance.tornement_Player3Rank_txt.text = LocalizationManager.Instance.GetWord("rank") + " : ∞";
            }
            else
            {
                // Positions are zero-based, so position 4 is shown as rank 5.
                MainSceneReferenceManager.Instance.tornement_Player3Rank_txt.text = LocalizationManager.Instance.GetWord("rank") + " : " + (result.Leaderboard[0].Position+1);
            }
            MainSceneReferenceManager.Instance.tornement_Player3Name_txt.text = AccountConnectionManager.Instance.playFabUser.AccountInfo.TitleInfo.DisplayName;
            MainSceneReferenceManager.Instance.tornement_Player3Wins_txt.text = LocalizationManager.Instance.GetWord("inTornement_tokenWon") + " " + result.Leaderboard[0].StatValue + " " + LocalizationManager.Instance.GetWord("token") + (result.Leaderboard[0].StatValue > 1 ? "s" : string.Empty);
        }
        else
        {
            myRank = int.MaxValue;
        }
    }

    #endregion
}
