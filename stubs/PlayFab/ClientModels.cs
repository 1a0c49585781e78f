// Stand-in for PlayFab's client SDK (PlayFab, PlayFab.ClientModels): the request and result models of the
// client calls the game makes, with the members it sets and reads, and their common base classes.
using System;
using System.Collections.Generic;

namespace PlayFab
{
    public class PlayFabRequestCommon { }

    public class PlayFabResultCommon
    {
        public PlayFabRequestCommon Request;
        public object CustomData;
    }
}

namespace PlayFab.ClientModels
{
    public class EmptyResult : PlayFabResultCommon { }

    #region Sign-in

    public class GetPlayerCombinedInfoRequestParams
    {
        public bool GetTitleData;
        public bool GetUserAccountInfo;
    }

    public class LoginWithPlayFabRequest : PlayFabRequestCommon
    {
        public string TitleId;
        public string Username;
        public string Password;
    }

    public class LoginWithFacebookRequest : PlayFabRequestCommon
    {
        public string TitleId;
        public string AccessToken;
        public bool? CreateAccount;
    }

    public class LoginWithGoogleAccountRequest : PlayFabRequestCommon
    {
        public string TitleId;
        public string ServerAuthCode;
        public bool? CreateAccount;
        public GetPlayerCombinedInfoRequestParams InfoRequestParameters;
    }

    /// <summary>
    /// Has no SessionTicket or InfoResultPayload, which PlayFab's LoginResult carries, so the title
    /// data or account info asked for through InfoRequestParameters never comes back with a
    /// sign-in.
    /// </summary>
    public class LoginResult : PlayFabResultCommon
    {
        public string PlayFabId;
        public bool NewlyCreated;
    }

    public class RegisterPlayFabUserRequest : PlayFabRequestCommon
    {
        public string TitleId;
        public string DisplayName;
        public string Username;
        public string Password;
        public string Email;
        public bool? RequireBothUsernameAndEmail;
    }

    public class RegisterPlayFabUserResult : PlayFabResultCommon
    {
        public string PlayFabId;
        public string Username;
    }

    public class GetPhotonAuthenticationTokenRequest : PlayFabRequestCommon
    {
        public string PhotonApplicationId;
    }

    public class GetPhotonAuthenticationTokenResult : PlayFabResultCommon
    {
        public string PhotonCustomAuthenticationToken;
    }

    #endregion

    #region Account

    public class GetAccountInfoRequest : PlayFabRequestCommon
    {
        public string PlayFabId;
    }

    public class GetAccountInfoResult : PlayFabResultCommon
    {
        public UserAccountInfo AccountInfo;
    }

    public class UserAccountInfo
    {
        public string PlayFabId;
        public string Username;
        public DateTime Created;
        public UserTitleInfo TitleInfo;
        public UserPrivateAccountInfo PrivateInfo;
    }

    public class UserTitleInfo
    {
        public string DisplayName;
        public string AvatarUrl;
        public DateTime Created;
    }

    public class UserPrivateAccountInfo
    {
        public string Email;
    }

    public class AddUsernamePasswordRequest : PlayFabRequestCommon
    {
        public string Username;
        public string Email;
        public string Password;
    }

    public class AddUsernamePasswordResult : PlayFabResultCommon
    {
        public string Username;
    }

    public class UpdateUserTitleDisplayNameRequest : PlayFabRequestCommon
    {
        public string DisplayName;
    }

    public class UpdateUserTitleDisplayNameResult : PlayFabResultCommon
    {
        public string DisplayName;
    }

    public class UpdateAvatarUrlRequest : PlayFabRequestCommon
    {
        public string ImageUrl;
    }

    #endregion

    #region Title data, time and user data

    public class GetTitleDataRequest : PlayFabRequestCommon
    {
        public List<string> Keys;
    }

    public class GetTitleDataResult : PlayFabResultCommon
    {
        public Dictionary<string, string> Data;
    }

    public class GetTimeRequest : PlayFabRequestCommon { }

    public class GetTimeResult : PlayFabResultCommon
    {
        /// <summary>UTC.</summary>
        public DateTime Time;
    }

    public enum UserDataPermission
    {
        Private,
        Public
    }

    public class UserDataRecord
    {
        public string Value;
        public UserDataPermission? Permission;
    }

