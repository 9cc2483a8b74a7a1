/*
 * Yang's moves, written as coroutines on top of PlayerCharacter. Each move puts the character into
 * a dodge or attack state, moves it with Push, ScalePush and the m_gravity/m_gravitySpeed pair,
 * waits fixed times with WaitForSeconds, runs CheckHit at the moment a blow lands, and ends with
 * Cancel. Combo steps set m_canCombo, bump m_basicComboCounter and then yield to CheckCombo for a
 * short follow-up window. The three abilities read their tuning from EquippedAbilities at fixed
 * slots 0, 1 and 2, cast to the matching Yang data type and asserted non-null. Any change to a
 * wait time shifts every later step in that move.
 */
using UnityEngine;
using System.Collections;

public class Yang : PlayerCharacter
{
	#region Classes

	/// <summary>
	/// Clips shown in the inspector. The arrays are indexed by step: ComboLand[0..4] belong to
	/// ComboLand01..05 and ComboAir[0..2] to ComboAir01..03. ShootLand and ShootAir are indexed by
	/// m_shootModifier, which is only ever 0 or 1, so each needs at least two entries.
	/// </summary>
	[System.Serializable]
	public class YangAnimations
	{
		public AnimationClip DodgeAttack;
		public AnimationClip DodgeBlast;
		public AnimationClip BlastLand;
		public AnimationClip BlastAir;
		public AnimationClip Sunbreaker;
		public AnimationClip QuakeCharge;
		public AnimationClip QuakeSmash;
		public AnimationClip BlastWaveCharge;
		public AnimationClip BlastWavePunch;
		public AnimationClip BlastWaveCombo;

		public AnimationClip[] ComboLand = new AnimationClip[5];
		public AnimationClip[] ComboAir = new AnimationClip[3];
		public AnimationClip[] ShootLand = new AnimationClip[2];
		public AnimationClip[] ShootAir = new AnimationClip[2];
	}

	/// <summary>
	/// Hit definitions passed to CheckHit by the basic moves; the abilities take some of their hits
	/// from their own data assets instead.
	/// </summary>
	[System.Serializable]
	public class YangAttacks
	{
		public Attack GenericHitLand;
		public Attack GenericHitAir;
		public Attack FinalHitLand;
		public Attack FinalHitAir;
		public Attack BlastLand;
		public Attack BlastAir;
		public Attack Shoot;
		public Attack Sunbreaker;
		public Attack QuakeHitSmall;
		public Attack QuakeHitLarge;
		public Attack SuperPunch;
	}
	#endregion

	#region Fields

	/// <summary>
	/// Shotgun flash prefab. BlastLand spawns it at the body front, and Shoot spawns it at
	/// whichever muzzle fired.
	/// </summary>
	[SerializeField, Header("Effects")]
	private Transform m_shotgunBlast = null;

	[SerializeField, Header("Yang")]
	private YangAnimations m_yangAnimations = new YangAnimations();

	[SerializeField]
	private YangAttacks m_yangAttacks = new YangAttacks();
	#endregion

	#region Methods

	/// <summary>
	/// Ground dodge: a 25 push followed by a 10 push 0.1s later, then 0.4s of recovery split into
	/// two waits. After that the DodgeLand clip weight is blended to 0 over 0.2s before Cancel.
	/// </summary>
	protected override IEnumerator DodgeLand()
	{
		SetDodge(0.8f);
		StopAndCrossFadeAnimation(m_playerAnimations.DodgeLand, 0.1f);
		Push(PushState.Forward, 25);
		FXManager.Instance.DashDust(transform, 1);
		yield return new WaitForSeconds(0.1f);
		Push(PushState.Forward, 10);
		yield return new WaitForSeconds(0.3f);
		yield return new WaitForSeconds(0.1f);
		BlendAnimation(m_playerAnimations.DodgeLand, 0, 0.2f);
		Cancel();
	}

