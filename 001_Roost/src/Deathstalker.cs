/*
 * Runs a boss Grimm through timed attack coroutines: spin, slash, dig, earthquake, an acid volley,
 * and a stinger lunge that leaves it stuck. Action data arrives through IActionDataTarget and is
 * used only for Earthquake's triggered encounter. Acid projectiles are created by an RPC that the
 * locally controlled instance sends to all clients, and the encounter is started only locally.
 * Each attack calls the overridden SetAttack, which only sets m_inAction, and ends with Cancel.
 * The stuck flag set by Lunge changes which clip Update keeps fading to.
 */
using Roost;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

#region Mono Behaviours
public class Deathstalker : GrimmCharacter, IActionDataTarget
{
	#region Constants
	/// <summary>
	/// Each volley fires TotalAcidProjectiles projectiles at targets within AcidTargetRadius. A dig
	/// ends once within DigStopDistance of the target. DigWaitTime is the pause below ground and
	/// after the spawn dust wave, and LungeStuckTime is how long the stinger stays stuck.
	/// </summary>
	const int TotalAcidProjectiles = 5;
	const float AcidTargetRadius = 200.0f;
	const float SlashDashSpeed = 35.0f;
	const float LungeStuckTime = 6.0f;
	const float DigSpeed = 30.0f;
	const float DigStopDistance = 2.5f;
	const float DigWaitTime = 0.75f;
	#endregion

	#region Nested Classes
	[Serializable]
	public class DeathstalkerAnimations
	{
		public AnimationClip Spawn;

		public AnimationClip SpinCharge;
		public AnimationClip SpinRelease;

		public AnimationClip SlashCharge;
		public AnimationClip SlashRelease;

		public AnimationClip DigDown;
		public AnimationClip DigUp;

		public AnimationClip Smash;

		public AnimationClip ShootAcid;

		public AnimationClip Lunge;
		public AnimationClip LungeStuck;
		public AnimationClip LungeFree;
	}

	[Serializable]
	public class DeathstalkerEffects
	{
		public Light VulnerabilityLight;
		public ParticleSystem DustWave;
		public ParticleSystem DigWave;
		public Transform SpinSwipe;
		public Transform SpinWave;
		public Transform SlashSwipe;
		public Transform LungeSwipe;
		public Transform AcidFire;
		public Projectile AcidProjectile;
		public Transform StingerDeath;
		public Transform StingerRocks;
	}

	[Serializable]
	public class DeathstalkerAttacks
	{
		public Attack SpinAttack;
		public Attack SlashAttack;
		public Attack DigAttack;
		public Attack Earthquake;
		public Attack LungeHit;
	}

	[Serializable]
	public class DeathstalkerSpawns
	{
		public Transform SwipeLeftSpawn;
		public Transform SwipeRightSpawn;
		public Transform LungeRayAnchor;
		public Transform LungeSwipeSpawn;
		public Transform AcidProjectileSpawn;
	}
	#endregion

	#region Inspector Fields
	[SerializeField, Header("Deathstalker")]
	DeathstalkerAnimations m_deathAnimations = new DeathstalkerAnimations();
	[SerializeField]
	DeathstalkerAttacks m_deathAttacks = new DeathstalkerAttacks();
	[SerializeField]
	DeathstalkerEffects m_deathEffects = new DeathstalkerEffects();
	[SerializeField]
	DeathstalkerSpawns m_deathSpawns = new DeathstalkerSpawns();
	[SerializeField]
	HitPoint m_stingerHitPoint;
	#endregion

	#region Private Fields
	/// <summary>
	/// Set by SetActionData and null when the source was of another type. m_currentEncounter holds
	/// the last encounter Earthquake started.
	/// </summary>
	private DeathstalkerActionData m_deathstalkerActionData;
	private TriggeredAction m_currentEncounter;
	/// <summary>
	/// True from the lunge's impact until the stinger has pulled free; Update reads it every frame.
	/// </summary>
	private bool m_isStuck = false;
	#endregion

	#region ActionData
	void IActionDataTarget.SetActionData(ActionDataSource actionDataSource)
	{
		// The as cast gives null for any other source type; that case is logged here and checked
		// again before Earthquake uses the data.
		m_deathstalkerActionData = actionDataSource as DeathstalkerActionData;

		if (m_deathstalkerActionData == null)
		{
			UnityEngine.Debug.LogError("Deathstalker was not initialized with DeathstalkerActionData!");
		}
	}
	#endregion

	#region Overrides
	protected override void Update()
	{
		base.Update();

		// Each frame fades toward either idle or the stuck clip, so the stuck pose holds for as
		// long as m_isStuck is true.
		if (!m_isStuck)
		{
			Animation.CrossFade(m_baseAnimations.Idle.name, 0.15f);
		}
		else
		{
			Animation.CrossFade(m_deathAnimations.LungeStuck.name, 0.15f);
		}
	}

