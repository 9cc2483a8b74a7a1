/*
 * Serializable, editor-filled description of one enemy group. It records which enemy definition to
 * spawn, at which spawner points, and how many. It also holds a group delay, a delay between
 * spawns with a variation, whether spawned enemies start idle, whether progress halts, and which
 * action follows. Every field is exposed only through a read-only getter.
 */
using UnityEngine;

// EncounterEnemyGroup
//
// Describes a group of enemies to spawn within an action sequence
//
[System.Serializable]
public class EncounterEnemyGroup
{
    [SerializeField]
    private float m_groupDelay = 0.0f;

    [SerializeField]
    private bool m_idle;

    [SerializeField]
    private EnemyDefinition m_enemyDef;

    [SerializeField]
    private Spawner[] m_spawnPoints;

    [SerializeField]
    private TriggeredAction m_nextAction;

    [SerializeField]
    private bool m_haltProgress;

    /// <summary>
    /// Defaults to one enemy per group.
    /// </summary>
    [SerializeField]
    private int m_totalEnemies = 1;

    [SerializeField]
    private float m_delayBetweenSpawns = 1.0f;

    [SerializeField]
    private float m_delayVariation = 0.5f;

    public float GroupDelay
    {
        get
        {
            return m_groupDelay;
        }
    }

    public bool IsIdle
    {
        get
        {
            return m_idle;
        }
    }

    public EnemyDefinition EnemyDefinition
    {
        get
        {
            return m_enemyDef;
        }
    }

    public int TotalEnemies
    {
        get
        {
            return m_totalEnemies;
        }
    }

    /// <summary>
    /// Returns the serialized array itself rather than a copy, so a caller that changes its
    /// elements changes the group's data.
    /// </summary>
    public Spawner[] Spawners
    {
        get
        {
            return m_spawnPoints;
        }
    }

    public float DelayBetweenSpawns
    {
        get
        {
            return m_delayBetweenSpawns;
        }
    }

    public float DelayVariation
    {
        get
        {
            return m_delayVariation;
        }
    }

    public bool HaltProgress
    {
        get
        {
            return m_haltProgress;
        }
    }

    public TriggeredAction NextAction
    {
        get
        {
            return m_nextAction;
        }
    }
};
