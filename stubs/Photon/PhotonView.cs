// Stand-in for PUN classic's RPCs (PhotonView, PunRPC, PhotonMessageInfo, PhotonTargets): a view runs
// [PunRPC] methods of the scripts on its GameObject; what goes out to the other players is shown and recorded.
using System;
using Photon;
using UnityEngine;

public enum PhotonTargets
{
    All,
    Others,
    MasterClient,
    AllBuffered,
    OthersBuffered,
    AllViaServer,
    AllBufferedViaServer
}

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute { }

public struct PhotonMessageInfo
{
    public readonly PhotonPlayer sender;
    public readonly PhotonView photonView;
    public readonly double timestamp;

    internal PhotonMessageInfo(PhotonPlayer sender, double timestamp, PhotonView view)
    {
        this.sender = sender;
        this.timestamp = timestamp;
        photonView = view;
    }

    public override string ToString() => "[PhotonMessageInfo: Sender='" + sender + "' Timestamp=" + timestamp + "]";
}

public class PhotonView : MonoBehaviour
{
    private int id;

    /// <summary>Given by the scene; a view left at 0 gets the next free number when it wakes.</summary>
    public int viewID
    {
        get => id;
        set => id = value;
    }

    public static PhotonView Get(Component component) => component == null ? null : component.GetComponent<PhotonView>();
    public static PhotonView Get(GameObject gameObj) => gameObj == null ? null : gameObj.GetComponent<PhotonView>();

    private void Awake()
    {
        if (id == 0) id = PhotonServer.NextViewId();
    }

    public void RPC(string methodName, PhotonTargets target, params object[] parameters) =>
        PhotonServer.Rpc(this, methodName, target, null, parameters ?? new object[0]);

    public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters)
    {
        if (targetPlayer == null)
        {
            Debug.LogError("PhotonView.RPC \"" + methodName + "\" was not sent: the target player is null.");
            return;
        }
        PhotonServer.Rpc(this, methodName, null, targetPlayer, parameters ?? new object[0]);
    }

    public override string ToString() => "View (" + id + ") on " + name;
}
