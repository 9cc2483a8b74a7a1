using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Roost;
using Debug = Roost.Debug;

/// <summary>
/// Server-side application mode that runs the match: every player loads the match's level, chooses
/// a character if they have none, gets it spawned at the last checkpoint and handed to their client,
/// and enters the main state. Once all have, the level's script starts. Meanwhile the mode registers
/// enemies with the engagement manager, runs the current game challenge, records checkpoints, kills
/// and awards, and ends the match in the game-over state: a defeat restarts the level from the last
/// checkpoint, a victory goes to the campaign's next level or back to the lobby.
/// </summary>
public class GameMode : ApplicationMode
{
  private readonly HashSet<int> m_playersSentLoad = new HashSet<int>();
  private readonly HashSet<int> m_playersSentSelection = new HashSet<int>();
  private GameManager m_levelGameManager;
  private EngagementManager m_engagementManager;
  private GameChallenge m_gameChallenge;
  private bool m_matchStarted;
  private bool m_matchOver;

  public GameMode()
  {
  }

  public override void Initialize(bool hostMigration)
  {
    Debug.Assert(ConnectionManager.Instance.IsServer);

    base.Initialize(hostMigration);

    PublishGameStatus();
    LoadLevel(hostMigration);
  }

  public override void CleanUp()
  {
    CleanUpLevel();
    base.CleanUp();
  }

  public override void Update()
  {
    // The level is loaded when the server's own player has signalled it; its GameManager is then the level's.
    PlayerData localPlayer = GameData.GetPlayerDataFromPhotonPlayer(PhotonNetwork.player);
    if (m_levelGameManager == null && localPlayer != null && localPlayer.LoadedAndReady)
    {
      OnLevelLoaded();
    }

    if (m_levelGameManager == null)
    {
      return;
    }

    foreach (PlayerData playerData in GameData.ValidPlayers.ToArray())
    {
      UpdatePlayer(playerData);
    }

    if (!m_matchStarted)
    {
      if (GameData.ValidPlayers.All(playerData => playerData.GetPlayerCharacter() != null))
      {
        StartMatch();
      }
      return;
    }

    m_engagementManager.Update();

    if (m_gameChallenge != null)
    {
      m_gameChallenge.Update();
    }

    if (!m_matchOver && GameData.ValidPlayers.Any() && GameData.ValidPlayers.All(IsDefeated))
    {
      GameOver();
    }
  }

  #region Callers' Interface

  public void OnEntityCreated(BaseEntity entity)
  {
    Debug.Assert(entity != null);

    RWBYAI ai = entity.GetComponent<RWBYAI>();
    if (ai != null)
    {
      Debug.Assert(m_engagementManager != null);
      m_engagementManager.OnAICreated(ai);
    }
  }

  /// <summary>
  /// One challenge runs at a time; a new one replaces one still running.
  /// </summary>
  public void SetupGameChallenge(GameChallenge gameChallenge)
  {
    Debug.Assert(gameChallenge != null);

    EndGameChallenge();
    m_gameChallenge = gameChallenge;
  }

  /// <summary>
  /// The running challenge ends, won (its action complete) or lost; once every challenge of the
  /// level is won, so is the match.
  /// </summary>
  public void CompleteGameChallenge()
  {
    EndGameChallenge();
    if (m_matchStarted && Object.FindObjectsOfType<GameChallengeAction>().All(action => action.IsComplete()))
    {
      Victory();
    }
  }

  private void EndGameChallenge()
  {
    if (m_gameChallenge != null)
    {
      m_gameChallenge.CleanUp();
      m_gameChallenge = null;
    }
  }

  /// <summary>
  /// Players respawn here from now on, and a level stops taking new players at its cut-off checkpoint.
  /// </summary>
  public void Checkpoint(int checkpointIndex)
  {
    Debug.Assert(ConnectionManager.Instance.IsServer);

    GameData.LastCheckpoint = checkpointIndex;
    // a new host after a migration restarts from this checkpoint with the progress cached here
    ApplicationManager.Instance.CacheGameData();
    PublishGameStatus();
  }

  /// <summary>
  /// The award's points and experience go to the player, its team experience to every player; each
  /// level gained brings skill points (and a bonus at the top level) and the client's level-up.
  /// </summary>
  public void ApplyAward(PlayerData playerData, AwardDefinition awardDefinition)
  {
    Debug.Assert(playerData != null);
    Debug.Assert(awardDefinition != null);

    playerData.Transient.Score += awardDefinition.Points;
    AddExperience(playerData, awardDefinition.Experience);

    if (awardDefinition.TeamExperience > 0)
    {
      foreach (PlayerData teammate in GameData.ValidPlayers)
      {
        AddExperience(teammate, awardDefinition.TeamExperience);
      }
    }
  }

