using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using Steamworks;

using Roost;

[Roost.PersistantSingleton]
public class SteamInterface : Singleton_MonoBehaviour<SteamInterface>, IOnlineService
{
  public const int kPCUserIndex = 0;                                    // PC game will always be user 0

  private const int kMaximumCloudStorageBytes = 1 * 1024 * 1024;        // maximum bytes of data allowed for Cloud storage, per key

  private const string kLobbyDataKey_PhotonLobbyName = "RWBY_Photon_Lobby";
  private const string kLobbyDataKey_PhotonRoomName = "RWBY_Photon_Room";
  private const string kLobbyDataKey_RoomStatus = "RWBY_Room_Status";
  private const string kLobbyDataKey_Players = "RWBY_Room_Players";
  private const string kLobbyDataKey_MagicStatus = "status";
  private const string kLobbyDataKey_MagicConnect = "connect";
  private const string kLobbyDataValue_PhotonLobbyNameDefault = "RWBY";

  private CGameID RWBYGameID;

  private bool m_ready;

  private Coroutine m_workPumpCoroutine;

  private SteamLobbyData m_lobbyData;

  private Dictionary<CSteamID, SteamFriendData> m_friendsList;

  private Callback<GameOverlayActivated_t> m_gameOverlayActivated;
  private Callback<LobbyCreated_t> m_lobbyCreated;
  private bool m_creatingLobby;
  private Callback<LobbyEnter_t> m_lobbyEntered;
  private bool m_enteringLobby;
  private Callback<LobbyDataUpdate_t> m_lobbyDataUpdated;
  private Callback<LobbyInvite_t> m_lobbyInviteReceived;

  private readonly string kCloudStorageFileNameFormat = "RWBY.SteamCloud.{0}.json";

  public SteamInterface() : base()
  {
  }

  #region IOnlineService

  private class SteamLobbyData
  {
    public SteamLobbyData()
    {
      id = CSteamID.Nil;
      photonLobby = null;
      photonRoom = null;
    }

    public bool IsValid()
    {
      return null != photonLobby
        && false == string.IsNullOrEmpty( photonRoom );
    }

    public void SetFromRichPresence( SteamFriendData steamFriend, string lobbyName, string roomName, string status, string players )
    {
      if ( 0 != string.Compare( lobbyName, photonLobby ) )
        {
        SteamLog( string.Format( "Setting Friend '{0}' lobby name to '{1}' from Steam Rich Presence", steamFriend.GetPersonaName(), lobbyName ) );
        }

      if ( 0 != string.Compare( roomName, photonRoom ) )
        {
        SteamLog( string.Format( "Setting Friend '{0}' room name to '{1}' from Steam Rich Presence", steamFriend.GetPersonaName(), roomName ) );
        }

      photonLobby = lobbyName;
      photonRoom = roomName;
      roomStatus = status;
      playerStatus = players;
    }

    public CSteamID id;

    public string photonLobby;
    public string photonRoom;
    public string roomStatus;
    public string playerStatus;
    }

  private class SteamFriendData
  {
    public enum AvatarSize
    {
      Small,
      Medium,
      Large,
    }

    public SteamFriendData()
    {
      steamID = CSteamID.Nil;
      steamLobby = new SteamLobbyData();
    }

    public SteamFriendData( CSteamID inSteamID )
    {
      steamID = inSteamID;
      steamLobby = new SteamLobbyData();
    }

    public string GetPersonaName()
    {
      return SteamManager.Initialized ? SteamFriends.GetFriendPersonaName( steamID ) : string.Empty;
    }

    public EPersonaState GetPersonaState()
    {
      EPersonaState status = SteamManager.Initialized ? SteamFriends.GetFriendPersonaState( steamID ) : EPersonaState.k_EPersonaStateOffline;

      return status;
    }

    public FriendGameInfo_t GetFriendGameInfo()
    {
      FriendGameInfo_t gameInfo = new FriendGameInfo_t();

      if ( SteamManager.Initialized )
        {
        if ( false == SteamFriends.GetFriendGamePlayed( steamID, out gameInfo ) )
          {
          gameInfo = new FriendGameInfo_t();
          }
        }

      return gameInfo;
    }

