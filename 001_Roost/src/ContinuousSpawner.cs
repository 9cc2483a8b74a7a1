/*
 * Spawns entities from one Spawner at randomized intervals while switched on, holding back
 * whenever the live count reaches a cap that depends on the active player count. Start subscribes
 * to the spawner's spawn event to count entities up, and to each entity's death event to count
 * them down. SetContinuousSpawnState starts and stops the spawning coroutine.
 */
using UnityEngine;
using System.Collections;

public class ContinuousSpawner : MonoBehaviour
{
    [SerializeField]
    private Spawner m_spawner;
    [SerializeField]
    private bool m_idle = false;

    /// <summary>
    /// Indexed by active player count minus one; see GetMaxAllowedEntities.
    /// </summary>
    [SerializeField]
    private int[] m_maxAllowedEntitiesPerPlayer = new int[4];
    [SerializeField]
    private float m_spawnInterval = 3.0f;
    [SerializeField]
    private float m_spawnIntervalRandomMagnitude = 1.0f;
    [SerializeField]
    private bool m_randomizeInitialInterval = true;

    /// <summary>
    /// Counts up on each spawn and down on each death, through the handlers subscribed in Start.
    /// </summary>
    private int m_entityCount = 0;
    private bool m_isSpawning = false;

    void Start()
    {
        if (m_spawner != null)
        {
            m_spawner.event_EntitySpawned += delegate (BaseEntity enemy)
            {
                m_entityCount++;

                enemy.event_OnKilled += delegate (BaseEntity victim, BaseEntity killer, HitInfo HitInfo)
                {
                    m_entityCount--;
                };
            };
        }
    }

    /// <summary>
    /// Returns early when the state does not change, so repeated calls never start a second
    /// spawning coroutine.
    /// </summary>
    public void SetContinuousSpawnState(bool state)
    {
        if (m_isSpawning == state)
        {
            return;
        }

        m_isSpawning = state;

        if (!m_isSpawning)
        {
            // This stops every coroutine on this component; SpawnContinuously is the only one it
            // starts.
            StopAllCoroutines();
        }
        else
        {
            StartCoroutine(SpawnContinuously());
        }
    }

    System.Collections.IEnumerator SpawnContinuously()
    {
        float spawnInterval = GetSpawnInterval();

        if (m_randomizeInitialInterval)
        {
            // Offsets the first spawn so that several spawners started together do not fire in
            // step.
            spawnInterval = Random.Range(0.0f, spawnInterval);
        }

        while (true)
        {
            yield return new WaitForSeconds(spawnInterval);

            // Polls once per frame until deaths bring the count back below the cap.
            while (m_entityCount >= GetMaxAllowedEntities())
            {
                yield return new WaitForEndOfFrame();
            }

            m_spawner.Spawn(m_idle);
            spawnInterval = GetSpawnInterval();
        }
    }

    float GetSpawnInterval()
    {
        // With the defaults this gives 3 ± 1, a wait of between 2 and 4 seconds.
        return m_spawnInterval + Random.Range(-m_spawnIntervalRandomMagnitude, m_spawnIntervalRandomMagnitude);
    }

    int GetMaxAllowedEntities()
    {
        // The index is clamped into the array. For example, 3 players read index 2, 0 players read
        // index 0, and 6 players read index 3 of a four-entry array.
        return m_maxAllowedEntitiesPerPlayer[Mathf.Clamp(ApplicationManager.Instance.Data.ActivePlayerCount - 1, 0, m_maxAllowedEntitiesPerPlayer.Length - 1)];
    }
}