	/// <summary>
	/// Air dodge sets gravity to 15 with a slow 0.2 speed so the dash keeps roughly level. The
	/// blend at the end names the state "DodgeAir" as a string, so the clip in that field must have
	/// that name.
	/// </summary>
	protected override IEnumerator DodgeAir()
	{
		SetDodge(1.0f);
		StopAndCrossFadeAnimation(m_playerAnimations.DodgeAir, 0.1f);
		Push(PushState.Forward, 35);
		m_gravitySpeed = .2f;
		m_gravity = 15;
		yield return new WaitForSeconds(0.1f);
		Push(PushState.Forward, 7);
		yield return new WaitForSeconds(0.4f);
		m_animation.Blend("DodgeAir", 0.0f, 0.3f);
		Cancel();
	}

	/// <summary>
	/// Dash punch. The hit check comes 0.1s in, the push decays 25, 10, 5, and a 0.3s combo window
	/// opens before Cancel.
	/// </summary>
	public IEnumerator DodgeAttack()
	{
		SetAttack();
		ResetHitCounter();
		m_canCombo = true;
		StopAndCrossFadeAnimation(m_yangAnimations.DodgeAttack, 0.05f);
		Push(PushState.Forward, 25);
		FXManager.Instance.DashDust(transform, 1);
		yield return new WaitForSeconds(0.1f);
		Push(PushState.Forward, 10);
		CheckHit(m_yangAttacks.GenericHitLand);
		yield return new WaitForSeconds(0.1f);
		Push(PushState.Forward, 5);
		yield return StartCoroutine(CheckCombo(0.3f));
		Cancel();
	}

	/// <summary>
	/// Fires both muzzles 0.05s in and sets the player camera smooth speed to 0.7; nothing in this
	/// method sets it back.
	/// </summary>
	public IEnumerator DodgeBlast()
	{
		SetAttack();
		ResetHitCounter();
		m_canCombo = true;
		StopAndCrossFadeAnimation(m_yangAnimations.DodgeBlast, 0.05f);
		yield return new WaitForSeconds(0.05f);
		Push(PushState.Forward, 30);
		FXManager.Instance.DashDust(transform, 1);
		GameManager.Instance.PlayerCamera.SetSmoothSpeed(0.7f);
		Shoot(m_hardpoints.MuzzlePrimary);
		Shoot(m_hardpoints.MuzzleSecondary);
		yield return new WaitForSeconds(0.05f);
		FXManager.Instance.DashDust(transform, 1);
		yield return new WaitForSeconds(0.1f);
		Push(PushState.Forward, 10);
		yield return StartCoroutine(CheckCombo(0.3f));
		Cancel();
	}

	/// <summary>
	/// First ground combo step: push 15 scaled down over 0.2s, hit at 0.1s, then a 0.2s CheckCombo
	/// window.
	/// </summary>
	private IEnumerator ComboLand01()
	{
		SetAttack();
		m_basicComboCounter++;
		m_canCombo = true;
		StopAndCrossFadeAnimation(m_yangAnimations.ComboLand[0], 0.1f);
		FXManager.Instance.DashDust(transform, 1);
		Push(PushState.Forward, 15);
		ScalePush(15, 0, 0.2f);
		yield return new WaitForSeconds(0.1f);
		CheckHit(m_yangAttacks.GenericHitLand);
		yield return new WaitForSeconds(0.1f);
		yield return StartCoroutine(CheckCombo(0.2f));
		Cancel();
	}

	private IEnumerator ComboLand02()
	{
		SetAttack();
		m_basicComboCounter++;
		m_canCombo = true;
		StopAndCrossFadeAnimation(m_yangAnimations.ComboLand[1], 0.1f);

		FXManager.Instance.DashDust(transform, 1);
		Push(PushState.Forward, 15);
		ScalePush(15, 0, 0.2f);
		yield return new WaitForSeconds(0.1f);

		CheckHit(m_yangAttacks.GenericHitLand);
		yield return new WaitForSeconds(0.1f);
		yield return StartCoroutine(CheckCombo(0.2f));
		Cancel();
	}

