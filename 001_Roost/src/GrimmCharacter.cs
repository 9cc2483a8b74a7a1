using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Roost;

/// <summary>
/// Base class for the Grimm boss characters.
/// </summary>
public abstract class GrimmCharacter : BaseCharacter {



    [Header("Grimm Settings")]
    [SerializeField]
    private Transform m_healthBarTransform = null;

    [SerializeField]
    private ParticleSystem m_attackIndicator = null;

    [SerializeField]
    private ParticleSystem m_grimmSpawnEffect = null;

    private EnemyHealthBar m_healthBar = null;



    protected abstract IEnumerator Spawn();




#region Properties

    /// <summary>
    /// Authority follows Photon ownership of this view, so only the owning client drives this
    /// Grimm.
    /// </summary>
    public override bool IsControlledLocally {
        get {
            return photonView.isMine;
        }
    }

    public Transform HealthBarTransform {
        get {
            return m_healthBarTransform;
        }
    }

#endregion Properties




#region Unity Messages

    /// <summary>
    /// Starts the spawn sequence and creates the health bar.
    /// </summary>
    protected override void Start() {
        base.Start();

        StartCoroutine(Spawn());

        // Instantiate health bars for Grimm
        m_healthBar = Util.InstantiatePrefabAsChild<EnemyHealthBar>(WorldUI.Instance.EnemyHealthBarPrefab, WorldUI.Instance.EnemyBarTransform);
        m_healthBar.Initialize(m_healthBarTransform);
        m_healthBar.SetBarWidth(Stats.BarWidth);
    }

    /// <summary>
    /// Updates the health bar to reflect the current Grimm health.
    /// </summary>
    protected override void Update() {
        base.Update();

        if (m_healthBar != null) {
            Roost.Debug.Assert(m_healthBar.TextWidget != null);
            m_healthBar.UpdateHealth(Stats.HealthPercentage);
            // Shows raw current and maximum health, for example "350 / 1000", beside the
            // percentage fill.
            m_healthBar.TextWidget.text = string.Format("{0} / {1}", Stats.m_stats.curHealth, Stats.m_stats.maxHealth);
            m_healthBar.gameObject.SetActive(GlobalSettings.ShowUI);
            m_healthBar.TextWidget.gameObject.SetActive(GlobalSettings.ShowEnemyHealthNumbers);
        }
    }

#endregion Unity Messages




#region BaseCharacter Overrides

    // Clears all continuing actions this Grimm was undertaking
    protected override void ClearState() {
        base.ClearState();

        m_followLock = false;
        CancelFunctions();
    }

    protected override void OnDeath() {
        base.OnDeath();

        MinimapBlipTarget[] blipTargets = GetComponents<MinimapBlipTarget>();
        foreach (MinimapBlipTarget blipTarget in blipTargets) {
            blipTarget.enabled = false;
        }

        // Start the Grimm's death sequence.
        StartCoroutine(DeathSequence_Coroutine());

        // The health bar was created under the shared world UI rather than under this object, so
        // it must be destroyed explicitly; clearing the field also stops Update from touching it.
        if (m_healthBar != null) {
            Destroy(m_healthBar.gameObject);
            m_healthBar = null;
        }
    }

    /// <summary>
    /// Coroutine that contains the death sequence of the Grimm.
    /// </summary>
    private IEnumerator DeathSequence_Coroutine() {
        Cancel();
        // Yielding to end of frame lets the cancel above settle before the death state below is
        // set, so cleared actions cannot overwrite it.
        yield return new WaitForEndOfFrame();

        m_inAction = true;
        m_canLand = false;
        // Zero gravity and no landing keep the corpse where the knockback leaves it while it sits
        // on the phased layer.
        m_gravity = 0.0f;
        m_gravitySpeed = 0.0f;

        // Kick it back
        m_characterFX.DeathSound(0.7f);
        // A negative forward push sends the body backwards; a second, weaker push follows 0.05
        // seconds later to keep it drifting during the fade.
        Push(PushState.Forward, -20f);
        m_hitState = HitState.Immune;

        // Place this Grimm on the right layer to pass through walls and the ground
        gameObject.layer = GameManager.Instance.Layers.PhasedLayer;

        // Effects and animations
        FXManager.Instance.CreateEffect(Center(), transform.rotation, 8f, 0f).transform.parent = transform;
        FXManager.Instance.CreateEffect(Center(), transform.rotation, 9f, 3f);
        m_characterFX.GrimmDeath();
        StopAndCrossFadeAnimation(m_baseAnimations.Death, 0.1f);

        yield return new WaitForSeconds(0.05f);
        Push(PushState.Forward, -3f);

        yield return new WaitForSeconds(m_characterFX.GrimmDeathFadeTime);

        // Only the host removes the entity from the networked game; other clients keep it until
        // that network destroy reaches them, after the fade time has run.
        if (ConnectionManager.Instance.IsServer) {
            GameManager.Instance.NetworkDestroyEntity(this);
        }
    }



    /// <summary>
    /// Grimm only targets player characters and objective props.
    /// </summary>
    public override bool IsHostileTowards(BaseEntity baseEntity) {
        // Dead entities are never hostile targets, whatever their type.
        if (!baseEntity.IsDead) {
            if (baseEntity is PlayerCharacter) {
                return true;
            }

            if (baseEntity is Prop) {
                Prop prop = baseEntity as Prop;

                if (prop != null && prop.PropType == Prop.PropTypeEnum.Objective) {
                    return true;
                }
            }
        }

        return false;
    }

#endregion BaseCharacter Overrides




#region Methods

    /// <summary>
    /// Indicates to the player when Grimm is about to attack.
    /// </summary>
    public void IndicateAttack() {
        // The indicator spawns at the health bar anchor and is parented to this Grimm so it moves
        // with it.
        ParticleSystem attackIndicator = Instantiate(m_attackIndicator, m_healthBarTransform.position, transform.rotation);
        attackIndicator.transform.SetParent(transform);
    }

    protected void GrimmSpawnEffect() {
        Instantiate(m_grimmSpawnEffect, Center(), transform.rotation);
    }

#endregion Methods
}
