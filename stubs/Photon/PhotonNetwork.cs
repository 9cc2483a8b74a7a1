// Stand-in for PUN's PhotonNetwork: the client API and the in-process server it talks to (the game server is not
// rebuilt). Operations answer on a later frame through a hidden DontDestroyOnLoad object ("PhotonMono") whose Update
// dispatches the server's answers while isMessageQueueRunning; callbacks reach scripts as PUN's messages
// (EngineHost.Broadcast). offlineMode works as in PUN: connected at once, rooms made locally at once.
// The Simulate* calls let the host stand for remote players doing what they would on the server; RpcToRemotePlayer
// tells the host what reaches them.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public static class PhotonNetwork
{
    public const int MAX_VIEW_IDS = 1000;

    enum State { Disconnected, Connecting, OnMaster, InLobby, Joining, Joined, Leaving, Disconnecting }

    // Photon's error codes for failed joins and creates.
    const short GameIdAlreadyExists = 32766, GameFull = 32765, GameDoesNotExist = 32758, NoRandomMatchFound = 32760;

    static readonly List<Room> rooms = new List<Room>();                      // the server's rooms (not the offline one)
    static readonly List<KeyValuePair<int, Action>> answers = new List<KeyValuePair<int, Action>>();  // frame sent, answer
    internal static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();
    static readonly HashSet<int> allocatedViewIds = new HashSet<int>();
    static State state;
    static bool offline;
    static Room current;
    static bool fetchingFriends;
    static int lastViewSubId;
    static float serializeTimer;
    static PhotonHandler handler;

    static PhotonNetwork()
    {
        ResetState();
    }

    public static PhotonPlayer player { get; private set; }
    public static bool autoJoinLobby { get; set; }
    public static TypedLobby lobby { get; set; }
    public static bool isMessageQueueRunning { get; set; }
    public static List<FriendInfo> Friends { get; private set; }

    public static bool connected { get { return offline || (state != State.Disconnected && state != State.Connecting); } }
    public static bool connectedAndReady
    {
        get { return offline || state == State.OnMaster || state == State.InLobby || state == State.Joined; }
    }
    public static bool insideLobby { get { return !offline && state == State.InLobby; } }
    public static bool inRoom { get { return current != null && (offline || state == State.Joined); } }
    public static Room room { get { return current; } }
    public static bool isMasterClient { get { return offline || (inRoom && current.masterClientId == player.ID); } }
    public static bool isNonMasterClientInRoom { get { return !isMasterClient && current != null; } }
    public static PhotonPlayer masterClient
    {
        get { return offline ? player : (current == null ? null : current.players.FirstOrDefault(p => p.ID == current.masterClientId)); }
    }
    public static PhotonPlayer[] playerList
    {
        get { return (current == null) ? new PhotonPlayer[0] : current.players.OrderBy(p => p.ID).ToArray(); }
    }
    public static string playerName { get { return player.name; } set { player.name = value; } }
    public static double time { get { return Time.time; } }

    public static bool offlineMode
    {
        get { return offline; }
        set
        {
            if (value == offline)
            {
                return;
            }
            if (value && state != State.Disconnected)
            {
                Debug.LogError("Can't start OFFLINE mode while connected!");
                return;
            }
            offline = value;
            current = null;
            player.ID = -1;
            if (offline)
            {
                EnsureHandler();
                Callback("OnConnectedToMaster");
            }
        }
    }

    public static bool ConnectUsingSettings(string gameVersion)
    {
        if (offline)
        {
            Debug.LogWarning("ConnectUsingSettings() disabled the offline mode.");
            offlineMode = false;
        }
        if (state != State.Disconnected)
        {
            Debug.LogWarning("ConnectUsingSettings() failed. Can only connect while in state 'Disconnected'.");
            return false;
        }
        state = State.Connecting;
        Answer(() =>
        {
            if (state == State.Connecting)
            {
                ArriveOnMaster();
            }
        }, 15); // connecting takes a round trip of about half a second
        return true;
    }

    public static void Disconnect()
    {
        if (offline)
        {
            offline = false;
            current = null;
            player.ID = -1;
            Callback("OnDisconnectedFromPhoton");
            return;
        }
        if (state == State.Disconnected)
        {
            return;
        }
        state = State.Disconnecting;
        Answer(() =>
        {
            if (current != null)
            {
                LeaveServerRoom();
            }
            state = State.Disconnected;
            fetchingFriends = false;
            Callback("OnDisconnectedFromPhoton");
        });
    }

    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        if (offline)
        {
            return EnterOfflineRoom(roomName, roomOptions);
        }
        if (!OnMasterServer("CreateRoom"))
        {
            return false;
        }
        State before = state;
        state = State.Joining;
        Answer(() =>
        {
            if (state != State.Joining)
            {
                return;
            }
            string name = string.IsNullOrEmpty(roomName) ? Guid.NewGuid().ToString() : roomName;
            if (FindRoom(name) != null)
            {
                state = before;
                Callback("OnPhotonCreateRoomFailed", new object[] { GameIdAlreadyExists, "A game with the specified id already exist." });
                return;
            }
            Room created = new Room(name, roomOptions, (typedLobby ?? lobby).Name);
            rooms.Add(created);
            Enter(created, true);
        });
        return true;
    }

    public static bool JoinRoom(string roomName)
    {
        if (offline)
        {
            return EnterOfflineRoom(roomName, null);
        }
        if (!OnMasterServer("JoinRoom"))
        {
            return false;
        }
        if (string.IsNullOrEmpty(roomName))
        {
            Debug.LogError("JoinRoom failed. A roomname is required.");
            return false;
        }
        State before = state;
        state = State.Joining;
        Answer(() =>
        {
            if (state != State.Joining)
            {
                return;
            }
            Room found = FindRoom(roomName);
            if (found == null || found.IsFull)
            {
                state = before;
                Callback("OnPhotonJoinRoomFailed", (found == null) ? new object[] { GameDoesNotExist, "Game does not exist" } : new object[] { GameFull, "Game full" });
                return;
            }
            Enter(found, false);
        });
        return true;
    }

    // Joins the first room of the lobby that has space, the expected max players (0: any) and the expected
    // lobby-listed properties. The SQL filter and expected users are not used by the default lobby type.
    public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers, MatchmakingMode matchingType,
        TypedLobby typedLobby, string sqlLobbyFilter, string[] expectedUsers = null)
    {
        if (offline)
        {
            return EnterOfflineRoom("offline room", null);
        }
        if (!OnMasterServer("JoinRandomRoom"))
        {
            return false;
        }
        string lobbyName = (typedLobby ?? lobby).Name;
        State before = state;
        state = State.Joining;
        Answer(() =>
        {
            if (state != State.Joining)
            {
                return;
            }
            Room found = rooms.FirstOrDefault(r => r.lobbyName == lobbyName && !r.IsFull
                && (expectedMaxPlayers == 0 || r.maxPlayers == expectedMaxPlayers) && r.MatchesLobbyProperties(expectedCustomRoomProperties));
            if (found == null)
            {
                state = before;
                Callback("OnPhotonRandomJoinFailed", new object[] { NoRandomMatchFound, "No match found" });
                return;
            }
            Enter(found, false);
        });
        return true;
    }

    public static bool LeaveRoom()
    {
        if (!inRoom)
        {
            Debug.LogWarning("PhotonNetwork.LeaveRoom() called while not in a room.");
            return false;
        }
        if (offline)
        {
            current = null;
            player.ID = -1;
            Callback("OnLeftRoom");
            return true;
        }
        state = State.Leaving;
        Answer(() =>
        {
            if (state != State.Leaving)
            {
                return;
            }
            LeaveServerRoom();
            Callback("OnLeftRoom");
            ArriveOnMaster();
        });
        return true;
    }

    // Looks the names up among the players on this server; the answer fills Friends.
    public static bool FindFriends(string[] friendsToFind)
    {
        if (offline || fetchingFriends || (state != State.OnMaster && state != State.InLobby))
        {
            return false;
        }
        fetchingFriends = true;
        Answer(() =>
        {
            if (!fetchingFriends)
            {
                return;
            }
            fetchingFriends = false;
            Friends = friendsToFind.Select(name =>
            {
                Room where = rooms.FirstOrDefault(r => r.players.Any(p => p.name == name));
                return new FriendInfo { Name = name, IsOnline = where != null, Room = (where != null) ? where.name : string.Empty };
            }).ToList();
            Callback("OnUpdatedFriendList");
        });
        return true;
    }

    // The master client kicks a player: that client leaves the room.
    public static bool CloseConnection(PhotonPlayer kickPlayer)
    {
        if (!isMasterClient)
        {
            Debug.LogError("CloseConnection: Only the masterclient can kick another player.");
            return false;
        }
        if (kickPlayer == null)
        {
            Debug.LogError("CloseConnection: No such player connected!");
            return false;
        }
        if (!kickPlayer.isLocal && current != null && current.players.Contains(kickPlayer))
        {
            SimulateRemotePlayerLeave(kickPlayer);
        }
        return true;
    }

    // View ids of the local player: ID * 1000 + 1..999, skipping ids in use.
    public static int AllocateViewID()
    {
        for (int i = 1; i < MAX_VIEW_IDS; i++)
        {
            int subId = (lastViewSubId + i) % MAX_VIEW_IDS;
            int id = player.ID * MAX_VIEW_IDS + subId;
            if (subId != 0 && !allocatedViewIds.Contains(id) && !views.ContainsKey(id))
            {
                lastViewSubId = subId;
                allocatedViewIds.Add(id);
                return id;
            }
        }
        throw new Exception(string.Format("AllocateViewID() failed. User {0} is out of subIds, as all viewIDs are used.", player.ID));
    }

    public static void UnAllocateViewID(int viewID)
    {
        allocatedViewIds.Remove(viewID);
    }

    // Network-removes a GameObject: only its owner (or the master client for an absent owner) may, and only when it
    // was network-instantiated (instantiationId set).
    public static void Destroy(GameObject targetGo)
    {
        PhotonView[] goViews = targetGo.GetComponentsInChildren<PhotonView>(true);
        if (goViews.Length == 0)
        {
            Debug.LogError("Failed to 'network-remove' GameObject because has no PhotonView components: " + targetGo.name);
        }
        else if (!goViews[0].isMine)
        {
            Debug.LogError("Failed to 'network-remove' GameObject. Client is neither owner nor masterClient taking over for owner who left: " + targetGo.name);
        }
        else if (goViews[0].instantiationId < 1)
        {
            Debug.LogError("Failed to 'network-remove' GameObject because it is missing a valid InstantiationId on view " + goViews[0].viewID);
        }
        else
        {
            RemoveNetworked(targetGo);
        }
    }

    // The master client removes every network-instantiated object.
    public static void DestroyAll()
    {
        if (!isMasterClient)
        {
            Debug.LogError("Couldn't call DestroyAll() as only the master client is allowed to call this.");
            return;
        }
        foreach (PhotonView view in views.Values.ToArray())
        {
            if (view != null && view.instantiationId >= 1)
            {
                RemoveNetworked(view.gameObject);
            }
        }
    }

    // ---- host side: remote players doing what they would do on the server ----

    // A remote client creates a room on the server (its host is the master client there): that host player, or null
    // if a room of that name exists.
    public static PhotonPlayer SimulateRemoteCreateRoom(string hostName, string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        roomName = string.IsNullOrEmpty(roomName) ? Guid.NewGuid().ToString() : roomName;
        if (FindRoom(roomName) != null)
        {
            return null;
        }
        Room created = new Room(roomName, roomOptions, (typedLobby ?? TypedLobby.Default).Name);
        PhotonPlayer host = new PhotonPlayer(false, hostName);
        created.Add(host);
        rooms.Add(created);
        return host;
    }

    // What this process sends to a remote player's copy: an RPC (that player, the view, the method, its arguments).
    public static event Action<PhotonPlayer, PhotonView, string, object[]> RpcToRemotePlayer;

    internal static void SendToRemote(PhotonPlayer remote, PhotonView view, string methodName, object[] parameters)
    {
        if (RpcToRemotePlayer != null)
        {
            RpcToRemotePlayer(remote, view, methodName, parameters);
        }
    }

    // A remote player's copy calls an RPC that reaches this process (on a later frame, while the queue runs).
    public static void SimulateRemoteRpc(PhotonPlayer sender, PhotonView view, string methodName, params object[] parameters)
    {
        Answer(() =>
        {
            if (view != null && inRoom)
            {
                view.ExecuteRpc(methodName, parameters, sender);
            }
        });
    }

    // A remote player's copy sends what its view wrote (PhotonStream.ToArray()); this process's view reads it.
    public static void SimulateRemoteSerialize(PhotonPlayer sender, PhotonView view, object[] data)
    {
        Answer(() =>
        {
            if (view != null && inRoom)
            {
                view.Serialize(new PhotonStream(false, data), sender);
            }
        });
    }

    // A remote player joins the local player's room (OnPhotonPlayerConnected on a later frame); null if it is full.
    public static PhotonPlayer SimulateRemotePlayerJoin(string name)
    {
        if (offline || !inRoom)
        {
            throw new InvalidOperationException("A remote player can only join the online room the local player is in.");
        }
        Room target = current;
        if (target.IsFull)
        {
            return null;
        }
        PhotonPlayer remote = new PhotonPlayer(false, name);
        remote.ID = target.nextActorNr++;
        Answer(() =>
        {
            target.Add(remote);
            if (target == current)
            {
                Callback("OnPhotonPlayerConnected", remote);
            }
        });
        return remote;
    }

    // A remote player leaves its room: a new master client first if it was master (OnMasterClientSwitched, the
    // former master still listed), then OnPhotonPlayerDisconnected.
    public static void SimulateRemotePlayerLeave(PhotonPlayer remote)
    {
        Room from = rooms.FirstOrDefault(r => r.players.Contains(remote));
        if (remote == null || remote.isLocal || from == null)
        {
            throw new InvalidOperationException("Not a remote player in a room on this server.");
        }
        Answer(() =>
        {
            if (!from.players.Contains(remote))
            {
                return;
            }
            bool here = from == current && inRoom;
            if (from.masterClientId == remote.ID)
            {
                from.masterClientId = from.MasterWithout(remote);
                if (here)
                {
                    Callback("OnMasterClientSwitched", masterClient);
                }
            }
            from.players.Remove(remote);
            if (from.players.Count == 0)
            {
                rooms.Remove(from);
            }
            if (here)
            {
                Callback("OnPhotonPlayerDisconnected", remote);
            }
        });
    }

    public static void SimulateMasterClientLeave()
    {
        PhotonPlayer master = masterClient;
        if (master == null || master.isLocal)
        {
            throw new InvalidOperationException("The master client is not a remote player.");
        }
        SimulateRemotePlayerLeave(master);
    }

    // ---- inside ----

    internal static void Register(PhotonView view)
    {
        int id = view.viewID;
        if (!view.didAwake || id == 0)
        {
            return;
        }
        PhotonView listed;
        if (views.TryGetValue(id, out listed) && !ReferenceEquals(listed, view) && listed != null)
        {
            Debug.LogError(string.Format("PhotonView ID duplicate found: {0}. New: {1} old: {2}.", id, view.gameObject.name, listed.gameObject.name));
        }
        views[id] = view;
    }

    internal static void Unregister(PhotonView view)
    {
        PhotonView listed;
        if (views.TryGetValue(view.viewID, out listed) && ReferenceEquals(listed, view))
        {
            views.Remove(view.viewID);
        }
    }

    // Runs each frame from the hidden object: the server's answers sent on earlier frames, then serialization.
    internal static void Dispatch()
    {
        while (isMessageQueueRunning && answers.Count > 0 && answers[0].Key < Time.frameCount)
        {
            Action answer = answers[0].Value;
            answers.RemoveAt(0);
            answer();
        }
        SerializeViews();
    }

    // Ten times a second while others are in the room, the views I own write their observed scripts' state. No other
    // peer runs in this process, so what is written reaches nobody.
    static void SerializeViews()
    {
        if (offline || !inRoom || current.players.Count < 2)
        {
            return;
        }
        serializeTimer += Time.unscaledDeltaTime;
        if (serializeTimer < 0.1f)
        {
            return;
        }
        serializeTimer = 0f;
        foreach (PhotonView view in views.Values.ToArray())
        {
            if (view != null && view.synchronization != ViewSynchronization.Off && view.isMine && view.gameObject.activeInHierarchy)
            {
                view.Serialize(new PhotonStream(true, null));
            }
        }
    }

    // The engine was reset (the hidden object is gone with everything else): start again disconnected.
    internal static void HandlerDestroyed(PhotonHandler destroyed)
    {
        if (ReferenceEquals(destroyed, handler))
        {
            ResetState();
        }
    }

    static void ResetState()
    {
        rooms.Clear();
        answers.Clear();
        views.Clear();
        allocatedViewIds.Clear();
        state = State.Disconnected;
        offline = false;
        current = null;
        fetchingFriends = false;
        lastViewSubId = 0;
        serializeTimer = 0f;
        handler = null;
        player = new PhotonPlayer(true, string.Empty);
        autoJoinLobby = true;
        lobby = TypedLobby.Default;
        isMessageQueueRunning = true;
        Friends = null;
    }

    static void EnsureHandler()
    {
        if (handler == null)
        {
            GameObject go = new GameObject("PhotonMono");
            UnityEngine.Object.DontDestroyOnLoad(go);
            handler = go.AddComponent<PhotonHandler>();
        }
    }

    // The server's answer to an operation sent now: dispatched on a later frame (laterFrames more for a longer trip).
    static void Answer(Action answer, int laterFrames = 0)
    {
        EnsureHandler();
        int frame = Time.frameCount + laterFrames;
        int at = answers.FindIndex(a => a.Key > frame);
        answers.Insert(at < 0 ? answers.Count : at, new KeyValuePair<int, Action>(frame, answer));
    }

    static void Callback(string message, object arg = null)
    {
        EngineHost.Broadcast(message, arg);
    }

    static bool OnMasterServer(string operation)
    {
        if (state == State.OnMaster || state == State.InLobby)
        {
            return true;
        }
        Debug.LogError(operation + " failed. Client is not on Master Server or not yet ready to call operations. Wait for callback: OnJoinedLobby or OnConnectedToMaster.");
        return false;
    }

    static Room FindRoom(string roomName)
    {
        return rooms.FirstOrDefault(r => r.name == roomName);
    }

    static void ArriveOnMaster()
    {
        state = autoJoinLobby ? State.InLobby : State.OnMaster;
        Callback(autoJoinLobby ? "OnJoinedLobby" : "OnConnectedToMaster");
    }

    static void Enter(Room target, bool created)
    {
        target.Add(player);
        current = target;
        if (!offline)
        {
            state = State.Joined;
        }
        if (created)
        {
            Callback("OnCreatedRoom");
        }
        Callback("OnJoinedRoom");
    }

    static bool EnterOfflineRoom(string roomName, RoomOptions roomOptions)
    {
        if (current != null)
        {
            Debug.LogError("In offline mode you still have to leave a room to enter another.");
            return false;
        }
        Enter(new Room(string.IsNullOrEmpty(roomName) ? Guid.NewGuid().ToString() : roomName, roomOptions, lobby.Name), true);
        return true;
    }

    // The server takes the local player out of its room; the others get a new master client if needed.
    static void LeaveServerRoom()
    {
        Room left = current;
        current = null;
        if (left.masterClientId == player.ID)
        {
            left.masterClientId = left.MasterWithout(player);
        }
        left.players.Remove(player);
        if (left.players.Count == 0)
        {
            rooms.Remove(left);
        }
        player.ID = -1;
    }

    static void RemoveNetworked(GameObject go)
    {
        foreach (PhotonView view in go.GetComponentsInChildren<PhotonView>(true))
        {
            Unregister(view);
        }
        UnityEngine.Object.Destroy(go);
    }
}

// PUN's hidden per-frame object.
internal class PhotonHandler : MonoBehaviour
{
    void Update()
    {
        PhotonNetwork.Dispatch();
    }

    void OnDestroy()
    {
        PhotonNetwork.HandlerDestroyed(this);
    }
}
