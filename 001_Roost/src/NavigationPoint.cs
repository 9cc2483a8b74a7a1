/*
 * One waypoint in a sequence, built on a trigger collider and networked through a PhotonView. The
 * owning system calls Initialize to give it an index and a callback. On the server, a player
 * character entering the trigger reports its data and that index. Visibility is stored per player
 * slot, written on the server and streamed to clients. Each client's Update shows or hides the
 * children according to the local player's slot.
 */
using UnityEngine;

using System;

// NavigationPoint
//
// An object used to describe a single location in a sequence
//
[RequireComponent(typeof(PhotonView), typeof(Collider))]
public class NavigationPoint : Photon.MonoBehaviour
{
    // External
    private Collider m_collider;

    // Internal
    private int m_index;
    /// <summary>
    /// Indexed by PlayerIndex and sized to the room maximum, so every player slot has an entry.
    /// </summary>
    private bool[] m_perPlayerVisibility = new bool[GlobalSettings.MaxPlayersInRoom];
    private Action<PlayerData, int> m_onPlayerEnter;

    // Debug
    private bool m_previousVisibility = true;

    private void Awake()
    {
        m_collider = GetComponent<Collider>();
        Roost.Debug.Assert( m_collider != null );
    }

    private void Start()
    {
        // Made a trigger so that entering raises OnTriggerEnter instead of physically blocking
        // movement.
        m_collider.isTrigger = true;
        Roost.Util.SetupPhotonView( this, photonView, ViewSynchronization.Unreliable );
    }

    public void Initialize( int index, Action<PlayerData, int> onPlayerEnter )
    {
        m_index = index;
        m_onPlayerEnter = onPlayerEnter;
    }

    public void SetPlayerVisibility( PlayerData playerData, bool visibility )
    {
        Roost.Debug.Assert( playerData != null );
        Roost.Debug.Assert( playerData.PlayerIndex != -1 );

        // Only the local array changes; other peers receive it through the next serialized stream.
        m_perPlayerVisibility[playerData.PlayerIndex] = visibility;
    }

    public void SetAllPlayerVisibility( bool visibility )
    {
        for( int i = 0; i < m_perPlayerVisibility.Length; i++ )
        {
            m_perPlayerVisibility[i] = visibility;
        }
    }

    private void OnTriggerEnter( Collider other )
    {
        Roost.Debug.Assert( other != null );
        Roost.Debug.Assert( other.gameObject != null );

        // Only the server forwards entries; colliders without a PlayerCharacter, and points with
        // no callback, are ignored.
        if( ConnectionManager.Instance.IsServer )
        {
            var character = other.GetComponent<PlayerCharacter>();
            if( character != null && character.Data != null && m_onPlayerEnter != null )
            {
                m_onPlayerEnter( character.Data, m_index );
            }
        }
    }

    void Update()
    {
        if( GameManager.Instance.LocalPlayer != null &&
            GameManager.Instance.LocalPlayer.PlayerIndex != -1 )
        {
            // Children are toggled only when the value differs from last frame's. Because the
            // tracking starts as visible, the first frame with a hidden value hides them.
            bool visibility = m_perPlayerVisibility[GameManager.Instance.LocalPlayer.PlayerIndex];
            if( visibility != m_previousVisibility )
            {
                foreach( Transform child in transform )
                {
                    child.gameObject.SetActive( visibility );
                }
            }

            m_previousVisibility = visibility;
        }
    }

    private void OnPhotonSerializeView( PhotonStream stream, PhotonMessageInfo info )
    {
        if( stream.isWriting )
        {
            // The whole array is sent each time, and the receiver replaces its own array with the
            // received one.
            stream.SendNext( m_perPlayerVisibility );
        }
        else
        {
            m_perPlayerVisibility = (bool[])stream.ReceiveNext();
        }
    }
}
