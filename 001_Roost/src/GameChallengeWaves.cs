/*
 * Runs a challenge as a sequence of waves on a coroutine. Each wave resets enemy tracking, fires
 * its start trigger and snapshots player scores. It then activates its encounters and waits until
 * every non-null one reports complete, before giving awards and firing its completion trigger. A
 * fixed delay separates waves, and after the last one the action and the mode's challenge are
 * completed. Update publishes the wave number and remaining enemies, and the award hooks are
 * virtual so subclasses can extend them.
 */
using Roost;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Debug = Roost.Debug;

public class GameChallengeWaves : GameChallenge
{
    private readonly WaveChallengeAction m_waveChallengeAction;

    private int m_currentWave = 0;
    private int m_totalEnemiesInWave = 0;
    private int m_enemiesDefeatedInWave = 0;
    /// <summary>
    /// Score snapshot for each player taken at wave start; its keys also decide who is considered
    /// for MVP.
    /// </summary>
    private Dictionary<PlayerData, int> m_scoreAtWaveStart = new Dictionary<PlayerData, int>();
    /// <summary>
    /// The spawned handlers added for the current wave, removed when the next wave starts.
    /// </summary>
    private List<KeyValuePair<Spawner, System.Action<BaseEntity>>> m_spawnedHandlers = new List<KeyValuePair<Spawner, System.Action<BaseEntity>>>();


    public GameChallengeWaves(GameMode gameMode, WaveChallengeAction waveChallengeAction)
        : base(gameMode, waveChallengeAction)
    {
        Debug.Assert(waveChallengeAction != null);
        m_waveChallengeAction = waveChallengeAction;
    }


    public override void StartChallenge()
    {
        m_coroutineKeeper.StartCoroutine(WaitForWaves());
    }


    public override void CleanUp()
    {
        Data.WaveInfo = string.Empty;
        Data.EnemyCount = string.Empty;
        base.CleanUp();
    }

    public override void Update()
    {
        Debug.Assert(ConnectionManager.Instance.IsServer);
        GameData gameData = GameManager.Instance.GameData;
        Debug.Assert(gameData != null);
        // The wave number is shown one-based: m_currentWave 0 with 3 waves reads "Wave 1 of 3".
        gameData.WaveInfo = string.Format("Wave {0} of {1}", 
            m_currentWave + 1, m_waveChallengeAction.Waves.Length);
        // The total counts one enemy per active spawner, while every spawned entity's death adds
        // one kill.
        gameData.EnemyCount = string.Format("Enemies: {0}",
            m_totalEnemiesInWave - m_enemiesDefeatedInWave);
    }

    private IEnumerator WaitForWaves()
    {
        foreach (WaveDefinition waveDefinition in m_waveChallengeAction.Waves)
        {
            Debug.Assert(waveDefinition != null);

            // Tracking hooks are set before the encounters activate, so any spawn raised during
            // Activate is counted.
            OnWaveStarted(waveDefinition.Encounters);

            if (waveDefinition.OnWaveStarted != null)
            {
                waveDefinition.OnWaveStarted.Activate(null);
            }
            // Scores are snapshotted after the start trigger and before the encounters activate.
            ResetWaveAwardTracking();

            foreach (Encounter encounter in waveDefinition.Encounters)
            {
                if (encounter != null)
                {
                    encounter.Activate(null);
                }
            }

            // As in the loop above, null encounters are skipped.
            while (waveDefinition.Encounters.Any(encounter => encounter != null && !encounter.IsComplete()))
            {
                yield return new WaitForEndOfFrame();
            }
            // Awards are given once all encounters are complete and before the wave's completion
            // trigger fires.
            GiveWaveAwards();
            if (waveDefinition.OnWaveComplete != null)
            {
                waveDefinition.OnWaveComplete.Activate(null);
            }

            // No delay after the last wave; this compares the wave's index, so a repeated
            // definition keeps its delay.
            if (m_currentWave != m_waveChallengeAction.Waves.Length - 1)
            {
                yield return new WaitForSeconds(m_waveChallengeAction.TimeBetweenWavesSeconds);
            }
            // The wave index advances only after the delay, so the display keeps showing the
            // finished wave during the pause.
            ++m_currentWave;
        }

        m_waveChallengeAction.Complete();
        GameManager.Instance.Mode.CompleteGameChallenge();
    }

    private void OnWaveStarted(IEnumerable<Encounter> encounters)
    {
        m_totalEnemiesInWave = 0;
        m_enemiesDefeatedInWave = 0;
        foreach (KeyValuePair<Spawner, System.Action<BaseEntity>> handler in m_spawnedHandlers)
        {
            // Removing last wave's handlers stops those spawners from attaching kill listeners.
            // Kill listeners already attached to spawned entities are not removed here.
            handler.Key.event_EntitySpawned -= handler.Value;
        }
        m_spawnedHandlers.Clear();
        foreach (Encounter encounter in encounters.Where(item => item != null))
        {
            Debug.Assert(encounter != null);
            foreach (Spawner spawner in encounter.GetActiveSpawners().Where(item => item != null))
            {
                Debug.Assert(spawner != null);
                // Each active spawner adds one expected enemy, however many entities it spawns.
                m_totalEnemiesInWave++;
                System.Action<BaseEntity> onSpawned = delegate(BaseEntity spawnedEntity)
                {
                    // A kill listener is added to every entity this spawner spawns, and each death
                    // increments the current wave's kill count.
                    spawnedEntity.event_OnKilled += delegate(BaseEntity victim, BaseEntity attacker, HitInfo hitInfo) 
                    {
                        m_enemiesDefeatedInWave++; 
                    };
                };
                spawner.event_EntitySpawned += onSpawned;
                m_spawnedHandlers.Add(new KeyValuePair<Spawner, System.Action<BaseEntity>>(spawner, onSpawned));
            }
        }
    }


    protected virtual void ResetWaveAwardTracking()
    {
        m_scoreAtWaveStart.Clear();
        foreach (PlayerData playerData in GameManager.Instance.GameData.ValidPlayers)
        {
            // Only players valid at wave start get a snapshot, so anyone joining mid-wave is not
            // considered for MVP.
            m_scoreAtWaveStart[playerData] = playerData.Transient.Score;
        }
    }

    protected virtual void GiveWaveAwards()
    {
        // complete bonus is given to all player
        if (m_waveChallengeAction.Award_WaveComplete != null)
        {
            GameManager.Instance.ApplyAwardAll(m_waveChallengeAction.Award_WaveComplete, null);
        }

        // MVP bonus is given to one or many players that got the highest score, needs more than one player
        if (m_waveChallengeAction.Award_WaveMVP != null && m_scoreAtWaveStart.Count > 1)
        {
            List<PlayerData> mvps = new List<PlayerData>();
            int mvpScore = 0;
            foreach (PlayerData player in m_scoreAtWaveStart.Keys)
            {
                // Players who have become invalid since the snapshot are skipped.
                if (!player.ValidPlayer)
                {
                    continue;
                }

                int scoreDiff = (player.Transient.Score - m_scoreAtWaveStart[player]);
                if (scoreDiff > mvpScore)
                {
                    mvpScore = scoreDiff;
                    mvps.Clear();
                    mvps.Add(player);
                }
                else if (scoreDiff == mvpScore && mvpScore > 0)
                {
                    mvps.Add(player);
                }
            }

            foreach (PlayerData player in mvps)
            {
                GameManager.Instance.ApplyAward(player, m_waveChallengeAction.Award_WaveMVP, true);
            }
        }
    }
}
