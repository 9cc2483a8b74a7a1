/*
 * Wraps the Photon networking calls behind one persistent singleton that connects to the master
 * server, creates, joins or randomly joins rooms, disconnects, and publishes player and room
 * properties. Each connect, create and join request runs as a coroutine. It subscribes short-lived
 * delegates to the NetworkListener attached in Awake, then polls a local flag each frame until a
 * success or failure event clears it. It then unsubscribes and reports the live Photon state to
 * the caller's callback. Room metadata goes through CustomRoomProperties, which converts between
 * typed fields and the string-keyed hashtable Photon stores on the room.
 */
using UnityEngine;
using Roost;
using ExitGames.Client.Photon;
using System;
using System.Collections;
using System.Collections.Generic;
using Hashtable = ExitGames.Client.Photon.Hashtable;

[PersistantSingleton]
public class ConnectionManager : Singleton_MonoBehaviour<ConnectionManager>
{
    /// <summary>
    /// Keys of the room's custom property hashtable. CreateRoom_Coroutine lists all five as
    /// lobby-visible, so JoinRandomRoom can filter on them.
    /// </summary>
    public const string kRoomPropertyKey_ApplicationVersion  = "version";
    public const string kRoomPropertyKey_ApplicationPlatform = "platform";
    public const string kRoomPropertyKey_Privacy             = "privacy";
    public const string kRoomPropertyKey_GameStatus          = "game_status";
    public const string kRoomPropertyKey_LevelDefinitionID   = "map";

    /// <summary>
    /// Upper bound WaitForConnectionReadiness waits for Connected before a create or join call
    /// proceeds.
    /// </summary>
    public const float kNetworkConnectionTimeoutSeconds = 15.0f;


    /// <summary>
    /// Typed view of the room's custom properties. Enum values travel as their names, and the level
    /// travels as its ID string.
    /// </summary>
    public class CustomRoomProperties
    {
        public LevelDefinition      LevelDefinition;
        public RoomPrivacy          Privacy = RoomPrivacy.Private;
        public GameStatus           Status  = GameStatus.InProgress_NotJoinable;


        /// <summary>
        /// Besides the three typed fields, this also stamps the local version and platform string.
        /// A null level is written as an empty string rather than left out.
        /// </summary>
        public Hashtable GetCustomRoomPropertyHashtable()
        {
            Hashtable props = new Hashtable();
            props[kRoomPropertyKey_ApplicationVersion ] = GlobalSettings.Version;
            props[kRoomPropertyKey_ApplicationPlatform] = GetPlatformString();
            props[kRoomPropertyKey_Privacy            ] = Privacy.ToString();
            props[kRoomPropertyKey_GameStatus         ] = Status.ToString();
            props[kRoomPropertyKey_LevelDefinitionID  ] = (LevelDefinition != null) ? LevelDefinition.ID : string.Empty;
            return props;
        }


        /// <summary>
        /// Reads only privacy, status and level; version and platform are ignored. A key that is
        /// missing or not a string falls back to Private, InProgress_NotJoinable, or the database's
        /// FindOrGetDefault result for null.
        /// </summary>
        public void SetCustomRoomProperties(Hashtable propertyHashtable)
        {
            object privacy = null;
            propertyHashtable.TryGetValue(kRoomPropertyKey_Privacy, out privacy);
            Privacy = ParseEnum(privacy as string, RoomPrivacy.Private);

            object gameStatus = null;
            propertyHashtable.TryGetValue(kRoomPropertyKey_GameStatus, out gameStatus);
            Status = ParseEnum(gameStatus as string, GameStatus.InProgress_NotJoinable);

            object level = null;
            propertyHashtable.TryGetValue(kRoomPropertyKey_LevelDefinitionID, out level);
            LevelDefinition = ApplicationManager.Instance.GameplayDatabase.LevelDefinitionDatabase.FindOrGetDefault(level as string);
        }