	/// <summary>
	/// Only flags the action as running; the base SetAttack is not called.
	/// </summary>
	protected override void SetAttack()
	{
		m_inAction = true;
	}

	/// <summary>
	/// Applies damage and, when RecieveDamage returns true, flashes the body and plays a hit sound,
	/// then waits for one end of frame.
	/// </summary>
	protected override IEnumerator GetHit_Coroutine(BaseEntity attacker, HitInfo hitInfo)
	{
		if (RecieveDamage(attacker, hitInfo))
		{
			m_characterFX.GlowFlash(m_hitFlashColor);
			m_characterFX.HitSound(0.4f);
		}

		yield return new WaitForEndOfFrame();
	}

	/// <summary>
	/// After the base death handling, the stinger hit point is disabled and the stinger death
	/// effect is spawned on its parent.
	/// </summary>
	protected override void OnDeath()
	{
		base.OnDeath();

		m_stingerHitPoint.gameObject.SetActive(false);
		Util.InstantiatePrefabOnSpawnPoint<Transform>(m_deathEffects.StingerDeath, m_stingerHitPoint.transform.parent);
	}
	#endregion

	#region Spawn
	/// <summary>
	/// Rises with dust and camera shakes, waits DigWaitTime, then plays the spawn clip for 2s
	/// before Cancel, 3.25s in all.
	/// </summary>
	protected override IEnumerator Spawn()
	{
		SetAttack();

		GameManager.Instance.PlayerCamera.Shake(transform.position, GameManager.Instance.GameplayDatabase.CameraShakeDefinitionDatabase.DefaultSmall);
		Util.InstantiatePrefab<ParticleSystem>(GameManager.Instance.GameplayDatabase.FXDatabase.DustSpike, transform.position, Quaternion.Euler(-90f, 0.0f, 0.0f)); StopAndCrossFadeAnimation(m_deathAnimations.DigUp, 0.2f);

		yield return new WaitForSeconds(0.5f);

		GameManager.Instance.PlayerCamera.Shake(transform.position, GameManager.Instance.GameplayDatabase.CameraShakeDefinitionDatabase.DefaultMedium);
		Util.InstantiatePrefab<ParticleSystem>(m_deathEffects.DustWave, Center(), Quaternion.Euler(90.0f, 0.0f, 0.0f), transform);

		yield return new WaitForSeconds(DigWaitTime);

		StopAndCrossFadeAnimation(m_deathAnimations.Spawn, 0.2f);

		yield return new WaitForSeconds(2.0f);
		print("Derp");

		Cancel();
	}
	#endregion

	#region Spin
	IEnumerator Spin()
	{
		SetAttack();

		Animation.CrossFade(m_deathAnimations.SpinCharge.name, 0.3f);

		yield return new WaitForSeconds(0.6f);

		Animation.CrossFade(m_deathAnimations.SpinRelease.name, 0.3f);

		yield return new WaitForSeconds(0.15f);

		// The wave and swipe are parented to this transform. The spin hit is checked once, then
		// QuickLock is called with the current target.
		Util.InstantiatePrefab<Transform>(m_deathEffects.SpinWave, Center(), Quaternion.Euler(90.0f, 0.0f, 0.0f), transform);
		Util.InstantiatePrefab<Transform>(m_deathEffects.SpinSwipe, Center(), transform.rotation, transform);
		CheckHit(m_deathAttacks.SpinAttack);
		QuickLock(Target);

		yield return new WaitForSeconds(0.5f);

		Cancel();
	}
	#endregion

	#region Slash
	IEnumerator Slash()
	{
		SetAttack();

		Animation.CrossFade(m_deathAnimations.SlashCharge.name, 0.15f);
		m_followLock = true;
		yield return new WaitForSeconds(0.5f);

		Animation.CrossFade(m_deathAnimations.SlashRelease.name, 0.1f);
		// Dashes at SlashDashSpeed, spawns both swipes on their own spawn points, and checks the
		// slash hit once.
		Push(PushState.Forward, SlashDashSpeed);
		ScalePush(SlashDashSpeed, 0.0f, 0.2f);

		m_followLock = false;
		Util.InstantiatePrefabOnSpawnPoint<Transform>(m_deathEffects.SlashSwipe, m_deathSpawns.SwipeLeftSpawn, m_deathSpawns.SwipeLeftSpawn);
		Util.InstantiatePrefabOnSpawnPoint<Transform>(m_deathEffects.SlashSwipe, m_deathSpawns.SwipeRightSpawn, m_deathSpawns.SwipeRightSpawn);
		CheckHit(m_deathAttacks.SlashAttack);

		yield return new WaitForSeconds(0.4f);

		Animation.Blend(m_deathAnimations.SlashRelease.name, 0.0f, 0.3f);
		Cancel();
	}
	#endregion

