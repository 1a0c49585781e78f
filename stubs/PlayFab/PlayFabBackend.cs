// Stand-in for PlayFab's client SDK (PlayFab.Internal): the title's server, in memory for the process --
// accounts, the signed-in session, currencies, inventories, user data, statistics, title data, catalog and
// stores -- seeded from stubs-data/playfab.json and put back to it on Engine.Reset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.Purchasing;

namespace PlayFab.Internal
{
    internal sealed class Account
    {
        public string PlayFabId;
        public string Username;
        public string Email;
        public string Password;
        public string DisplayName;
        public string AvatarUrl;
        public string FacebookId;
        public string GoogleId;
        public DateTime Created;
        public readonly Dictionary<string, int> Currency = new Dictionary<string, int>();
        public readonly List<ItemInstance> Inventory = new List<ItemInstance>();
        public readonly Dictionary<string, UserDataRecord> Data = new Dictionary<string, UserDataRecord>();
        public readonly Dictionary<string, int> Statistics = new Dictionary<string, int>();
    }

    internal sealed class PlayFabFailure : Exception
    {
        public readonly PlayFabErrorCode Code;
        public readonly Dictionary<string, List<string>> Details;

        public PlayFabFailure(PlayFabErrorCode code, string message, Dictionary<string, List<string>> details) : base(message)
        {
            Code = code;
            Details = details;
        }
    }

    #region Data file

    internal sealed class TitleFile
    {
        public string TitleId;
        public string PrimaryCatalogVersion = "1";
        public Dictionary<string, string> TitleData = new Dictionary<string, string>();
        public Dictionary<string, int> StartingVirtualCurrency = new Dictionary<string, int>();
        public Dictionary<string, string> StatisticAggregation = new Dictionary<string, string>();
        public Dictionary<string, List<CatalogEntry>> Catalogs = new Dictionary<string, List<CatalogEntry>>();
        public List<StoreEntry> Stores = new List<StoreEntry>();
        public List<SeedPlayer> Players = new List<SeedPlayer>();
    }

    internal sealed class CatalogEntry
    {
        public string ItemId;
        public string CustomData;
        public Dictionary<string, uint> VirtualCurrencyPrices = new Dictionary<string, uint>();
        public Dictionary<string, int> BundledVirtualCurrencies = new Dictionary<string, int>();
    }

    internal sealed class StoreEntry
    {
        public string StoreId;
        public string CatalogVersion;
        public StoreMarketingModel MarketingData;
        public List<string> Items = new List<string>();
    }

    internal sealed class SeedPlayer
    {
        public string PlayFabId;
        public string Username;
        public string Password;
        public string Email;
        public string DisplayName;
        public string AvatarUrl;
        public string FacebookId;
        public string GoogleId;
        public Dictionary<string, int> VirtualCurrency = new Dictionary<string, int>();
        public Dictionary<string, int> Statistics = new Dictionary<string, int>();
    }

    #endregion

    internal static class PlayFabBackend
    {
        private static readonly byte[] photonKey = RandomNumberGenerator.GetBytes(32);
        private static readonly List<Account> accounts = new List<Account>();
        private static readonly HashSet<string> usedPurchaseTokens = new HashSet<string>();
        private static readonly Dictionary<PlayFabErrorCode, string> messages = new Dictionary<PlayFabErrorCode, string>
        {
            [PlayFabErrorCode.InvalidParams] = "Invalid input parameters",
            [PlayFabErrorCode.InvalidTitleId] = "Invalid title id",
            [PlayFabErrorCode.NotAuthenticated] = "Must be logged in to call this method",
            [PlayFabErrorCode.AccountNotFound] = "Account not found",
            [PlayFabErrorCode.InvalidUsernameOrPassword] = "Invalid username or password",
            [PlayFabErrorCode.UsernameNotAvailable] = "Username not available",
            [PlayFabErrorCode.EmailAddressNotAvailable] = "Email address not available",
            [PlayFabErrorCode.InvalidFacebookToken] = "Invalid Facebook token",
            [PlayFabErrorCode.InvalidGoogleToken] = "Invalid Google token",
            [PlayFabErrorCode.ItemNotFound] = "Item not found",
            [PlayFabErrorCode.WrongPrice] = "Wrong price",
            [PlayFabErrorCode.InsufficientFunds] = "Insufficient funds",
            [PlayFabErrorCode.InvalidVirtualCurrency] = "Invalid virtual currency",
            [PlayFabErrorCode.StoreNotFound] = "Store not found",
            [PlayFabErrorCode.InvalidReceipt] = "Invalid receipt",
            [PlayFabErrorCode.ReceiptAlreadyUsed] = "Receipt already used",
            [PlayFabErrorCode.ServiceUnavailable] = "Service unavailable",
        };

