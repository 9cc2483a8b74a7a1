using System.Collections.Generic;

/// <summary>
/// The platform's online service (users, friends, game invites, cloud storage) as the game uses it.
/// </summary>
public interface IOnlineService
{
    bool Ready();
    bool Connected();
    void OnInitialize();
    void OnDispose();
    void OnUpdate();
    OnlineUserData GetLocalUser(int userIndex);
    void AdvertiseOnlineGame(string lobbyName, string roomName, OnlineUserData[] currentPlayers);
    OnlineGameData GetLocalGameInfo();
    IList<OnlineUserData> GetLocalUserFriends(int userIndex);
    void InviteFriendToSession(int userIndex, OnlineUserData targetFriend, OnlineGameData targetGame);
    bool CloudStorageAvailableForUser(int userIndex);
    bool CloudStorageWrite(string key, string data, int userIndex);
    bool CloudStorageRead(string key, int userIndex, ref string data);
}
