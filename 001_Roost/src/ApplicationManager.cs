using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using Roost;
using ExitGames.Client.Photon;
using Debug = Roost.Debug;

/// <summary>
/// Persistent singleton that owns the local GameState flow and, on the server only, the
/// ApplicationMode. The PhotonView is required because player selection, chat and state changes
/// travel as RPCs through it.
/// </summary>
[RequireComponent(typeof(PhotonView))]
[PersistantSingleton]
public class ApplicationManager : Singleton_MonoBehaviour<ApplicationManager>
{
  /// <summary>
  /// Photon ID for this scene view. Start asserts the view already carries it and assigns it again
  /// after setup.
  /// </summary>
  private const int ApplicationManagerSceneView = 1;

  public enum GameSetup
  {
    Default,
    Frontend,
    DeveloperSolo,
    DeveloperNetworked,
    FriendsGameBrowser
  };
  [SerializeField]
  private Prefabs m_prefabs = new Prefabs();
  [Serializable]
  public class Prefabs
  {
    public SteamInterface SteamInterface;
    public RWBYCamera RWBYCamera;
    public WorldUI WorldUI;
    public UIManager UIManager;
    public SFXManager SFXManager;
    public FXManager FXManager;
    public MusicManager MusicManager;
    public ConnectionManager ConnectionManager;
  };
  [SerializeField]
  private GameplayDatabase m_gameplayDatabase = null;

  /// <summary>
  /// Set by ChangeLocalState and cleared on every exit path of ChangeLocalState_Coroutine. While it
  /// is true, further ChangeLocalState calls are dropped, not queued.
  /// </summary>
  private bool m_changingState = false;

  private GameState m_state = null;
  private ApplicationMode m_mode = null;
  private GameData m_gameData = new GameData();
  private PlayerProfile m_playerProfile = new PlayerProfile();
  private PhotonView m_photonView;
  private bool m_forceFullFriendRefresh = false;
  private ExitGames.Client.Photon.Hashtable m_localPlayerPropertiesHashTable;
  private IList<OnlineUserData> m_photonFriendsList = null;
  private string m_gameChatLog = string.Empty;
  private PlayerInput m_playerInput = null;
  private Timer m_inactivityTimer = null;

  public GameState State { get { return m_state; } }
  public ApplicationMode Mode { get { return m_mode; } }
  public GameData Data { get { return m_gameData; } }
  public GameplayDatabase GameplayDatabase { get { return m_gameplayDatabase; } }
  public ExitGames.Client.Photon.Hashtable LocalPlayerProperties { get { return m_localPlayerPropertiesHashTable; } }
  public PlayerProfile Profile { get { return m_playerProfile; } }
  public string ChatLog { get { return m_gameChatLog; } }
  public PlayerInput PlayerInput { get { return m_playerInput; } }

  #region Startup and Initialization
  private void Awake()
  {
    // Any instance after the first returns here, so only the first instance spawns the persistent
    // managers.
    if (!InitializeSingletonInstance(this)) { return; }

    Debug.Assert(m_prefabs != null);
    Debug.Assert(m_prefabs.RWBYCamera != null);
    Debug.Assert(m_prefabs.WorldUI != null);
    Debug.Assert(m_prefabs.UIManager != null);
    Debug.Assert(m_prefabs.MusicManager != null);
    Debug.Assert(m_prefabs.ConnectionManager != null);

    // Runs first. In non-editor, non-debug builds the application quits if the file exists and
    // cannot be removed.
    DeleteSteamAppID();

    ProcessCommandLineArgs();

    Config.Initialize();

    GlobalSettings.Initialize();
    m_gameplayDatabase.Initialize();

    // the coroutine keeper is a MonoBehavior that lives in global memory; since the application manager is also global (not killed between levels)
    // this makes can be safely referenced by this method to start coroutines (which will otherwise be killed as part of changing the scene).
    CoroutineKeeper.Create();

    m_localPlayerPropertiesHashTable = new ExitGames.Client.Photon.Hashtable();
    // Loaded before ConnectionManager exists. Start publishes these properties, and Update keeps
    // "PlayerName" in step with the online display name.
    Config.ReadFile("player.txt", m_localPlayerPropertiesHashTable);

    // Spawn managers that dont' exist in the initial boot scene; these are persisting across all scenes
    // Note that each of these instantiated objects has its own Persistant mechanism to prevent them
    // from being destroyed as we toggle between scenes
    Util.InstantiatePrefab<SteamInterface>(m_prefabs.SteamInterface);
    Util.InstantiatePrefab<RWBYCamera>(m_prefabs.RWBYCamera);
    Util.InstantiatePrefab<UIManager>(m_prefabs.UIManager);
    Util.InstantiatePrefab<WorldUI>(m_prefabs.WorldUI);
    Util.InstantiatePrefab<MusicManager>(m_prefabs.MusicManager);
    Util.InstantiatePrefab<ConnectionManager>(m_prefabs.ConnectionManager);

    m_photonView = GetComponent<PhotonView>();
    Debug.Assert(m_photonView != null);


    // The profile is initialized here only when the online service is already connected at Awake.
    if (OnlineManager.Connected()) 
    {
      m_playerProfile.Initialize(OnUnlockedAchievement, GameplayDatabase.AchievementDatabase.GetData());
    }
  }