        private static TitleFile title;
        private static System.Random random;

        internal static string ClientTitleId;
        internal static DateTime? ServerTime;
        internal static readonly HashSet<string> Unreachable = new HashSet<string>();
        internal static string SessionPlayFabId { get; private set; }

        static PlayFabBackend()
        {
            Engine.OnReset(Reset);
            Reset();
        }

        private static void Reset()
        {
            string path = Path.Combine(AppContext.BaseDirectory, "stubs-data", "playfab.json");
            title = JsonConvert.DeserializeObject<TitleFile>(File.ReadAllText(path));
            accounts.Clear();
            usedPurchaseTokens.Clear();
            // Seeded with a fixed number, so after each reset the accounts created afterwards get
            // the same PlayFabIds in the same order, where PlayFab assigns ids on its service.
            random = new System.Random(1);
            SessionPlayFabId = null;
            ClientTitleId = title.TitleId;
            ServerTime = null;
            Unreachable.Clear();
            foreach (SeedPlayer p in title.Players)
            {
                Account a = NewAccount(p.PlayFabId);
                a.Username = p.Username;
                a.Password = p.Password;
                a.Email = p.Email;
                a.DisplayName = p.DisplayName;
                a.AvatarUrl = p.AvatarUrl;
                a.FacebookId = p.FacebookId;
                a.GoogleId = p.GoogleId;
                foreach (var c in p.VirtualCurrency) a.Currency[c.Key] = c.Value;
                foreach (var s in p.Statistics) a.Statistics[s.Key] = s.Value;
            }
        }

        /// <summary>
        /// PlayFab's GetTime reports the service's own clock; here ServerTime, when set, pins every
        /// answer and every new account's Created time, a Local value being converted to UTC and
        /// any other kind taken as UTC unchanged.
        /// </summary>
        internal static DateTime Now
        {
            get
            {
                if (!ServerTime.HasValue) return DateTime.UtcNow;
                DateTime t = ServerTime.Value;
                return t.Kind == DateTimeKind.Local ? t.ToUniversalTime() : DateTime.SpecifyKind(t, DateTimeKind.Utc);
            }
        }

        /// <summary>
        /// Answers a call on the frame loop, in the order of the calls. The session is the one signed in
        /// when the call was made; the work itself is done when the answer is due.
        /// </summary>
        internal static void Answer<TRequest, TResult>(string api, TRequest request, Action<TResult> onSuccess,
            Action<PlayFabError> onError, object customData, bool needsSession, Func<Account, TResult> handle)
            where TRequest : PlayFabRequestCommon where TResult : PlayFabResultCommon
        {
            string callerId = SessionPlayFabId;
            Engine.Post(() =>
            {
                TResult result = null;
                PlayFabFailure failure = null;
                try
                {
                    if (Unreachable.Contains(api)) throw Fail(PlayFabErrorCode.ServiceUnavailable);
                    if (request == null) throw Invalid("Request", "The request is required.");
                    Account caller = needsSession ? Find(callerId) : null;
                    if (needsSession && caller == null) throw Fail(PlayFabErrorCode.NotAuthenticated);
                    result = handle(caller);
                }
                catch (PlayFabFailure f)
                {
                    failure = f;
                }
                if (failure == null)
                {
                    result.Request = request;
                    result.CustomData = customData;
                    onSuccess?.Invoke(result);
                    return;
                }
                bool unauthorized = failure.Code == PlayFabErrorCode.NotAuthenticated, down = failure.Code == PlayFabErrorCode.ServiceUnavailable;
                var error = new PlayFabError
                {
                    ApiEndpoint = "/Client/" + api,
                    HttpCode = unauthorized ? 401 : down ? 503 : 400,
                    HttpStatus = unauthorized ? "Unauthorized" : down ? "ServiceUnavailable" : "BadRequest",
                    Error = failure.Code,
                    ErrorMessage = failure.Message,
                    ErrorDetails = failure.Details,
                    CustomData = customData
                };
                if (onError != null) onError(error);
                else Debug.Log(error);
            });
        }