    public bool IsOnline()
    {
      return SteamManager.Initialized ? ( EPersonaState.k_EPersonaStateOffline != GetPersonaState() ) : false;
    }

    public bool IsPlayingRWBY()
    {
      bool playingRWBY = SteamManager.Initialized ? ( SteamInterface.Instance.RWBYGameID == GetFriendGameInfo().m_gameID ) : false;

      return playingRWBY;
    }

    public bool IsPlayingRWBYOnline()
    {
      bool isPlayingRWBYOnline = false;

      if ( IsPlayingRWBY() )
        {
        var lobby = GetFriendLobbyData();

        if ( lobby.IsValid() && null != lobby.photonLobby && false == string.IsNullOrEmpty( lobby.photonRoom ) )
          {
          isPlayingRWBYOnline = true;
          }
        }

      return isPlayingRWBYOnline;
    }

    public SteamLobbyData GetFriendLobbyData()
    {
      return steamLobby;
    }

    public void RequestRichPresence()
    {
      if ( SteamManager.Initialized )
        {
        SteamFriends.RequestFriendRichPresence( steamID );
        }
    }

    public int GetFriendAvatarTextureReference( AvatarSize size, out uint width, out uint height )
    {
      int avatarTextureRef = -1;

      height = width = 0;

      if ( SteamManager.Initialized )
      {
        if ( SteamInterface.Instance.GetCanViewCustomAvatars() )
          {
          switch ( size )
            {
            case AvatarSize.Small:
              {
              avatarTextureRef = SteamFriends.GetSmallFriendAvatar( steamID );
              break;
              }
            case AvatarSize.Medium:
              {
              avatarTextureRef = SteamFriends.GetMediumFriendAvatar( steamID );
              break;
              }
            case AvatarSize.Large:
              {
              avatarTextureRef = SteamFriends.GetLargeFriendAvatar( steamID );
              break;
              }
            default:
              {
              break;
              }
            }

          if ( false == SteamUtils.GetImageSize( avatarTextureRef, out width, out height ) )
            {
            // if we can't retrieve the avatar info - return an invalid ref
            avatarTextureRef = -1;
            }
          }
        }

        return avatarTextureRef;
      }

    public CSteamID steamID;

    public SteamLobbyData steamLobby;
  }

  // GH-874: avatar and chat restrictions listed here:
  //    https://partner.steamgames.com/doc/api/ISteamFriends#EUserRestriction
  private static readonly uint kAvatarRestrictionFlags = ( uint )( EUserRestriction.k_nUserRestrictionUnknown | EUserRestriction.k_nUserRestrictionAnyChat | EUserRestriction.k_nUserRestrictionVoiceChat | EUserRestriction.k_nUserRestrictionGroupChat );
  private static readonly uint kTextChatRestrictionFlags = ( uint )( EUserRestriction.k_nUserRestrictionUnknown | EUserRestriction.k_nUserRestrictionAnyChat );
  private static readonly uint kVoiceChatRestrictionFlags = ( uint )( EUserRestriction.k_nUserRestrictionUnknown | EUserRestriction.k_nUserRestrictionAnyChat | EUserRestriction.k_nUserRestrictionVoiceChat ); // NOTE: Text chat (aka Steam Messages) also covers DM chat

  bool IOnlineService.Ready()
  {
    return m_ready;
  }

  bool IOnlineService.Connected()
  {
    return ( ( IOnlineService )this ).Ready() && CurrentlyConnected();
  }

  void IOnlineService.OnInitialize()
  {
    if ( null == m_workPumpCoroutine )
      {
      m_workPumpCoroutine = StartCoroutine( OnlineWorkPump() );
      }
  }

  void IOnlineService.OnDispose()
  {
  }

  void IOnlineService.OnUpdate()
  {
  }

