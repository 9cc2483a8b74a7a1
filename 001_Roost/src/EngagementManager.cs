/*
 * Coordinates server-side AI combat by grouping hostile AIs into engagements, one per target
 * entity, plus a permanent one per player. New or released AIs pass through ReleaseAI, which drops
 * dead ones, engages an aggro target at once or idles the AI with callbacks back to EnemySpotted
 * or ReleaseAI. EnemySpotted finds or creates the victim's engagement and hands the AI to it,
 * where it joins a melee or ranged group. Each Update lets every engagement launch one attack per
 * group when its timer elapses, then discards engagements left without aggressors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Roost;
using UnityEngine;
using Debug = Roost.Debug;

public class EngagementManager
{
    /// <summary>
    /// Tracks the AIs attacking one target; each aggressor is in m_allAggressors and in exactly one
    /// of the melee or ranged sets, since AddAggressor adds to one of them and RemoveAggressor
    /// clears all three.
    /// </summary>
    public class EntityEngagement
    {
        public HashSet<RWBYAI> m_allAggressors = new HashSet<RWBYAI>();
        public HashSet<RWBYAI> m_meleeAggressors = new HashSet<RWBYAI>();
        public HashSet<RWBYAI> m_rangedAggressors = new HashSet<RWBYAI>();

        private Timer m_meleeAttackTimer = new Timer(0);
        private Timer m_rangedAttackTimer = new Timer(0);

        private const int m_minimumMeleeScore = 10;
        private const int m_minimumFarSize = 10;

        private readonly EngagementManager m_engagementManager;

        public bool ValidTarget => Target != null && !Target.IsDead;

        public BaseEntity Target { get; protected set; }

        public EntityEngagement(BaseEntity entity, EngagementManager engagementManager)
        {
            Debug.Assert(engagementManager != null);
            m_engagementManager = engagementManager;
            Target = entity;
        }

        public virtual bool ShouldCleanUp()
        {
            return m_allAggressors.Count == 0;
        }

        public virtual void Update()
        {
            if (ValidTarget)
            {
                var engagementData = GameManager.Instance.GameplayDatabase.EngagementData;

                // The delay before the group's next attack comes from the curve evaluated at the
                // group's summed score; ClampForever makes scores outside the curve's keys return
                // the first or last key value.
                AttackWithGroup(ref m_meleeAttackTimer, m_meleeAggressors, () =>
                {
	                engagementData.MeleeHitCurve.preWrapMode = WrapMode.ClampForever;
	                engagementData.MeleeHitCurve.postWrapMode = WrapMode.ClampForever;
	                return engagementData.MeleeHitCurve.Evaluate(GetMeleeScore());
                });

                AttackWithGroup(ref m_rangedAttackTimer, m_rangedAggressors, () =>
                {
	                engagementData.RangedHitCurve.preWrapMode = WrapMode.ClampForever;
	                engagementData.RangedHitCurve.postWrapMode = WrapMode.ClampForever;
	                return engagementData.RangedHitCurve.Evaluate(GetRangedScore());
                });
            }
        }

        /// <summary>
        /// Takes the timer by ref so the new Timer replaces the caller's field; without ref the
        /// reassignment would only change the parameter.
        /// </summary>
        private void AttackWithGroup(ref Timer timer, HashSet<RWBYAI> aggressors, Func<float> getNewTime)
        {
            if (timer.HasElapsed)
            {
                // Among aggressors able to attack, the one with the earliest LastAttackTime goes
                // next, spreading attacks across the group; if none can attack, the timer stays
                // elapsed and is retried next Update.
                var aiToAttack = aggressors.Where(ai => ai.CanAttack()).OrderBy(ai => ai.Engagement.LastAttackTime).FirstOrDefault();

                if (aiToAttack != null)
                {
                    aiToAttack.Attack(Target);
                    timer = new Timer(getNewTime());
                }
            }
        }

        public void AddAggressor(RWBYAI ai)
        {
            // Scores are taken before the AI joins, so they describe only the aggressors already
            // present.
            var meleeScore = GetMeleeScore();
            var rangedScore = GetRangedScore();

            m_allAggressors.Add(ai);

            // If the enemy is already inside the minimum ranged distance to the target, switch directly to melee combat.
            if (ai.InsideMinimumRangedDistance(Target))
            {
           	    ai.SwitchState(new RWBYAI.MeleeCombatState(ai, RemoveAggressor, Target, OnEnemyLost));
                m_meleeAggressors.Add(ai);
            }
            else if (ai.MeleeScore >= ai.RangedScore)
            {
	            // Melee fills first while its total is below the minimum or under the ranged
	            // total; for example melee 12 and ranged 5 sends this AI to ranged, while melee 4
	            // keeps it in melee.
	            if (meleeScore < m_minimumMeleeScore || rangedScore > meleeScore)
	            {
	                ai.SwitchState(new RWBYAI.MeleeCombatState(ai, RemoveAggressor, Target, OnEnemyLost));
	                m_meleeAggressors.Add(ai);
	            }
	            else
	            {
	                ai.SwitchState(new RWBYAI.RangedCombatState(ai, RemoveAggressor, Target, OnEnemyLost));
	                m_rangedAggressors.Add(ai);
	            }
            }
            else if (rangedScore < m_minimumMeleeScore || meleeScore > rangedScore)
            {
	            ai.SwitchState(new RWBYAI.RangedCombatState(ai, RemoveAggressor, Target, OnEnemyLost));
	            m_rangedAggressors.Add(ai);
            }
            else
            {
	            ai.SwitchState(new RWBYAI.MeleeCombatState(ai, RemoveAggressor, Target, OnEnemyLost));
	            m_meleeAggressors.Add(ai);
            }
        }

        private void OnEnemyLost(RWBYAI ai)
        {
            RemoveAggressor(ai);
        }

        private void RemoveAggressor(RWBYAI ai)
        {
            Debug.Assert(ai != null);
            Debug.Assert(m_allAggressors.Contains(ai));

            m_allAggressors.Remove(ai);
            m_meleeAggressors.Remove(ai);
            m_rangedAggressors.Remove(ai);

            m_engagementManager.ReleaseAI(ai);
        }

        private float GetMeleeScore()
        {
            return m_meleeAggressors.Sum(ai => ai.MeleeScore);
        }

        private float GetRangedScore()
        {
            return m_rangedAggressors.Sum(ai => ai.RangedScore);
        }
    }

    public class PlayerEngagement : EntityEngagement
    {
        private readonly PlayerData m_playerData;

        /// <summary>
        /// Starts with a null target, which Update fills in once the player has a valid character.
        /// </summary>
        public PlayerEngagement(PlayerData playerData, EngagementManager engagementManager) : base(null, engagementManager)
        {
            Debug.Assert(playerData != null);
            m_playerData = playerData;
        }

        public override bool ShouldCleanUp()
        {
            // Keep alive
            return false;
        }

        public override void Update()
        {
            // Target is resolved only while null, so a dead character stays the target and base
            // Update simply skips attacks.
            if (Target == null && m_playerData.ValidPlayer)
            {
                Target = m_playerData.GetPlayerCharacter();
            }

            base.Update();
        }
    }

    private List<EntityEngagement> m_engagements = new List<EntityEngagement>();
    /// <summary>
    /// m_enemies holds every AI the manager tracks until ReleaseAI finds it dead;
    /// m_unallocatedEnemies holds those not currently assigned to an engagement.
    /// </summary>
    private HashSet<RWBYAI> m_enemies = new HashSet<RWBYAI>();
    private HashSet<RWBYAI> m_unallocatedEnemies = new HashSet<RWBYAI>();

    public EngagementManager()
    {
        Debug.Assert(ConnectionManager.Instance.IsServer);

        // Create an engagement for each player
        foreach (PlayerData playerData in GameManager.Instance.GameData.Players)
        {
            Debug.Assert(playerData != null);
            m_engagements.Add(new PlayerEngagement(playerData, this));
        }
    }

    public void OnAICreated(RWBYAI enemy)
    {
        Debug.Assert(enemy != null);

        m_enemies.Add(enemy);

        ReleaseAI(enemy);
    }

    private void ReleaseAI(RWBYAI ai)
    {
        Debug.Assert(ai != null);
        Debug.Assert(m_enemies.Contains(ai));
        Debug.Assert(!m_unallocatedEnemies.Contains(ai));

        BaseEntity baseEntity = ai.GetComponent<BaseEntity>();
        Debug.Assert(baseEntity != null);

        if (baseEntity.IsDead)
        {
            // Shouldn't be managing this AI any more
            m_enemies.Remove(ai);
        }
        else
        {
            // Added before EnemySpotted, which asserts the AI is unallocated and then removes it.
            m_unallocatedEnemies.Add(ai);

            // Check for an aggro target - if there is one, engage it immediately
            BaseEntity aggroTarget = ai.GetAggroTarget();

            if (aggroTarget != null)
            {
                EnemySpotted(ai, aggroTarget);
            }
            else
            {
                // The idle state gets ReleaseAI and EnemySpotted, so it can hand the AI back here
                // or start an engagement when it sees a target.
                ai.SwitchState(new RWBYAI.IdleState(ai, ReleaseAI, EnemySpotted));
            }
        }
    }

    public void Update()
    {
        foreach (var engagement in m_engagements)
	    {
            Debug.Assert(engagement != null);

            engagement.Update();
	    }

        // Cleanup runs after the loop, since removing from the list while enumerating it would
        // throw.
        m_engagements.RemoveAll(engagement => engagement.ShouldCleanUp());
    }

    private void EnemySpotted(RWBYAI ai, BaseEntity victim)
    {
        Debug.Assert(ai != null);
        Debug.Assert(victim != null);
        Debug.Assert(m_enemies.Contains(ai));
        Debug.Assert(m_unallocatedEnemies.Contains(ai));

        // Engagements whose target is null or dead are never matched, so such a victim gets a
        // fresh engagement.
        var existingEngagement = m_engagements.FirstOrDefault(element => element.ValidTarget && element.Target == victim);

        if (existingEngagement == null)
        {
            // Create a new engagement
            existingEngagement = new EntityEngagement(victim, this);
            m_engagements.Add(existingEngagement);
        }

        // Attack the entity
        m_unallocatedEnemies.Remove(ai);
        existingEngagement.AddAggressor(ai);
    }
}
