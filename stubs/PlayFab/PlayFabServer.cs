// Stand-in for PlayFab's client SDK (PlayFab): PlayFabServer is not PlayFab's -- it is the host's and the
// tests' handle on the in-memory title server (other players, server time, balances, statistics, title data).
using System;
using PlayFab.Internal;

namespace PlayFab
{
    public static class PlayFabServer
    {
        /// <summary>The account with that display name, created (username = the name, an email, starting TK) when first named.</summary>
        public static string EnsurePlayer(string displayName) => PlayFabBackend.EnsurePlayer(displayName);

        /// <summary>What GetTime answers (UTC); null for the machine's clock.</summary>
        public static DateTime? ServerTime
        {
            get => PlayFabBackend.ServerTime;
            set => PlayFabBackend.ServerTime = value;
        }

        public static string SignedInPlayFabId => PlayFabBackend.SessionPlayFabId;

        public static int GetVirtualCurrency(string playFabId, string code) => PlayFabBackend.GetVirtualCurrency(playFabId, code);

        public static void SetVirtualCurrency(string playFabId, string code, int amount) => PlayFabBackend.SetVirtualCurrency(playFabId, code, amount);

        public static int? GetStatistic(string playFabId, string name) => PlayFabBackend.GetStatistic(playFabId, name);

        /// <summary>A null value removes the statistic.</summary>
        public static void SetStatistic(string playFabId, string name, int? value) => PlayFabBackend.SetStatistic(playFabId, name, value);

        /// <summary>A null value removes the key.</summary>
        public static void SetTitleData(string key, string value) => PlayFabBackend.SetTitleData(key, value);

        /// <summary>The named client calls (e.g. "GetAccountInfo") answer ServiceUnavailable until the engine is reset; none named reaches them all again.</summary>
        public static void Unreachable(params string[] apis)
        {
            PlayFabBackend.Unreachable.Clear();
            PlayFabBackend.Unreachable.UnionWith(apis);
        }
    }
}
