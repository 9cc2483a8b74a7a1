/*
 * Routes the game's online requests for users, friends, invites, game advertising and cloud
 * storage to the Steam-backed service, reaching it through its IOnlineService interface. Every
 * method except Connected first asks the service whether it is Ready. When it is not, the method
 * does nothing and returns null or false. Callers therefore cannot tell an unavailable service
 * from an ordinary empty or failed result.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public static class OnlineManager
{

	/// <summary>
	/// Unlike the other methods, this skips the Ready check and forwards straight to the service.
	/// </summary>
	public static bool Connected ()
	{
		return ((IOnlineService)SteamInterface.Instance).Connected();
	}
	
	public static OnlineUserData GetLocalUser(int userIndex)
	{
		OnlineUserData result = null;
		if (((IOnlineService)SteamInterface.Instance).Ready())
			result = ((IOnlineService)SteamInterface.Instance).GetLocalUser(userIndex);
		return result;
	}
	
	public static void AdvertiseOnlineGame (string lobbyName,string roomName,OnlineUserData[] currentPlayers)
	{
		// Only Public and InviteOnly rooms are advertised; any other privacy value falls to the
		// default case and nothing is sent, even if the service is Ready.
		switch (ConnectionManager.Instance.RoomProperties.Privacy)
		{
			case ConnectionManager.RoomPrivacy.Public:
			case ConnectionManager.RoomPrivacy.InviteOnly:
				if (((IOnlineService)SteamInterface.Instance).Ready())
					((IOnlineService)SteamInterface.Instance).AdvertiseOnlineGame(lobbyName,roomName,currentPlayers);
				break;
			default:
				break;
		}
	}
	
	public static OnlineGameData GetLocalGameInfo ()
	{
		OnlineGameData result = null;
		if (((IOnlineService)SteamInterface.Instance).Ready()) result = ((IOnlineService)SteamInterface.Instance).GetLocalGameInfo();
		return result;
	}
	
	public static IList<OnlineUserData> GetLocalUserFriends (int userIndex)
	{
		IList<OnlineUserData> result = null;
		if (((IOnlineService)SteamInterface.Instance).Ready()) result = ((IOnlineService)SteamInterface.Instance).GetLocalUserFriends(userIndex);
		return result;
	}
	
	public static void InviteFriendToSession(int userIndex, OnlineUserData targetFriend, OnlineGameData targetGame)
	{
		if (((IOnlineService)SteamInterface.Instance).Ready()) ((IOnlineService)SteamInterface.Instance).InviteFriendToSession(userIndex,targetFriend,targetGame);
	}
	
	public static bool CloudStorageAvailableForUser(int userIndex)
	{
		return ((IOnlineService)SteamInterface.Instance).Ready()?((IOnlineService)SteamInterface.Instance).CloudStorageAvailableForUser(userIndex):false;
	}
	
	public static bool CloudStorageWrite(string key,string data, int userIndex)
	{
		return ((IOnlineService)SteamInterface.Instance).Ready()?((IOnlineService)SteamInterface.Instance).CloudStorageWrite(key,data,userIndex):false;
	}
	
	/// <summary>
	/// When the service is not Ready this returns false without touching data, so the caller's
	/// string keeps whatever it held before the call.
	/// </summary>
	public static bool CloudStorageRead(string key, int userIndex, ref string data)
	{
		return ((IOnlineService)SteamInterface.Instance).Ready()?((IOnlineService)SteamInterface.Instance).CloudStorageRead(key,userIndex,ref data):false;
	}
}
