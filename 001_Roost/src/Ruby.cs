/*
 * Implements the Ruby character's moves as Unity coroutines on top of PlayerCharacter. Each move
 * sets shared state (m_gravity, m_gravitySpeed, m_hitState, m_canCombo, m_canLand, the combo
 * counters), plays a clip, waits fixed delays, then spawns effects and calls CheckHit with an
 * Attack from the inspector data. Many moves end by waiting on a CheckCombo window, and every one
 * ends with Cancel(). Ranged input goes through the Shoot RPC, which starts a coroutine by name on
 * all clients. The Crescendo, Reap and DustBlast abilities read their settings from
 * EquippedAbilities slots 0, 1 and 2.
 */
using Roost;
using System.Collections;
using UnityEngine;
using Debug = Roost.Debug;

public class Ruby : PlayerCharacter
{
    #region DATA CONTAINER CLASSES
    /// <summary>
    /// Serializable so that Unity stores this nested class and shows it in the inspector under
    /// m_rubyAnimations. The arrays start at fixed lengths and the moves index them directly, so an
    /// array made shorter in the inspector would throw IndexOutOfRangeException when its move runs.
    /// </summary>
    [System.Serializable]
    public class RubyAnimations
    {
        /// <summary>
        /// Index 0 to 3 line up with ComboLand01 to ComboLand04; AirComboAnimations below line up
        /// the same way with ComboAir01 to ComboAir04.
        /// </summary>
        public AnimationClip[] LandComboAnimations = new AnimationClip[4];
        public AnimationClip[] AirComboAnimations = new AnimationClip[4];

        public AnimationClip LandBlastAnimation;
        public AnimationClip AirBlastAnimation;

        public AnimationClip DashAttack;
        public AnimationClip DashShoot;

        /// <summary>
        /// Shoot[0] is the grounded basic shot, Shoot[1] the airborne basic shot, Shoot[2] the
        /// FinalRanged shot.
        /// </summary>
        public AnimationClip[] Shoot = new AnimationClip[3];

        public AnimationClip CrescendoCharge;
        public AnimationClip CrescendoSingle;
        public AnimationClip CrescendoMulti;

        public AnimationClip ReapCharge;
        public AnimationClip ReapSpin;
        public AnimationClip ReapFinal;

        public AnimationClip KickflipDash;
        public AnimationClip KickflipHit;
        public AnimationClip DustBlastCharge;
        public AnimationClip DustBlastShoot;
    }
    /// <summary>
    /// Attack entries are shared between moves. LandComboAttacks[0] is used by the first two land
    /// hits, the first ComboLand04 hit, the first BlastLand hit and DodgeAttack. [1] is used by all
    /// three ComboLand03 hits, and [2] by the second ComboLand04 hit.
    /// </summary>
    [System.Serializable]
    public class RubyAttacks
    {
        public Attack[] LandComboAttacks = new Attack[4];
        /// <summary>
        /// Two entries: [0] for ComboAir01 to ComboAir03 and the first BlastAir hit, [1] only for
        /// the ComboAir04 finisher.
        /// </summary>
        public Attack[] AirComboAttacks = new Attack[2];

        public Attack LandBlastAttack;
        public Attack AirBlastAttack;

        public Attack ReapLandAttack;
        public Attack ReapAirAttack;
    }
    #endregion

    #region VARIABLES
    /// <summary>
    /// Spawned at Center() at the moment the model is hidden, in both dodges and at the start of
    /// Reap.
    /// </summary>
    [SerializeField] private Transform m_redTeleportEffect;
    [SerializeField, Header("Ruby")] private RubyAnimations m_rubyAnimations = new RubyAnimations();
    [SerializeField] private RubyAttacks m_rubyAttacks = new RubyAttacks();
    #endregion

    #region SPECIAL
    #region DODGE
    /// <summary>
    /// The land dodge lasts 0.05 + 0.1 + 0.2 = 0.35 seconds. The model is hidden during a 0.1
    /// second burst push of 35, then shown again with a smaller push of 10.
    /// </summary>
    protected override IEnumerator DodgeLand()
    {
        SetDodge(0.7f);

        StopAndCrossFadeAnimation(m_playerAnimations.DodgeLand, 0.1f);
        yield return new WaitForSeconds(0.05f);
        FXManager.Instance.SpawnEffect(m_redTeleportEffect, Center(), transform.rotation);
        // Stays hidden from 0.05s to 0.15s; the matching SetVisibility(true) below must run, or
        // the character stays invisible.
        m_characterFX.SetVisibility(false);

        Push(PushState.Forward, 35);
        FXManager.Instance.DashDust(transform, 5);

        yield return new WaitForSeconds(0.1f);

        Push(PushState.Forward, 10);
        FXManager.Instance.LandDust(transform);
        m_characterFX.SetVisibility(true);
        // The hit state is set back to None as the model reappears, before the final 0.2 second
        // tail.
        m_hitState = HitState.None;

        yield return new WaitForSeconds(0.2f);
        Cancel();
    }

