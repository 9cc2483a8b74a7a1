/*
 * Spawns a share of its child spawners when triggered, counts kills of the entities they spawn,
 * and can fire an auxiliary action once enough enemies are defeated or a timeout passes.
 * OnActivated picks spawners through GetActiveSpawners, which groups them by enemy difficulty and
 * keeps part of each group, scaled by player count. Every spawned entity gets a kill handler that
 * increments m_defeatedEnemies. Both coroutines poll that counter each frame against
 * m_spawners.Count. The encounter completes when the counter equals the active spawner count, or
 * on the completion timeout if that is enabled.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;
using System.Linq;

// Encounter
//
// An object within the game that represents an encounter between a group of
// adventurers and one or more enemies to overcome.
public class Encounter : TriggeredAction
{
    // Internals
    [SerializeField] private bool m_idle;
    /// <summary>
    /// Optional action that is activated once the kill fraction reaches m_auxiliaryPercentage or
    /// its timeout elapses; when it is null, no auxiliary coroutine starts.
    /// </summary>
    [SerializeField] private TriggeredAction m_auxiliaryAction;

    // Aux Action Data
    [Range(0.0f, 1.0f)]
    [SerializeField] private float m_auxiliaryPercentage = 1.0f;

    /// <summary>
    /// A timeout only ends a wait when its flag is set, but the seconds value is still used to
    /// build the timer.
    /// </summary>
    [SerializeField] private bool m_useAuxiliaryTimeout;
    [SerializeField] private float m_auxiliaryTimeoutSeconds = 60.0f;

    [SerializeField] private bool m_useCompletionTimeout;
    [SerializeField] private float m_completionTimeoutSeconds = 60.0f;

    // Run-Time Data
    private List<Spawner> m_spawners;
    /// <summary>
    /// Incremented once per kill of an entity spawned by an active spawner; completion requires it
    /// to equal m_spawners.Count exactly.
    /// </summary>
    private int m_defeatedEnemies;

    public IEnumerable<Spawner> GetActiveSpawners()
    {
        // Get the total player count

        int playerCount = GameManager.Instance.GameData.ActivePlayerCount;
        // The debug setting replaces the real count, and that count decides how many spawners of
        // each difficulty stay active.
        if( GlobalSettings.UseDebugPlayerCount )
        {
            playerCount = GlobalSettings.DebugPlayerCount;
        }

        // Get all spawners in the encounter

        Spawner[] allSpawns = GetComponentsInChildren<Spawner>();

        // Segregate the spawners by difficulty

        var enemySpawnsByDifficulty = new Dictionary<EnemyDefinition.DifficultyEnum, List<Spawner>>();
        foreach( var spawn in allSpawns )
        {
            if( !enemySpawnsByDifficulty.ContainsKey( spawn.EnemyDefinition.Difficulty ) )
            {
                enemySpawnsByDifficulty[spawn.EnemyDefinition.Difficulty] = new List<Spawner>();
            }
            // Each group keeps the GetComponentsInChildren order, and that order decides which
            // spawners Take keeps later.
            enemySpawnsByDifficulty[ spawn.EnemyDefinition.Difficulty ].Add( spawn );
        }

        // Only spawn spawners that are needed for the difficulty

        List<Spawner> activeSpawners = new List<Spawner>();
        foreach( var kvp in enemySpawnsByDifficulty )
        {
            activeSpawners.AddRange( GetBalancedSpawns( kvp.Value, playerCount ) );
        }

        return activeSpawners;
    }

    private List<Spawner> GetBalancedSpawns( List<Spawner> spawns, int numPlayers )
    {
        float perPlayerRatio = numPlayers / 4.0f;
        // Example: 2 players and 6 spawners of one difficulty give 0.5 * 6 = 3; 3 players and 2
        // spawners give 1.5, rounded to 2. With more than 4 players the count can exceed the list,
        // and Take then returns the whole list.
        int count = Mathf.RoundToInt( perPlayerRatio * spawns.Count );
        // At least one spawner per difficulty stays active, even with zero players or a product
        // that rounds to zero.
        count = Mathf.Max( count, 1 );

        return spawns.Take( count ).ToList();
    }

    protected override void OnActivated()
    {
        // m_spawners is filled before either coroutine starts, because both read its Count.
        m_spawners = new List<Spawner>( GetActiveSpawners() );

        Roost.Debug.Assert( m_spawners != null );

        foreach( Spawner spawner in m_spawners )
        {
            spawner.Spawn( m_idle );
            spawner.event_EntitySpawned += OnEntitySpawned;
        }

        if( m_auxiliaryAction != null )
        {
            StartCoroutine( WaitForAuxiliaryAction() );
        }

        StartCoroutine( WaitForCompletion() );
    }

    private void OnEntitySpawned( BaseEntity entity )
    {
        // Each spawned entity gets an anonymous handler that counts its kill toward this
        // encounter.
        entity.event_OnKilled += delegate( BaseEntity victim, BaseEntity attacker, HitInfo hitInfo )
        {
            m_defeatedEnemies++;
        };
    }

    private IEnumerator WaitForAuxiliaryAction()
    {
        Roost.Debug.Assert( m_auxiliaryAction != null );

        var timer = new Roost.Timer( m_auxiliaryTimeoutSeconds );
        while( true )
        {
            // Example: enemies from 4 of 8 spawners defeated gives 0.5, so with the default
            // percentage of 1.0 it keeps waiting.
            if( ( m_defeatedEnemies * 1.0f / ( m_spawners.Count * 1.0f ) ) >= m_auxiliaryPercentage )
                break;

            if( m_useAuxiliaryTimeout && timer.HasElapsed )
                break;

            yield return new WaitForEndOfFrame();
        }

        // Reached by either exit of the loop, and activated with a null argument.
        m_auxiliaryAction.Activate( null );
    }

    private IEnumerator WaitForCompletion()
    {
        var timer = new Roost.Timer( m_completionTimeoutSeconds );
        while( true )
        {
            if( m_defeatedEnemies == m_spawners.Count )
                break;

            if( m_useCompletionTimeout && timer.HasElapsed )
                break;

            yield return new WaitForEndOfFrame();
        }

        // Reached either when all kills are counted or when the timeout fires; both cases complete
        // the same way.
        Complete();
    }
}