        #region Helpers

        internal static PlayFabFailure Fail(PlayFabErrorCode code, Dictionary<string, List<string>> details = null) =>
            new PlayFabFailure(code, messages[code], details);

        private static PlayFabFailure Invalid(string field, string message) =>
            Fail(PlayFabErrorCode.InvalidParams, new Dictionary<string, List<string>> { [field] = new List<string> { message } });

        private static void Check(ref Dictionary<string, List<string>> details, bool ok, string field, string message)
        {
            if (ok) return;
            details = details ?? new Dictionary<string, List<string>>();
            if (!details.TryGetValue(field, out List<string> list)) details[field] = list = new List<string>();
            list.Add(message);
        }

        private static void ThrowIfInvalid(Dictionary<string, List<string>> details)
        {
            if (details != null) throw Fail(PlayFabErrorCode.InvalidParams, details);
        }

        private static void CheckUsername(ref Dictionary<string, List<string>> details, string username) =>
            Check(ref details, username != null && username.Length >= 3 && username.Length <= 20, "Username", "Username must be between 3 and 20 characters.");

        private static void CheckPassword(ref Dictionary<string, List<string>> details, string password) =>
            Check(ref details, password != null && password.Length >= 6 && password.Length <= 100, "Password", "Password must be between 6 and 100 characters.");

        private static void CheckEmail(ref Dictionary<string, List<string>> details, string email)
        {
            int at = email?.IndexOf('@') ?? -1;
            bool ok = at > 0 && email.IndexOf('.', at) > at + 1 && !email.EndsWith(".") && !email.Contains(" ");
            Check(ref details, ok, "Email", "Email address is not valid.");
        }

        private static void CheckDisplayName(ref Dictionary<string, List<string>> details, string name) =>
            Check(ref details, name != null && name.Length >= 3 && name.Length <= 25, "DisplayName", "DisplayName must be between 3 and 25 characters.");

        private static void CheckTitle(string titleId)
        {
            if (!string.IsNullOrEmpty(titleId) && titleId != title.TitleId) throw Fail(PlayFabErrorCode.InvalidTitleId);
        }

        private static bool Same(string a, string b) => a != null && b != null && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        internal static Account Find(string playFabId) => playFabId == null ? null : accounts.FirstOrDefault(a => a.PlayFabId == playFabId);

        private static Account Target(Account caller, string playFabId) =>
            string.IsNullOrEmpty(playFabId) ? caller : Find(playFabId) ?? throw Fail(PlayFabErrorCode.AccountNotFound);

        private static string NewHexId()
        {
            var bytes = new byte[8];
            random.NextBytes(bytes);
            return Convert.ToHexString(bytes);
        }

        private static Account NewAccount(string playFabId = null)
        {
            while (playFabId == null || Find(playFabId) != null) playFabId = NewHexId();
            var a = new Account { PlayFabId = playFabId, Created = Now };
            foreach (var c in title.StartingVirtualCurrency) a.Currency[c.Key] = c.Value;
            accounts.Add(a);
            return a;
        }

        private static bool IsCurrency(string code) => code != null && title.StartingVirtualCurrency.ContainsKey(code);

        private static CatalogEntry CatalogItem(string catalogVersion, string itemId)
        {
            string version = string.IsNullOrEmpty(catalogVersion) ? title.PrimaryCatalogVersion : catalogVersion;
            return title.Catalogs.TryGetValue(version, out List<CatalogEntry> items) ? items.FirstOrDefault(i => i.ItemId == itemId) : null;
        }