  void Start()
  {
    Debug.Assert(SteamInterface.Instance != null);
    Debug.Assert(RWBYCamera.Instance != null);
    Debug.Assert(UIManager.Instance != null);
    Debug.Assert(WorldUI.Instance != null);
    Debug.Assert(MusicManager.Instance != null);
    Debug.Assert(ConnectionManager.Instance != null);

    Debug.Assert(m_mode == null);
    // While this object has a PhotonView, we use it mostly for RPC's rather than DataSnapshots
    Debug.Assert(m_photonView != null);
    Debug.Assert(m_photonView.isSceneView);
    // Photon Views that are in the Scene have ID's manually assigned in Project Settings
    Debug.Assert(m_photonView.viewID == ApplicationManagerSceneView);
    Util.SetupPhotonView(this, m_photonView, ViewSynchronization.Unreliable);
    // Scene views must set their own ID's because Photon is not involved in setting up scene
    m_photonView.viewID = ApplicationManagerSceneView;

    // player input is initialized here, into a class-wide reference.
    // this allows UX elements to query player input.  Currently, this includes
    // the gamepad chooser screen, and various pause menu elements.  In comparison,
    // gameplay logic (player character input) is encapsulated by GameMode/LobbyMode
    m_playerInput = new PlayerInput();

    // A placeholder, so Update's assert and the state calls have a target. The real first state
    // comes from the switch below and may complete on a later frame.
    m_state = new GameState_Null();
    m_state.Initialize(null);

    ConnectionManager.Instance.Listener.event_PlayerConnected += this.OnNetworkPlayerJoined;
    ConnectionManager.Instance.Listener.event_PlayerDisconnected += this.OnNetworkPlayerDisconnected;
    ConnectionManager.Instance.Listener.event_NewMasterClient += OnMasterClientChanged;
    ConnectionManager.Instance.PublishLocalPlayerNetworkProperties();

    StartCoroutine(MaintainFriendsGamesList());
    ChatLogReset();

    // determine where in the game to startup
    switch (GlobalSettings.GameSetup)
    {
      case GameSetup.Default:  // bugfix (used for print build only) start the appplication to the title screen
      case GameSetup.Frontend: // used for debugging mainmenus and other areas that don't require gameplay
        ChangeLocalState(new GameState_Title(TitleScreen_OnAction));
        break;

      case GameSetup.DeveloperSolo: // used for creating a solo game, LAN or otherwise (PLAY TESTING!)
        ChangeLocalState(new GameState_CreateMatch(false, ConnectionManager.RoomPrivacy.Private, TitleScreen_OnAction));
        break;

      case GameSetup.DeveloperNetworked:  // Used when needing to test multiplayer networkin capabilities w/ another client (PLAY TESTING)
        ChangeLocalState(new GameState_CreateMatch(false, ConnectionManager.RoomPrivacy.Public, TitleScreen_OnAction));
        break;

      case GameSetup.FriendsGameBrowser:  // legacy; being used to exercise the ability to join new games.
        ChangeLocalState(new GameState_FriendsGamesList(FriendsGamesList_OnSelect, PlayFriends_CreateLobby, FriendsGamesList_OnBack));
        break;
    }
  }
  #endregion

  #region Core Functionality Methods
  void Update()
  {
    // Updated before the state so the state sees this frame's input.
    m_playerInput.Update(); // handles XInput.  In games, UnityEngine.Input is IGNORED.  Always query PlayerInput from ApplicationManager.

    Debug.Assert(m_state != null);
    m_state.Update();

    // Abort to safe state - unexpectedly not connected or no longer being the server
    if (m_state.RequireConnectedAndReady() && !ConnectionManager.Instance.Connected)
    {      
      AbortStateAndRecover();
    }

    // m_mode is only assigned on the server (SetCurrentApplicationMode asserts IsServer). Losing
    // the server role while a mode is active aborts to the shell instead of running the mode.
    if (m_mode != null) // currently in an application mode that may or may not be component mode
    {
      if (!ConnectionManager.Instance.IsServer)
      {
        Debug.LogWarning("The game instance has lost it's identity as the session server!");
        AbortStateAndRecover();
      }
      else
      {
        m_mode.Update();
      }
    }

    // Use player name synched to steam username
    if (OnlineManager.Connected())
    {
      string oldPlayerName = Config.Find(ApplicationManager.Instance.LocalPlayerProperties, "PlayerName", string.Empty);
      OnlineUserData localUser = OnlineManager.GetLocalUser(0);
      // Republishes only when the online name is non-empty and differs from the stored one, not
      // every frame.
      if (!string.IsNullOrEmpty(localUser.DisplayName) && string.Compare(oldPlayerName, localUser.DisplayName) != 0)
      {
        Config.Set(ApplicationManager.Instance.LocalPlayerProperties, "PlayerName", localUser.DisplayName);
        ConnectionManager.Instance.PublishLocalPlayerNetworkProperties();
      }
    }

    // kick players off after inactivity, regardless of where they are
    if (this.PlayerInput.AnyInputDetected || OnlineManager.Connected() && m_inactivityTimer == null) // Manage inactivity for "active multiplayer" states, including those with a timer (e.g. LobbyMode)
    {
      m_inactivityTimer = new Timer(GlobalSettings.InactivityTimeoutSeconds);
    }

    // Expiry only acts while connected. It clears the timer first, so recovery starts once per
    // expiry, and passes true so the main menu shows the logged-out message.
    if (ConnectionManager.Instance.Connected && m_inactivityTimer != null && m_inactivityTimer.HasElapsed)
    {
      m_inactivityTimer = null;
      AbortStateAndRecover(true);
    }

    m_playerProfile.Update();
  }
  #endregion

