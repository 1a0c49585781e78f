// Stand-in for PlayFab's client SDK (PlayFab): PlayFabClientAPI, the client calls the game makes. Each is
// answered on the frame loop, in the order of the calls, by the in-memory title server (PlayFab.Internal);
// every call but the sign-ins needs a signed-in session.
using System;
using System.Collections.Generic;
using PlayFab.ClientModels;
using PlayFab.Internal;

namespace PlayFab
{
    /// <summary>
    /// The extraHeaders argument of every call in this class is dropped and never handed to
    /// PlayFabBackend.Answer, so headers a caller supplies have no effect in this stub, unlike
    /// PlayFab's SDK, which adds them to the HTTP request it sends for the call.
    /// </summary>
    public static class PlayFabClientAPI
    {
        public static void LoginWithPlayFab(LoginWithPlayFabRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback,
            object customData = null, Dictionary<string, string> extraHeaders = null) =>
            PlayFabBackend.Answer(nameof(LoginWithPlayFab), request, resultCallback, errorCallback, customData, false, _ => PlayFabBackend.LoginWithPlayFab(request));

        public static void RegisterPlayFabUser(RegisterPlayFabUserRequest request, Action<RegisterPlayFabUserResult> resultCallback, Action<PlayFabError> errorCallback,
            object customData = null, Dictionary<string, string> extraHeaders = null) =>
            PlayFabBackend.Answer(nameof(RegisterPlayFabUser), request, resultCallback, errorCallback, customData, false, _ => PlayFabBackend.RegisterPlayFabUser(request));

        public static void LoginWithFacebook(LoginWithFacebookRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback,
            object customData = null, Dictionary<string, string> extraHeaders = null) =>
            PlayFabBackend.Answer(nameof(LoginWithFacebook), request, resultCallback, errorCallback, customData, false, _ => PlayFabBackend.LoginWithFacebook(request));

        public static void LoginWithGoogleAccount(LoginWithGoogleAccountRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback,
            object customData = null, Dictionary<string, string> extraHeaders = null) =>
            PlayFabBackend.Answer(nameof(LoginWithGoogleAccount), request, resultCallback, errorCallback, customData, false, _ => PlayFabBackend.LoginWithGoogleAccount(request));

        public static void GetPhotonAuthenticationToken(GetPhotonAuthenticationTokenRequest request, Action<GetPhotonAuthenticationTokenResult> resultCallback, Action<PlayFabError> errorCallback,
            object customData = null, Dictionary<string, string> extraHeaders = null) =>
            PlayFabBackend.Answer(nameof(GetPhotonAuthenticationToken), request, resultCallback, errorCallback, customData, true, caller => PlayFabBackend.GetPhotonAuthenticationToken(caller, request));

        public static void GetAccountInfo(GetAccountInfoRequest request, Action<GetAccountInfoResult> resultCallback, Action<PlayFabError> errorCallback,
            object customData = null, Dictionary<string, string> extraHeaders = null) =>
            PlayFabBackend.Answer(nameof(GetAccountInfo), request, resultCallback, errorCallback, customData, true, caller => PlayFabBackend.GetAccountInfo(caller, request));

        public static void AddUsernamePassword(AddUsernamePasswordRequest request, Action<AddUsernamePasswordResult> resultCallback, Action<PlayFabError> errorCallback,
            object customData = null, Dictionary<string, string> extraHeaders = null) =>
            PlayFabBackend.Answer(nameof(AddUsernamePassword), request, resultCallback, errorCallback, customData, true, caller => PlayFabBackend.AddUsernamePassword(caller, request));

        public static void UpdateUserTitleDisplayName(UpdateUserTitleDisplayNameRequest request, Action<UpdateUserTitleDisplayNameResult> resultCallback, Action<PlayFabError> errorCallback,
            object customData = null, Dictionary<string, string> extraHeaders = null) =>
            PlayFabBackend.Answer(nameof(UpdateUserTitleDisplayName), request, resultCallback, errorCallback, customData, true, caller => PlayFabBackend.UpdateUserTitleDisplayName(caller, request));

        public static void UpdateAvatarUrl(UpdateAvatarUrlRequest request, Action<EmptyResult> resultCallback, Action<PlayFabError> errorCallback,
            object customData = null, Dictionary<string, string> extraHeaders = null) =>
            PlayFabBackend.Answer(nameof(UpdateAvatarUrl), request, resultCallback, errorCallback, customData, true, caller => PlayFabBackend.UpdateAvatarUrl(caller, request));

        public static void GetTitleData(GetTitleDataRequest request, Action<GetTitleDataResult> resultCallback, Action<PlayFabError> errorCallback,
            object customData = null, Dictionary<string, string> extraHeaders = null) =>
            PlayFabBackend.Answer(nameof(GetTitleData), request, resultCallback, errorCallback, customData, true, _ => PlayFabBackend.GetTitleData(request));