        /// <summary>Adds an instance of the item to the inventory and its bundled currencies to the balances.</summary>
        private static void Grant(Account a, CatalogEntry item, string catalogVersion)
        {
            a.Inventory.Add(new ItemInstance
            {
                ItemId = item.ItemId,
                CatalogVersion = string.IsNullOrEmpty(catalogVersion) ? title.PrimaryCatalogVersion : catalogVersion
            });
            foreach (var c in item.BundledVirtualCurrencies)
                a.Currency[c.Key] = (a.Currency.TryGetValue(c.Key, out int balance) ? balance : 0) + c.Value;
        }

        private static ItemInstance Copy(ItemInstance i) => new ItemInstance { ItemId = i.ItemId, CatalogVersion = i.CatalogVersion };

        private static UserAccountInfo AccountInfo(Account a, bool own) => new UserAccountInfo
        {
            PlayFabId = a.PlayFabId,
            Username = a.Username,
            Created = a.Created,
            TitleInfo = new UserTitleInfo { DisplayName = a.DisplayName, AvatarUrl = a.AvatarUrl, Created = a.Created },
            PrivateInfo = new UserPrivateAccountInfo { Email = own ? a.Email : null }
        };

        private static LoginResult SignIn(Account a, bool newlyCreated)
        {
            SessionPlayFabId = a.PlayFabId;
            return new LoginResult { PlayFabId = a.PlayFabId, NewlyCreated = newlyCreated };
        }

        /// <summary>
        /// No token is checked with Facebook or Google, as PlayFab does: a token is accepted when
        /// it is the prefix followed by at least one character, and that rest is the user id, so
        /// "fbtoken:42" with prefix "fbtoken:" gives 42, while "fbtoken:" alone or null gives null.
        /// </summary>
        private static string TokenUser(string token, string prefix) =>
            token != null && token.StartsWith(prefix, StringComparison.Ordinal) && token.Length > prefix.Length ? token.Substring(prefix.Length) : null;

        /// <summary>
        /// Not a token Photon can check with PlayFab: it is the hex HMAC-SHA256, under a key drawn
        /// once per process and kept through resets, of the app id and the PlayFabId joined by a
        /// newline, so the same pair gives the same token until the process ends.
        /// </summary>
        internal static string PhotonToken(string photonAppId, string playFabId) =>
            Convert.ToHexString(HMACSHA256.HashData(photonKey, Encoding.UTF8.GetBytes(photonAppId + "\n" + playFabId)));

        #endregion

        #region Sign-in

        internal static LoginResult LoginWithPlayFab(LoginWithPlayFabRequest r)
        {
            CheckTitle(r.TitleId);
            Dictionary<string, List<string>> details = null;
            Check(ref details, !string.IsNullOrEmpty(r.Username), "Username", "The Username field is required.");
            Check(ref details, !string.IsNullOrEmpty(r.Password), "Password", "The Password field is required.");
            ThrowIfInvalid(details);
            Account a = accounts.FirstOrDefault(x => Same(x.Username, r.Username));
            if (a == null || a.Password == null || a.Password != r.Password) throw Fail(PlayFabErrorCode.InvalidUsernameOrPassword);
            return SignIn(a, false);
        }

        internal static RegisterPlayFabUserResult RegisterPlayFabUser(RegisterPlayFabUserRequest r)
        {
            CheckTitle(r.TitleId);
            bool both = r.RequireBothUsernameAndEmail == true;
            Dictionary<string, List<string>> details = null;
            if (r.Username != null || both || r.Email == null) CheckUsername(ref details, r.Username);
            if (r.Email != null || both || r.Username == null) CheckEmail(ref details, r.Email);
            CheckPassword(ref details, r.Password);
            if (r.DisplayName != null) CheckDisplayName(ref details, r.DisplayName);
            ThrowIfInvalid(details);
            if (r.Username != null && accounts.Any(x => Same(x.Username, r.Username))) throw Fail(PlayFabErrorCode.UsernameNotAvailable);
            if (r.Email != null && accounts.Any(x => Same(x.Email, r.Email))) throw Fail(PlayFabErrorCode.EmailAddressNotAvailable);
            Account a = NewAccount();
            a.Username = r.Username;
            a.Email = r.Email;
            a.Password = r.Password;
            a.DisplayName = r.DisplayName;
            SignIn(a, true);
            return new RegisterPlayFabUserResult { PlayFabId = a.PlayFabId, Username = a.Username };
        }

