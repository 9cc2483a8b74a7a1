/*
 * Drives a Grimm enemy through scripted coroutines: a spawn intro, a charged tackle and a rolling
 * spin dash. Each routine marks the character as attacking and plays clips from the
 * inspector-assigned animation set. It then applies forward pushes, runs hit checks with the
 * matching attack, and calls Cancel to end the action. During each wind-up the character sets
 * m_followLock, glows and has its hit state set to Blocking, and all three are cleared once the
 * main push begins.
 */
using Roost;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

#region Mono Behaviours
public class Boarbatusk : GrimmCharacter
{

	#region Nested Classes
	[Serializable]
	public class BoarAnimations
	{
		public AnimationClip Spawn;
		public AnimationClip TackleCharge;
		public AnimationClip Tackle;
		public AnimationClip SpinStart;
		public AnimationClip SpinHit;
		public AnimationClip SpinStop;
	}

	[Serializable]
	public class BoarAttacks
	{
		public Attack TackleHit;
		public Attack SpinHit;
	}
	#endregion

	#region Inspector Fields
	[SerializeField]
	Transform m_spinEffect;
	[SerializeField]
	Transform m_dashEffect;
	[SerializeField]
	ParticleSystem m_dashHitTerrain;
	[SerializeField, Header("Boarbatusk")]
	BoarAnimations m_boarAnimations = new BoarAnimations();
	[SerializeField]
	BoarAttacks m_boarAttacks = new BoarAttacks();

	#endregion

	#region Spawning
	/// <summary>
	/// Plays the spawn clip, waits one second and puts down landing dust before Cancel ends the
	/// spawn action.
	/// </summary>
	protected override IEnumerator Spawn()
	{
		SetSpawn();

		GrimmSpawnEffect();
		StopAndCrossFadeAnimation(m_boarAnimations.Spawn, 0.15f);

		yield return new WaitForSeconds(1.0f);

		FXManager.Instance.LandDust(transform);
		Cancel();
	}
	#endregion

	#region Supers
	/// <summary>
	/// Charges for 0.6s while blocking, then lunges with a push of 40 and checks TackleHit once as
	/// the push starts. A push of -3 follows 0.1s later, and Cancel runs after another 0.4s, 1.1s
	/// after the start.
	/// </summary>
	protected IEnumerator Tackle()
	{
		SetAttack();
		m_followLock = true;
		m_characterFX.StartGlowLoop(Color.white, 10.0f);
		m_hitState = HitState.Blocking;

		StopAndCrossFadeAnimation(m_boarAnimations.TackleCharge, 0.15f);
		yield return new WaitForSeconds(0.6f);

		StopAndCrossFadeAnimation(m_boarAnimations.Tackle, 0.15f);
		Push(PushState.Forward, 40.0f);
		CheckHit(m_boarAttacks.TackleHit);

		m_characterFX.StopGlowLoop();
		m_hitState = HitState.None;
		m_followLock = false;
		FXManager.Instance.DashDust(transform);

		yield return new WaitForSeconds(0.1f);

		Push(PushState.Forward, -3.0f);

		yield return new WaitForSeconds(0.4f);

		Cancel();
	}

	protected IEnumerator Spin()
	{
		SetAttack();
		m_followLock = true;
		m_characterFX.StartGlowLoop(Color.white, 10.0f);
		m_hitState = HitState.Blocking;

		StopAndCrossFadeAnimation(m_boarAnimations.SpinStart, 0.15f);

		yield return new WaitForSeconds(0.3f);

		// The spin effect is parented to this transform but placed at the root body part, so it
		// moves with the dash.
		Transform spinParent = m_characterFX.BodyParts.root;
		Transform spinEffect = Util.InstantiatePrefab<Transform>(m_spinEffect, spinParent.position, transform.rotation, transform);
		Animation spinAnimation = spinEffect.GetComponent<Animation>();
		Transform mixTransform = spinEffect.Find("Spin");
		// The mixing transform limits the SonicSpin state to the Spin child and its children, and
		// layer 1 lets it play over clips on layer 0.
		spinAnimation["SonicSpin"].AddMixingTransform(mixTransform);
		spinAnimation["SonicSpin"].layer = 1;
		spinAnimation.Play("SonicSpin");

		yield return new WaitForSeconds(0.5f);
		FXManager.Instance.DashDust(transform);
		Push(PushState.Forward, 85);
		m_characterFX.StopGlowLoop();
		m_hitState = HitState.None;
		m_followLock = false;

		yield return new WaitForSeconds(0.075f);

		Instantiate(m_dashEffect, spinParent.position, transform.rotation);
		Push(PushState.Forward, 60);
		// Rolls for at most 0.8s and stops early on the first frame where SpinHit lands, or where
		// a capsule cast of radius 0.75, reaching one unit ahead, touches the terrain layer. Both
		// capsule ends are Center(), so the cast sweeps a sphere.
		Timer timer = new Timer(0.8f);
		while (!timer.HasElapsed)
		{
			if (CheckHit(m_boarAttacks.SpinHit))
			{
				break;
			}
			else if (Physics.CapsuleCast(Center(), Center(), 0.75f, transform.forward, 1.0f, 1 << GameManager.Instance.Layers.TerrainLayer))
			{
				Instantiate(m_dashHitTerrain, Center(), transform.rotation);
				break;
			}
			else
			{
				FXManager.Instance.DashDust(transform);

				yield return new WaitForEndOfFrame();
			}
		}
		yield return new WaitForEndOfFrame();
		FXManager.Instance.DashDust(transform);
		FXManager.Instance.InverseDashDust(transform);
		StopAndCrossFadeAnimation(m_boarAnimations.SpinHit, 0.15f);
		// Recoils backwards with gravity set to 15, then destroys the spin effect created before
		// the dash.
		Push(PushState.Forward, -10.0f);
		m_gravity = 15.0f;
		Destroy(spinEffect.gameObject);

		yield return new WaitForSeconds(0.3f);

		Cancel();
	}
	#endregion
}
#endregion
