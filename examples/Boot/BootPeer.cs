// The other players' copies of the game, for Boot's commands: each sends only what that player's copy would send.
// A friend (host NAME ROOM) opens a pre-game lobby on the Photon server as its room's master, is a Steam friend of the
// local user with the rich presence its SteamInterface sets, and while the local player is in its room sends its
// GameData (its slots filled as its ApplicationManager fills them) through the game's GameData.OnPhotonSerializeView;
// it starts the match (start NAME): the local player loads the level and chooses, as its GameMode tells it.
// A teammate (teammate NAME CHARACTER) joins the local player's match and answers what the master sends it: it loads
// each level it is told to load, chooses its character when asked, falls (down NAME) and gets up when revived. Either
// leaves its room (leave NAME).
using System.Linq;
using Roost;
using Steamworks;
using UnityEngine;

public class BootPeer : MonoBehaviour
{
    PhotonPlayer m_player;
    string m_character;   // a teammate's; null for a friend
    GameData m_data;      // a friend's, as its copy keeps it as master; null for a teammate
    CSteamID m_steamID;
    float m_sendTimer;

    static BootPeer()
    {
        PhotonNetwork.RpcToRemotePlayer += Receive;
    }

    // A friend opens a public pre-game lobby on the configured level, with the game's own room properties, in the
    // game's lobby; its rich presence tells its room, as its SteamInterface sets it in a room (no Photon lobby name).
    public static string Host(string name, string room)
    {
        RoomOptions options = new RoomOptions() { maxPlayers = (byte)GlobalSettings.MaxPlayersInRoom, customRoomProperties = RoomProperties(ConnectionManager.GameStatus.Lobby) };
        options.customRoomPropertiesForLobby = options.customRoomProperties.Keys.Cast<string>().ToArray();
        if (Find(name) != null)
        {
            return name + " is playing already.";
        }
        PhotonPlayer player = PhotonNetwork.SimulateRemoteCreateRoom(name, room, options, new TypedLobby(ConnectionManager.Instance.GetDesiredLobbyName(), LobbyType.Default));
        if (player == null)
        {
            return "The room name '" + room + "' is in use.";
        }
        BootPeer friend = Make(player);
        friend.m_data = new GameData();
        friend.m_steamID = SteamFriends.SimulateFriend(name);
        friend.SetPresence("RWBY", room, ConnectionManager.GameStatus.Lobby.ToString(), "1/" + GlobalSettings.MaxPlayersInRoom);
        return null;
    }

    // The friend, master of the lobby the local player is in, starts the match as its GameMode does: it publishes the
    // room's status, then tells the other players to load the level; it spawns no one, so the match goes on once the
    // local copy takes over (leave NAME).
    public static string StartMatch(string name)
    {
        BootPeer friend = Find(name);
        if (friend == null || friend.m_data == null || PhotonNetwork.masterClient != friend.m_player || !ConnectionManager.Instance.InPreGameLobby)
        {
            return "No lobby of " + name + " to start.";
        }
        PhotonNetwork.room.SetCustomProperties(RoomProperties(ConnectionManager.GameStatus.InProgress_NotJoinable));
        friend.SetPresence("RWBY", PhotonNetwork.room.name, ConnectionManager.GameStatus.InProgress_NotJoinable.ToString(), PhotonNetwork.room.playerCount + "/" + GlobalSettings.MaxPlayersInRoom);
        friend.Tell(typeof(GameState_Load));
        return null;
    }

    static ExitGames.Client.Photon.Hashtable RoomProperties(ConnectionManager.GameStatus status)
    {
        ConnectionManager.CustomRoomProperties properties = new ConnectionManager.CustomRoomProperties();
        properties.Privacy = ConnectionManager.RoomPrivacy.Public;
        properties.Status = status;
        properties.LevelDefinition = ApplicationManager.Instance.GetInitialLevelDefinition();
        return properties.GetCustomRoomPropertyHashtable();
    }

    // The master's ChangeState_RPC to the local player.
    void Tell(System.Type state)
    {
        PhotonNetwork.SimulateRemoteRpc(m_player, ApplicationManager.Instance.GetComponent<PhotonView>(), "ChangeState_RPC", GameState.GetSerializationTypeID(state));
    }

    // A second player joins the match; its character spawns once its copy has loaded the level and chosen.
    public static string Teammate(string name, string character)
    {
        if (GameManager.Instance == null || GameManager.Instance.Mode == null || GameManager.Instance.GameplayDatabase.PlayableCharacters.Find(character) == null)
        {
            return "No match to join, or no character '" + character + "'.";
        }
        if (Find(name) != null)
        {
            return name + " is playing already.";
        }
        PhotonPlayer player = PhotonNetwork.SimulateRemotePlayerJoin(name);
        if (player == null)
        {
            return "The room is full.";
        }
        Make(player).m_character = character;
        return null;
    }

    // The player's copy reports its character fallen: the Die RPC from its owner, as a fall into a kill volume sends it.
    public static string Down(string name)
    {
        BootPeer peer = Find(name);
        PlayerData data = peer != null ? ApplicationManager.Instance.Data.GetPlayerDataFromPhotonPlayer(peer.m_player) : null;
        PlayerCharacter character = data != null ? data.GetPlayerCharacter() : null;
        if (character == null || character.IsDead)
        {
            return "No standing character of " + name + ".";
        }
        PhotonNetwork.SimulateRemoteRpc(peer.m_player, character.photonView, "Die", character.photonView.viewID, GameManager.Instance.GameplayDatabase.HitInfo.KillVolume.ID);
        return null;
    }

