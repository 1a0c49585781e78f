// Stand-in for PUN classic's namespace Photon, which here holds only the host's side of the Photon server:
// one in-memory server (rooms, players, the local client's connection) that the local client and any
// number of other players, played by the host and tests, share. No network.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Photon
{
    /// <summary>
    /// Changes made by other players (this API) happen at once on the server; the local client hears of
    /// them on the next frame. The local client's own requests reach the server on the next frame and
    /// are answered in that frame.
    /// </summary>
    public static class PhotonServer
    {
        private enum ClientState { Disconnected, Connecting, InLobby, Joining, InRoom, Leaving, Disconnecting }

        private sealed class OtherClient
        {
            public string UserId;
            public string NickName;
            public PhotonPlayer Player;
        }

        /// <summary>
        /// Connecting takes this fixed second, and getting back to the lobby after leaving a room
        /// takes this fixed half second, whereas with Photon both depend on the network and the
        /// server.
        /// </summary>
        private const double ConnectSeconds = 1.0;
        private const double BackToLobbySeconds = 0.5;
        private const short GameIdAlreadyExists = 32766, GameFull = 32765, GameClosed = 32764, GameDoesNotExist = 32758;

        private static readonly List<Room> rooms = new List<Room>();
        private static readonly Dictionary<string, OtherClient> others = new Dictionary<string, OtherClient>();
        private static readonly List<string> sent = new List<string>();
        private static ClientState state;
        private static string localUserId;
        private static bool everConnected;
        private static int epoch;
        private static int lastViewId;

        internal static PhotonPlayer Local { get; private set; }
        internal static Room LocalRoom { get; private set; }
        internal static AuthenticationValues AuthValues { get; set; }

        static PhotonServer()
        {
            Engine.OnReset(Reset);
            Reset();
        }

        #region Host API

        /// <summary>
        /// Ping is a plain value that the host sets, 60 after Reset, and GetPing returns it
        /// unchanged; PUN measures it as the round-trip time to the server.
        /// </summary>
        public static int Ping { get; set; }

        /// <summary>The lines shown for the RPCs the local client sent out.</summary>
        public static IReadOnlyList<string> SentRpcs => sent.AsReadOnly();

        /// <summary>Another player, connected and in the lobby (an existing one only gets the new nickname).</summary>
        public static void AddPlayer(string userId, string nickName)
        {
            if (string.IsNullOrEmpty(userId)) throw new ArgumentException("A player needs a user id.");
            if (state != ClientState.Disconnected && userId == localUserId)
                throw new InvalidOperationException("'" + userId + "' is the local player's user id.");
            if (others.TryGetValue(userId, out OtherClient known))
            {
                known.NickName = nickName ?? "";
                if (known.Player != null) known.Player.NickName = known.NickName;
            }
            else others[userId] = new OtherClient { UserId = userId, NickName = nickName ?? "" };
        }

        /// <summary>Creates a room as that player, who becomes its master; a null name gets a new id. Returns the name.</summary>
        public static string CreateRoom(string userId, string roomName, Hashtable properties, string[] propertiesForLobby, int maxPlayers, bool isVisible)
        {
            OtherClient c = InLobby(userId);
            if (roomName != null && FindRoom(roomName) != null) throw new InvalidOperationException("A room named '" + roomName + "' already exists.");
            if (maxPlayers < 0 || maxPlayers > 255) throw new ArgumentOutOfRangeException(nameof(maxPlayers), "MaxPlayers is 0 (no limit) to 255.");
            var props = new Hashtable();
            if (properties != null)
                foreach (KeyValuePair<object, object> pair in properties) props[pair.Key] = pair.Value;
            Room room = NewRoom(roomName, props, propertiesForLobby, maxPlayers, true, isVisible, true);
            Enter(room, c);
            return room.Name;
        }

        public static void JoinRoom(string userId, string roomName)
        {
            OtherClient c = InLobby(userId);
            Room room = FindRoom(roomName) ?? throw new InvalidOperationException("There is no room named '" + roomName + "'.");
            short code = JoinError(room, out string message);
            if (code != 0) throw new InvalidOperationException(userId + " cannot join '" + roomName + "': " + message);
            Enter(room, c);
        }

        public static void LeaveRoom(string userId)
        {
            OtherClient c = Known(userId);
            if (c.Player == null) throw new InvalidOperationException(userId + " is not in a room.");
            Remove(c.Player);
        }

        /// <summary>That player, in a room, merges properties into the room's (a null value removes that key); a maxPlayers of 0 or more sets the cap too.</summary>
        public static void SetRoomProperties(string userId, Hashtable properties, int maxPlayers = -1)
        {
            OtherClient c = Known(userId);
            if (c.Player == null) throw new InvalidOperationException(userId + " is not in a room.");
            if (maxPlayers > 255) throw new ArgumentOutOfRangeException(nameof(maxPlayers), "MaxPlayers is 0 (no limit) to 255.");
            Room room = c.Player.room;
            if (properties != null)
                foreach (KeyValuePair<object, object> pair in properties)
                {
                    if (pair.Value == null) room.CustomProperties.Remove(pair.Key);
                    else room.CustomProperties[pair.Key] = pair.Value;
                }
            if (maxPlayers >= 0) room.SetMaxPlayers(maxPlayers);
        }

        /// <summary>That player, the master of the local client's room, closes the local client's connection to the room.</summary>
        public static void Kick(string userId)
        {
            OtherClient c = Known(userId);
            Room room = LocalRoom;
            if (room == null || state != ClientState.InRoom || c.Player == null || c.Player.room != room)
                throw new InvalidOperationException(userId + " is not in the local client's room.");
            if (room.Master != c.Player) throw new InvalidOperationException(userId + " is not the master client of '" + room.Name + "'.");
            int e = epoch;
            Engine.Post(() =>
            {
                if (epoch != e || state != ClientState.InRoom || LocalRoom != room) return;
                state = ClientState.Leaving;
                LocalLeftRoom();
            });
        }

        /// <summary>An RPC from that player to the local client, run on the next frame on the local PhotonView's scripts.</summary>
        public static void SendRpc(string userId, string methodName, params object[] args)
        {
            args = args ?? new object[0];
            OtherClient c = Known(userId);
            Room room = LocalRoom;
            if (room == null || c.Player == null || c.Player.room != room)
                throw new InvalidOperationException(userId + " is not in the local client's room, so its RPC cannot reach it.");
            if (!LocalViews().Any(v => HasRpc(v.gameObject, methodName, args)))
                throw new ArgumentException("No script on a local PhotonView has a [PunRPC] method '" + methodName + "' taking (" + TypeList(args) + ").");
            PhotonPlayer sender = c.Player;
            int e = epoch;
            Engine.Post(() =>
            {
                if (epoch != e || LocalRoom != room) return;
                bool ran = false;
                foreach (PhotonView view in LocalViews())
                    ran |= RunHere(view, methodName, args, sender);
                if (!ran) Debug.LogError("No PhotonView here has a [PunRPC] method \"" + methodName + "\" taking (" + TypeList(args) + ").");
            });
        }

        /// <summary>
        /// Reads raw strings as the arguments of the local [PunRPC] method of that name: int, bool, string, float,
        /// Vector2 as "x,y", Vector2[] as "x,y;x,y;..." (an empty string is an empty array).
        /// </summary>
        public static object[] ParseArgs(string methodName, string[] raw)
        {
            raw = raw ?? new string[0];
            var candidates = LocalViews().Select(v => v.gameObject).Distinct()
                .SelectMany(go => go.GetComponents<MonoBehaviour>())
                .SelectMany(mb => RpcMethods(mb.GetType(), methodName))
                .Select(ArgumentTypes).ToList();
            if (candidates.Count == 0)
                throw new ArgumentException("No script on a local PhotonView has a [PunRPC] method named '" + methodName + "'.");
            Type[] types = candidates.FirstOrDefault(t => t.Length == raw.Length);
            if (types == null)
                throw new ArgumentException(methodName + " takes " + string.Join(" or ", candidates.Select(t => t.Length + " argument(s) (" + string.Join(", ", t.Select(x => x.Name)) + ")").Distinct())
                    + ", not " + raw.Length + ".");
            var result = new object[raw.Length];
            for (int i = 0; i < raw.Length; i++)
            {
                try { result[i] = Parse(types[i], raw[i] ?? ""); }
                catch (Exception e) when (e is FormatException || e is OverflowException)
                {
                    throw new FormatException("Argument " + (i + 1) + " of " + methodName + " (" + types[i].Name + "): '" + raw[i] + "' cannot be read. " + e.Message);
                }
            }
            return result;
        }

        /// <summary>The local connection is lost: the local client is out of its room, which stays for the others.</summary>
        public static void DropLocalConnection()
        {
            if (!LocalConnected) throw new InvalidOperationException("The local client is not connected.");
            bool wasInRoom = LocalRoom != null;
            if (wasInRoom) Remove(Local);
            LocalRoom = null;
            state = ClientState.Disconnected;
            epoch++;
            Engine.Post(() =>
            {
                // The cause is always DisconnectByServerTimeout, and no OnDisconnectedFromPhoton
                // follows, unlike PUN, which sends that callback after OnConnectionFail.
                Engine.SendToAll("OnConnectionFail", DisconnectCause.DisconnectByServerTimeout);
                if (wasInRoom) Engine.SendToAll("OnLeftRoom");
            });
        }

        private static void Reset()
        {
            rooms.Clear();
            others.Clear();
            sent.Clear();
            state = ClientState.Disconnected;
            localUserId = null;
            everConnected = false;
            epoch++;
            lastViewId = 0;
            Local = new PhotonPlayer(true, null, "");
            LocalRoom = null;
            AuthValues = null;
            Ping = 60;
        }

        #endregion

        #region The local client

        internal static string LocalUserId => localUserId;

        internal static bool LocalConnected =>
            state == ClientState.InLobby || state == ClientState.Joining || state == ClientState.InRoom || state == ClientState.Leaving;

        internal static int PlayersInRooms => rooms.Sum(r => r.players.Count);
        internal static int PlayersOnMaster => others.Values.Count(c => c.Player == null) + (LocalConnected && LocalRoom == null ? 1 : 0);
        internal static int RoomCount => rooms.Count;

        internal static int NextViewId() => ++lastViewId;

        /// <summary>Connected and in the lobby about a second later; the user id is the "username" auth parameter.</summary>
        internal static bool Connect(bool again)
        {
            if (state != ClientState.Disconnected)
            {
                Debug.LogWarning((again ? "Reconnect" : "ConnectUsingSettings") + " failed: the client can connect only while disconnected (now " + state + ").");
                return false;
            }
            if (again && !everConnected)
            {
                Debug.LogError("Reconnect failed: the client was never connected.");
                return false;
            }
            state = ClientState.Connecting;
            int e = ++epoch;
            Engine.Post(() =>
            {
                if (epoch != e || state != ClientState.Connecting) return;
                // AuthType and the auth parameters never go to an authentication service, so
                // connecting cannot fail with InvalidAuthentication as it can with Photon's custom
                // authentication. The id is UserId, else the last "username" parameter, else the
                // previous id, else a new GUID.
                string id = AuthValues?.UserId;
                if (string.IsNullOrEmpty(id)) id = AuthValues?.GetParameter("username");
                if (string.IsNullOrEmpty(id)) id = localUserId ?? Guid.NewGuid().ToString();
                if (AuthValues != null) AuthValues.UserId = id;
                localUserId = id;
                everConnected = true;
                state = ClientState.InLobby;
                // OnJoinedLobby is sent whatever PUN's autoJoinLobby setting is, and no
                // OnConnectedToPhoton comes before it, unlike PUN.
                Engine.SendToAll("OnJoinedLobby");
            }, ConnectSeconds);
            return true;
        }

        internal static void Disconnect()
        {
            if (state == ClientState.Disconnected || state == ClientState.Disconnecting) return;
            bool wasInRoom = LocalRoom != null;
            if (wasInRoom) Remove(Local);
            LocalRoom = null;
            state = ClientState.Disconnecting;
            int e = ++epoch;
            Engine.Post(() =>
            {
                // No OnDisconnectedFromPhoton is ever sent here, unlike PUN, which sends it once
                // the disconnect is done; scripts only hear OnLeftRoom when the client was in a
                // room.
                if (epoch == e && state == ClientState.Disconnecting) state = ClientState.Disconnected;
                if (wasInRoom) Engine.SendToAll("OnLeftRoom");
            });
        }

        /// <summary>Create, join or join-or-create: answered on the next frame with OnJoinedRoom, or a failure callback.</summary>
        internal static bool RequestRoom(string operation, string roomName, RoomOptions options, bool mayCreate, bool mayJoin)
        {
            if (state != ClientState.InLobby)
            {
                Debug.LogError(operation + " failed: the client is not in the lobby (now " + state + "). Wait for OnJoinedLobby.");
                return false;
            }
            state = ClientState.Joining;
            int e = epoch;
            Engine.Post(() =>
            {
                if (epoch != e || state != ClientState.Joining) return;
                Room room = roomName == null ? null : FindRoom(roomName);
                if (room == null && !mayCreate)
                {
                    Fail("OnPhotonJoinRoomFailed", GameDoesNotExist, "Game does not exist");
                    return;
                }
                if (room != null && !mayJoin)
                {
                    Fail("OnPhotonCreateRoomFailed", GameIdAlreadyExists, "A game with the specified id already exist.");
                    return;
                }
                if (room != null)
                {
                    short code = JoinError(room, out string message);
                    if (code != 0)
                    {
                        Fail("OnPhotonJoinRoomFailed", code, message);
                        return;
                    }
                }
                else
                {
                    options = options ?? new RoomOptions();
                    var props = new Hashtable();
                    if (options.CustomRoomProperties != null)
                        foreach (KeyValuePair<object, object> pair in options.CustomRoomProperties) props[pair.Key] = pair.Value;
                    room = NewRoom(roomName, props, options.CustomRoomPropertiesForLobby, options.MaxPlayers, options.IsOpen, options.IsVisible, options.PublishUserId);
                }
                Enter(room, null);
                LocalRoom = room;
                state = ClientState.InRoom;
                epoch++;
                Engine.SendToAll("OnJoinedRoom");
            });
            return true;
        }

        internal static bool LeaveLocal()
        {
            if (state != ClientState.InRoom || LocalRoom == null)
            {
                Debug.LogWarning("LeaveRoom: the client is not in a room (now " + state + ").");
                return false;
            }
            // There is no inactive state: on the next frame the local player is removed from the
            // room outright.
            state = ClientState.Leaving;
            int e = epoch;
            Engine.Post(() =>
            {
                if (epoch == e && state == ClientState.Leaving) LocalLeftRoom();
            });
            return true;
        }

        /// <summary>Only the master client may; the player leaves the room and the local client hears of it on the next frame.</summary>
        internal static bool CloseConnection(PhotonPlayer player)
        {
            if (state != ClientState.InRoom || LocalRoom == null)
            {
                Debug.LogWarning("CloseConnection: the client is not in a room.");
                return false;
            }
            if (LocalRoom.Master != Local)
            {
                Debug.LogError("CloseConnection: only the master client may close another player's connection.");
                return false;
            }
            if (player == null || player.IsLocal || player.room != LocalRoom)
            {
                Debug.LogWarning("CloseConnection: " + (player == null ? "no player given" : player.IsLocal ? "the master cannot close its own connection" : player + " is not in this room") + ".");
                return false;
            }
            // PUN asks the kicked player's own client to leave, and the player is gone only when
            // that client does; here the player is taken out of the room at once. The local client
            // hears of it on the next frame through NotifyLocal.
            Remove(player);
            return true;
        }

        internal static RoomInfo[] RoomList()
        {
            if (!LocalConnected) return new RoomInfo[0];
            // The list is built fresh on each call from the server's rooms, and it is given at any
            // time while connected, even in a room. PUN instead returns the list the server last
            // sent to the lobby.
            return rooms.Where(r => r.IsVisible).Select(r =>
            {
                var listed = new Hashtable();
                foreach (string key in r.lobbyProperties)
                    if (r.CustomProperties.ContainsKey(key)) listed[key] = r.CustomProperties[key];
                return new RoomInfo(r.Name, listed, r.PlayerCount, r.MaxPlayers, r.IsOpen, r.IsVisible);
            }).ToArray();
        }

        private static void Fail(string callback, short code, string message)
        {
            state = ClientState.InLobby;
            Engine.SendToAll(callback, (object)new object[] { code, message });
        }

        /// <summary>Out of the room now (OnLeftRoom), back in the lobby a moment later (OnJoinedLobby).</summary>
        private static void LocalLeftRoom()
        {
            Remove(Local);
            LocalRoom = null;
            int e = ++epoch;
            Engine.SendToAll("OnLeftRoom");
            Engine.Post(() =>
            {
                if (epoch != e || state != ClientState.Leaving) return;
                state = ClientState.InLobby;
                Engine.SendToAll("OnJoinedLobby");
            }, BackToLobbySeconds);
        }

        #endregion

        #region Rooms

        private static Room FindRoom(string name) => rooms.FirstOrDefault(r => r.Name == name);

        private static Room NewRoom(string name, Hashtable props, string[] lobbyProps, int maxPlayers, bool open, bool visible, bool publishUserId)
        {
            if (name == null)
                do name = Guid.NewGuid().ToString("N"); while (FindRoom(name) != null);
            var room = new Room(name, props, lobbyProps, maxPlayers, open, visible, publishUserId);
            rooms.Add(room);
            return room;
        }

        private static short JoinError(Room room, out string message)
        {
            message = null;
            if (!room.IsOpen) { message = "Game closed"; return GameClosed; }
            if (room.MaxPlayers > 0 && room.PlayerCount >= room.MaxPlayers) { message = "Game full"; return GameFull; }
            return 0;
        }

        /// <summary>Puts a player (another one, or the local one when null) in a room with the next actor number.</summary>
        private static void Enter(Room room, OtherClient other)
        {
            PhotonPlayer p = other == null ? Local : new PhotonPlayer(false, other.UserId, other.NickName);
            p.ID = room.nextActorId++;
            p.room = room;
            p.userIdPublished = room.publishUserId;
            room.players.Add(p);
            if (other == null) return;
            other.Player = p;
            NotifyLocal(room, () => Engine.SendToAll("OnPhotonPlayerConnected", p));
        }

        /// <summary>Takes a player out of its room: an empty room is gone, and a master who left is followed by the player who stayed longest.</summary>
        private static void Remove(PhotonPlayer p)
        {
            Room room = p.room;
            if (room == null) return;
            room.players.Remove(p);
            p.room = null;
            if (p.IsLocal) p.ID = -1;
            else if (others.TryGetValue(p.userId, out OtherClient c) && c.Player == p) c.Player = null;
            if (room.players.Count == 0)
            {
                rooms.Remove(room);
                return;
            }
            if (p.IsLocal) return;
            NotifyLocal(room, () => Engine.SendToAll("OnPhotonPlayerDisconnected", p));
        }

        private static void NotifyLocal(Room room, Action callbacks)
        {
            if (LocalRoom != room) return;
            int e = epoch;
            Engine.Post(() =>
            {
                if (epoch == e && LocalRoom == room) callbacks();
            });
        }

        private static OtherClient Known(string userId)
        {
            if (userId != null && others.TryGetValue(userId, out OtherClient c)) return c;
            throw new InvalidOperationException("There is no other player '" + userId + "' (add one with AddPlayer).");
        }

        private static OtherClient InLobby(string userId)
        {
            OtherClient c = Known(userId);
            if (c.Player != null) throw new InvalidOperationException(userId + " is already in room '" + c.Player.room.Name + "'.");
            return c;
        }

        #endregion

        #region RPCs

        internal static void Rpc(PhotonView view, string methodName, PhotonTargets? target, PhotonPlayer player, object[] args)
        {
            if (!LocalConnected)
            {
                Debug.LogError("RPC \"" + methodName + "\" was not sent: the client is not connected.");
                return;
            }
            Room room = LocalRoom;
            if (room == null)
            {
                Debug.LogWarning("RPC \"" + methodName + "\" was not sent: RPCs are sent only in a room.");
                return;
            }
            // RPCs for other players run nowhere: each one only becomes a text line in SentRpcs
            // and is passed to Engine.Show, so no other client ever executes it.
            if (player != null)
            {
                if (player.IsLocal) RunOrReport(view, methodName, args);
                else GoOut(methodName, string.IsNullOrEmpty(player.NickName) ? player.UserId ?? "#" + player.ID : player.NickName, args);
                return;
            }
            switch (target.Value)
            {
                // The buffered targets keep nothing for players who join later, unlike Photon,
                // which replays buffered RPCs to them. Only the local copy runs, right away, as in
                // PUN.
                case PhotonTargets.All:
                case PhotonTargets.AllBuffered:
                    GoOut(methodName, target.Value.ToString(), args);
                    RunOrReport(view, methodName, args);
                    break;
                case PhotonTargets.AllViaServer:
                case PhotonTargets.AllBufferedViaServer:
                    GoOut(methodName, target.Value.ToString(), args);
                    int e = epoch;
                    // The local copy of a via-server RPC runs on the next frame, as if it had come
                    // back from the server. It is dropped if the client left the room or
                    // reconnected before then, because the epoch or LocalRoom has changed.
                    Engine.Post(() =>
                    {
                        if (epoch == e && LocalRoom == room && view != null) RunOrReport(view, methodName, args);
                    });
                    break;
                case PhotonTargets.MasterClient:
                    if (room.Master == Local) RunOrReport(view, methodName, args);
                    else GoOut(methodName, target.Value.ToString(), args);
                    break;
                // The Others targets and their buffered forms only produce the sent line, since no
                // local copy is due.
                default:
                    GoOut(methodName, target.Value.ToString(), args);
                    break;
            }
        }

        private static void GoOut(string methodName, string to, object[] args)
        {
            string line = "rpc " + methodName + " -> " + to + (args.Length > 0 ? ": " + string.Join(", ", args.Select(Format)) : "");
            sent.Add(line);
            Engine.Show(line);
        }

        private static void RunOrReport(PhotonView view, string methodName, object[] args)
        {
            if (!RunHere(view, methodName, args, Local))
                Debug.LogError("PhotonView " + view.viewID + " (" + view.name + ") has no [PunRPC] method \"" + methodName + "\" taking (" + TypeList(args) + ").");
        }

        /// <summary>Runs the RPC on every script of the view's GameObject that has it; a last PhotonMessageInfo parameter gets the sender.</summary>
        private static bool RunHere(PhotonView view, string methodName, object[] args, PhotonPlayer sender)
        {
            bool ran = false;
            foreach (MonoBehaviour mb in view.gameObject.GetComponents<MonoBehaviour>())
            {
                MethodInfo m = RpcMethods(mb.GetType(), methodName).FirstOrDefault(x => Fits(x, args, out _));
                if (m == null) continue;
                Fits(m, args, out bool wantsInfo);
                object[] callArgs = wantsInfo ? args.Append(new PhotonMessageInfo(sender)).ToArray() : args;
                ran = true;
                try { m.Invoke(mb, callArgs); }
                catch (Exception e) { Engine.ReportException(e); }
            }
            return ran;
        }

        private static bool HasRpc(GameObject go, string methodName, object[] args) =>
            go.GetComponents<MonoBehaviour>().Any(mb => RpcMethods(mb.GetType(), methodName).Any(m => Fits(m, args, out _)));

        private static IEnumerable<PhotonView> LocalViews() =>
            Engine.AllObjects.SelectMany(go => go.GetComponents<PhotonView>());

        private static IEnumerable<MethodInfo> RpcMethods(Type type, string name)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.IsDefined(typeof(PunRPC), true)) yield return m;
        }

        private static Type[] ArgumentTypes(MethodInfo m)
        {
            ParameterInfo[] ps = m.GetParameters();
            int n = ps.Length > 0 && ps[ps.Length - 1].ParameterType == typeof(PhotonMessageInfo) ? ps.Length - 1 : ps.Length;
            return ps.Take(n).Select(p => p.ParameterType).ToArray();
        }

        private static bool Fits(MethodInfo m, object[] args, out bool wantsInfo)
        {
            ParameterInfo[] ps = m.GetParameters();
            wantsInfo = ps.Length == args.Length + 1 && ps[ps.Length - 1].ParameterType == typeof(PhotonMessageInfo);
            if (ps.Length != args.Length && !wantsInfo) return false;
            for (int i = 0; i < args.Length; i++)
            {
                Type pt = ps[i].ParameterType;
                if (args[i] == null ? pt.IsValueType : !pt.IsInstanceOfType(args[i])) return false;
            }
            return true;
        }

        private static string TypeList(object[] args) => string.Join(", ", args.Select(a => a?.GetType().Name ?? "null"));

        private static string Format(object a)
        {
            switch (a)
            {
                case null: return "null";
                case string s: return "\"" + s + "\"";
                case bool b: return b ? "true" : "false";
                case Vector2 v: return "(" + Number(v.x) + "," + Number(v.y) + ")";
                case Vector2[] vs: return "[" + string.Join(", ", vs.Select(v => Format(v))) + "]";
                case float f: return Number(f);
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
                default: return a.ToString();
            }
        }

        private static string Number(float f) => f.ToString("0.###", CultureInfo.InvariantCulture);

        private static object Parse(Type type, string s)
        {
            if (type == typeof(string)) return s;
            if (type == typeof(int)) return int.Parse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
            if (type == typeof(bool)) return bool.Parse(s.Trim());
            if (type == typeof(float)) return float.Parse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
            if (type == typeof(Vector2)) return ParseVector(s);
            if (type == typeof(Vector2[]))
                return s.Trim().Length == 0 ? new Vector2[0] : s.Split(';').Select(ParseVector).ToArray();
            throw new FormatException("Arguments of type " + type.Name + " cannot be given as text.");
        }

        private static Vector2 ParseVector(string s)
        {
            string[] xy = s.Trim().TrimStart('(').TrimEnd(')').Split(',');
            if (xy.Length != 2) throw new FormatException("A Vector2 is written \"x,y\".");
            return new Vector2(float.Parse(xy[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture),
                float.Parse(xy[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture));
        }

        #endregion
    }
}