	/// <summary>
	/// Steps 3 and 4 each fire one gun alongside the hit, secondary here and primary in
	/// ComboLand04, so the fists alternate.
	/// </summary>
	private IEnumerator ComboLand03()
	{
		SetAttack();
		m_basicComboCounter++;
		m_canCombo = true;
		StopAndCrossFadeAnimation(m_yangAnimations.ComboLand[2], 0.1f);
		FXManager.Instance.DashDust(transform, 1);
		Push(PushState.Forward, 15);

		yield return new WaitForSeconds(0.1f);
		Push(PushState.Forward, 5);
		Shoot(m_hardpoints.MuzzleSecondary);
		CheckHit(m_yangAttacks.GenericHitLand);
		yield return new WaitForSeconds(0.1f);
		yield return StartCoroutine(CheckCombo(0.2f));
		Cancel();
	}

	private IEnumerator ComboLand04()
	{
		SetAttack();
		m_basicComboCounter++;
		m_canCombo = true;
		StopAndCrossFadeAnimation(m_yangAnimations.ComboLand[3], 0.1f);
		FXManager.Instance.DashDust(transform, 1);
		Push(PushState.Forward, 15);

		yield return new WaitForSeconds(0.1f);
		Push(PushState.Forward, 5);
		Shoot(m_hardpoints.MuzzlePrimary);
		CheckHit(m_yangAttacks.GenericHitLand);
		yield return new WaitForSeconds(0.1f);
		yield return StartCoroutine(CheckCombo(0.2f));
		Cancel();
	}

	/// <summary>
	/// Final ground step. It never sets m_canCombo and has no CheckCombo, so the chain always ends
	/// here. FinalHitLand lands 0.15s in, and LandDust plays 0.3s later.
	/// </summary>
	private IEnumerator ComboLand05()
	{
		SetAttack();
		m_basicComboCounter++;
		StopAndCrossFadeAnimation(m_yangAnimations.ComboLand[4], 0.1f);
		FXManager.Instance.DashDust(transform, 1);
		Push(PushState.Forward, 5);

		yield return new WaitForSeconds(0.05f); //animation
		Push(PushState.Forward, 30);
		yield return new WaitForSeconds(0.1f);
		Push(PushState.Forward, 5);
		CheckHit(m_yangAttacks.FinalHitLand);
		yield return new WaitForSeconds(0.3f);
		FXManager.Instance.LandDust(transform);
		Cancel();
	}

	/// <summary>
	/// Air steps pin gravity at 15 with speed 0.1, which slows the fall so the chain can continue
	/// in the air. The follow-up window is 0.1s here, against 0.2s on the ground.
	/// </summary>
	private IEnumerator ComboAir01()
	{
		SetAttack();
		m_basicComboCounter++;
		m_canCombo = true;
		m_gravity = 15;
		m_gravitySpeed = 0.1f;
		StopAndCrossFadeAnimation(m_yangAnimations.ComboAir[0], 0.1f);
		FXManager.Instance.DashDust(transform, 1);
		Push(PushState.Forward, 15);

		yield return new WaitForSeconds(0.1f);
		Push(PushState.Forward, 5);
		CheckHit(m_yangAttacks.GenericHitAir);
		yield return new WaitForSeconds(0.1f);
		yield return StartCoroutine(CheckCombo(0.1f));
		Cancel();
	}

	private IEnumerator ComboAir02()
	{
		SetAttack();
		m_basicComboCounter++;
		m_canCombo = true;
		m_gravity = 15;
		m_gravitySpeed = 0.1f;
		StopAndCrossFadeAnimation(m_yangAnimations.ComboAir[1], 0.1f);
		FXManager.Instance.DashDust(transform, 1);
		Push(PushState.Forward, 15);

		yield return new WaitForSeconds(0.1f);
		Push(PushState.Forward, 5);
		CheckHit(m_yangAttacks.GenericHitAir);
		yield return new WaitForSeconds(0.1f);
		yield return StartCoroutine(CheckCombo(0.1f));
		Cancel();
	}

