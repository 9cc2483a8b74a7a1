/*
 * Runs this enemy's spawn sequence and three attacks as timed coroutines on top of the base
 * character. Each attack first calls SetAttack and plays its clip. It then sets the blocking hit
 * state and a white glow during the wind-up, applies its hit, clears both, and calls Cancel after
 * a recovery wait. The ground pound also starts a separate coroutine that places pillar
 * projectiles in a line ahead, and that coroutine keeps running after the pound's own Cancel.
 * Clips and hit data come from serialized groups set in the inspector.
 */
using System;
using System.Collections;
using UnityEngine;

public class Ursa : GrimmCharacter
{

    [Serializable]
    public class UrsaAnimations
    {
        public AnimationClip Roar;
        public AnimationClip Swipe;
        public AnimationClip Smash;
        public AnimationClip Spawn;
    }

    [Serializable]
    public class UrsaAttacks
    {
        public Attack RoarHit;
        public Attack SwipeHit;
        public Attack GroundPoundPillar;
    }

    [Header("Effects")]
    [SerializeField]
    private Transform m_groundSmash;

    [SerializeField]
    private Projectile m_groundPillar;

    [SerializeField]
    private Transform m_roarEffect;

    [Header("Ursa")]
    [Header("Animations")]
    [SerializeField]
    private UrsaAnimations m_UrsaAnimations = new UrsaAnimations();

    [Header("Attacks")]
    [SerializeField]
    private UrsaAttacks m_UrsaAttacks = new UrsaAttacks();

    /// <summary>
    /// StartGroundPillars counts from 1, so the default of 6 spawns five pillars, and a value of 1
    /// or less spawns none.
    /// </summary>
    [SerializeField]
    private int m_totalSmashPillars = 6;

    protected override IEnumerator Spawn()
    {
        SetSpawn();

        GrimmSpawnEffect();

        Animation.Play(m_UrsaAnimations.Spawn.name);

        // The dust spike, small camera shake and land dust fire 0.7 seconds into the spawn clip.
        yield return new WaitForSeconds(0.7f);

        Roost.Util.InstantiatePrefab(GameManager.Instance.GameplayDatabase.FXDatabase.DustSpike, transform.position, Quaternion.Euler(-90, 0, 0));
        GameManager.Instance.PlayerCamera.Shake(transform.position, GameManager.Instance.GameplayDatabase.CameraShakeDefinitionDatabase.DefaultSmall);
        FXManager.Instance.LandDust(transform);

        yield return new WaitForSeconds(1.5f);

        // The spawn clip's weight is faded to 0 over 0.15 seconds before Cancel is called.
        Animation.Blend(m_UrsaAnimations.Spawn.name, 0, 0.15f);

        Cancel();
    }

    private IEnumerator GroundPound()
    {
        SetAttack();
        // m_followLock is held for the first 0.7 seconds of the wind-up and released 0.1 seconds
        // before the smash lands.
        m_followLock = true;
        StopAndCrossFadeAnimation(m_UrsaAnimations.Smash, 0.15f);
        m_characterFX.StartGlowLoop(Color.white, 10);
        m_hitState = HitState.Blocking;
        m_characterFX.LightGruntSound(1);

        yield return new WaitForSeconds(0.7f);

        m_followLock = false;

        yield return new WaitForSeconds(0.1f);

        Instantiate(m_groundSmash, transform.position, m_groundSmash.rotation);
        GameManager.Instance.PlayerCamera.Shake(transform.position, GameManager.Instance.GameplayDatabase.CameraShakeDefinitionDatabase.DefaultLarge);
        m_characterFX.StopGlowLoop();
        m_hitState = HitState.None;
        // The pillars run as their own coroutine, so the pound's 0.5 second recovery and Cancel go
        // ahead while pillars still spawn, which takes 0.75 seconds for five.
        StartCoroutine(StartGroundPillars());

        yield return new WaitForSeconds(0.5f);
        Cancel();
    }

    private IEnumerator StartGroundPillars()
    {
        // Position and facing are captured once, so every pillar lands on the original line even
        // if the character later moves or turns; they sit one unit below its pivot.
        Vector3 pillarPosition = transform.position;
        Vector3 forwardDirection = transform.forward;
        pillarPosition.y -= 1;

        for (var i = 1; i < m_totalSmashPillars; i++)
        {
            // Note: Essentially cosmetic
            GameManager.Instance.PlayerCamera.Shake(transform.position, GameManager.Instance.GameplayDatabase.CameraShakeDefinitionDatabase.DefaultSmall);

            // With i from 1 to 5, pillars land 3.5, 7, 10.5, 14 and 17.5 units ahead.
            Vector3 newPillarPosition = pillarPosition + forwardDirection * (3.5f * i);
            Projectile newGroundPillar = Instantiate(m_groundPillar, newPillarPosition, m_groundPillar.transform.rotation);

            newGroundPillar.SetOwner(this);

            yield return new WaitForSeconds(0.15f);
        }
    }

    private IEnumerator Swipe()
    {
        SetAttack();
        m_characterFX.StartGlowLoop(Color.white, 10);
        m_hitState = HitState.Blocking;
        StopAndCrossFadeAnimation(m_UrsaAnimations.Swipe, 0.15f);
        m_characterFX.LightGruntSound(2, 0.1f);

        yield return new WaitForSeconds(0.45f);

        // The forward push starts at the 0.45 second hit moment and is stopped 0.15 seconds later,
        // so the lunge spans only that window.
        Push(PushState.Forward, 10);

        FXManager.Instance.LandDust(transform);
        CreateSwipe(m_baseEffects.SwipeEffects[0], GetBodyPoint(BodyPoint.Center), Quaternion.Euler(0, 340, 20));
        CheckHit(m_UrsaAttacks.SwipeHit);

        m_characterFX.StopGlowLoop();
        m_hitState = HitState.None;

        yield return new WaitForSeconds(0.15f);

        StopPush();

        yield return new WaitForSeconds(0.8f);

        Cancel();
    }

    private IEnumerator Roar()
    {
        SetAttack();
        StopAndCrossFadeAnimation(m_UrsaAnimations.Roar, 0.15f);
        m_hitState = HitState.Blocking;
        m_characterFX.StartGlowLoop(Color.white, 10);

        yield return new WaitForSeconds(1f);

        FXManager.Instance.SpawnEffect(m_roarEffect, transform.position, transform.rotation);
        GameManager.Instance.PlayerCamera.Shake(transform.position, GameManager.Instance.GameplayDatabase.CameraShakeDefinitionDatabase.DefaultMedium);
        // The roar's hit is checked once, at one second, while blocking and glow stay on for
        // another half second.
        CheckHit(m_UrsaAttacks.RoarHit);

        yield return new WaitForSeconds(0.5f);

        m_hitState = HitState.None;
        m_characterFX.StopGlowLoop();

        yield return new WaitForSeconds(0.3f);

        Cancel();
    }
}