    /// <summary>
    /// The air dodge keeps a forward push of 35 and passes it to ScalePush(35, 1, 0.5f). It sets
    /// gravity to 15 at speed 0.5 and leaves them that way for Cancel to handle. Total time is 0.45
    /// seconds.
    /// </summary>
    protected override IEnumerator DodgeAir()
    {
        SetDodge(1.5f);
        StopAndCrossFadeAnimation(m_playerAnimations.DodgeAir, 0.1f);
        Push(PushState.Forward, 35);
        ScalePush(35, 1, 0.5f);
        m_gravitySpeed = 0.5f;
        m_gravity = 15;

        yield return new WaitForSeconds(0.05f);
        FXManager.Instance.SpawnEffect(m_redTeleportEffect, Center(), transform.rotation);
        m_characterFX.SetVisibility(false);

        yield return new WaitForSeconds(0.1f);
        // Here the hit state reset and the reappearance happen at 0.15s, as in DodgeLand, but
        // without a second push.
        m_hitState = HitState.None;
        m_characterFX.SetVisibility(true);

        yield return new WaitForSeconds(0.3f);
        Cancel();
    }
    #endregion
    #region LAND COMBO
    /// <summary>
    /// First land hit. It increments m_basicComboCounter and opens m_canCombo at once, then lunges
    /// 20 forward. At 0.14s it hits with LandComboAttacks[0] and stops the push.
    /// </summary>
    private IEnumerator ComboLand01()
    {
        SetAttack();
        m_basicComboCounter++;
        StopAndCrossFadeAnimation(m_rubyAnimations.LandComboAnimations[0], 0.05f);
        m_characterFX.LightGruntSound(5, 0.4f);
        m_canCombo = true;

        yield return new WaitForSeconds(0.06f);

        Push(PushState.Forward, 20);

        yield return new WaitForSeconds(0.08f);
        CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Center), Quaternion.Euler(0, 25f, 0));
        CheckHit(m_rubyAttacks.LandComboAttacks[0]);
        FXManager.Instance.LandDust(transform);
        StopPush();

        yield return new WaitForSeconds(0.15f);
        // Nesting with yield return StartCoroutine makes this routine wait until CheckCombo
        // finishes. Cancel therefore runs only after the 0.3 second window, which starts at 0.06 +
        // 0.08 + 0.15 = 0.29s.
        yield return StartCoroutine(CheckCombo(0.3f));
        Cancel();
    }
    /// <summary>
    /// Same shape as ComboLand01 with a faster hit at 0.11s and the swipe rolled 180 degrees. The
    /// combo window is longer: 0.45 seconds, starting at 0.185s.
    /// </summary>
    private IEnumerator ComboLand02()
    {
        SetAttack();
        m_basicComboCounter++;
        StopAndCrossFadeAnimation(m_rubyAnimations.LandComboAnimations[1], 0.15f);
        m_canCombo = true;

        yield return new WaitForSeconds(0.06f);

        Push(PushState.Forward, 20);

        yield return new WaitForSeconds(0.05f);
        CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Center), Quaternion.Euler(0, -25f, 180));
        CheckHit(m_rubyAttacks.LandComboAttacks[0]);
        FXManager.Instance.LandDust(transform);
        StopPush();

        yield return new WaitForSeconds(0.075f);
        yield return StartCoroutine(CheckCombo(0.45f));
        Cancel();
    }
    /// <summary>
    /// Three swipes 0.1s apart, all using LandComboAttacks[1]. The push of 15 starts at once and
    /// stops after the second swipe.
    /// </summary>
    private IEnumerator ComboLand03()
    {
        SetAttack();
        m_basicComboCounter++;
        StopAndCrossFadeAnimation(m_rubyAnimations.LandComboAnimations[2], 0.2f);

        Push(PushState.Forward, 15);
        m_canCombo = true;

        yield return new WaitForSeconds(0.1f);
        CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Center), Quaternion.Euler(0, 45f, 0));
        CheckHit(m_rubyAttacks.LandComboAttacks[1]);
        FXManager.Instance.LandDust(transform);

        yield return new WaitForSeconds(0.1f);
        CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Top), Quaternion.Euler(0, 25, 0));
        CheckHit(m_rubyAttacks.LandComboAttacks[1]);
        StopPush();

        yield return new WaitForSeconds(0.1f);
        CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Top), Quaternion.Euler(0, 36f, 0));
        CheckHit(m_rubyAttacks.LandComboAttacks[1]);

        // Goes straight into the window after the third swipe at 0.3s, with no extra tail wait.
        yield return StartCoroutine(CheckCombo(0.3f));
        Cancel();
    }
    /// <summary>
    /// Finisher: it calls ResetHitCounter instead of incrementing m_basicComboCounter, and stays
    /// Immune until the ground slam at 0.35s.
    /// </summary>
    private IEnumerator ComboLand04()
    {
        SetAttack();
        ResetHitCounter();
        m_hitState = HitState.Immune;

        StopAndCrossFadeAnimation(m_rubyAnimations.LandComboAnimations[3], 0.15f);

        m_characterFX.HeavyGruntSound(5, 0.4f);
        Push(PushState.Forward, 8);

        FXManager.Instance.DashDust(transform, 1);
        Shoot(m_hardpoints.MuzzleSecondary);

        yield return new WaitForSeconds(0.15f);
        CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Top), Quaternion.Euler(-20, 0, 90));
        CheckHit(m_rubyAttacks.LandComboAttacks[0]);
        // A negative value pushes backward, pulling the character back after the forward step of
        // 8.
        Push(PushState.Forward, -7);

        yield return new WaitForSeconds(0.1f);
        CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Top), Quaternion.Euler(-20, 0, 90));
        CheckHit(m_rubyAttacks.LandComboAttacks[2]);
        StopPush();

        yield return new WaitForSeconds(0.1f);
        // The combo window flag is only opened here, after both hits, unlike the earlier land hits
        // which open it at the start.
        m_canCombo = true;

        GameManager.Instance.PlayerCamera.Shake(transform.position, GameManager.Instance.GameplayDatabase.CameraShakeDefinitionDatabase.DefaultMedium);
        FXManager.Instance.CreateLandEffect(m_hardpoints.FrontAndCenter.position, 7, 0, transform.rotation);
        FXManager.Instance.LandDust(transform);
        FXManager.Instance.DashDust(transform, 1);
        Push(PushState.Forward, -4);
        DustSmash();
        // Gravity 20 and the hit state reset are applied together at the slam; CheckCombo(0.5f)
        // then starts 0.1s later.
        m_gravity = 20;
        m_hitState = HitState.None;

        yield return new WaitForSeconds(0.1f);

        yield return StartCoroutine(CheckCombo(0.5f));
        Cancel();
    }
    #endregion
    #region AIR COMBO
    /// <summary>
    /// Air hits share one pattern: m_gravitySpeed drops to 0.1 during the swing, and m_gravity is
    /// then set to 0 with speed 1.0 before the combo window. ComboAir01 also sets gravity to 15 at
    /// the start.
    /// </summary>
    private IEnumerator ComboAir01()
    {
        SetAttack();
        m_basicComboCounter++;
        StopAndCrossFadeAnimation(m_rubyAnimations.AirComboAnimations[0], 0.1f);
        m_characterFX.LightGruntSound(8, 0.4f);
        m_canCombo = true;
        m_gravity = 15;
        m_gravitySpeed = 0.1f;

        yield return new WaitForSeconds(0.05f);
        Push(PushState.Forward, 8);

        yield return new WaitForSeconds(0.125f);
        CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Top), Quaternion.Euler(-35, 25, 30));
        CheckHit(m_rubyAttacks.AirComboAttacks[0]);
        Push(PushState.Forward, 4);

        yield return new WaitForSeconds(0.1f);
        // This is reached at 0.275s; the 0.3 second window follows right after.
        m_gravity = 0;
        m_gravitySpeed = 1.0f;

        yield return StartCoroutine(CheckCombo(0.3f));
        Cancel();
    }
    /// <summary>
    /// It raises gravity to 20 at the 0.15s swipe rather than at the start, then zeroes it 0.1s
    /// later.
    /// </summary>
    private IEnumerator ComboAir02()
    {
        SetAttack();
        m_basicComboCounter++;
        StopAndCrossFadeAnimation(m_rubyAnimations.AirComboAnimations[1], 0.1f);
        m_canCombo = true;
        m_gravitySpeed = 0.1f;

        Push(PushState.Forward, 8);

        yield return new WaitForSeconds(0.15f);
        Push(PushState.Forward, 4);
        m_gravity = 20;
        CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Top), Quaternion.Euler(0, -25, 200));
        CheckHit(m_rubyAttacks.AirComboAttacks[0]);

        yield return new WaitForSeconds(0.1f);
        m_gravity = 0;
        m_gravitySpeed = 1.0f;

        yield return StartCoroutine(CheckCombo(0.3f));
        Cancel();
    }
    /// <summary>
    /// Like ComboAir02, but the swipe yaws 60 degrees and gravity rises to 25 for the 0.1s after
    /// the hit.
    /// </summary>
    private IEnumerator ComboAir03()
    {
        SetAttack();
        m_basicComboCounter++;
        StopAndCrossFadeAnimation(m_rubyAnimations.AirComboAnimations[2], 0.1f);
        m_characterFX.LightGruntSound(7, 0.4f);
        m_canCombo = true;
        m_gravitySpeed = 0.1f;

        Push(PushState.Forward, 8);
        yield return new WaitForSeconds(0.15f);
        Push(PushState.Forward, 4);

        CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Top), Quaternion.Euler(0, 60, 0));
        CheckHit(m_rubyAttacks.AirComboAttacks[0]);
        m_gravity = 25;
        yield return new WaitForSeconds(0.1f);
        m_gravity = 0;
        m_gravitySpeed = 1.0f;

        yield return StartCoroutine(CheckCombo(0.3f));
        Cancel();
    }
    /// <summary>
    /// Air finisher: it resets the hit counter, never sets m_canCombo, and ends on a plain 0.3s
    /// wait instead of CheckCombo. Total time is 0.85 seconds.
    /// </summary>
    private IEnumerator ComboAir04()
    {
        SetAttack();
        ResetHitCounter();
        StopAndCrossFadeAnimation(m_rubyAnimations.AirComboAnimations[3], 0.1f);
        m_gravitySpeed = 0.1f;

        Push(PushState.Forward, 8);
        yield return new WaitForSeconds(0.15f);
        Push(PushState.Forward, 4);
        m_gravity = 20;

        CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Top), Quaternion.Euler(0, -30, 200));
        CheckHit(m_rubyAttacks.AirComboAttacks[1]);
        yield return new WaitForSeconds(0.4f);
        m_gravity = 0;
        m_gravitySpeed = 1.0f;

        yield return new WaitForSeconds(0.3f);
        Cancel();
    }
    #endregion
    #region BLAST
    /// <summary>
    /// Immune from the start until the second hit at 0.2s. It lands a light LandComboAttacks[0] hit
    /// at 0.05s, then the LandBlastAttack, then a 0.3s recovery.
    /// </summary>
    private IEnumerator BlastLand()
    {
        SetAttack();
        m_hitState = HitState.Immune;
        StopAndCrossFadeAnimation(m_rubyAnimations.LandBlastAnimation, 0.1f);

        m_characterFX.LightGruntSound(3, 0.4f);
        Push(PushState.Forward, 25);
        FXManager.Instance.DashDust(transform, 1);
        Shoot(m_hardpoints.MuzzleSecondary);

        yield return new WaitForSeconds(0.05f);
        CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Center), Quaternion.Euler(330f, 40.0f, 20.0f));
        CheckHit(m_rubyAttacks.LandComboAttacks[0]);
        FXManager.Instance.DashDust(transform, 1);

        yield return new WaitForSeconds(0.15f);
        CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Center), Quaternion.Euler(330f, 40.0f, 20.0f));
        CheckHit(m_rubyAttacks.LandBlastAttack);
        StopPush();
        FXManager.Instance.LandDust(transform);
        FXManager.Instance.DashDust(transform, 1);
        m_hitState = HitState.None;

        yield return new WaitForSeconds(0.3f);
        // Called with the blast clip, 0 and 0.4f just before Cancel, so it runs in the same frame
        // as Cancel.
        BlendAnimation(m_rubyAnimations.LandBlastAnimation, 0, 0.4f);
        Cancel();
    }
    /// <summary>
    /// Immune for 0.3s. There is a backward correction of -4 at 0.1s, a light hit at 0.2s with
    /// gravity raised to 25, and the AirBlastAttack at 0.3s. A 0.85s tail follows, for 1.15s in
    /// all.
    /// </summary>
    private IEnumerator BlastAir()
    {
        SetAttack();
        m_characterFX.HeavyGruntSound(8, 0.4f);
        m_hitState = HitState.Immune;
        StopAndCrossFadeAnimation(m_rubyAnimations.AirBlastAnimation, 0.1f);

        Push(PushState.Forward, 25);
        m_gravitySpeed = 0.3f;
        m_gravity = 10;
        Shoot(m_hardpoints.MuzzleSecondary);

        yield return new WaitForSeconds(0.1f);
        Push(PushState.Forward, -4);

        yield return new WaitForSeconds(0.1f);
        CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Top), Quaternion.Euler(0, 0, 90));
        CheckHit(m_rubyAttacks.AirComboAttacks[0]);
        m_gravity = 25;

        yield return new WaitForSeconds(0.1f);
        CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Top), Quaternion.Euler(0, 0, 90));
        CheckHit(m_rubyAttacks.AirBlastAttack);
        m_hitState = HitState.None;

        yield return new WaitForSeconds(0.85f);
        Cancel();
    }
    /// <summary>
    /// It resets the hit counter first, then lunges with a push of 70. At 0.05s it drops to 4 and
    /// hits with LandComboAttacks[0]. The combo window opens at 0.3s.
    /// </summary>
    private IEnumerator DodgeAttack()
    {
        ResetHitCounter();
        SetAttack();
        StopAndCrossFadeAnimation(m_rubyAnimations.DashAttack, 0.05f);
        m_canCombo = true;

        Push(PushState.Forward, 70);
        FXManager.Instance.LandDust(transform);
        FXManager.Instance.DashDust(transform, 1);

        yield return new WaitForSeconds(0.05f);
        Push(PushState.Forward, 4);
        FXManager.Instance.LandDust(transform);
        CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Center), Quaternion.Euler(0, 0, 180));
        CheckHit(m_rubyAttacks.LandComboAttacks[0]);

        yield return new WaitForSeconds(0.25f);
        yield return StartCoroutine(CheckCombo(0.3f));
        Cancel();
    }
    /// <summary>
    /// The dash shot: after 0.05s it calls ShadowLines, sets the camera smooth speed to 0.7, fires
    /// the secondary muzzle effect and pushes 50. This routine contains no CheckHit call.
    /// </summary>
    private IEnumerator DodgeBlast()
    {
        ResetHitCounter();
        SetAttack();
        StopAndCrossFadeAnimation(m_rubyAnimations.DashShoot, 0.15f);
        m_canCombo = true;

        yield return new WaitForSeconds(0.05f);
        ShadowLines();

        FXManager.Instance.DashDust(transform, 1);
        GameManager.Instance.PlayerCamera.SetSmoothSpeed(0.7f);
        Shoot(m_hardpoints.MuzzleSecondary);
        m_characterFX.FocalPop(45, 0.25f);
        Push(PushState.Forward, 50);

        yield return new WaitForSeconds(0.1f);
        Push(PushState.Forward, 4);

        yield return StartCoroutine(CheckCombo(0.3f));
        Cancel();
    }
    #endregion
    #region SHOOT
    /// <summary>
    /// Only the locally controlled instance sends the RPC. PhotonTargets.All delivers it to every
    /// client, including this one, so each runs the same coroutine by name.
    /// </summary>
    [PunRPC]
    private void Shoot()
    {
        if (IsControlledLocally)
        {
            // The counter is read before the coroutine increments it. Values 0, 1 and 2 start
            // BasicRanged; the fourth press, with the counter at 3, starts FinalRanged.
            photonView.RPC("StartCoroutineOverRPC", PhotonTargets.All, m_shootComboCounter > 2 ? "FinalRanged" : "BasicRanged");
        }
    }
    /// <summary>
    /// Grounded and airborne shots differ only in the clip, and in that the air shot sets gravity
    /// 25 at speed 0.3 while the ground shot spawns inverse dash dust. Both recoil with a push of
    /// -25.
    /// </summary>
    private IEnumerator BasicRanged()
    {
        SetAttack();

        m_shootComboCounter++;
        m_canCombo = true;
        Push(PushState.Forward, -25);

        if (IsGrounded)
        {
            StopAndCrossFadeAnimation(m_rubyAnimations.Shoot[0], 0.1f);
            FXManager.Instance.InverseDashDust(transform, 0);
        }
        else
        {
            StopAndCrossFadeAnimation(m_rubyAnimations.Shoot[1], 0.1f);
            m_gravity = 25;
            m_gravitySpeed = 0.3f;
        }

        yield return new WaitForSeconds(0.05f);
        Push(PushState.Forward, -2);
        // This is the Shoot(Transform) overload, not the parameterless RPC above; FireBullet
        // follows at the same moment.
        Shoot(m_hardpoints.MuzzlePrimary);
        FireBullet();

        yield return new WaitForSeconds(0.15f);
        SFXManager.Instance.PlaySound(transform.position, 2, 0, 0.5f);

        yield return new WaitForSeconds(0.2f);
        // Landing is allowed again 0.4s in, just before the 0.2 second combo window.
        m_canLand = true;

        yield return StartCoroutine(CheckCombo(0.2f));
        Cancel();
    }
    /// <summary>
    /// It does not open m_canCombo, so the chain ends here. A stronger -30 recoil and a 1.0 second
    /// tail follow the 0.2 seconds of action.
    /// </summary>
    private IEnumerator FinalRanged()
    {
        SetAttack();
        m_shootComboCounter++;

        StopAndCrossFadeAnimation(m_rubyAnimations.Shoot[2], 0.1f);
        Push(PushState.Forward, -30);
        m_gravity = 20;
        FireBullet();
        Shoot(m_hardpoints.MuzzlePrimary);

        yield return new WaitForSeconds(0.05f);
        Push(PushState.Forward, -2);

        yield return new WaitForSeconds(0.15f);
        SFXManager.Instance.PlaySound(transform.position, 2, 0, 0.5f);

        StopPush();

        yield return new WaitForSeconds(1.0f);
        Cancel();
    }
    #endregion
    #region CRESCENDO
    /// <summary>
    /// Slot 0 must hold a RubyCrescendoData, and the cast yields null otherwise. It rises with an
    /// upward push while Immune, optionally charges, then releases either one spin or three.
    /// </summary>
    private IEnumerator Crescendo()
    {
        const int abilityIndex = 0;
        RubyCrescendoData crescendoData = EquippedAbilities[abilityIndex] as RubyCrescendoData;
        Debug.Assert(crescendoData != null);

        SetAttack();
        ResetHitCounterGrounded();
        StopAndCrossFadeAnimation(m_rubyAnimations.CrescendoCharge, 0.1f);
        Push(PushState.Up, 5);
        ScalePush(5, 1, 0.3f);

        m_characterFX.StartGlowLoop(Color.white, 10);
        m_hitState = HitState.Immune;
        m_canCombo = true;
        m_canLand = false;
        m_gravitySpeed = 0.1f;
        m_gravity = 15;

        yield return new WaitForSeconds(0.1f);

        // ChargeAbility is awaited, so the glow particle is stopped only once charging ends.
        if (crescendoData.CanCharge)
        {
            ParticleSystem chargeGlow = Util.InstantiatePrefabAsChild<ParticleSystem>(crescendoData.ChargeEffect, m_characterFX.BodyParts.hands[0]);

            yield return StartCoroutine(ChargeAbility(abilityIndex));

            chargeGlow.Stop();
        }

        FXManager.Instance.DashDust(transform, 1);
        Shoot(m_hardpoints.MuzzleSecondary);
        StopPush();

        m_characterFX.StopGlowLoop();
        m_gravitySpeed = 0.5f;
        m_gravity = 20;
        // The single spin runs whenever the data is not multi or the charge did not complete. The
        // multi branch below therefore runs only when IsMulti is true and m_abilityFullyCharged is
        // set.
        if (!crescendoData.IsMulti || !m_abilityFullyCharged)
        {
            Debug.Assert(crescendoData.BaseAttack != null);

            StopAndCrossFadeAnimation(m_rubyAnimations.CrescendoSingle, 0.05f);
            yield return new WaitForSeconds(0.1f);
            CreateSwipe(crescendoData.SpinEffect, GetBodyPoint(BodyPoint.Center), Quaternion.Euler(0, 0, 0));
            Util.InstantiatePrefab<ParticleSystem>(crescendoData.SpinParticles, GetBodyPoint(BodyPoint.Center), Quaternion.Euler(0, 0, 0));
            CheckHit(crescendoData.BaseAttack);
        }
        else if (crescendoData.IsMulti)
        {
            Debug.Assert(crescendoData.ChargedAttack != null);
            Debug.Assert(crescendoData.FinalMultiAttack != null);

            StopAndCrossFadeAnimation(m_rubyAnimations.CrescendoMulti, 0.1f);
            yield return new WaitForSeconds(0.1f);
            CreateSwipe(crescendoData.SpinEffect, GetBodyPoint(BodyPoint.Center), Quaternion.Euler(0, 0, 0));
            Util.InstantiatePrefab<ParticleSystem>(crescendoData.SpinParticles, GetBodyPoint(BodyPoint.Center), Quaternion.Euler(0, 0, 0));
            // Spins land at 0.1s intervals: two ChargedAttack hits, then FinalMultiAttack.
            CheckHit(crescendoData.ChargedAttack);

            yield return new WaitForSeconds(0.1f);
            CreateSwipe(crescendoData.SpinEffect, GetBodyPoint(BodyPoint.Center), Quaternion.Euler(0, 0, 0));
            Util.InstantiatePrefab<ParticleSystem>(crescendoData.SpinParticles, GetBodyPoint(BodyPoint.Center), Quaternion.Euler(0, 0, 0));
            CheckHit(crescendoData.ChargedAttack);

            yield return new WaitForSeconds(0.1f);
            CreateSwipe(crescendoData.SpinEffect, GetBodyPoint(BodyPoint.Center), Quaternion.Euler(0, 0, 0));
            Util.InstantiatePrefab<ParticleSystem>(crescendoData.SpinParticles, GetBodyPoint(BodyPoint.Center), Quaternion.Euler(0, 0, 0));
            CheckHit(crescendoData.FinalMultiAttack);
        }
        yield return new WaitForSeconds(0.1f);
        // m_canLand was turned off at the start, so landing stays blocked until 0.1s after the
        // last spin.
        m_canLand = true;

        yield return new WaitForSeconds(0.3f);
        yield return StartCoroutine(CheckCombo(0.3f));
        Cancel();
    }
    #endregion
    #region REAP
    /// <summary>
    /// Slot 1 must hold a RubyReapData. The character vanishes and moves backward when IsForward is
    /// true, or upward when it is false. It then glows and optionally charges, spins until
    /// grounded, and finishes with a smash.
    /// </summary>
    private IEnumerator Reap()
    {
        const int abilityIndex = 1;
        RubyReapData reapData = EquippedAbilities[abilityIndex] as RubyReapData;
        Debug.Assert(reapData != null);

        SetAttack();
        StopAndCrossFadeAnimation(m_rubyAnimations.ReapCharge, 0.025f);
        m_followLock = false;
        m_characterFX.SetVisibility(false);
        FXManager.Instance.SpawnEffect(m_redTeleportEffect, Center(), transform.rotation);

        if (reapData.IsForward)
        {
            Push(PushState.Forward, -5);
        }
        else
        {
            Push(PushState.Up, 5);
            ScalePush(5, 2, 0.5f);
        }
        m_hitState = HitState.Immune;
        // AirHeight feeds m_gravity directly during the 0.2s hidden phase, with landing blocked.
        m_gravity = reapData.AirHeight;
        m_canLand = false;

        yield return new WaitForSeconds(0.2f);
        m_characterFX.StartGlowLoop(Color.white, 10);
        m_characterFX.SetVisibility(true);
        m_gravitySpeed = 0.1f;

        if (reapData.CanCharge)
        {
            ParticleSystem chargeGlow = Util.InstantiatePrefabAsChild<ParticleSystem>(reapData.ChargeEffect, m_characterFX.BodyParts.hands[0]);

            yield return StartCoroutine(ChargeAbility(abilityIndex));

            chargeGlow.Stop();
        }

        if (reapData.IsForward)
        {
            // The extra ScalePush is applied only for a forward Reap whose charge completed.
            if (m_abilityFullyCharged)
                ScalePush(30, 5, 0.5f);

        }
        Shoot(m_hardpoints.MuzzleSecondary);
        m_gravitySpeed = 1f;
        // A forward Reap falls with gravity 15; an upward one uses -10 for its spin phase.
        m_gravity = reapData.IsForward ? 15 : -10;

        m_animation.Stop(m_rubyAnimations.ReapCharge.name); // must stop manually
        // In Unity's legacy Animation component, layer 1 outranks layer 0 states, and speed 1.2
        // plays the spin 20% faster.
        m_animation[m_rubyAnimations.ReapSpin.name].layer = 1;
        m_animation[m_rubyAnimations.ReapSpin.name].speed = 1.2f;
        // Each pass re-crossfades the spin, swipes from 0.5 to the right of the top point and
        // checks ReapHit. It waits 0.1s and repeats until IsGrounded is true.
        while (!IsGrounded)
        {
            m_animation.CrossFade(m_rubyAnimations.ReapSpin.name, 0.1f);

            Vector3 swipeSpawn = GetBodyPoint(BodyPoint.Top);
            swipeSpawn += transform.right * 0.5f;

            CreateSwipe(reapData.ReapSwipe, swipeSpawn, Quaternion.Euler(-40, 0, 90));
            CheckHit(reapData.ReapHit);

            yield return new WaitForSeconds(0.1f);
        }

        // Four pillars are spawned only when the data allows smashing and the charge completed.
        if (reapData.CanSmash && m_abilityFullyCharged)
        {
            for (int i = 0; i < 4; i++)
            {
                // Yaw steps of 90·i are added to the character's own angles; for example i = 2
                // gives (-90, 180, 0) plus transform.eulerAngles.
                Quaternion pillarRotation = Quaternion.Euler(new Vector3(-90, 90 * i, 0) + transform.eulerAngles);
                Transform newPillar = Util.InstantiatePrefab<Transform>(reapData.SmashPillar, transform.position, pillarRotation);
                // Each pillar is moved 2 units against its own up axis after spawning.
                newPillar.position += newPillar.up * -2f;
            }
        }
        GameManager.Instance.PlayerCamera.Shake(transform.position, GameManager.Instance.GameplayDatabase.CameraShakeDefinitionDatabase.DefaultMedium);
        FXManager.Instance.CreateLandEffect(m_hardpoints.FrontAndCenter.position, 7, 0, transform.rotation);
        FXManager.Instance.LandDust(transform);
        FXManager.Instance.DashDust(transform, 1);
        StopAndCrossFadeAnimation(m_rubyAnimations.ReapFinal, 0.16f);
        Push(PushState.Forward, -4);
        CheckHit(reapData.ReapSmash);
        DustSmash();
        m_gravity = 20;
        m_gravitySpeed = 1f;
        m_characterFX.StopGlowLoop();

        yield return new WaitForSeconds(0.3f);
        m_canLand = true;
        Cancel();
    }
    #endregion
    #region DUST BLAST
    /// <summary>
    /// Slot 2 is read directly and must hold a RubyDustBlastData. The character hovers with gravity
    /// and gravity speed at 0 for 0.25s, then fires one rigidbody projectile and recoils over a
    /// further 0.5s.
    /// </summary>
    private IEnumerator DustBlast()
    {
        RubyDustBlastData dustBlastData = EquippedAbilities[2] as RubyDustBlastData;
        Debug.Assert(dustBlastData != null);

        SetAttack();
        StopAndCrossFadeAnimation(m_rubyAnimations.DustBlastCharge, 0.1f);
        Push(PushState.Forward, -3);

        m_gravity = 0;
        m_gravitySpeed = 0;

        // The charge flags are set here, but this routine never clears them before Cancel.
        m_isChargingAbility = true;
        m_abilityFullyCharged = false;

        yield return new WaitForSeconds(0.15f);

        yield return new WaitForSeconds(0.1f);
        StopAndCrossFadeAnimation(m_rubyAnimations.DustBlastShoot, 0.1f);
        Shoot(m_hardpoints.MuzzlePrimary);
        Push(PushState.Forward, -5);
        m_gravity = 10;
        m_gravitySpeed = 0.1f;



        // The default aim is the character's facing tilted 10 degrees about the X axis.
        Quaternion targetRotation = Quaternion.Euler(transform.eulerAngles + new Vector3(10, 0, 0));
        if (Target != null)
        {
            // With a Target, it aims from the primary muzzle at the centre of the target
            // collider's bounds, while the projectile spawns at the secondary muzzle.
            targetRotation = Quaternion.LookRotation(m_target.GetComponent<Collider>().bounds.center - m_hardpoints.MuzzlePrimary.position);
        }

        Vector3 spawnPosition = m_hardpoints.MuzzleSecondary.position;
        Projectile busterShot = Util.InstantiatePrefab<Projectile>(dustBlastData.DustProjectile, spawnPosition, targetRotation);
        Util.InstantiatePrefab<ParticleSystem>(dustBlastData.DustShoot, m_hardpoints.MuzzlePrimary.position, targetRotation);
        // AddForce with the default ForceMode.Force applies 4000 along the shot's facing. SetOwner
        // then assigns this character to the projectile.
        busterShot.GetComponent<Rigidbody>().AddForce(busterShot.transform.forward * 4000);
        busterShot.SetOwner(this);

        yield return new WaitForSeconds(0.1f);
        Push(PushState.Forward, -3);

        yield return new WaitForSeconds(0.4f);
        Cancel();
    }
    #endregion
    #endregion
    #region SERIALIZATION
    /// <summary>
    /// Adds nothing beyond the base stream handling.
    /// </summary>
    public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        base.OnPhotonSerializeView(stream, info);
    }
    #endregion
}