        internal static LoginResult LoginWithFacebook(LoginWithFacebookRequest r)
        {
            CheckTitle(r.TitleId);
            string facebookId = TokenUser(r.AccessToken, "fbtoken:") ?? throw Fail(PlayFabErrorCode.InvalidFacebookToken);
            Account a = accounts.FirstOrDefault(x => x.FacebookId == facebookId);
            bool created = a == null;
            if (created)
            {
                if (r.CreateAccount != true) throw Fail(PlayFabErrorCode.AccountNotFound);
                a = NewAccount();
                a.FacebookId = facebookId;
            }
            return SignIn(a, created);
        }

        internal static LoginResult LoginWithGoogleAccount(LoginWithGoogleAccountRequest r)
        {
            CheckTitle(r.TitleId);
            string googleId = TokenUser(r.ServerAuthCode, "gpgauth:") ?? throw Fail(PlayFabErrorCode.InvalidGoogleToken);
            Account a = accounts.FirstOrDefault(x => x.GoogleId == googleId);
            bool created = a == null;
            if (created)
            {
                if (r.CreateAccount != true) throw Fail(PlayFabErrorCode.AccountNotFound);
                a = NewAccount();
                a.GoogleId = googleId;
            }
            return SignIn(a, created);
        }

        internal static GetPhotonAuthenticationTokenResult GetPhotonAuthenticationToken(Account caller, GetPhotonAuthenticationTokenRequest r)
        {
            if (string.IsNullOrEmpty(r.PhotonApplicationId)) throw Invalid("PhotonApplicationId", "The PhotonApplicationId field is required.");
            return new GetPhotonAuthenticationTokenResult { PhotonCustomAuthenticationToken = PhotonToken(r.PhotonApplicationId, caller.PlayFabId) };
        }

        #endregion

        #region Account

        internal static GetAccountInfoResult GetAccountInfo(Account caller, GetAccountInfoRequest r)
        {
            Account a = Target(caller, r.PlayFabId);
            return new GetAccountInfoResult { AccountInfo = AccountInfo(a, a == caller) };
        }

        internal static AddUsernamePasswordResult AddUsernamePassword(Account caller, AddUsernamePasswordRequest r)
        {
            Dictionary<string, List<string>> details = null;
            CheckUsername(ref details, r.Username);
            CheckEmail(ref details, r.Email);
            CheckPassword(ref details, r.Password);
            ThrowIfInvalid(details);
            if (accounts.Any(x => x != caller && Same(x.Username, r.Username))) throw Fail(PlayFabErrorCode.UsernameNotAvailable);
            if (accounts.Any(x => x != caller && Same(x.Email, r.Email))) throw Fail(PlayFabErrorCode.EmailAddressNotAvailable);
            caller.Username = r.Username;
            caller.Email = r.Email;
            caller.Password = r.Password;
            return new AddUsernamePasswordResult { Username = caller.Username };
        }

        internal static UpdateUserTitleDisplayNameResult UpdateUserTitleDisplayName(Account caller, UpdateUserTitleDisplayNameRequest r)
        {
            Dictionary<string, List<string>> details = null;
            CheckDisplayName(ref details, r.DisplayName);
            ThrowIfInvalid(details);
            caller.DisplayName = r.DisplayName;
            return new UpdateUserTitleDisplayNameResult { DisplayName = caller.DisplayName };
        }

        internal static EmptyResult UpdateAvatarUrl(Account caller, UpdateAvatarUrlRequest r)
        {
            if (r.ImageUrl == null) throw Invalid("ImageUrl", "The ImageUrl field is required.");
            caller.AvatarUrl = r.ImageUrl;
            return new EmptyResult();
        }

        #endregion

        #region Title data, time and user data

