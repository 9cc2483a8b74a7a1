/*
 * Drives the online menus of a normal boot through typed commands against the in-process Photon
 * server. The tests check the application state, whether ConnectionManager is server, the room's
 * custom properties and the returned screen text. The constructor resets and starts Boot with the
 * settings as they are found, so most tests begin at the main menu. The inactivity and
 * developer-solo tests change the settings or the setup, then reset and boot again.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

// The online shell flows, through the game's own states and ConnectionManager as examples/Boot starts and drives
// them, against the in-process Photon server, in a new empty working folder each test.
public class OnlineFlowTests : BootSession
{
    public OnlineFlowTests()
    {
        EngineHost.Reset();
        Boot.Start();
    }

    /// <summary>
    /// Reads one of the current room's custom properties as a string. It is called only once a room
    /// has been created or joined.
    /// </summary>
    static string RoomProperty(string key)
    {
        return (string)PhotonNetwork.room.customProperties[key];
    }

    [Fact]
    public void QuickGameFindsNoRoomSoCreatesAPublicLobbyAsServer()
    {
        // With no room to find, Quick Game creates one, so this client is the server of a public
        // lobby on the configured level. Its own display name appears as a player row, indented
        // two spaces and ending the line.
        string screen = Run("wait 3", "click PlayOnlineButton", "wait 1", "click QuickGameButton", "wait 2");

        Assert.IsType<GameState_PreGameLobby>(ApplicationManager.Instance.State);
        Assert.True(ConnectionManager.Instance.IsServer);
        Assert.Equal("Public", RoomProperty(ConnectionManager.kRoomPropertyKey_Privacy));
        Assert.Equal("Lobby", RoomProperty(ConnectionManager.kRoomPropertyKey_GameStatus));
        Assert.Equal(GlobalSettings.LevelID, RoomProperty(ConnectionManager.kRoomPropertyKey_LevelDefinitionID));
        Assert.Contains("[LobbyPanel]", screen);
        Assert.Contains("  " + OnlineManager.GetLocalUser(0).DisplayName + "\n", screen);

        // One click on privacy moves the room from Public to InviteOnly.
        Run("click PrivacyButton");
        Assert.Equal("InviteOnly", RoomProperty(ConnectionManager.kRoomPropertyKey_Privacy));
    }

    [Fact]
    public void AChatLineSentInTheLobbyAppearsInTheChatLog()
    {
        Run("wait 3", "click PlayOnlineButton", "wait 1", "click JoinNewGameButton", "wait 2");

        // Typing into m_input sends the text, and the log line is the display name, a colon and
        // the text.
        string screen = Run("type m_input hello team");

        Assert.Contains(OnlineManager.GetLocalUser(0).DisplayName + ": hello team", screen);
    }

    [Fact]
    public void ASteamFriendInAGameIsARowOfTheFriendsListThatJoinsItsLobby()
    {
        // After a friend named Weiss hosts WeissRoom, the friends list shows a row with her name,
        // 1/4 players and Lobby.
        string screen = Run("wait 3", "click PlayOnlineButton", "wait 1", "host Weiss WeissRoom", "wait 3", "click PlayFriendsButton", "wait 1");
        Assert.Contains("[GameListPanel] GameEntryContainer", screen);
        Assert.Contains("  Weiss\n  1/4\n  Lobby\n", screen);

        // Clicking the row joins WeissRoom as a client, not as server.
        screen = Run("click Weiss", "wait 1");

        Assert.IsType<GameState_PreGameLobby>(ApplicationManager.Instance.State);
        Assert.Equal("WeissRoom", PhotonNetwork.room.name);
        Assert.False(ConnectionManager.Instance.IsServer);
        Assert.Contains("  Weiss\n  " + OnlineManager.GetLocalUser(0).DisplayName + "\n  Available\n", screen);
    }

    [Fact]
    public void JoiningAFriendsRoomThatNoLongerExistsFailsBackToTheFriendsList()
    {
        Run("wait 3", "click PlayOnlineButton", "wait 1", "host Weiss WeissRoom", "wait 3", "click PlayFriendsButton", "wait 1");

        // Weiss leaves before the click, so the join fails and the state falls back to the friends
        // games list with no room.
        string screen = Run("leave Weiss", "click Weiss", "wait 1");

        Assert.IsType<GameState_FriendsGamesList>(ApplicationManager.Instance.State);
        Assert.False(PhotonNetwork.inRoom);
        Assert.Contains("[GameListPanel]", screen);
    }

    [Fact]
    public void ClicksAreInputSoTheInactivityLogoutComesOnlyTheTimeoutAfterTheLast()
    {
        // The data folder's RWBY.txt is read, and a working copy is written with the timeout cut
        // from 300 to 30 seconds.
        string settings = File.ReadAllText(Path.Combine(BootData.FindDataFolder(), "RWBY.txt"));
        File.WriteAllText("RWBY.txt", settings.Replace("InactivityTimeoutSeconds=300", "InactivityTimeoutSeconds=30"));
        EngineHost.Reset();
        Boot.Start();

        // Clicks at 3, 13 and 23 s each count as input. At 38 s, 35 s after boot, Photon is still
        // connected, because only 15 s have passed since the last click.
        string screen = Run("wait 3", "click PlayOnlineButton", "wait 10", "click PlayFriendsButton", "wait 10", "click BackButton", "wait 15");
        Assert.IsType<GameState_PlayOnlineMenu>(ApplicationManager.Instance.State);
        Assert.Contains("Photon: Connected", screen);

        // 20 s more bring the time since the last click to 35 s, past the 30 s timeout, so the
        // logout notice shows and Photon is disconnected.
        screen = Run("wait 20");

        Assert.Contains("You were automatically logged out due to inactivity.", screen);
        Assert.Contains("Photon: Disconnected", screen);
    }

    [Fact]
    public void DeveloperSoloGoesStraightIntoAPrivateMatch()
    {
        // Only this test boots with DeveloperSolo, and 2 s are enough to reach character selection
        // as the server of a private room.
        UseGameSetup("DeveloperSolo");
        EngineHost.Reset();
        Boot.Start();

        Run("wait 2");

        Assert.IsType<GameState_CharacterSelection>(ApplicationManager.Instance.State);
        Assert.True(ConnectionManager.Instance.IsServer);
        Assert.Equal("Private", RoomProperty(ConnectionManager.kRoomPropertyKey_Privacy));
    }
}
