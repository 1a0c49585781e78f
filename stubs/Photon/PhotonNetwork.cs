// Stand-in for PUN classic's client (PhotonNetwork, AuthenticationValues, CustomAuthenticationType,
// DisconnectCause): the local client of the in-process server kept by PhotonServer. Requests reach the
// server on the next frame; the callbacks go to every script by name, as PUN sends them.
using System;
using System.Collections.Generic;
using System.Linq;
using Photon;
using UnityEngine;

public enum CustomAuthenticationType : byte
{
    Custom = 0,
    None = byte.MaxValue
}

public enum DisconnectCause
{
    DisconnectByServerUserLimit,
    ExceptionOnConnect,
    DisconnectByServerTimeout,
    DisconnectByServerLogic,
    Exception,
    InvalidAuthentication,
    MaxCcuReached,
    InvalidRegion,
    DisconnectByClientTimeout,
    InternalReceiveException,
    AuthenticationTicketExpired
}

public class AuthenticationValues
{
    private readonly List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>();

    public CustomAuthenticationType AuthType = CustomAuthenticationType.None;
    public string UserId { get; set; }

    public void AddAuthParameter(string key, string value) => parameters.Add(new KeyValuePair<string, string>(key, value));

    internal string GetParameter(string key) => parameters.Where(p => p.Key == key).Select(p => p.Value).LastOrDefault();
}

public static class PhotonNetwork
{
    public static AuthenticationValues AuthValues
    {
        get => PhotonServer.AuthValues;
        set => PhotonServer.AuthValues = value;
    }

    public static bool connected => PhotonServer.LocalConnected;
    public static PhotonPlayer player => PhotonServer.Local;

    public static string playerName
    {
        get => PhotonServer.Local.NickName;
        set => PhotonServer.Local.NickName = value ?? "";
    }

    public static Room room => PhotonServer.LocalRoom;
    public static PhotonPlayer[] playerList => PhotonServer.LocalRoom != null ? PhotonServer.LocalRoom.players.ToArray() : new[] { PhotonServer.Local };
    public static PhotonPlayer masterClient => PhotonServer.LocalRoom?.Master;
    public static bool isMasterClient => PhotonServer.LocalRoom != null && PhotonServer.LocalRoom.Master == PhotonServer.Local;

    public static int countOfPlayersOnMaster => PhotonServer.PlayersOnMaster;
    public static int countOfPlayersInRooms => PhotonServer.PlayersInRooms;
    public static int countOfPlayers => PhotonServer.PlayersOnMaster + PhotonServer.PlayersInRooms;
    public static int countOfRooms => PhotonServer.RoomCount;

    /// <summary>
    /// The gameVersion argument is ignored in this stub, while PUN keeps players of different game
    /// versions apart.
    /// </summary>
    public static bool ConnectUsingSettings(string gameVersion) => PhotonServer.Connect(false);

    public static bool Reconnect() => PhotonServer.Connect(true);

    public static void Disconnect() => PhotonServer.Disconnect();

    public static int GetPing() => PhotonServer.Ping;

    /// <summary>
    /// The typedLobby argument is ignored here, so every room goes into the one shared list.
    /// </summary>
    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby) =>
        PhotonServer.RequestRoom("CreateRoom", roomName, roomOptions, true, false);

    public static bool JoinRoom(string roomName)
    {
        if (string.IsNullOrEmpty(roomName))
        {
            Debug.LogError("JoinRoom failed: a room name is required.");
            return false;
        }
        return PhotonServer.RequestRoom("JoinRoom", roomName, null, false, true);
    }

    public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        if (string.IsNullOrEmpty(roomName))
        {
            Debug.LogError("JoinOrCreateRoom failed: a room name is required.");
            return false;
        }
        return PhotonServer.RequestRoom("JoinOrCreateRoom", roomName, roomOptions, true, true);
    }

    /// <summary>
    /// becomeInactive is ignored: the local player always leaves for good, with no inactive slot to
    /// rejoin as PUN can keep.
    /// </summary>
    public static bool LeaveRoom(bool becomeInactive = true) => PhotonServer.LeaveLocal();

    public static RoomInfo[] GetRoomList() => PhotonServer.RoomList();

    public static bool CloseConnection(PhotonPlayer kickPlayer) => PhotonServer.CloseConnection(kickPlayer);
}