  OnlineUserData IOnlineService.GetLocalUser( int userIndex )
  {
    Compiler.Unused( userIndex );

    string lobbyName = ConnectionManager.Instance.CurrentLobbyName;
    string roomName = ConnectionManager.Instance.CurrentRoomName;
    string roomStatus = ConnectionManager.Instance.CurrentRoomStatus;
    string userCount = ConnectionManager.Instance.RoomPlayerCount;

    var currentlyConnected = CurrentlyConnected();
    var inLobby = currentlyConnected && ConnectionManager.Instance.Connected;
    var canJoinParty = inLobby && null != PhotonNetwork.room && ( PhotonNetwork.room.playerCount < PhotonNetwork.room.maxPlayers );

    // NOTE : for now, users will only be reported as online, 'in lobby', etc. for the Steam user index
    var localUser = currentlyConnected ? new OnlineUserData( GetSteamID().m_SteamID, GetPersonaName()
      , lobbyName, roomName, roomStatus, userCount
      , currentlyConnected, inLobby, canJoinParty, GetCanReceiveTextChat(), GetCanReceiveVoiceChat()
      ) : null;

    return localUser;
  }

  void IOnlineService.AdvertiseOnlineGame( string lobbyName, string roomName, OnlineUserData[] currentPlayers )
  {
    Compiler.Unused( currentPlayers );

    // we need a steam lobby otherwise friends can't see what we are doing, among other things
    CreateSteamLobby( lobbyName, roomName );
  }

  OnlineGameData IOnlineService.GetLocalGameInfo()
  {
    OnlineGameData localGame = m_lobbyData.IsValid() ? new OnlineGameData( m_lobbyData.id.m_SteamID
      , m_lobbyData.photonLobby, m_lobbyData.photonRoom
      , new OnlineUserData[] { ( ( IOnlineService )this ).GetLocalUser( kPCUserIndex ) }
      ) : new OnlineGameData();
    return localGame;
  }

  System.Collections.Generic.IList<OnlineUserData> IOnlineService.GetLocalUserFriends( int userIndex )
  {
    Compiler.Unused( userIndex );

    var steamFriends = GetFriendsList();
    var friendsList = new System.Collections.Generic.List<OnlineUserData>( steamFriends.Count );

    foreach ( var steamFriendInfo in steamFriends )
      {
      // send available game data if available
      friendsList.Add( new OnlineUserData( steamFriendInfo.steamID.m_SteamID, steamFriendInfo.GetPersonaName()
        , steamFriendInfo.steamLobby.IsValid() ? steamFriendInfo.steamLobby.photonLobby : string.Empty
        , steamFriendInfo.steamLobby.IsValid() ? steamFriendInfo.steamLobby.photonRoom : string.Empty
        , steamFriendInfo.steamLobby.IsValid() ? steamFriendInfo.steamLobby.roomStatus : string.Empty
        , steamFriendInfo.steamLobby.IsValid() ? steamFriendInfo.steamLobby.playerStatus : string.Empty
        , steamFriendInfo.IsOnline(), steamFriendInfo.IsPlayingRWBY(), steamFriendInfo.IsPlayingRWBYOnline()
        // NOTE: Text chat (aka Steam Messages) also covers DM chat
        , true                      // canReceiveTextChat
        // NOTE: Steam voice chat is 'in-lobby' and 'push to talk'
        , true                      // canReceiveVoiceChat
        ) );
      }

    return friendsList.AsReadOnly();
  }

  void IOnlineService.InviteFriendToSession( int userIndex, OnlineUserData targetFriend, OnlineGameData targetGame )
  {
    Compiler.Unused( userIndex );

    if ( targetFriend.IsValid() )
      {
      var friendID = new CSteamID( ( ulong )targetFriend.ID );
      var gameID = new CSteamID( (ulong)targetGame.ID );

      InviteUserToLobby( friendID, gameID );
      }
  }

  bool IOnlineService.CloudStorageAvailableForUser( int userIndex )
  {
    bool cloudStorageAvailable = false;
    Roost.Debug.Assert( kPCUserIndex == userIndex );

    if (SteamManager.Initialized)
      {
      // per-application cloud storage enabled?
      if ( SteamRemoteStorage.IsCloudEnabledForApp() )
        {
        // user-level cloud storage enabled?
        cloudStorageAvailable = SteamRemoteStorage.IsCloudEnabledForAccount();
        }
      }

    return cloudStorageAvailable;
  }

