/*
 * Runs gameplay scenarios in an offline Photon room. TestWorld builds a minimal game: blank
 * database assets, generated placeholder prefabs, builders for the boot and level scenes, and then
 * the boot load; BeginMatch opens the room and starts the game mode. GameplayTests' StartMatch
 * chains Boot, an optional setUp that may change assets or set LevelObjects to add level objects,
 * BeginMatch, and two seconds of play. TestWorld's static fields hold the current run's assets,
 * replaced by each Boot, so tests share nothing beyond that state. The tests cover checkpoints, a
 * boss challenge, defeat and restart, the HUD, triggered actions and the enemy AI.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// Placeholder bodies for the entity prefabs: a project's prefab carries these components beside the entity's own.
[RequireComponent(typeof(PhotonView), typeof(CharacterController))]
[RequireComponent(typeof(Animation), typeof(CharacterStats))]
[RequireComponent(typeof(CharacterFX), typeof(RWBYAI))]
public class TestBeowolf : Beowolf
{
}

/// <summary>
/// Like TestBeowolf, but with PlayerScript in place of RWBYAI, as the body for the playable
/// character's prefab.
/// </summary>
[RequireComponent(typeof(PhotonView), typeof(CharacterController))]
[RequireComponent(typeof(Animation), typeof(CharacterStats))]
[RequireComponent(typeof(CharacterFX), typeof(PlayerScript))]
public class TestRuby : Ruby
{
}

/// <summary>
/// The game as a server in an offline Photon room: the boot scene (ApplicationManager with placeholder manager
/// prefabs and a database of one level, one playable character and one enemy), and the level's scene (a
/// GameManager and a LevelData with spawn points).
/// </summary>
public static class TestWorld
{
  /// <summary>
  /// Scene names registered with EngineHost; LevelScene is also the test level's SceneName, so
  /// beginning the match loads it.
  /// </summary>
  public const string BootScene = "Boot";
  public const string LevelScene = "TestLevel";

  public static GameplayDatabase Database;
  /// <summary>
  /// Optional builder for extra level objects, run by BuildLevelScene only in the level scene; Boot
  /// clears it so one test's objects never reach another.
  /// </summary>
  public static System.Action LevelObjects;
  public static LevelDefinition Level;
  public static PlayableCharacterDefinition Ruby;
  public static EnemyDefinition Beowolf;
  /// <summary>
  /// Its ID is what the Die RPC passes as the killing hit.
  /// </summary>
  public static HitInfo Hit;

  public static void Boot()
  {
    EngineHost.Reset();
    LevelObjects = null;

    Database = (GameplayDatabase)EngineHost.MakeBlankAsset(typeof(GameplayDatabase));
    // The menu level points at the boot scene, so the database holds one menu level and one
    // playable level.
    LevelDefinition menu = Asset<LevelDefinition>("Menu");
    menu.SceneName = BootScene;
    menu.IsMenuLevel = true;
    Level = Asset<LevelDefinition>("TestLevel");
    Level.SceneName = LevelScene;
    Database.LevelDefinitionDatabase.SetData(new[] { menu, Level });
    Ruby = Asset<PlayableCharacterDefinition>("Ruby");
    Ruby.Prefab = EngineHost.MakePrefab<TestRuby>();
    Ruby.MicroprogressionPanelHeaders = new string[0];
    Database.PlayableCharacters.SetData(new[] { Ruby });
    Beowolf = Asset<EnemyDefinition>("Beowolf");
    Beowolf.Prefab = EngineHost.MakePrefab<TestBeowolf>();
    Database.Enemies.SetData(new[] { Beowolf });
    Hit = Asset<HitInfo>("Hit");
    Database.HitInfo.SetData(new[] { Hit });

    // Builders are registered before the load so the boot scene is built by BuildBootScene; two
    // frames then let the managers start.
    EngineHost.RegisterScene(BootScene, BuildBootScene);
    EngineHost.RegisterScene(LevelScene, BuildLevelScene);
    Application.LoadLevel(BootScene);
    EngineHost.Run(2);

    // The HUD's fixed-size arrays (three ability slots ...) hold blank widgets, as the real panel does; the world
    // UI's widget prefabs are prefabs of their own (placeholder children would be live widgets without a target).
    FillArrays(UIManager.Instance.PanelPrefabs.HUDPanel);
    // Every public Component field of WorldUI other than Transform gets the component from a fresh
    // prefab of its type.
    foreach (FieldInfo field in typeof(WorldUI).GetFields())
    {
      if (typeof(Component).IsAssignableFrom(field.FieldType) && field.FieldType != typeof(Transform))
      {
        field.SetValue(WorldUI.Instance, EngineHost.MakePrefab(field.FieldType).GetComponent(field.FieldType));
      }
    }
  }

  /// <summary>
  /// Fills the null entries of each Component array field on the prefab: Transform arrays get a
  /// plain child object named after the field and index, other types an instance of a generated
  /// prefab, each parented under the prefab without keeping world position; entries already set are
  /// left.
  /// </summary>
  static void FillArrays(Component prefab)
  {
    foreach (FieldInfo field in prefab.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
    {
      System.Array array = field.GetValue(prefab) as System.Array;
      System.Type element = field.FieldType.GetElementType();
      // Skips non-array fields (their element type is null, which IsAssignableFrom rejects), null
      // arrays and arrays of non-components.
      if (array == null || !typeof(Component).IsAssignableFrom(element))
      {
        continue;
      }
      for (int i = 0; i < array.Length; i++)
      {
        if (array.GetValue(i) == null)
        {
          GameObject child = (element == typeof(Transform)) ? new GameObject(field.Name + i) : Object.Instantiate(EngineHost.MakePrefab(element));
          child.transform.SetParent(prefab.transform, false);
          array.SetValue(child.GetComponent(element), i);
        }
      }
    }
  }

  /// <summary>
  /// Opens an offline room for the level and begins the match with the local player as Ruby.
  /// </summary>
  public static void BeginMatch()
  {
    // Offline mode is set before CreateRoom so the room is local; the level goes into the room
    // properties and is published before the game mode begins.
    PhotonNetwork.offlineMode = true;
    PhotonNetwork.CreateRoom("TestRoom", new RoomOptions(), null);
    ConnectionManager.Instance.RoomProperties.LevelDefinition = Level;
    ConnectionManager.Instance.PublishRoomProperties();
    ApplicationManager.Instance.BeginGameMode(false);
    // The character is chosen after BeginGameMode, through the slot found for
    // PhotonNetwork.player.
    LocalPlayerData.CharacterDefinitionID = Ruby.ID;
  }

  public static PlayerData LocalPlayerData
  {
    get { return ApplicationManager.Instance.Data.GetPlayerDataFromPhotonPlayer(PhotonNetwork.player); }
  }

  public static T Asset<T>(string name) where T : DatabaseScriptableObject
  {
    // Name and ID are both set, so assets can be referred to by ID, such as Ruby.ID or Hit.ID.
    T asset = (T)EngineHost.MakeBlankAsset(typeof(T));
    asset.name = name;
    asset.ID = name;
    return asset;
  }

  public static void Set(object target, string field, object value)
  {
    // global:: is needed because TestWorld's own Boot method hides the Boot class name here.
    global::Boot.Set(target, field, value);
  }

  static void BuildBootScene()
  {
    // The object stays inactive while private fields are set, so ApplicationManager's Awake sees
    // the prefabs and database when it is activated.
    GameObject go = new GameObject("ApplicationManager");
    go.SetActive(false);
    ApplicationManager applicationManager = go.AddComponent<ApplicationManager>();
    // Fixed view ids: 1 here, 2 for the GameManager.
    applicationManager.GetComponent<PhotonView>().viewID = 1;
    Set(applicationManager, "m_prefabs", Prefabs(new ApplicationManager.Prefabs()));
    Set(applicationManager, "m_gameplayDatabase", Database);
    go.SetActive(true);
    // The boot scene also gets terrain, LevelData and a GameManager; LevelObjects is not run here
    // because the loaded level is not LevelScene.
    BuildLevelScene();
  }

  static void BuildLevelScene()
  {
    new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
    GameObject terrain = new GameObject("Terrain");
    // A 1000 by 2 by 1000 box centred at y = -1, so its top is the ground plane y = 0.
    terrain.layer = LayerMask.NameToLayer("Terrain");
    BoxCollider ground = terrain.AddComponent<BoxCollider>();
    ground.center = new Vector3(0f, -1f, 0f);
    ground.size = new Vector3(1000f, 2f, 1000f);

    GameObject levelObject = new GameObject("LevelData");
    levelObject.SetActive(false);
    LevelData levelData = levelObject.AddComponent<LevelData>();
    // Checkpoint c's players start at z = 30 c.
    LevelData.SpawnPoints[] checkpoints = new LevelData.SpawnPoints[2];
    // Slot i stands at x = 2i; checkpoint 1's first slot is (0, 0, 30), the position the defeat
    // test expects after restarting.
    for (int c = 0; c < checkpoints.Length; c++)
    {
      checkpoints[c] = new LevelData.SpawnPoints();
      for (int i = 0; i < checkpoints[c].PlayerSpawnPoints.Length; i++)
      {
        checkpoints[c].PlayerSpawnPoints[i] = global::Boot.Point(levelObject.transform, "PlayerSpawnPoint" + c + i, new Vector3(2f * i, 0f, 30f * c));
      }
    }
    // The default spawn is checkpoint 0's first point, the origin.
    Set(levelData, "m_defaultPlayerSpawnPoint", checkpoints[0].PlayerSpawnPoints[0]);
    Set(levelData, "m_checkpointSpawnPoints", checkpoints);
    // One enemy spawn point, 20 units ahead of the origin.
    Set(levelData, "m_enemySpawnPoints", new Transform[] { global::Boot.Point(levelObject.transform, "EnemySpawnPoint", new Vector3(0f, 0f, 20f)) });
    Set(levelData, "m_cameraTransformStart", global::Boot.Point(levelObject.transform, "CameraStart", new Vector3(0f, 3f, -10f)));
    Set(levelData, "m_cameraTransformMain", global::Boot.Point(levelObject.transform, "CameraMain", new Vector3(0f, 3f, -10f)));

    GameObject managerObject = new GameObject("GameManager");
    // Inactive while its PhotonView (view id 2) and prefabs are assigned, so its Awake sees them.
    managerObject.SetActive(false);
    GameManager gameManager = managerObject.AddComponent<GameManager>();
    PhotonView view = managerObject.AddComponent<PhotonView>();
    view.viewID = 2;
    Set(gameManager, "m_photonView", view);
    Set(gameManager, "m_prefabs", Prefabs(new GameManager.Prefabs()));

    // LevelData is activated before the GameManager.
    levelObject.SetActive(true);
    managerObject.SetActive(true);
    // Only when the level scene is built, so objects made here belong to that scene.
    if (LevelObjects != null && Application.loadedLevelName == LevelScene)
    {
      LevelObjects();
    }
  }

  /// <summary>
  /// Gives each public field of the prefabs object the component from a fresh prefab of that
  /// field's type, then returns the same object.
  /// </summary>
  static T Prefabs<T>(T prefabs)
  {
    foreach (FieldInfo field in typeof(T).GetFields())
    {
      field.SetValue(prefabs, EngineHost.MakePrefab(field.FieldType).GetComponent(field.FieldType));
    }
    return prefabs;
  }
}

public class GameplayTests
{
  // ---- the match (GameMode) ----

  [Fact]
  public void ACheckpointIsRecordedAndClosesTheRoomAtTheLevelsCutOff()
  {
    // Join in progress is allowed up to checkpoint 1; the room starts joinable and reaching
    // checkpoint 1 is expected to close it to joining.
    StartMatch(() =>
    {
      TestWorld.Level.JoinInProgress = LevelDefinition.JoinInProgressCategory.Joinable_BestCase;
      TestWorld.Level.JoinCheckpointCutoff = 1;
    });
    Assert.Equal(ConnectionManager.GameStatus.InProgress_Joinable_BestCase, ConnectionManager.Instance.RoomProperties.Status);

    // The index is set while the action's object is still inactive.
    Action<CheckpointAction>(action => TestWorld.Set(action, "m_index", 1)).Activate(null);

    Assert.Equal(1, GameManager.Instance.GameData.LastCheckpoint);
    Assert.Equal(ConnectionManager.GameStatus.InProgress_NotJoinable, ConnectionManager.Instance.RoomProperties.Status);
  }

  [Fact]
  public void ABossChallengeCompletesWhenTheBossDies()
  {
    PlayerCharacter ruby = StartMatch();
    // The boss spawns 20 units in front of Ruby at the origin.
    BossChallengeAction challenge = Action<BossChallengeAction>(action => action.BossSpawner = MakeSpawner(new Vector3(0f, 0f, 20f)));

    challenge.Activate(null);
    EngineHost.Run(3);
    BaseEntity boss = GameManager.Instance.Entities.Single(entity => entity is Beowolf);
    Assert.True(GameManager.Instance.GameData.ShowBossUI);
    // The stat is read before the kill so a rise can be seen.
    int kills = ApplicationManager.Instance.Profile.GetStat(Stat.Database.Stat_Enemy_Kills_Total);

    // Ruby's view id names the killer and Hit's ID the hit; one step delivers the RPC.
    boss.photonView.RPC("Die", PhotonTargets.All, ruby.photonView.viewID, TestWorld.Hit.ID);
    EngineHost.Step();

    Assert.True(challenge.IsComplete());
    Assert.False(GameManager.Instance.GameData.ShowBossUI);
    Assert.True(ApplicationManager.Instance.Profile.GetStat(Stat.Database.Stat_Enemy_Kills_Total) > kills);   // the match's last kill counts
  }

  [Fact]
  public void ADefeatShowsTheGameOverAndRestartsFromTheLastCheckpoint()
  {
    StartMatch();
    // Checkpoint 1's spawn points are at z = 30.
    GameManager.Instance.Mode.Checkpoint(1);

    Action<DefeatAction>(null).Activate(null);
    Assert.IsType<GameState_GameOver>(ApplicationManager.Instance.State);

    // Fifteen seconds cover the game-over screen and restart; the player is expected back at
    // checkpoint 1, within one decimal.
    EngineHost.RunSeconds(15f);
    Assert.IsType<GameState_Main>(ApplicationManager.Instance.State);
    Assert.Equal(30f, GameManager.Instance.LocalPlayer.transform.position.z, 1);
  }

  [Fact]
  public void TheHUDShowsTheExperienceGainedWithinTheLevel()
  {
    // With thresholds {0, 100, 250, 450}, 30 is 30 of 100 in the first level, and 160 is 60 of the
    // 150 between 100 and 250, labelled LEVEL 2, one above the curve's zero-based level 1.
    StartMatch(() => TestWorld.Database.DefaultProgressionCurve.ExperienceThresholds = new int[] { 0, 100, 250, 450 });
    HUDPanel hud = Object.FindObjectOfType<HUDPanel>();

    TestWorld.LocalPlayerData.Transient.Experience = 30;
    // One frame lets the HUD pick up the new experience.
    EngineHost.Step();
    Assert.Equal("EXPERIENCE (30/100)", hud.ExperienceLabel.text);

    TestWorld.LocalPlayerData.Transient.Experience = 160;
    EngineHost.Step();
    Assert.Equal("EXPERIENCE (60/150)", hud.ExperienceLabel.text);
    Assert.Equal("LEVEL 2", hud.LevelLabel.text);
  }

  // ---- level scripting (TriggeredAction) ----

  [Fact]
  public void AnActionRunsOnlyOnItsFirstActivation()
  {
    StartMatch();
    // Checkpoint is reset to 0 between activations; it staying 0 shows the second activation did
    // nothing.
    CheckpointAction checkpoint = Action<CheckpointAction>(action => TestWorld.Set(action, "m_index", 1));

    checkpoint.Activate(null);
    GameManager.Instance.GameData.LastCheckpoint = 0;
    checkpoint.Activate(null);

    Assert.True(checkpoint.IsComplete());
    Assert.Equal(0, GameManager.Instance.GameData.LastCheckpoint);
  }

  [Fact]
  public void CompletingAnActionActivatesTheActionsAfterIt()
  {
    StartMatch();
    CheckpointAction checkpoint = Action<CheckpointAction>(action => TestWorld.Set(action, "m_index", 1));
    // PassThru completes at once, and completing activates each action in m_onComplete, here the
    // checkpoint.
    PassThruAction passThru = Action<PassThruAction>(action => TestWorld.Set(action, "m_onComplete", new TriggeredAction[] { checkpoint }));

    passThru.Activate(null);

    Assert.True(passThru.IsComplete());
    Assert.True(checkpoint.IsComplete());
    Assert.Equal(1, GameManager.Instance.GameData.LastCheckpoint);
  }

  [Fact]
  public void AGateStartedWithTheMatchCompletesWhenTheActionsItWaitsForHave()
  {
    PassThruAction first = null;
    PassThruAction second = null;
    GateAction gate = null;
    // Setting LevelObjects creates the gate and its actions while the level scene is built, before
    // the match begins; the locals are assigned inside the lambda.
    StartMatch(() => TestWorld.LevelObjects = () =>
    {
      first = Action<PassThruAction>(null);
      second = Action<PassThruAction>(null);
      gate = Action<GateAction>(action => TestWorld.Set(action, "m_actions", new TriggeredAction[] { first, second }));
    });

    // Each activation is followed by a frame so the gate can check its actions.
    first.Activate(null);
    EngineHost.Step();
    Assert.False(gate.IsComplete());

    second.Activate(null);
    EngineHost.Step();
    Assert.True(gate.IsComplete());
  }

  [Fact]
  public void ACloneRunsTheActionAgainAndGoesWhenComplete()
  {
    StartMatch();
    PassThruAction original = Action<PassThruAction>(null);
    original.Activate(null);

    // The clone is a new action, already activated, and a pass-through completes at once; after a
    // frame the clone is destroyed while the original remains.
    TriggeredAction clone = original.CloneAndActivate();
    Assert.NotSame(original, clone);
    Assert.True(clone.IsComplete());

    EngineHost.Step();
    Assert.True(clone == null);
    Assert.True(original != null);
  }

  // ---- the enemies' AI (RWBYAI) ----

  [Fact]
  public void AnEnemyEngagesThePlayerInMeleeAndIdlesWhenItLosesHim()
  {
    PlayerCharacter ruby = StartMatch();
    // Ruby stands at the origin, 20 units away: the enemy is expected to fight in melee with Ruby
    // as target.
    RWBYAI ai = SpawnEnemy(new Vector3(0f, 0f, 20f));
    Assert.IsType<RWBYAI.MeleeCombatState>(ai.State);
    Assert.Same(ruby, ((RWBYAI.CombatState)ai.State).Target);

    // 200 units behind, Ruby is lost within two frames; back at the origin she is engaged again.
    ruby.transform.position = new Vector3(0f, 0f, -200f);
    EngineHost.Run(2);
    Assert.IsType<RWBYAI.IdleState>(ai.State);

    ruby.transform.position = Vector3.zero;
    EngineHost.Run(2);
    Assert.IsType<RWBYAI.MeleeCombatState>(ai.State);
  }

  [Fact]
  public void AnIdleEnemyWaitsUntilThePlayerComesIntoSight()
  {
    PlayerCharacter ruby = StartMatch();
    // Unlike SpawnEnemy's Spawn(false), this spawn is expected to leave the enemy idle with Ruby
    // 20 units away.
    MakeSpawner(new Vector3(0f, 0f, 20f)).Spawn(true);
    EngineHost.Run(3);
    RWBYAI ai = GameManager.Instance.Entities.Single(entity => entity is Beowolf).GetComponent<RWBYAI>();
    Assert.IsType<RWBYAI.IdleState>(ai.State);

    // Moving Ruby 8 units in front of it is expected to start melee within one frame.
    ruby.transform.position = ai.transform.position - new Vector3(0f, 0f, 8f);
    EngineHost.Step();

    Assert.IsType<RWBYAI.MeleeCombatState>(ai.State);
  }

  [Fact]
  public void AnEnemyClosesInOnItsTarget()
  {
    StartMatch();
    RWBYAI ai = SpawnEnemy(new Vector3(0f, 0f, 20f));

    // Over five seconds it moves from z = 20 to between 2 and 3, stopping short of Ruby at the
    // origin.
    EngineHost.RunSeconds(5f);

    Assert.InRange(ai.transform.position.z, 2f, 3f);
  }

  [Fact]
  public void ARangedEnemySwitchesToMeleeWhenItsTargetComesClose()
  {
    PlayerCharacter ruby = StartMatch();
    // Raising the prefab's ranged score before the spawn makes the enemy take a ranged place; with
    // Ruby 2 units away it switches to melee.
    TestWorld.Set(TestWorld.Beowolf.Prefab.GetComponent<RWBYAI>(), "m_rangedScore", 5f);
    RWBYAI ai = SpawnEnemy(new Vector3(0f, 0f, 20f));
    Assert.IsType<RWBYAI.RangedCombatState>(ai.State);

    ruby.transform.position = ai.transform.position - new Vector3(0f, 0f, 2f);
    EngineHost.Run(2);

    Assert.IsType<RWBYAI.MeleeCombatState>(ai.State);
  }

  [Fact]
  public void AnEnemyWindsUpThenAttacksAndWaitsItsCoolDownBeforeTheNext()
  {
    StartMatch();
    // A blank ability whose only setting is the coroutine name, given as the enemy's sole ability.
    AIAbilityData dodge = (AIAbilityData)EngineHost.MakeBlankAsset(typeof(AIAbilityData));
    dodge.CoroutineName = "Dodge";
    TestWorld.Set(TestWorld.Beowolf.Prefab.GetComponent<RWBYAI>(), "m_abilities", new AIAbilityData[] { dodge });
    RWBYAI ai = SpawnEnemy(new Vector3(0f, 0f, 4f));
    // The engagement time is the baseline: the first wind-up is expected 2 to 2.1 s later, the
    // enemy is in an action 0.55 s after it, and the next wind-up follows 2 to 2.1 s after the
    // first.
    float engagedTime = ai.Engagement.LastAttackTime;

    float firstAttack = RunUntil(() => ai.IsWindingUp);
    EngineHost.RunSeconds(0.55f);
    Assert.True(((BaseCharacter)GameManager.Instance.Entities.Single(entity => entity is Beowolf)).InAction);
    float secondAttack = RunUntil(() => ai.IsWindingUp);

    Assert.InRange(firstAttack - engagedTime, 2f, 2.1f);
    Assert.InRange(secondAttack - firstAttack, 2f, 2.1f);
  }

  [Fact]
  public void AnEnemyWithSeveralCollidersIsOneTargetOfAnAttack()
  {
    PlayerCharacter ruby = StartMatch();
    RWBYAI ai = SpawnEnemy(new Vector3(0f, 0f, 20f));
    EngineHost.RunSeconds(1.5f);   // past its spawn, which it is immune through
    ai.gameObject.AddComponent<SphereCollider>();   // a body collider beside its character controller

    // Two colliders on one enemy must still give a single target.
    Assert.Single(BaseCharacter.GetTargetsInRadius(ruby, ai.transform.position, 2f));
  }

  [Fact]
  public void AnEntitysHitPointsGiveBackTheirViewIDsWhenItGoes()
  {
    // Adds a Stinger child with its own PhotonView and a HitPoint to the Beowolf prefab, so each
    // instance uses two view ids.
    StartMatch(() =>
    {
      GameObject stinger = new GameObject("Stinger", typeof(PhotonView), typeof(CharacterStats), typeof(SphereCollider));
      stinger.transform.SetParent(TestWorld.Beowolf.Prefab.transform, false);
      TestWorld.Beowolf.Prefab.HitPoints.Add(stinger.AddComponent<HitPoint>());
    });

    // Each spawn takes a view id for the entity and one for its hit point: more of them than a player has.
    for (int spawn = 0; spawn < PhotonNetwork.MAX_VIEW_IDS; spawn++)
    {
      // The loop asserts nothing; it passes only if spawning and destroying MAX_VIEW_IDS times
      // never throws, which needs each destroy to free both ids.
      BaseEntity entity = GameManager.Instance.NetworkInstantiateEntity<BaseEntity>(TestWorld.Beowolf, new Vector3(0f, 0f, 20f), Quaternion.identity);
      GameManager.Instance.NetworkDestroyEntity(entity);
    }
  }

  // ---- helpers ----

  // Boots, lets the test set up the data or the level, begins the match and runs until the player plays.
  static PlayerCharacter StartMatch(System.Action setUp = null)
  {
    // setUp runs after Boot, on fresh assets, and before BeginMatch, so its changes are in place
    // when the match starts.
    TestWorld.Boot();
    if (setUp != null)
    {
      setUp();
    }
    TestWorld.BeginMatch();
    EngineHost.RunSeconds(2f);
    return GameManager.Instance.LocalPlayer;
  }

  // A level object carrying a triggered action of the level's script.
  static T Action<T>(System.Action<T> setUp) where T : TriggeredAction
  {
    // Inactive while setUp fills private fields, so the action's Awake sees them on activation.
    GameObject go = new GameObject(typeof(T).Name);
    go.SetActive(false);
    T action = go.AddComponent<T>();
    if (setUp != null)
    {
      setUp(action);
    }
    go.SetActive(true);
    return action;
  }

  static Spawner MakeSpawner(Vector3 position)
  {
    GameObject go = new GameObject("Spawner");
    // Position and enemy definition are set while inactive, before the spawner's Awake.
    go.SetActive(false);
    go.transform.position = position;
    Spawner spawner = go.AddComponent<Spawner>();
    TestWorld.Set(spawner, "m_enemyDefinition", TestWorld.Beowolf);
    go.SetActive(true);
    return spawner;
  }

  // Spawns a Beowolf and runs until its AI has taken a place in the fight.
  static RWBYAI SpawnEnemy(Vector3 position)
  {
    // Three frames let the spawn complete and the AI choose a state.
    MakeSpawner(position).Spawn(false);
    EngineHost.Run(3);
    return GameManager.Instance.Entities.Single(entity => entity is Beowolf).GetComponent<RWBYAI>();
  }

  static float RunUntil(System.Func<bool> condition)
  {
    // Steps at most 1000 frames; the assertion then fails the test if the condition never came
    // true, and Time.time is the time of the first frame where it held.
    for (int frame = 0; frame < 1000 && !condition(); frame++)
    {
      EngineHost.Step();
    }
    Assert.True(condition());
    return Time.time;
  }
}
