/*
 * Keeps one persistent instance that calls the PlayFab client API for the player's inventory, "TK"
 * balance, item purchases, currency grants, leaderboard statistics and title settings. Each
 * request returns at once, and its callback later writes the result into
 * AccountConnectionManager's playFabUser, into the public timing fields or into scene UI
 * singletons. Successful purchases and currency grants call GetOrRefreshUserInventory again, so
 * the shown balance follows the server; each refresh also re-reads title data. Match rewards and
 * statistics are sent only when the given match id equals MultiplayerGameManager's current one.
 */
using System.Collections.Generic;
using PlayFab;
using PlayFab.Internal;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class PlayFabInventoryManager : MonoBehaviour {

	/// <summary>
	/// Set by the first instance to wake; later copies destroy their own GameObject in Awake.
	/// </summary>
	public static PlayFabInventoryManager Instance;

	/// <summary>
	/// These four values are filled from title data strings in OnGetTitleDataSuccess and stay 0
	/// until the first successful response.
	/// </summary>
	public int chessGameMaxTime;
	public int challengeGameMaxTime;
	public int challengeTimePerTurn;
	public int chessChatDebug;

	public void Awake(){
		if (Instance==null){
			Instance = this;
		}else{
			Destroy(this.gameObject);
		}
		DontDestroyOnLoad(this);
	}

    /// <summary>
    /// Sends two independent requests, so the title data and inventory callbacks may arrive in
    /// either order.
    /// </summary>
    public void GetOrRefreshUserInventory(){
        GetTitleData();
        GetUserInventoryRequest request = new GetUserInventoryRequest();
        PlayFabClientAPI.GetUserInventory(request, OnGetUserInventoryResult, OnGetUserInventoryResultError);
    }

    void OnGetUserInventoryResult(GetUserInventoryResult result){
        Debug.Log("User Inventory Data Arrived");
        // Replaces the cached balance dictionary and item list wholesale with the server's copy.
        AccountConnectionManager.Instance.playFabUser.userVirtualCurrency = result.VirtualCurrency;
		AccountConnectionManager.Instance.playFabUser.userInventoryItems= result.Inventory;
        // Only one UI target is updated: the main scene's top bar if that scene is loaded,
        // otherwise the multiplayer token label when a game manager exists.
        if (MainSceneManager.Instance != null)
        {
            MainSceneManager.Instance.InitTopUi();
        }
        else
        {
            if(MultiplayerGameManager.Instance!=null)
            {
				// Requires a "TK" entry in the balance dictionary, since the indexer throws
				// KeyNotFoundException without it.
				MultiplayerGameSceneReference.Instance.clientTokenNbr_txt.text= AccountConnectionManager.Instance.playFabUser.userVirtualCurrency["TK"].ToString();
            }
        }
    }

    void OnGetUserInventoryResultError(PlayFabError error){
        Debug.Log(error);
    }

    public void PurchaseShowKingPowerUp(int price)
    {
		// The item id is built from the price, so a price of 20 asks for "ShowKingPowerUp_20" at
		// 20 "TK"; the catalog must hold that exact id and price.
		string itemId= "ShowKingPowerUp_" + price;
		PurchaseItemRequest request = new PurchaseItemRequest(){
			CatalogVersion = "1",
			ItemId = itemId,
			Price = price,
			VirtualCurrency = "TK"
		};
		PlayFabClientAPI.PurchaseItem(request, OnPurchaseShowKingPowerUpSuccess, OnPurchaseShowKingPowerUpFail);
		Debug.Log("Trying to buy a PowerUp");
	}

    void OnPurchaseShowKingPowerUpFail(PlayFabError error){
        Debug.Log("PowerUp purchase fail : " + error);
		// Every failure is shown as a lack of tokens, whatever the error, and the show-king button
		// is then disabled.
		if (NotificationManager.Instance != null)
		{
			NotificationManager.Instance.ShowNotification (LocalizationManager.Instance.GetWord ("inGame_NoEnoughtToken"));
			if(MultiplayerGameSceneReference.Instance!=null)
			{
				MultiplayerGameSceneReference.Instance.showKing_Btn.interactable = false;
			}
		}
    }
    void OnPurchaseShowKingPowerUpSuccess(PurchaseItemResult obj){
        Debug.Log("PowerUp purchased");
		// The game manager is told first; the balance refresh follows as separate requests.
		MultiplayerGameManager.Instance.OnPowerUpPurshaced();
		GetOrRefreshUserInventory();
    }

    public void AddVirtualCurrencyToUser(string matchId,int TokenNumber){
        // Grants nothing and only logs when the id is not the current match.
        if (matchId != MultiplayerGameManager.Instance.matchId)
        {
            Debug.Log("no token for you for some reason -_-");
            return;
        }
        AddUserVirtualCurrencyRequest request = new AddUserVirtualCurrencyRequest(){
            VirtualCurrency = "TK",
            Amount = TokenNumber
        };
        PlayFabClientAPI.AddUserVirtualCurrency(request, OnAddVirtualCurrencyToUserSuccess, AddVirtualCurrencyToUserFail);
    }

	void OnAddVirtualCurrencyToUserSuccess(ModifyUserVirtualCurrencyResult obj){
        Debug.Log("you got your money gg.");
        GetOrRefreshUserInventory();
    }

    void AddVirtualCurrencyToUserFail(PlayFabError error){
        Debug.Log(error);
    }

	public void UpdatePlayerStatisticInLeaderBoard_winNbr(string matchId)
	{
		if (matchId != MultiplayerGameManager.Instance.matchId)
		{
			Debug.Log("no token for you for some reason -_-");
			return;
		}
		StatisticUpdate statistic = new StatisticUpdate();
		statistic.StatisticName = GameConstants.Values.playFabStatisticName_WinsLeaderBoard;
		statistic.Value = 1; // +1 wins

		UpdatePlayerStatisticsRequest request = new UpdatePlayerStatisticsRequest();
		request.Statistics = new List<StatisticUpdate>();
		request.Statistics.Add(statistic);

		// Sends one statistic update per call.
		PlayFabClientAPI.UpdatePlayerStatistics(request,
			delegate (UpdatePlayerStatisticsResult result)
			{
				Debug.Log("Complete");
			},
			delegate (PlayFabError error)
			{
				Debug.Log(error.GenerateErrorReport());
			}
		);

	}

	public void UpdatePlayerStatisticInLeaderBoard_tokenColected(string matchId,int value)
	{
		if (matchId != MultiplayerGameManager.Instance.matchId)
		{
			Debug.Log("no token for you for some reason -_-");
			return;
		}
		StatisticUpdate statistic = new StatisticUpdate();
		statistic.StatisticName = GameConstants.Values.playFabStatisticName_TokenCollectors;
		statistic.Value = value;

		UpdatePlayerStatisticsRequest request = new UpdatePlayerStatisticsRequest();
		request.Statistics = new List<StatisticUpdate>();
		request.Statistics.Add(statistic);

		PlayFabClientAPI.UpdatePlayerStatistics(request,
			delegate (UpdatePlayerStatisticsResult result)
			{
				Debug.Log("Complete updating stats");
			},
			delegate (PlayFabError error)
			{
				Debug.Log(error.GenerateErrorReport());
			}
		);

	}
	public void GetTitleData()
	{
		GetTitleDataRequest request = new GetTitleDataRequest();
		PlayFabClientAPI.GetTitleData(request, OnGetTitleDataSuccess, OnGetTitleDataFail);
	}

	/// <summary>
	/// int.Parse throws on a missing key or a non-numeric value, and the fields are set in order,
	/// so if "ChallengeGameMaxTime" is missing, chessGameMaxTime already holds the new value and
	/// the later three keep their old ones.
	/// </summary>
	void OnGetTitleDataSuccess(GetTitleDataResult result)
	{

        chessGameMaxTime =int.Parse(result.Data[GameConstants.Values.playFabData_ChessGameMaxTime]);
        challengeGameMaxTime = int.Parse(result.Data["ChallengeGameMaxTime"]);
        challengeTimePerTurn = int.Parse(result.Data["ChallengeTimePerTurnInSecond"]);
		chessChatDebug = int.Parse(result.Data["chessChatDebug"]);

	}

	void OnGetTitleDataFail(PlayFabError error)
	{
		Debug.Log(error);
	}

	public void PurchaseSellToken(int price)
	{
		// For the default sell amount of 500 this asks for "Sell_500_Token_Pack", priced at 500
		// "TK".
		string itemId = "Sell_" + price + "_Token_Pack";
		PurchaseItemRequest request = new PurchaseItemRequest()
		{
			CatalogVersion = "1",
			ItemId = itemId,
			Price = price,
			VirtualCurrency = "TK"
		};
		PlayFabClientAPI.PurchaseItem(request, OnPurchaseSellTokenSuccess, OnPurchaseSellTokenFail);
		Debug.Log("Trying to buy a SellToken item");
	}

	void OnPurchaseSellTokenFail(PlayFabError error)
	{
		Debug.Log("PowerUp SellToken fail : " + error);
		// Besides the token notice, this also hides the main-scene loading overlay that
		// TokenSellManager shows while saving payout details.
		if (NotificationManager.Instance != null)
		{
			NotificationManager.Instance.ShowNotification(LocalizationManager.Instance.GetWord("inGame_NoEnoughtToken"));
			if (MultiplayerGameSceneReference.Instance != null)
			{
				MultiplayerGameSceneReference.Instance.showKing_Btn.interactable = false;
			}
			if (MainSceneReferenceManager.Instance != null)
			{
				MainSceneReferenceManager.Instance.LoadingUi.Hide(false);
			}
		}
	}
	void OnPurchaseSellTokenSuccess(PurchaseItemResult obj)
	{
		Debug.Log("SellToken purchased");
		// TokenSellManager records the sell request in Firebase before the balance is refreshed.
		TokenSellManager.Instance.OnTokenConsumedSuccessfully();
		GetOrRefreshUserInventory();
	}

}