  #region GameData Accessors
  public void SignalGameLoadedAndReady()
  {
    Debug.Assert(ConnectionManager.Instance.Connected);
    Debug.Assert(Data.GetPlayerDataFromPhotonPlayer(PhotonNetwork.player) != null);
    m_photonView.RPC("SignalGameLoadedAndReady_RPC", PhotonTargets.MasterClient, PhotonNetwork.player.ID);
  }
  /// <summary>
  /// Client to master client. The caller must already have PlayerData; the master logs, rather than
  /// throws, on an unknown ID.
  /// </summary>
  [PunRPC]
  void SignalGameLoadedAndReady_RPC(int clientPhotonPlayerID)
  {
    Debug.Assert(ConnectionManager.Instance.IsServer);
    PlayerData player = Data.GetPlayerDataFromPhotonPlayerID(clientPhotonPlayerID);
    if (player != null)
    {
      Debug.Log(String.Format("SignalGameLoadedAndReady({0})", player.DisplayName));
      player.LoadedAndReady = true;
    }
    else
    {
      Debug.Log(String.Format("SignalGameLoadedAndReady({0}) failed to locate PhotonPlayer!", clientPhotonPlayerID));
    }
  }
  public void SelectCharacterDefinition(PlayableCharacterDefinition characterDefinition)
  {
    Debug.Assert(characterDefinition != null);
    m_photonView.RPC("SelectCharacterDefinition_RPC", PhotonTargets.MasterClient, PhotonNetwork.player.ID, characterDefinition.ID);
  }
  [PunRPC]
  void SelectCharacterDefinition_RPC(int photonPlayerID, string characterDefinitionID)
  {
    // NOTE - sent to MasterClient only

    Debug.Assert(ConnectionManager.Instance.IsServer);

    // Runs on the master only. An unknown definition or player is logged and the selection left
    // unchanged.
    PlayableCharacterDefinition characterDefinition = GameplayDatabase.PlayableCharacters.Find(characterDefinitionID);
    if (characterDefinition == null)
    {
      Debug.LogError(String.Format("Could not find characterDefinition ID '{0}'", characterDefinitionID));
      return;
    }

    PlayerData playerData = Data.GetPlayerDataFromPhotonPlayerID(photonPlayerID);
    if (playerData == null)
    {
      Debug.LogError(String.Format("Could not find player for photonPlayerID '{0}'", photonPlayerID));
      return;
    }

    playerData.CharacterDefinitionID = characterDefinitionID;
  }
  #endregion

  #region PreGame to Game Lobbys
  /// <summary>
  /// Server only. Networked objects are destroyed and LobbyMode (with new GameData) is started
  /// before the RPC. PhotonTargets.All includes this client, so the server also loads the menu
  /// scene and enters the lobby state.
  /// </summary>
  public void ReturnToLobby()
  {
    Debug.Assert(ConnectionManager.Instance.IsServer);
    PhotonNetwork.DestroyAll();

    bool hostMigration = false;  // this is an orchestrated event triggered by the session host
    BeginLobbyMode(hostMigration);
    m_photonView.RPC("ReturnToLobby_RPC", PhotonTargets.All);
  }
  [PunRPC]
  void ReturnToLobby_RPC()
  {
    StartCoroutine(ReturnToLobby_Coroutine());
  }
  IEnumerator ReturnToLobby_Coroutine()
  {
    // The menu scene is loaded before the pre-game lobby state is entered, so that state starts in
    // the new scene.
    yield return StartCoroutine(ReturnToShellUI_Coroutine());
    EnterPreGameLobbyState();
  }
  #endregion

  #region Player Activity
  /// <summary>
  /// Also called for every player whenever a server mode starts. Only the server allocates, and
  /// only for players with no PlayerData yet, so repeated calls do not duplicate slots. When no
  /// slot is free, the connection is closed.
  /// </summary>
  void OnNetworkPlayerJoined(PhotonPlayer newPlayer)
  {
    Debug.Assert(newPlayer != null);
    Debug.Log(String.Format("ApplicationManager.OnNetworkPlayerJoined({0})", newPlayer.name));

    // notify server we have a new player
    if (ConnectionManager.Instance.IsServer && GameManager.Instance.GameData.GetPlayerDataFromPhotonPlayer(newPlayer) == null)
    {
      PlayerData playerData = GameManager.Instance.GameData.GetFirstUnallocatedPlayerData();
      if (playerData != null)
      {
        playerData.ValidPlayer = true;
        playerData.PhotonPlayerID = newPlayer.ID;
        // Gives the joining player a fresh TransientData instead of inheriting values left in the
        // reused slot.
        playerData.Transient = new PlayerData.TransientData(); // the starting experience and skill points as read at start
        GameManager.Instance.ShowTitleMessage("PLAYER CONNECTED", String.Format("{0} has joined the fight.", playerData.DisplayName));
      }
      else
      {
        // we are unable to allocate a new player - kill this connection
        PhotonNetwork.CloseConnection(newPlayer);
      }
    }
  }
  void OnNetworkPlayerDisconnected(PhotonPlayer disconnectedPlayer)
  {
    Debug.Assert(disconnectedPlayer != null);
    Debug.Log(String.Format("ApplicationManager.OnNetworkPlayerDisconnected({0}) ({1})", disconnectedPlayer.name, disconnectedPlayer.ID == PhotonNetwork.player.ID ? "local" : "remote"));

    // the nice thing about PUN disconnection callbacks, is that the ID will still be valid (for comparison and lookup)
    if (ConnectionManager.Instance.IsServer)
    {
      // Server only: the disconnected player's character is destroyed over the network and the
      // slot reset, so a later joiner can reuse it.
      PlayerData playerData = Data.GetPlayerDataFromPhotonPlayer(disconnectedPlayer);
      if (playerData != null)
      {
        PlayerCharacter playerCharacter = playerData.GetPlayerCharacter();   
        if (playerCharacter != null)
        {
          Util.NetworkDestroy(playerCharacter.gameObject);
        }
        Data.ResetPlayerData(playerData);
        GameManager.Instance.ShowTitleMessage("PLAYER DISCONNECTED", "Adjusting difficulty...");
      }
    }
  }
  #endregion

