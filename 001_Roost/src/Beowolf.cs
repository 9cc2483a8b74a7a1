/*
 * Defines an enemy character's attacks as timed coroutines: a spawn landing, a multi-hit flurry, a
 * forward joust dash, a spin slash and a dodge. Each routine first calls SetSpawn or SetAttack. It
 * then sequences animation cross-fades, pushes, swipe effects and hit checks with fixed
 * WaitForSeconds delays, and finishes with Cancel. Animation clips and Attack data come from the
 * inspector, grouped in two nested serializable classes. Every routine that sets m_hitState to
 * Immune sets it back to None before it ends.
 */
using System.Collections;
using Roost;
using UnityEngine;

public class Beowolf : GrimmCharacter
{
    /// <summary>
    /// Clip names are used as keys into m_animation, so each referenced clip must be assigned and
    /// also present on the Animation component.
    /// </summary>
    [System.Serializable]
    public class BeowolfAnimations
    {
        public AnimationClip Spawn;
        public AnimationClip Dodge;
        public AnimationClip SpinSlash;
        public AnimationClip Roar;

        public AnimationClip Joust;

        /// <summary>
        /// FlurryStart plays once, FlurryLoop restarts on every hit cycle, and FlurryFinish leads
        /// into the last hit.
        /// </summary>
        public AnimationClip FlurryStart;
        public AnimationClip FlurryLoop;
        public AnimationClip FlurryFinish;
    }

    [System.Serializable]
    private class BeowolfAttacks
    {
        public Attack JoustAttack;

        /// <summary>
        /// Flurry uses index 0 for every loop hit and index 1 for the single finishing hit, so both
        /// slots must be filled.
        /// </summary>
        public Attack[] FlurryAttacks = new Attack[2];

        /// <summary>
        /// SpinSlash uses index 0 for its first two swipes and index 1 for the third.
        /// </summary>
        public Attack[] SpinSlashAttacks = new Attack[2];
    }

    [SerializeField]
    private Transform m_dashLineEffectPrefab;

    [Header("Beowolf")]

    [SerializeField]
    private BeowolfAnimations m_beowolfAnimations = new BeowolfAnimations();

    [SerializeField]
    private BeowolfAttacks m_beowolfAttacks = new BeowolfAttacks();

    /// <summary>
    /// Each Flurry cycle makes two hit checks, so the default of 2 gives four loop hits plus the
    /// finishing hit; zero or less skips the loop entirely.
    /// </summary>
    [SerializeField]
    private int m_flurryHits = 2;
    
    /// <summary>
    /// The character stays hidden during the spawn effect, then waits 0.5 s, then waits until
    /// grounded before the landing clip plays and it becomes visible.
    /// </summary>
    protected override IEnumerator Spawn()
    {
        SetSpawn();

        GrimmSpawnEffect();
        m_characterFX.SetVisibility(false);

        yield return new WaitForSeconds(0.5f);

        // The check runs once per frame, so a character that never lands never reaches Cancel.
        while (!IsGrounded)
        {
            yield return new WaitForEndOfFrame();
        }

        m_animation.Play(m_beowolfAnimations.Spawn.name);

        FXManager.Instance.LandDust(transform);

        m_characterFX.SetVisibility(true);

        yield return new WaitForSeconds(0.3f);

        // Blending to weight 0 over 0.2 s fades the spawn clip out before control is handed back.
        m_animation.Blend(m_beowolfAnimations.Spawn.name, 0f, 0.2f);
        Cancel();
    }

    IEnumerator Flurry()
    {
        SetAttack();

        m_followLock = true;
        m_animation.CrossFade(m_beowolfAnimations.FlurryStart.name, 0.1f);

        // With the default two cycles the attack takes about 1.6 s: 0.3 s windup, 0.28 s per cycle
        // (0.05 + 0.13 + 0.1), then 0.75 s of finish.
        yield return new WaitForSeconds(0.3f);

        m_hitState = HitState.Immune;
        m_canLand = false;

        m_characterFX.StartGlowLoop(Color.white, 10f);
        Push(PushState.Forward, 25f);
        FXManager.Instance.LandDust(transform);

        int flurryCount = 0;
        while (flurryCount < m_flurryHits)
        {
            StopAndCrossFadeAnimation(m_beowolfAnimations.FlurryLoop, 0.05f);

            yield return new WaitForSeconds(0.05f);
            CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Center), Quaternion.Euler(0f, 0f, 180f));
            CheckHit(m_beowolfAttacks.FlurryAttacks[0]);
            // This stops the 25-unit forward push right after the first hit, so only the opening
            // of the flurry lunges forward.
            StopPush();

