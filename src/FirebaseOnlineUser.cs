/*
 * Holds a user's lobby presence and most recent invite as public fields set once by the
 * constructor.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;



public class FirebaseOnlineUser
{
    public bool isInLobby;
    public string userName;
    public string userId;
    public string lastInviteRoomId;
    public string lastInvitePlayerName;
    /// <summary>
    /// Typed as object so it can carry any value; serializers that honor NonSerialized leave this
    /// field out.
    /// </summary>
    [NonSerialized]
    public object lastActiveTime;

    public FirebaseOnlineUser(bool isInLobby, string userName, string userId, string lastInviteRoomId, string lastInvitePlayerName, object lastActiveTime)
    {
        this.isInLobby = isInLobby;
        this.userName = userName;
        this.userId = userId;
        this.lastInviteRoomId = lastInviteRoomId;
        this.lastInvitePlayerName = lastInvitePlayerName;
        this.lastActiveTime = lastActiveTime;
    }
}
