/*
 * Defines a player character's moves as Unity coroutines that script each action on a timeline.
 * Each move sets an action state, crossfades an animation and pushes the body. At timed yields it
 * spawns swipe, glyph or beam effects and calls CheckHit, then most moves wait in CheckCombo,
 * blend the animation out and call Cancel. Combo steps share m_basicComboCounter and m_canCombo
 * with the base class. Nova, Pierce and Barrage read their tuning from EquippedAbilities slots 0,
 * 1 and 2 and coordinate charging through the inherited m_isChargingAbility and
 * m_abilityFullyCharged flags. Barrage beams are chosen by the locally controlled instance and
 * spawned on every client through a Photon RPC.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Roost;
using System;

public class Weiss : PlayerCharacter {
	// use // [Header("")] to separate variables in Inspector
	[System.Serializable]
	public class WeissAnimations {
		/// <summary>
		/// Indexed 0 to 5 by ComboLand01 to ComboLand06, so all six slots must be filled in the
		/// Inspector.
		/// </summary>
		public AnimationClip[] ComboLand = new AnimationClip[6];
		/// <summary>
		/// Indexed 0 to 4 by ComboAir01 to ComboAir05.
		/// </summary>
		public AnimationClip[] ComboAir = new AnimationClip[5];
		public AnimationClip DodgeAttack;
		public AnimationClip DodgeBlast;
		public AnimationClip BlastAir;
		/// <summary>
		/// Shoot toggles between index 0 and 1 on successive calls.
		/// </summary>
		public AnimationClip[] Shoot = new AnimationClip[2];
		public AnimationClip NovaCharge;
		public AnimationClip NovaRelease;
		public AnimationClip PierceDash;
		public AnimationClip PierceHit;
		public AnimationClip BarrageCharge;
		public AnimationClip BarrageShoot;
	}
	[System.Serializable]
	public class WeissAttacks {
		public Attack GenericHitLand;
		public Attack GenericHitAir;
		public Attack FinalHitLand;
		public Attack FinalHitAir;
		/// <summary>
		/// ApplyCharacterUpgrade can replace this at runtime, so BlastLand always reads the current
		/// value rather than a cached copy.
		/// </summary>
		public Attack BlastAttack;
		/// <summary>
		/// Only its collider's offset and radius are read, by HealAllies, to size the healing
		/// sphere.
		/// </summary>
		public Attack Restore;
		public Attack Pierce;
	}
	[SerializeField]
	[Header("Weiss")]
	private WeissAnimations m_weissAnimations = new WeissAnimations();
	[SerializeField]
	private WeissAttacks m_weissAttacks = new WeissAttacks();

	[SerializeField]
	[Header("Effects")]
	private Transform[] effects = new Transform[0];
	[SerializeField] private ParticleSystem m_barrageCharge = new ParticleSystem();
	[SerializeField] private ParticleSystem m_barrageFire = new ParticleSystem();
	[SerializeField]
	private Transform[] spawns = new Transform[0];
	/// <summary>
	/// Beam prefab per Shoot variant, picked by m_shootModifier.
	/// </summary>
	[SerializeField] private Transform[] shootBeams = new Transform[2];
	/// <summary>
	/// Index 0 is the giant-beam spawn, indices 1 and 2 serve Shoot, and barrage beam i uses index
	/// i, so the number of barrage beams cannot exceed this array's length.
	/// </summary>
	[SerializeField] private Transform[] barrageSpawns = new Transform[5];

	/// <summary>
	/// Ground dodge: a short push of 8, then a stronger push of 20 after 0.1 s with a glyph at
	/// spawn 1, and the dodge ends 0.5 s after it starts.
	/// </summary>
	protected override IEnumerator DodgeLand() {
		this.SetDodge(0.8f);
		this.StopAndCrossFadeAnimation(m_playerAnimations.DodgeLand, 0.1f);
		this.Push(PushState.Forward, 8);

		yield return new WaitForSeconds(0.1f);
		this.Push(PushState.Forward, 20);
		this.CreateGlyph(2, 1);

		yield return new WaitForSeconds(0.1f);
		this.m_animation.Blend(m_playerAnimations.DodgeLand.name, 0, 0.3f);

		yield return new WaitForSeconds(0.3f);
		this.Cancel();
	}

	protected override IEnumerator DodgeAir() {
		this.SetDodge(1);
		this.StopAndCrossFadeAnimation(m_playerAnimations.DodgeAir, 0.1f);
		this.m_characterFX.SetDashTrail();
		this.Push(PushState.Forward, 35);
		// Scales the push from 35 down to 0 over 0.4 s, matching the wait below, so the dash
		// decelerates to a stop just as the dodge ends.
		this.ScalePush(35, 0, 0.4f);
		// rise upon dashing
		this.m_gravitySpeed = 0.1f;
		this.m_gravity = 20;

		yield return new WaitForSeconds(0.4f);
		this.m_animation.Blend(m_playerAnimations.DodgeAir.name, 0, 0.3f);
		// Hover before Cancel so the character does not drop immediately at the end of an air
		// dash.
		this.AirHover();
		this.Cancel();
	}

	#region Combos

	/// <summary>
	/// First ground combo hit: two swipes 0.05 s apart each run CheckHit, giving a double hit; 0.35
	/// s of fixed timing passes before CheckCombo opens its 0.25 s window.
	/// </summary>
	private IEnumerator ComboLand01() {
		this.SetAttack();
		// The base class reads this counter; every combo step increments it, so each step counts
		// once no matter which variant runs.
		this.m_basicComboCounter++;
		// Allows the next combo input to be accepted during CheckCombo; the final steps
		// ComboLand06 and ComboAir05 leave it unset, ending the chain.
		this.m_canCombo = true;
		this.StopAndCrossFadeAnimation(m_weissAnimations.ComboLand[0], 0.1f);
		
		// create rolling dust
		FXManager.Instance.DashDust(this.transform, 1);

		// slash forward
		this.Push(PushState.Forward, 15);

		yield return new WaitForSeconds(0.1f);
		this.Push(PushState.Forward, 7);
		this.CreateSwipe(this.m_baseEffects.SwipeEffects[0], this.GetBodyPoint(BodyPoint.Center) + new Vector3(0,0.7f,0), Quaternion.Euler(0, 0, 160));
		this.CheckHit(this.m_weissAttacks.GenericHitLand);
		
		yield return new WaitForSeconds(0.05f);
		this.CreateSwipe(this.m_baseEffects.SwipeEffects[0], this.GetBodyPoint(BodyPoint.Center) + new Vector3(0,0.5f,0), Quaternion.Euler(0, 0, 160));
		this.CheckHit(this.m_weissAttacks.GenericHitLand);

		yield return new WaitForSeconds(0.1f);
		FXManager.Instance.LandDust(this.transform);
		// Stops the forward slide before the combo window so the character stands still while
		// waiting for input.
		this.StopPush();

		yield return new WaitForSeconds(0.1f);	
		// Waits for the combo window to finish; the blend and Cancel below only run if this
		// coroutine is not interrupted by a follow-up attack.
		yield return StartCoroutine(CheckCombo(0.25f));
		// Fading the clip weight to 0 releases the pose before Cancel returns control.
		this.BlendAnimation(m_weissAnimations.ComboLand[0], 0, 0.3f);
		this.Cancel();
	}

	private IEnumerator ComboLand02() {
		this.SetAttack();
		this.m_basicComboCounter++;
		this.m_canCombo = true;
		this.StopAndCrossFadeAnimation(m_weissAnimations.ComboLand[1], 0.1f);
		
		// create rolling dust
		FXManager.Instance.DashDust(this.transform, 1);

		// slash forward and upwards
		this.Push(PushState.Forward, 15);
		yield return new WaitForSeconds(0.05f);
		this.CreateSwipe(this.m_baseEffects.SwipeEffects[0], this.GetBodyPoint(BodyPoint.Center) + new Vector3(0, 0.5f, 0), Quaternion.Euler(0, 0, -45));
		this.Push(PushState.Forward, 5);
		this.CheckHit(this.m_weissAttacks.GenericHitLand);

		yield return new WaitForSeconds(0.1f);
		yield return StartCoroutine(CheckCombo(0.3f));
		// Blends by clip name string here, unlike ComboLand01; the string must match the clip's
		// name in the Animation component.
		this.m_animation.Blend("ComboLand02", 0, 0.3f);
		FXManager.Instance.LandDust(this.transform);
		this.Cancel();

	}

	private IEnumerator ComboLand03() {
		this.SetAttack();
		this.m_basicComboCounter++;
		this.m_canCombo = true;
		this.StopAndCrossFadeAnimation(m_weissAnimations.ComboLand[2], 0.1f);
		
		// create rolling dust
		FXManager.Instance.DashDust(this.transform, 1);

		// downward slash
		this.Push(PushState.Forward, 15);
		yield return new WaitForSeconds(0.1f);
		this.CreateSwipe(this.m_baseEffects.SwipeEffects[0], this.GetBodyPoint(BodyPoint.Center) + new Vector3(0, 0.2f, 0), Quaternion.Euler(-10, -20, 145));
		this.StopPush();
		FXManager.Instance.LandDust(this.transform);
		this.CheckHit(this.m_weissAttacks.GenericHitLand);

		yield return new WaitForSeconds(0.1f);
		yield return StartCoroutine(CheckCombo(0.35f));
		this.m_animation.Blend("ComboLand03", 0, 0.2f);
		this.Cancel();

	}

	private IEnumerator ComboLand04() {
		this.SetAttack();
		this.m_basicComboCounter++;
		this.m_canCombo = true;
		this.StopAndCrossFadeAnimation(m_weissAnimations.ComboLand[3], 0.1f);
		
		// create rolling dust
		FXManager.Instance.DashDust(this.transform, 1);

		// slash forward and upwards
		this.Push(PushState.Forward, 10);
		yield return new WaitForSeconds(0.1f);
		this.CreateSwipe(this.m_baseEffects.SwipeEffects[0], this.GetBodyPoint(BodyPoint.Center) + new Vector3(0, 0.5f, 0), Quaternion.Euler(-5, -20, -5));
		this.Push(PushState.Forward, 1);
		this.CheckHit(this.m_weissAttacks.GenericHitLand);

		yield return new WaitForSeconds(0.1f);
		yield return StartCoroutine(CheckCombo(0.3f));
		this.m_animation.Blend("ComboLand04", 0, 0.25f);
		this.Cancel();
	}

	private IEnumerator ComboLand05() {
		this.SetAttack();
		this.m_basicComboCounter++;
		this.m_canCombo = true;
		this.StopAndCrossFadeAnimation(m_weissAnimations.ComboLand[4], 0.1f);
		
		// create rolling dust
		FXManager.Instance.DashDust(this.transform, 1);

		// slash forward and upwards
		this.Push(PushState.Forward, 20);
		yield return new WaitForSeconds(0.1f);
		this.CreateSwipe(this.m_baseEffects.SwipeEffects[0], this.GetBodyPoint(BodyPoint.Center) + new Vector3(0, 0.5f, 0), Quaternion.Euler(0, 0, 155));
		this.Push(PushState.Forward, 2.5f);
		this.CheckHit(this.m_weissAttacks.GenericHitLand);
		
		yield return new WaitForSeconds(0.05f);
		this.CreateSwipe(this.m_baseEffects.SwipeEffects[0], this.GetBodyPoint(BodyPoint.Center) + new Vector3(0,0.7f,0), Quaternion.Euler(0, 0, 175));
		yield return new WaitForSeconds(0.05f);
		this.CheckHit(this.m_weissAttacks.GenericHitLand);

		yield return new WaitForSeconds(0.1f);
		yield return StartCoroutine(CheckCombo(0.35f));
		this.m_animation.Blend("ComboLand05", 0, 0.5f);
		this.Cancel();

	}

	/// <summary>
	/// Final ground hit: no m_canCombo and no CheckCombo, uses FinalHitLand, and recovers for a
	/// fixed 0.5 s before cancelling.
	/// </summary>
	private IEnumerator ComboLand06() {
		this.SetAttack();
		this.m_basicComboCounter++;
		this.StopAndCrossFadeAnimation(m_weissAnimations.ComboLand[5], 0.1f);

		// fling forward and upwards
		this.Push(PushState.Forward, 15);
		yield return new WaitForSeconds(0.1f);
		this.CreateSwipe(this.m_baseEffects.SwipeEffects[0], this.GetBodyPoint(BodyPoint.Center) + new Vector3(0, 0.3f, 0), Quaternion.Euler(20,5,-15));
		// A small negative push nudges the character back after the launching swipe.
		this.Push(PushState.Forward, -3);
		FXManager.Instance.LandDust(this.transform);
		this.CheckHit(this.m_weissAttacks.FinalHitLand);

		yield return new WaitForSeconds(0.5f);
		this.m_animation.Blend("ComboLand06", 0, 0.3f);
		this.Cancel();
	}

	/// <summary>
	/// Air combo steps set gravity to 17 with a low gravitySpeed so the character hangs in the air
	/// while attacking, and reset m_gravity to 0 before Cancel.
	/// </summary>
	private IEnumerator ComboAir01() {
		this.SetAttack();
		this.m_basicComboCounter++;
		this.m_canCombo = true;
		this.m_gravity = 17;
		this.m_gravitySpeed = 0.05f;
		this.StopAndCrossFadeAnimation(m_weissAnimations.ComboAir[0], 0.1f);
		
		// create rolling dust
		FXManager.Instance.DashDust(this.transform, 1);

		this.Push(PushState.Forward, 10);
		yield return new WaitForSeconds(0.13f);
		this.CreateSwipe(this.m_baseEffects.SwipeEffects[0], this.GetBodyPoint(BodyPoint.Center) + new Vector3(0,0.5f,0), Quaternion.Euler(20, 0, 130));
		this.Push(PushState.Forward, 1);
		this.CheckHit(this.m_weissAttacks.GenericHitAir);

		yield return new WaitForSeconds(0.1f);
		yield return StartCoroutine(CheckCombo(0.3f));
		this.m_animation.Blend("ComboAir01", 0, 0.2f);

		this.m_gravity = 0;
		this.Cancel();

	}

	private IEnumerator ComboAir02() {
		this.SetAttack();
		this.m_basicComboCounter++;
		this.m_canCombo = true;
		this.m_gravity = 17;
		this.m_gravitySpeed = 0.05f;
		this.StopAndCrossFadeAnimation(m_weissAnimations.ComboAir[1], 0.1f);
		
		// create rolling dust
		FXManager.Instance.DashDust(this.transform, 1);

		// push forward and in horizontal angle
		this.Push(PushState.Forward, 10);
		yield return new WaitForSeconds(0.1f);
		this.CreateSwipe(this.m_baseEffects.SwipeEffects[0], this.GetBodyPoint(BodyPoint.Center) + new Vector3(0, 0.5f, 0), Quaternion.Euler(0, 0, -10));
		this.Push(PushState.Forward, 3);
		this.CheckHit(this.m_weissAttacks.GenericHitAir);

		// follow up with a giant swipe
		yield return new WaitForSeconds(0.1f);
		// The second swipe uses the larger swipe effect at index 1 and runs CheckHit again, so
		// this step can hit twice.
		this.CreateSwipe(this.m_baseEffects.SwipeEffects[1], this.GetBodyPoint(BodyPoint.Center) + new Vector3(0, 0.7f, 0), Quaternion.Euler(0, 0, 0));
		this.CheckHit(this.m_weissAttacks.GenericHitAir);

		yield return new WaitForSeconds(0.15f);

		yield return StartCoroutine(CheckCombo(0.3f));
		this.m_animation.Blend("ComboAir02", 0, 0.2f);
		this.m_gravity = 0;
		this.Cancel();

	}

	private IEnumerator ComboAir03() {
		this.SetAttack();
		this.m_basicComboCounter++;
		this.m_canCombo = true;
		this.m_gravity = 17;
		this.m_gravitySpeed = 0.05f;
		this.StopAndCrossFadeAnimation(m_weissAnimations.ComboAir[2], 0.1f);
		
		// create rolling dust
		FXManager.Instance.DashDust(this.transform, 1);

		this.Push(PushState.Forward, 10);
		yield return new WaitForSeconds(0.1f);
		this.CreateSwipe(this.m_baseEffects.SwipeEffects[0], this.GetBodyPoint(BodyPoint.Center) + new Vector3(0, 0.5f, 0), Quaternion.Euler(4, 60, -5));
		this.Push(PushState.Forward, 3);
		this.CheckHit(this.m_weissAttacks.GenericHitAir);

		yield return new WaitForSeconds(0.1f);
		yield return StartCoroutine(CheckCombo(0.3f));
		this.m_animation.Blend("ComboAir03", 0, 0.2f);

		this.m_gravity = 0;
		this.Cancel();
	}

	private IEnumerator ComboAir04() {
		this.SetAttack();
		this.m_basicComboCounter++;
		this.m_canCombo = true;
		this.m_gravity = 17;
		this.m_gravitySpeed = 0.05f;
		this.StopAndCrossFadeAnimation(m_weissAnimations.ComboAir[3], 0.1f);
		
		// create rolling dust
		FXManager.Instance.DashDust(this.transform, 1);

		this.Push(PushState.Forward, 10);
		yield return new WaitForSeconds(0.1f);
		this.CreateSwipe(this.m_baseEffects.SwipeEffects[0], this.GetBodyPoint(BodyPoint.Center) + new Vector3(0, 0.5f, 0), Quaternion.Euler(4, 270, 180));
		this.Push(PushState.Forward, 3);
		this.CheckHit(this.m_weissAttacks.GenericHitAir);

		yield return new WaitForSeconds(0.1f);
		yield return StartCoroutine(CheckCombo(0.3f));
		this.m_animation.Blend("ComboAir04", 0, 0.2f);

		this.m_gravity = 0;
		this.Cancel();
	}

	/// <summary>
	/// Final air hit: no m_canCombo and no CheckCombo; FinalHitAir lands 0.1 s in, and the move
	/// cancels after a fixed 0.8 s total.
	/// </summary>
	private IEnumerator ComboAir05() {
		this.SetAttack();
		this.m_basicComboCounter++;
		this.m_gravitySpeed = 0.1f;
		this.StopAndCrossFadeAnimation(m_weissAnimations.ComboAir[4], 0.1f);
		
		// create rolling dust
		FXManager.Instance.DashDust(this.transform, 1);

		this.Push(PushState.Forward, 25);
		yield return new WaitForSeconds(0.1f);
		this.CreateSwipe(this.m_baseEffects.SwipeEffects[1], this.GetBodyPoint(BodyPoint.Center) + new Vector3(0, 0.5f, 0), Quaternion.Euler(350, 190, 15));
		this.Push(PushState.Forward, 5);
		// Gravity is applied only after the swipe, so the character starts falling once the final
		// hit is out.
		this.m_gravity = 10;
		this.CheckHit(this.m_weissAttacks.FinalHitAir);
		
		yield return new WaitForSeconds(0.1f);
		yield return new WaitForSeconds(0.3f);
		this.m_animation.Blend("ComboAir05", 0, 0.2f);
		yield return new WaitForSeconds(0.3f);
		this.Cancel();
	}

	#endregion
		
	#region Blast Attack

	/// <summary>
	/// Backward blast: reuses the BlastAir clip on the ground and in the air, pushes away from the
	/// facing direction and hits with whichever Attack is in m_weissAttacks.BlastAttack at that
	/// moment.
	/// </summary>
	private IEnumerator BlastLand() {
		this.SetAttack();
		// Resets the hit counter so this move's CheckHit starts fresh rather than continuing a
		// combo's count.
		this.ResetHitCounter();
		this.m_canCombo = true;
		this.StopAndCrossFadeAnimation(m_weissAnimations.BlastAir, 0.15f);
		FXManager.Instance.LandDust(this.transform);

		// In the air the fall speed is zeroed and gravity set to 15, so the character briefly
		// hangs during the blast.
		if (!this.IsGrounded) {
			// gravity effect
			this.m_gravity = 15;
			this.m_gravitySpeed = 0;
		}

		yield return new WaitForSeconds(0.1f);
		this.Push(PushState.Forward, -13);
		// Detached from its spawn so the glyph stays where the blast happened while the character
		// slides back.
		this.CreateGlyph(3, 2).SetParent(null);
		FXManager.Instance.InverseDashDust(this.transform, 0);

		this.CheckHit(this.m_weissAttacks.BlastAttack);

		yield return new WaitForSeconds(0.1f);
		this.Push(PushState.Forward, -5);

		yield return new WaitForSeconds(0.2f);
		yield return StartCoroutine(CheckCombo(0.2f));

		// Checked after the combo window, because the character may have landed during the blast.
		if (this.IsGrounded) {
			this.ForceLand();
		}
		this.Cancel();
	}

	/// <summary>
	/// Air variant simply starts the same coroutine; BlastLand handles the airborne case itself.
	/// </summary>
	private void BlastAir() {
		this.StartCoroutine(BlastLand());
	}

	#endregion
	
	#region Dodge Moves

	/// <summary>
	/// Dash attack out of a dodge: two dash-and-slash stages 0.15 s apart, each hitting with
	/// GenericHitLand, then a 0.3 s combo window.
	/// </summary>
	private IEnumerator DodgeAttack() {
		this.SetAttack();
		this.ResetHitCounter();
		this.m_canCombo = true;
        // If the character cancels animation/action the action itself is interrupted
        this.StopAndCrossFadeAnimation(m_weissAnimations.DodgeAttack, 0.1f);
		
		// slash forward and upwards
		this.Push(PushState.Forward, 7);

		FXManager.Instance.LandDust(this.transform);
		yield return new WaitForSeconds(0.05f);
		this.Push(PushState.Forward, 15);
		FXManager.Instance.DashDust(this.transform, 1);
        
        yield return new WaitForSeconds(0.1f);
        this.CreateSwipe(this.m_baseEffects.SwipeEffects[0], this.GetBodyPoint(BodyPoint.Center), Quaternion.Euler(4, 270, 180));

        this.Push(PushState.Forward, 7);
        this.CheckHit(this.m_weissAttacks.GenericHitLand);


        yield return new WaitForSeconds(0.05f);
		this.Push(PushState.Forward, 15);
		FXManager.Instance.DashDust(this.transform, 1);
		yield return new WaitForSeconds(0.1f);
		
		this.CreateSwipe(this.m_baseEffects.SwipeEffects[0], this.GetBodyPoint(BodyPoint.Center), Quaternion.Euler(4, 270, 180));
        this.Push(PushState.Forward, 7);
        FXManager.Instance.LandDust(this.transform);
		this.CheckHit(this.m_weissAttacks.GenericHitLand);

		yield return new WaitForSeconds(0.1f);
		
		this.StopPush();

		yield return StartCoroutine(CheckCombo(0.3f));
		this.BlendAnimation(m_weissAnimations.DodgeAttack, 0, 0.2f);
		this.Cancel();
    }

    /// <summary>
    /// Blast dash: pushes 25 forward scaled to 10 over 0.5 s while the camera's smooth speed is set
    /// to 0.7, and cancels 0.7 s after starting.
    /// </summary>
    private IEnumerator DodgeBlast() {
        this.SetDodge(0.8f);
		// Inherited flag that marks the dodge as a blast dash; this coroutine sets it but does not
		// clear it.
		m_isBlastDashing = true;
        this.StopAndCrossFadeAnimation(m_weissAnimations.DodgeBlast, 0.1f);
		this.Push(PushState.Forward, 25);
		GameManager.Instance.PlayerCamera.SetSmoothSpeed(0.7f);
		this.ScalePush(25, 10, 0.5f);
		this.m_characterFX.SetDashTrail();

		this.CreateGlyph(2, 6);
		yield return new WaitForSeconds(0.4f);
		this.CreateGlyph(2, 7);
		yield return new WaitForSeconds(0.2f);
        this.m_animation.Blend("DodgeBlast", 0, 0.2f);
		yield return new WaitForSeconds(0.1f);
		this.Cancel();
	}

	#endregion

	#region Shoot
 
	// alternates between the two Shoot animations and fires a beam with each
	private IEnumerator Shoot() {
		this.SetAttack();
		this.AirHover();
		// Flips 0 to 1 and 1 to 0, so successive shots alternate animation, beam prefab and spawn
		// point.
		this.m_shootModifier = this.m_shootModifier == 0 ? 1 : 0;
		// On the ground every shot can chain; in the air only the shot with modifier 1 can, so a
		// shot started from modifier 0 cannot be followed by another combo input.
		this.m_canCombo = this.IsGrounded || this.m_shootModifier == 1;
		this.StopAndCrossFadeAnimation(m_weissAnimations.Shoot[this.m_shootModifier], 0.1f);
		this.Push(PushState.Forward, -2);
		FXManager.Instance.InverseDashDust(this.transform, 0);
		yield return new WaitForSeconds(0.1f);

		// fire beam
		this.CreateBeam(barrageSpawns[this.m_shootModifier + 1], shootBeams[this.m_shootModifier], Target);
		this.CreateGlyph(8, 2);

		yield return new WaitForSeconds(0.3f);
		yield return StartCoroutine(CheckCombo(0.1f));
		this.Cancel();
	}

	#endregion

	#region Nova
 
	// area of effect ability released around her body.
	// can be upgraded to have a charge time
	// can be upgraded to heal allies
	private IEnumerator Nova() {	
		// Nova's data is expected in equipped ability slot 0; the cast below yields null if
		// another type is equipped there, which the assert reports.
		int abilityIndex = 0;

		WeissNovaData novaData = EquippedAbilities[abilityIndex] as WeissNovaData;
		Roost.Debug.Assert(novaData != null);

		this.SetAttack();
		this.m_characterFX.StartGlowLoop(Color.white, 10);
		// Immune for the whole cast; this coroutine does not reset m_hitState itself.
		m_hitState = HitState.Immune;
		this.m_gravitySpeed = 0;
		this.m_gravity = 10;
		// Prevents landing from interrupting the charge and release while gravity is low.
		this.m_canLand = false;

		if (novaData.CanBeCharged) {
			this.StopAndCrossFadeAnimation(m_weissAnimations.NovaCharge, 0.2f);
			ParticleSystem novaChargeEffect = Util.InstantiatePrefab<ParticleSystem>(novaData.NovaChargeEffect, Center(), transform.rotation, transform);
			UnityEngine.Debug.Log("Charging");
			// Started without yielding so this loop can run alongside the charge; the loop ends
			// when the inherited m_isChargingAbility flag is cleared.
			StartCoroutine(ChargeAbility(abilityIndex));
            while (m_isChargingAbility) {
                if (novaData.CanBlow) {
                    // With CanBlow, the suck attack is checked every 0.1 s while charging, pulling
                    // or hitting targets before the release.
                    CheckHit(novaData.NovaSuckAttack);
                }
                yield return new WaitForSeconds(0.1f);
            }
            
            novaChargeEffect.Stop();
         }

        this.StopAndCrossFadeAnimation(m_weissAnimations.NovaRelease, 0.2f);
		yield return new WaitForSeconds(0.25f);
		// m_abilityFullyCharged chooses the large or small release effect; the same flag chooses
		// the attack below and the heal share in HealAllies.
		Util.InstantiatePrefab<ParticleSystem>(m_abilityFullyCharged ? novaData.NovaReleaseEffectLarge : novaData.NovaReleaseEffectSmall, Center(), transform.rotation, transform);

		if (novaData.CanBeCharged) {
			this.CheckHit(m_abilityFullyCharged ? novaData.NovaChargedAttack : novaData.NovaBaseAttack);
			// Healing only happens for chargeable Nova data with HealsAllies set.
			if (novaData.HealsAllies) {
				this.HealAllies();
			}
		} else {
			this.CheckHit(novaData.NovaBaseAttack);
		}

		yield return new WaitForSeconds(0.8f);
		this.Cancel();
	}

	
	/// <summary>
	/// Finds colliders in a sphere centred at the Restore collider's position offset by the
	/// character's position, with that collider's radius, and heals each non-hostile character
	/// found, including this character if its collider is inside.
	/// </summary>
	private void HealAllies() {
		Collider[] waveHit = Physics.OverlapSphere(m_weissAttacks.Restore.Collider.transform.position + this.transform.position, m_weissAttacks.Restore.Collider.radius);
		for (int i = 0; i < waveHit.Length; i++) {
			// finds all playercharacters in area
			if (waveHit[i].tag == "Character") {
				BaseCharacter hitCharacter = waveHit[i].GetComponent<BaseCharacter>();
				if (hitCharacter && !hitCharacter.IsHostileTowards(this)) {
					// replenish a portion of max health
					float healthAmount = hitCharacter.Stats.MaxHealth * (m_abilityFullyCharged ? 0.5f : 0.25f);
					hitCharacter.Stats.AddHealth(Convert.ToInt32(healthAmount));
					// create effect on that character
					Util.InstantiatePrefab(effects[5], hitCharacter.Center(), hitCharacter.transform.rotation, hitCharacter.transform);
				}
			}
		}
	}

	#endregion

	#region Pierce

	// dashes forward into enemy and bounces back on hit,
	// optionally spawning an ice spike in front of her
	private IEnumerator Pierce() {
		// Pierce's data is expected in ability slot 1.
		WeissPierceData pierceData = EquippedAbilities[1] as WeissPierceData;
		Roost.Debug.Assert(pierceData != null);

		this.SetAttack();
		ResetHitCounter();
		// Animation speed and every wait below are scaled by DashSpeed. With DashSpeed 2 the
		// wind-up lasts 0.05 s and the hit check comes 0.025 s later, so faster dashes keep
		// animation and motion in sync.
		this.m_animation[m_weissAnimations.PierceDash.name].speed = pierceData.DashSpeed;
		this.StopAndCrossFadeAnimation(m_weissAnimations.PierceDash, 0.2f);
		this.m_gravity = 0;
		this.m_gravitySpeed = 0;
		
		// A short backward push before the forward dash acts as a wind-up.
		this.Push(PushState.Forward, -15);
		m_hitState = HitState.Immune;
		FXManager.Instance.DashDust(this.transform, 1);

		yield return new WaitForSeconds(0.1f / pierceData.DashSpeed);
		this.CreateGlyph(6, 5).SetParent(null);
		// Dash strength is DashPower times DashSpeed, so DashPower 20 at speed 1.5 pushes with 30.
		this.Push(PushState.Forward, pierceData.DashPower * pierceData.DashSpeed);

		yield return new WaitForSeconds(0.05f / pierceData.DashSpeed);
		// A single hit check decides the outcome: on a hit the character bounces back and may
		// combo, on a miss she keeps sliding forward and cannot chain.
		if (this.CheckHit(pierceData.PierceAttack)) {
			this.StopAndCrossFadeAnimation(m_weissAnimations.PierceHit, 0.1f);
			this.m_canCombo = true;
			this.Push(PushState.Forward, -40);
			this.m_gravitySpeed = 0.5f;
			this.m_gravity = 20;
			if (pierceData.CreatesFreezeCone) {
				// The ice spike spawns 2 units ahead along the facing direction, unparented so it
				// stays in place, and is owned by this character.
				Vector3 spikeSpawnPosition = transform.position + (transform.forward * 2f);
				Projectile iceSpike = Util.InstantiatePrefab<Projectile>(pierceData.IceSpike, spikeSpawnPosition, transform.rotation, null);
				iceSpike.SetOwner(this);
				Attack spikeHit = new Attack();
				spikeHit.HitInfo = pierceData.PierceAttack.HitInfo;
				spikeHit.Collider = iceSpike.GetComponent<SphereCollider>();
			}

			yield return new WaitForSeconds(0.1f);
			this.Push(PushState.Forward, -5);
			yield return StartCoroutine(CheckCombo(0.3f));
		} else {
			// Miss case keeps a forward push of 10 times DashSpeed and waits a scaled 0.3 s before
			// cancelling.
			this.Push(PushState.Forward, 10f * pierceData.DashSpeed);
			yield return new WaitForSeconds(0.3f / pierceData.DashSpeed);
		}

		// Waits one frame before Cancel so the final push is applied first.
		yield return null;
		print("Cancelling Pierce!");
		this.Cancel();
	}

	#endregion

	#region Barrage
	// slows down and generates barrage beams pointing to enemies (or pointing forward if no enemy is detected)
	// can fire a single powerful railgun style attack
	private IEnumerator Barrage() {
		// Barrage's data is expected in ability slot 2, the same slot CreateBarrageBeam reads on
		// every client.
		int abilityIndex = 2;
		WeissBarrageData barrageData = EquippedAbilities[abilityIndex] as WeissBarrageData;
		Roost.Debug.Assert(barrageData != null);

		this.SetAttack();
		this.StopAndCrossFadeAnimation(m_weissAnimations.BarrageCharge, 0.1f);
		this.Push(PushState.Forward, -1);
		m_hitState = HitState.Immune;
		// Both charge flags are reset here so a previous ability's full charge does not carry
		// over; ChargeAbility works from this state.
		m_isChargingAbility = true;
		m_abilityFullyCharged = false;

		ParticleSystem newGlyph = this.CreateGlyph(m_barrageCharge, 2).GetComponent<ParticleSystem>();
		FXManager.Instance.LandDust(this.transform);

		// In the air the character freezes in place; on the ground a short downward pull is
		// applied, then gravitySpeed is zeroed 0.1 s later.
		if (!this.IsGrounded) {
			// gravity effect
			this.m_gravity = 0;
			this.m_gravitySpeed = 0;
		} else {
			// slight gravity effect
			this.m_gravitySpeed = 0.5f;
			this.m_gravity = 15;
		}

		yield return new WaitForSeconds(0.1f);
		this.m_gravitySpeed = 0;

		yield return new WaitForSeconds(0.1f);
		if (barrageData.CanBeCharged) {
			// Unlike Nova, this waits for the whole charge to finish before firing.
			yield return StartCoroutine(ChargeAbility(abilityIndex));
		}

		this.StopAndCrossFadeAnimation(m_weissAnimations.BarrageShoot, 0.1f);
		// Detached so the firing glyph stays where it was cast.
		this.CreateGlyph(m_barrageFire, 2).transform.SetParent(null);

		this.CreateBarrageBeams(barrageData);

		// The charge glyph is parented to a spawn point, so it is destroyed explicitly once the
		// beams fire.
		Destroy(newGlyph.gameObject);
		this.ScalePush(-10, -1, 0.3f);
		// Clears the immunity set at the start, before the 0.6 s recovery.
		m_hitState = HitState.None;

		yield return new WaitForSeconds(0.6f);
		this.Cancel();
	}

	// creates new beams/railgun attack
	private void CreateBarrageBeams(WeissBarrageData barrageData) {
		// The giant beam is created directly with no target, on whichever instance runs this call,
		// not through the RPC.
		if (barrageData.ShootGiantBeam) {
			this.CreateBeam(barrageSpawns[0], barrageData.Beam, null);
		} else if (IsControlledLocally) {
			int numBeams = m_abilityFullyCharged ? barrageData.ChargedBeams : barrageData.BaseBeams;
			List<BaseEntity> targetsInRadius = GetTargetsInRadius(this, Center(), barrageData.DivergenceRadius);
			for (int i = 0; i < numBeams; i++) {
				// Beam i takes the i-th target in radius and falls back to the current Target when
				// there are fewer. With 3 beams and 2 targets, beams 0 and 1 go to those targets
				// and beam 2 goes to Target.
				BaseEntity currentTarget = targetsInRadius.Count > i ? targetsInRadius[i] : Target;
				// A missing target is sent as view ID 0 because a Photon RPC can only carry the
				// ID, not the object reference.
				int targetID = currentTarget != null ? currentTarget.PhotonView.viewID : 0;
				// Sent to all clients, including the sender, so every client spawns the same beam
				// at spawn index i.
				this.PhotonView.RPC("CreateBarrageBeam", PhotonTargets.All, i, targetID);
			}
		}
	}

	[PunRPC]
	private void CreateBarrageBeam(int spawnIndex, int targetID) {
		WeissBarrageData barrageData = EquippedAbilities[2] as WeissBarrageData;
		BaseEntity beamTarget = Util.GetComponentFromPhotonViewID<BaseEntity>(targetID);
		
		this.CreateBeam(barrageSpawns[spawnIndex], barrageData.Beam, beamTarget);
	}

	#endregion


	#region UTILITY FUNCTIONS

	private Transform CreateGlyph(int effectIndex, int spawnIndex) {
		// Creates the glyph at the spawn point and parents it there so it follows the character;
		// callers that want it left behind call SetParent(null) on the result.
		Transform newGlyph = Instantiate(effects[effectIndex], spawns[spawnIndex].position, spawns[spawnIndex].rotation);
		newGlyph.SetParent(spawns[spawnIndex]);
		return newGlyph;
	}

	/// <summary>
	/// The overload for particle-system glyphs is used by Barrage; it is parented to the spawn
	/// point through InstantiatePrefab.
	/// </summary>
	private ParticleSystem CreateGlyph(ParticleSystem glyphToCreate, int spawnIndex) {
		ParticleSystem newGlyph = Util.InstantiatePrefab<ParticleSystem>(glyphToCreate, spawns[spawnIndex].position, spawns[spawnIndex].rotation, spawns[spawnIndex]);
		return newGlyph;
	}

	/// <summary>
	/// Spawns a beam prefab that must carry both OrbitalFollow and Projectile components. The
	/// target is set only when one is given, so untargeted beams keep the prefab's default
	/// behaviour.
	/// </summary>
	private void CreateBeam(Transform beamSpawn, Transform beamToUse, BaseEntity beamTarget) {
		var beam = Instantiate(beamToUse, beamSpawn.position, beamSpawn.rotation);
		OrbitalFollow newBeamController = beam.GetComponent<OrbitalFollow>();
		Roost.Debug.Assert(newBeamController != null);

		if (beamTarget != null) {
			newBeamController.SetTarget(beamTarget);
		}

		// beam has to be assigned the owner of its script, so we retrieve it with GetComponent
		Projectile newBeamScript = beam.GetComponent<Projectile>();
		Roost.Debug.Assert(newBeamScript != null);
		newBeamScript.SetOwner(this);
	}

	/// <summary>
	/// Base upgrades are applied first. The blast attack is swapped only when the upgrade is
	/// flagged as a blast upgrade and carries a non-null Attack, so a flagged upgrade without an
	/// attack leaves the current one in place.
	/// </summary>
	public override void ApplyCharacterUpgrade(CharacterUpgrade characterUpgrade) {
		base.ApplyCharacterUpgrade(characterUpgrade);
		if (characterUpgrade.IsBlastAttackUpgrade && characterUpgrade.BlastAttackUpgrade != null) {
			this.m_weissAttacks.BlastAttack = characterUpgrade.BlastAttackUpgrade;
		}
	}
	#endregion

}