            yield return new WaitForSeconds(0.13f);
            CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Center), Quaternion.Euler(0f, 0f, 0f));
            CheckHit(m_beowolfAttacks.FlurryAttacks[0]);

            yield return new WaitForSeconds(0.1f);

            ++flurryCount;
        }

        // Immunity ends before the finishing swing, so the last hit can be interrupted.
        m_hitState = HitState.None;
        m_animation.CrossFade(m_beowolfAnimations.FlurryFinish.name, 0.05f);

        yield return new WaitForSeconds(0.1f);

        Push(PushState.Forward, 50f);

        yield return new WaitForSeconds(0.05f);

        CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Center), Quaternion.Euler(0f, 0f, 180f));
        StopPush();
        CheckHit(m_beowolfAttacks.FlurryAttacks[1]);
        FXManager.Instance.LandDust(transform);

        yield return new WaitForSeconds(0.6f);

        Cancel();
    }

    IEnumerator Joust()
    {
        SetAttack();

        StopAndCrossFadeAnimation(m_beowolfAnimations.Joust, 0.1f);
        
        m_hitState = HitState.Immune;

        FXManager.Instance.LandDust(transform);

        yield return new WaitForSeconds(0.35f);
        Push(PushState.Forward, 50f);
        FXManager.Instance.LandDust(transform);
        FXManager.Instance.DashDust(transform, 1f);

        m_characterFX.SetVisibility(false);

        // The dash lines are parented to the character so they travel with the push.
        Transform dashLines = FXManager.Instance.SpawnEffect(m_dashLineEffectPrefab, Center() + (transform.forward * 4f), transform.rotation);
        dashLines.parent = transform;
        
        // The object moves to PhasedLayer for the dash and returns to OriginalLayer afterwards.
        gameObject.layer = GameManager.Instance.Layers.PhasedLayer;

        Timer timer = new Timer(0.2f);

        // The joust attack is checked every frame for up to 0.2 s, and the loop stops at the first
        // successful CheckHit; the wait on timer.SecondsRemaining follows in either case.
        while (!timer.HasElapsed)
        {
            if (CheckHit(m_beowolfAttacks.JoustAttack))
            {
                break;
            }

            yield return new WaitForEndOfFrame();
        }

        yield return new WaitForSeconds(timer.SecondsRemaining);

        // Jumping the Joust clip to 0.6 s skips ahead to its recovery part once the dash is over.
        m_animation[m_beowolfAnimations.Joust.name].time = 0.6f;

        gameObject.layer = OriginalLayer;

        m_hitState = HitState.None;
        
        QuickLock(m_target);

        StopPush();

        FXManager.Instance.LandDust(transform);
        FXManager.Instance.DashDust(transform, 1f);

        m_characterFX.SetVisibility(true);

        yield return new WaitForSeconds(0.7f);

        Cancel();
    }

    IEnumerator SpinSlash()
    {
        SetAttack();

        StopAndCrossFadeAnimation(m_beowolfAnimations.SpinSlash, 0.1f);
        
        // Both pushes use negative values with PushState.Forward: -35 first, then -5 after 0.2 s.
        Push(PushState.Forward, -35f);
        m_gravity = 10f;
        // m_canLand stays false through all three swipes and is set back to true just before
        // ForceLand.
        m_canLand = false;

        yield return new WaitForSeconds(0.2f);
        Push(PushState.Forward, -5f);

        CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Center), Quaternion.Euler(0f, 0f, 0f));
        CheckHit(m_beowolfAttacks.SpinSlashAttacks[0]);

        yield return new WaitForSeconds(0.07f);

        CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Center), Quaternion.Euler(0f, 0f, 0f));
        CheckHit(m_beowolfAttacks.SpinSlashAttacks[0]);

        yield return new WaitForSeconds(0.13f);

        CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Center), Quaternion.Euler(0f, 0f, 0f));
        CheckHit(m_beowolfAttacks.SpinSlashAttacks[1]);

        StopPush();
        
        yield return new WaitForSeconds(0.2f);

        m_canLand = true;
        ForceLand();

        yield return new WaitForSeconds(0.3f);

        Cancel();
    }

    IEnumerator Dodge()
    {
        SetAttack();

        StopAndCrossFadeAnimation(m_beowolfAnimations.Dodge, 0.1f);
        
        // Immunity lasts the whole 0.45 s routine; the glow and push stop after 0.25 s.
        m_hitState = HitState.Immune;

        Push(PushState.Forward, -30f);
        m_characterFX.StartGlowLoop(Color.white, 10f);
        m_characterFX.SetDashTrail();

        FXManager.Instance.LandDust(transform);
        FXManager.Instance.Wave(Center(), 1f);
        FXManager.Instance.DashDust(transform, 5f);

        yield return new WaitForSeconds(0.25f);

        Push(PushState.Forward, -7f);
        m_characterFX.StopGlowLoop();
        StopPush();

        yield return new WaitForSeconds(0.2f);

        m_hitState = HitState.None;
        Cancel();
    }

    /// <summary>
    /// Adds nothing to the base serialization.
    /// </summary>
    public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        base.OnPhotonSerializeView(stream, info);
    }
}
