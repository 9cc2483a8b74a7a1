// Stand-in for Steamworks.NET's value types, enums, callback structs and Callback<T>: the ids keep Steam's 64-bit
// layout (universe, account type, instance, account id); callbacks are queued by the stand-in and raised on a later frame.
using System;

namespace Steamworks
{
    /// <summary>
    /// Only the value and a constructor; Steamworks.NET's AppId_t, like its SteamAPICall_t, also
    /// has an Invalid constant, conversions and equality operators.
    /// </summary>
    public struct AppId_t
    {
        public uint m_AppId;

        public AppId_t(uint value)
        {
            m_AppId = value;
        }
    }

    public struct SteamAPICall_t
    {
        public ulong m_SteamAPICall;

        public SteamAPICall_t(ulong value)
        {
            m_SteamAPICall = value;
        }
    }

    public struct CSteamID : IEquatable<CSteamID>
    {
        public static readonly CSteamID Nil = new CSteamID();

        internal const uint AccountTypeIndividual = 1;
        internal const uint AccountTypeChat = 8;
        internal const uint ChatInstanceFlagLobby = 0x40000;

        public ulong m_SteamID;

        public CSteamID(ulong id)
        {
            m_SteamID = id;
        }

        internal static CSteamID Make(uint accountId, uint instance, uint accountType)
        {
            // universe 1 (public) in the top 8 bits, then 4 bits account type, 20 bits instance, 32 bits account id
            return new CSteamID((1UL << 56) | ((ulong)accountType << 52) | ((ulong)instance << 32) | accountId);
        }

        private uint AccountId { get { return (uint)m_SteamID; } }
        private uint Instance { get { return (uint)(m_SteamID >> 32) & 0xFFFFF; } }
        private uint AccountType { get { return (uint)(m_SteamID >> 52) & 0xF; } }
        private uint Universe { get { return (uint)(m_SteamID >> 56); } }

        /// <summary>
        /// Each field is only tested for being nonzero; Steamworks.NET's IsValid also checks that
        /// universe and account type are in range and applies per-type rules, such as on an
        /// individual's instance.
        /// </summary>
        public bool IsValid()
        {
            return Universe != 0 && AccountType != 0 && AccountId != 0;
        }

        public bool IsLobby()
        {
            return AccountType == AccountTypeChat && (Instance & ChatInstanceFlagLobby) != 0;
        }

        public bool Equals(CSteamID other) { return m_SteamID == other.m_SteamID; }
        public override bool Equals(object obj) { return obj is CSteamID && Equals((CSteamID)obj); }
        public override int GetHashCode() { return m_SteamID.GetHashCode(); }
        public override string ToString() { return m_SteamID.ToString(); }
        public static bool operator ==(CSteamID a, CSteamID b) { return a.m_SteamID == b.m_SteamID; }
        public static bool operator !=(CSteamID a, CSteamID b) { return a.m_SteamID != b.m_SteamID; }
    }

    public struct CGameID : IEquatable<CGameID>
    {
        public ulong m_GameID;

        // an app's game id is its app id in the low 24 bits, type "app" (0) and no mod id
        public CGameID(AppId_t appId)
        {
            m_GameID = appId.m_AppId & 0xFFFFFFUL;
        }

        public bool Equals(CGameID other) { return m_GameID == other.m_GameID; }
        public override bool Equals(object obj) { return obj is CGameID && Equals((CGameID)obj); }
        public override int GetHashCode() { return m_GameID.GetHashCode(); }
        public override string ToString() { return m_GameID.ToString(); }
        public static bool operator ==(CGameID a, CGameID b) { return a.m_GameID == b.m_GameID; }
        public static bool operator !=(CGameID a, CGameID b) { return a.m_GameID != b.m_GameID; }
    }

    public enum EResult
    {
        k_EResultOK = 1,
    }

    public enum EChatRoomEnterResponse
    {
        k_EChatRoomEnterResponseSuccess = 1,
    }

    [Flags]
    public enum EFriendFlags
    {
        k_EFriendFlagImmediate = 0x04,
    }

    public enum ELobbyType
    {
        k_ELobbyTypeFriendsOnly = 1,
    }

    public enum EPersonaState
    {
        k_EPersonaStateOffline = 0,
        k_EPersonaStateOnline = 1,
    }

    [Flags]
    public enum EUserRestriction
    {
        k_nUserRestrictionNone = 0,
        k_nUserRestrictionUnknown = 1,
        k_nUserRestrictionAnyChat = 2,
        k_nUserRestrictionVoiceChat = 4,
        k_nUserRestrictionGroupChat = 8,
    }

    public struct FriendGameInfo_t
    {
        public CGameID m_gameID;
        public CSteamID m_steamIDLobby;
    }

    public struct GameOverlayActivated_t
    {
        public byte m_bActive;
    }

    public struct LobbyCreated_t
    {
        public EResult m_eResult;
        public ulong m_ulSteamIDLobby;
    }

    public struct LobbyEnter_t
    {
        public ulong m_ulSteamIDLobby;
        public uint m_rgfChatPermissions;
        public bool m_bLocked;
        public uint m_EChatRoomEnterResponse;
    }

    public struct LobbyDataUpdate_t
    {
        public ulong m_ulSteamIDLobby;
        public ulong m_ulSteamIDMember;
        public byte m_bSuccess;
    }

    public struct LobbyInvite_t
    {
        public ulong m_ulSteamIDUser;
        public ulong m_ulSteamIDLobby;
        public ulong m_ulGameID;
    }

    // A registered handler for one callback struct; it stays registered for the Steam session.
    public sealed class Callback<T> where T : struct
    {
        public delegate void DispatchDelegate(T param);

        private readonly DispatchDelegate m_func;

        private Callback(DispatchDelegate func)
        {
            m_func = func;
        }

        /// <summary>
        /// Unlike Steamworks.NET's Callback&lt;T&gt;, there is no Unregister or Dispose: the
        /// handler joins the current session's list, starting a session if none runs, and is called
        /// for every T posted there.
        /// </summary>
        public static Callback<T> Create(DispatchDelegate func)
        {
            Callback<T> callback = new Callback<T>(func);
            SteamSession.Current.Handlers.Add(callback);
            return callback;
        }

        internal void Dispatch(T param)
        {
            m_func(param);
        }
    }
}
