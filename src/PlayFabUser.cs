using System;
using System.Collections.Generic;
using PlayFab.ClientModels;

/// <summary>
/// The signed-in player's PlayFab data: account info, virtual currencies ("TK"), inventory and the
/// kind of account used to sign in.
/// </summary>
[Serializable]
public class PlayFabUser
{
    public enum accountType
    {
        Custom,
        Facebook,
        Google,
    }

    public accountType userAccountType;
    public UserAccountInfo AccountInfo;
    public Dictionary<string, int> userVirtualCurrency;
    public List<ItemInstance> userInventoryItems;
}
