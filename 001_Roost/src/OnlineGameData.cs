/*
 * Serializable record of an online game: an ID, its lobby and room names, and a player list capped
 * at the room's maximum size.
 */
using System;
using System.Collections.Generic;


[Serializable]
public class OnlineGameData
{
    /// <summary>
    /// Empty string stored as object; assigned as the ID by the parameterless constructor.
    /// </summary>
    public static readonly object kInvalidID = string.Empty;

    public object                       ID;
    public string                       LobbyName;
    public string                       RoomName; //< This is how matchmaking is referenced
    public List<OnlineUserData>         Players;


    public OnlineGameData()
    {
        ID          = kInvalidID;
        LobbyName   = string.Empty;
        RoomName    = string.Empty;
        Players     = new List<OnlineUserData>(GlobalSettings.MaxPlayersInRoom);
    }


    /// <summary>
    /// A null player array leaves the list empty. Players beyond MaxPlayersInRoom are dropped: with
    /// a maximum of 4 and 6 players given, only the first 4 are kept.
    /// </summary>
    public OnlineGameData(object inID, string inLobbyName, string inRoomName, OnlineUserData[] inPlayers)
    {
        ID              = inID;
        LobbyName       = inLobbyName;
        RoomName        = inRoomName;

        Players = new List<OnlineUserData>(GlobalSettings.MaxPlayersInRoom);
        if (null != inPlayers)
        {
            for (int i = 0; i < GlobalSettings.MaxPlayersInRoom && i < inPlayers.Length; ++i)
            {
                Players.Add(inPlayers[i]);
            }
        }
    }


    public int GetCurrentPlayerCount()
    {
        return Players.Count;
    }
}
