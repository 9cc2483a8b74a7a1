using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The level script of data/levels/Scripting_Test.json in a match that examples/Boot starts with RWBY.txt's
// GameSetup=DeveloperSolo and LevelID=Scripting_Test, driven by Boot's typed commands.
public class LevelScriptTests : BootSession
{
    public LevelScriptTests()
    {
        UseGameSetup("DeveloperSolo");
        File.WriteAllText("RWBY.txt", File.ReadAllText("RWBY.txt").Replace("LevelID=Emerald_Hill_Zone_01A", "LevelID=Scripting_Test"));
        EngineHost.Reset();
        Boot.Start();
        Run("wait 3", "click Ruby", "wait 5");   // past the intro: the message (1 s), then the cutscene (3 s)
    }

    static T Action<T>(string name) where T : TriggeredAction
    {
        return GameObject.Find(name).GetComponent<T>();
    }

    [Fact]
    public void ACutsceneCompletesAndTheStateEndingDuringOneGivesTheCameraBack()
    {
        CutsceneAction cutscene = Action<CutsceneAction>("Cutscene");
        Assert.True(cutscene.IsComplete());   // the intro's, after its 3 s

        cutscene.CloneAndActivate();
        Run("wait 0.5");
        RWBYCamera camera = GameManager.Instance.PlayerCamera;
        Transform cameraParent = GameObject.Find("CameraMain").transform;
        Assert.False(camera.enabled);
        Assert.Same(GameObject.Find("CutsceneCamera").transform, camera.transform.parent);

        GameManager.Instance.Mode.GameOver();   // as a defeat does (the debug keys wait for the cutscene)
        Run("wait 0.5");

        Assert.IsType<GameState_GameOver>(ApplicationManager.Instance.State);
        Assert.True(camera.enabled);
        Assert.Same(cameraParent, camera.transform.parent);
    }

    [Fact]
    public void AnEncounterCompletesWhenItsEnemiesDie()
    {
        Encounter encounter = Action<Encounter>("Encounter1");
        encounter.Activate(null);
        Run("wait 0.5");
        BaseEntity beowolf = GameManager.Instance.Entities.Single(entity => entity is Beowolf);
        Assert.False(encounter.IsComplete());

        GameManager.Instance.KillAllEnemies();
        Run("wait 0.5");

        Assert.True(beowolf.IsDead);
        Assert.True(encounter.IsComplete());
        Assert.Equal(1, GameManager.Instance.GameData.LastCheckpoint);   // its next action, the checkpoint, ran
    }

    [Fact]
    public void WalkingIntoTheTriggerStartsTheEncounter()
    {
        Assert.DoesNotContain(GameManager.Instance.Entities, entity => entity is Beowolf);

        Run("hold W", "wait 1", "release W", "wait 0.5");   // through the trigger at z = 9

        Assert.True(Action<NavigationPointAction>("NavigationOn").IsComplete());   // passed the navigation point on the way
        Assert.Contains(GameManager.Instance.Entities, entity => entity is Beowolf && entity.IsAlive);
    }

    [Fact]
    public void ABrokenCrateDropsAPickupThePlayerCollects()
    {
        PlayerCharacter ruby = GameManager.Instance.LocalPlayer;
        Run("press X", "wait 1");   // the debug key: a hit (the shield takes it), which knocks her back from the crate
        ruby.Stats.AddHealth(-30);
        int health = ruby.Stats.m_stats.curHealth;

        string screen = Run("press Mouse0", "wait 0.4", "press Mouse0", "wait 0.4", "press Mouse0", "wait 1");
        Assert.Contains("<Crate> at (-3.0, 0.0, 2.5) health 0/40 DEAD", screen);
        Assert.Contains("<HealthPickup(Clone)>", screen);

        screen = Run("hold W", "wait 0.3", "release W", "wait 0.2");
        Assert.DoesNotContain("<HealthPickup(Clone)>", screen);
        Assert.True(health < ruby.Stats.m_stats.maxHealth);
        Assert.Equal(Mathf.Min(health + 25, ruby.Stats.m_stats.maxHealth), ruby.Stats.m_stats.curHealth);   // HealthSmall gives 25
    }
}
