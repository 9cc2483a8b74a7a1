/*
 * Gives each spawned projectile the owning character, once one has been set.
 */
using UnityEngine;

public class TimedProjectileInstantiator : TimedInstantiator
{
    private BaseCharacter m_owner;

    public void SetOwner(BaseCharacter newOwner)
    {
        m_owner = newOwner;
    }

    protected override void OnInstantiated(Transform newPrefab)
    {
        // Without an owner the instance is left as spawned; with one, the prefab must carry a
        // Projectile component.
        if (m_owner != null)
        {
            newPrefab.GetComponent<Projectile>().SetOwner(m_owner);
        }
    }

}