	#region Dig
	IEnumerator DigDown()
	{
		SetAttack();

		StopAndCrossFadeAnimation(m_deathAnimations.DigDown, 0.15f);

		yield return new WaitForSeconds(0.3f);

		Util.InstantiatePrefab<ParticleSystem>(GameManager.Instance.GameplayDatabase.FXDatabase.DustSpike, transform.position, Quaternion.Euler(-90f, 0.0f, 0.0f));
		
		Push(PushState.Forward, DigSpeed);
		// While burrowed, the body colliders are off, the stinger hit point is disabled and the
		// body is hidden. The colliders come back only after the second dig hit, 0.5s after
		// surfacing.
		SetBodyColliders(false);
		m_stingerHitPoint.SetHitState(false);
		m_characterFX.SetVisibility(false);
		m_followLock = true;

		Timer timer = new Timer(3.0f);
		// Tunnels until the target is within 2.5 units or 3s have passed, shaking the camera and
		// spawning dust every 0.2s, so about 15 passes at most.
		while (!timer.HasElapsed && TargetDistance > DigStopDistance)
		{
			GameManager.Instance.PlayerCamera.Shake(transform.position, GameManager.Instance.GameplayDatabase.CameraShakeDefinitionDatabase.DefaultSmall);
			Util.InstantiatePrefab<ParticleSystem>(GameManager.Instance.GameplayDatabase.FXDatabase.DustSpike, transform.position, Quaternion.Euler(-90f, 0.0f, 0.0f));

			yield return new WaitForSeconds(0.2f);
		}
		yield return new WaitForEndOfFrame();

		Util.InstantiatePrefab<ParticleSystem>(m_deathEffects.DigWave, transform.position + new Vector3(0.0f, 0.3f, 0.0f), Quaternion.Euler(0.0f, 0.0f, 0.0f));
		 
		StopPush();

		yield return new WaitForSeconds(DigWaitTime);

		GameManager.Instance.PlayerCamera.Shake(transform.position, GameManager.Instance.GameplayDatabase.CameraShakeDefinitionDatabase.DefaultSmall);
		Util.InstantiatePrefab<ParticleSystem>(GameManager.Instance.GameplayDatabase.FXDatabase.DustSpike, transform.position, Quaternion.Euler(-90f, 0.0f, 0.0f));
		StopAndCrossFadeAnimation(m_deathAnimations.DigUp, 0.1f);
		// The dig hit is checked twice: once on surfacing and again with the dust wave 0.5s later.
		CheckHit(m_deathAttacks.DigAttack);
		m_stingerHitPoint.SetHitState(true);
		m_characterFX.SetVisibility(true);
		m_followLock = false;

		yield return new WaitForSeconds(0.5f);

		GameManager.Instance.PlayerCamera.Shake(transform.position, GameManager.Instance.GameplayDatabase.CameraShakeDefinitionDatabase.DefaultMedium);
		Util.InstantiatePrefab<ParticleSystem>(m_deathEffects.DustWave, Center(), Quaternion.Euler(90.0f, 0.0f, 0.0f), transform);
		CheckHit(m_deathAttacks.DigAttack);
		SetBodyColliders(true);

		yield return new WaitForSeconds(0.5f);

		Cancel();
	}
	#endregion

	#region Earthquake
	IEnumerator Earthquake()
	{
		SetAttack();

		Animation.CrossFade(m_deathAnimations.Smash.name, 0.15f);

		yield return new WaitForSeconds(0.5f);

		GameManager.Instance.PlayerCamera.Shake(transform.position, GameManager.Instance.GameplayDatabase.CameraShakeDefinitionDatabase.DefaultMedium);
		Util.InstantiatePrefab<ParticleSystem>(m_deathEffects.DustWave, Center(), Quaternion.Euler(90.0f, 0.0f, 0.0f), transform);
		CheckHit(m_deathAttacks.Earthquake);

		// Only the controlling instance starts the encounter. A new clone is activated only when
		// none exists or the previous one is complete, so repeated earthquakes do not stack
		// encounters.
		if (IsControlledLocally)
		{
			if (m_deathstalkerActionData != null && m_deathstalkerActionData.Earthquake != null)
			{
				if (m_currentEncounter == null || m_currentEncounter.IsComplete())
				{
					Roost.Debug.Assert(m_deathstalkerActionData.Earthquake != null);
					m_currentEncounter = m_deathstalkerActionData.Earthquake.CloneAndActivate();
				}
			}
			else
			{
				UnityEngine.Debug.LogError("Unable to perform Earthquake because action data wasn't setup correctly.");
			}
		}

		yield return new WaitForSeconds(0.4f);

		Animation.Blend(m_deathAnimations.Smash.name, 0.0f, 0.3f);
		Cancel();
	}
	#endregion