        internal static GetTitleDataResult GetTitleData(GetTitleDataRequest r)
        {
            bool all = r.Keys == null || r.Keys.Count == 0;
            return new GetTitleDataResult { Data = title.TitleData.Where(d => all || r.Keys.Contains(d.Key)).ToDictionary(d => d.Key, d => d.Value) };
        }

        internal static GetTimeResult GetTime() => new GetTimeResult { Time = Now };

        internal static GetUserDataResult GetUserData(Account caller, GetUserDataRequest r)
        {
            Account a = Target(caller, r.PlayFabId);
            bool all = r.Keys == null || r.Keys.Count == 0;
            return new GetUserDataResult
            {
                Data = a.Data
                    .Where(d => (a == caller || d.Value.Permission == UserDataPermission.Public) && (all || r.Keys.Contains(d.Key)))
                    .ToDictionary(d => d.Key, d => new UserDataRecord { Value = d.Value.Value, Permission = d.Value.Permission })
            };
        }

        internal static UpdateUserDataResult UpdateUserData(Account caller, UpdateUserDataRequest r)
        {
            if (r.Data == null) throw Invalid("Data", "The Data field is required.");
            foreach (var d in r.Data)
            {
                if (d.Value == null) caller.Data.Remove(d.Key);
                else caller.Data[d.Key] = new UserDataRecord { Value = d.Value, Permission = r.Permission ?? UserDataPermission.Private };
            }
            return new UpdateUserDataResult();
        }

        #endregion

        #region Economy

        internal static GetUserInventoryResult GetUserInventory(Account caller) => new GetUserInventoryResult
        {
            Inventory = caller.Inventory.Select(Copy).ToList(),
            VirtualCurrency = new Dictionary<string, int>(caller.Currency)
        };

        internal static PurchaseItemResult PurchaseItem(Account caller, PurchaseItemRequest r)
        {
            CatalogEntry item = CatalogItem(r.CatalogVersion, r.ItemId) ?? throw Fail(PlayFabErrorCode.ItemNotFound);
            if (!IsCurrency(r.VirtualCurrency)) throw Fail(PlayFabErrorCode.InvalidVirtualCurrency);
            if (!item.VirtualCurrencyPrices.TryGetValue(r.VirtualCurrency, out uint price) || price != r.Price) throw Fail(PlayFabErrorCode.WrongPrice);
            int balance = caller.Currency.TryGetValue(r.VirtualCurrency, out int b) ? b : 0;
            if (balance < price) throw Fail(PlayFabErrorCode.InsufficientFunds);
            caller.Currency[r.VirtualCurrency] = balance - (int)price;
            Grant(caller, item, r.CatalogVersion);
            return new PurchaseItemResult();
        }

        /// <summary>
        /// PlayFab refuses this client call unless the title's setting that lets clients add
        /// virtual currency is on; this stub has no such setting and adds for any currency in the
        /// starting balances and any non-negative amount.
        /// </summary>
        internal static ModifyUserVirtualCurrencyResult AddUserVirtualCurrency(Account caller, AddUserVirtualCurrencyRequest r)
        {
            if (!IsCurrency(r.VirtualCurrency)) throw Fail(PlayFabErrorCode.InvalidVirtualCurrency);
            if (r.Amount < 0) throw Invalid("Amount", "Amount must not be negative.");
            int balance = (caller.Currency.TryGetValue(r.VirtualCurrency, out int b) ? b : 0) + r.Amount;
            caller.Currency[r.VirtualCurrency] = balance;
            return new ModifyUserVirtualCurrencyResult { VirtualCurrency = r.VirtualCurrency };
        }

        internal static GetStoreItemsResult GetStoreItems(GetStoreItemsRequest r)
        {
            StoreEntry store = title.Stores.FirstOrDefault(s => s.StoreId == r.StoreId &&
                (string.IsNullOrEmpty(r.CatalogVersion) || s.CatalogVersion == r.CatalogVersion)) ?? throw Fail(PlayFabErrorCode.StoreNotFound);
            var items = store.Items.Select(id => CatalogItem(store.CatalogVersion, id)).Where(i => i != null).ToList();
            return new GetStoreItemsResult
            {
                StoreId = store.StoreId,
                CatalogVersion = store.CatalogVersion,
                MarketingData = store.MarketingData,
                Store = items.Select(item => new StoreItem
                {
                    ItemId = item.ItemId,
                    VirtualCurrencyPrices = new Dictionary<string, uint>(item.VirtualCurrencyPrices),
                    CustomData = item.CustomData
                }).ToList()
            };
        }

