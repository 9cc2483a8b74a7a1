// Stand-in for Photon PUN's small types: enums, TypedLobby, RoomOptions, FriendInfo, PunRPC, PhotonMessageInfo,
// PhotonStream (values written and read in order) and the IPunCallbacks interface.
using System;
using System.Collections.Generic;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// Holds only five targets; PUN's enum also has AllViaServer and AllBufferedViaServer.
/// </summary>
public enum PhotonTargets { All, Others, MasterClient, AllBuffered, OthersBuffered }

/// <summary>
/// PUN's enum is Off, ReliableDeltaCompressed, Unreliable and UnreliableOnChange, so Unreliable is
/// 2 there but 1 here, and two of its options are missing.
/// </summary>
public enum ViewSynchronization { Off, Unreliable }

public enum LobbyType : byte { Default }

/// <summary>
/// SerialMatching is 0 here, while in PUN it is 1, after FillRoom.
/// </summary>
public enum MatchmakingMode : byte { SerialMatching }

// The in-process server never fails or drops a connection, so no cause is ever reported.
public enum DisconnectCause { }

public class TypedLobby
{
    internal static readonly TypedLobby Default = new TypedLobby(string.Empty, LobbyType.Default);

    public string Name;
    public LobbyType Type;

    public TypedLobby(string name, LobbyType type)
    {
        Name = name;
        Type = type;
    }
}

public class RoomOptions
{
    public byte maxPlayers;                                   // 0: no limit
    public Hashtable customRoomProperties;
    public string[] customRoomPropertiesForLobby = new string[0];   // the keys JoinRandomRoom can match on
}

public class FriendInfo
{
    public string Name { get; internal set; }
    public bool IsOnline { get; internal set; }
    public string Room { get; internal set; }
    public bool IsInRoom { get { return IsOnline && !string.IsNullOrEmpty(Room); } }
}

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute
{
}

public struct PhotonMessageInfo
{
    public readonly PhotonPlayer sender;
    public readonly double timestamp;
    public readonly PhotonView photonView;

    internal PhotonMessageInfo(PhotonPlayer sender, double timestamp, PhotonView view)
    {
        this.sender = sender;
        this.timestamp = timestamp;
        photonView = view;
    }
}

public class PhotonStream
{
    readonly List<object> data;
    int next;

    public PhotonStream(bool write, object[] incomingData)
    {
        isWriting = write;
        data = (incomingData == null) ? new List<object>() : new List<object>(incomingData);
    }

    public bool isWriting { get; private set; }
    public bool isReading { get { return !isWriting; } }
    public int Count { get { return data.Count; } }

    public void SendNext(object obj)
    {
        if (!isWriting)
        {
            Debug.LogError("Error: you cannot write/send to a stream that is being read!");
            return;
        }
        data.Add(obj);
    }

    public object ReceiveNext()
    {
        if (isWriting)
        {
            Debug.LogError("Error: you cannot read this stream that you are writing!");
            return null;
        }
        return data[next++];
    }

    // What was written, e.g. to feed a reading stream: new PhotonStream(false, written.ToArray()).
    public object[] ToArray()
    {
        return data.ToArray();
    }
}

public interface IPunCallbacks
{
    void OnConnectedToMaster();
    void OnConnectionFail(DisconnectCause cause);
    void OnCreatedRoom();
    void OnFailedToConnectToPhoton(DisconnectCause cause);
    void OnJoinedLobby();
    void OnJoinedRoom();
    void OnLeftLobby();
    void OnMasterClientSwitched(PhotonPlayer newMasterClient);
    void OnPhotonCreateRoomFailed(object[] codeAndMsg);
    void OnPhotonJoinRoomFailed(object[] codeAndMsg);
    void OnPhotonPlayerConnected(PhotonPlayer newPlayer);
    void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer);
    void OnPhotonRandomJoinFailed(object[] codeAndMsg);
    void OnUpdatedFriendList();
}