  bool IOnlineService.CloudStorageWrite( string key, string data, int userIndex )
  {
    Roost.Debug.Assert( !string.IsNullOrEmpty( key ) );

    bool success = false;

    // PC game will always be user 0
    if ( ( ( IOnlineService )this ).CloudStorageAvailableForUser( userIndex ) )
      {
      string fileName = string.Format( kCloudStorageFileNameFormat, key );
      byte[] serializedData = new byte[ data.Length * sizeof( char ) ];

      // serialize the string in to a byte array
      System.Buffer.BlockCopy( data.ToCharArray(), 0, serializedData, 0, serializedData.Length );

      // write the serialized data to the Steam Cloud for this app
      success = SteamRemoteStorage.FileWrite( fileName, serializedData, serializedData.Length );
      }

    return success;
  }

  bool IOnlineService.CloudStorageRead( string key, int userIndex, ref string data )
  {
    Roost.Debug.Assert( !string.IsNullOrEmpty( key ) );

    bool success = false;
    data = string.Empty;

    // PC game will always be user 0
    if ( ( ( IOnlineService )this ).CloudStorageAvailableForUser( userIndex ) )
      {
      string fileName = string.Format( kCloudStorageFileNameFormat, key );

      // setup the buffer to hold read data
      byte[] serializedData = new byte[ kMaximumCloudStorageBytes ];

      // read the serialized data saved to the Steam Cloud for this app
      int numBytesRead = SteamRemoteStorage.FileRead( fileName, serializedData, serializedData.Length );

      if ( 0 < numBytesRead )
        {
        // de-serialize the byte array in to a string
        char[] buffer = new char[ numBytesRead / sizeof( char ) ];

        System.Buffer.BlockCopy( serializedData, 0, buffer, 0, numBytesRead );
        data = new string( buffer );
        success = true;
        }
      }

    return success;
  }

  #endregion

  #region Unity-isms

  private void Awake()
  {
    if ( InitializeSingletonInstance( this ) )
      {
      m_workPumpCoroutine = null;

      RWBYGameID = new CGameID();

      m_lobbyData = new SteamLobbyData();
      m_friendsList = new Dictionary<CSteamID, SteamFriendData>();

      m_gameOverlayActivated = null;
      m_lobbyCreated = null;
      m_creatingLobby = false;
      m_lobbyEntered = null;
      m_enteringLobby = false;
      m_lobbyDataUpdated = null;
      m_lobbyInviteReceived = null;

      if ( SteamManager.Initialized )
        {
        AppId_t appID = SteamUtils.GetAppID();
        RWBYGameID = new CGameID( appID );

        m_gameOverlayActivated = Callback<GameOverlayActivated_t>.Create( OnGameOverlayActivated );
        Compiler.Unused( m_gameOverlayActivated );

        m_lobbyCreated = Callback<LobbyCreated_t>.Create( OnLobbyCreated );
        Compiler.Unused( m_lobbyCreated );

        m_lobbyEntered = Callback<LobbyEnter_t>.Create( OnLobbyEntered );
        Compiler.Unused( m_lobbyEntered );

        m_lobbyDataUpdated = Callback<LobbyDataUpdate_t>.Create( OnLobbyDataUpdated );
        Compiler.Unused( m_lobbyDataUpdated );

        m_lobbyInviteReceived = Callback<LobbyInvite_t>.Create( OnLobbyInviteReceived );
        Compiler.Unused( m_lobbyInviteReceived );

        m_ready = true;
        }
      }
    }

  private void Start()
  {
    ( ( IOnlineService )this ).OnInitialize();
  }

  private void Update()
  {
    ( ( IOnlineService )this ).OnUpdate();
  }

  private void OnApplicationQuit()
  {
    ( ( IOnlineService )this ).OnDispose();
    }

  #endregion

  #region Steamworks

  private bool CurrentlyConnected()
  {
    return SteamManager.Initialized ? SteamUser.BLoggedOn() : false;
  }

  private string GetPersonaName()
  {
    return SteamManager.Initialized ? SteamFriends.GetPersonaName() : string.Empty;
  }

  private CSteamID GetSteamID()
  {
    return SteamManager.Initialized ? SteamUser.GetSteamID() : CSteamID.Nil;
  }

  private EPersonaState GetPersonaState()
  {
    EPersonaState status = SteamManager.Initialized ? SteamFriends.GetPersonaState() : EPersonaState.k_EPersonaStateOffline;

    return status;
  }

