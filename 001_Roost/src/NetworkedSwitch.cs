/*
 * Shows or hides all children from a single boolean. The boolean starts from the serialized
 * initial value and is flipped by ToggleSwitch. The sending side streams the state through Photon,
 * and receivers overwrite theirs, refreshing children only when the value changed.
 */
using UnityEngine;

[RequireComponent(typeof(PhotonView))]
public class NetworkedSwitch : Photon.MonoBehaviour
{
    [SerializeField]
    private bool m_initialSwitchState = false;

    // Flow control
    private bool m_switchState = true;

    private void Start()
    {
        Roost.Debug.Assert( photonView != null );
        Roost.Util.SetupPhotonView( this, photonView, ViewSynchronization.Unreliable );

        m_switchState = m_initialSwitchState;
        UpdateSwitch();
    }

    private void UpdateSwitch()
    {
        foreach( Transform child in transform )
        {
            child.gameObject.SetActive( m_switchState );
        }
    }

    public void ToggleSwitch()
    {
        m_switchState = !m_switchState;
        UpdateSwitch();
    }

    private void OnPhotonSerializeView( PhotonStream stream, PhotonMessageInfo info )
    {
        if( stream.isWriting )
        {
            stream.SendNext( m_switchState );
        }
        else
        {
            bool oldState = m_switchState;

            m_switchState = (bool)stream.ReceiveNext();
            if( m_switchState != oldState )
            {
                UpdateSwitch();
            }
        }
    }
}
