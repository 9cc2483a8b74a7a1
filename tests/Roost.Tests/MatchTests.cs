/*
 * Plays a developer-solo match through Boot's typed commands and checks the application state, the
 * game's objects and the screen text each command run returns. The constructor picks the
 * DeveloperSolo setup, resets the engine host and starts Boot, so each test begins from a new boot
 * that reaches the character selection after about 3 s of waiting. Most tests then click a
 * character, wait 1 s for it to spawn and act from there. A test that appends settings to RWBY.txt
 * resets and starts Boot again so that the new boot runs with the appended lines. Player data is
 * always read through the Photon local player.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// A match as examples/Boot starts it with RWBY.txt's GameSetup=DeveloperSolo (a private room on the level, up to the
// character selection), driven by Boot's typed commands, in a new empty working folder each test.
public class MatchTests : BootSession
{
    public MatchTests()
    {
        // The setup is chosen before the reset and the start, so the boot that follows begins in
        // it.
        UseGameSetup("DeveloperSolo");
        EngineHost.Reset();
        Boot.Start();
    }

    /// <summary>
    /// The lookup runs again on every read, so a value read after a command reflects that command.
    /// </summary>
    static PlayerData LocalPlayerData
    {
        get { return ApplicationManager.Instance.Data.GetPlayerDataFromPhotonPlayer(PhotonNetwork.player); }
    }

    // Ruby chosen, spawned and playing, with a Beowolf spawned beside her (the debug key B).
    static BaseEntity PlayRubyBesideABeowolf()
    {
        // After 3 s the selection is on screen, 1 s after the click Ruby has spawned, and 1 s
        // after B the Beowolf is there. Single fails the test unless there is exactly one Beowolf.
        Run("wait 3", "click Ruby", "wait 1", "press B", "wait 1");
        return GameManager.Instance.Entities.Single(entity => entity is Beowolf);
    }

    [Fact]
    public void TheChosenCharacterSpawnsAtTheSpawnPointAsTheLocalPlayer()
    {
        // With no click the match stays at the character selection, and the returned text must
        // show the selection panel with the four names.
        string screen = Run("wait 3");
        Assert.IsType<GameState_CharacterSelection>(ApplicationManager.Instance.State);
        Assert.Contains("[CharacterSelectionPanel] FirstSelected Ruby Weiss Blake Yang", screen);
        Assert.Contains("WEISS", screen);

        screen = Run("click Weiss", "wait 1");

        Assert.Equal("Weiss", LocalPlayerData.CharacterDefinitionID);
        Assert.IsType<GameState_Main>(ApplicationManager.Instance.State);
        PlayerCharacter player = GameManager.Instance.LocalPlayer;
        Assert.IsType<Weiss>(player);
        Assert.True(player.IsControlledLocally);
        // The spawn point is taken for index 0 and the player's own index. Only x and z are
        // compared, to 2 decimal places, which leaves height out of the check.
        Transform spawnPoint = GameManager.Instance.LevelData.GetPlayerSpawnPoint(0, LocalPlayerData.PlayerIndex);
        Assert.Equal(spawnPoint.position.x, player.transform.position.x, 2);
        Assert.Equal(spawnPoint.position.z, player.transform.position.z, 2);
        Assert.Contains("[HUDPanel]", screen);
        Assert.Contains("Nova", screen);
    }

    [Fact]
    public void AFullyChargedHealingNovaHealsHalfOfMaxHealth()
    {
        Run("wait 3", "click Weiss", "wait 1");
        Weiss weiss = (Weiss)GameManager.Instance.LocalPlayer;
        // The first equipped ability must be the Nova data, or the cast fails.
        WeissNovaData nova = (WeissNovaData)weiss.EquippedAbilities[0];
        nova.CanBeCharged = nova.HealsAllies = true;   // as its upgrades make it
        weiss.Stats.m_stats.curHealth = 50;

        Run("hold Alpha1", "wait 1.5", "release Alpha1", "wait 1");   // held past its 1 s charge

        // The expected value uses the maxHealth integer halved: with a maxHealth of 250 it is 50 +
        // 125 = 175, starting from the 50 set above.
        Assert.Equal(50 + weiss.Stats.m_stats.maxHealth / 2, weiss.Stats.m_stats.curHealth);
    }

    [Fact]
    public void AComboHitLowersTheEnemysHealth()
    {
        BaseEntity beowolf = PlayRubyBesideABeowolf();
        int health = beowolf.Stats.m_stats.curHealth;

        // One click is a single combo step, and 0.4 s lets it land before health is read.
        string screen = Run("press Mouse0", "wait 0.4");

        Assert.True(beowolf.Stats.m_stats.curHealth < health);
        Assert.Contains("[health bar shown]", screen);
    }

    [Fact]
    public void WithTheCameraPitchedDownRunningForwardIsAsFastAsSideways()
    {
        Run("wait 3", "click Ruby", "wait 1");
        // Ten frames at -1 on Mouse Y tilt the camera down until its forward vector points more
        // than 0.2 downward.
        for (int frame = 0; frame < 10; frame++)
        {
            EngineHost.SetAxis("Mouse Y", -1f);   // the mouse pitches the camera down
            EngineHost.Step();
        }
        Assert.True(Camera.main.transform.forward.y < -0.2f);
        Transform ruby = GameManager.Instance.LocalPlayer.transform;

        Vector3 start = ruby.position;
        // Each run holds the key for 1 s, then waits 0.3 s for the character to stop. The two
        // distances must agree to 2 decimals, so the downward pitch must not shorten forward
        // movement.
        Run("hold W", "wait 1", "release W", "wait 0.3");
        float forward = Vector3.Distance(start, ruby.position);
        start = ruby.position;
        Run("hold D", "wait 1", "release D", "wait 0.3");

        Assert.Equal(Vector3.Distance(start, ruby.position), forward, 2);
    }

    [Fact]
    public void ExperienceLevelsUpAndASkillPointBuysAnUpgrade()
    {
        Run("wait 3", "click Ruby", "wait 1");

        string screen = Run("press L", "wait 1");   // the debug award: 100 experience
        Assert.Contains("LEVEL 2", screen);
        Assert.Equal(1, LocalPlayerData.Transient.SkillPoints);

        screen = Run("press C", "wait 0.5");
        Assert.Contains("[MicroprogressionOverlay]", screen);
        Assert.Contains("POINTS: 1", screen);
        // Return buys the node that is selected when the overlay opens, which for Ruby is
        // RubyQuickReap, and that spends the single point.
        screen = Run("press Return", "wait 0.5");

        Assert.Contains("POINTS: 0", screen);
        Assert.Contains("RubyQuickReap", LocalPlayerData.Transient.PurchasedCharacterUpgrades);
    }

    [Fact]
    public void TheSkillOverlaysArrowKeysLeadBackToTheFirstColumnsNode()
    {
        // The three debug awards leave two points: the single purchase below ends at POINTS: 1.
        Run("wait 3", "click Weiss", "wait 1", "press L", "wait 0.2", "press L", "wait 0.2", "press L", "wait 0.2", "press C", "wait 0.5");
        Assert.Contains("Wide Nova", Run("press RightArrow", "wait 0.2"));

        // After RightArrow moved to Wide Nova, LeftArrow must return to WeissSharpBarrage, and
        // that node is the one Return buys.
        string screen = Run("press LeftArrow", "wait 0.2", "press Return", "wait 0.3");

        Assert.Contains("POINTS: 1", screen);
        Assert.Contains("WeissSharpBarrage", LocalPlayerData.Transient.PurchasedCharacterUpgrades);
    }

    [Fact]
    public void TheStartingExperienceAndSkillPointsSettingsApplyInADeveloperStart()
    {
        // The leading newline keeps the new keys on their own lines whatever the file ends with.
        // The second reset and start then boot with them.
        File.AppendAllText("RWBY.txt", "\nStartingExperience=130\nStartingSkillPoints=2\n");
        EngineHost.Reset();
        Boot.Start();

        string screen = Run("wait 3", "click Ruby", "wait 1");

        // 130 starting experience passes level 2 at 100 and leaves 30 of the 150 needed for the
        // next level. The skill points equal the setting, 2, with no extra point added for
        // reaching level 2.
        Assert.Contains("LEVEL 2", screen);
        Assert.Contains("EXPERIENCE (30/150)", screen);
        Assert.Equal(2, LocalPlayerData.Transient.SkillPoints);
    }

    [Fact]
    public void HoldingInteractBesideAFallenTeammateRevivesIt()
    {
        // OfType<Weiss>().Single() requires exactly one Weiss, the teammate added for Ann.
        Run("wait 3", "click Ruby", "wait 1", "teammate Ann Weiss", "wait 1", "down Ann", "wait 0.5");
        Weiss weiss = GameManager.Instance.Entities.OfType<Weiss>().Single();
        Assert.True(weiss.IsDead);

        // 3.5 s of holding covers the 3 s a revive takes.
        Run("hold E", "wait 3.5", "release E", "wait 0.5");

        Assert.True(weiss.IsAlive);
        // A single revive counts once in the profile stat and gives exactly the revive award's
        // experience, so no other experience may come in during this test.
        Assert.Equal(1, ApplicationManager.Instance.Profile.GetStat(Stat.Database.Stat_Revives_Total));
        Assert.Equal(GameManager.Instance.GameplayDatabase.AwardDefinitionDatabase.ReviveAward.Experience, LocalPlayerData.Transient.Experience);
    }

    [Fact]
    public void BetweenTwoFallenTeammatesHoldingInteractRevivesTheChosenOneInTheFullTime()
    {
        Run("wait 3", "click Ruby", "wait 1", "teammate Ann Weiss", "teammate Bob Yang", "wait 1", "down Ann", "down Bob", "wait 0.5");
        Weiss weiss = GameManager.Instance.Entities.OfType<Weiss>().Single();
        Yang yang = GameManager.Instance.Entities.OfType<Yang>().Single();
        GameManager.Instance.LocalPlayer.transform.position = (weiss.transform.position + yang.transform.position) * 0.5f;   // in reach of both

        // After 2 s of holding both are still down. The 1.5 s more carries the hold past 3 s, and
        // exactly one of the two may be up, with one revive counted.
        Run("hold E", "wait 2");
        Assert.True(weiss.IsDead && yang.IsDead);   // a revive takes 3 s

        Run("wait 1.5", "release E", "wait 0.5");
        Assert.Single(new PlayerCharacter[] { weiss, yang }, character => character.IsAlive);
        Assert.Equal(1, ApplicationManager.Instance.Profile.GetStat(Stat.Database.Stat_Revives_Total));
    }

    [Fact]
    public void ATeammateLeavingTheMatchFreesItsSlotAndItsCharacterGoes()
    {
        Run("wait 3", "click Ruby", "wait 1", "teammate Ann Weiss", "wait 1");
        // Ann's PhotonPlayer is kept so her data can still be looked up after she leaves. The
        // lookup must then return null, and no Weiss may remain.
        PhotonPlayer ann = PhotonNetwork.playerList.Single(player => player.name == "Ann");
        Assert.IsType<Weiss>(ApplicationManager.Instance.Data.GetPlayerDataFromPhotonPlayer(ann).GetPlayerCharacter());

        string screen = Run("leave Ann", "wait 0.5");

        Assert.Null(ApplicationManager.Instance.Data.GetPlayerDataFromPhotonPlayer(ann));
        Assert.Empty(GameManager.Instance.Entities.OfType<Weiss>());
        Assert.Contains("PLAYER DISCONNECTED", screen);
    }

    [Fact]
    public void QuitAsksFirstAndYesReturnsToTheShell()
    {
        Run("wait 3", "click Ruby", "wait 1");
        // ExitButton asks before leaving. NoButton returns to the in-game menu with the match
        // still in GameState_Main, while YesButton goes through GameState_ReturnToShell and
        // reaches the main menu within 1 s.
        string screen = Run("press Escape", "click ExitButton");
        Assert.Contains("Are you sure you want to exit this game?", screen);

        screen = Run("click NoButton");
        Assert.Contains("[InGameMenuPanel]", screen);
        Assert.IsType<GameState_Main>(ApplicationManager.Instance.State);

        Run("click ExitButton", "click YesButton");
        Assert.IsType<GameState_ReturnToShell>(ApplicationManager.Instance.State);
        screen = Run("wait 1");
        Assert.IsType<GameState_MainMenu>(ApplicationManager.Instance.State);
        Assert.Contains("[MainMenuPanel]", screen);
    }

    [Fact]
    public void GameOverShowsTheEndPanelThenRestartsFromTheCheckpoint()
    {
        Run("wait 3", "click Ruby", "wait 1");

        // After 2.5 s the end panel shows, with the scoreboard's first entry selected.
        string screen = Run("press Comma", "wait 2.5");   // the debug key for GameMode.GameOver
        Assert.IsType<GameState_GameOver>(ApplicationManager.Instance.State);
        Assert.Contains("[RTXEndPanel]", screen);
        Assert.Contains("[Scoreboard] FirstSelected Entry0", screen);

        // 11 s more let the game-over state run out. Play then resumes in GameState_Main with Ruby
        // as the local player again.
        Run("wait 11");
        Assert.IsType<GameState_Main>(ApplicationManager.Instance.State);
        Assert.IsType<Ruby>(GameManager.Instance.LocalPlayer);
    }
}