	/// <summary>
	/// Last air step. GenericHitAir and FinalHitAir are checked 0.05s apart, and there is no combo
	/// window after the 0.4s recovery.
	/// </summary>
	private IEnumerator ComboAir03()
	{
		SetAttack();
		m_basicComboCounter++;
		m_canCombo = true;
		m_gravity = 15;
		m_gravitySpeed = 0.1f;
		StopAndCrossFadeAnimation(m_yangAnimations.ComboAir[2], 0.1f);
		FXManager.Instance.DashDust(transform, 1);
		Push(PushState.Forward, 25);

		yield return new WaitForSeconds(0.1f);
		Push(PushState.Forward, 7);
		CheckHit(m_yangAttacks.GenericHitAir);

		yield return new WaitForSeconds(0.05f);
		CheckHit(m_yangAttacks.FinalHitAir);

		yield return new WaitForSeconds(0.4f);
		Cancel();
	}

	/// <summary>
	/// Ground shotgun blast. It fires both muzzles plus the flash and checks the hit 0.1s in. It
	/// then recoils with a -10 push scaled over 0.4s, and three InverseDashDust calls 0.05s apart
	/// trail the slide.
	/// </summary>
	public IEnumerator BlastLand()
	{
		SetAttack();
		ResetHitCounter();
		StopAndCrossFadeAnimation(m_yangAnimations.BlastLand, 0.1f);
		FXManager.Instance.DashDust(transform, 1);

		yield return new WaitForSeconds(0.1f); //animation
		Push(PushState.Forward, 25);
		Shoot(m_hardpoints.MuzzlePrimary);
		Shoot(m_hardpoints.MuzzleSecondary);
		Instantiate(m_shotgunBlast, GetBodyPoint(BodyPoint.Front), transform.rotation);
		CheckHit(m_yangAttacks.BlastLand);
		yield return new WaitForSeconds(0.05f);
		Push(PushState.Forward, -10);
		ScalePush(-10, 0, 0.4f);
		FXManager.Instance.InverseDashDust(transform, -1);

		yield return new WaitForSeconds(0.05f);
		FXManager.Instance.InverseDashDust(transform, 2);
		yield return new WaitForSeconds(0.05f);
		FXManager.Instance.InverseDashDust(transform, 4);

		yield return new WaitForSeconds(0.5f);
		Cancel();
	}

	/// <summary>
	/// Air blast. Gravity starts at 20 and flips to -15 after 0.1s, so the shot first holds Yang up
	/// and then pulls him down while BlastAir is checked.
	/// </summary>
	public IEnumerator BlastAir()
	{
		SetAttack();
		ResetHitCounter();
		m_gravity = 20;
		m_gravitySpeed = 0.3f;
		StopAndCrossFadeAnimation(m_yangAnimations.BlastAir, 0.1f);
		Push(PushState.Forward, 25);
		Shoot(m_hardpoints.MuzzlePrimary);
		Shoot(m_hardpoints.MuzzleSecondary);

		yield return new WaitForSeconds(0.1f);
		Push(PushState.Forward, 5);
		m_gravity = -15;
		m_gravitySpeed = 0.2f;
		CheckHit(m_yangAttacks.BlastAir);

		yield return new WaitForSeconds(0.5f);
		Cancel();
	}


