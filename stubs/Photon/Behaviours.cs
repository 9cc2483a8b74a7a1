// Stand-in for PUN's Photon.MonoBehaviour (photonView) and Photon.PunBehaviour: the callbacks are the messages the
// stand-in's PhotonNetwork broadcasts to every script, so the virtuals here are simply those message methods.
namespace Photon
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        [System.NonSerialized] PhotonView cachedView;

        public PhotonView photonView
        {
            get
            {
                if (cachedView == null)
                {
                    cachedView = GetComponent<PhotonView>();
                }
                return cachedView;
            }
        }
    }

    /// <summary>
    /// Unlike PUN's PunBehaviour, this stub declares no OnLeftRoom, OnDisconnectedFromPhoton or
    /// OnPhotonInstantiate virtuals, so subclasses cannot override those callbacks.
    /// </summary>
    public class PunBehaviour : MonoBehaviour, IPunCallbacks
    {
        public virtual void OnConnectedToMaster() { }
        public virtual void OnConnectionFail(DisconnectCause cause) { }
        public virtual void OnCreatedRoom() { }
        public virtual void OnFailedToConnectToPhoton(DisconnectCause cause) { }
        public virtual void OnJoinedLobby() { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnLeftLobby() { }
        public virtual void OnMasterClientSwitched(PhotonPlayer newMasterClient) { }
        public virtual void OnPhotonCreateRoomFailed(object[] codeAndMsg) { }
        public virtual void OnPhotonJoinRoomFailed(object[] codeAndMsg) { }
        public virtual void OnPhotonPlayerConnected(PhotonPlayer newPlayer) { }
        public virtual void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) { }
        public virtual void OnPhotonRandomJoinFailed(object[] codeAndMsg) { }
        public virtual void OnUpdatedFriendList() { }
    }
}