  #region Master Client
  void OnMasterClientChanged(PhotonPlayer newMaster)
  {
    Debug.Assert(null != newMaster);
    if (newMaster.ID == PhotonNetwork.player.ID)  // Are we are the new master ?
    {
      Debug.Log("We just became the master client");
      StartCoroutine(AssumeAuthority());
    }
  }
  IEnumerator AssumeAuthority()
  {
    // this is critical; without it, objects spawned in the meantime fail to
    // set their owners properly, resulting in owner fields not being serialized
    yield return new WaitForEndOfFrame();

    // when assuming control, keep everyone in the game to receive room property changes
    ConnectionManager.Instance.RoomProperties.SetCustomRoomProperties(PhotonNetwork.room.customProperties);

    bool hostMigration = true;  // if we're assuming authority at this point, it means the host left... or we did
    // The lobby branch replaces GameData through BeginLobbyMode. Only the game branch restores the
    // Transient data cached by CacheGameData, and it does so before the mode replays players and
    // initializes.
    if (ConnectionManager.Instance.InPreGameLobby)
    {
      Debug.Log("Assuming authority into LobbyMode...");
      BeginLobbyMode(hostMigration);
    }
    else // not in the pre-game lobby, so probably in the game lobby
    {
      Debug.Log("Assuming authority into GameMode...");
      RestoreFromCachedGameData();
      BeginGameMode(hostMigration);     // sets up the authoritiative AppMode (lobby or game)
    }   
  }
  #endregion

  #region Serialization
  void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
  {
    Debug.Assert(m_gameData != null);
    m_gameData.OnPhotonSerializeView(stream, info);
  }
  #endregion

  #region Friends Games Lobby
  IEnumerator MaintainFriendsGamesList()
  {
    NetworkListener.PlayerListUpdateEvent onFriendListUpdated = (IList<OnlineUserData> friendsList) => { m_photonFriendsList = friendsList; };
    ConnectionManager.Instance.Listener.event_FriendsListUpdated += onFriendListUpdated;

    // Refreshes every 60 seconds, or sooner when a forced refresh is requested. The handler is
    // subscribed once and the loop runs for this object's lifetime.
    while (true)
    {
      IList<OnlineUserData> friendsToQuery = OnlineManager.GetLocalUserFriends(0);
      ConnectionManager.Instance.RefreshFriendsList(friendsToQuery);
      Timer updateCooldown = new Timer(60);

      // The flag is polled once per frame. A forced refresh breaks the wait early and is cleared
      // before the next request.
      while(!updateCooldown.HasElapsed && !m_forceFullFriendRefresh)
      {
        yield return new WaitForEndOfFrame();
      }      

      if (m_forceFullFriendRefresh)
      {
        Debug.Log("Forced full refresh!");
        m_forceFullFriendRefresh = false;
      }
    }
  }

  public void ForceRefreshFriendList()
  {
    m_forceFullFriendRefresh = true;
  }

  /// <summary>
  /// Gets a list of status-updated friends and games currently available
  /// </summary>
  /// <returns>a status-updated friends and games list.  If a problem is encountered, NULL will be returned.</returns>
  public IList<OnlineUserData> GetFriendsInGames()
  {
    // Offline this yields an empty read-only list. Friends with matching Photon data are replaced
    // by that entry, matched by ID, and only online friends with a non-empty CurrentRoom are
    // returned.
    IList<OnlineUserData> friendsList = OnlineManager.Connected() ? OnlineManager.GetLocalUserFriends(0) : null;

    // search the photon friends list for matching friends
    List<OnlineUserData> returnList = new List<OnlineUserData>();
    if (friendsList != null)
    {
      returnList.AddRange(friendsList);
    }

    if (m_photonFriendsList != null)
    {
      // matchup, when possible, the steam friend data to photon friend data for updated precision
      for (int friendIndex = 0; friendIndex < returnList.Count; ++friendIndex)
      {
        OnlineUserData photonFriendUser = m_photonFriendsList.Where(x => x.ID.Equals(returnList[friendIndex].ID)).FirstOrDefault();
        if (photonFriendUser != null)
        {
          returnList[friendIndex] = photonFriendUser;
        }
      }
    }

    // return only the friends that are actually in games
    var inGames = returnList != null ? returnList.Where(x => x.Online && !string.IsNullOrEmpty(x.CurrentRoom)).ToList().AsReadOnly() : null;
    return inGames;
  }
  #endregion

