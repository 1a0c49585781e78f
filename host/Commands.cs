/*
 * Registers the host's console commands that act for every party except the local player, and
 * gives other players an id on demand. Each handler receives the split words and the raw line, so
 * commands whose value may contain spaces read it from the line through Session.Rest. Every player
 * subcommand first runs OtherPlayer, so naming a player is enough to create it on both PlayFab and
 * Photon. Guard converts InvalidOperationException and ArgumentException from the servers into
 * HostException, keeping the message.
 */
using System;
using System.Linq;
using ExitGames.Client.Photon;
using Facebook.Unity;
using Firebase.Database;
using GooglePlayGames;
using Photon;
using PlayFab;

namespace Host
{
    /// <summary>
    /// The commands for what is not the local player: who the Facebook and Google stand-ins sign in,
    /// the other players (a PlayFab account made when first named, and a Photon client), writes to the
    /// online database as another user would (and reads of it), the PlayFab server's time (UTC, or "now"),
    /// the title data, the PlayFab calls that fail as if its service were down, and the local connection (and its ping).
    /// </summary>
    public static class Commands
    {
        public static void Register(Session session)
        {
            session.AddCommand("fb-user", (a, line) =>
            {
                // NeverAnswers is reassigned on every fb-user call, so any later user clears it.
                // Both "silent" and "none" sign nobody in.
                FacebookStandIn.NeverAnswers = Session.Arg(a, 1) == "silent";
                if (a[1] == "none" || a[1] == "silent") FacebookStandIn.SignInNobody();
                else FacebookStandIn.SignInAs(a[1], Session.Arg(a, 2), a.Length > 3 ? a[3] : null);
            });
            session.AddCommand("google-user", (a, line) =>
            {
                if (Session.Arg(a, 1) == "none") GooglePlayStandIn.SignInNobody();
                else GooglePlayStandIn.SignInAs(a[1], Session.Arg(a, 2), a.Length > 3 ? a[3] : null, a.Length > 4 ? a[4] : null);
            });
            session.AddCommand("player", (a, line) => Player(Session.Arg(a, 1), Session.Arg(a, 2), a, line, session));
            session.AddCommand("drop", (a, line) => Guard(PhotonServer.DropLocalConnection));
            session.AddCommand("db", (a, line) =>
            {
                // With three or more words this is a write whose value is the whole rest of the
                // line after the path, spaces included. With only a path the current value is
                // shown, or "null" when Read returns null.
                if (a.Length > 2) FirebaseServer.Write(Session.Arg(a, 1), Session.Rest(line, 2));
                else UnityEngine.Engine.Show("db " + Session.Arg(a, 1) + " = " + (FirebaseServer.Read(a[1]) ?? "null"));
            });
            // "now" clears the fixed time to null. Any other value is parsed with the invariant
            // culture and only labelled UTC, not converted, so "12:00" means 12:00 UTC.
            session.AddCommand("server-time", (a, line) => PlayFabServer.ServerTime = Session.Arg(a, 1) == "now" ? (DateTime?)null
                : DateTime.SpecifyKind(DateTime.Parse(a[1], System.Globalization.CultureInfo.InvariantCulture), DateTimeKind.Utc));
            session.AddCommand("ping", (a, line) => PhotonServer.Ping = int.Parse(Session.Arg(a, 1)));
            session.AddCommand("title-data", (a, line) => PlayFabServer.SetTitleData(Session.Arg(a, 1), Session.Arg(a, 2)));
            // Every word after the command goes to Unreachable as one array.
            session.AddCommand("playfab-down", (a, line) => PlayFabServer.Unreachable(a.Skip(1).ToArray()));
        }

        /// <summary>The PlayFab id of another player, with its PlayFab account and Photon client made when first named.</summary>
        public static string OtherPlayer(string name)
        {
            // The PlayFab account is made first because its id is what the Photon client is
            // registered under.
            string id = PlayFabServer.EnsurePlayer(name);
            PhotonServer.AddPlayer(id, name);
            return id;
        }

