/*
 * Trigger projectile that damages hostile, vulnerable characters through its Attack's hit info,
 * either one target or everything within its sphere collider's radius. After every qualifying
 * contact it spawns the impact effect and may destroy itself, depending on whether it hit terrain
 * or something else. Call SetOwner before the projectile's first Update, because a missing owner
 * makes it destroy itself. Instantaneous projectiles stop dealing damage 0.1 s after Awake.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Roost;
using Debug = Roost.Debug;

public class Projectile : MonoBehaviour
{
	private enum ImpactType
	{
		Character,
		Environment,
	};
	
	[SerializeField]
	private Attack m_attack = null;
	
	[SerializeField]
	private GameObject m_impactEffectPrefab = null;

	[SerializeField]
	private bool m_destroyOnCharHit = true;

	[SerializeField]
	private bool m_destroyOnEnvHit = true;

	[SerializeField]
	private SphereCollider m_aoeCollider = null;
	
	[SerializeField]
	private bool m_canHitMultipleTimes = false;

	[Tooltip("Destroy the Projectile if the Owner is destroyed.")]
	[SerializeField]
	private bool m_destroyWithOwner = true;

	[Tooltip("Deal damage to enemies immediately in the trigger area, then disable the projectile.")]
	[SerializeField]
	private bool m_instantaneous = false;

	/// <summary>
	/// Unity's overloaded == treats a destroyed owner as null, so the check in Update covers both
	/// an owner never set and one since destroyed.
	/// </summary>
	private BaseCharacter m_owner = null;
	/// <summary>
	/// Latches after the first impact unless multiple hits are allowed, which blocks any later
	/// trigger.
	/// </summary>
	private bool m_hasHit = false;
	private bool m_canHit = true;

	private void Awake()
	{
		// The area radius is read from a sphere collider, so area attacks fall back to the one on
		// this object.
		if(m_attack.HitInfo.isAOE && m_aoeCollider == null)
		{
			m_aoeCollider = GetComponent<SphereCollider>();
			Debug.Assert(m_aoeCollider != null);
		}

		if(m_instantaneous)
		{
			StartCoroutine(DisableProjectile());
		}
	}

	private void Update()
	{
		if(m_owner == null && m_destroyWithOwner)
		{
			Debug.LogWarning("Destroying " + gameObject.name + " because its Owner has been destroyed.");
			Destroy(gameObject);
		}
	}
	
	/// <summary>
	/// The 0.1 s window lets trigger events for colliders already overlapping fire before hits are
	/// switched off; the object itself is not destroyed here.
	/// </summary>
	private IEnumerator DisableProjectile()
	{
		yield return new WaitForSeconds(0.1f);
		m_canHit = false;
	}
	
	public void SetOwner(BaseCharacter owner)
	{
		Debug.Assert(owner != null);
		m_owner = owner;
	}
	
	private void OnTriggerEnter(Collider hit)
	{
		// Tests the bit for the other collider's layer: layer 8 gives 1 << 8 = 256, so it passes
		// only when the mask includes 256.
		if(m_canHit && !m_hasHit && (m_attack.RangedLayerMask.value & (1 << hit.gameObject.layer)) != 0)
		{
			System.Action<ImpactType> impact = delegate (ImpactType impactType)
			{
				Debug.Assert(m_owner != null);
				BaseCharacter target = hit.transform.GetComponent<BaseCharacter>();
				
				if ((target != null) && (m_owner.IsHostileTowards(target)) && target.IsVulnerableToAttack())
				{
					if(m_attack.HitInfo.isAOE)
					{
						Debug.Assert(m_aoeCollider != null);
						// The effective radius is the collider radius times the X scale, so a
						// radius of 2 at scale 1.5 covers 3 units.
						BaseCharacter.DamageTargetsInRadius(m_owner, target, m_attack.HitInfo, m_aoeCollider.transform.position, m_aoeCollider.radius * m_aoeCollider.transform.localScale.x);
					}
					else
					{
						target.Damage(m_owner, m_attack.HitInfo);
					}
				}
				
				// Runs even when no damage was dealt, so striking a friendly or invulnerable
				// character still counts as an impact.
				Impact(impactType);
			};
			
			// Only the terrain layer counts as environment; any other layer in the mask is treated
			// as a character hit, even with no BaseCharacter on it.
			if(hit.gameObject.layer == GameManager.Instance.Layers.TerrainLayer)
			{
				impact(ImpactType.Environment);
			}
			else
			{
				impact(ImpactType.Character);
			}
		}
	}
	
	private void Impact(ImpactType impactType)
	{
		if(!m_canHitMultipleTimes)
		{
			m_hasHit = true;
		}
		
		if (m_impactEffectPrefab != null)
		{
			Instantiate(m_impactEffectPrefab, transform.position, transform.rotation);
		}
		
		// && binds tighter than ||, so this reads as (character and destroy-on-character) or
		// (environment and destroy-on-environment).
		if (impactType == ImpactType.Character && m_destroyOnCharHit || impactType == ImpactType.Environment && m_destroyOnEnvHit)
		{
			Destroy(gameObject);
		}
	}
}