        /// <summary>
        /// Checks the billing stand-in's signature of the purchase JSON, then that the purchase token is
        /// new and the product is in the catalog; grants the item and its tokens.
        /// </summary>
        internal static ValidateGooglePlayPurchaseResult ValidateGooglePlayPurchase(Account caller, ValidateGooglePlayPurchaseRequest r)
        {
            if (string.IsNullOrEmpty(r.ReceiptJson) || !GooglePlaySigning.Verify(r.ReceiptJson, r.Signature)) throw Fail(PlayFabErrorCode.InvalidReceipt);
            JObject purchase;
            try { purchase = JObject.Parse(r.ReceiptJson); }
            catch (JsonException) { throw Fail(PlayFabErrorCode.InvalidReceipt); }
            string productId = purchase.Value<string>("productId");
            string token = purchase.Value<string>("purchaseToken");
            if (string.IsNullOrEmpty(productId) || string.IsNullOrEmpty(token) || purchase.Value<int?>("purchaseState") != 0)
                throw Fail(PlayFabErrorCode.InvalidReceipt);
            if (usedPurchaseTokens.Contains(token)) throw Fail(PlayFabErrorCode.ReceiptAlreadyUsed);
            CatalogEntry item = CatalogItem(null, productId) ?? throw Fail(PlayFabErrorCode.ItemNotFound);
            usedPurchaseTokens.Add(token);
            Grant(caller, item, null);
            return new ValidateGooglePlayPurchaseResult();
        }

        #endregion

        #region Statistics and leaderboards

        /// <summary>
        /// PlayFab rejects client statistic updates unless the title allows clients to post player
        /// statistics; here they are always taken, and a name whose aggregation is missing or not
        /// Sum, Max or Min is overwritten with the new value.
        /// </summary>
        internal static UpdatePlayerStatisticsResult UpdatePlayerStatistics(Account caller, UpdatePlayerStatisticsRequest r)
        {
            if (r.Statistics == null || r.Statistics.Count == 0) throw Invalid("Statistics", "At least one statistic is required.");
            if (r.Statistics.Any(s => s == null || string.IsNullOrEmpty(s.StatisticName))) throw Invalid("StatisticName", "The StatisticName field is required.");
            foreach (StatisticUpdate s in r.Statistics)
            {
                bool had = caller.Statistics.TryGetValue(s.StatisticName, out int old);
                title.StatisticAggregation.TryGetValue(s.StatisticName, out string aggregation);
                caller.Statistics[s.StatisticName] = !had ? s.Value : aggregation switch
                {
                    "Sum" => old + s.Value,
                    "Max" => Math.Max(old, s.Value),
                    "Min" => Math.Min(old, s.Value),
                    _ => s.Value
                };
            }
            return new UpdatePlayerStatisticsResult();
        }

        private static int ResultCount(int? maxResultsCount)
        {
            int max = maxResultsCount ?? 10;
            if (max < 1 || max > 100) throw Invalid("MaxResultsCount", "MaxResultsCount must be between 1 and 100.");
            return max;
        }

        /// <summary>Players with a value, by value descending then PlayFabId; the one to include comes last when it has none.</summary>
        private static List<Account> Ranking(string statistic, Account include)
        {
            var ranked = accounts.Where(a => a.Statistics.ContainsKey(statistic))
                .OrderByDescending(a => a.Statistics[statistic]).ThenBy(a => a.PlayFabId, StringComparer.Ordinal).ToList();
            if (include != null && !ranked.Contains(include)) ranked.Add(include);
            return ranked;
        }

