/*
 * Runs a boss fight. StartChallenge hooks the spawner's spawn event and then spawns the boss.
 * OnBossSpawned keeps the entity, listens for its death and hands it the boss action data. Update
 * copies the boss's health and name into the shared game data every frame. The kill handler
 * completes the action and the mode's challenge, and CleanUp hides the UI and unhooks both events.
 */
using Roost;


public class GameChallengeBoss : GameChallenge
{
    private readonly BossChallengeAction m_bossChallengeAction;
    private BaseEntity m_bossEntity;


    public GameChallengeBoss(GameMode gameMode, BossChallengeAction bossChallengeAction)
        : base(gameMode, bossChallengeAction)
    {
        Debug.Assert(bossChallengeAction != null);
        m_bossChallengeAction = bossChallengeAction;
    }

    public override void StartChallenge()
    {
        Debug.Assert(m_bossChallengeAction != null);
        Debug.Assert(m_bossChallengeAction.BossSpawner != null);
        // The handler is subscribed before Spawn, so a spawn event raised during the Spawn call
        // still reaches OnBossSpawned.
        m_bossChallengeAction.BossSpawner.event_EntitySpawned += OnBossSpawned;
        m_bossChallengeAction.BossSpawner.Spawn(false);
    }


    public override void CleanUp()
    {
        GameData gameData = GameManager.Instance.GameData;
        Debug.Assert(gameData != null);
        gameData.ShowBossUI = false;

        m_bossChallengeAction.BossSpawner.event_EntitySpawned -= OnBossSpawned;
        if (m_bossEntity != null)
        {
            // The kill handler is only attached once a boss has spawned, so it is removed only in
            // that case.
            m_bossEntity.event_OnKilled -= OnBossDefeated;
        }

        base.CleanUp();
    }


    public override void Update()
    {
        GameData gameData = GameManager.Instance.GameData;
        Debug.Assert(gameData != null);

        // The boss UI shows only while a boss exists and is alive. Before the spawn or after the
        // death, the health and label keep their last values and are just hidden.
        bool showBossUI = m_bossEntity != null && m_bossEntity.IsAlive;
        if (showBossUI)
        {
            gameData.BossHealth = m_bossEntity.Stats.HealthPercentage;
            gameData.BossLabel = m_bossEntity.Definition.Name;
        }
        gameData.ShowBossUI = showBossUI;
    }

    private void OnBossSpawned(BaseEntity baseEntity)
    {
        Debug.Assert(baseEntity != null);
        m_bossEntity = baseEntity;
        m_bossEntity.event_OnKilled += OnBossDefeated;

        // Only a boss that implements IActionDataTarget receives the action data; any other boss
        // runs without it.
        IActionDataTarget actionDataTarget = m_bossEntity as IActionDataTarget;
        if (actionDataTarget != null)
        {
            actionDataTarget.SetActionData(m_bossChallengeAction.BossActionData);
        }
    }

    private void OnBossDefeated(BaseEntity victim, BaseEntity attacker, HitInfo hitInfo)
    {
        m_bossChallengeAction.Complete();
        GameManager.Instance.Mode.CompleteGameChallenge();
    }
}