        /// <summary>
        /// Returns defaultValue for null or empty input. Otherwise it parses case-insensitively, so
        /// "public" yields RoomPrivacy.Public.
        /// </summary>
        T ParseEnum<T>(string value, T defaultValue)
        {
            T result = defaultValue;
            if (string.IsNullOrEmpty(value) == false)
            {
                // Enum.Parse also accepts numeric strings. IsDefined then rejects numbers outside
                // the enum, so "7" for RoomPrivacy falls back to the default.
                result = (T)Enum.Parse(typeof(T), value, true);
                if (Enum.IsDefined(typeof(T), result) == false)
                {
                    result = defaultValue;
                }
            }
            return result;
        }
    }


    public enum RoomPrivacy
    {
        Public,
        InviteOnly,
        Private,
    }


    public enum GameStatus
    {
        Lobby, //< Still in the pregame lobby
        InProgress_Joinable_BestCase,  //< Game/Level are still loading.  Joinable only if player is already in the match
        InProgress_Joinable_WorstCase, //< Game/Level are still loading.  Joinable only if this is a team match and player's team is wating on more players to join.  (Awake + Start hasn't happened yet for that player.)
        InProgress_NotJoinable,        //< Player's are all synchronized and the match has begun (no more joining, period)
    }


    /// <summary>
    /// Added to this GameObject in Awake; every coroutine below waits on its events.
    /// </summary>
    NetworkListener m_networkListener;
    public  NetworkListener Listener
    {
        get { return m_networkListener; }
    }


    public bool Connected
    {
        get { return PhotonNetwork.connected; }
    }


    public bool Ready
    {
        get { return PhotonNetwork.connectedAndReady; }
    }


    public bool OfflineMode
    {
        get { return PhotonNetwork.offlineMode; }
    }


    /// <summary>
    /// Offline mode counts as server, so PublishRoomProperties' IsServer assertion holds when
    /// playing offline.
    /// </summary>
    public bool IsServer
    {
        get { return PhotonNetwork.offlineMode || PhotonNetwork.isMasterClient; }
    }


    /// <summary>
    /// True only for a non-master client that is inside a room; false when offline or not in a
    /// room.
    /// </summary>
    public bool IsClient
    {
        get { return PhotonNetwork.isNonMasterClientInRoom; }
    }


    public string CurrentLobbyName
    {
        get { return (PhotonNetwork.insideLobby && (PhotonNetwork.lobby != null)) ? PhotonNetwork.lobby.Name : string.Empty; }
    }


    public string CurrentRoomName
    {
        get { return (PhotonNetwork.inRoom && (PhotonNetwork.room != null)) ? PhotonNetwork.room.name : string.Empty; }
    }


    /// <summary>
    /// Outside a room this gives empty. In the pregame lobby it gives "Lobby". Otherwise it gives
    /// the level's pretty name, looked up through GetServerLevelDefinition, which asserts the level
    /// exists.
    /// </summary>
    public string CurrentRoomStatus {
        get {
            if (PhotonNetwork.inRoom && (PhotonNetwork.room != null)) {
                if (InPreGameLobby) {
                    return "Lobby";
                }
                LevelDefinition level = GetServerLevelDefinition();
                if (level != null) {
                    return level.PrettySceneName;
                } else {
                    return string.Empty;
                }
            } else {
                return string.Empty;
            }
        }
    }


    /// <summary>
    /// Formats as "current/max", e.g. "3/4"; empty outside a room.
    /// </summary>
    public string RoomPlayerCount {
        get {
            if (PhotonNetwork.inRoom && (PhotonNetwork.room != null)) {
                return string.Format("{0}/{1}", PhotonNetwork.room.playerCount, PhotonNetwork.room.maxPlayers);
            } else {
                return string.Empty;
            }
        }
    }


    public bool IsRunningMessageQueue
    {
        get { return PhotonNetwork.isMessageQueueRunning; }
        set { PhotonNetwork.isMessageQueueRunning = value; }
    }


    /// <summary>
    /// Compares against the name of GameStatus.Lobby. Outside a room GetCustomRoomProperty returns
    /// empty, so this is false.
    /// </summary>
    public bool InPreGameLobby
    {
        get { return (GetCustomRoomProperty(kRoomPropertyKey_GameStatus) == GameStatus.Lobby.ToString()); }
    }