        private static PlayerLeaderboardEntry Entry(Account a, int position, string statistic, PlayerProfileViewConstraints constraints) => new PlayerLeaderboardEntry
        {
            PlayFabId = a.PlayFabId,
            DisplayName = a.DisplayName,
            Position = position,
            StatValue = a.Statistics.TryGetValue(statistic, out int v) ? v : 0,
            Profile = new PlayerProfileModel
            {
                DisplayName = constraints == null || constraints.ShowDisplayName ? a.DisplayName : null,
                AvatarUrl = constraints != null && constraints.ShowAvatarUrl ? a.AvatarUrl : null
            }
        };

        internal static GetLeaderboardResult GetLeaderboard(GetLeaderboardRequest r)
        {
            if (string.IsNullOrEmpty(r.StatisticName)) throw Invalid("StatisticName", "The StatisticName field is required.");
            if (r.StartPosition < 0) throw Invalid("StartPosition", "StartPosition must not be negative.");
            int max = ResultCount(r.MaxResultsCount);
            List<Account> ranked = Ranking(r.StatisticName, null);
            return new GetLeaderboardResult
            {
                Leaderboard = ranked.Skip(r.StartPosition).Take(max)
                    .Select((a, i) => Entry(a, r.StartPosition + i, r.StatisticName, r.ProfileConstraints)).ToList()
            };
        }

        internal static GetLeaderboardAroundPlayerResult GetLeaderboardAroundPlayer(Account caller, GetLeaderboardAroundPlayerRequest r)
        {
            if (string.IsNullOrEmpty(r.StatisticName)) throw Invalid("StatisticName", "The StatisticName field is required.");
            int max = ResultCount(r.MaxResultsCount);
            Account player = Target(caller, r.PlayFabId);
            List<Account> ranked = Ranking(r.StatisticName, player);
            int start = Math.Max(0, Math.Min(ranked.IndexOf(player) - max / 2, ranked.Count - max));
            return new GetLeaderboardAroundPlayerResult
            {
                Leaderboard = ranked.Skip(start).Take(max)
                    .Select((a, i) => Entry(a, start + i, r.StatisticName, r.ProfileConstraints)).ToList()
            };
        }

        #endregion

        #region Host

        /// <summary>
        /// The members from here on have no counterpart in PlayFab's client API: they act at once,
        /// outside Answer and without a session, and an unknown PlayFabId throws ArgumentException
        /// instead of giving a PlayFabError.
        /// </summary>
        private static Account Existing(string playFabId) =>
            Find(playFabId) ?? throw new ArgumentException("No PlayFab account has the id '" + playFabId + "'.", nameof(playFabId));

        internal static string EnsurePlayer(string displayName)
        {
            if (string.IsNullOrEmpty(displayName)) throw new ArgumentException("A display name is required.", nameof(displayName));
            Account a = accounts.FirstOrDefault(x => x.DisplayName == displayName);
            if (a != null) return a.PlayFabId;
            a = NewAccount();
            a.DisplayName = displayName;
            if (!accounts.Any(x => Same(x.Username, displayName))) a.Username = displayName;
            string local = new string(displayName.ToLowerInvariant().Where(char.IsLetterOrDigit).ToArray());
            string email = (local.Length > 0 ? local : a.PlayFabId.ToLowerInvariant()) + "@players.example";
            a.Email = accounts.Any(x => Same(x.Email, email)) ? a.PlayFabId.ToLowerInvariant() + "@players.example" : email;
            return a.PlayFabId;
        }

        internal static int GetVirtualCurrency(string playFabId, string code) =>
            Existing(playFabId).Currency.TryGetValue(code, out int balance) ? balance : 0;

        internal static void SetVirtualCurrency(string playFabId, string code, int amount) => Existing(playFabId).Currency[code] = amount;

        internal static int? GetStatistic(string playFabId, string name) =>
            Existing(playFabId).Statistics.TryGetValue(name, out int value) ? value : (int?)null;

        internal static void SetStatistic(string playFabId, string name, int? value)
        {
            if (value == null) Existing(playFabId).Statistics.Remove(name);
            else Existing(playFabId).Statistics[name] = value.Value;
        }

        internal static void SetTitleData(string key, string value)
        {
            if (value == null) title.TitleData.Remove(key);
            else title.TitleData[key] = value;
        }

        #endregion
    }
}