  public void GameOver()
  {
    EndMatch(RestartFromLastCheckpoint);
  }

  public void Victory()
  {
    EndMatch(GoToNextLevel);
  }

  #endregion

  #region Level and Players

  private void LoadLevel(bool hostMigration)
  {
    CleanUpLevel();
    m_matchStarted = false;
    m_matchOver = false;
    m_playersSentLoad.Clear();
    m_playersSentSelection.Clear();

    foreach (PlayerData playerData in GameData.ValidPlayers)
    {
      playerData.LoadedAndReady = false;
      playerData.CharacterPhotonViewID = -1;
      m_playersSentLoad.Add(playerData.PhotonPlayerID);
    }

    ApplicationManager.Instance.ChangeGlobalClientState<GameState_Load>(hostMigration ? new GameState_HostMigration() : new GameState_Load());
  }

  private void OnLevelLoaded()
  {
    m_levelGameManager = GameManager.Instance;
    Debug.Assert(m_levelGameManager != null);
    m_levelGameManager.event_OnEntityKilled += OnEntityKilled;
    m_engagementManager = new EngagementManager();
  }

  private void CleanUpLevel()
  {
    EndGameChallenge();
    if (m_levelGameManager != null)
    {
      m_levelGameManager.event_OnEntityKilled -= OnEntityKilled;
    }
    m_levelGameManager = null;
    m_engagementManager = null;
  }

  /// <summary>
  /// Moves one player on: a player who joined during the match loads the level, a loaded player
  /// without a character chooses one, and a chosen character is spawned and handed over.
  /// </summary>
  private void UpdatePlayer(PlayerData playerData)
  {
    PhotonPlayer photonPlayer = playerData.GetPhotonPlayer();
    if (photonPlayer == null || playerData.GetPlayerCharacter() != null)
    {
      return;
    }

    if (!playerData.LoadedAndReady)
    {
      if (m_playersSentLoad.Add(playerData.PhotonPlayerID))
      {
        ApplicationManager.Instance.ChangeIndividualClientState(photonPlayer, typeof(GameState_Load));
      }
    }
    else if (string.IsNullOrEmpty(playerData.CharacterDefinitionID))
    {
      if (m_playersSentSelection.Add(playerData.PhotonPlayerID))
      {
        ApplicationManager.Instance.ChangeIndividualClientState(photonPlayer, typeof(GameState_CharacterSelection));
      }
    }
    else
    {
      SpawnPlayerCharacter(playerData, photonPlayer);
    }
  }

  private void SpawnPlayerCharacter(PlayerData playerData, PhotonPlayer photonPlayer)
  {
    PlayableCharacterDefinition characterDefinition = GameplayDatabase.PlayableCharacters.Find(playerData.CharacterDefinitionID);
    Debug.Assert(characterDefinition != null);

    Transform spawnPoint = LevelData.GetPlayerSpawnPoint(GameData.LastCheckpoint, playerData.PlayerIndex);
    PlayerCharacter playerCharacter = m_levelGameManager.NetworkInstantiateEntity<PlayerCharacter>(characterDefinition, spawnPoint.position, spawnPoint.rotation);
    playerData.CharacterPhotonViewID = playerCharacter.photonView.viewID;

    m_levelGameManager.TransferCharacterControlToClient(photonPlayer, playerCharacter);
    ApplicationManager.Instance.ChangeIndividualClientState(photonPlayer, typeof(GameState_Main));
  }

  /// <summary>
  /// Sets up the level for the checkpoint being played and starts its script.
  /// </summary>
  private void StartMatch()
  {
    m_matchStarted = true;

    LevelData.SpawnPoints checkpoint = LevelData.GetCheckpointData(GameData.LastCheckpoint);
    foreach (GameObject disabledObject in checkpoint.DisabledObjects.Where(item => item != null))
    {
      disabledObject.SetActive(false);
    }

    foreach (GameObject levelLoadedObject in Object.FindObjectsOfType<LevelLoadedAction>().Select(action => action.gameObject).Distinct())
    {
      levelLoadedObject.SendMessage("OnGameStart", SendMessageOptions.DontRequireReceiver);
    }

    foreach (TriggeredAction action in checkpoint.TriggeredActions.Where(item => item != null))
    {
      action.Activate(null);
    }
  }

