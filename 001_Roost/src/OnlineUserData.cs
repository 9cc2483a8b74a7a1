/*
 * Holds one player's online identity and presence in public fields, with a null ID marking an
 * entry that refers to no user.
 */
using UnityEngine;

public class OnlineUserData
{
	public static readonly object kInvalidID = null;
	
	public object ID;
	public string DisplayName;
	public string CurrentLobby;
	public string CurrentRoom;
	public string RoomStatus;
	public string RoomPlayers;
	public bool Online;
	public bool Playing;
	public bool Joinable;
	public bool ChatAllowed;
	public bool VoiceAllowed;
	
	/// <summary>
	/// ID is an object, so != compares references against null: any non-null ID, including a boxed
	/// number, counts as valid.
	/// </summary>
	public bool IsValid()
	{
		return kInvalidID != ID;
	}
	
	/// <summary>
	/// Leaves ID null, so a default-constructed instance reports IsValid false; strings start empty
	/// rather than null.
	/// </summary>
	public OnlineUserData()
	{
		ID = kInvalidID;
		DisplayName = string.Empty;
		CurrentLobby = string.Empty;
		CurrentRoom = string.Empty;
		RoomStatus = string.Empty;
		RoomPlayers = string.Empty;
		Online = false;
		Playing = false;
		Joinable = false;
		ChatAllowed = false;
		VoiceAllowed = false;
	}
	
	/// <summary>
	/// Copies every argument without checks, so null strings stay null and a null inID gives an
	/// invalid user.
	/// </summary>
	public OnlineUserData(object inID, string inDisplayName, string inLobby, string inRoom, string status, string players, bool inOnline, bool inPlaying, bool inJoinable, bool inChatAllowed, bool inVoiceAllowed)
	{
		ID = inID;
		DisplayName = inDisplayName;
		CurrentLobby = inLobby;
		CurrentRoom = inRoom;
		RoomStatus = status;
		RoomPlayers = players;
		Online = inOnline;
		Playing = inPlaying;
		Joinable = inJoinable;
		ChatAllowed = inChatAllowed;
		VoiceAllowed = inVoiceAllowed;
	}
}