    /// <summary>
    /// Replaced by the caller's object in CreateRoom_Coroutine; PublishRoomProperties pushes
    /// whatever this holds.
    /// </summary>
    CustomRoomProperties m_customRoomProperties = new CustomRoomProperties();
    public  CustomRoomProperties RoomProperties { get { return m_customRoomProperties; } }


    /// <summary>
    /// True when not in a room or while the room still reports the Lobby status; false once a match
    /// status is set.
    /// </summary>
    public bool UseQuickNetworkPumpInterval
    {
        get { return (PhotonNetwork.inRoom == false) || (PhotonNetwork.room == null) || InPreGameLobby; }
    }



    /// <summary>
    /// Guards RefreshFriendsList against starting a second query while one is pending; cleared by
    /// the coroutine.
    /// </summary>
    bool m_friendsListQueryInProgress    = false;
    /// <summary>
    /// Checked each frame by ConnectToPhotonCloud_Coroutine's wait loop and reset when that loop
    /// ends. A halt requested while no attempt is running ends the next attempt at its first check.
    /// </summary>
    bool m_haltMasterServerConnectionAttempt = false;


    /// <summary>
    /// A duplicate instance returns before adding a listener, so only the surviving singleton owns
    /// a NetworkListener.
    /// </summary>
    void Awake()
    {
        if (InitializeSingletonInstance(this) == false) {
            return;
        }

        m_networkListener = gameObject.AddComponent<NetworkListener>();
    }


    /// Determines a "platform-agnostic" lobby name.  The idea is that private
    /// matches can be flagged as friendly to other platforms, but other
    /// region-based settings must remain platform-specific
    ///
    public string GetDesiredLobbyName()
    {
        return string.Format("RWBY.{0}", GetPlatformString());
    }


    /// <summary>
    /// Yields the local user's display name, a dot, and a new GUID, or just the dot and GUID when
    /// OnlineManager is not connected. The GUID keeps two rooms from the same user distinct.
    /// </summary>
    public string GetDesiredRoomName()
    {
        string result = string.Empty;

        if (OnlineManager.Connected() == true)
        {
            OnlineUserData localUser = OnlineManager.GetLocalUser(0);
            string name = (localUser != null) ? localUser.DisplayName : string.Empty;
            result += name;
        }

        result += string.Format(".{0}", Guid.NewGuid().ToString());
        return result;
    }


    /// <summary>
    /// Asserts it is not already connected. The callback receives PhotonNetwork.connected after the
    /// attempt ends, and the completion is logged first.
    /// </summary>
    public void InitializeMasterServerConnection(string version, Action<bool> onConnectionComplete)
    {
        Roost.Debug.Assert(Connected == false);
        Roost.Debug.Assert(onConnectionComplete != null);

        StartCoroutine(
            ConnectToPhotonCloud_Coroutine(version, delegate(bool result) {
                UnityEngine.Debug.Log(string.Format("ConnectionManager.ConnectToPhotonCloud_Coroutine() completed {0}successfully", ((result == true) ? string.Empty : "un")));
                onConnectionComplete(result);
            })
        );
    }


    /// <summary>
    /// Makes the connect loop stop waiting on its next frame; the attempt then reports whatever
    /// Connected is at that moment.
    /// </summary>
    public void HaltMasterServerConnectionAttempt()
    {
        m_haltMasterServerConnectionAttempt = true;
    }


    public void InitializeJoinRandomMatch(Hashtable desiredRoomProperties, Action<bool> onComplete)
    {
        Roost.Debug.Assert(Connected == true);

        StartCoroutine(JoinRandomRoom_Coroutine(desiredRoomProperties, onComplete));
    }


    /// <summary>
    /// The given properties become m_customRoomProperties, so later PublishRoomProperties calls
    /// push this same object.
    /// </summary>
    public void InitializeCreateMatch(CustomRoomProperties initialRoomProperties, Action<bool> onComplete)
    {
        Roost.Debug.Assert(Connected == true);
        Roost.Debug.Assert(initialRoomProperties != null);

        StartCoroutine(CreateRoom_Coroutine(initialRoomProperties, onComplete));
    }