  #region Chat Functions
  public void SendChatMessage(string text)
  {
    // All includes the sender, so one's own message reaches the log through the RPC like everyone
    // else's.
    m_photonView.RPC("SendChatMessage_RPC", PhotonTargets.All, PhotonNetwork.player.ID, text);
  }
  [PunRPC]
  void SendChatMessage_RPC(int senderID, string text)
  {
    PlayerData playerData = Data.GetPlayerDataFromPhotonPlayerID(senderID);
    // An unknown sender ID is logged with an empty name.
    HandleChatMessage(playerData != null ? playerData.DisplayName : string.Empty, text);
  }
  void HandleChatMessage(string sender, string text)
  {
    // Appends one line per message: a log of "" with sender "P1" and text "hi" becomes "P1: hi"
    // plus a newline.
    m_gameChatLog = String.Format("{0}{1}: {2}{3}", m_gameChatLog, sender, text, Environment.NewLine);
  }
  void ChatLogReset()
  {
    m_gameChatLog = string.Empty;
  }
  #endregion

  #region Game States
  /// <summary>
  /// Server only. The local player switches through ChangeLocalState; every other valid player
  /// receives only the state's type ID, so the remote copy is built from that ID without this
  /// instance's constructor arguments. The returned value is whatever m_state holds when
  /// ChangeLocalState returns, cast to T. That is the new state only if the switch completed before
  /// the first yield. A request dropped during another transition, or a state still waiting for a
  /// connection, returns the previous state or null.
  /// </summary>
  public T ChangeGlobalClientState<T>(GameState newState) where T : GameState
  {
    // NOTE: SERVER RESTRICTED, ONLY CALL ON SERVER
    Debug.Assert(ConnectionManager.Instance.IsServer);
    Debug.Assert(newState != null);

    foreach (PlayerData player in GameManager.Instance.GameData.ValidPlayers)
    {
      PhotonPlayer photonPlayer = player.GetPhotonPlayer();
      Debug.Assert(photonPlayer != null);

      if (photonPlayer == PhotonNetwork.player)
      { // don't broadcast to self.  State changes itself both locally, and on the Masterclient
        ChangeLocalState(newState);
      }
      else
      { // send RPC to remote
        ChangeIndividualClientState(photonPlayer, newState.GetType());
      }
    }

    // Notice - CALLED ON SERVER ONLY
    return m_state as T;  // so we can query the state's properties if necessary
  }
  public void ChangeIndividualClientState(PhotonPlayer targetPlayer, System.Type stateType)
  {
    // NOTE: SERVER RESTRICTED, ONLY CALL ON SERVER
    Debug.Assert(ConnectionManager.Instance.IsServer);
    Debug.Assert(targetPlayer != null);
    Debug.Assert(stateType != null);

    m_photonView.RPC("ChangeState_RPC", targetPlayer, GameState.GetSerializationTypeID(stateType));
  }
  /// <summary>
  /// Received by remote clients. An unknown type ID leaves the current state and is only logged.
  /// </summary>
  [PunRPC]
  void ChangeState_RPC(int stateTypeID)
  {
    // Received by remote client of global shell state has changed

    GameState state = GameState.CreateFromSerializationTypeID(stateTypeID);
    if (state != null)
    {
      ChangeLocalState(state);
    }
    else
    {
      Debug.LogError(String.Format("ChangeState_RPC({0}) failed!", stateTypeID));
    }
  }

	// this function keeps multiple requests for state-change from coming in during a state transition. It also serves as a status bool
	// indicating that the application is still in the middle of switching states, and thus should consider itself incomplete in the transition.
	void ChangeLocalState(GameState newState)
	{
		// Drops the request while another transition is running, so callers cannot assume it took
		// effect.
		if (!m_changingState)
		{
			m_changingState = true;
			StartCoroutine (ChangeLocalState_Coroutine (newState));
		} 
	}

  /***
	 * Tears down state, does mode clean up, and prepares for the next possible stare.
	 * ***/
  IEnumerator ChangeLocalState_Coroutine(GameState newState)
  {
    // NOTE: called locally, by either RPC from server, or by server directly on itself.
    Debug.Assert(newState != null);
    Debug.Log(String.Format("ChangeState({0}) called", newState.GetType().ToString()));

    // Steps: a request for the current type ID is ignored. States needing a connection first
    // connect and wait until Ready, and keep the old state if that fails. Then the old state ends
    // and the new one initializes. Every exit clears m_changingState.
    if (m_state != null && m_state.GetTypeID() == newState.GetTypeID())
    {
      Debug.Log(String.Format("ChangeState({0}) but we were already in that state, ignored", m_state.GetType().ToString()));
      
			m_changingState = false;

			yield break;
    }

    if (newState.RequireConnectedAndReady())
    {
      // initialize connection if we are not already connected
      if (!ConnectionManager.Instance.Connected)
      {
        bool finishedConnecting = false;
        // The success flag is ignored here; the Connected and Ready check below decides the
        // outcome.
        ConnectionManager.Instance.InitializeMasterServerConnection(GlobalSettings.Version, (success) => { finishedConnecting = true; }); // async
        while (!finishedConnecting)
        {
          yield return new WaitForEndOfFrame();
        }
      }

      // Waits only while still connected, so a dropped connection ends the wait instead of hanging
      // it.
      while (ConnectionManager.Instance.Connected && !ConnectionManager.Instance.Ready)
      {
        yield return new WaitForEndOfFrame();
      }

      // Abort to safe state if not connected or ready
      if (!ConnectionManager.Instance.Connected || !ConnectionManager.Instance.Ready)
      {
				m_changingState = false;
        yield break;
      }
    }

    // Exit old state, and release any resources as appropriate
    if (m_state != null)
    {
      // OnEndState receives the incoming state and Initialize receives the outgoing one, so each
      // side can see the other across the switch.
      m_state.OnEndState(newState);
    }

    // Enter the new state, and have it allocate and resources as appropriate
    GameState oldState = m_state;
    m_state = newState;
    m_state.Initialize(oldState);
    int stateTypeID = m_state.GetTypeID();
    
    // The chat log is cleared on entering the pre-game lobby or the main menu, which bounds what
    // it accumulates.
    if (GameState.GetSerializationTypeID(typeof(GameState_PreGameLobby)) == stateTypeID ||
        GameState.GetSerializationTypeID(typeof(GameState_MainMenu)) == stateTypeID)
    {
      ChatLogReset();
    }

		m_changingState = false;

    yield break;
  }
  #endregion

