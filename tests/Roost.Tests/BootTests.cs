/*
 * Boots the game through Boot.Start and drives it with Boot's typed commands, checking
 * ApplicationManager's state and the screen text that Run returns. Each test starts from its
 * constructor's fresh boot, inside the base class's new empty folder with PlayerPrefs cleared.
 * When a test calls Start again part-way, it simulates a second run: neither the folder nor
 * PlayerPrefs is cleared, so whatever the game still shows must have been saved by the first run.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

// The game as examples/Boot starts it, driven by Boot's typed commands, in a new empty working folder each test.
public class BootTests : BootSession
{
    /// <summary>
    /// This runs after the base constructor, so the game starts inside the new empty folder with no
    /// PlayerPrefs.
    /// </summary>
    public BootTests()
    {
        Start();
    }

    // A new process: engine, quality level and game restart; the working folder's files stay.
    static void Start()
    {
        EngineHost.Reset();
        // The level is set before Boot.Start, so every start, first or restart, begins at the same
        // quality level whatever an earlier test or step applied.
        QualitySettings.SetQualityLevel(3);
        Boot.Start();
    }

    [Fact]
    public void BootShowsTheTitleLogoThenTheMainMenu()
    {
        Assert.IsType<GameState_Title>(ApplicationManager.Instance.State);
        Assert.Contains("[LoadingScreen] Title Tip BlackBackground Logo", Run());

        // Three seconds carry the title logo through to the main menu; the later tests open with
        // the same wait.
        string screen = Run("wait 3");

        Assert.IsType<GameState_MainMenu>(ApplicationManager.Instance.State);
        Assert.Contains("[MainMenuPanel] PlayOnlineButton PlayOfflineButton OptionsButton ExtrasButton ExitButton", screen);
        Assert.Contains("PRE-PRE-ALPHA BUILD", screen);
        Assert.Contains("Photon: Disconnected", screen);
    }

    [Fact]
    public void AnOptionsChangeIsSavedInTheProfileAndShownAfterARestart()
    {
        string screen = Run("wait 3", "click OptionsButton", "click SubtitlesButton", "drag MusicVolumeScrollbar 0.3", "click QualityButton", "click ApplyGraphicsButton", "wait 6");
        Assert.Contains("SubtitlesToggle[on]", screen);
        Assert.Contains("MusicVolumeScrollbar[0.30]", screen);
        Assert.Contains("QUALITY: BEAUTIFUL", screen);
        Assert.IsType<GameState_Settings>(ApplicationManager.Instance.State);

        // This is the second run; only what the options screen saved can survive it.
        Start();
        screen = Run("wait 3", "click OptionsButton");

        Assert.IsType<GameState_Settings>(ApplicationManager.Instance.State);
        Assert.Contains("SubtitlesToggle[on]", screen);
        Assert.Contains("MusicVolumeScrollbar[0.30]", screen);
        Assert.Contains("QUALITY: BEAUTIFUL", screen);
        Run("click BackButton");
        Assert.IsType<GameState_MainMenu>(ApplicationManager.Instance.State);
    }

    [Fact]
    public void TheScreenModeAppliedInOptionsIsTheOneTheNextRunStartsIn()
    {
        string screen = Run("wait 3", "click OptionsButton", "click ResolutionButton", "click FullscreenButton", "click ApplyGraphicsButton");
        // Once applied, the change is no longer pending, so its Apply button is gone.
        Assert.DoesNotContain("ApplyGraphicsButton", screen);

        Start();
        screen = Run("wait 3", "click OptionsButton");

        Assert.Contains("RESOLUTION: 1280x720@60hz", screen);
        Assert.Contains("FullscreenToggle[off]", screen);
        Assert.DoesNotContain("ApplyGraphicsButton", screen);
    }

    [Fact]
    public void ExitAsksFirstNoReturnsToTheMenuAndYesQuits()
    {
        string screen = Run("wait 3", "click ExitButton");
        Assert.Contains("LEAVING SO SOON?", screen);
        Assert.DoesNotContain("[MainMenuPanel]", screen);

        screen = Run("click NoButton");
        Assert.DoesNotContain("LEAVING SO SOON?", screen);
        Assert.Contains("[MainMenuPanel]", screen);
        Assert.False(EngineHost.QuitRequested);

        Run("click ExitButton", "click YesButton");
        Assert.True(EngineHost.QuitRequested);
    }
}
