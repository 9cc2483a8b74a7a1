/*
 * Each test boots the game from nothing through StartGame, which clears the engine host, builds a
 * database with one kill stat and one achievement that needs three kills, and instantiates the
 * boot scene. Profile tests drive stats on a PlayerProfile, either directly or through the running
 * ApplicationManager. The save test starts the game twice in the same working folder, so the
 * second start reads what the first one wrote. Room tests add or remove remote players and then
 * run two frames after each change so that slot assignment takes effect.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

// The player profile and the room's player slots through the game's ApplicationManager, in a new empty working folder
// each test (the Steam stand-in's cloud files go there).
public class ProfileTests : IDisposable
{
    /// <summary>
    /// Saved so that Dispose can restore the process-wide working directory that the constructor
    /// changes.
    /// </summary>
    readonly string m_previousFolder = Directory.GetCurrentDirectory();
    /// <summary>
    /// The "N" format gives 32 hex digits without dashes, so every test instance gets its own
    /// folder name.
    /// </summary>
    readonly string m_folder = Path.Combine(Path.GetTempPath(), "roost-profile-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Replaced on each StartGame call, so after a second start these refer to the newly made
    /// assets.
    /// </summary>
    GameplayDatabase m_database;
    Stat m_kills;
    Achievement m_firstBlood;

    public ProfileTests()
    {
        Directory.CreateDirectory(m_folder);
        // Relative file paths used while the test runs now resolve inside the temporary folder.
        Directory.SetCurrentDirectory(m_folder);
    }

    public void Dispose()
    {
        EngineHost.Reset();
        Directory.SetCurrentDirectory(m_previousFolder);
        // The true argument deletes the folder together with any files the test wrote into it.
        Directory.Delete(m_folder, true);
    }

    [Fact]
    public void AStatCrossingItsAchievementsQuantityUnlocksItOnce()
    {
        StartGame();
        List<Achievement> unlocked = new List<Achievement>();
        PlayerProfile profile = new PlayerProfile();
        // Passing unlocked.Add as the callback records, in order, every achievement the profile
        // reports as unlocked.
        profile.Initialize(unlocked.Add, m_database.AchievementDatabase.GetData());

        profile.AddStat(m_kills, 2);
        Assert.Empty(unlocked);
        // Two kills plus this increment reach the required three, so FirstBlood unlocks here.
        profile.IncrementStat(m_kills);
        // The fourth kill goes past the threshold without reporting the achievement a second time,
        // so the list still holds exactly one entry.
        profile.IncrementStat(m_kills);

        Assert.Equal(new[] { m_firstBlood }, unlocked);
    }

    [Fact]
    public void TheProfileIsWrittenToTheCloudAndReadBackAtTheNextStart()
    {
        StartGame().Profile.AddStat(m_kills, 2);
        EngineHost.Step();
        ApplicationManager.Instance.Profile.IncrementStat(m_kills);
        // Running for the full save interval gives the periodic save time to write the profile.
        EngineHost.RunSeconds(GlobalSettings.ProfileSaveIntervalSeconds);

        PlayerProfile profile = StartGame().Profile;

        // 2 added before the first frame plus 1 added after it gives 3.
        Assert.Equal(3, profile.GetStat(m_kills));
        Assert.True(profile.DidPlayerUnlockAchievement(m_firstBlood));
    }

    [Fact]
    public void AJoiningRemotePlayerGetsTheFirstFreeSlot()
    {
        ApplicationManager game = HostRoom();
        PhotonPlayer ann = Join("Ann");
        PhotonPlayer bob = Join("Bob");
        PhotonNetwork.SimulateRemotePlayerLeave(ann);
        EngineHost.Run(2);

        PhotonPlayer cid = Join("Cid");

        // The host is in slot 0, Ann in 1 and Bob in 2. When Ann leaves, slot 1 is freed, so Cid
        // takes it ahead of slot 3, and slot 3 stays -1.
        Assert.Equal(new[] { PhotonNetwork.player.ID, cid.ID, bob.ID, -1 }, game.Data.Players.Select(player => player.PhotonPlayerID));
    }

    [Fact]
    public void AFullRoomRefusesTheFifthPlayer()
    {
        // The room itself takes any number of players: the game's four slots decide.
        ApplicationManager game = HostRoom();
        Join("Ann");
        Join("Bob");
        Join("Cid");

        // The host and three joiners already fill all four slots.
        PhotonPlayer fifth = Join("Dan");

        Assert.Equal(4, game.Data.ActivePlayerCount);
        Assert.Null(game.Data.GetPlayerDataFromPhotonPlayer(fifth));
        // The refused player is also removed from the room's player list, not only denied a slot.
        Assert.DoesNotContain(fifth, PhotonNetwork.playerList);
    }

    // A new process: the data (an achievement for three kills) and the boot scene: the ApplicationManager placeholder
    // with its scene view and the database, beside the level's GameManager (with its PhotonView), LevelData and the
    // EventSystem.
    ApplicationManager StartGame()
    {
        EngineHost.Reset();
        m_database = (GameplayDatabase)EngineHost.MakeBlankAsset(typeof(GameplayDatabase));
        m_kills = Asset<Stat>("EnemyKills");
        m_firstBlood = Asset<Achievement>("FirstBlood");
        m_firstBlood.RequiredStatType = m_kills;
        m_firstBlood.RequiredStatQuantity = 3;
        m_database.StatDatabase.SetData(new[] { m_kills });
        m_database.AchievementDatabase.SetData(new[] { m_firstBlood });
        new GameObject("EventSystem").AddComponent<EventSystem>();
        UnityEngine.Object.Instantiate(EngineHost.MakePrefab<LevelData>());
        GameManager gameManager = EngineHost.MakePrefab<GameManager>();
        PhotonView view = gameManager.gameObject.AddComponent<PhotonView>();
        // The two views need distinct IDs; the ApplicationManager's view gets 1 below.
        view.viewID = 2;
        Boot.Set(gameManager, "m_photonView", view);
        UnityEngine.Object.Instantiate(gameManager);
        ApplicationManager applicationManager = EngineHost.MakePrefab<ApplicationManager>();
        applicationManager.GetComponent<PhotonView>().viewID = 1;
        Boot.Set(applicationManager, "m_gameplayDatabase", m_database);
        UnityEngine.Object.Instantiate(applicationManager);
        // Two frames give the instantiated objects time to start up, after which Instance is set.
        EngineHost.Run(2);
        return ApplicationManager.Instance;
    }

    // The local player creates an online room and begins its lobby, as GameState_CreateMatch does.
    ApplicationManager HostRoom()
    {
        ApplicationManager game = StartGame();
        PhotonNetwork.ConnectUsingSettings(GlobalSettings.Version);
        // One simulated second lets the connection finish before the room is created.
        EngineHost.RunSeconds(1f);
        PhotonNetwork.CreateRoom("Room", new RoomOptions(), null);
        EngineHost.Run(2);
        game.BeginLobbyMode(false);
        return game;
    }

    static PhotonPlayer Join(string name)
    {
        PhotonPlayer remote = PhotonNetwork.SimulateRemotePlayerJoin(name);
        EngineHost.Run(2);
        return remote;
    }

    static T Asset<T>(string id) where T : DatabaseScriptableObject
    {
        T asset = (T)EngineHost.MakeBlankAsset(typeof(T));
        asset.name = id;
        // The asset's name and ID are set to the same string.
        asset.ID = id;
        return asset;
    }
}