  #region Abort and Recover
  public Coroutine AbortStateAndRecover(bool inactivityLogout = false)
  {
    return StartCoroutine(AbortStateAndRecover_Coroutine(inactivityLogout));
  }
  /// <summary>
  /// Order matters. The server mode ends while the connection still exists, the shell state is
  /// requested, and then the coroutine waits for the disconnect callback. Only after that are
  /// GameData replaced and a menu scene loaded.
  /// </summary>
  IEnumerator AbortStateAndRecover_Coroutine(bool inactivityLogout = false)
  {
    Debug.LogWarning("AbortStateAndRecover_Coroutine() called...");

    if (m_mode != null)
    {
      EndApplicationMode();
    }
    ChangeLocalState(new GameState_ReturnToShell());

    bool finishedDisconnecting = false;
    ConnectionManager.Instance.Disconnect(() => { finishedDisconnecting = true; }); // async
    while (!finishedDisconnecting)             // wait for disconnection callback to be triggered
    {
      yield return new WaitForEndOfFrame();
    }
    m_gameData = new GameData(); // clear game data ToString calls on destroyed UI elements

    // return to shell UI
    yield return StartCoroutine(ReturnToShellUI_Coroutine());

    TitleScreen_OnAction();

    if (inactivityLogout)
    {
      // The cast only succeeds if TitleScreen_OnAction switched to the main menu synchronously. If
      // a state change was already in progress, that request is dropped and m_state is some other
      // state.
      GameState_MainMenu mainMenuState = m_state as GameState_MainMenu;
      Debug.Assert(mainMenuState != null);
      mainMenuState.ShowLoggedOutMessage();
    }

    yield break;
  }
  #endregion

  #region Level Loading
  public void LoadLevel(LevelDefinition levelDefinition)
  {
    Debug.Assert(levelDefinition != null);
    
    Debug.Log("LOADING LEVEL: " + levelDefinition.SceneName);

    // On the server the requested level must match the level published for the room.
    if (ConnectionManager.Instance.IsServer)
    {
      Debug.Assert(null != ConnectionManager.Instance.TryGetServerLevelDefinition());
      Debug.Assert(levelDefinition.ID.Equals(ConnectionManager.Instance.GetServerLevelDefinition().ID));
    }

    RWBYCamera.Instance.Reset();
    Debug.Log(String.Format("Application.LoadLevel({0})", levelDefinition.SceneName));
    Application.LoadLevel(levelDefinition.SceneName);
  }

  public LevelDefinition GetInitialLevelDefinition()
  {
    LevelDefinition levelDefinition = null;

    // use the RWBY.txt config setting
    if (GlobalSettings.UseCampaign)
    {
      // A campaign starts at its first level and fixes Data.CampaignID. If the campaign or level
      // ID does not resolve, the database default is used.
      CampaignDefinition campaignDefinition = GameplayDatabase.CampaignDefinitionDatabase.Find(GlobalSettings.CampaignID);
      if (campaignDefinition != null)
      {      
        Data.CampaignID = campaignDefinition.ID;  // all members will stick to the campaignid in the gamedata
        levelDefinition = campaignDefinition.Levels.FirstOrDefault();
      }
    }
    else
    {
      levelDefinition = GameplayDatabase.LevelDefinitionDatabase.Find(GlobalSettings.LevelID);
    }

    if (levelDefinition == null)
    {
      Debug.Log(String.Format("Could not resolve level definition. Check RWBY.txt.  Resorting to default!"));
      levelDefinition = GameplayDatabase.LevelDefinitionDatabase.GetDefault();
    }

    Debug.Assert(levelDefinition != null);
    return levelDefinition;
  }

  public bool IsInPlayableLevel()
  {
    // A scene not found in the database counts as not playable, so IsInStartScene is true there.
    LevelDefinition currentLevelDefintion = GetCurrentLevelDefinition();
    return currentLevelDefintion != null ? currentLevelDefintion.IsPlayable : false;
  }

  public bool IsInStartScene()
  {
    return IsInPlayableLevel() == false;
  }

  public LevelDefinition GetCurrentLevelDefinition()
  {
    return GameplayDatabase.LevelDefinitionDatabase.FindLevelFromSceneName(Application.loadedLevelName);
  }

