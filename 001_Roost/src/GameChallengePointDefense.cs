/*
 * Wave challenge that also requires defending a generator and a set of substations spawned at
 * construction. Each point gets a PointStatusData that throttles its under-attack alert and
 * records a health baseline. The generator's death causes Defeat, while substation deaths and
 * low-health crossings only show messages. Update adds the generator's health and label to the
 * shared data after the wave text. The award hooks add a flawless-wave award when the generator's
 * health did not drop over the wave.
 */
using Roost;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Debug = Roost.Debug;


public class GameChallengePointDefense : GameChallengeWaves
{
    /// <summary>
    /// Tracks one defended entity. OnDamaged shows its alert at most once per
    /// PointDamageAlertIntervalSeconds, and PercentDamageInflictedThisWave is the health percentage
    /// lost since OnWaveEnd last took a baseline.
    /// </summary>
    public class PointStatusData
    {
        private readonly BaseEntity m_point;
        private readonly AlertMessage m_alertMessage;

        private float m_healthPercentageAtWaveStart;
        /// <summary>
        /// Because this starts at 0, damage taken before Time.time reaches 15 seconds shows no
        /// alert.
        /// </summary>
        private float m_lastDamageAlertTime;


        public PointStatusData(BaseEntity point, AlertMessage alertMessage)
        {
            Debug.Assert(point != null);
            Debug.Assert(alertMessage != null);
            m_point = point;
            m_alertMessage = alertMessage;
            m_point.event_OnDamageReceived += OnDamaged;
            // Calling OnWaveEnd here makes the starting health the first baseline.
            OnWaveEnd();
        }


        public float PercentDamageInflictedThisWave
        {
            get
            {
                Debug.Assert(m_point != null);
                // For example, a baseline of 0.9 and current health of 0.6 give 0.3; healing above
                // the baseline makes the result negative.
                return m_healthPercentageAtWaveStart - m_point.Stats.HealthPercentage;
            }
        }


        private void OnDamaged(BaseEntity victim, BaseEntity attacker, HitInfo hitInfo)
        {
            Debug.Assert(victim == m_point);
            if (Time.time - m_lastDamageAlertTime >= PointDamageAlertIntervalSeconds)
            {
                m_lastDamageAlertTime = Time.time;
                GameManager.Instance.ShowTopAlertMessage(m_alertMessage);
            }
        }


        public void OnWaveEnd()
        {
            Debug.Assert(m_point != null);
            m_healthPercentageAtWaveStart = m_point.Stats.HealthPercentage;
        }
    }


    private const float PointDamageAlertIntervalSeconds = 15.0f;
    private readonly PointDefenseChallengeAction m_pointDefenseChallengeAction;

    private Prop m_generator;
    private List<BaseEntity> m_substations = new List<BaseEntity>();
    private Dictionary<BaseEntity, PointStatusData> m_pointStatuses = new Dictionary<BaseEntity, PointStatusData>();
    private int m_startWavePointHealth;


    public GameChallengePointDefense(GameMode gameMode, PointDefenseChallengeAction pointDefenseChallengeAction)
        : base(gameMode, pointDefenseChallengeAction)
    {
        Debug.Assert(pointDefenseChallengeAction != null);
        m_pointDefenseChallengeAction = pointDefenseChallengeAction;
        m_coroutineKeeper = CoroutineKeeper.Create();

        m_generator = Util.NetworkInstantiatePrefabOnSpawnPoint<Prop>(m_pointDefenseChallengeAction.PrimaryPointEntityPrefab,
            m_pointDefenseChallengeAction.GeneratorSpawnPoint);
        m_generator.event_OnDamageReceived += OnGeneratorDamaged;
        m_generator.event_OnKilled += OnGeneratorDestroyed;
        // Statuses are keyed by entity, so each point maps to one status, and the generator and
        // substations each use their own alert message.
        m_pointStatuses[m_generator] = new PointStatusData(m_generator, m_pointDefenseChallengeAction.GeneratorUnderAttackAlert);

        foreach (Transform substationSpawnPoint in m_pointDefenseChallengeAction.SubstationSpawnPoints)
        {
            BaseEntity substation = Util.NetworkInstantiatePrefabOnSpawnPoint<Prop>(m_pointDefenseChallengeAction.SecondaryPointEntityPrefab,
                substationSpawnPoint);
            substation.event_OnDamageReceived += OnSubstationDamaged;
            substation.event_OnKilled += OnSubstationDestroyed;
            m_substations.Add(substation);
            m_pointStatuses[substation] = new PointStatusData(substation, m_pointDefenseChallengeAction.SubstationUnderAttackAlert);
        }
        // The point defense UI is switched on at construction rather than in StartChallenge.
        GameManager.Instance.GameData.ShowPointDefenseUI = true;
    }