        private static void Player(string name, string action, string[] a, string line, Session session)
        {
            // The player is created before the action is checked, so even an unknown action leaves
            // the player in place.
            string id = OtherPlayer(name);
            switch (action)
            {
                case "room":
                    // PW holds the room password hashed together with the room name by
                    // NetworkManager, or the string "null" when no password word is given. TN, BN
                    // and TPT must be integers or int.Parse throws.
                    var properties = new Hashtable
                    {
                        ["RT"] = "Lobby", ["RN"] = Session.Arg(a, 3), ["TN"] = int.Parse(Session.Arg(a, 4)),
                        ["BN"] = int.Parse(Session.Arg(a, 5)), ["TPT"] = int.Parse(Session.Arg(a, 6)), ["PW"] = a.Length > 7 ? NetworkManager.HashRoomPassword(Session.Arg(a, 3), a[7]) : "null",
                    };
                    string room = null;
                    // room is assigned inside the lambda so that the created room's name can still
                    // be shown after Guard returns.
                    Guard(() => room = PhotonServer.CreateRoom(id, null, properties, new[] { "RT", "RN", "TN", "BN", "TPT", "PW" }, 2, true));
                    UnityEngine.Engine.Show(name + " created the room " + room);
                    break;
                case "join":
                    // ROOMID, or the room's name (RN) as the lobby lists it
                    string target = a.Length > 3 ? PhotonNetwork.GetRoomList().FirstOrDefault(r => a[3].Equals(r.CustomProperties["RN"]))?.Name ?? a[3] : null;
                    // A lobby room whose RN matches the word wins; otherwise the word is used as a
                    // room id. With no word the player joins the local player's current room, and
                    // when there is none the HostException reports it.
                    Guard(() => PhotonServer.JoinRoom(id, target ?? PhotonNetwork.room?.Name ?? throw new HostException("you are in no room")));
                    break;
                case "leave":
                    Guard(() => PhotonServer.LeaveRoom(id));
                    break;
                case "kick":
                    Guard(() => PhotonServer.Kick(id));
                    break;
                case "props":
                    var set = new Hashtable();
                    // Words from index 3 are read as key/value pairs. For example, "props TN 3 W
                    // @alice" sets TN to 3 and W to alice's PlayFab id, creating alice first.
                    for (int i = 3; i < a.Length; i += 2)
                    {
                        string value = Session.Arg(a, i + 1);
                        // The value is tested in this order: integer, then "@me" for the local
                        // Photon UserId, then "@NAME" for another player's id, and otherwise the
                        // plain string.
                        set[a[i]] = int.TryParse(value, out int n) ? n : value == "@me" ? PhotonNetwork.player.UserId : value.StartsWith("@") ? OtherPlayer(value.Substring(1)) : (object)value;
                    }
                    Guard(() => PhotonServer.SetRoomProperties(id, set));
                    break;
                case "maxplayers":
                    Guard(() => PhotonServer.SetRoomProperties(id, null, int.Parse(Session.Arg(a, 3))));
                    break;
                case "rpc":
                    string method = Session.Arg(a, 3);
                    string rest = Session.Rest(line, 4);
                    object[] args = null;
                    Exception last = null;
                    // Tries wider argument splits until ParseArgs accepts one. With "1 two three",
                    // count 0 passes no arguments, count 1 passes the whole text, count 2 passes
                    // "1" and "two three", and count 3 passes three words. Only the last piece may
                    // keep spaces, and "-" stands for an empty argument.
                    for (int count = 0; count <= Math.Max(1, a.Length - 4) && args == null; count++)
                    {
                        string[] raw = count == 0 ? new string[0] : rest.Split(new[] { ' ' }, count).Select(r => r == "-" ? "" : r).ToArray();
                        try { args = PhotonServer.ParseArgs(method, raw); }
                        catch (Exception e) when (e is ArgumentException || e is FormatException) { last = e; }
                    }
                    // Only the message of the last failed parse is reported.
                    if (args == null) throw new HostException(last.Message);
                    Guard(() => PhotonServer.SendRpc(id, method, args));
                    break;
                default:
                    throw new HostException("player NAME room|join|leave|kick|props|maxplayers|rpc ...");
            }
        }

        /// <summary>
        /// Exceptions of any other type pass through unchanged.
        /// </summary>
        private static void Guard(Action action)
        {
            try { action(); }
            catch (Exception e) when (e is InvalidOperationException || e is ArgumentException) { throw new HostException(e.Message); }
        }
    }
}
