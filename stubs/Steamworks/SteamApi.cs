// Stand-in for Steamworks.NET's SteamUser, SteamFriends, SteamMatchmaking, SteamUtils and SteamRemoteStorage: one
// signed-in local user (persona name from ROOST_STEAM_NAME, else the login name), the friends the host adds
// (SteamFriends.SimulateFriend: online, playing this game, with the rich presence their copies set), lobbies and rich
// presence kept in this process, cloud files in the folder "cloud" under the current working folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Steamworks
{
    // The state of one Steam session: begun by SteamManager, so it starts afresh after EngineHost.Reset.
    internal sealed class SteamSession
    {
        internal sealed class Lobby
        {
            public CSteamID Owner;
            public readonly HashSet<CSteamID> Members = new HashSet<CSteamID>();
            public readonly Dictionary<string, string> Data = new Dictionary<string, string>();
        }

        private static SteamSession s_current;

        internal static readonly CSteamID LocalUser = CSteamID.Make(1, 1, CSteamID.AccountTypeIndividual);
        internal static readonly AppId_t AppId = new AppId_t(480);   // Steam's public test app id; no app is installed here

        internal readonly List<object> Handlers = new List<object>();
        internal readonly Dictionary<CSteamID, Lobby> Lobbies = new Dictionary<CSteamID, Lobby>();
        internal readonly Dictionary<string, string> RichPresence = new Dictionary<string, string>();
        internal readonly Dictionary<CSteamID, string> FriendNames = new Dictionary<CSteamID, string>();
        internal readonly Dictionary<CSteamID, Dictionary<string, string>> FriendPresence = new Dictionary<CSteamID, Dictionary<string, string>>();
        internal uint NextLobbyAccount = 1;
        internal ulong NextApiCall = 1;
        private readonly List<KeyValuePair<int, Action>> m_pending = new List<KeyValuePair<int, Action>>();

        internal static SteamSession Current
        {
            get
            {
                SteamManager.EnsureRunning();
                return s_current;
            }
        }

        internal static void Begin()
        {
            s_current = new SteamSession();
        }

        internal static string PersonaName
        {
            get
            {
                string name = Environment.GetEnvironmentVariable("ROOST_STEAM_NAME");
                return string.IsNullOrEmpty(name) ? Environment.UserName : name;
            }
        }

        // Queued now, raised by SteamManager.Update on a later frame.
        internal void Post<T>(T result) where T : struct
        {
            m_pending.Add(new KeyValuePair<int, Action>(Time.frameCount, () =>
            {
                foreach (object handler in Handlers.ToArray())
                {
                    Callback<T> callback = handler as Callback<T>;
                    if (callback != null)
                    {
                        callback.Dispatch(result);
                    }
                }
            }));
        }

        internal void RunCallbacks()
        {
            int frame = Time.frameCount;
            List<KeyValuePair<int, Action>> due = m_pending.FindAll(p => p.Key < frame);
            m_pending.RemoveAll(p => p.Key < frame);
            foreach (KeyValuePair<int, Action> p in due)
            {
                p.Value();
            }
        }

        internal Lobby FindLobby(CSteamID id)
        {
            Lobby lobby;
            return Lobbies.TryGetValue(id, out lobby) ? lobby : null;
        }
    }

    public static class SteamUser
    {
        public static bool BLoggedOn()
        {
            return SteamManager.Initialized;
        }

        public static CSteamID GetSteamID()
        {
            return SteamSession.LocalUser;
        }
    }

    public static class SteamUtils
    {
        public static AppId_t GetAppID()
        {
            return SteamSession.AppId;
        }

        // No image handle is ever handed out here (avatars are 0 = none), so there is no image to measure.
        public static bool GetImageSize(int iImage, out uint pnWidth, out uint pnHeight)
        {
            pnWidth = 0;
            pnHeight = 0;
            return false;
        }
    }

    public static class SteamFriends
    {
        public static string GetPersonaName()
        {
            return SteamSession.PersonaName;
        }

        public static EPersonaState GetPersonaState()
        {
            return EPersonaState.k_EPersonaStateOnline;
        }

        // Host side: NAME becomes a friend of the local user (once), online and playing this game; returns its id.
        public static CSteamID SimulateFriend(string name)
        {
            SteamSession session = SteamSession.Current;
            foreach (KeyValuePair<CSteamID, string> friend in session.FriendNames)
            {
                if (friend.Value == name)
                {
                    return friend.Key;
                }
            }
            CSteamID id = CSteamID.Make((uint)session.FriendNames.Count + 2, 1, CSteamID.AccountTypeIndividual);
            session.FriendNames[id] = name;
            session.FriendPresence[id] = new Dictionary<string, string>();
            return id;
        }

        // Host side: the friend's copy sets a rich presence key, as SetRichPresence does for the local user.
        public static void SimulateFriendRichPresence(CSteamID steamIDFriend, string pchKey, string pchValue)
        {
            SteamSession.Current.FriendPresence[steamIDFriend][pchKey] = pchValue ?? string.Empty;
        }

        public static string GetFriendPersonaName(CSteamID steamIDFriend)
        {
            string name;
            return steamIDFriend == SteamSession.LocalUser ? SteamSession.PersonaName
                : SteamSession.Current.FriendNames.TryGetValue(steamIDFriend, out name) ? name : "[unknown]";
        }

        public static EPersonaState GetFriendPersonaState(CSteamID steamIDFriend)
        {
            return IsUserOrFriend(steamIDFriend) ? EPersonaState.k_EPersonaStateOnline : EPersonaState.k_EPersonaStateOffline;
        }

        public static int GetFriendCount(EFriendFlags iFriendFlags)
        {
            return SteamSession.Current.FriendNames.Count;
        }

        public static CSteamID GetFriendByIndex(int iFriend, EFriendFlags iFriendFlags)
        {
            return iFriend >= 0 && iFriend < GetFriendCount(iFriendFlags) ? SteamSession.Current.FriendNames.Keys.ElementAt(iFriend) : CSteamID.Nil;
        }

        // Known for the local user and the friends: this game, and the lobby the user is in.
        public static bool GetFriendGamePlayed(CSteamID steamIDFriend, out FriendGameInfo_t pFriendGameInfo)
        {
            pFriendGameInfo = new FriendGameInfo_t();
            if (!IsUserOrFriend(steamIDFriend))
            {
                return false;
            }
            pFriendGameInfo.m_gameID = new CGameID(SteamSession.AppId);
            foreach (KeyValuePair<CSteamID, SteamSession.Lobby> lobby in SteamSession.Current.Lobbies)
            {
                if (lobby.Value.Members.Contains(steamIDFriend))
                {
                    pFriendGameInfo.m_steamIDLobby = lobby.Key;
                }
            }
            return true;
        }

        public static bool SetRichPresence(string pchKey, string pchValue)
        {
            if (string.IsNullOrEmpty(pchValue))
            {
                SteamSession.Current.RichPresence.Remove(pchKey);
            }
            else
            {
                SteamSession.Current.RichPresence[pchKey] = pchValue;
            }
            return true;
        }

        public static void ClearRichPresence()
        {
            SteamSession.Current.RichPresence.Clear();
        }

        public static string GetFriendRichPresence(CSteamID steamIDFriend, string pchKey)
        {
            Dictionary<string, string> presence;
            string value;
            if (steamIDFriend == SteamSession.LocalUser)
            {
                presence = SteamSession.Current.RichPresence;
            }
            else if (!SteamSession.Current.FriendPresence.TryGetValue(steamIDFriend, out presence))
            {
                return string.Empty;
            }
            return presence.TryGetValue(pchKey, out value) ? value : string.Empty;
        }

        static bool IsUserOrFriend(CSteamID steamID)
        {
            return steamID == SteamSession.LocalUser || SteamSession.Current.FriendNames.ContainsKey(steamID);
        }

        // Nothing to fetch: the friends' presence is known as soon as their copies set it.
        public static void RequestFriendRichPresence(CSteamID steamIDFriend)
        {
        }

        // 0 = no avatar image set.
        public static int GetSmallFriendAvatar(CSteamID steamIDFriend)
        {
            return 0;
        }

        public static int GetMediumFriendAvatar(CSteamID steamIDFriend)
        {
            return 0;
        }

        public static int GetLargeFriendAvatar(CSteamID steamIDFriend)
        {
            return 0;
        }

        public static uint GetUserRestrictions()
        {
            return (uint)EUserRestriction.k_nUserRestrictionNone;
        }
    }

    public static class SteamMatchmaking
    {
        // The local user creates and enters the lobby; LobbyCreated_t and LobbyEnter_t follow on the next frame.
        public static SteamAPICall_t CreateLobby(ELobbyType eLobbyType, int cMaxMembers)
        {
            SteamSession session = SteamSession.Current;
            CSteamID id = CSteamID.Make(session.NextLobbyAccount++, CSteamID.ChatInstanceFlagLobby, CSteamID.AccountTypeChat);
            SteamSession.Lobby lobby = new SteamSession.Lobby();
            lobby.Owner = SteamSession.LocalUser;
            lobby.Members.Add(SteamSession.LocalUser);
            session.Lobbies[id] = lobby;

            session.Post(new LobbyCreated_t { m_eResult = EResult.k_EResultOK, m_ulSteamIDLobby = id.m_SteamID });
            session.Post(new LobbyEnter_t
            {
                m_ulSteamIDLobby = id.m_SteamID,
                m_EChatRoomEnterResponse = (uint)EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess,
            });
            return new SteamAPICall_t(session.NextApiCall++);
        }

        // Only the owner may set lobby data; every member (here: the local user) gets LobbyDataUpdate_t.
        public static bool SetLobbyData(CSteamID steamIDLobby, string pchKey, string pchValue)
        {
            SteamSession.Lobby lobby = SteamSession.Current.FindLobby(steamIDLobby);
            if (lobby == null || lobby.Owner != SteamSession.LocalUser)
            {
                return false;
            }
            lobby.Data[pchKey] = pchValue ?? string.Empty;
            SteamSession.Current.Post(new LobbyDataUpdate_t { m_ulSteamIDLobby = steamIDLobby.m_SteamID, m_ulSteamIDMember = steamIDLobby.m_SteamID, m_bSuccess = 1 });
            return true;
        }

        public static string GetLobbyData(CSteamID steamIDLobby, string pchKey)
        {
            SteamSession.Lobby lobby = SteamSession.Current.FindLobby(steamIDLobby);
            string value;
            return lobby != null && lobby.Data.TryGetValue(pchKey, out value) ? value : string.Empty;
        }

        // The answer comes as LobbyDataUpdate_t on the next frame, failed (m_bSuccess 0) for a lobby that does not exist.
        public static bool RequestLobbyData(CSteamID steamIDLobby)
        {
            if (!steamIDLobby.IsLobby())
            {
                return false;
            }
            byte found = (byte)(SteamSession.Current.FindLobby(steamIDLobby) != null ? 1 : 0);
            SteamSession.Current.Post(new LobbyDataUpdate_t { m_ulSteamIDLobby = steamIDLobby.m_SteamID, m_ulSteamIDMember = steamIDLobby.m_SteamID, m_bSuccess = found });
            return true;
        }

        public static void LeaveLobby(CSteamID steamIDLobby)
        {
            SteamSession.Lobby lobby = SteamSession.Current.FindLobby(steamIDLobby);
            if (lobby != null && lobby.Members.Remove(SteamSession.LocalUser) && lobby.Members.Count == 0)
            {
                SteamSession.Current.Lobbies.Remove(steamIDLobby);
            }
        }

        // Sent if the local user is in the lobby; no other user runs in this process to receive it.
        public static bool InviteUserToLobby(CSteamID steamIDLobby, CSteamID steamIDInvitee)
        {
            SteamSession.Lobby lobby = SteamSession.Current.FindLobby(steamIDLobby);
            return lobby != null && lobby.Members.Contains(SteamSession.LocalUser)
                && steamIDInvitee.IsValid() && steamIDInvitee != SteamSession.LocalUser;
        }
    }

    public static class SteamRemoteStorage
    {
        private static string PathOf(string pchFile)
        {
            return Path.Combine(Directory.GetCurrentDirectory(), "cloud", pchFile);
        }

        public static bool IsCloudEnabledForAccount()
        {
            return true;
        }

        public static bool IsCloudEnabledForApp()
        {
            return true;
        }

        public static bool FileWrite(string pchFile, byte[] pvData, int cubData)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(PathOf(pchFile)));
                using (FileStream stream = File.Create(PathOf(pchFile)))
                {
                    stream.Write(pvData, 0, cubData);
                }
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        // Returns the number of bytes read: at most cubDataToRead, 0 when the file does not exist.
        public static int FileRead(string pchFile, byte[] pvData, int cubDataToRead)
        {
            if (!File.Exists(PathOf(pchFile)))
            {
                return 0;
            }
            byte[] bytes = File.ReadAllBytes(PathOf(pchFile));
            int count = Math.Min(bytes.Length, cubDataToRead);
            Array.Copy(bytes, pvData, count);
            return count;
        }
    }
}
