/*
 * Defines one player character's move set as coroutines: land and air dodges, a dodge attack and
 * dodge blast, a four-step land combo, a five-step air combo, blast finishers, gun fire and three
 * equipped special abilities. Nearly every move follows one shape: enter the attack state,
 * cross-fade a clip, alternate Push impulses with short WaitForSeconds pauses, spawn swipe effects
 * and call CheckHit with an Attack from the serialized tables, then wait in CheckCombo before
 * blending the clip out and calling Cancel. The special abilities read their settings from
 * EquippedAbilities slots 0, 1 and 2, each cast to its own data type. Shadow Strike picks targets
 * only on the locally controlled instance and broadcasts an RPC so every client spawns the same
 * clones. ApplyCharacterUpgrade can replace the finisher attacks that the last combo steps read.
 */
using PhotonHashtable = ExitGames.Client.Photon.Hashtable;

using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityVector2 = UnityEngine.Vector2;
using UnityVector3 = UnityEngine.Vector3;
using UnityVector4 = UnityEngine.Vector4;
using UnityQuaternion = UnityEngine.Quaternion;
using Photon;

using Roost;

public class Blake : PlayerCharacter
{
    #region Variables

    /// <summary>
    /// Clips for each move. The combo coroutines index ComboLand by fixed positions 0 to 3 and
    /// ComboAir by 0 to 4, so these arrays must keep at least four and five entries.
    /// </summary>
    [SerializeField] [Header("Blake")] [Header("Animations")] BlakeAnimations m_blakeAnimations = new BlakeAnimations();
    [System.Serializable] public class BlakeAnimations
    {
        public AnimationClip ShootLand;
        public AnimationClip ShootAir;
        public AnimationClip[] ComboLand = new AnimationClip[4];
        public AnimationClip[] ComboAir = new AnimationClip[5];
        public AnimationClip DodgeAttack;
        public AnimationClip DodgeBlast;
        public AnimationClip Blast;
        public AnimationClip ShadowStrike;
        public AnimationClip ShadowCopy;
        public AnimationClip BladeBeamCharge;
        public AnimationClip BladeBeamShoot;
    }

    [Header("Attacks")]
    [SerializeField] BlakeAttacks m_blakeAttacks = new BlakeAttacks();
    /// <summary>
    /// Attack definitions passed to CheckHit. FinalHitLand and FinalHitAir are read at the moment
    /// of the hit, so a replacement made by ApplyCharacterUpgrade takes effect on the next
    /// finisher.
    /// </summary>
    [System.Serializable] public class BlakeAttacks
    {
        public Attack GenericHitLand;
        public Attack GenericHitAirA;
        public Attack GenericHitAirB;

        public Attack FinalHitLand;
        public Attack FinalHitAir;

        public Attack BlastLand;
        public Attack BlastAir;
    }

    #endregion

    #region Movement

    /// <summary>
    /// Prefab spawned at the front body point when Shadow Strike dashes. It is created without a
    /// parent, so it stays where it was spawned.
    /// </summary>
    [SerializeField] [Header("Effects")] Transform m_dashTeleport;

    /// <summary>
    /// The land dodge starts with a small backward push of -5 as a wind-up. It then bursts forward
    /// at 75 for 0.05 s and eases at 5 for 0.3 s before fading the clip out, about 0.4 s in all
    /// before Cancel.
    /// </summary>
    protected override IEnumerator DodgeLand()
    {
        SetDodge(0.8f);
        StopAndCrossFadeAnimation(m_playerAnimations.DodgeLand, 0.1f);

        Push(PushState.Forward, -5f);
        yield return new WaitForSeconds(0.05f);

        FXManager.Instance.DashDust(transform, 1f);
        Push(PushState.Forward, 75f);
        yield return new WaitForSeconds(0.05f);

        Push(PushState.Forward, 5f);
        yield return new WaitForSeconds(0.3f);

        BlendAnimation(m_playerAnimations.DodgeLand, 0f, 0.3f);

        Cancel();
    }

    /// <summary>
    /// ScalePush ramps from 35 to 0 over 0.4 s, which matches the two waits (0.1 + 0.3). Gravity
    /// and gravity speed are overwritten here, and later moves set their own values.
    /// </summary>
    protected override IEnumerator DodgeAir()
    {
        SetDodge(1f);
        StopAndCrossFadeAnimation(m_playerAnimations.DodgeAir, 0.1f);

        Push(PushState.Forward, 35f);
        ScalePush(35f, 0f, 0.4f);
        m_gravitySpeed = 0.2f;
        m_gravity = 15f;
        yield return new WaitForSeconds(0.1f);
        yield return new WaitForSeconds(0.3f);

        Cancel();
    }