    /// <summary>
    /// Only photonRoom is passed on to the join coroutine.
    /// </summary>
    public void InitializeJoinMatch(string version, string photonRoom, Action<bool> onComplete)
    {
        Roost.Debug.Assert(Connected == true);

        StartCoroutine(JoinRoom_Coroutine(photonRoom, onComplete));
    }
    
    
    public void Disconnect(Action onDisconnectComplete) 
    {
        Roost.Debug.Assert(onDisconnectComplete != null);
        StartCoroutine(Disconnect_Coroutine(onDisconnectComplete));
    }
    /// <summary>
    /// When already disconnected, the callback runs immediately inside StartCoroutine, before the
    /// first yield. Otherwise it runs on the first end-of-frame at which Photon reports
    /// disconnected.
    /// </summary>
    IEnumerator Disconnect_Coroutine(Action onDisconnectComplete) 
    {
        Roost.Debug.Assert(onDisconnectComplete != null);
        
        if (PhotonNetwork.connected == true)
        {
            PhotonNetwork.Disconnect();
            while (PhotonNetwork.connected == true)
            {
                yield return new WaitForEndOfFrame();
            }
        }
        
        onDisconnectComplete();
    }


    /// <summary>
    /// Keeps the previous Photon player name when the local user is missing or has an empty name.
    /// It always pushes the application's local player properties.
    /// </summary>
    public void PublishLocalPlayerNetworkProperties()
    {
        OnlineUserData localUser = OnlineManager.GetLocalUser(0);
        string name = (localUser != null) ? localUser.DisplayName : string.Empty;
        if (string.IsNullOrEmpty(name) == false )
        {
            PhotonNetwork.playerName = name;
        }

        PhotonNetwork.player.SetCustomProperties(ApplicationManager.Instance.LocalPlayerProperties);
    }


    /// <summary>
    /// Rebuilds the full hashtable, including version and platform, and sets it on the room.
    /// Outside a room it does nothing.
    /// </summary>
    public void PublishRoomProperties()
    {
        Roost.Debug.Assert(m_customRoomProperties != null);
        Roost.Debug.Assert(Connected == true);
        Roost.Debug.Assert(IsServer == true);

        if (PhotonNetwork.inRoom == true)
        {
            PhotonNetwork.room.SetCustomProperties(m_customRoomProperties.GetCustomRoomPropertyHashtable());
        }
    }


    /// <summary>
    /// Returns null when not in a room, when the level key is missing, or when it is empty. It uses
    /// Find, unlike SetCustomRoomProperties which uses FindOrGetDefault.
    /// </summary>
    public LevelDefinition TryGetServerLevelDefinition() {
        LevelDefinition level = null;
        if (PhotonNetwork.inRoom == true) { 
            object scene = null;
            if (PhotonNetwork.room.customProperties.TryGetValue(kRoomPropertyKey_LevelDefinitionID, out scene)) {
                string sceneName = scene as string;
                if (string.IsNullOrEmpty(sceneName) == false) {
                    level = ApplicationManager.Instance.GameplayDatabase.LevelDefinitionDatabase.Find(sceneName);
                }
            }
        }
        return level;
    }


    /// <summary>
    /// The same lookup, for callers that require a level. It asserts a non-null result and still
    /// returns null if the assertion does not stop execution.
    /// </summary>
    public LevelDefinition GetServerLevelDefinition() {
        LevelDefinition level = TryGetServerLevelDefinition();
        Roost.Debug.Assert(level != null);
        return level;
    }


    /// <summary>
    /// A query starts only while connected, inside a lobby, not in a room, and with no query
    /// pending. Otherwise the call is ignored.
    /// </summary>
    public void RefreshFriendsList(IList<OnlineUserData> queryFriendsList)
    {
        Roost.Debug.Assert(null != queryFriendsList);
        if (true == Connected    && 
            true == PhotonNetwork.insideLobby && 
            false == PhotonNetwork.inRoom     &&
            false == m_friendsListQueryInProgress)
        {
            m_friendsListQueryInProgress = true;
            StartCoroutine(RefreshFriendsList_Coroutine(queryFriendsList));
        }
    }


    public void LeaveRoom()
    {
        if (PhotonNetwork.inRoom == true)
        {
            PhotonNetwork.LeaveRoom();
        }
    }