	/// <summary>
	/// Single alternating shot. m_shootModifier toggles 0→1→0 on each call and picks both the
	/// muzzle (0 primary, 1 secondary) and the clip index. On the ground the combo always stays
	/// open. In the air it only stays open after a shot that left the modifier at 1, so starting
	/// from 0 two air shots are allowed and the second closes the chain.
	/// </summary>
	private IEnumerator Shoot()
	{
		SetAttack();
		m_shootModifier = (m_shootModifier == 0) ? 1 : 0;
		m_canCombo = IsGrounded || (m_shootModifier == 1);

		var muzzleSpawnToUse = (m_shootModifier == 0) ? m_hardpoints.MuzzlePrimary : m_hardpoints.MuzzleSecondary;
		var shootAnimToUse = IsGrounded ? m_yangAnimations.ShootLand[m_shootModifier] : m_yangAnimations.ShootAir[m_shootModifier];
		StopAndCrossFadeAnimation(shootAnimToUse, 0.05f);

		if (!IsGrounded)
		{
			m_gravity = 15;
			m_gravitySpeed = 0.2f;
		}

		Push(PushState.Forward, -3);

		yield return new WaitForSeconds(0.05f);
		FXManager.Instance.InverseDashDust(transform, 0);
		FXManager.Instance.InverseDashDust(transform, 5);
		Shoot(muzzleSpawnToUse);
		CheckHit(m_yangAttacks.Shoot);

		// IsGrounded is read again here, after the 0.05s wait. In the air the flash is pitched 35
		// degrees about X so it points downward along the shot.
		Vector3 shotgunBlastRotation = IsGrounded ? transform.eulerAngles : transform.eulerAngles + new Vector3(35, 0, 0);
		Instantiate(m_shotgunBlast, muzzleSpawnToUse.position, Quaternion.Euler(shotgunBlastRotation));

		yield return new WaitForSeconds(0.1f);
		StopPush();
		yield return new WaitForSeconds(0.2f);
		yield return StartCoroutine(CheckCombo(0.1f));
		Cancel();
	}

	/// <summary>
	/// Quake uses ability slot 0. It makes Yang immune and moves him to the phased layer, blocks
	/// landing, and rises slowly under gravity 20. If CanCharge is set it charges, then slams with
	/// gravity -30 at full speed. The player layer is restored only at the end, after the 0.9s
	/// recovery.
	/// </summary>
	private IEnumerator Quake()
	{
		const int abilityIndex = 0;
		var quakeData = EquippedAbilities[abilityIndex] as YangQuakeData;

		Roost.Debug.Assert(quakeData != null);

		SetAttack();
		ResetHitCounter();
		StopPush();
		Push(PushState.Forward, 3);
		m_characterFX.StartGlowLoop(Color.white, 10);
		m_hitState = HitState.Immune;
		gameObject.layer = GameManager.Instance.Layers.PhasedLayer;

		m_canLand = false;
		m_gravity = 20;
		StopAndCrossFadeAnimation(m_yangAnimations.QuakeCharge, 0.1f);
		yield return new WaitForSeconds(0.1f);

		// Charge glow parented to the second entry of the hands array, so that array needs at
		// least two entries.
		var newQuakeChargeGlow = Roost.Util.InstantiatePrefabAsChild<ParticleSystem>(quakeData.QuakeChargeEffect, m_characterFX.BodyParts.hands[1]);

		m_gravitySpeed = 0.1f;
		yield return new WaitForSeconds(0.1f);

		if (quakeData.CanCharge) { yield return StartCoroutine(ChargeAbility(abilityIndex)); }

		StopAndCrossFadeAnimation(m_yangAnimations.QuakeSmash, 0.2f);
		m_gravitySpeed = 1;
		m_gravity = -30;

		// Polls every frame until grounded; if Yang never lands, the coroutine stays here and the
		// layer is never restored.
		while (!IsGrounded) { yield return new WaitForEndOfFrame(); }

		yield return new WaitForSeconds(0.1f);

		// The charged explosion is only used when the ability allows charging and the charge
		// completed; otherwise the base explosion spawns at Yang's feet with no parent.
		var quakeToUse = (quakeData.CanCharge && m_abilityFullyCharged) ? quakeData.QuakeExplosionCharged : quakeData.QuakeExplosionBase;
		var newQuake = Roost.Util.InstantiatePrefab<Projectile>(quakeToUse, transform.position, quakeToUse.transform.rotation, null);
		newQuake.SetOwner(this);

		// The shake strength reads only m_abilityFullyCharged: medium when it is set, small
		// otherwise.
		var cameraShakeDefinition = m_abilityFullyCharged ? GameManager.Instance.GameplayDatabase.CameraShakeDefinitionDatabase.DefaultMedium : GameManager.Instance.GameplayDatabase.CameraShakeDefinitionDatabase.DefaultSmall;
		GameManager.Instance.PlayerCamera.Shake(transform.position, cameraShakeDefinition);

		newQuakeChargeGlow.Stop();
		StopPush();

		// Started without yield, so the pillars appear during the 0.9s recovery rather than
		// delaying it.
		if (quakeData.CanCharge && m_abilityFullyCharged && quakeData.TotalEarthPillars > 0)
		{
			StartCoroutine(CreateQuakePillars(quakeData));
		}

		yield return new WaitForSeconds(0.9f);

		gameObject.layer = GameManager.Instance.Layers.PlayerLayer;
		Cancel();
	}