  private static bool IsDefeated(PlayerData playerData)
  {
    PlayerCharacter playerCharacter = playerData.GetPlayerCharacter();
    return playerCharacter != null && playerCharacter.IsDead;
  }

  private void OnEntityKilled(BaseEntity victim, BaseEntity attacker, HitInfo hitInfo)
  {
    PlayerCharacter victimPlayer = victim as PlayerCharacter;
    if (victimPlayer != null && victimPlayer.Data != null)
    {
      victimPlayer.Data.Transient.Deaths++;
    }

    PlayerCharacter killer = attacker as PlayerCharacter;
    if (killer != null && killer != victim && killer.Data != null)
    {
      killer.Data.Transient.Kills++;
      if (victim.Definition != null && victim.Definition.Award != null)
      {
        GameManager.Instance.ApplyAward(killer.Data, victim.Definition.Award, true);
      }
    }
  }

  private void AddExperience(PlayerData playerData, int experience)
  {
    ProgressionCurve progressionCurve = GameplayDatabase.DefaultProgressionCurve;
    int oldLevel = progressionCurve.GetLevel(playerData.Transient.Experience);
    playerData.Transient.Experience += experience;
    int newLevel = progressionCurve.GetLevel(playerData.Transient.Experience);

    if (newLevel > oldLevel)
    {
      playerData.Transient.SkillPoints += (newLevel - oldLevel) * PlayerController.SkillPointsPerLevel;
      if (newLevel == progressionCurve.MaxLevel - 1)
      {
        playerData.Transient.SkillPoints += PlayerController.MaxLevelSkillPointBonus;
        PlayableCharacterDefinition characterDefinition = GameplayDatabase.PlayableCharacters.Find(playerData.CharacterDefinitionID);
        if (characterDefinition != null)
        {
          GameManager.Instance.AwardStat(playerData, characterDefinition.Stat_MaxLevel, 1);
        }
      }
      GameManager.Instance.LevelUp(playerData, newLevel - oldLevel);
    }
  }

  #endregion

  #region Match End

  private void EndMatch(System.Action onGameOverScreenDone)
  {
    // A defeat can come from the challenge and from the fallen players in the same frame.
    if (m_matchOver)
    {
      return;
    }

    m_matchOver = true;
    ApplicationManager.Instance.ChangeGlobalClientState<GameState_GameOver>(new GameState_GameOver(onGameOverScreenDone));
  }

  private void RestartFromLastCheckpoint()
  {
    // As ReturnToLobby does: the networked objects and their buffered instantiations go.
    PhotonNetwork.DestroyAll();
    LoadLevel(false);
  }

  private void GoToNextLevel()
  {
    CampaignDefinition campaign = GameplayDatabase.CampaignDefinitionDatabase.Find(GameData.CampaignID);
    LevelDefinition nextLevel = (campaign != null) ? campaign.GetNextLevel(ConnectionManager.Instance.RoomProperties.LevelDefinition) : null;
    if (nextLevel == null)
    {
      ApplicationManager.Instance.ReturnToLobby();
      return;
    }

    GameData.LastCheckpoint = 0;
    ConnectionManager.Instance.RoomProperties.LevelDefinition = nextLevel;
    PublishGameStatus();
    RestartFromLastCheckpoint();
  }

  /// <summary>
  /// The room is in progress, open to joining players as the level allows until its cut-off checkpoint.
  /// </summary>
  private void PublishGameStatus()
  {
    ConnectionManager.CustomRoomProperties roomProperties = ConnectionManager.Instance.RoomProperties;
    LevelDefinition level = roomProperties.LevelDefinition;
    Debug.Assert(level != null);

    ConnectionManager.GameStatus status = ConnectionManager.GameStatus.InProgress_NotJoinable;
    if (GameData.LastCheckpoint < level.JoinCheckpointCutoff)
    {
      if (level.JoinInProgress == LevelDefinition.JoinInProgressCategory.Joinable_BestCase)
      {
        status = ConnectionManager.GameStatus.InProgress_Joinable_BestCase;
      }
      else if (level.JoinInProgress == LevelDefinition.JoinInProgressCategory.Joinable_WorstCase)
      {
        status = ConnectionManager.GameStatus.InProgress_Joinable_WorstCase;
      }
    }

    roomProperties.Status = status;
    ConnectionManager.Instance.PublishRoomProperties();
  }

  #endregion
}