  private bool GetCanViewCustomAvatars()
  {
    bool canViewCustomAvatars = false;

    if ( SteamManager.Initialized )
      {
      var userRestrictions = SteamFriends.GetUserRestrictions();

      canViewCustomAvatars = 0 == ( userRestrictions & kAvatarRestrictionFlags );
      }

    return canViewCustomAvatars;
  }

  private bool GetCanReceiveTextChat()
  {
    bool canReceiveTextChat = false;

    if ( SteamManager.Initialized )
      {
      var userRestrictions = SteamFriends.GetUserRestrictions();

      canReceiveTextChat = 0 == ( userRestrictions & kTextChatRestrictionFlags );
      }

    return canReceiveTextChat;
  }

  private bool GetCanReceiveVoiceChat()
  {
    bool canReceiveVoiceChat = false;

    if ( SteamManager.Initialized )
      {
      var userRestrictions = SteamFriends.GetUserRestrictions();

      canReceiveVoiceChat = 0 == ( userRestrictions & kVoiceChatRestrictionFlags );
      }

    return canReceiveVoiceChat;
  }

  private List<SteamFriendData> GetFriendsList()
  {
    return m_friendsList.Values.ToList();
  }

  private void CreateSteamLobby( string photonLobbyName, string photonRoomName )
  {
    if ( SteamManager.Initialized && false == m_creatingLobby && false == m_enteringLobby )
      {
      m_creatingLobby = true;
      m_enteringLobby = true;

      // the previous lobby is left before a new one is made
      LeaveSteamLobby();

      // guard against no Photon lobby name specified
      m_lobbyData.photonLobby = string.IsNullOrEmpty( photonLobbyName ) ? kLobbyDataValue_PhotonLobbyNameDefault : photonLobbyName;
      m_lobbyData.photonRoom = photonRoomName;

      SteamAPICall_t createLobby = SteamMatchmaking.CreateLobby( ELobbyType.k_ELobbyTypeFriendsOnly, GlobalSettings.MaxPlayersInRoom );
      Compiler.Unused( createLobby );

      SteamLog( string.Format( "Called SteamMatchmaking.CreateLobby() '{0}' '{1}]", photonLobbyName, photonRoomName ) );
      }
    }

  private void LeaveSteamLobby()
  {
    if ( SteamManager.Initialized )
      {
      if ( m_lobbyData.id.IsValid() && m_lobbyData.id.IsLobby() )
        {
        SteamMatchmaking.LeaveLobby( m_lobbyData.id );
        }
      }

    m_lobbyData = new SteamLobbyData();
  }

  private List<SteamLobbyData> GetAvailableGames()
  {
    var availableGames = new List<SteamLobbyData>();

    if ( SteamManager.Initialized )
      {
      var friends = GetFriendsList();
      foreach ( var friendInfo in friends )
        {
        if ( friendInfo.IsPlayingRWBYOnline() )
          {
          availableGames.Add( friendInfo.GetFriendLobbyData() );
          }
        }
      }

    return availableGames;
  }

  private bool InviteUserToLobby( CSteamID userID, CSteamID lobbyID )
  {
    return SteamManager.Initialized
      && userID.IsValid()
      && lobbyID.IsValid()
      && lobbyID.IsLobby()
      ? SteamMatchmaking.InviteUserToLobby( lobbyID, userID ) : false;
  }

private IEnumerator OnlineWorkPump()
    {
    while ( true )
      {
      OnlineLocalDataWorkPump();

      yield return StartCoroutine( OnlineFriendsWorkPump() );

      yield return new WaitForSeconds( ConnectionManager.Instance.UseQuickNetworkPumpInterval ? 3.0f : 15.0f );
      }
    }