	/// <summary>
	/// Spawns pillars in a line ahead of Yang. i runs from 1 to TotalEarthPillars, so with 3
	/// pillars and a spacing of 3.0 they land 3, 6 and 9 units forward, 0.2s apart. Each position
	/// is taken from the current transform, so turning or moving between spawns bends the line.
	/// </summary>
	private IEnumerator CreateQuakePillars(YangQuakeData quakeData)
	{
		for (int i = 1; i < quakeData.TotalEarthPillars + 1; ++i)
		{
			var pillarSpawnPosition = transform.position + (transform.forward * (i * quakeData.PillarDistanceFromUser));
			var newPillar = Roost.Util.InstantiatePrefab<Projectile>(quakeData.QuakePillar, pillarSpawnPosition, quakeData.QuakePillar.transform.rotation, null);
			newPillar.SetOwner(this);

			yield return new WaitForSeconds(quakeData.TimeBetweenPillars);
		}
	}

	/// <summary>
	/// Sunbreaker uses ability slot 1. Gravity is zeroed, and after 0.05s it attaches the flame,
	/// trail and swipe, then leaps up by LeapHeight. The first hit uses the shared Sunbreaker
	/// attack. When HitMultipleTimes is set, SunbreakerAttack is checked twice more, 0.1s apart.
	/// Cancel comes about 0.45s after the start.
	/// </summary>
	private IEnumerator Sunbreaker()
	{
		var sunbreakerData = EquippedAbilities[1] as YangSunbreakerData;

		Roost.Debug.Assert(sunbreakerData != null);

		SetAttack();
		ResetHitCounter();
		StopAndCrossFadeAnimation(m_yangAnimations.Sunbreaker, 0.1f);
		Shoot(m_hardpoints.MuzzlePrimary);
		Push(PushState.Forward, 20);
		m_canCombo = true;
		m_characterFX.StartGlowLoop(Color.white, 10);
		m_hitState = HitState.Immune;
		m_gravitySpeed = 0;
		m_gravity = 0;

		yield return new WaitForSeconds(0.05f);

		var newFlame = Roost.Util.InstantiatePrefabAsChild<ParticleSystem>(sunbreakerData.Flames, m_characterFX.BodyParts.hands[1]);
		Roost.Util.InstantiatePrefabAsChild<TrailRenderer>(sunbreakerData.FireTrail, m_characterFX.BodyParts.hands[1]);
		Roost.Util.InstantiatePrefab<Transform>(sunbreakerData.FireSwipe, GetBodyPoint(BodyPoint.Center), Quaternion.Euler(sunbreakerData.FireSwipe.eulerAngles + transform.eulerAngles), transform);
		FXManager.Instance.LandDust(transform);
		Push(PushState.Up, sunbreakerData.LeapHeight);
		ScalePush(sunbreakerData.LeapHeight, 1, 0.6f);

		CheckHit(m_yangAttacks.Sunbreaker);
		yield return new WaitForSeconds(0.1f);

		if (sunbreakerData.HitMultipleTimes) { CheckHit(sunbreakerData.SunbreakerAttack); }
		yield return new WaitForSeconds(0.1f);

		if (sunbreakerData.HitMultipleTimes) { CheckHit(sunbreakerData.SunbreakerAttack); }
		yield return new WaitForSeconds(0.1f);

		// Only the flame is stopped here; the trail and swipe instances are left to handle their
		// own lifetime.
		newFlame.Stop();
		yield return new WaitForSeconds(0.1f);

		Cancel();
	}

