/*
 * Exercises the core utilities with xunit: Config's line parsing and its upward search for a data
 * folder, GlobalSettings' typed loading under a comma-decimal culture, Timer and per-frame
 * components on EngineHost's simulated clock, GameData's player slots and Photon round trip,
 * ProgressionCurve levels, and the singleton rules. Engine tests call EngineHost.Reset first so
 * objects and time from an earlier test do not carry over. File tests run inside InFolder, which
 * swaps the process-wide current directory and restores it afterwards. The GlobalSettings test
 * snapshots every writable public static field and restores them, because those values are shared
 * by all tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ExitGames.Client.Photon;
using Roost;
using UnityEngine;
using Xunit;

/// <summary>
/// Stores the result of InitializeSingletonInstance(this), so a test can tell which of two
/// instances was registered.
/// </summary>
public class TestManager : Singleton_MonoBehaviour<TestManager>
{
    /// <summary>
    /// The singleton test expects this to be true on the first instance and false on a second one
    /// added while the first exists.
    /// </summary>
    public bool Initialized;

    private void Awake()
    {
        Initialized = InitializeSingletonInstance(this);
    }
}

/// <summary>
/// The attribute is what the level-load test relies on: this singleton is expected to outlive
/// Application.LoadLevel, while the unmarked TestManager is not.
/// </summary>
[PersistantSingleton]
public class PersistentTestManager : Singleton_MonoBehaviour<PersistentTestManager>
{
    private void Awake()
    {
        // Calls the parameterless overload and ignores any result, since the level-load test only
        // checks Instance.
        InitializeSingletonInstance();
    }
}

public class CoreTests
{
    // Runs the action with a new empty folder as the working folder; fileName (if any) written there.
    private static void InFolder(string relativeWorkingFolder, string fileName, string text, Action action)
    {
        // A GUID-named root under the temp folder keeps repeated or concurrent runs from sharing
        // files.
        string root = Path.Combine(Path.GetTempPath(), "roost-tests-" + Guid.NewGuid().ToString("N"));
        string workingFolder = Path.Combine(root, relativeWorkingFolder);
        Directory.CreateDirectory(workingFolder);
        string previous = Directory.GetCurrentDirectory();
        try
        {
            // fileName is relative to root, not to the working folder, so a test can place the
            // file above the working folder; with an empty relativeWorkingFolder both are the same
            // folder.
            string filePath = Path.Combine(root, fileName);
            // Creates the file's own parent, such as 001_Roost/data, which need not exist under
            // the fresh root.
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            File.WriteAllText(filePath, text);
            // The directory is switched only after the file is written, and the finally switches
            // back before deleting, so root is not the current directory when it is removed.
            Directory.SetCurrentDirectory(workingFolder);
            action();
        }
        finally
        {
            Directory.SetCurrentDirectory(previous);
            Directory.Delete(root, true);
        }
    }

    [Fact]
    public void ConfigReadsKeyValueLinesAndSkipsCommentsBlankAndMalformedLines()
    {
        Hashtable table = new Hashtable();
        // Input covers # and // comments, a blank line, a padded pair, a value containing '=', a
        // line without '=' and one with an empty key; only two entries are expected, trimmed and
        // split at the first '=', so Team maps to "RWBY=1".
        InFolder("", "player.txt", "# comment\n// comment\n\n PlayerName = Ruby Rose \nTeam=RWBY=1\nno separator here\n=no key\n",
            () => Config.ReadFile("player.txt", table));

        Assert.Equal(2, table.Count);
        Assert.Equal("Ruby Rose", Config.Find(table, "PlayerName", null));
        Assert.Equal("RWBY=1", Config.Find(table, "Team", null));
        // An absent key yields the default passed to Find.
        Assert.Equal("none", Config.Find(table, "Missing", "none"));
    }

    [Fact]
    public void ConfigFindsTheDataFolderAboveTheWorkingFolder()
    {
        Hashtable table = new Hashtable();
        // The working folder is root/a/b and the file is root/001_Roost/data/player.txt, so
        // reading by bare name succeeds only if ReadFile looks upward for that data folder.
        InFolder(Path.Combine("a", "b"), Path.Combine("001_Roost", "data", "player.txt"), "PlayerName=Weiss",
            () => Config.ReadFile("player.txt", table));

        Assert.Equal("Weiss", Config.Find(table, "PlayerName", null));
    }

    [Fact]
    public void GlobalSettingsReadTypedValuesAndKeepDefaultsOnBadOnes()
    {
        // Readonly fields are left out because they cannot be set; the saved values are written
        // back in the outer finally so later tests see the original settings.
        FieldInfo[] fields = typeof(GlobalSettings).GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => !f.IsInitOnly).ToArray();
        object[] saved = fields.Select(f => f.GetValue(null)).ToArray();
        try
        {
            // Known values are set first so the test can show that unparsable entries leave them
            // unchanged.
            GlobalSettings.GameSetup = ApplicationManager.GameSetup.Default;
            GlobalSettings.OneHitKillMode = false;
            GlobalSettings.DebugPlayerCount = 4;
            GlobalSettings.MaxSFXdB = 0f;
            GlobalSettings.DebugEnemyID = "Beowolf";
            // A machine whose locale writes decimals with a comma (and groups thousands with a point).
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
            // A culture where ',' is the decimal separator and '.' groups thousands; under it a
            // culture-sensitive parse of "2.5" would not give 2.5, so the CameraHeight assertion
            // checks that parsing does not follow the current culture.
            System.Globalization.CultureInfo comma = (System.Globalization.CultureInfo)System.Globalization.CultureInfo.InvariantCulture.Clone();
            comma.NumberFormat.NumberDecimalSeparator = ",";
            comma.NumberFormat.NumberGroupSeparator = ".";
            // The inner finally restores the culture before any assertion runs, so a failing
            // assertion cannot leave it changed.
            System.Globalization.CultureInfo.CurrentCulture = comma;
            try
            {
                // Good entries for bool, int, float, string and a lower-case enum name, then
                // unparsable ones ("maybe", "lots", "loud") and an empty DebugEnemyID; both
                // initializers run inside the folder, Config's first.
                InFolder("", "RWBY.txt",
                    "GodMode=true\nStartingSkillPoints=3\nCameraHeight=2.5\nWatermarkMessage=Hello\nGameSetup=developersolo\n" +
                    "OneHitKillMode=maybe\nDebugPlayerCount=lots\nMaxSFXdB=loud\nDebugEnemyID=\n",
                    () => { Config.Initialize(); GlobalSettings.Initialize(); });
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }

            Assert.True(GlobalSettings.GodMode);
            Assert.Equal(3, GlobalSettings.StartingSkillPoints);
            Assert.Equal(2.5f, GlobalSettings.CameraHeight);
            Assert.Equal("Hello", GlobalSettings.WatermarkMessage);
            Assert.Equal(ApplicationManager.GameSetup.DeveloperSolo, GlobalSettings.GameSetup);
            // Each bad or empty entry is expected to keep the value set before loading rather than
            // reset it.
            Assert.False(GlobalSettings.OneHitKillMode);
            Assert.Equal(4, GlobalSettings.DebugPlayerCount);
            Assert.Equal(0f, GlobalSettings.MaxSFXdB);
            Assert.Equal("Beowolf", GlobalSettings.DebugEnemyID);
            // LevelID does not appear in the file, so FindGlobal returns null.
            Assert.Null(Config.FindGlobal("LevelID"));
        }
        finally
        {
            for (int i = 0; i < fields.Length; ++i)
            {
                fields[i].SetValue(null, saved[i]);
            }
        }
    }

    [Fact]
    public void TimerCountsDownInGameTime()
    {
        // Resets the simulated clock so the timer starts from a known game time.
        EngineHost.Reset();
        Timer timer = new Timer(1f);

        EngineHost.RunSeconds(0.5f);
        Assert.False(timer.HasElapsed);
        // Half of a one-second timer has passed: progress and time left are both 0.5, compared to
        // three decimals because time advances in frame steps.
        Assert.Equal(0.5, timer.Progress01, 3);
        Assert.Equal(0.5, timer.SecondsRemaining, 3);

        // The total is now 1.1 s; progress is expected to stop at 1 and time left at 0 rather than
        // go to -0.1.
        EngineHost.RunSeconds(0.6f);
        Assert.True(timer.HasElapsed);
        Assert.Equal(1f, timer.Progress01);
        Assert.Equal(0f, timer.SecondsRemaining);
    }

    [Fact]
    public void RotateTurnsAnObjectAboutItsOwnAxes()
    {
        EngineHost.Reset();
        GameObject wheel = new GameObject("Wheel", typeof(MeshRenderer));
        wheel.transform.rotation = Quaternion.Euler(0f, 90f, 0f);   // its axle along the world's z
        // The axle direction before spinning, compared afterwards.
        Vector3 axle = wheel.transform.right;
        // With default settings the wheel is expected to turn about its own right axis: the axle
        // stays put while its up tilts away from world up.
        wheel.AddComponent<Rotate>();   // rotates up by default
        GameObject tilted = new GameObject("Tilted", typeof(MeshRenderer));
        tilted.transform.rotation = Quaternion.Euler(30f, 0f, 0f);
        Vector3 up = tilted.transform.up;
        Rotate spinner = tilted.AddComponent<Rotate>();
        // Boot.Set writes the private fields by name; with these two values the tilted object is
        // expected to turn about its own tilted up, keeping up and moving forward.
        Boot.Set(spinner, "m_rotateUp", false);
        Boot.Set(spinner, "m_rotateAngle", true);

        EngineHost.RunSeconds(0.5f);

        // Tolerances: under 0.1° for the axis each object turns about, over 10° of change for the
        // axis that moves in half a second.
        Assert.True(Vector3.Angle(axle, wheel.transform.right) < 0.1f);
        Assert.True(Vector3.Angle(Vector3.up, wheel.transform.up) > 10f);
        Assert.True(Vector3.Angle(up, tilted.transform.up) < 0.1f);
        Assert.True(Vector3.Angle(Vector3.forward, tilted.transform.forward) > 10f);
    }

    [Fact]
    public void AQuickStutterEndsAtFullSize()
    {
        EngineHost.Reset();
        // A BodyStutter on a fresh object, which starts at scale 1.
        BodyStutter body = new GameObject("Body").AddComponent<BodyStutter>();

        body.QuickStutter();
        EngineHost.RunSeconds(0.5f);

        // Assert.Equal uses Vector3.Equals, an exact comparison, so after 0.5 s the stutter must
        // have returned to exactly full size, not merely close to it.
        Assert.Equal(new Vector3(1f, 1f, 1f), body.transform.localScale);
    }

    [Fact]
    public void AnOrbitalFollowerDriftsOnlyUntilItIsAccurate()
    {
        EngineHost.Reset();
        OrbitalFollow follower = new GameObject("Beam").AddComponent<OrbitalFollow>();
        // After one second of game time the follower's drift period is over.
        EngineHost.RunSeconds(1f);   // past its half second of drift

        Vector3 position = follower.transform.position;
        // The position before one more frame, used to predict where a straight move at speed 5
        // should put it.
        EngineHost.Step();

        // Straight on at its move speed (5), no sideways drift.
        Assert.True(Vector3.Distance(position + follower.transform.forward * 5f * Time.deltaTime, follower.transform.position) < 0.0001f);
    }

    [Fact]
    public void ZeroLengthTimerHasElapsedAtOnce()
    {
        EngineHost.Reset();
        // A zero-length timer is expected to report elapsed at once, with progress 1 rather than
        // the result of dividing by zero.
        Timer timer = new Timer(0f);

        Assert.True(timer.HasElapsed);
        Assert.Equal(1f, timer.Progress01);
    }

    [Fact]
    public void GameDataAllocatesFourSlotsAndFreesThemOnReset()
    {
        GameData data = new GameData();
        for (int id = 1; id <= 4; ++id)
        {
            // Each call returns the lowest free slot; setting ValidPlayer takes it, so Photon ids
            // 1 to 4 land in indexes 0 to 3.
            PlayerData slot = data.GetFirstUnallocatedPlayerData();
            Assert.Equal(id - 1, slot.PlayerIndex);
            slot.ValidPlayer = true;
            slot.PhotonPlayerID = id;
        }
        // With all four slots taken there is no free one.
        Assert.Null(data.GetFirstUnallocatedPlayerData());
        Assert.Equal(4, data.ActivePlayerCount);

        PlayerData second = data.GetPlayerDataFromPhotonPlayerID(2);
        // A non-zero score shows that ResetPlayerData clears the transient data.
        second.Transient.Score = 50;
        data.ResetPlayerData(second);

        // After the reset the slot is no longer found by its Photon id, three players stay valid,
        // and the same object comes back as the lowest free slot (index 1) with its score at 0.
        Assert.Null(data.GetPlayerDataFromPhotonPlayerID(2));
        Assert.Equal(3, data.ValidPlayers.Count());
        Assert.Same(second, data.GetFirstUnallocatedPlayerData());
        Assert.Equal(0, second.Transient.Score);
    }

    [Fact]
    public void GameDataSurvivesASerializeRoundTrip()
    {
        // The player is put in slot 1 rather than 0, so the test also checks that the slot index
        // survives the trip.
        GameData server = new GameData();
        server.ShowTimer = true;
        server.NetworkTimerExpireTime = 12.5f;
        server.TimerLabel = "TIME ";
        server.CutsceneTransformViewID = 1001;
        server.MusicTrackID = "Battle";
        PlayerData player = server.Players[1];
        player.ValidPlayer = true;
        player.PhotonPlayerID = 7;
        player.CharacterDefinitionID = "Ruby";
        player.FuelCount = 2;
        player.Transient.Experience = 340;
        player.Transient.PurchasedCharacterUpgrades.Add("RubyUpgrade1");
        player.StoredTransient.Kills = 9;

        // The server writes into a writing stream; the client reads a new reading stream built
        // from its bytes.
        PhotonStream writer = new PhotonStream(true, null);
        server.OnPhotonSerializeView(writer, default(PhotonMessageInfo));
        GameData client = new GameData();
        client.OnPhotonSerializeView(new PhotonStream(false, writer.ToArray()), default(PhotonMessageInfo));

        Assert.True(client.ShowTimer);
        Assert.Equal(12.5f, client.NetworkTimerExpireTime);
        Assert.Equal("TIME ", client.TimerLabel);
        Assert.Equal(1001, client.CutsceneTransformViewID);
        Assert.Equal("Battle", client.MusicTrackID);
        // The received data must sit in the same slot (index 1) that held it on the server.
        PlayerData received = client.GetPlayerDataFromPhotonPlayerID(7);
        Assert.Same(client.Players[1], received);
        Assert.Equal("Ruby", received.CharacterDefinitionID);
        Assert.Equal(2, received.FuelCount);
        Assert.Equal(340, received.Transient.Experience);
        Assert.Equal(new List<string> { "RubyUpgrade1" }, received.Transient.PurchasedCharacterUpgrades);
        Assert.Equal(9, received.StoredTransient.Kills);
        // Only the one valid player is counted as active.
        Assert.Equal(1, client.ActivePlayerCount);
    }

    /// <summary>
    /// With thresholds {0, 100, 300}, 200 experience is level 1 with 100 of a 200 span, giving 0.5;
    /// at or past 300 the level is 2 with span 0 and progress 1, so 5000 gives 4700 gained;
    /// MaxLevel equals the three thresholds.
    /// </summary>
    [Theory]
    [InlineData(0, 0, 0, 100, 0.0)]
    [InlineData(50, 0, 50, 100, 0.5)]
    [InlineData(100, 1, 0, 200, 0.0)]
    [InlineData(200, 1, 100, 200, 0.5)]
    [InlineData(300, 2, 0, 0, 1.0)]
    [InlineData(5000, 2, 4700, 0, 1.0)]
    public void ProgressionCurveGivesLevelAndProgressWithinIt(int experience, int level, int levelExperience, int levelSpan, double progress)
    {
        EngineHost.Reset();
        ProgressionCurve curve = ScriptableObject.CreateInstance<ProgressionCurve>();
        curve.ExperienceThresholds = new int[] { 0, 100, 300 };

        int gained;
        int span;
        Assert.Equal(progress, curve.GetProgress(experience, out gained, out span), 3);
        Assert.Equal(level, curve.GetLevel(experience));
        Assert.Equal(levelExperience, gained);
        Assert.Equal(levelSpan, span);
        Assert.Equal(3, curve.MaxLevel);
    }

    [Fact]
    public void SecondSingletonDestroysItselfAndTheFirstStays()
    {
        EngineHost.Reset();
        TestManager first = new GameObject("first").AddComponent<TestManager>();
        TestManager second = new GameObject("second").AddComponent<TestManager>();
        // One frame lets the second instance's Awake see the first as registered and destroy
        // itself.
        EngineHost.Step();

        Assert.True(first.Initialized);
        Assert.False(second.Initialized);
        // Unity's overloaded == reports a destroyed object as null though the reference itself is
        // not null.
        Assert.True(second == null);
        Assert.Same(first, TestManager.Instance);
    }

    [Fact]
    public void OnlyPersistantSingletonsSurviveALevelLoad()
    {
        EngineHost.Reset();
        // An empty scene to load.
        EngineHost.RegisterScene("Next", () => { });
        new GameObject("kept").AddComponent<PersistentTestManager>();
        new GameObject("scene").AddComponent<TestManager>();

        // The load completes on the next step, which destroys scene objects except the persistent
        // singleton.
        Application.LoadLevel("Next");
        EngineHost.Step();

        Assert.NotNull(PersistentTestManager.Instance);
        Assert.True(TestManager.Instance == null);
    }
}