    public class GetUserDataRequest : PlayFabRequestCommon
    {
        public List<string> Keys;
        public string PlayFabId;
    }

    public class GetUserDataResult : PlayFabResultCommon
    {
        public Dictionary<string, UserDataRecord> Data;
    }

    public class UpdateUserDataRequest : PlayFabRequestCommon
    {
        public Dictionary<string, string> Data;
        public UserDataPermission? Permission;
    }

    public class UpdateUserDataResult : PlayFabResultCommon { }

    #endregion

    #region Economy

    public class ItemInstance
    {
        public string ItemId;
        public string CatalogVersion;
    }

    public class GetUserInventoryRequest : PlayFabRequestCommon { }

    public class GetUserInventoryResult : PlayFabResultCommon
    {
        public List<ItemInstance> Inventory;
        public Dictionary<string, int> VirtualCurrency;
    }

    public class PurchaseItemRequest : PlayFabRequestCommon
    {
        public string CatalogVersion;
        public string ItemId;
        public int Price;
        public string VirtualCurrency;
    }

    /// <summary>
    /// Empty in this stub; PlayFab's PurchaseItemResult lists the granted item instances in Items,
    /// so here the buyer has to read the inventory to see what was granted.
    /// </summary>
    public class PurchaseItemResult : PlayFabResultCommon { }

    public class AddUserVirtualCurrencyRequest : PlayFabRequestCommon
    {
        public string VirtualCurrency;
        public int Amount;
    }

    /// <summary>
    /// Gives only the currency code; PlayFab's result also carries the new Balance and the
    /// BalanceChange, so here the balance has to be read again through the inventory call.
    /// </summary>
    public class ModifyUserVirtualCurrencyResult : PlayFabResultCommon
    {
        public string VirtualCurrency;
    }

    public class GetStoreItemsRequest : PlayFabRequestCommon
    {
        public string CatalogVersion;
        public string StoreId;
    }

    public class GetStoreItemsResult : PlayFabResultCommon
    {
        public string StoreId;
        public string CatalogVersion;
        public List<StoreItem> Store;
        public StoreMarketingModel MarketingData;
    }

    public class StoreItem
    {
        public string ItemId;
        /// <summary>"RM" is real money in cents.</summary>
        public Dictionary<string, uint> VirtualCurrencyPrices;
        public object CustomData;
    }

    public class StoreMarketingModel
    {
        public string DisplayName;
    }

    public class ValidateGooglePlayPurchaseRequest : PlayFabRequestCommon
    {
        public string CurrencyCode;
        public uint? PurchasePrice;
        public string ReceiptJson;
        public string Signature;
    }

    public class ValidateGooglePlayPurchaseResult : PlayFabResultCommon { }

    #endregion

    #region Statistics and leaderboards

    public class StatisticUpdate
    {
        public string StatisticName;
        public int Value;
    }

    public class UpdatePlayerStatisticsRequest : PlayFabRequestCommon
    {
        public List<StatisticUpdate> Statistics;
    }

    public class UpdatePlayerStatisticsResult : PlayFabResultCommon { }

    public class PlayerProfileViewConstraints
    {
        public bool ShowAvatarUrl;
        public bool ShowDisplayName;
    }

    public class PlayerProfileModel
    {
        public string DisplayName;
        public string AvatarUrl;
    }

    public class PlayerLeaderboardEntry
    {
        public string PlayFabId;
        public string DisplayName;
        public int Position;
        public int StatValue;
        public PlayerProfileModel Profile;
    }

    public class GetLeaderboardRequest : PlayFabRequestCommon
    {
        public string StatisticName;
        public int StartPosition;
        public int? MaxResultsCount;
        public PlayerProfileViewConstraints ProfileConstraints;
    }

    public class GetLeaderboardResult : PlayFabResultCommon
    {
        public List<PlayerLeaderboardEntry> Leaderboard;
    }

    public class GetLeaderboardAroundPlayerRequest : PlayFabRequestCommon
    {
        public string StatisticName;
        public string PlayFabId;
        public int? MaxResultsCount;
        public PlayerProfileViewConstraints ProfileConstraints;
    }

    public class GetLeaderboardAroundPlayerResult : PlayFabResultCommon
    {
        public List<PlayerLeaderboardEntry> Leaderboard;
    }

    #endregion
}