	/// <summary>
	/// Blast Wave uses ability slot 2. Yang steps back with a -15 push while hovering and shows the
	/// charge glow. After 0.2s he optionally charges, then lunges with a 125 push and spawns the
	/// shockwave in front of his fist. The charged shockwave needs both CanCharge and a completed
	/// charge.
	/// </summary>
	private IEnumerator BlastWave()
	{
		const int abilityIndex = 2;
		var blastWaveData = EquippedAbilities[abilityIndex] as YangBlastWaveData;

		Roost.Debug.Assert(blastWaveData != null);

		SetAttack();
		ResetHitCounter();
		StopAndCrossFadeAnimation(m_yangAnimations.BlastWaveCharge, 0.1f);
		Push(PushState.Forward, -15);
		ScalePush(-15, -1, 0.2f);
		AirHover();

		var glowChargeEffect = Roost.Util.InstantiatePrefabAsChild<ParticleSystem>(blastWaveData.ChargeEffect, m_characterFX.BodyParts.hands[1]);
		FXManager.Instance.InverseDashDust(transform, 1);
		m_characterFX.StartGlowLoop(Color.white, 10);
		m_hitState = HitState.Immune;

		if (blastWaveData.CanCharge)
		{
			yield return new WaitForSeconds(0.2f);
			yield return StartCoroutine(ChargeAbility(abilityIndex));
		}
		else
		{
			yield return new WaitForSeconds(0.2f);
		}

		FXManager.Instance.DashDust(transform, 1);
		StopAndCrossFadeAnimation(m_yangAnimations.BlastWavePunch, 0.1f);
		Push(PushState.Forward, 125);

		yield return new WaitForSeconds(0.05f);

		var blastWaveSpawn = GetBodyPoint(BodyPoint.Front) + transform.forward * 0.5f;
		var punchEffectToUse = (blastWaveData.CanCharge && m_abilityFullyCharged) ? blastWaveData.ChargedShockwave : blastWaveData.BaseShockwave;
		// The shockwave is parented to Yang so it follows the lunge, and SetProjectileOwner ties
		// its hits to him.
		var newPunchEffect = Roost.Util.InstantiatePrefab<ParticleSystem>(punchEffectToUse, blastWaveSpawn, transform.rotation, transform);

		SetProjectileOwner(newPunchEffect.transform);

		glowChargeEffect.Stop();

		GameManager.Instance.PlayerCamera.Shake(transform.position, GameManager.Instance.GameplayDatabase.CameraShakeDefinitionDatabase.DefaultMedium);

		FXManager.Instance.DashDust(transform, 1);
		Push(PushState.Forward, 3);
		ScalePush(3, 1, 0.25f);
		AirHover();

		yield return new WaitForSeconds(0.05f);
		FXManager.Instance.DashDust(transform, 1);

		yield return new WaitForSeconds(0.05f);
		FXManager.Instance.DashDust(transform, 1);

		yield return new WaitForSeconds(0.4f);
		// After the 0.5s follow-through the shockwave is detached so it stays where it is instead
		// of moving with Yang.
		newPunchEffect.transform.SetParent(null);

		Cancel();
	}
	#endregion

	#region Photon

	/// <summary>
	/// Yang adds no state of his own to the network stream; everything is serialized by the base
	/// class.
	/// </summary>
	public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
	{
		base.OnPhotonSerializeView(stream, info);
	}
	#endregion
}