	#region Acid
	IEnumerator Acid()
	{
		Roost.Debug.Assert(Target != null);

		SetAttack();

		Animation.CrossFade(m_deathAnimations.ShootAcid.name, 0.15f);

		yield return new WaitForSeconds(0.3f);

		Util.InstantiatePrefabOnSpawnPoint<Transform>(m_deathEffects.AcidFire, m_deathSpawns.AcidProjectileSpawn);

		// Only the controlling instance picks targets, and it sends one RPC per projectile to all
		// clients. Projectile i goes to the i-th target found, or to Target when fewer were found.
		// With two targets found, projectiles 0 and 1 take them and projectiles 2 to 4 take
		// Target. The offset is a random value in [-3, 3] times i, so the first projectile is
		// always centred and the fifth lies within ±12.
		if (IsControlledLocally)
		{
			List<BaseEntity> targetsAcquired = BaseCharacter.GetTargetsInRadius(this, Center(), AcidTargetRadius);

			for (int i = 0; i < TotalAcidProjectiles; ++i)
			{
				BaseEntity acidTarget = (targetsAcquired.Count > i) ? targetsAcquired[i] : Target;
				photonView.RPC("CreateAcidProjectile", PhotonTargets.All, UnityEngine.Random.Range(-3.0f, 3.0f) * i, acidTarget.photonView.viewID);
			}
		}

		yield return new WaitForSeconds(0.3f);

		Cancel();
	}

	[PunRPC]
	void CreateAcidProjectile(float horizontalOffset, int targetViewID)
	{
		// Runs on every client. It finds the target from its view ID, spawns the projectile at the
		// acid spawn point, and points its OrbitalFollow at the target with the offset that was
		// sent.
		BaseEntity target = Util.GetComponentFromPhotonViewID<BaseEntity>(targetViewID);

		Projectile projectile = Util.InstantiatePrefabOnSpawnPoint<Projectile>(m_deathEffects.AcidProjectile, m_deathSpawns.AcidProjectileSpawn);
		OrbitalFollow targetFollower = projectile.GetComponent<OrbitalFollow>();
		targetFollower.SetOffset(horizontalOffset, 0.0f);
		targetFollower.SetTarget(target);
		projectile.SetOwner(this);
	}
	#endregion

	#region Lunge
	/// <summary>
	/// Lunges, checks the hit once, then stops the animation and push and sets m_isStuck. After
	/// LungeStuckTime it pulls free with a backward push and a second hit check. m_isStuck is
	/// cleared only at the end, 7.7s after the start.
	/// </summary>
	IEnumerator Lunge()
	{
		SetAttack();

		StopAndCrossFadeAnimation(m_deathAnimations.Lunge, 0.1f);
		m_followLock = true;

		yield return new WaitForSeconds(0.7f);

		Push(PushState.Forward, 15.0f);

		yield return new WaitForSeconds(0.05f);

		Util.InstantiatePrefabAsChild<Transform>(m_deathEffects.LungeSwipe, m_deathSpawns.LungeSwipeSpawn);
		
		yield return new WaitForSeconds(0.05f);

		CheckHit(m_deathAttacks.LungeHit);

		Animation.Stop();
		StopPush();
		m_followLock = false;
		m_isStuck = true;

		yield return new WaitForSeconds(0.1f);

		Util.InstantiatePrefab<ParticleSystem>(GameManager.Instance.GameplayDatabase.FXDatabase.DustSpike, m_stingerHitPoint.transform.position, m_stingerHitPoint.transform.rotation);
		Util.InstantiatePrefab<Transform>(m_deathEffects.StingerRocks, m_stingerHitPoint.transform.position, transform.rotation);

		yield return new WaitForSeconds(LungeStuckTime);

		StopAndCrossFadeAnimation(m_deathAnimations.LungeFree, 0.1f);

		yield return new WaitForSeconds(0.5f);

		Util.InstantiatePrefab<ParticleSystem>(GameManager.Instance.GameplayDatabase.FXDatabase.DustSpike, m_stingerHitPoint.transform.position, m_stingerHitPoint.transform.rotation);
		Push(PushState.Forward, -15.0f);
		CheckHit(m_deathAttacks.LungeHit);

		yield return new WaitForSeconds(0.3f);

		m_isStuck = false;
		Cancel();
	}
	#endregion
}
#endregion
