/*
 * Drops a networked pickup at this entity's position when the entity is killed, subscribing to its
 * death event when Start runs.
 */
using Roost;
using UnityEngine;

public class EntityPickupSpawner : EntityComponent<BaseEntity>
{
    [SerializeField] private Pickup m_pickupPrefab;

    [SerializeField, Range(0f, 1f)] private float m_probability = 1f;

    private void Start()
    {
        m_base.event_OnKilled += new BaseEntity.KilledEventDelegate(OnEntityKilled);
    }

    private void OnEntityKilled(BaseEntity victim, BaseEntity attacker, HitInfo hitInfo)
    {
        // Only the server spawns. A probability of 1 always passes the Random.value roll.
        if (ConnectionManager.Instance.IsServer && UnityEngine.Random.value <= m_probability)
        {
            Util.NetworkInstantiatePrefabOnSpawnPoint<Pickup>(m_pickupPrefab, transform, null);
        }
    }
}