    public override void CleanUp()
    {
        Data.ShowPointDefenseUI = false;
        base.CleanUp();
    }

    public override void Update()
    {
        // The base writes the wave and enemy text first, and then this override adds the
        // generator's health and label.
        base.Update();

        Debug.Assert(ConnectionManager.Instance.IsServer);
        GameData gameData = GameManager.Instance.GameData;
        Debug.Assert(gameData != null);
        gameData.PointHealth = m_generator.Stats.HealthPercentage;
        gameData.PointLabel = m_pointDefenseChallengeAction.PointLabel;
    }


    private void OnGeneratorDamaged(BaseEntity victim, BaseEntity attacker, HitInfo hitInfo)
    {
        Debug.Assert(victim == m_generator);
        // The handler unsubscribes itself on the first hit that leaves health below the threshold,
        // so the warning fires at most once whether or not a message is set.
        if (m_generator.Stats.HealthPercentage < m_pointDefenseChallengeAction.GeneratorLowHealthThreshold)
        {
            if (m_pointDefenseChallengeAction.GeneratorLowHealthMessage != null)
            {
                GameManager.Instance.ShowCharacterMessage(m_pointDefenseChallengeAction.GeneratorLowHealthMessage, true);
            }
            m_generator.event_OnDamageReceived -= OnGeneratorDamaged;
        }
    }

    private void OnGeneratorDestroyed(BaseEntity victim, BaseEntity attacker, HitInfo hitInfo)
    {
        Defeat();
    }


    private void OnSubstationDamaged(BaseEntity victim, BaseEntity attacker, HitInfo hitInfo)
    {
        if (victim.Stats.HealthPercentage < m_pointDefenseChallengeAction.SubstationLowHealthThreshold)
        {
            // Only this victim is unhooked, so each substation gives its own low-health warning
            // once.
            GameManager.Instance.ShowCharacterMessage(m_pointDefenseChallengeAction.SubstationLowHealthMessage, true);
            victim.event_OnDamageReceived -= OnSubstationDamaged;
        }
    }

    private void OnSubstationDestroyed(BaseEntity victim, BaseEntity attacker, HitInfo hitInfo)
    {
        // The count relies on IsDead. For example, if two of three substations report dead,
        // OneSubstationLeftMessage is shown; if all three do, AllSubstationsDestroyedMessage is
        // shown.
        int numSubstationsAlive = m_substations.Count(substation => !substation.IsDead);
        GameManager.Instance.ShowTitleMessage("SUBSTATION DESTROYED", string.Empty);
        if (numSubstationsAlive == 0)
        {
            GameManager.Instance.ShowCharacterMessage(m_pointDefenseChallengeAction.AllSubstationsDestroyedMessage, true);
        }
        else if (numSubstationsAlive == 1)
        {
            GameManager.Instance.ShowCharacterMessage(m_pointDefenseChallengeAction.OneSubstationLeftMessage, true);
        }
    }


    protected override void ResetWaveAwardTracking()
    {
        base.ResetWaveAwardTracking();
        // Raw current health is stored here, not the percentage, as the baseline for the flawless
        // check.
        m_startWavePointHealth = m_generator.Stats.m_stats.curHealth;
    }

    protected override void GiveWaveAwards()
    {
        base.GiveWaveAwards();

        if (m_pointDefenseChallengeAction.Award_FlawlessWave != null)
        {
            // Flawless means health is at least its wave-start value, so damage healed back before
            // the wave ends still qualifies.
            if (m_generator.Stats.m_stats.curHealth >= m_startWavePointHealth)
            {
                GameManager.Instance.ApplyAwardAll(m_pointDefenseChallengeAction.Award_FlawlessWave, null);
            }
        }
    }
}