    /// <summary>
    /// Platforms that share the "PC" string match each other. Any platform not listed maps to
    /// "&lt;unsupported&gt;", which then forms its own lobby name and random-match filter.
    /// </summary>
    static string GetPlatformString()
    {
        string result;
        switch (Application.platform)
        {
            case RuntimePlatform.OSXEditor:
            case RuntimePlatform.OSXPlayer:
            case RuntimePlatform.WindowsEditor:
            case RuntimePlatform.WindowsPlayer:
            case RuntimePlatform.LinuxPlayer:
                result = "PC";
                break;
            case RuntimePlatform.XBOX360:
                result = "XB360";
                break;
            case RuntimePlatform.PS3:
                result = "PS3";
                break;
            case RuntimePlatform.PS4:
                result = "PS4";
                break;
            case RuntimePlatform.XboxOne:
                result = "XBOne";
                break;
            default:
                result = "<unsupported>";
                break;
        }

        return result;
    }


    /// <summary>
    /// Copies display names into a string array for Photon's FindFriends. Completion is signalled
    /// by the listener's friends-list event clearing the in-progress flag.
    /// </summary>
    IEnumerator RefreshFriendsList_Coroutine(IList<OnlineUserData> queryFriendsList)
    {
        string[] friendsToFind = new string[queryFriendsList.Count];
        int friendIndex = 0;
        while (queryFriendsList.Count > friendIndex)
        {
            friendsToFind[friendIndex] = queryFriendsList[friendIndex].DisplayName;
            ++friendIndex;
        }
        
        // With an empty list no query is sent; the in-progress flag is cleared below all the same.
        if (0 < friendsToFind.Length)
        {
            NetworkListener.PlayerListUpdateEvent onFriendListUpdated = delegate (IList<OnlineUserData> friendsList)
            {
                m_friendsListQueryInProgress = false;
                return;
            };
            Listener.event_FriendsListUpdated += onFriendListUpdated;

            if (Connected == true)
            {
                // FindFriends returning false clears the flag at once, so the wait loop below is
                // skipped.
                m_friendsListQueryInProgress = PhotonNetwork.FindFriends(friendsToFind);
            }

            while (m_friendsListQueryInProgress == true) 
            {
                yield return new WaitForEndOfFrame();
            }

            Listener.event_FriendsListUpdated -= onFriendListUpdated;
        }
        m_friendsListQueryInProgress = false;


        yield break;
    }



    /// <summary>
    /// Completion is tied to the listener's ConnectedToNetwork event, which NetworkListener raises
    /// on joining a lobby rather than on reaching the master server. Either that event, a failure
    /// event, a false return from ConnectUsingSettings, or a halt request ends the wait.
    /// </summary>
    IEnumerator ConnectToPhotonCloud_Coroutine(string version, Action<bool> onComplete)
    {
        bool attemptingToConnect = true;

        NetworkListener.ConnectionEvent onConnected       = delegate(string message) { attemptingToConnect = false; };
        NetworkListener.ConnectionEvent onFailedToConnect = delegate(string message) { attemptingToConnect = false; };

        Listener.event_ConnectedToNetwork += onConnected;
        Listener.event_FailedToConnect += onFailedToConnect;
        
        UnityEngine.Debug.Log(string.Format("ConnectionManager calling PhotonNetwork.ConnectUsingSettings({0})", version));
        if (PhotonNetwork.ConnectUsingSettings(version) == false)
        {
            attemptingToConnect = false;
        }

        while ((attemptingToConnect == true) && (m_haltMasterServerConnectionAttempt == false))
        {
            yield return new WaitForEndOfFrame();
        }
        // Reset here so a halt affects only the attempt that was running.
        m_haltMasterServerConnectionAttempt = false;

        Listener.event_ConnectedToNetwork -= onConnected;
        Listener.event_FailedToConnect -= onFailedToConnect;

        // Reports PhotonNetwork.connected rather than which event fired, so a halted attempt that
        // did connect still reports true.
        onComplete(Connected);

        yield break;
    }


