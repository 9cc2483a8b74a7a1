/*
 * Holds a character's health, shield and special values, and applies damage to them on the owning
 * client. CalculateDamage is the entry point from BaseEntity. It zeroes damage in god mode,
 * reduces non-piercing hits by the armour percentage, and lets the shield absorb the hit. It then
 * applies whatever health damage the shield returns and reports whether health is now zero. Each
 * shield hit restarts a recharge coroutine held by a CoroutineKeeper, which waits, refills the
 * shield over time and raises begin and complete events. Only current and max health are
 * synchronized through Photon.
 */
using Roost;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CharacterStats : EntityComponent<BaseEntity>
{
    #region Fields
    [System.Serializable]
    public class Stats
    {
        public string charName = string.Empty;

        public int curSpecial = 4;
        public int maxSpecial = 4;

        public int curHealth = 250;
        public int maxHealth = 250;

        public int currentShield;
        public float ShieldDepletedTimeSeconds = 5;
        public float ShieldRechargeTimeSeconds = 2;
        public int maxShield;
        public float ShieldBarWidth = 2000;

        public bool isDamagedByNonArmorPiercingAttacks = true;
        /// <summary>
        /// Fraction removed from non-piercing hits, so 0.25 turns 100 damage into 75.
        /// </summary>
        [Range(0, 1)]
        public float armorDamageReductionPercentage;
        public int hitsPerSpecialAward = 12;
        public int specialPerAward = 1;

        public float bonusSpecialOnKillChance;

        public int hitchainResilaince;
        public bool hasSecondWind;
        public float secondWindCooldownSeconds = 30;
        public float secondWindSpecialPercentage;
        public float TotalReviveTimeSeconds = 3;
    }

    [SerializeField]
    public Stats m_stats = new Stats();

    [SerializeField]
    private float m_healthBarWidth = 3f;
    public float BarWidth
    {
        get { return m_healthBarWidth; }
    }

    #region Special Stats
    public int CurrentSpecial
    {
        get { return m_stats.curSpecial; }
    }
    public int MaxSpecial
    {
        get { return m_stats.maxSpecial; }
    }
    #endregion
    #region Health Stats
    public float HealthPercentage
    {
        get
        {
            // Float division: curHealth 125 of maxHealth 250 gives 0.5.
            return m_stats.curHealth * 1.0f / (m_stats.maxHealth * 1.0f);
        }
    }
    public float MaxHealth
    {
        get { return m_stats.maxHealth; }
    }
    #endregion
    #region Shield Stats
    public float ShieldPercentage
    {
        get
        {
            return m_stats.currentShield * 1.0f / (m_stats.maxShield * 1.0f);
        }
    }
    public bool ShieldDepeleted
    {
        // True only at exactly zero. ShieldAbsorbDamage clamps the shield, so it never goes below
        // zero.
        get { return this.m_stats.currentShield == 0; }
    }
    /// <summary>
    /// Runs the recharge coroutine. It is stopped and restarted on every shield hit or max change,
    /// and released in OnDestroy.
    /// </summary>
    private Roost.CoroutineKeeper m_shieldRechargeCoroutineKeeper;
    public bool ShieldRecharging
    {
        get;
        private set;
    }
    #endregion
    #endregion

    #region Events
    public delegate void StatEventDelegate();
    public event StatEventDelegate event_shieldDepeleted;
    public event StatEventDelegate event_shieldRechargeBegin;
    public event StatEventDelegate event_shieldRechargeComplete;
    #endregion

    #region Mono Methods
    protected override void Awake()
    {
        base.Awake();
        this.ShieldRecharging = false;
        this.m_shieldRechargeCoroutineKeeper =
            CoroutineKeeper.Create();
    }
    #endregion

    #region Respawn
    /// <summary>
    /// Owner-only reset to full health and shield. Special is set to half its max by integer
    /// division, so a max of 5 gives 2.
    /// </summary>
    public void SetRespawnStats()
    {
        if (this.m_base.IsControlledLocally)
        {
            this.m_stats.curHealth = this.m_stats.maxHealth;
            this.m_stats.currentShield = this.m_stats.maxShield;
            this.m_stats.curSpecial = this.m_stats.maxSpecial / 2;
        }
    }
    #endregion

    #region Damage Calculations
    public bool CalculateDamage(int damage, HitInfo hitInfo)
    {
        // Non-owners return false, so only the owner can report a death.
        if (this.photonView.isMine)
        {
            if (GlobalSettings.GodMode &&
                GameManager.Instance.LocalPlayer == this.m_base)
            {
                damage = 0;
            }

            if (!hitInfo.isArmorPiercing)
            {
                // The reduced value is truncated: 99 damage at 0.25 becomes 74.25, stored as 74.
                damage = (int)(damage * 1f - this.m_stats.armorDamageReductionPercentage * damage);
            }

            // The shield returns the damage left for health. With no shield, or on a copy this
            // client does not control, the damage comes back unchanged.
            damage = ShieldAbsorbDamage(damage, hitInfo);
            if (damage > 0)
            {
                DamageHealth(damage);
            }

            // Death means health is exactly zero. DamageHealth's clamp reaches zero for any damage
            // at least equal to current health.
            return this.m_stats.curHealth == 0;
        }
        return false;
    }
    #endregion
    #region Misc.

    public void AddSpecial(int amount)
    {
        if (this.photonView.isMine)
        {
            // For the local player in infinite-special mode, negative amounts become zero, so
            // special never drops.
            if (GlobalSettings.InfiniteSpecial &&
                GameManager.Instance.LocalPlayer == this.m_base)
            {
                amount = Mathf.Clamp(amount, 0, int.MaxValue);
            }
            this.m_stats.curSpecial = Mathf.Clamp(this.m_stats.curSpecial +
                amount, 0, this.m_stats.maxSpecial);
        }
    }

    public void AddMaxSpecial(int amount)
    {
        // Raising the maximum also grants the same amount, through the owner-only AddSpecial.
        this.m_stats.maxSpecial += amount;
        AddSpecial(amount);
    }

    public void AddHealth(int amount)
    {
        if (photonView.isMine)
        {
            this.m_stats.curHealth = Mathf.Clamp(
                this.m_stats.curHealth + amount, 0, this.m_stats.maxHealth);
        }
    }

    public void AddMaxHealth(int amount)
    {
        this.m_stats.maxHealth += amount;
        AddHealth(amount);
    }
    public void SetMaxShield(int maxShield)
    {
        this.m_stats.maxShield = maxShield;
        // Restarting the recharge fills the new maximum after the usual delay.
        this.m_shieldRechargeCoroutineKeeper.StopAllCoroutines();
        this.m_shieldRechargeCoroutineKeeper.StartCoroutine(RechargeShield());
    }
    /// <summary>
    /// Absorbs damage, does additional damage to the player if the shield is
    /// depleted
    /// </summary>
    /// <param name="amount"></param>
    /// <returns>The leftover damage</returns>
    private int ShieldAbsorbDamage(int amount, HitInfo hitInfo)
    {
        if (this.m_base.IsControlledLocally && this.m_stats.maxShield > 0)
        {
            // The shield state is captured before the hit, because the health damage depends on
            // it.
            bool shieldFullHealth =
                this.m_stats.maxShield == this.m_stats.currentShield,
                shieldBrokenHealth = this.m_stats.currentShield > 0 &&
                this.m_stats.currentShield < this.m_stats.maxShield,
                shieldNoHealth = this.m_stats.currentShield == 0;

            // The whole hit goes to the shield. Any amount beyond zero is discarded rather than
            // carried to health.
            this.m_stats.currentShield =
                Mathf.Clamp(this.m_stats.currentShield - amount, 0,
                    this.m_stats.maxShield);
            amount = 0;

            // Once the shield is empty, health damage comes from the hit's fixed values, chosen by
            // the shield state before the hit. The cases are a full shield broken in one hit, a
            // partly damaged shield, or a shield already empty. For example, a hit on an empty
            // shield uses NoShieldHealthDamage.
            if (this.m_stats.currentShield == 0)
            {
                // The depleted event fires only when this hit took the shield to zero.
                if (!shieldNoHealth && event_shieldDepeleted != null)
                {
                    event_shieldDepeleted();
                }

                if (shieldFullHealth) {
                    amount = hitInfo.FullShieldHealthDamage;
                } else if(shieldBrokenHealth) {
                    amount = hitInfo.PartialShieldHealthDamage;
                } else {
                    amount = hitInfo.NoShieldHealthDamage;
                }
            }
            // Every absorbed hit restarts the delay before the shield recharges.
            this.m_shieldRechargeCoroutineKeeper.StopAllCoroutines();
            this.m_shieldRechargeCoroutineKeeper.StartCoroutine(RechargeShield());
            return amount;
        }
        return amount;
    }

    /// <summary>
    /// Removes HP from the player
    /// </summary>
    /// <param name="amount"></param>
    private void DamageHealth(int amount)
    {
        if (this.photonView.isMine)
        {
            // Clamped at zero so that CalculateDamage's equality test detects death.
            this.m_stats.curHealth = Mathf.Clamp(this.m_stats.curHealth - amount, 0, this.m_stats.maxHealth);
        }
    }
    #endregion

    #region Serialization
    public void OnPhotonSerializeView(
        PhotonStream stream,
        PhotonMessageInfo info)
    {
        // Both sides must keep the same order, current health then max health. Shield and special
        // are not sent.
        if (stream.isWriting)
        {
            stream.SendNext(this.m_stats.curHealth);
            stream.SendNext(this.m_stats.maxHealth);
        }
        else
        {
            this.m_stats.curHealth = (int)stream.ReceiveNext();
            this.m_stats.maxHealth = (int)stream.ReceiveNext();
        }
    }
    #endregion
    #region Shield Effects
    /// <summary>
    /// Waits ShieldDepletedTimeSeconds, then fills from the current shield to max over a time
    /// scaled by the missing fraction. With a 2 s recharge time and the shield at 25%, the fill
    /// takes 1.5 s.
    /// </summary>
    private IEnumerator RechargeShield()
    {
        // Make sure we can recharge again;
        this.ShieldRecharging = false;
        // Start when we are able to recharge
        yield return new WaitForSeconds(m_stats.ShieldDepletedTimeSeconds);
        if (event_shieldRechargeBegin != null)
        {
            this.event_shieldRechargeBegin();
        }

        this.ShieldRecharging = true;

        // This still handles the partial case properly because the timer
        // is scaled by the missing shield.
        Timer rechargeTimer = new Timer(
            m_stats.ShieldRechargeTimeSeconds *
            (1.0f - ShieldPercentage));
        int baseShield = this.m_stats.currentShield;
        while (!rechargeTimer.HasElapsed)
        {
            // Interpolates by Progress01 and truncates to int. After the timer ends, the shield is
            // set exactly to max.
            this.m_stats.currentShield = baseShield + (int)((m_stats.maxShield - baseShield) *
                (rechargeTimer.Progress01));
            yield return new WaitForEndOfFrame();
        }

        this.m_stats.currentShield = this.m_stats.maxShield;

        if (event_shieldRechargeComplete != null)
        {
            this.event_shieldRechargeComplete();
        }
        this.ShieldRecharging = false;
    }
    private void OnDestroy()
    {
        // Releases the keeper created in Awake.
        this.m_shieldRechargeCoroutineKeeper.Release();
    }
    #endregion
}
