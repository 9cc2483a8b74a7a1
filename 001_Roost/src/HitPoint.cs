using Roost;
using System.Collections;
using UnityEngine;
using Debug = Roost.Debug;

/// <summary>
/// A hittable part of a larger entity (a boss's weak point). It is an entity of its own, so it can
/// be targeted and gets its own view id, but a hit on it is taken by the entity it belongs to.
/// SetHitState switches it on and off.
/// </summary>
public class HitPoint : BaseEntity
{
    private BaseEntity m_owner;
    private bool m_isHittable = true;

    protected override void Awake()
    {
        base.Awake();
        m_owner = transform.parent != null ? transform.parent.GetComponentInParent<BaseEntity>() : null;
        Debug.Assert(m_owner != null);
    }

    /// <summary>
    /// The hit point rides on its owner, so it takes no network smoothing of its own.
    /// </summary>
    protected override void Update()
    {
    }

    public void SetHitState(bool isHittable)
    {
        m_isHittable = isHittable;
        m_collider.enabled = isHittable;
    }

    public override bool IsVulnerableToAttack()
    {
        return m_isHittable && base.IsVulnerableToAttack() && m_owner.IsVulnerableToAttack();
    }

    /// <summary>
    /// Runs on every client (Damage_RPC of this view), so each hands the hit to its copy of the
    /// owner.
    /// </summary>
    protected override IEnumerator GetHit_Coroutine(BaseEntity attacker, HitInfo hitInfo)
    {
        m_owner.Damage_RPC(attacker.photonView.viewID, hitInfo.ID);
        yield break;
    }
}
