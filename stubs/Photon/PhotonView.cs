// Stand-in for PUN's PhotonView: view ids registered with PhotonNetwork, ownership, RPCs run by reflection on the
// [PunRPC] methods of the GameObject's scripts for targets that are this process's player (those for remote players
// are handed to the host: PhotonNetwork.RpcToRemotePlayer), and the observed scripts' OnPhotonSerializeView.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

public class PhotonView : Photon.MonoBehaviour
{
    int viewIdField;
    public int ownerId;
    public int instantiationId;
    public ViewSynchronization synchronization;
    public List<Component> ObservedComponents = new List<Component>();
    [NonSerialized] internal bool didAwake;

    // Setting an id registers the view under it; the owner is the player whose id range holds it (0: scene view).
    public int viewID
    {
        get { return viewIdField; }
        set
        {
            PhotonNetwork.Unregister(this);
            viewIdField = value;
            ownerId = value / PhotonNetwork.MAX_VIEW_IDS;
            PhotonNetwork.Register(this);
        }
    }

    public PhotonPlayer owner { get { return PhotonPlayer.Find(ownerId); } }
    public bool isSceneView { get { return viewIdField / PhotonNetwork.MAX_VIEW_IDS == 0; } }

    // Mine when I own it, or when I am master client and its owner is not in the room (scene views included).
    public bool isMine
    {
        get { return ownerId == PhotonNetwork.player.ID || (PhotonNetwork.isMasterClient && owner == null); }
    }

    public static PhotonView Find(int viewID)
    {
        PhotonView view;
        return (PhotonNetwork.views.TryGetValue(viewID, out view) && view != null) ? view : null;
    }

    public void TransferOwnership(PhotonPlayer newOwner)
    {
        ownerId = newOwner.ID;
    }

    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        bool here = target == PhotonTargets.All || target == PhotonTargets.AllBuffered
            || (target == PhotonTargets.MasterClient && PhotonNetwork.isMasterClient);
        Send(methodName, here, PhotonNetwork.playerList.Where(p => !p.isLocal && (target != PhotonTargets.MasterClient || p.isMasterClient)), parameters);
    }

    public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters)
    {
        Send(methodName, targetPlayer == PhotonNetwork.player, new PhotonPlayer[] { targetPlayer }.Where(p => p != null && !p.isLocal), parameters);
    }

    void Awake()
    {
        didAwake = true;
        PhotonNetwork.Register(this);
    }

    void OnDestroy()
    {
        PhotonNetwork.Unregister(this);
    }

    // Only this process's player runs anything: what reaches the other players goes to the host (RpcToRemotePlayer).
    void Send(string methodName, bool runHere, IEnumerable<PhotonPlayer> remotes, object[] parameters)
    {
        if (!PhotonNetwork.inRoom)
        {
            Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + methodName + "\" is dropped.");
            return;
        }
        if (viewIdField == 0)
        {
            Debug.LogError("Illegal view ID:0 method: " + methodName + " GO:" + gameObject.name);
            return;
        }
        if (runHere)
        {
            ExecuteRpc(methodName, parameters ?? new object[0]);
        }
        foreach (PhotonPlayer remote in remotes.ToArray())
        {
            PhotonNetwork.SendToRemote(remote, this, methodName, parameters ?? new object[0]);
        }
    }

    internal void ExecuteRpc(string methodName, object[] args, PhotonPlayer sender = null)
    {
        PhotonMessageInfo info = new PhotonMessageInfo(sender ?? PhotonNetwork.player, PhotonNetwork.time, this);
        bool found = false;
        foreach (UnityEngine.MonoBehaviour script in GetComponents<UnityEngine.MonoBehaviour>())
        {
            MethodInfo method = FindMethod(script.GetType(), methodName, m => Attribute.IsDefined(m, typeof(PunRPC)) && Fits(m.GetParameters(), args));
            if (method == null)
            {
                continue;
            }
            found = true;
            object[] call = (method.GetParameters().Length == args.Length) ? args : args.Concat(new object[] { info }).ToArray();
            IEnumerator routine = Call(method, script, call) as IEnumerator;
            if (routine != null)
            {
                script.StartCoroutine(routine);
            }
        }
        if (!found)
        {
            Debug.LogError(string.Format("PhotonView with ID {0} has no method \"{1}\" marked with [PunRPC] taking {2} parameter(s) of the given types.", viewIdField, methodName, args.Length));
        }
    }

    // Calls OnPhotonSerializeView on every observed script.
    internal void Serialize(PhotonStream stream, PhotonPlayer sender = null)
    {
        PhotonMessageInfo info = new PhotonMessageInfo(sender ?? PhotonNetwork.player, PhotonNetwork.time, this);
        foreach (UnityEngine.MonoBehaviour script in ObservedComponents.OfType<UnityEngine.MonoBehaviour>())
        {
            MethodInfo method = (script == null) ? null : FindMethod(script.GetType(), "OnPhotonSerializeView", m => m.GetParameters().Length == 2);
            if (method != null)
            {
                Call(method, script, new object[] { stream, info });
            }
        }
    }

    // Any access level, declared on the type or a base type (the most derived first).
    static MethodInfo FindMethod(Type type, string name, Func<MethodInfo, bool> accept)
    {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (Type t = type; t != null && t != typeof(UnityEngine.MonoBehaviour); t = t.BaseType)
        {
            MethodInfo method = t.GetMethods(flags).FirstOrDefault(m => m.Name == name && accept(m));
            if (method != null)
            {
                return method;
            }
        }
        return null;
    }

    // The arguments fit the parameters, with an optional trailing PhotonMessageInfo.
    static bool Fits(ParameterInfo[] parameters, object[] args)
    {
        int count = parameters.Length;
        if (count == args.Length + 1 && parameters[count - 1].ParameterType == typeof(PhotonMessageInfo))
        {
            count--;
        }
        else if (count != args.Length)
        {
            return false;
        }
        for (int i = 0; i < count; i++)
        {
            Type type = parameters[i].ParameterType;
            if ((args[i] == null) ? (type.IsValueType && Nullable.GetUnderlyingType(type) == null) : !type.IsInstanceOfType(args[i]))
            {
                return false;
            }
        }
        return true;
    }

    static object Call(MethodInfo method, object target, object[] args)
    {
        try
        {
            return method.Invoke(target, args);
        }
        catch (TargetInvocationException e)
        {
            ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            throw;
        }
    }
}