  private void OnlineLocalDataWorkPump()
    {
    if ( SteamManager.Initialized )
      {
      if ( ConnectionManager.Instance.Connected )
        {
        string lobbyName = ConnectionManager.Instance.CurrentLobbyName;
        string roomName = ConnectionManager.Instance.CurrentRoomName;
        string roomStatus = ConnectionManager.Instance.CurrentRoomStatus;
        string userCount = ConnectionManager.Instance.RoomPlayerCount;

        // for randomly matched rooms, which have a room, but no lobby
        if ( string.IsNullOrEmpty( lobbyName ) && false == string.IsNullOrEmpty( roomName ) )
          {
          lobbyName = kLobbyDataValue_PhotonLobbyNameDefault;
          }

        if ( false == SteamFriends.SetRichPresence( kLobbyDataKey_PhotonLobbyName, lobbyName ) )
          {
          UnityEngine.Debug.LogWarning( string.Format( "SteamFriends.SetRichPresence() failed for {0}:{1}", kLobbyDataKey_PhotonLobbyName, lobbyName ) );
          }

        if ( false == SteamFriends.SetRichPresence( kLobbyDataKey_PhotonRoomName, roomName ) )
          {
          UnityEngine.Debug.LogWarning( string.Format( "SteamFriends.SetRichPresence() failed for {0}:{1}", kLobbyDataKey_PhotonRoomName, roomName ) );
          }

        if ( false == SteamFriends.SetRichPresence( kLobbyDataKey_RoomStatus, roomStatus ) )
          {
          UnityEngine.Debug.LogWarning( string.Format( "SteamFriends.SetRichPresence() failed for {0}:{1}", kLobbyDataKey_RoomStatus, roomStatus ) );
          }

        if ( false == SteamFriends.SetRichPresence( kLobbyDataKey_Players, userCount ) )
          {
          UnityEngine.Debug.LogWarning( string.Format( "SteamFriends.SetRichPresence() failed for {0}:{1}", kLobbyDataKey_Players, userCount ) );
          }

        if ( ConnectionManager.Instance.IsServer )
          {
          UpdateLocalSteamLobbyMetadata();
          }
        }
      else
        {
        SteamFriends.ClearRichPresence();
        }
      }
    }

  private IEnumerator OnlineFriendsWorkPump()
    {
    // query and process friends list
    var currentFriends = TryGetCurrentFriendsListFromSteam();
    if ( null != currentFriends && 0 < currentFriends.Count )
      {
      yield return new WaitForEndOfFrame();

      // SORT THE LIST BEFORE UPDATING ANYTHING
      SortFriendsList( ref currentFriends );

      yield return new WaitForEndOfFrame();

      RefreshFriendsListData( currentFriends );

      yield return new WaitForEndOfFrame();
      }

    yield break;
    }

  private List<SteamFriendData> TryGetCurrentFriendsListFromSteam()
    {
    List<SteamFriendData> currentFriendsList = null;

    if ( SteamManager.Initialized )
      {
      EFriendFlags friendsListFlags = EFriendFlags.k_EFriendFlagImmediate;

      int numFriends = SteamFriends.GetFriendCount( friendsListFlags );

      if ( 0 < numFriends )
        {
        currentFriendsList = new List<SteamFriendData>( numFriends );

        for ( int i = 0; i < numFriends; ++i )
          {
          var friendID = SteamFriends.GetFriendByIndex( i, friendsListFlags );
          var friendInfo = new SteamFriendData( friendID );

          // preserve lobby info until we actually get new data
          SteamFriendData lastFriendInfo;
          if ( m_friendsList.TryGetValue( friendID, out lastFriendInfo ) && lastFriendInfo.IsPlayingRWBYOnline() )
            {
            friendInfo.steamLobby = lastFriendInfo.steamLobby;
            }

          currentFriendsList.Add( friendInfo );
          }
        }

      SteamLog( string.Format( "Steam reports that local user '{0}' currently has {1} friends", GetPersonaName(), numFriends ) );
      }

    return currentFriendsList;
    }

  private void SortFriendsList( ref List<SteamFriendData> friendsList )
    {
    if ( SteamManager.Initialized )
      {
      friendsList.Sort( ( friendA, friendB ) => { return friendA.GetPersonaName().CompareTo( friendB.GetPersonaName() ); } );
      }
    }

