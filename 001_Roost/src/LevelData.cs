/*
 * Holds a level's spawn and camera transforms and answers lookups against them. A player spawn is
 * chosen per checkpoint and player slot, with both indices clamped into range. The lookup prefers
 * a debug point when enabled, then the checkpoint's slot, then a default. Enemy spawn lookups
 * return either the first entry or the non-null point nearest a position. Each checkpoint also
 * carries objects to disable and actions to trigger, which GetCheckpointData returns as they are.
 */
using UnityEngine;

using System.Linq;

// LevelData
//
// An object within the game that contains spawn points for player
// characters, enemies, etc.
public class LevelData : MonoBehaviour
{
    /// <summary>
    /// Fixes the number of player slots per checkpoint; GetPlayerSpawnPoint clamps to it, so a
    /// player index of 4 or more reuses slot 3.
    /// </summary>
    private const int MaxPlayerSpawnPoints = 4;

    // Debug Settings
    [SerializeField] private Transform m_debugSpawnPoint;

    // Spawn Settings
    [SerializeField] private Transform m_defaultPlayerSpawnPoint;
    [SerializeField] private SpawnPoints[] m_checkpointSpawnPoints = new SpawnPoints[0];
    [SerializeField] private Transform[] m_enemySpawnPoints = new Transform[0];

    // Camera Settings
    [SerializeField] private Transform m_cameraTransformStart;
    [SerializeField] private Transform m_cameraTransformMain;

    public Transform GetCameraStart()
    {
        Roost.Debug.Assert( m_cameraTransformStart != null );

        return m_cameraTransformStart;
    }

    public Transform GetCameraMain()
    {
        Roost.Debug.Assert( m_cameraTransformMain != null );

        return m_cameraTransformMain;
    }

    public Transform GetPlayerSpawnPoint( int checkpointIndex, int playerIndex )
    {
        Roost.Debug.Assert( m_checkpointSpawnPoints != null );
        Roost.Debug.Assert( m_checkpointSpawnPoints.Length > 0 );

        // Out-of-range indices are clamped rather than rejected: checkpoint 7 with 3 checkpoints
        // uses index 2, and player -1 uses slot 0.
        checkpointIndex = Mathf.Clamp( checkpointIndex, 0, m_checkpointSpawnPoints.Length - 1 );
        playerIndex = Mathf.Clamp( playerIndex, 0, MaxPlayerSpawnPoints - 1 );

        // When the global flag is set and a debug point is assigned, it overrides every checkpoint
        // and player.
        if( GlobalSettings.UseDebugSpawnPoint && m_debugSpawnPoint != null )
        {
            return m_debugSpawnPoint;
        }

        // An empty slot falls back to the default point.
        if( m_checkpointSpawnPoints[checkpointIndex].PlayerSpawnPoints[playerIndex] != null )
        {
            return m_checkpointSpawnPoints[checkpointIndex].PlayerSpawnPoints[playerIndex];
        }

        return m_defaultPlayerSpawnPoint;
    }

    public Transform GetDefaultEnemySpawnPoint()
    {
        Roost.Debug.Assert( m_enemySpawnPoints != null );
        Roost.Debug.Assert( m_enemySpawnPoints.Length > 0 );

        return m_enemySpawnPoints[0];
    }

    public Transform GetClosestEnemySpawnPoint( Vector3 position )
    {
        Roost.Debug.Assert( m_enemySpawnPoints != null );
        Roost.Debug.Assert( m_enemySpawnPoints.Length > 0 );

        // Compares squared distances, which order points the same way as true distances without
        // square roots; null entries are skipped, and an all-null array yields null, which only
        // the following assert checks.
        var closestPoint = m_enemySpawnPoints
            .Where( point => point != null )
            .OrderBy( point => ( point.position - position ).sqrMagnitude )
            .FirstOrDefault();

        Roost.Debug.Assert( closestPoint != null );

        return closestPoint;
    }

    public SpawnPoints GetCheckpointData( int checkpointIndex )
    {
        checkpointIndex = Mathf.Clamp( checkpointIndex, 0, m_checkpointSpawnPoints.Length - 1 );
        return m_checkpointSpawnPoints[checkpointIndex];
    }

    // SpawnPoints
    //
    // A serializable data structure for spawn points
    //
    [System.Serializable]
    public class SpawnPoints
    {
        /// <summary>
        /// New instances start with four empty player slots, matching MaxPlayerSpawnPoints.
        /// </summary>
        public Transform[] PlayerSpawnPoints = new Transform[MaxPlayerSpawnPoints];
        public GameObject[] DisabledObjects = new GameObject[0];
        public TriggeredAction[] TriggeredActions = new TriggeredAction[0];
    }
}