    // The player leaves its room; a friend's copy, out of its room, then tells no room in its rich presence.
    public static string Leave(string name)
    {
        BootPeer peer = Find(name);
        if (peer == null)
        {
            return "No other player " + name + ".";
        }
        PhotonNetwork.SimulateRemotePlayerLeave(peer.m_player);
        if (peer.m_data != null)
        {
            peer.SetPresence("", "", "", "");
        }
        Destroy(peer.gameObject);
        return null;
    }

    static BootPeer Make(PhotonPlayer player)
    {
        BootPeer peer = new GameObject(player.name).AddComponent<BootPeer>();
        DontDestroyOnLoad(peer.gameObject);
        peer.m_player = player;
        return peer;
    }

    static BootPeer Find(string name)
    {
        return FindObjectsOfType<BootPeer>().FirstOrDefault(peer => peer.m_player.name == name);
    }

    void SetPresence(string lobby, string room, string status, string players)
    {
        SteamFriends.SimulateFriendRichPresence(m_steamID, "RWBY_Photon_Lobby", lobby);
        SteamFriends.SimulateFriendRichPresence(m_steamID, "RWBY_Photon_Room", room);
        SteamFriends.SimulateFriendRichPresence(m_steamID, "RWBY_Room_Status", status);
        SteamFriends.SimulateFriendRichPresence(m_steamID, "RWBY_Room_Players", players);
    }

    // A friend, master of the room the local player is in, sends its game data ten times a second: a slot for each
    // player that joined, freed for each that left.
    void Update()
    {
        m_sendTimer += Time.deltaTime;
        if (m_data == null || m_sendTimer < 0.1f || PhotonNetwork.masterClient != m_player)
        {
            return;
        }
        m_sendTimer = 0f;
        foreach (PhotonPlayer joined in PhotonNetwork.playerList.Where(player => m_data.GetPlayerDataFromPhotonPlayer(player) == null))
        {
            PlayerData slot = m_data.GetFirstUnallocatedPlayerData();
            if (slot != null)
            {
                slot.ValidPlayer = true;
                slot.PhotonPlayerID = joined.ID;
            }
        }
        foreach (PlayerData left in m_data.ValidPlayers.Where(slot => slot.GetPhotonPlayer() == null).ToArray())
        {
            m_data.ResetPlayerData(left);
        }
        PhotonStream stream = new PhotonStream(true, null);
        m_data.OnPhotonSerializeView(stream, new PhotonMessageInfo());
        PhotonNetwork.SimulateRemoteSerialize(m_player, ApplicationManager.Instance.GetComponent<PhotonView>(), stream.ToArray());
    }

    // A friend's copy, as master, records the local player's level loaded and character chosen. A teammate's copy
    // answers the master: told to load a level (or to take over one) it reports it loaded, told to
    // choose it chooses its character, revived it gets up where it fell (GameState_Main.RevivePlayer's respawn).
    static void Receive(PhotonPlayer to, PhotonView view, string method, object[] args)
    {
        BootPeer peer = FindObjectsOfType<BootPeer>().FirstOrDefault(candidate => candidate.m_player == to);
        PlayerData sender = peer != null && peer.m_data != null && args.Length > 0 && args[0] is int ? peer.m_data.GetPlayerDataFromPhotonPlayerID((int)args[0]) : null;
        if (sender != null && method == "SignalGameLoadedAndReady_RPC")
        {
            sender.LoadedAndReady = true;   // a friend's copy, as master, records it and has the player choose
            peer.Tell(typeof(GameState_CharacterSelection));
        }
        else if (sender != null && method == "SelectCharacterDefinition_RPC")
        {
            sender.CharacterDefinitionID = (string)args[1];
        }
        if (peer == null || peer.m_character == null)
        {
            return;
        }
        PhotonView application = ApplicationManager.Instance.GetComponent<PhotonView>();
        int state = method == "ChangeState_RPC" ? (int)args[0] : 0;
        if (state == GameState.GetSerializationTypeID(typeof(GameState_Load)) || state == GameState.GetSerializationTypeID(typeof(GameState_HostMigration)))
        {
            PhotonNetwork.SimulateRemoteRpc(to, application, "SignalGameLoadedAndReady_RPC", to.ID);
        }
        else if (state == GameState.GetSerializationTypeID(typeof(GameState_CharacterSelection)))
        {
            PhotonNetwork.SimulateRemoteRpc(to, application, "SelectCharacterDefinition_RPC", to.ID, peer.m_character);
        }
        PlayerCharacter revived = method == "RevivePlayer_RPC" ? Util.GetComponentFromPhotonViewID<PlayerCharacter>((int)args[0]) : null;
        if (revived != null && revived.IsDead)
        {
            PhotonNetwork.SimulateRemoteRpc(to, revived.photonView, "Respawn_RPC", revived.transform.position, revived.transform.rotation);
        }
    }
}
