/*
 * Guides each player through an ordered list of navigation points. Activate starts a coroutine
 * that marks the system active and gives each point its index and the reach callback. Each frame
 * the coroutine then adds valid players at step 0, showing them the first point, and drops invalid
 * ones. When a point reports a player, their progress moves to index + 1 and only the next point
 * stays visible to them. Once every active player has passed the last point, the system
 * deactivates, clearing progress and hiding all points.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;
using System.Linq;

// NavigationPointSystem 
//
// A system built out of navigation points to guide players through a sequence
//
public class NavigationPointSystem : MonoBehaviour
{
    [SerializeField]
    private NavigationPoint[] m_navigationPoints = new NavigationPoint[0];

    /// <summary>
    /// Maps each tracked player to the index of the next point they must reach; a value equal to
    /// the point count means that player has finished.
    /// </summary>
    private Dictionary<PlayerData, int> m_playerProgress = new Dictionary<PlayerData, int>();

    public bool Active { get; private set; }

    private void Awake()
    {
        Active = false;
    }

    public void Activate()
    {
        Roost.Debug.Assert( Active == false );

        StartCoroutine( RunNavigationSystem() );

        // Holds because StartCoroutine runs the coroutine synchronously up to its first yield, and
        // that part sets Active.
        Roost.Debug.Assert( Active );
    }

    private IEnumerator RunNavigationSystem()
    {
        Active = true;

        for( int i = 0; i < m_navigationPoints.Length; i++ )
        {
            Roost.Debug.Assert( m_navigationPoints[i] != null );
            m_navigationPoints[i].Initialize( i, OnNavigationPointReached );
        }

        while( !IsCompleteForAllPlayers() )
        {
            foreach( PlayerData playerData in GameManager.Instance.GameData.Players )
            {
                if( !playerData.ValidPlayer )
                {
                    // Dropping an invalid player removes their progress but leaves their point
                    // visibility as it was.
                    m_playerProgress.Remove( playerData );
                }
                else if( !m_playerProgress.ContainsKey( playerData ) )
                {
                    Roost.Debug.Assert( m_navigationPoints.Length > 0 );

                    m_playerProgress[playerData] = 0;
                    m_navigationPoints[0].SetPlayerVisibility( playerData, true );
                }
            }

            yield return new WaitForEndOfFrame();
        }

        Deactivate();
    }

    public void Deactivate()
    {
        Active = false;
        m_playerProgress.Clear();

        foreach( var point in m_navigationPoints )
        {
            point.SetAllPlayerVisibility( false );
        }

        // Also stops the running coroutine, including when Deactivate is called from inside it.
        StopAllCoroutines();
    }

    private bool IsCompleteForAllPlayers()
    {
        // Both conditions must hold. For example, 3 active players all at progress 5 with 5 points
        // completes, while 2 tracked players out of 3 active keeps it running.
        return m_playerProgress.Count == GameManager.Instance.GameData.ActivePlayerCount &&
               m_playerProgress.Values.All( i => i == m_navigationPoints.Length );
    }

    private void OnNavigationPointReached( PlayerData playerData, int index )
    {
        Roost.Debug.Assert( playerData != null );

        // Bail if we're not active
        if( Active == false )
        {
            return;
        }

        Roost.Debug.Assert( Active );
        Roost.Debug.Assert( m_playerProgress.ContainsKey( playerData ) );

        // Bail if this player is some where behind where they are supposed to be
        if( m_playerProgress[playerData] > index )
        {
            return;
        }

        // Progress our player index and the next step in the sequence for that player
        m_playerProgress[playerData] = index + 1;
        for( int i = 0; i < m_navigationPoints.Length; i++ )
        {
            // Shows only the point whose index equals the new progress; after the last point no
            // index matches, so every point is hidden for that player.
            m_navigationPoints[i].SetPlayerVisibility( playerData, m_playerProgress[playerData] == i );
        }
    }
}
