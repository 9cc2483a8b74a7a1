using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The Grimm of data/levels/Grimm_Arena.json (an AllPlayerTrigger before each Encounter's Spawner) in a match that
// examples/Boot starts with RWBY.txt's GameSetup=DeveloperSolo and LevelID=Grimm_Arena, driven by Boot's typed commands.
public class EnemyTests : BootSession
{
    public EnemyTests()
    {
        UseGameSetup("DeveloperSolo");
        File.WriteAllText("RWBY.txt", File.ReadAllText("RWBY.txt").Replace("LevelID=Emerald_Hill_Zone_01A", "LevelID=Grimm_Arena"));
        EngineHost.Reset();
        Boot.Start();
        Run("wait 3", "click Ruby", "wait 1");
    }

    static T Spawned<T>() where T : BaseEntity
    {
        return (T)GameManager.Instance.Entities.Single(entity => entity is T);
    }

    [Fact]
    public void ASpawnedBeowolfEngagesAttacksAndIsKilled()
    {
        PlayerCharacter ruby = GameManager.Instance.LocalPlayer;
        PlayerData data = ApplicationManager.Instance.Data.GetPlayerDataFromPhotonPlayer(PhotonNetwork.player);
        Run("hold W", "wait 1", "release W", "wait 0.5");   // through the Beowolf's trigger: its encounter's spawner spawns it

        Beowolf beowolf = Spawned<Beowolf>();
        RWBYAI ai = beowolf.GetComponent<RWBYAI>();
        Assert.IsType<RWBYAI.MeleeCombatState>(ai.State);
        Assert.Same(ruby, ((RWBYAI.CombatState)ai.State).Target);

        Run("wait 3");
        Assert.True(ruby.Stats.m_stats.currentShield < ruby.Stats.m_stats.maxShield);   // one of its attacks hit (the shield first)

        string screen = Run("press Mouse0", "wait 0.4", "press Mouse0", "wait 0.4");
        Assert.True(beowolf.Stats.m_stats.curHealth < beowolf.Stats.m_stats.maxHealth);   // Ruby's combo hit it
        Assert.Contains("[health bar shown]", screen);
        for (int i = 0; i < 100 && beowolf.IsAlive; i++)
        {
            Program.Execute("press Mouse0", TextWriter.Null);
            Program.Execute("wait 0.4", TextWriter.Null);
        }
        Run("wait 1");

        Assert.True(beowolf.IsDead);
        Assert.Equal(1, data.Transient.Kills);
        Assert.Equal(10, data.Transient.Experience);   // the Beowolf's Kill award
        Assert.True(GameObject.Find("BeowolfEncounter").GetComponent<Encounter>().IsComplete());
    }

    // Out of sight the Deathstalker idles; in sight, its ranged score (above its melee score) gives it a ranged place,
    // which it leaves for melee once it is close to its target.
    [Fact]
    public void TheDeathstalkerIdlesOutOfSightThenFightsFromRangeThenInMelee()
    {
        GameObject.Find("DeathstalkerBoss").GetComponent<BossChallengeAction>().Activate(null);   // its spawner spawns it
        Run("wait 0.5");
        Deathstalker deathstalker = Spawned<Deathstalker>();
        RWBYAI ai = deathstalker.GetComponent<RWBYAI>();
        Assert.IsType<RWBYAI.IdleState>(ai.State);

        deathstalker.Teleport(GameObject.Find("BeowolfEncounter").transform);   // 19 units from Ruby: in sight
        Run("wait 0.5");
        Assert.IsType<RWBYAI.RangedCombatState>(ai.State);

        for (int i = 0; i < 40 && !(ai.State is RWBYAI.MeleeCombatState); i++)
        {
            Run("wait 0.5");
        }
        Assert.IsType<RWBYAI.MeleeCombatState>(ai.State);
    }
}
