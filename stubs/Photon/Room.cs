// Stand-in for PUN's PhotonPlayer, RoomInfo and Room: the in-process server's players and rooms (the local client
// sees the very objects the server keeps).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class PhotonPlayer
{
    public readonly bool isLocal;

    internal PhotonPlayer(bool isLocal, string name)
    {
        this.isLocal = isLocal;
        this.name = name;
        ID = -1;
        customProperties = new Hashtable();
    }

    public int ID { get; internal set; }           // actor number in the room; -1 outside rooms
    public string name { get; set; }
    public Hashtable customProperties { get; internal set; }
    public bool isMasterClient { get { return PhotonNetwork.masterClient == this; } }

    public void SetCustomProperties(Hashtable propertiesToSet)
    {
        customProperties.MergeStringKeys(propertiesToSet);
        if (PhotonNetwork.inRoom && PhotonNetwork.room.players.Contains(this))
        {
            EngineHost.Broadcast("OnPhotonPlayerPropertiesChanged", new object[] { this, propertiesToSet });
        }
    }

    // The player with this actor number in the current room (or the local player).
    public static PhotonPlayer Find(int ID)
    {
        if (PhotonNetwork.player.ID == ID)
        {
            return PhotonNetwork.player;
        }
        return (PhotonNetwork.room == null) ? null : PhotonNetwork.room.players.FirstOrDefault(p => p.ID == ID);
    }
}

public class RoomInfo
{
    internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
    internal string[] propsListedInLobby = new string[0];
    internal string lobbyName;
    internal int masterClientId;
    internal int nextActorNr = 1;

    public string name { get; internal set; }
    public int maxPlayers { get; set; }            // 0: no limit
    public Hashtable customProperties { get; private set; } = new Hashtable();
    public int playerCount { get { return players.Count; } }

    internal bool IsFull { get { return maxPlayers > 0 && players.Count >= maxPlayers; } }

    // The server assigns the next actor number; the first player in a room is its master client.
    internal void Add(PhotonPlayer player)
    {
        if (player.ID <= 0)
        {
            player.ID = nextActorNr++;
        }
        players.Add(player);
        if (players.Count == 1)
        {
            masterClientId = player.ID;
        }
    }

    // The master client after the given player leaves: the one with the lowest actor number that stays.
    internal int MasterWithout(PhotonPlayer leaving)
    {
        return players.Where(p => p != leaving).Select(p => p.ID).DefaultIfEmpty(0).Min();
    }

    // JoinRandomRoom matches only on the properties the room lists for the lobby.
    internal bool MatchesLobbyProperties(Hashtable expected)
    {
        return expected == null || expected.All(kv => propsListedInLobby.Contains(kv.Key as string)
            && customProperties.ContainsKey(kv.Key) && Equals(customProperties[kv.Key], kv.Value));
    }

    public string ToStringFull()
    {
        return string.Format("Room: '{0}' {1}/{2} players, master #{3}.\ncustomProps: {{{4}}}", name, playerCount, maxPlayers,
            masterClientId, string.Join(", ", customProperties.Select(kv => kv.Key + "=" + kv.Value)));
    }
}

public class Room : RoomInfo
{
    internal Room(string roomName, RoomOptions options, string lobby)
    {
        name = roomName;
        lobbyName = lobby;
        if (options != null)
        {
            maxPlayers = options.maxPlayers;
            customProperties.MergeStringKeys(options.customRoomProperties);
            propsListedInLobby = options.customRoomPropertiesForLobby ?? new string[0];
        }
    }

    public void SetCustomProperties(Hashtable propertiesToSet)
    {
        customProperties.MergeStringKeys(propertiesToSet);
        if (this == PhotonNetwork.room)
        {
            EngineHost.Broadcast("OnPhotonCustomRoomPropertiesChanged", propertiesToSet);
        }
    }
}