    /// <summary>
    /// The room is created in the lobby from GetDesiredLobbyName, with a new room name and the max
    /// player count. The caller's properties are set on the room and exposed to the lobby. The
    /// callback receives PhotonNetwork.inRoom.
    /// </summary>
    IEnumerator CreateRoom_Coroutine(CustomRoomProperties initialRoomProperties, Action<bool> onComplete)
    {
        bool attemptingToCreate = true;

        NetworkListener.ConnectionEvent onCreated         = delegate(string message) { attemptingToCreate = false; };
        NetworkListener.ConnectionEvent onFailedToCreate  = delegate(string message) { attemptingToCreate = false; };

        Listener.event_CreatedRoom     += onCreated;
        // Also listens for JoinedRoom and JoinRoomFailed, so either the create or the join
        // notification ends the wait.
        Listener.event_JoinedRoom      += onCreated;
        Listener.event_CreateRoomFailed+= onFailedToCreate;
        Listener.event_JoinRoomFailed  += onFailedToCreate;


        string lobbyName = GetDesiredLobbyName();
        string roomName = GetDesiredRoomName();
        
        UnityEngine.Debug.Log(string.Format("Calling PhotonNetwork.CreateRoom({0})", roomName));

        // Lobby-visible keys must include every key JoinRandomRoom_Coroutine filters on, platform
        // and privacy among them.
        List<string> roomPropertiesInLobby = new List<string>() { kRoomPropertyKey_ApplicationVersion, kRoomPropertyKey_ApplicationPlatform, kRoomPropertyKey_Privacy, kRoomPropertyKey_GameStatus, kRoomPropertyKey_LevelDefinitionID };
        m_customRoomProperties = initialRoomProperties;
        RoomOptions roomOptions = new RoomOptions() { 
            maxPlayers = (byte)GlobalSettings.MaxPlayersInRoom,
            customRoomProperties = m_customRoomProperties.GetCustomRoomPropertyHashtable(), 
            customRoomPropertiesForLobby = roomPropertiesInLobby.ToArray(), 
        };
        TypedLobby typedLobby = new TypedLobby(lobbyName, LobbyType.Default);


        // Photon.Pun does not alert for "OnConnectionFail" etc.  Must error on complete and try again
        yield return StartCoroutine(WaitForConnectionReadiness());

        // A connection still missing after the readiness timeout skips the create call and ends at
        // once with a false result.
        if (Connected == true)
        {
            if (PhotonNetwork.CreateRoom(roomName, roomOptions, typedLobby) == false)
            {
                attemptingToCreate = false;
            }
        } else
        {
            attemptingToCreate = false;
        }

        while (attemptingToCreate)
        {
            yield return new WaitForEndOfFrame();
        }

        Listener.event_CreatedRoom     -= onCreated;
        Listener.event_JoinedRoom      -= onCreated;
        Listener.event_CreateRoomFailed-= onFailedToCreate;
        Listener.event_JoinRoomFailed  -= onFailedToCreate;

        onComplete(PhotonNetwork.inRoom);

        yield break;
    }


