/*
 * Gives a small burrowing Grimm three routines: a spawn that emerges from the ground, a flip
 * attack, and a dig that moves hidden toward the target. Each coroutine marks the attack, steps
 * through timed stages of animation, push and hit checks, and ends with Cancel.
 */
using Roost;
using System.Collections;
using UnityEngine;

#region Mono Behaviours
public class Creep : GrimmCharacter
{
	#region Inspector Fields
	[SerializeField, Header("Creep")]
	AnimationClip m_digDownAnimation;
	[SerializeField]
	AnimationClip m_digUpAnimation;
	[SerializeField]
	AnimationClip m_flipAnimation;
	[SerializeField]
	AnimationClip m_prepareAnimation;
	[SerializeField]
	Attack m_flipAttack;
	[SerializeField]
	Attack m_digAttack;
	#endregion

	#region Spawn
	/// <summary>
	/// Starts hidden and emerges after 0.4s. Landing (m_canLand) is only enabled at the end, 1.0s
	/// in.
	/// </summary>
	protected override IEnumerator Spawn()
	{
		SetSpawn();

		m_characterFX.SetVisibility(false);
		yield return new WaitForSeconds(0.4f);

		StopAndCrossFadeAnimation(m_digUpAnimation, 0.1f);
		FXManager.Instance.SmashDust(transform);
		m_characterFX.SetVisibility(true);
		StopPush();

		yield return new WaitForSeconds(0.5f);

		FXManager.Instance.LandDust(transform);
		m_hitState = HitState.None;

		yield return new WaitForSeconds(0.1f);

		m_canLand = true;
		Cancel();
	}
	#endregion

	#region Inherited Attacks
	IEnumerator Flip()
	{
		SetAttack();
		m_followLock = true;
		StopAndCrossFadeAnimation(m_prepareAnimation, 0.1f);

		yield return new WaitForSeconds(0.15f);

		StopAndCrossFadeAnimation(m_flipAnimation, 0.1f);

		yield return new WaitForSeconds(0.05f);

		// Lunges forward. About 0.1s later it reverses with a small push while the swipe and the
		// flip hit check fire.
		Push(PushState.Forward, 45.0f);

		yield return new WaitForSeconds(0.1f);

		CreateSwipe(m_baseEffects.SwipeEffects[0],
			GetBodyPoint(BodyPoint.Center), 
			Quaternion.Euler(0.0f, 0.0f, 90.0f));

		Push(PushState.Forward, -7.0f);
		CheckHit(m_flipAttack);

		yield return new WaitForSeconds(0.2f);

		StopPush();

		yield return new WaitForSeconds(0.35f);

		Cancel();
	}

	IEnumerator Dig()
	{
		SetAttack();
		m_followLock = true;
		m_hitState = HitState.Immune;
		StopAndCrossFadeAnimation(m_digDownAnimation, 0.0f);
		FXManager.Instance.LandDust(transform);
		yield return new WaitForSeconds(0.4f);

		m_characterFX.SetVisibility(false);
		FXManager.Instance.SmashDust(transform);
		m_followLock = false;
		Vector3 startingPosition = transform.position;
		// Without a target the dig aims 100 units ahead. The push stops once the distance
		// travelled exceeds the distance to the target's position at the start. For a target 5
		// units away, 25 is compared with the squared distance moved, so the push stops just past
		// 5 units. The loop still runs the full 0.5s.
		Vector3 targetPosition = transform.position + transform.forward * 100.0f;
		if (Target != null)
		{
			targetPosition = Target.transform.position;
		}
		Push(PushState.Forward, 35.0f);

		Timer timer = new Timer(0.5f);
		while (!timer.HasElapsed)
		{
			if((transform.position - startingPosition).sqrMagnitude > (targetPosition - startingPosition).sqrMagnitude)
			{
				StopPush();
			}

			yield return null;
		}

		StopAndCrossFadeAnimation(m_digUpAnimation, 0.1f);
		CheckHit(m_digAttack);
		FXManager.Instance.SmashDust(transform);
		m_characterFX.SetVisibility(true);
		StopPush();

		yield return new WaitForSeconds(0.5f);

		FXManager.Instance.LandDust(transform);
		m_hitState = HitState.None;

		yield return new WaitForSeconds(0.1f);

		Cancel();
	}
	#endregion
}
#endregion