  public LevelDefinition GetRandomMenuLevelDefinition()
  {
    LevelDefinition[] menuLevelDefinitions = GameplayDatabase.LevelDefinitionDatabase.GetData().Where(levelDefintion => levelDefintion.IsMenuLevel).ToArray();
    Debug.Assert(menuLevelDefinitions != null);
    Debug.Assert(menuLevelDefinitions.Length > 0);

    // Random.Range with int bounds excludes the maximum, so the index stays within the array.
    LevelDefinition menuLevel = menuLevelDefinitions[UnityEngine.Random.Range(0, menuLevelDefinitions.Length)];
    Debug.Assert(menuLevel != null);
    Debug.Assert(menuLevel.IsPlayable == true);

    return menuLevel;
  }
  #endregion

  #region ApplicationMode
  /// <summary>
  /// Server only. The old mode is cleaned up before the new one is assigned. Every connected player
  /// is replayed through OnNetworkPlayerJoined before Initialize, so the new mode starts with
  /// player slots already allocated. Passing null simply ends the current mode.
  /// </summary>
  private void SetCurrentApplicationMode(ApplicationMode mode, bool hostMigration)
  {
    Debug.Assert(ConnectionManager.Instance.IsServer);

    if (m_mode != null)
    {
      m_mode.CleanUp();
      m_mode = null;
    }

    m_mode = mode;

    // initialize new mode...
    if (m_mode != null)
    {
      // tickle new mode into learning about players
      foreach (PhotonPlayer player in PhotonNetwork.playerList)
      {
        OnNetworkPlayerJoined(player);
      }

      m_mode.Initialize(hostMigration);
    }
  }

  public void BeginGameMode(bool hostMigration)
  {
    Debug.Log("ApplicationManager.BeginGameMode() called");
    SetCurrentApplicationMode(new GameMode(), hostMigration);
  }

  public void BeginLobbyMode(bool hostMigration)
  {
    // The fresh GameData means the join replay in SetCurrentApplicationMode allocates slots from
    // empty, so no previous lobby's players carry over.
    m_gameData = new GameData();  // purge players from any previous lobby...
    SetCurrentApplicationMode(new LobbyMode(), hostMigration);
  }

  public void EndApplicationMode()  // can only be called on the server
  {
    Debug.Assert(m_mode != null);
    Debug.Log("ApplicationManager.EndApplicationMode() called");
    SetCurrentApplicationMode(null, false);
  }
  #endregion

  #region Shell UI Operations
  IEnumerator ReturnToShellUI_Coroutine()
  {
    RWBYCamera.Instance.DepthOfField.enabled = true;
    RWBYCamera.Instance.Reset();
    
    LevelDefinition levelDefinition = GetRandomMenuLevelDefinition();
    if (levelDefinition != null)
    {
      Application.LoadLevel(levelDefinition.SceneName);
    }
    else
    {
      Application.LoadLevel(Application.loadedLevelName);
    }
    
    // WAIT FOR LEVEL TO LOAD ...
    yield return new WaitForEndOfFrame();
    yield return new WaitForEndOfFrame();
  }
  void TitleScreen_OnAction()
  {
    ChangeLocalState(
      new GameState_MainMenu(
        onPlayOnline:MainMenuScreen_OnPlayOnline,
        onPlayOffline:MainMenuScreen_OnPlayOffline,
        onOptions:MainMenuScreen_OnOptions,
        onExtras:MainMenuScreen_OnExtras,
        onExit:MainMenuScreen_OnExit
      )
    );
  }
  void MainMenuScreen_OnPlayOnline()
  {
    ChangeLocalState(
      new GameState_PlayOnlineMenu(
        onQuickGame: PlayOnline_QuickGame,
        onJoinNewGame: PlayOnline_JoinNewGame,
        onPlayFriends: PlayOnline_PlayFriends,
        onBack: PlayOnline_Back
      )
    );
  }
  void MainMenuScreen_OnPlayOffline()
  {
    Debug.Log("Play Offline not implemented - get some friends and go online!");
  }
  void MainMenuScreen_OnOptions()
  {
    ChangeLocalState(
      new GameState_Settings(
        onBack: TitleScreen_OnAction
      )
    );
  }
  void MainMenuScreen_OnExtras()
  {
    Debug.Log("Extras button clicked");
    // NO EXTRAS IMPLEMENTED AT THIS TIME
  }
  void MainMenuScreen_OnExit()
  {
    Debug.Log("Exit button clicked");
    Application.Quit();
  }
  void PlayOnline_QuickGame()
  {
    ChangeLocalState(
      new GameState_JoinRandomMatch(
        GameState_JoinRandomMatch.Pathway.Quick,
        onJoinFailed: PlayOnline_CreateNewGame_DefaultPublic
      )
    );
  }
  void PlayOnline_JoinNewGame()
  {
    ChangeLocalState(
      new GameState_JoinRandomMatch(
        GameState_JoinRandomMatch.Pathway.JoinNew,
        onJoinFailed: PlayOnline_CreateNewGame_DefaultPublic
      )
    );
  }
  void PlayOnline_PlayFriends()
  {
    ChangeLocalState(
      new GameState_FriendsGamesList(
        onSelectItem: FriendsGamesList_OnSelect,
        onCreateLobby: PlayFriends_CreateLobby,
        onBack: FriendsGamesList_OnBack
      )
    );
  }
  void PlayOnline_CreateNewGame_DefaultPublic()
  {
    ChangeLocalState(
      new GameState_CreateMatch(
        true,
        ConnectionManager.RoomPrivacy.Public,
        TitleScreen_OnAction
      )
    );
  }
  void PlayFriends_CreateLobby()
  {
    ChangeLocalState(
      new GameState_CreateMatch(
        true,
        privacy: ConnectionManager.RoomPrivacy.Private,
        onCreateFailed: PlayOnline_PlayFriends
      )
    );
  }
  void PlayOnline_Back()
  {
    TitleScreen_OnAction();
  }
  void FriendsGamesList_OnSelect(OnlineUserData selection)
  {
    // attempt to join this game
    if (selection == null)
    {
      Debug.LogError("Cannot join null friend game!");
    }
    else if (selection.Joinable && !string.IsNullOrEmpty(selection.CurrentRoom))
    {
      Debug.Log(String.Format("Attempting to join friend '{0}' game in room '{1}'...", selection.DisplayName, selection.CurrentRoom));
      ChangeLocalState(
        new GameState_JoinTargetMatch(
          selection.CurrentRoom,
          onJoinFailed: PlayOnline_PlayFriends)
      );
    }
    else
    {
      Debug.Log(String.Format("Friend '{0}' game selected, but it does not appear to be joinable!", selection.DisplayName));
    }
  }
  void FriendsGamesList_OnRefresh()
  {
    m_forceFullFriendRefresh = true;
  }
  void FriendsGamesList_OnBack()
  {
    MainMenuScreen_OnPlayOnline();
  }
  #endregion

