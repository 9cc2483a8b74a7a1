/*
 * Turns Photon's PunBehaviour callbacks into C# events that ConnectionManager's coroutines
 * subscribe to for the length of one request. Each override calls the base method and logs before
 * raising its event, and an event with no subscribers is skipped. Several Photon callbacks map
 * onto one event: both join failures raise event_JoinRoomFailed, and joining a lobby, not reaching
 * the master server, raises event_ConnectedToNetwork. Friends-list updates are merged with the
 * local platform friends before being raised.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;



public class NetworkListener : Photon.PunBehaviour
{
    #region Event Definitions
    public delegate void ConnectionEvent(string message);
    public event ConnectionEvent event_ConnectedToNetwork;
    public event ConnectionEvent event_FailedToConnect;
    public event ConnectionEvent event_ConnectionFailed;

    public event ConnectionEvent event_CreatedRoom;
    public event ConnectionEvent event_CreateRoomFailed;
    public event ConnectionEvent event_JoinedRoom;
    public event ConnectionEvent event_JoinRoomFailed;
    
    public delegate void MasterClientEvent(PhotonPlayer newMaster);
    public event MasterClientEvent event_NewMasterClient;

    public delegate void PlayerConnectionEvent(PhotonPlayer player);
    public event PlayerConnectionEvent event_PlayerConnected;
    public event PlayerConnectionEvent event_PlayerDisconnected;

    public delegate void PlayerListUpdateEvent(IList<OnlineUserData> playerList);
    public event PlayerListUpdateEvent event_FriendsListUpdated;
    #endregion

    #region PhotonEvents
    /// <summary>
    /// Only logs; connection completion is signalled from OnJoinedLobby instead.
    /// </summary>
    public override void OnConnectedToMaster()
    {
        base.OnConnectedToMaster();
        Debug.Log("Photon.OnConnectedToMaster()");
    }


    /// <summary>
    /// Raises event_ConnectedToNetwork with an empty message. ConnectionManager's connect coroutine
    /// treats this as connection success.
    /// </summary>
    public override void OnJoinedLobby()
    {
        base.OnJoinedLobby();
        Debug.Log(string.Format("Photon.OnJoinedLobby() '{0}'", PhotonNetwork.lobby.Name));

        if (null != this.event_ConnectedToNetwork)
        {
            this.event_ConnectedToNetwork(string.Empty);
        }
    }

    public override void OnLeftLobby()
    {
        base.OnLeftLobby();
        Debug.Log(string.Format("PhotonNetwork.OnLeftLobby() (autoJoinLobby = {0})", PhotonNetwork.autoJoinLobby));
    }


    /// <summary>
    /// Passes the disconnect cause's name as the message; the connect coroutine uses it only to
    /// stop waiting.
    /// </summary>
    public override void OnFailedToConnectToPhoton(DisconnectCause cause)
    {
        base.OnFailedToConnectToPhoton(cause);
        Debug.Log(string.Format("Photon.OnFailedToConnectToPhoton(): '{0}'", cause.ToString()));

        if (null != this.event_FailedToConnect)
        {
            this.event_FailedToConnect(cause.ToString());
        }
    }

    
    // When AuthenticationFails() and other Disconnect events occur
    public override void OnConnectionFail(DisconnectCause cause)
    {
        base.OnConnectionFail(cause);
        Debug.Log(string.Format("Photon.OnConnectionFail(): '{0}'", cause.ToString()));

        if (null != this.event_ConnectionFailed)
        {
            this.event_ConnectionFailed(cause.ToString());
        }
    }


    /// <summary>
    /// Advertises the new room through OnlineManager under the current lobby and room name, with
    /// the local user as its only listed player. It does this before notifying subscribers.
    /// </summary>
    public override void OnCreatedRoom()
    {
        base.OnCreatedRoom();
        Debug.Log(string.Format("Photon.OnCreatedRoom(): '{0}'", PhotonNetwork.room.ToStringFull()));

        OnlineUserData[] localUser = new OnlineUserData[1] { OnlineManager.GetLocalUser(0) };
        OnlineManager.AdvertiseOnlineGame(PhotonNetwork.lobby.Name, PhotonNetwork.room.name, localUser);

        if (null != this.event_CreatedRoom)
        {
            this.event_CreatedRoom(string.Empty);
        }
    }

    
    /// <summary>
    /// Forwards the second element of Photon's code-and-message array, cast to a string, as the
    /// event message.
    /// </summary>
    public override void OnPhotonCreateRoomFailed(object [] codeAndMsg)
    {
        base.OnPhotonCreateRoomFailed(codeAndMsg);
        Debug.Log("Photon.OnPhotonCreateRoomFailed()");

        if (null != this.event_CreateRoomFailed)
        {
            this.event_CreateRoomFailed(codeAndMsg[1] as string);
        }
    }


    public override void OnJoinedRoom()
    {
        base.OnJoinedRoom();
        Debug.Log(string.Format("Photon.OnJoinedRoom(): '{0}'", PhotonNetwork.room.ToStringFull()));

        if (null != this.event_JoinedRoom)
        {
            this.event_JoinedRoom(string.Empty);
        }
    }


    /// <summary>
    /// A failed random join raises the same event as a failed named join, so subscribers cannot
    /// tell them apart.
    /// </summary>
    public override void OnPhotonRandomJoinFailed(object[] codeAndMsg)
    {
        base.OnPhotonRandomJoinFailed(codeAndMsg);
        Debug.Log("Photon.OnPhotonRandomJoinFailed()");

        if (null != this.event_JoinRoomFailed)
        {
            this.event_JoinRoomFailed(codeAndMsg[1] as string);
        }
    }


    public override void OnPhotonJoinRoomFailed(object[] codeAndMsg)
    {
        base.OnPhotonJoinRoomFailed(codeAndMsg);
        Debug.Log("Photon.OnPhotonJoinRoomFailed()");

        if (null != this.event_JoinRoomFailed)
        {
            this.event_JoinRoomFailed(codeAndMsg[1] as string);
        }
    }


    public override void OnMasterClientSwitched(PhotonPlayer newMasterClient)
    {
        base.OnMasterClientSwitched(newMasterClient);
        Debug.Log(string.Format("OnMasterClientSwitched(newMaster => '{0}')", newMasterClient.name));

        if (null != this.event_NewMasterClient)
        {
            this.event_NewMasterClient(newMasterClient);
        }
    }

    public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
    {
        base.OnPhotonPlayerConnected(newPlayer);
        Debug.Log(string.Format("OnPhotonPlayerConnected(): '{0}'", newPlayer.name));

        if (null != this.event_PlayerConnected)
        {
            this.event_PlayerConnected(newPlayer);
        }
    }


    public override void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
    {
        base.OnPhotonPlayerDisconnected(otherPlayer);
        Debug.Log(string.Format("OnPhotonPlayerDisconnected(): '{0}'", otherPlayer.name));

        if (null != this.event_PlayerDisconnected)
        {
            this.event_PlayerDisconnected(otherPlayer);
        }
    }


    /// <summary>
    /// Keeps only Photon friends whose name equals a local friend's display name. Each match is
    /// rebuilt with Photon's online and room state and the local ID, lobby, status and player
    /// count. A null local friends list yields an empty list, and null Photon friends yield null.
    /// </summary>
    public override void OnUpdatedFriendList()
    {
        base.OnUpdatedFriendList();
        Debug.Log("Photon.OnUpdatedFriendList()");

        if (null != this.event_FriendsListUpdated)
        {
            // Photon friends list has the real friends lists (and validated status), but not avatar images or anything.
            if (PhotonNetwork.Friends != null)
            {
                IList<OnlineUserData> localFriendsList = OnlineManager.GetLocalUserFriends(0);

                List<OnlineUserData> friendList = new List<OnlineUserData>(PhotonNetwork.Friends.Count);
                if (null != localFriendsList)
                {
                    foreach (FriendInfo photonFriend in PhotonNetwork.Friends)
                    {
                        OnlineUserData localFriend = (null != localFriendsList) ? localFriendsList.Where(x => photonFriend.Name.Equals(x.DisplayName)).FirstOrDefault() : null;
                        if (null != localFriend)
                        {
                            OnlineUserData newUserData = new OnlineUserData(
                                localFriend.ID,
                                photonFriend.Name,
                                localFriend.CurrentLobby,
                                (photonFriend.IsInRoom ? photonFriend.Room : string.Empty),
                                localFriend.RoomStatus,
                                localFriend.RoomPlayers,
                                photonFriend.IsOnline,
                                photonFriend.IsInRoom,
                                photonFriend.IsInRoom,
                                inChatAllowed:true,
                                inVoiceAllowed:true);
                            friendList.Add(newUserData);
                        }
                    }
                }

                // Wrapped read-only before being handed to subscribers.
                this.event_FriendsListUpdated(friendList.AsReadOnly());
            } else
            {
                this.event_FriendsListUpdated(null);
            }
        }
    }
    #endregion
    
}
