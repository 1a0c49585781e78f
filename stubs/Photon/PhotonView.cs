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

    internal PhotonMessageInfo(PhotonPlayer sender)
    {
        this.sender = sender;
    }
}

public class PhotonView : MonoBehaviour
{
    private int id;

    /// <summary>The next free number, given when the view wakes.</summary>
    public int viewID => id;

    public static PhotonView Get(Component component) => component == null ? null : component.GetComponent<PhotonView>();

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
