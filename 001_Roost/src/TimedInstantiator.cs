/*
 * Spawns a prefab at this object's spawn point after a delay each time the object is enabled,
 * optionally parented to it. The new instance is then handed to an overridable hook so subclasses
 * can configure it.
 */
using Roost;
using System.Collections;
using UnityEngine;

public class TimedInstantiator : MonoBehaviour
{
	[SerializeField]
    protected float m_delaySeconds = 0.00F;

    [SerializeField]
    protected Transform m_prefab;

    [SerializeField]
    protected bool m_asChild = false;

    /// <summary>
    /// Runs on every enable, so re-enabling the object spawns again.
    /// </summary>
    private void OnEnable()
    {
        StartCoroutine(WaitToSpawn());
    }

    IEnumerator WaitToSpawn()
    {
        Roost.Debug.Assert(m_prefab != null);

        yield return new WaitForSeconds(m_delaySeconds);

        // Passes this transform as the parent only when m_asChild is set, otherwise null.
        Transform newPrefab = Util.InstantiatePrefabOnSpawnPoint(m_prefab, transform, m_asChild ? transform : null);
        OnInstantiated(newPrefab);
    }

    protected virtual void OnInstantiated(Transform newPrefab)
    {

    }

}
