// Stand-in for PUN classic's rooms and players (RoomInfo, Room, RoomOptions, TypedLobby, PhotonPlayer):
// the rooms live on the in-process server of PhotonServer.
using System;
using System.Collections.Generic;
using Photon;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>A room as the lobby lists it (GetRoomList gives copies), or as the client in it sees it (Room).</summary>
public class RoomInfo
{
    protected string name;
    protected Hashtable properties;
    protected int maxPlayers;
    protected bool open = true;
    protected bool visible = true;
    private readonly int listedPlayerCount;

    internal RoomInfo(string name, Hashtable properties, int playerCount, int maxPlayers, bool open, bool visible)
    {
        this.name = name;
        this.properties = properties ?? new Hashtable();
        listedPlayerCount = playerCount;
        this.maxPlayers = maxPlayers;
        this.open = open;
        this.visible = visible;
    }

    public string Name => name;
    public Hashtable CustomProperties => properties;
    public virtual int PlayerCount => listedPlayerCount;
    public byte MaxPlayers => (byte)maxPlayers;
    public bool IsOpen => open;
    public bool IsVisible => visible;

    public override string ToString() =>
        "Room: '" + name + "' " + (visible ? "visible" : "hidden") + "," + (open ? "open" : "closed") + " " + PlayerCount + "/" + maxPlayers + " players.";
}

/// <summary>
/// A room on the server. The properties set through it apply only while the local client is inside;
/// the first player in the list is the master client.
/// </summary>
public class Room : RoomInfo
{
    internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
    internal readonly string[] lobbyProperties;
    internal readonly bool publishUserId;
    internal int nextActorId = 1;

    internal Room(string name, Hashtable properties, string[] lobbyProperties, int maxPlayers, bool open, bool visible, bool publishUserId)
        : base(name, properties, 0, maxPlayers, open, visible)
    {
        this.lobbyProperties = lobbyProperties ?? new string[0];
        this.publishUserId = publishUserId;
    }

    internal PhotonPlayer Master => players.Count > 0 ? players[0] : null;

    /// <summary>For another player's change (PhotonServer.SetRoomProperties), made on the server whoever is inside.</summary>
    internal void SetMaxPlayers(int value) => maxPlayers = value;

    public override int PlayerCount => players.Count;

    public new int MaxPlayers
    {
        get => maxPlayers;
        set { if (LocalInside("MaxPlayers")) maxPlayers = Math.Max(0, Math.Min(255, value)); }
    }

    public new bool IsOpen
    {
        get => open;
        set { if (LocalInside("IsOpen")) open = value; }
    }

    public new bool IsVisible
    {
        get => visible;
        set { if (LocalInside("IsVisible")) visible = value; }
    }

    /// <summary>Merges the given properties into the room's; a null value removes that key.</summary>
    public void SetCustomProperties(Hashtable propertiesToSet)
    {
        if (propertiesToSet == null || !LocalInside("SetCustomProperties")) return;
        foreach (KeyValuePair<object, object> pair in propertiesToSet)
        {
            if (pair.Value == null) properties.Remove(pair.Key);
            else properties[pair.Key] = pair.Value;
        }
    }

    private bool LocalInside(string what)
    {
        if (PhotonServer.LocalRoom == this) return true;
        Debug.LogWarning("Room." + what + " of room '" + name + "' was not changed: the client is not in this room.");
        return false;
    }
}

public class RoomOptions
{
    public byte MaxPlayers;
    public bool IsVisible = true;
    public bool IsOpen = true;
    public bool PublishUserId;
    public int EmptyRoomTtl;
    public Hashtable CustomRoomProperties;
    public string[] CustomRoomPropertiesForLobby = new string[0];
}

public class TypedLobby
{
    public static readonly TypedLobby Default = new TypedLobby();
}

/// <summary>A player in a room. The local player keeps one object; another player gets a new one each time it joins a room.</summary>
public class PhotonPlayer
{
    internal readonly string userId;
    internal Room room;
    internal bool userIdPublished;

    internal PhotonPlayer(bool isLocal, string userId, string nickName)
    {
        IsLocal = isLocal;
        this.userId = userId;
        NickName = nickName ?? "";
    }

    public bool IsLocal { get; }
    public string NickName { get; set; }
    /// <summary>The actor number in the room; -1 out of a room.</summary>
    public int ID { get; internal set; } = -1;
    public string UserId => IsLocal ? PhotonServer.LocalUserId : userIdPublished ? userId : null;
    public bool IsMasterClient => room != null && room.Master == this;

    public override string ToString() => "#" + ID.ToString("00") + " '" + NickName + "'" + (IsMasterClient ? "(master)" : "");
}
