/*
 * Runs a creep that can roar and that explodes either on death or as an attack. Death goes through
 * the networked Kaboom call so that every client plays the explosion. OnDeath records the death
 * and, unless an explosion is already running, broadcasts Kaboom, which stops the current action
 * and starts Explode with the short charge. Explode charges, detonates with ExplosionHit, damages
 * the creep itself if it is still alive, and then runs the base death handling.
 */
using Roost;
using System;
using System.Collections;
using UnityEngine;

#region Mono Behaviours
public class BombCreep : Creep
{
	#region Constants
	/// <summary>
	/// Charge times in seconds before detonation: the full wind-up, and the shorter one used when
	/// Kaboom starts the explosion.
	/// </summary>
	const float NormalChargeTime = 1.7f;
	const float DeathChargeTime = 0.5f;
	#endregion

	#region Nested Classes
	[Serializable]
	class BombCreepAnimations
	{
		public AnimationClip Roar;
		public AnimationClip Explode;
	}

	[Serializable]
	class BombCreepAttacks
	{
		public Attack RoarHit;
		public Attack ExplosionHit;
	}
	#endregion

	#region Inspector Fields
	[SerializeField, Header("Bomb Creep")]
	BombCreepAnimations m_bombCreepAnimations;
	[SerializeField]
	BombCreepAttacks m_bombCreepAttacks;

	[SerializeField]
	Transform m_roarEffect;
	[SerializeField]
	ParticleSystem m_radiationParticles;
	[SerializeField]
	ParticleSystem m_explosionChargeEnergy;
	[SerializeField]
	ParticleSystem m_explosionChargeDust;
	[SerializeField]
	ParticleSystem m_explosion;
	#endregion

	#region Inherited Attacks
	IEnumerator Roar()
	{
		SetAttack();
		StopAndCrossFadeAnimation(m_bombCreepAnimations.Roar, 0.1f);
		m_characterFX.StartGlowLoop(Color.white, 10.0f);
		m_hitState = HitState.Blocking;

		yield return new WaitForSeconds(0.4f);

		FXManager.Instance.SpawnEffect(m_roarEffect, transform.position, transform.rotation);
		GameManager.Instance.PlayerCamera.Shake(transform.position, GameManager.Instance.GameplayDatabase.CameraShakeDefinitionDatabase.DefaultMedium);
		CheckHit(m_bombCreepAttacks.RoarHit);

		yield return new WaitForSeconds(0.5f);

		m_hitState = HitState.None;
		m_characterFX.StopGlowLoop();
		
		yield return new WaitForSeconds(0.3f);

		Cancel();
	}
	#endregion

	#region Explosion
	/// <summary>
	/// m_isExploding is set when Explode begins and is not cleared again, so once an explosion is
	/// running OnDeath no longer sends Kaboom. m_explodeImmediately picks DeathChargeTime over
	/// NormalChargeTime.
	/// </summary>
	private bool m_isExploding;
	private bool m_explodeImmediately;

	[PunRPC]
	public void Kaboom()
	{
		Cancel();
		Animation.Stop();
		m_explodeImmediately = true;

		StartCoroutine(Explode());
	}

	IEnumerator Explode()
	{
		m_isExploding = true;
		SetAttack();
		StopAndCrossFadeAnimation(m_bombCreepAnimations.Explode, 0.1f);
		m_characterFX.StartGlowLoop(Color.white, 10.0f);
		m_hitState = HitState.Blocking;

		ParticleSystem chargeDust = Util.InstantiatePrefab<ParticleSystem>(m_explosionChargeDust, transform.position, transform.rotation, transform);
		ParticleSystem chargeEnergy = Util.InstantiatePrefab<ParticleSystem>(m_explosionChargeEnergy, transform.position, transform.rotation, transform);

		// Waits 0.5s after Kaboom, otherwise 1.7s.
		yield return new WaitForSeconds(m_explodeImmediately ? DeathChargeTime : NormalChargeTime);

		chargeDust.Stop();
		chargeEnergy.Stop();
		GameManager.Instance.PlayerCamera.Shake(transform.position, GameManager.Instance.GameplayDatabase.CameraShakeDefinitionDatabase.DefaultLarge);

		Util.InstantiatePrefab<ParticleSystem>(m_explosion, transform.position, transform.rotation, null);
		CheckHit(m_bombCreepAttacks.ExplosionHit);

		yield return new WaitForEndOfFrame();

		m_radiationParticles.Stop();

		// An explosion started as an attack leaves the creep alive, so it takes its own explosion
		// hit before the base death handling. If that damage leads to OnDeath, m_isExploding keeps
		// it from broadcasting Kaboom again.
		if (!m_isDead)
		{
			RecieveDamage(this, m_bombCreepAttacks.ExplosionHit.HitInfo);
		}

		base.OnDeath();
	}

	protected override void OnDeath()
	{
		m_isDead = true;

		if (!m_isExploding)
		{
			photonView.RPC("Kaboom", PhotonTargets.All);
		}
	}
	#endregion
}
#endregion