        public static void GetTime(GetTimeRequest request, Action<GetTimeResult> resultCallback, Action<PlayFabError> errorCallback,
            object customData = null, Dictionary<string, string> extraHeaders = null) =>
            PlayFabBackend.Answer(nameof(GetTime), request, resultCallback, errorCallback, customData, true, _ => PlayFabBackend.GetTime());

        public static void GetUserData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback,
            object customData = null, Dictionary<string, string> extraHeaders = null) =>
            PlayFabBackend.Answer(nameof(GetUserData), request, resultCallback, errorCallback, customData, true, caller => PlayFabBackend.GetUserData(caller, request));

        public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback, Action<PlayFabError> errorCallback,
            object customData = null, Dictionary<string, string> extraHeaders = null) =>
            PlayFabBackend.Answer(nameof(UpdateUserData), request, resultCallback, errorCallback, customData, true, caller => PlayFabBackend.UpdateUserData(caller, request));

        public static void GetUserInventory(GetUserInventoryRequest request, Action<GetUserInventoryResult> resultCallback, Action<PlayFabError> errorCallback,
            object customData = null, Dictionary<string, string> extraHeaders = null) =>
            PlayFabBackend.Answer(nameof(GetUserInventory), request, resultCallback, errorCallback, customData, true, caller => PlayFabBackend.GetUserInventory(caller));

        public static void PurchaseItem(PurchaseItemRequest request, Action<PurchaseItemResult> resultCallback, Action<PlayFabError> errorCallback,
            object customData = null, Dictionary<string, string> extraHeaders = null) =>
            PlayFabBackend.Answer(nameof(PurchaseItem), request, resultCallback, errorCallback, customData, true, caller => PlayFabBackend.PurchaseItem(caller, request));

        public static void AddUserVirtualCurrency(AddUserVirtualCurrencyRequest request, Action<ModifyUserVirtualCurrencyResult> resultCallback, Action<PlayFabError> errorCallback,
            object customData = null, Dictionary<string, string> extraHeaders = null) =>
            PlayFabBackend.Answer(nameof(AddUserVirtualCurrency), request, resultCallback, errorCallback, customData, true, caller => PlayFabBackend.AddUserVirtualCurrency(caller, request));

        public static void GetStoreItems(GetStoreItemsRequest request, Action<GetStoreItemsResult> resultCallback, Action<PlayFabError> errorCallback,
            object customData = null, Dictionary<string, string> extraHeaders = null) =>
            PlayFabBackend.Answer(nameof(GetStoreItems), request, resultCallback, errorCallback, customData, true, _ => PlayFabBackend.GetStoreItems(request));

        public static void ValidateGooglePlayPurchase(ValidateGooglePlayPurchaseRequest request, Action<ValidateGooglePlayPurchaseResult> resultCallback, Action<PlayFabError> errorCallback,
            object customData = null, Dictionary<string, string> extraHeaders = null) =>
            PlayFabBackend.Answer(nameof(ValidateGooglePlayPurchase), request, resultCallback, errorCallback, customData, true, caller => PlayFabBackend.ValidateGooglePlayPurchase(caller, request));

        public static void UpdatePlayerStatistics(UpdatePlayerStatisticsRequest request, Action<UpdatePlayerStatisticsResult> resultCallback, Action<PlayFabError> errorCallback,
            object customData = null, Dictionary<string, string> extraHeaders = null) =>
            PlayFabBackend.Answer(nameof(UpdatePlayerStatistics), request, resultCallback, errorCallback, customData, true, caller => PlayFabBackend.UpdatePlayerStatistics(caller, request));

        public static void GetLeaderboard(GetLeaderboardRequest request, Action<GetLeaderboardResult> resultCallback, Action<PlayFabError> errorCallback,
            object customData = null, Dictionary<string, string> extraHeaders = null) =>
            PlayFabBackend.Answer(nameof(GetLeaderboard), request, resultCallback, errorCallback, customData, true, _ => PlayFabBackend.GetLeaderboard(request));

        public static void GetLeaderboardAroundPlayer(GetLeaderboardAroundPlayerRequest request, Action<GetLeaderboardAroundPlayerResult> resultCallback, Action<PlayFabError> errorCallback,
            object customData = null, Dictionary<string, string> extraHeaders = null) =>
            PlayFabBackend.Answer(nameof(GetLeaderboardAroundPlayer), request, resultCallback, errorCallback, customData, true, caller => PlayFabBackend.GetLeaderboardAroundPlayer(caller, request));
    }
}