  #region PreGame Lobby
  void PreGameLobbyScreen_OnStartGame()
  {
    if (!ConnectionManager.Instance.Connected)
    {
      Debug.LogWarning("PreGameLobbyScreen unable to start game - we lost our network connection!");
      return;
    }

    if (!ConnectionManager.Instance.IsServer)
    {
      Debug.LogWarning("PreGameLobbyScreen unable to start game - we are not the server!");
      return;
    }

    bool hostMigration = false;
    BeginGameMode(hostMigration);
  }
  void PreGameLobbyScreen_OnBack()
  {
    if (m_mode != null) // currently in an application mode that may or may not be component mode
    {
      EndApplicationMode();
    }
    ConnectionManager.Instance.LeaveRoom();
    MainMenuScreen_OnPlayOnline();
  }

  public void EnterPreGameLobbyState()  // Call this to transition to the PreGameLobby
  {
    ChangeLocalState(
      new GameState_PreGameLobby(
        onStartGame:PreGameLobbyScreen_OnStartGame, 
        onBack:PreGameLobbyScreen_OnBack)
    );
  }
  #endregion

  #region Platform Interop Extensions
  void DeleteSteamAppID()
  {
    // Skipped in the editor and in debug builds.
    if (Application.isEditor || Debug.isDebugBuild) { return; }

    // note: STEAM - this step is required for Steamworks distribution, as a side effect of Facepunch implementation
    if (File.Exists("steam_appid.txt"))
    {
      try { File.Delete("steam_appid.txt"); }
      catch (Exception exception) { Debug.LogError(exception.Message); }

      if (File.Exists("steam_appid.txt"))
      {
        Debug.LogError("Unable to delete steam_appid.txt");
        Application.Quit();
      }
    }
  }
  void ProcessCommandLineArgs()
  {
    string commandString = Environment.CommandLine;
    string[] argTokens = Environment.GetCommandLineArgs();
    Debug.Log(String.Format("Application launched as '{0}' with args: {1}", commandString, String.Join(", ", argTokens)));

    foreach (string argToken in argTokens)
    {
      // Any argument starting with "+connect" opens the friends game browser at startup.
      if (argToken.StartsWith("+connect"))
      {
        GlobalSettings.GameSetup = GameSetup.FriendsGameBrowser;  // force load to game browser
      }
    }
  }
  #endregion

  #region Player Profile
  void OnUnlockedAchievement(Achievement unlockedAchievement)
  {
    Debug.Assert(unlockedAchievement != null);
    m_state.UnlockAchievement(unlockedAchievement);
  }
  #endregion

  #region Data Marshalling
  /// <summary>
  /// Caches game Data, in anticipation of a host migration
  /// </summary>
  public void CacheGameData()
  {
    // Builds a new StoredTransient from each valid player's Transient. AssumeAuthority reads it
    // back through RestoreFromCachedGameData after a host change.
    Debug.Assert(ConnectionManager.Instance.IsServer);

    // cache local data from PlayerData.Transient to PlayerData.Stored
    Debug.Assert(m_gameData != null);
    foreach (PlayerData playerData in m_gameData.ValidPlayers)
    {
      playerData.StoredTransient = new PlayerData.TransientData(playerData.Transient);
    }
  }

  /// <summary>
  /// Restores game Data cached in anticipation of a host migration
  /// </summary>
  public void RestoreFromCachedGameData()
  {
    // The reverse of CacheGameData. Players with no cached data get a TransientData built from
    // whatever StoredTransient holds.
    Debug.Assert(ConnectionManager.Instance.IsServer);

    // restore cache to player data
    Debug.Assert(m_gameData != null);
    foreach (PlayerData playerData in m_gameData.ValidPlayers)
    {
      playerData.Transient = new PlayerData.TransientData(playerData.StoredTransient);
    }
  }
  #endregion
};
