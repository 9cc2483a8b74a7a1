using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class ProfileTests : IDisposable
{
    readonly string m_previousFolder = Directory.GetCurrentDirectory();
    readonly string m_folder = Path.Combine(Path.GetTempPath(), "roost-profile-" + Guid.NewGuid().ToString("N"));
    readonly ITestOutputHelper m_out;

    public ProfileTests(ITestOutputHelper output)
    {
        m_out = output;
        Directory.CreateDirectory(m_folder);
        Directory.SetCurrentDirectory(m_folder);
        EngineHost.Reset();
    }

    public void Dispose()
    {
        EngineHost.Reset();
        Directory.SetCurrentDirectory(m_previousFolder);
        Directory.Delete(m_folder, true);
    }

    static ApplicationManager StartApplication(Stat stat, Achievement achievement)
    {
        ApplicationManager prefab = EngineHost.MakePrefab<ApplicationManager>();
        prefab.GetComponent<PhotonView>().viewID = 1;
        GameplayDatabase database = (GameplayDatabase)EngineHost.MakeBlankAsset(typeof(GameplayDatabase));
        database.StatDatabase.SetData(new[] { stat });
        database.AchievementDatabase.SetData(new[] { achievement });
        TestWorld.Set(prefab, "m_gameplayDatabase", database);
        ApplicationManager app = UnityEngine.Object.Instantiate(prefab);
        EngineHost.Run(2);
        return app;
    }

    static void StartLevel()
    {
        GameManager gm = EngineHost.MakePrefab<GameManager>();
        gm.GetComponentInChildren<PhotonView>(true).viewID = 2;
        UnityEngine.Object.Instantiate(EngineHost.MakePrefab<LevelData>());
        UnityEngine.Object.Instantiate(gm);
    }

    string Slots()
    {
        return string.Join(",", ApplicationManager.Instance.Data.Players.Select(p => p.ValidPlayer ? p.PhotonPlayerID + ":" + p.DisplayName : "-"));
    }

    [Fact]
    public void ProbeNet()
    {
        Stat kills = TestWorld.Asset<Stat>("Kills");
        Achievement hunter = TestWorld.Asset<Achievement>("Hunter");
        StartLevel();
        ApplicationManager app = StartApplication(kills, hunter);
        m_out.WriteLine("GM " + (GameManager.Instance != null));
        PhotonNetwork.ConnectUsingSettings("v");
        EngineHost.Run(3);
        PhotonNetwork.CreateRoom("Room", new RoomOptions(), null);
        EngineHost.Run(3);
        m_out.WriteLine("inRoom " + PhotonNetwork.inRoom + " master " + PhotonNetwork.isMasterClient);
        app.BeginLobbyMode(false);
        EngineHost.Run(3);
        m_out.WriteLine("state " + app.State + " mode " + app.Mode + " slots " + Slots());
        var a = PhotonNetwork.SimulateRemotePlayerJoin("Ann");
        var b = PhotonNetwork.SimulateRemotePlayerJoin("Bob");
        EngineHost.Run(3);
        m_out.WriteLine("slots " + Slots());
        PhotonNetwork.SimulateRemotePlayerLeave(a);
        EngineHost.Run(3);
        m_out.WriteLine("slots " + Slots());
        PhotonNetwork.SimulateRemotePlayerJoin("Cid");
        PhotonNetwork.SimulateRemotePlayerJoin("Dan");
        PhotonNetwork.SimulateRemotePlayerJoin("Eve");
        EngineHost.Run(3);
        m_out.WriteLine("slots " + Slots() + " room " + string.Join(",", PhotonNetwork.playerList.Select(p => p.name)));
    }

    static string Run(params string[] lines)
    {
        StringWriter output = new StringWriter();
        foreach (string line in lines) { Program.Execute(line, output); }
        return output.ToString() + Program.PrintScreen();
    }

    void HostRoom(ConnectionManager.GameStatus status)
    {
        var props = new ExitGames.Client.Photon.Hashtable();
        props["version"] = GlobalSettings.Version; props["platform"] = "PC"; props["privacy"] = "Public";
        props["game_status"] = status.ToString(); props["map"] = "Emerald_Hill_Zone_01A";
        PhotonNetwork.SimulateRemoteCreateRoom("Host", "HostRoom", new RoomOptions { maxPlayers = 4, customRoomProperties = props,
            customRoomPropertiesForLobby = new[] { "version", "platform", "privacy", "game_status", "map" } }, new TypedLobby("RWBY.PC", LobbyType.Default));
    }

    [Theory]
    [InlineData(ConnectionManager.GameStatus.Lobby)]
    [InlineData(ConnectionManager.GameStatus.InProgress_Joinable_BestCase)]
    public void ProbeMigration(ConnectionManager.GameStatus status)
    {
        Boot.Start();
        m_out.WriteLine(Run("wait 3"));
        PhotonNetwork.ConnectUsingSettings("x");
        EngineHost.Run(3);
        HostRoom(status);
        m_out.WriteLine(Run("click PlayOnlineButton", "wait 1", "print"));
        m_out.WriteLine(Run("click QuickGameButton", "wait 5"));
        m_out.WriteLine("state " + ApplicationManager.Instance.State + " master " + PhotonNetwork.isMasterClient + " room " + PhotonNetwork.room + " slots " + Slots());
        PhotonNetwork.SimulateMasterClientLeave();
        m_out.WriteLine(Run("wait 1"));
        m_out.WriteLine("state " + ApplicationManager.Instance.State + " mode " + ApplicationManager.Instance.Mode + " master " + PhotonNetwork.isMasterClient + " slots " + Slots());
        m_out.WriteLine(Run("wait 8"));
        m_out.WriteLine("state " + ApplicationManager.Instance.State + " mode " + ApplicationManager.Instance.Mode + " master " + PhotonNetwork.isMasterClient + " slots " + Slots());
        m_out.WriteLine(Run("wait 5"));
    }

    static void Rpc(string method, params object[] args)
    {
        typeof(ApplicationManager).GetMethod(method, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(ApplicationManager.Instance, args);
    }

    [Fact]
    public void ProbeMatch()
    {
        Boot.Start();
        Run("wait 3");
        m_out.WriteLine(Run("click PlayOnlineButton", "wait 1", "click QuickGameButton", "wait 5"));
        m_out.WriteLine("state " + ApplicationManager.Instance.State + " mode " + ApplicationManager.Instance.Mode + " master " + PhotonNetwork.isMasterClient + " slots " + Slots());
        PhotonPlayer ann = PhotonNetwork.SimulateRemotePlayerJoin("Ann");
        m_out.WriteLine(Run("wait 1"));
        m_out.WriteLine("slots " + Slots());
        m_out.WriteLine(Run("click StartGameButton", "wait 5"));
        m_out.WriteLine("state " + ApplicationManager.Instance.State + " mode " + ApplicationManager.Instance.Mode + " slots " + Slots());
        ApplicationManager.Instance.SelectCharacterDefinition(ApplicationManager.Instance.GameplayDatabase.PlayableCharacters.Find("Ruby"));
        Rpc("SignalGameLoadedAndReady_RPC", ann.ID);
        Rpc("SelectCharacterDefinition_RPC", ann.ID, "Weiss");
        m_out.WriteLine(Run("wait 3"));
        m_out.WriteLine("state " + ApplicationManager.Instance.State + " chars " + string.Join(",", ApplicationManager.Instance.Data.ValidPlayers.Select(p => p.GetPlayerCharacter() == null ? "none" : p.GetPlayerCharacter().name)));
        PhotonPlayer bob = PhotonNetwork.SimulateRemotePlayerJoin("Bob");
        m_out.WriteLine(Run("wait 0.5"));
        m_out.WriteLine("slots " + Slots());
        PhotonNetwork.SimulateRemotePlayerLeave(ann);
        m_out.WriteLine(Run("wait 0.5"));
        m_out.WriteLine("slots " + Slots() + " chars " + string.Join(",", ApplicationManager.Instance.Data.ValidPlayers.Select(p => p.GetPlayerCharacter() == null ? "none" : p.GetPlayerCharacter().name)) + " weiss objs " + UnityEngine.Object.FindObjectsOfType<PlayerCharacter>().Length);
    }

    [Fact]
    public void ProbeKill()
    {
        TestWorld.Boot();
        TestWorld.BeginMatch();
        EngineHost.RunSeconds(2f);
        PlayerCharacter ruby = GameManager.Instance.LocalPlayer;
        Achievement first = TestWorld.Asset<Achievement>("FirstBlood");
        first.Name = "First Blood";
        first.RequiredStatType = Stat.Database.Stat_Enemy_Kills_Total;
        first.RequiredStatType.ID = "EnemyKills";
        first.RequiredStatQuantity = 1;
        TestWorld.Set(ApplicationManager.Instance.Profile, "m_achievements", new System.Collections.Generic.List<Achievement> { first });
        var go = new GameObject("Spawner"); go.SetActive(false);
        Spawner sp = go.AddComponent<Spawner>(); go.transform.position = new Vector3(0,0,20);
        TestWorld.Set(sp, "m_enemyDefinition", TestWorld.Beowolf);
        go.SetActive(true);
        sp.Spawn(false);
        EngineHost.Run(3);
        BaseEntity enemy = GameManager.Instance.Entities.Single(entity => entity is Beowolf);
        TestWorld.Database.HitInfo.SetData(new[] { TestWorld.Asset<HitInfo>("Melee") });
        enemy.photonView.RPC("Die", PhotonTargets.All, ruby.photonView.viewID, "Melee");
        EngineHost.Run(2);
        m_out.WriteLine("state " + ApplicationManager.Instance.State + " kills " + ApplicationManager.Instance.Profile.GetStat(Stat.Database.Stat_Enemy_Kills_Total) + " unlocked " + ApplicationManager.Instance.Profile.DidPlayerUnlockAchievement(first));
        m_out.WriteLine(Program.PrintScreen());
        foreach (var tm in UnityEngine.Object.FindObjectsOfType<TitleMessage>()) m_out.WriteLine("TM " + tm.name + " " + tm.Title.text + " parent " + tm.transform.parent.name + " texts " + string.Join("|", tm.GetComponentsInChildren<UnityEngine.UI.Text>().Select(t => t.name + "=" + t.text)));
        EngineHost.RunSeconds(6f);
        m_out.WriteLine(string.Join(";", Directory.GetFiles(m_folder, "*", SearchOption.AllDirectories)));
        m_out.WriteLine(File.ReadAllText(Path.Combine(m_folder, "cloud", "RWBY.SteamCloud.Profile.json")));
    }

    [Fact]
    public void Probe()
    {
        Stat kills = TestWorld.Asset<Stat>("Kills");
        Achievement hunter = TestWorld.Asset<Achievement>("Hunter");
        hunter.RequiredStatType = kills;
        hunter.RequiredStatQuantity = 3;
        ApplicationManager app = StartApplication(kills, hunter);
        m_out.WriteLine("instance " + (ApplicationManager.Instance == app) + " init " + app.Profile.Initialized + " state " + app.State);
        app.Profile.AddStat(kills, 3);
        EngineHost.Run(3);
        m_out.WriteLine(string.Join(";", Directory.GetFiles(m_folder, "*", SearchOption.AllDirectories)));
        m_out.WriteLine("unlocked " + app.Profile.DidPlayerUnlockAchievement(hunter));
    }
}
