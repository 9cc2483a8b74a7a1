/*
 * Gives characters default steering and targeting: the desired direction is straight ahead, and
 * FindTarget picks the nearest hostile entity.
 */
using UnityEngine;
using Roost;
using System.Linq;

public abstract class BaseCharacterController : EntityComponent<BaseCharacter>
{
    protected BaseCharacterController()
    {
        
    }

    public virtual Vector3 GetDesiredDirection()
    {
        return transform.forward;
    }

    public virtual BaseEntity FindTarget(AutotargetData autotarget)
    {
        // Only the locally controlled instance searches, and remote instances get null. The
        // closest hostile entity is returned even when it is beyond LockDistance, but it becomes
        // the character's Target only within that distance.
        if (m_base.IsControlledLocally)
        {
            BaseEntity target = GameManager.Instance.Entities
                                    // Get all hostile targets
                                    .Where((entity) => m_base.IsHostileTowards(entity))
                                    // Order by distance
                                    .OrderBy((enemy) => Vector3.Distance(enemy.transform.position, transform.position))
                                    // Get closest target
                                    .FirstOrDefault();

            if (target != null && Vector3.Distance(target.transform.position, transform.position) < m_base.LockDistance)
            {
                // Target found
                m_base.Target = target;
            }

            return target;
        }

        return null;
    }
}