  private void RefreshFriendsListData( List<SteamFriendData> friendsList )
    {
    m_friendsList.Clear();

    if ( SteamManager.Initialized && null != friendsList )
      {
      foreach ( SteamFriendData friendInfo in friendsList )
        {
        string photonLobbyName = SteamFriends.GetFriendRichPresence( friendInfo.steamID, kLobbyDataKey_PhotonLobbyName );
        string photonRoomName = SteamFriends.GetFriendRichPresence( friendInfo.steamID, kLobbyDataKey_PhotonRoomName );
        string roomStatus = SteamFriends.GetFriendRichPresence( friendInfo.steamID, kLobbyDataKey_RoomStatus );
        string userCount = SteamFriends.GetFriendRichPresence( friendInfo.steamID, kLobbyDataKey_Players );

        if ( false == string.IsNullOrEmpty( photonLobbyName ) && false == string.IsNullOrEmpty( photonRoomName ) )
          {
          if ( 0 == string.Compare( kLobbyDataValue_PhotonLobbyNameDefault, photonLobbyName ) )
            {
            // for randomly matched rooms, we don't want to send a lobby name that people can write in to
            photonLobbyName = string.Empty;
            }

          friendInfo.steamLobby.SetFromRichPresence( friendInfo, photonLobbyName, photonRoomName, roomStatus, userCount );
          }
        else if ( false == friendInfo.steamLobby.id.IsValid() || false == friendInfo.steamLobby.id.IsLobby() )
          {
          friendInfo.steamLobby.SetFromRichPresence( friendInfo, null, null, null, null );
          }

        friendInfo.RequestRichPresence();

        m_friendsList.Add( friendInfo.steamID, friendInfo );
        }
      }
    }

  private void OnGameOverlayActivated( GameOverlayActivated_t result )
    {
    if ( 0 != result.m_bActive )
      {
      SteamLog( "Steam Overlay has been activated" );
      }
    else
      {
      SteamLog( "Steam Overlay has been closed" );
      }
    }

  private void UpdateLocalSteamLobbyMetadata()
    {
    if ( m_lobbyData.id.IsValid() && m_lobbyData.id.IsLobby() )
      {
      if ( false == string.IsNullOrEmpty( m_lobbyData.photonLobby ) && false == string.IsNullOrEmpty( m_lobbyData.photonRoom ) )
        {
        bool lobbyNameSet = SteamMatchmaking.SetLobbyData( m_lobbyData.id, kLobbyDataKey_PhotonLobbyName, m_lobbyData.photonLobby );
        bool roomNameSet = SteamMatchmaking.SetLobbyData( m_lobbyData.id, kLobbyDataKey_PhotonRoomName, m_lobbyData.photonRoom );

        SteamLog( string.Format( "Steam lobby data [{0} => {1}] set {2}successfully", kLobbyDataKey_PhotonLobbyName, m_lobbyData.photonLobby, lobbyNameSet ? string.Empty : "un" ) );
        SteamLog( string.Format( "Steam lobby data [{0} => {1}] set {2}successfully", kLobbyDataKey_PhotonRoomName, m_lobbyData.photonRoom, roomNameSet ? string.Empty : "un" ) );
        }
      else
        {
        UnityEngine.Debug.LogWarning( "Failed to advertise Photon Lobby / Room data to Steam - required information was not found?!" );
        }
      }
    }

  private void OnLobbyCreated( LobbyCreated_t result )
    {
    if ( SteamManager.Initialized )
      {
      if ( EResult.k_EResultOK == result.m_eResult )
        {
        var steamLobbyID = new CSteamID( result.m_ulSteamIDLobby );
        m_lobbyData.id = steamLobbyID;

        SteamLog( string.Format( "Created Steam lobby '{0}'...", result.m_ulSteamIDLobby ) );

        UpdateLocalSteamLobbyMetadata();
        }
      else
        {
        UnityEngine.Debug.LogWarning( string.Format( "Failed to create Steam lobby '{0}'", result.m_eResult.ToString() ) );
        }
      }

      m_creatingLobby = false;
      m_enteringLobby = false;
    }

  private void OnLobbyEntered( LobbyEnter_t result )
    {
    EChatRoomEnterResponse roomEnteredResponse = ( EChatRoomEnterResponse )result.m_EChatRoomEnterResponse;

    if ( EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess == roomEnteredResponse )
      {
      var steamLobbyID = new CSteamID( result.m_ulSteamIDLobby );
      if ( steamLobbyID != m_lobbyData.id )
        {
        m_lobbyData.id = steamLobbyID;

        bool status = SteamMatchmaking.RequestLobbyData( steamLobbyID );

        if ( false == status )
          {
          UnityEngine.Debug.LogWarning( "Invoking SteamMatchmaking.RequestLobbyData() from OnLobbyEntered() failed!" );
          }
        }

      SteamLog( string.Format( "Entered Steam lobby '{0}'", result.m_ulSteamIDLobby ) );
      }
    else
      {
      UnityEngine.Debug.LogWarning( string.Format( "Failed to enter lobby '{0}' [locked= {1}]", roomEnteredResponse, result.m_bLocked ) );
      }

    m_enteringLobby = false;
    }