    /// <summary>
    /// Builds a filter requiring the same platform string and Public privacy, plus the caller's
    /// entries. It joins in serial matching mode within the platform lobby.
    /// </summary>
    IEnumerator JoinRandomRoom_Coroutine(Hashtable desiredRoomProperties, Action<bool> onComplete)
    {
        bool attemptingToJoin = true;

        NetworkListener.ConnectionEvent onCreatedOrJoined         = delegate(string message) { attemptingToJoin = false; };
        NetworkListener.ConnectionEvent onFailedToCreateOrJoin    = delegate(string message) { attemptingToJoin = false; };

        Listener.event_CreatedRoom     += onCreatedOrJoined;
        Listener.event_JoinedRoom      += onCreatedOrJoined;
        Listener.event_CreateRoomFailed+= onFailedToCreateOrJoin;
        Listener.event_JoinRoomFailed  += onFailedToCreateOrJoin;
        

        Hashtable expectedRoomProperties = new Hashtable(){ 
            { kRoomPropertyKey_ApplicationPlatform, GetPlatformString() }, 
            { kRoomPropertyKey_Privacy, RoomPrivacy.Public.ToString() },
        };
        // The caller's entries are merged on top, so a key present in desiredRoomProperties
        // replaces the default value.
        expectedRoomProperties.Merge(desiredRoomProperties);
        TypedLobby typedLobby = new TypedLobby(GetDesiredLobbyName(), LobbyType.Default);


        // Photon.Pun does not alert for "OnConnectionFail" etc.  Must error on complete and try again
        yield return StartCoroutine(WaitForConnectionReadiness());

        if (Connected == true) { 
            if (PhotonNetwork.JoinRandomRoom(expectedRoomProperties, (byte)GlobalSettings.MaxPlayersInRoom, MatchmakingMode.SerialMatching, typedLobby, string.Empty) == false)
            {
                attemptingToJoin = false;
            }
        } else
        {
            attemptingToJoin = false;
        }

        while (attemptingToJoin == true)
        {
            yield return new WaitForEndOfFrame();
        }

        Listener.event_CreatedRoom     -= onCreatedOrJoined;
        Listener.event_JoinedRoom      -= onCreatedOrJoined;
        Listener.event_CreateRoomFailed-= onFailedToCreateOrJoin;
        Listener.event_JoinRoomFailed  -= onFailedToCreateOrJoin;

        onComplete(PhotonNetwork.inRoom);
        yield break;
    }
    /// <summary>
    /// Joins a named room after the readiness wait; the callback receives PhotonNetwork.inRoom.
    /// </summary>
    IEnumerator JoinRoom_Coroutine(string roomName, Action<bool> onComplete)
    {
        bool attemptingToJoin = true;
        NetworkListener.ConnectionEvent onCreatedOrJoined         = delegate(string message) { attemptingToJoin = false; };
        NetworkListener.ConnectionEvent onFailedToCreateOrJoin    = delegate(string message) { attemptingToJoin = false; };

        Listener.event_CreatedRoom     += onCreatedOrJoined;
        Listener.event_JoinedRoom      += onCreatedOrJoined;
        Listener.event_CreateRoomFailed+= onFailedToCreateOrJoin;
        Listener.event_JoinRoomFailed  += onFailedToCreateOrJoin;


        UnityEngine.Debug.Log(string.Format("Calling PhotonNetwork.JoinRoom({0})", roomName));

        // Photon.Pun does not alert for "OnConnectionFail" etc.  Must error on complete and try again
        yield return StartCoroutine(WaitForConnectionReadiness());

        UnityEngine.Debug.Log("connected and ready!");

        // If still not connected after the timeout, the join is skipped and the callback gets
        // false.
        if (Connected == true)
        {
            if (PhotonNetwork.JoinRoom(roomName) == false)
            {
                attemptingToJoin = false;
            }
        } else
        {
            attemptingToJoin = false;
        }

        while (attemptingToJoin == true)
        {
            yield return new WaitForEndOfFrame();
        }

        Listener.event_CreatedRoom     -= onCreatedOrJoined;
        Listener.event_JoinedRoom      -= onCreatedOrJoined;
        Listener.event_CreateRoomFailed-= onFailedToCreateOrJoin;
        Listener.event_JoinRoomFailed  -= onFailedToCreateOrJoin;

        onComplete(PhotonNetwork.inRoom);
        yield break;
    }


    /// <summary>
    /// Polls each frame until connected or the timeout passes. It only logs on timeout; callers
    /// check Connected afterwards.
    /// </summary>
    IEnumerator WaitForConnectionReadiness()
    {
        Timer connectionTimeout = new Timer(kNetworkConnectionTimeoutSeconds);
        while (Connected == false && connectionTimeout.HasElapsed == false)
        {
            yield return new WaitForEndOfFrame();
        }
        if (connectionTimeout.HasElapsed == true)
        {
            UnityEngine.Debug.LogWarning("ConnectionManager timed out connecting to Photon!");
        }

        yield break;
    }


    /// <summary>
    /// Returns empty outside a room. Inside a room it returns null when the key is absent or its
    /// value is not a string.
    /// </summary>
    public string GetCustomRoomProperty(string key)
    {
        if (PhotonNetwork.inRoom == true && PhotonNetwork.room != null)
        {
            object value = null;
            PhotonNetwork.room.customProperties.TryGetValue(key, out value);
            return value as string;
        }
        return string.Empty;
    }

}