    /// <summary>
    /// Calls ResetHitCounter and leaves m_basicComboCounter untouched. The swipe and GenericHitLand
    /// check land 0.15 s in, followed by a short backward push and then a 0.3 s combo window.
    /// </summary>
    public IEnumerator DodgeAttack()
    {
        SetAttack();
        ResetHitCounter();
        m_canCombo = true;
        StopAndCrossFadeAnimation(m_blakeAnimations.DodgeAttack, 0.1f);

        Push(PushState.Forward, 7f);
        FXManager.Instance.LandDust(transform);
        yield return new WaitForSeconds(0.05f);

        Push(PushState.Forward, 30f);
        FXManager.Instance.DashDust(transform, 1f);
        yield return new WaitForSeconds(0.1f);

        CreateSwipe(m_baseEffects.SwipeEffects[1], GetBodyPoint(BodyPoint.Center) + new UnityVector3(0f, 0.5f, 0f), UnityEngine.Quaternion.Euler(0f, 270f, 165f));
        Push(PushState.Forward, -5f);

        CheckHit(m_blakeAttacks.GenericHitLand);
        yield return new WaitForSeconds(0.1f);

        // StartCoroutine is yielded, so the blend-out and Cancel run only after the CheckCombo
        // coroutine has finished.
        yield return StartCoroutine(CheckCombo(0.3f));

        BlendAnimation(m_blakeAnimations.DodgeAttack, 0f, 0.2f);

        Cancel();
    }

    /// <summary>
    /// Three forward bursts of 30 are separated by combo windows of 0.1, 0.2 and 0.15 s, which
    /// gives several points to branch out. CheckHit is never called in this coroutine. The last
    /// burst is scaled down to 0 over 0.2 s while the clip fades.
    /// </summary>
    public IEnumerator DodgeBlast()
    {
        SetAttack();
        ResetHitCounter();
        m_canCombo = true;
        StopAndCrossFadeAnimation(m_blakeAnimations.DodgeBlast, 0.1f);

        Push(PushState.Forward, 30f);
        m_characterFX.SetDashTrail();
        FXManager.Instance.LandDust(transform);
        FXManager.Instance.DashDust(transform, 1f);
        // The camera smooth speed set here is not restored by this coroutine.
        GameManager.Instance.PlayerCamera.SetSmoothSpeed(0.7f);
        yield return new WaitForSeconds(0.1f);

        Push(PushState.Forward, 10f);
        yield return StartCoroutine(CheckCombo(0.1f));

        Push(PushState.Forward, 30f);
        FXManager.Instance.LandDust(transform);
        FXManager.Instance.DashDust(transform, 1f);
        yield return StartCoroutine(CheckCombo(0.2f));

        Push(PushState.Forward, 30f);
        ScalePush(30f, 0f, 0.2f);
        BlendAnimation(m_blakeAnimations.DodgeBlast, 0f, 0.5f);
        FXManager.Instance.LandDust(transform);
        FXManager.Instance.DashDust(transform, 1f);
        yield return StartCoroutine(CheckCombo(0.15f));

        Cancel();
    }

    #endregion

    #region General Combo