  private void OnLobbyDataUpdated( LobbyDataUpdate_t result )
    {
    if ( SteamManager.Initialized )
      {
      if ( 0 != result.m_bSuccess )
        {
        if ( result.m_ulSteamIDMember == result.m_ulSteamIDLobby )
          {
          CSteamID steamLobbyID = new CSteamID( result.m_ulSteamIDLobby );
          string photonLobbyName = SteamMatchmaking.GetLobbyData( steamLobbyID, kLobbyDataKey_PhotonLobbyName );
          string photonRoomName = SteamMatchmaking.GetLobbyData( steamLobbyID, kLobbyDataKey_PhotonRoomName );

          if ( string.IsNullOrEmpty( photonLobbyName ) )
            {
            // use sentinel value, so we don't overwrite any lobby data sent via Rich Presence
            photonLobbyName = null;
            }

          if ( string.IsNullOrEmpty( photonRoomName ) )
            {
            // use sentinel value, so we avoid zeroing out lobby data sent via Rich Presence
            photonRoomName = null;
            }

          if ( false == string.IsNullOrEmpty( photonLobbyName ) || false == string.IsNullOrEmpty( photonRoomName ) )
            {
            PhotonLobbyInfoUpdated( steamLobbyID, photonLobbyName, photonRoomName );
            }

          SteamLog( string.Format( "received Steam lobby data update: '{0}' : '{1}', '{2}'", steamLobbyID, photonLobbyName, photonRoomName ) );
          }
        else
          {
          SteamLog( string.Format( "received Steam lobby member data update: '{0}' (NOTE: ignored)", result.m_ulSteamIDMember ) );
          }
        }
      else
        {
        UnityEngine.Debug.LogWarning( "SteamMatchmaking.RequestLobbyData() failed!" );
        }
      }
    }

  private void OnLobbyInviteReceived( LobbyInvite_t result )
    {
    if ( SteamManager.Initialized )
      {
      UnityEngine.Debug.Log( string.Format( "Steam User [{0}] invited us to lobby [{1}] for game [{2}]", result.m_ulSteamIDUser, result.m_ulSteamIDLobby, result.m_ulGameID ) );
      }
    }

  private void PhotonLobbyInfoUpdated( CSteamID steamLobbyID, string lobbyName, string roomName )
    {
    if ( 0 == string.Compare( kLobbyDataValue_PhotonLobbyNameDefault, lobbyName ) )
      {
      // for randomly matched rooms, we don't want to send a lobby name that people can write in to
      lobbyName = string.Empty;
      }

    foreach ( var friend in m_friendsList )
      {
      FriendGameInfo_t gameInfo = friend.Value.GetFriendGameInfo();
      string friendName = friend.Value.GetPersonaName();

      if ( steamLobbyID == gameInfo.m_steamIDLobby )
        {
        friend.Value.steamLobby.id = steamLobbyID;

        if ( null != lobbyName )
          {
          friend.Value.steamLobby.photonLobby = lobbyName;

          SteamLog( string.Format( "Friend '{0}' Steam lobby Photon lobby name set to '{1}' from Steam lobby data", friendName, lobbyName ) );
          }

        if ( null != roomName )
          {
          friend.Value.steamLobby.photonRoom = roomName;

          SteamLog( string.Format( "Friend '{0}' Steam lobby Photon room name set to '{1}' from Steam lobby data", friendName, roomName ) );
          }
        }
      }
    }

  #endregion

  #region Helper Functions

  private static void SteamLog( string message )
    {
    #if RW_DEBUG_VERBOSE_LOGGING
    UnityEngine.Debug.Log( message );
    #else
    Compiler.Unused( message );
    #endif
    }

  #endregion
}
