using System;
using System.Collections;
using Roost;
using UnityEngine;
using Debug = Roost.Debug;

/// <summary>
/// A point in the level where one enemy of its definition appears, as a networked entity made by the
/// server. The entity appears on the frame after Spawn, so listeners that subscribe right after
/// calling Spawn (Encounter) still hear event_EntitySpawned.
/// </summary>
public class Spawner : MonoBehaviour
{
  [SerializeField]
  private EnemyDefinition m_enemyDefinition;

  public event Action<BaseEntity> event_EntitySpawned;

  public EnemyDefinition EnemyDefinition { get { return m_enemyDefinition; } }

  public void Spawn(bool idle)
  {
    Debug.Assert(ConnectionManager.Instance.IsServer);
    Debug.Assert(m_enemyDefinition != null);

    StartCoroutine(Spawn_Coroutine(idle));
  }

  private IEnumerator Spawn_Coroutine(bool idle)
  {
    yield return null;

    BaseEntity entity = GameManager.Instance.NetworkInstantiateEntity<BaseEntity>(m_enemyDefinition, transform.position, transform.rotation);

    RWBYAI ai = entity.GetComponent<RWBYAI>();
    if (ai != null)
    {
      ai.IsIdle = idle;
    }

    if (event_EntitySpawned != null)
    {
      event_EntitySpawned(entity);
    }
  }
}