    /// <summary>
    /// First land combo step. Steps 01 to 03 each increment m_basicComboCounter, while step 04
    /// instead resets the hit counter and uses FinalHitLand. The swipe and hit come 0.1 s after the
    /// lunge of 30, followed by a slight pull-back of -3.
    /// </summary>
    IEnumerator ComboLand01()
    {
        SetAttack();
        m_basicComboCounter++;
        m_canCombo = true;
        StopAndCrossFadeAnimation(m_blakeAnimations.ComboLand[0], 0.15f);

        Push(PushState.Forward, 30f);
        FXManager.Instance.DashDust(transform, 1f);
        yield return new WaitForSeconds(0.1f);

        CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Center) + new UnityVector3(0f, 0.4f, 0f), UnityEngine.Quaternion.Euler(0f, 100f, -10f));
        CheckHit(m_blakeAttacks.GenericHitLand);
        Push(PushState.Forward, -3f);
        yield return new WaitForSeconds(0.1f);

        yield return StartCoroutine(CheckCombo(0.3f));

        BlendAnimation(m_blakeAnimations.ComboLand[0], 0f, 0.2f);

        Cancel();
    }

    /// <summary>
    /// A small step of 3 comes before the hit. The larger push of 25 is applied at the same moment
    /// as the swipe and CheckHit, so this step lunges through the target.
    /// </summary>
    IEnumerator ComboLand02()
    {
        SetAttack();
        m_basicComboCounter++;
        m_canCombo = true;
        StopAndCrossFadeAnimation(m_blakeAnimations.ComboLand[1], 0.15f);

        Push(PushState.Forward, 3f);
        FXManager.Instance.DashDust(transform, 1f);
        yield return new WaitForSeconds(0.1f);

        CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Center) + new UnityVector3(0f, 0.5f, 0f), UnityEngine.Quaternion.Euler(0f, 345f, 170f));
        CheckHit(m_blakeAttacks.GenericHitLand);
        Push(PushState.Forward, 25f);
        yield return new WaitForSeconds(0.1f);

        Push(PushState.Forward, 5f);
        yield return new WaitForSeconds(0.05f);

        yield return StartCoroutine(CheckCombo(0.3f));

        BlendAnimation(m_blakeAnimations.ComboLand[1], 0f, 0.2f);

        Cancel();
    }

    /// <summary>
    /// Three swipes 0.07 s apart rise from 0.2 to 0.5 to 0.7 above the body centre. Each has its
    /// own CheckHit with GenericHitLand, so one step can register up to three hits.
    /// </summary>
    IEnumerator ComboLand03()
    {
        SetAttack();
        m_basicComboCounter++;
        m_canCombo = true;
        StopAndCrossFadeAnimation(m_blakeAnimations.ComboLand[2], 0.15f);

        Push(PushState.Forward, 3f);
        FXManager.Instance.DashDust(transform, 1f);
        yield return new WaitForSeconds(0.1f);

        CreateSwipe(m_baseEffects.SwipeEffects[1], GetBodyPoint(BodyPoint.Center) + new UnityVector3(0f, 0.2f, 0f), UnityEngine.Quaternion.Euler(355f, 285f, 0f));
        CheckHit(m_blakeAttacks.GenericHitLand);
        Push(PushState.Forward, 15f);
        FXManager.Instance.LandDust(transform);
        yield return new WaitForSeconds(0.07f);

        CreateSwipe(m_baseEffects.SwipeEffects[1], GetBodyPoint(BodyPoint.Center) + new UnityVector3(0f, 0.5f, 0f), UnityEngine.Quaternion.Euler(355f, 285f, 0f));
        CheckHit(m_blakeAttacks.GenericHitLand);
        FXManager.Instance.LandDust(transform);
        yield return new WaitForSeconds(0.07f);

        CreateSwipe(m_baseEffects.SwipeEffects[1], GetBodyPoint(BodyPoint.Center) + new UnityVector3(0f, 0.7f, 0f), UnityEngine.Quaternion.Euler(355f, 285f, 0f));
        CheckHit(m_blakeAttacks.GenericHitLand);
        Push(PushState.Forward, 5f);
        FXManager.Instance.LandDust(transform);
        yield return new WaitForSeconds(0.05f);

        yield return StartCoroutine(CheckCombo(0.3f));

        BlendAnimation(m_blakeAnimations.ComboLand[2], 0f, 0.2f);

        Cancel();
    }

    /// <summary>
    /// Land finisher. Two crossing swipes are spawned together and FinalHitLand is checked once.
    /// Gravity is raised to 20 just before the hit.
    /// </summary>
    IEnumerator ComboLand04()
    {
        SetAttack();
        ResetHitCounter();
        m_canCombo = true;
        StopAndCrossFadeAnimation(m_blakeAnimations.ComboLand[3], 0.1f);

        Push(PushState.Forward, 15f);
        FXManager.Instance.LandDust(transform);
        FXManager.Instance.DashDust(transform, 1f);
        yield return new WaitForSeconds(0.1f);

        m_gravity = 20f;
        CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Center) + new UnityVector3(0f, 0.5f, 0f), UnityEngine.Quaternion.Euler(60f, 60f, 330f));
        CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Center) + new UnityVector3(0f, 0.5f, 0f), UnityEngine.Quaternion.Euler(70f, 315f, 230f));
        CheckHit(m_blakeAttacks.FinalHitLand);
        Push(PushState.Forward, -5f);
        yield return new WaitForSeconds(0.1f);

        Push(PushState.Forward, 5f);
        yield return new WaitForSeconds(0.05f);

        yield return StartCoroutine(CheckCombo(0.3f));

        BlendAnimation(m_blakeAnimations.ComboLand[3], 0f, 0.2f);

        Cancel();
    }

    /// <summary>
    /// Each air step resets gravity (17 here, 20 in step 03) and gravity speed 0.1 because the
    /// previous move may have left other values. Timing: 0.13 s wind-up, hit, 0.025 s, then a 0.2 s
    /// combo window.
    /// </summary>
    IEnumerator ComboAir01()
    {
        SetAttack();
        m_basicComboCounter++;
        m_canCombo = true;
        m_gravity = 17f;
        m_gravitySpeed = 0.1f;
        StopAndCrossFadeAnimation(m_blakeAnimations.ComboAir[0], 0.1f);

        FXManager.Instance.DashDust(transform, 1f);
        Push(PushState.Forward, 15f);
        yield return new WaitForSeconds(0.13f);

        CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Center) + new UnityVector3(0f, 0.5f, 0f), UnityEngine.Quaternion.Euler(10f, 355f, 330f));
        Push(PushState.Forward, 5f);

        CheckHit(m_blakeAttacks.GenericHitAirA);
        yield return new WaitForSeconds(0.025f);

        yield return StartCoroutine(CheckCombo(0.2f));

        Cancel();
    }

    /// <summary>
    /// Same timing and attack as ComboAir01. Only the clip and the swipe rotation differ.
    /// </summary>
    IEnumerator ComboAir02()
    {
        SetAttack();
        m_basicComboCounter++;
        m_canCombo = true;
        m_gravity = 17f;
        m_gravitySpeed = 0.1f;
        StopAndCrossFadeAnimation(m_blakeAnimations.ComboAir[1], 0.1f);

        FXManager.Instance.DashDust(transform, 1f);
        Push(PushState.Forward, 15f);
        yield return new WaitForSeconds(0.13f);

        CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Center) + new UnityVector3(0f, 0.5f, 0f), UnityEngine.Quaternion.Euler(15f, 20f, 165f));
        Push(PushState.Forward, 5f);

        CheckHit(m_blakeAttacks.GenericHitAirA);
        yield return new WaitForSeconds(0.025f);

        yield return StartCoroutine(CheckCombo(0.2f));

        Cancel();
    }

    /// <summary>
    /// Unlike the other air steps, the forward push of 15 comes with the hit after a shorter 0.1 s
    /// wind-up, and the clip is blended out over 0.5 s.
    /// </summary>
    IEnumerator ComboAir03()
    {
        SetAttack();
        m_basicComboCounter++;
        m_canCombo = true;
        m_gravity = 20f;
        m_gravitySpeed = 0.1f;
        StopAndCrossFadeAnimation(m_blakeAnimations.ComboAir[2], 0.1f);

        Push(PushState.Forward, 5f);
        FXManager.Instance.DashDust(transform, 1f);
        yield return new WaitForSeconds(0.1f);

        CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Center) + new UnityVector3(0f, 0.5f, 0f), UnityEngine.Quaternion.Euler(75f, 50f, 330f));
        Push(PushState.Forward, 15f);
        CheckHit(m_blakeAttacks.GenericHitAirA);
        yield return new WaitForSeconds(0.1f);

        Push(PushState.Forward, 5f);
        yield return new WaitForSeconds(0.025f);

        yield return StartCoroutine(CheckCombo(0.2f));

        BlendAnimation(m_blakeAnimations.ComboAir[2], 0f, 0.5f);

        Cancel();
    }

    /// <summary>
    /// The fourth air step switches to SwipeEffects[2] and GenericHitAirB. SwipeEffects therefore
    /// needs at least three entries.
    /// </summary>
    IEnumerator ComboAir04()
    {
        SetAttack();
        m_basicComboCounter++;
        m_canCombo = true;
        m_gravity = 17f;
        m_gravitySpeed = 0.1f;
        StopAndCrossFadeAnimation(m_blakeAnimations.ComboAir[3], 0.1f);

        FXManager.Instance.DashDust(transform, 1f);
        Push(PushState.Forward, 15f);
        yield return new WaitForSeconds(0.13f);

        CreateSwipe(m_baseEffects.SwipeEffects[2], GetBodyPoint(BodyPoint.Center) + new UnityVector3(0f, 0.5f, 0f), UnityEngine.Quaternion.Euler(15f, 20f, -20f));
        Push(PushState.Forward, 5f);
        CheckHit(m_blakeAttacks.GenericHitAirB);
        yield return new WaitForSeconds(0.025f);

        yield return StartCoroutine(CheckCombo(0.2f));

        Cancel();
    }

    /// <summary>
    /// Air finisher using FinalHitAir. It never waits in CheckCombo and instead holds a fixed 0.4 s
    /// recovery before Cancel.
    /// </summary>
    IEnumerator ComboAir05()
    {
        SetAttack();
        m_basicComboCounter++;
        m_canCombo = true;
        m_gravity = 17f;
        m_gravitySpeed = 0.1f;
        StopAndCrossFadeAnimation(m_blakeAnimations.ComboAir[4], 0.1f);

        FXManager.Instance.DashDust(transform, 1f);
        Push(PushState.Forward, 15f);
        yield return new WaitForSeconds(0.13f);

        CreateSwipe(m_baseEffects.SwipeEffects[2], GetBodyPoint(BodyPoint.Center) + new UnityVector3(0f, 0.5f, 0f), UnityEngine.Quaternion.Euler(0f, 0f, 90f));
        Push(PushState.Forward, 5f);
        CheckHit(m_blakeAttacks.FinalHitAir);
        yield return new WaitForSeconds(0.4f);

        Cancel();
    }

    #endregion

    #region Blast Combo

    /// <summary>
    /// Neither blast coroutine touches m_basicComboCounter or the hit counter. Three fanned swipes
    /// at roll 10, 0 and -10 come 0.05 s apart, then a muzzle shot with a -20 recoil checks
    /// BlastLand.
    /// </summary>
    IEnumerator BlastLand()
    {
        SetAttack();
        m_canCombo = true;
        StopAndCrossFadeAnimation(m_blakeAnimations.Blast, 0.15f);

        Push(PushState.Forward, 20f);
        FXManager.Instance.DashDust(transform, 1f);
        yield return new WaitForSeconds(0.1f);

        // Computed once, 2 units ahead of the front body point and 0.4 up. The later swipes reuse
        // it, so they appear at the same world spot even while the character moves.
        UnityVector3 newSwipePosition = GetBodyPoint(BodyPoint.Front) + transform.forward * 2f + new UnityVector3(0f, 0.4f, 0f);
        CreateSwipe(m_baseEffects.SwipeEffects[1], newSwipePosition, UnityEngine.Quaternion.Euler(0f, 0f, 10f));
        CheckHit(m_blakeAttacks.GenericHitLand);
        Push(PushState.Forward, 5f);
        yield return new WaitForSeconds(0.05f);

        CreateSwipe(m_baseEffects.SwipeEffects[1], newSwipePosition, UnityEngine.Quaternion.Euler(0f, 0f, 0f));
        CheckHit(m_blakeAttacks.GenericHitLand);
        yield return new WaitForSeconds(0.05f);

        CreateSwipe(m_baseEffects.SwipeEffects[1], newSwipePosition, UnityEngine.Quaternion.Euler(0f, 0f, -10f));
        CheckHit(m_blakeAttacks.GenericHitLand);
        yield return new WaitForSeconds(0.1f);

        // This is the Shoot overload that takes the primary muzzle hardpoint, not the
        // parameterless Shoot coroutine in this class.
        Shoot(m_hardpoints.MuzzlePrimary);
        Push(PushState.Forward, -20f);
        CheckHit(m_blakeAttacks.BlastLand);
        yield return new WaitForSeconds(0.1f);
        Push(PushState.Forward, -3f);

        yield return new WaitForSeconds(0.1f);

        BlendAnimation(m_blakeAnimations.Blast, 0f, 0.3f);

        Cancel();
    }

    /// <summary>
    /// Air version of the blast. It sets gravity 20 and gravity speed 0.1, uses GenericHitAirA for
    /// the swipes and BlastAir for the shot, and ends without blending the clip out.
    /// </summary>
    IEnumerator BlastAir()
    {
        SetAttack();
        m_canCombo = true;
        m_gravity = 20f;
        m_gravitySpeed = 0.1f;
        StopAndCrossFadeAnimation(m_blakeAnimations.Blast, 0.15f);

        Push(PushState.Forward, 20f);
        FXManager.Instance.DashDust(transform, 1f);
        yield return new WaitForSeconds(0.1f);

        UnityVector3 newSwipePosition = GetBodyPoint(BodyPoint.Front) + transform.forward * 2f + new UnityVector3(0f, 0.4f, 0f);

        CreateSwipe(m_baseEffects.SwipeEffects[1], newSwipePosition, UnityEngine.Quaternion.Euler(0f, 0f, 10f));
        Push(PushState.Forward, 5f);
        CheckHit(m_blakeAttacks.GenericHitAirA);
        yield return new WaitForSeconds(0.05f);

        CreateSwipe(m_baseEffects.SwipeEffects[1], newSwipePosition, UnityEngine.Quaternion.Euler(0f, 0f, 0f));
        CheckHit(m_blakeAttacks.GenericHitAirA);
        yield return new WaitForSeconds(0.05f);

        CreateSwipe(m_baseEffects.SwipeEffects[1], newSwipePosition, UnityEngine.Quaternion.Euler(0f, 0f, -10));
        CheckHit(m_blakeAttacks.GenericHitAirA);
        yield return new WaitForSeconds(0.1f);

        Shoot(m_hardpoints.MuzzlePrimary);
        Push(PushState.Forward, -20f);
        CheckHit(m_blakeAttacks.BlastAir);
        yield return new WaitForSeconds(0.1f);
        Push(PushState.Forward, -3f);

        yield return new WaitForSeconds(0.1f);

        Cancel();
    }

    #endregion

    #region Guns

    /// <summary>
    /// One shot per call. m_shootModifier advances on every call, grounded or not.
    /// </summary>
    IEnumerator Shoot()
    {
        SetAttack();
        StopPush();

        // The counter cycles 1, 2, 3, 4, 0 from a start of 0. On the ground m_canCombo is always
        // true. In the air it is false only on the call that lands on 4, so at most one in five
        // consecutive shots blocks a follow-up.
        m_shootModifier = (m_shootModifier + 1) % 5;
        m_canCombo = (IsGrounded) ? true : m_shootModifier < 4;
        AnimationClip shootAnimationToPlay = (IsGrounded) ? m_blakeAnimations.ShootLand : m_blakeAnimations.ShootAir;
        StopAndCrossFadeAnimation(shootAnimationToPlay, 0.1f);

        // When airborne, gravity drops to 5 with speed 0.3 and a -5 push gives recoil for the
        // shot.
        if (IsGrounded == false)
        {
            m_gravity = 5f;
            m_gravitySpeed = 0.3f;
            Push(PushState.Forward, -5f);
        }
        yield return new WaitForSeconds(0.1f);

        Shoot(m_hardpoints.MuzzlePrimary);
        FireBullet();
        Push(PushState.Forward, 0f);
        yield return new WaitForSeconds(0.1f);

        yield return StartCoroutine(CheckCombo(0.2f));

        Cancel();
    }

    #endregion

    #region Special

    #region Dust Clone

    /// <summary>
    /// Ability slot 0 must hold BlakeCloneData, which the assert checks. The character hovers,
    /// retreats at -25 scaled to 0 over 0.2 s and leaves a clone at its current transform.
    /// </summary>
    IEnumerator DustClone()
    {
        BlakeCloneData cloneData = EquippedAbilities[0] as BlakeCloneData;
        Roost.Debug.Assert(cloneData != null);

        SetAttack();
        ResetHitCounter();
        AirHover();
        SetDodge(0.5f);
        m_canCombo = true;
        StopAndCrossFadeAnimation(m_blakeAnimations.ShadowCopy, 0.05f);

        Push(PushState.Forward, -25f);
        ScalePush(-25f, 0f, 0.2f);

        // Spawned only on this instance with no RPC, unlike the Shadow Strike clones.
        Transform newClone = Util.InstantiatePrefab(cloneData.DustClone, transform.position, transform.rotation);
        SetTimedProjectileInstantiatorOwner(newClone);

        FXManager.Instance.Wave(Center(), 1f);
        FXManager.Instance.InverseDashDust(transform, 1f);
        m_characterFX.SetDashTrail();
        yield return new WaitForSeconds(0.1f);

        yield return StartCoroutine(CheckCombo(0.3f));

        BlendAnimation(m_blakeAnimations.ShadowCopy, 0f, 0.3f);

        Cancel();
    }

    #endregion

    #region Shadow Strike

    /// <summary>
    /// Ability slot 1 must hold BlakeStrikeData. SetupShadowStriker runs first, so the clones are
    /// requested before the dash. After 0.05 s the character targets, dashes at 50 and checks
    /// StrikeHit.
    /// </summary>
    IEnumerator ShadowStrike()
    {
        BlakeStrikeData strikeData = EquippedAbilities[1] as BlakeStrikeData;
        Roost.Debug.Assert(strikeData != null);

        SetAttack();
        AirHover();
        m_canCombo = true;
        StopAndCrossFadeAnimation(m_blakeAnimations.ShadowStrike, 0.05f);

        Push(PushState.Forward, -15f);
        SetupShadowStriker();
        yield return new WaitForSeconds(0.05f);

        m_followLock = false;
        QuickTarget();
        CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Center) + new UnityVector3(0f, 0.2f, 0f), UnityEngine.Quaternion.Euler(350f, 140f, 350f));
        Push(PushState.Forward, 50f);
        FXManager.Instance.DashDust(transform, 1f);
        // The phased layer and Immune state last for 0.3 s of waits (0.1 + 0.2). They are restored
        // only when the coroutine reaches the lines that set OriginalLayer and HitState.None.
        gameObject.layer = GameManager.Instance.Layers.PhasedLayer;
        m_hitState = HitState.Immune;
        m_characterFX.SetDashTrail();
        m_characterFX.StartGlowLoop(UnityEngine.Color.white, 5f);
        Instantiate(m_dashTeleport, GetBodyPoint(BodyPoint.Front), transform.rotation);
        CheckHit(strikeData.StrikeHit);
        yield return new WaitForSeconds(0.1f);

        Push(PushState.Forward, 7f);
        yield return new WaitForSeconds(0.2f);

        gameObject.layer = OriginalLayer;
        m_hitState = HitState.None;
        m_characterFX.StopGlowLoop();

        yield return StartCoroutine(CheckCombo(0.2f));

        ForceLand();
        Cancel();
    }

    /// <summary>
    /// Returns at once unless this instance is locally controlled, so only the owner chooses
    /// targets. The other clients receive the result through CreateShadowStriker_RPC.
    /// </summary>
    void SetupShadowStriker()
    {
        if (IsControlledLocally == false)
        { return; }

        BlakeStrikeData blakeStrikeData = EquippedAbilities[1] as BlakeStrikeData;

        UnityVector3[] targetDirections = new UnityVector3[5];
        targetDirections[0] = transform.forward;
        targetDirections[1] = transform.right;
        targetDirections[2] = -transform.right;
        targetDirections[3] = transform.forward + transform.right;
        targetDirections[4] = transform.forward + -transform.right;

        // Clone i takes enemy i from the list when one exists and -1 otherwise, and its direction
        // always comes from targetDirections[i]. TotalClones therefore must not exceed 5. Example:
        // with 2 enemies and 3 clones, clones 0 and 1 lock onto enemies while clone 2 gets -1 and
        // faces -transform.right.
        List<BaseEntity> Enemies = GetTargetsInRadius(this, Center(), blakeStrikeData.DivergenceRadius);
        for (int i = 0; i < blakeStrikeData.TotalClones; ++i)
        {
            BaseEntity Ent = (Enemies.Count > i) ? Enemies[i] : null;
            int AiUid = (Ent != null) ? Ent.PhotonView.viewID : -1;
            // PhotonTargets.All includes the sender, so the local clone is also created through
            // this RPC rather than directly.
            PhotonView.RPC("CreateShadowStriker_RPC", PhotonTargets.All, AiUid, UnityQuaternion.LookRotation(targetDirections[i]));
        }
    }

    /// <summary>
    /// Runs on every client for this character. The clone is spawned at this character's current
    /// position with the broadcast rotation and owned by this character.
    /// </summary>
    [PunRPC]
    void CreateShadowStriker_RPC(int strikeTargetID, UnityQuaternion targetDirection)
    {
        BlakeStrikeData blakeStrikeData = EquippedAbilities[1] as BlakeStrikeData;

        BaseEntity Ai = Util.GetComponentFromPhotonViewID<BaseEntity>(strikeTargetID);

        Projectile newShadowClone = Util.InstantiatePrefab<Projectile>(blakeStrikeData.ShadowClone, transform.position, targetDirection);
        newShadowClone.SetOwner(this);
        // If no entity is found for the given view ID, no lock is applied and the clone keeps the
        // broadcast rotation.
        if (Ai != null)
        {
            ObjectLock(newShadowClone.transform, Ai);
        }
    }

    #endregion

    #region Blade Beam

    /// <summary>
    /// Ability slot 2 must hold BlakeBeamData. During the charge the character is Immune, hovering
    /// and has m_canLand set to false. The hit state is reset after firing, and ForceLand ends the
    /// move.
    /// </summary>
    IEnumerator BladeBeam()
    {
        int abilityIndex = 2;

        BlakeBeamData beamData = EquippedAbilities[abilityIndex] as BlakeBeamData;
        Roost.Debug.Assert(beamData != null);

        SetAttack();
        ResetHitCounter();
        StopPush();
        Push(PushState.Forward, 3f);
        m_characterFX.StartGlowLoop(UnityEngine.Color.white, 10f);
        m_hitState = HitState.Immune;
        m_canLand = false;
        AirHover();
        StopAndCrossFadeAnimation(m_blakeAnimations.BladeBeamCharge, 0.2f);
        yield return new WaitForSeconds(0.1f);

        // The charge effect is parented to hands[1] and is only stopped after firing, not
        // destroyed in this coroutine.
        ParticleSystem newBladeBeamCharge = Util.InstantiatePrefabAsChild(beamData.ChargeEffect, m_characterFX.BodyParts.hands[1]);

        if (beamData.IsChargeable)
        {
            yield return new WaitForSeconds(0.1f);
            // m_abilityFullyCharged, read below, chooses between the charged and base beam count
            // and prefab. It is consulted only when the beam is chargeable.
            yield return StartCoroutine(ChargeAbility(abilityIndex));
        }

        StopAndCrossFadeAnimation(m_blakeAnimations.BladeBeamShoot, 0.2f);
        yield return new WaitForSeconds(0.1f);

        Util.InstantiatePrefab(beamData.FireEffect, GetBodyPoint(BodyPoint.Center), transform.rotation);

        // The sign flips every beam, and the multiple updates on odd indices only. Traced: i=0
        // gives 0°, i=1 gives 15°, i=2 gives -15°, i=3 gives 45°, i=4 gives -45°, so beams fan out
        // in mirrored pairs after a central one.
        int angleOffset = 15;
        int angleMultiple = 0;
        int totalBeams = (beamData.IsChargeable && m_abilityFullyCharged) ? beamData.TotalChargeBeams : beamData.TotalBaseBeams;
        for (int i = 0; i < totalBeams; ++i)
        {
            if ((i % 2) != 0)
            {
                angleMultiple = i;
            }
            angleOffset *= -1;
            CreateBladeBeam((beamData.IsChargeable && m_abilityFullyCharged) ? beamData.ChargeBeam : beamData.MainBeam, angleOffset * angleMultiple);
        }

        newBladeBeamCharge.Stop();
        Push(PushState.Forward, -10f);
        AirHover();
        m_hitState = HitState.None;
        m_characterFX.StopGlowLoop();
        m_characterFX.SetDashTrail();

        yield return new WaitForSeconds(0.1f);

        Push(PushState.Forward, -5f);
        yield return new WaitForSeconds(0.4f);

        ForceLand();
        Cancel();
    }

    /// <summary>
    /// The 90° added on z rolls the beam about its own forward axis, so the launch direction is the
    /// character's heading turned by beamAngle in yaw. The prefab must carry a Rigidbody for the
    /// 3000 force along that forward.
    /// </summary>
    void CreateBladeBeam(Projectile beamToUse, float beamAngle)
    {
        UnityQuaternion arrowDirection = UnityQuaternion.Euler(transform.eulerAngles + new UnityVector3(0f, beamAngle, 90f));
        Projectile newBeam = Util.InstantiatePrefab<Projectile>(beamToUse, GetBodyPoint(BodyPoint.Center), arrowDirection);

        newBeam.SetOwner(this);

        newBeam.GetComponent<Rigidbody>().AddForce(newBeam.transform.forward * 3000f);
    }

    #endregion

    #endregion

    #region Enhancements

    /// <summary>
    /// The base upgrade is applied first. A combo-final upgrade then replaces only the finisher
    /// attacks it provides, and a null ComboFinalLand or ComboFinalAir keeps the current attack.
    /// </summary>
    public override void ApplyCharacterUpgrade(CharacterUpgrade characterUpgrade)
    {
        base.ApplyCharacterUpgrade(characterUpgrade);

        if (characterUpgrade.IsComboFinalUpgrade)
        {
            if (characterUpgrade.ComboFinalLand != null)
            {
                m_blakeAttacks.FinalHitLand = characterUpgrade.ComboFinalLand;
            }
            if (characterUpgrade.ComboFinalAir != null)
            {
                m_blakeAttacks.FinalHitAir = characterUpgrade.ComboFinalAir;
            }
        }
    }

    #endregion
}
