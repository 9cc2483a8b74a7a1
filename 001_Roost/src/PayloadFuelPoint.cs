/*
 * A networked pickup point that holds at most one fuel packet at a time. On the server, AddFuel
 * stores a callback, marks fuel as present, fires the optional spawn action and resets the
 * activatable object. When that object reports a player's activation, the player gains
 * m_fuelUnits, and the point empties, records the time and invokes the callback. The has-fuel flag
 * is streamed to clients. Every instance's Update shows the fuel object and the activatable object
 * from that flag, but hides the activatable object while the local player already carries fuel.
 */
using UnityEngine;
using Roost;

/// <summary>
/// A point in the level where additional fuel can be acquired
/// </summary>

public class PayloadFuelPoint : Photon.MonoBehaviour
{
    /// <summary>
    /// Member Varables
    /// </summary>
    /// 
    [SerializeField]
    private GameObject m_fuelObject;

    [SerializeField]
    private ActivatableObject m_activatableObject;

    [SerializeField, Tooltip( "Action triggered EVERY TIME when fuel spawns." )]
    private TriggeredAction m_triggeredOnFuelSpawn;

    [SerializeField]
    private int m_fuelUnits = 1;

    /// <summary>
    /// Authoritative on the server; on clients it mirrors the last streamed value.
    /// </summary>
    private bool m_hasFuel;
    private float m_lastFuelTime;
    /// <summary>
    /// Replaced by each AddFuel call and invoked once per successful pickup.
    /// </summary>
    private System.Action m_onPlayerAcquiredFuelCallback = null;

    /// <summary>
    /// Public accessors
    /// </summary>
    /// 
    public bool HasFuel { get { return m_hasFuel; } }
    public float LastFuelTime { get { return m_lastFuelTime; } }


    /// <summary>
    /// Adds a packet of fuel to this point if there isn't any
    /// </summary>
    /// 
    public void AddFuel( System.Action onPlayerAcquiredFuelCallback )
    {
        Roost.Debug.Assert( ConnectionManager.Instance.IsServer );
        Roost.Debug.Assert( m_hasFuel == false );

        m_onPlayerAcquiredFuelCallback = onPlayerAcquiredFuelCallback;
        m_hasFuel = true;

        // A clone of the action is activated every time fuel is added, not just the first time.
        if( m_triggeredOnFuelSpawn != null )
            m_triggeredOnFuelSpawn.CloneAndActivate();

        // Reset the ActivatableObject if we have it
        if( m_activatableObject != null )
        {
            m_activatableObject.Reset();
        }
    }

    private void Start()
    {
        Util.SetupPhotonView(this, photonView, ViewSynchronization.Unreliable );
        if( ConnectionManager.Instance.IsServer )
        {
            if ( m_activatableObject != null )
            {
                // Pickup callbacks are registered only on the server, so only the server resolves
                // pickups; clients skip both the registration and the error.
                m_activatableObject.RegisterOnActivatedCallback( OnPlayerAcquiredFuel );
            }
            else
            {
                UnityEngine.Debug.LogError( "No ActivatableObject is hooked up to this fuel point!  Don't expect it work!" );
            }
        }
    }

    private void Update()
    {
        if(m_fuelObject != null) // Hide and show effect objects for clients
        {
            m_fuelObject.SetActive( m_hasFuel );
            
        }

        // Hide the visual cue if the player is already carrying fuel
        bool hideVisuals = false;
        if( GameManager.Instance.LocalPlayer != null &&
            GameManager.Instance.LocalPlayer.Data != null )
        {
            hideVisuals = GameManager.Instance.LocalPlayer.Data.FuelCount > 0;
        }

        // Example: with fuel present, a local player whose FuelCount is 2 sees the object hidden,
        // while one whose count is 0 sees it.
        m_activatableObject.gameObject.SetActive( m_hasFuel && !hideVisuals );
    }

    private void OnPlayerAcquiredFuel( int playerIndex )
    {
        Roost.Debug.Assert( ConnectionManager.Instance.IsServer );
        Roost.Debug.Assert( playerIndex >= 0 );
        Roost.Debug.Assert( playerIndex < GlobalSettings.MaxPlayersInRoom );

        // Once the fuel is taken, further activations do nothing, so only the first player to
        // activate gains fuel.
        if( m_hasFuel == true )
        {
            var player = GameManager.Instance.GameData.Players[playerIndex];
            player.FuelCount += m_fuelUnits;

            m_hasFuel = false;
            // Stores Time.time at the moment of pickup, readable through LastFuelTime.
            m_lastFuelTime = Time.time;
            m_onPlayerAcquiredFuelCallback();
        }
    }

    private void OnPhotonSerializeView( PhotonStream stream, PhotonMessageInfo info )
    {
        if( stream.isWriting )
        {
            stream.SendNext( m_hasFuel );
        }
        else
        {
            m_hasFuel = (bool)stream.ReceiveNext();
        }
    }
}
