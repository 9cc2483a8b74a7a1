// The start: boots the game (see Boot) and reads typed lines from standard input, one command a line:
//   click NAME       click the on-screen button (or toggle) of that name (the panel's field name, e.g. OptionsButton)
//   type NAME TEXT   types TEXT into the input field NAME (e.g. the chat box's m_input) and presses Return
//   drag NAME VALUE  drags the scrollbar NAME (e.g. MusicVolumeScrollbar) to VALUE, 0 to 1, as the mouse does
//   teammate NAME CHARACTER   in a match, a second player NAME joins and plays CHARACTER (Weiss ...); no one steers it
//   host NAME ROOM   a Steam friend NAME opens a public pre-game lobby in room ROOM on the Photon server
//   start NAME       the friend NAME, master of your lobby, starts the match
//   down NAME        the player NAME's character falls        leave NAME   the player NAME leaves its room
//   press KEY        key down for one frame (a UnityEngine.KeyCode name: Escape, Return, W, Mouse0 ...)
//   hold KEY         key down until released          release KEY   key up
//   wait SECONDS     run the game for that many seconds of game time
//   print            the screen: visible panels with their active parts, then the visible texts
//   profile          the player profile: its stats and unlocked achievements (kept in cloud/ across runs)
//   quit             end (also when the input ends, or when the game quits)
// Game time advances only by the commands (a frame after each, two after a click), so a script of lines runs the same way every time.
// The game's files (profile, PlayerPrefs, cloud) go to the working folder, set to the user's data folder "Roost".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    public static void Main()
    {
        string home = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Roost");
        Directory.CreateDirectory(home);
        Directory.SetCurrentDirectory(home);
        Console.WriteLine("Working folder: " + home);

        EngineHost.Reset();
        Boot.Start();
        string line;
        while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
        {
            if (!Execute(line, Console.Out))
            {
                break;
            }
        }
        Console.WriteLine(EngineHost.QuitRequested ? "The game quit." : "Bye.");
    }

    // Runs one command line; false for quit.
    public static bool Execute(string line, TextWriter output)
    {
        string[] words = line.Trim().Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || words[0].StartsWith("#"))
        {
            return true;
        }
        string command = words[0].ToLowerInvariant();
        string argument = words.Length > 1 ? words[1].Trim() : string.Empty;
        KeyCode key;
        float seconds;
        float value;
        if (command == "quit")
        {
            return false;
        }
        else if (command == "print")
        {
            output.Write(PrintScreen());
        }
        else if (command == "profile")
        {
            output.Write(PrintProfile());
        }
        else if (command == "wait" && float.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
        {
            EngineHost.RunSeconds(seconds);
        }
        else if (command == "click")
        {
            if (!UIHost.ClickButton(argument))
            {
                output.WriteLine("No button '" + argument + "' on screen.");
            }
            EngineHost.Step();
        }
        else if (command == "drag" && argument.Split(' ').Length == 2 && float.TryParse(argument.Split(' ')[1], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
        {
            if (!UIHost.DragScrollbar(argument.Split(' ')[0], value))
            {
                output.WriteLine("No scrollbar '" + argument.Split(' ')[0] + "' on screen.");
            }
            EngineHost.Step();
        }
        else if (command == "type" && argument.Length > 0)
        {
            string[] field = argument.Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries);
            if (!UIHost.SetInputText(field[0], field.Length > 1 ? field[1] : string.Empty) || !UIHost.SubmitInput(field[0]))
            {
                output.WriteLine("No input field '" + field[0] + "' on screen.");
            }
            EngineHost.Run(2);
        }
        else if ((command == "host" || command == "teammate") && argument.Split(' ').Length == 2 || (command == "down" || command == "leave" || command == "start") && argument.Length > 0)
        {
            string[] names = argument.Split(' ');
            string problem = command == "host" ? BootPeer.Host(names[0], names[1]) : command == "teammate" ? BootPeer.Teammate(names[0], names[1])
                : command == "down" ? BootPeer.Down(argument) : command == "start" ? BootPeer.StartMatch(argument) : BootPeer.Leave(argument);
            if (problem != null)
            {
                output.WriteLine(problem);
            }
            EngineHost.Step();
        }
        else if ((command == "press" || command == "hold" || command == "release") && Enum.TryParse(argument, true, out key))
        {
            if (command == "press") { EngineHost.TapKey(key); }
            else if (command == "hold") { EngineHost.PressKey(key); }
            else { EngineHost.ReleaseKey(key); }
            EngineHost.Step();
        }
        else
        {
            output.WriteLine("Commands: click NAME | drag NAME VALUE | type NAME TEXT | host NAME ROOM | teammate NAME CHARACTER | start NAME | down NAME | leave NAME | press KEY | hold KEY | release KEY | wait SECONDS | print | profile | quit");
        }
        return true;
    }

    // The ApplicationManager's profile as PlayerProfile tells it: each stat counted so far, then the unlocked achievements.
    static string PrintProfile()
    {
        PlayerProfile profile = ApplicationManager.Instance.Profile;
        if (!profile.Initialized)
        {
            return "No profile (not connected to the online service).\n";
        }
        GameplayDatabase database = ApplicationManager.Instance.GameplayDatabase;
        IEnumerable<string> stats = database.StatDatabase.GetData().Where(s => profile.GetStat(s) > 0).Select(s => s.ID + " " + profile.GetStat(s));
        IEnumerable<string> achievements = database.AchievementDatabase.GetData().Where(profile.DidPlayerUnlockAchievement).Select(a => a.Name);
        return "Profile stats: " + string.Join(", ", stats) + "\nProfile achievements: " + string.Join(", ", achievements) + "\n";
    }

    // Each visible panel with its active parts (toggles and scrollbars with their values), then the visible texts.
    public static string PrintScreen()
    {
        StringBuilder screen = new StringBuilder();
        foreach (Panel panel in UnityEngine.Object.FindObjectsOfType<Panel>().Where(p => p.IsVisible))
        {
            screen.Append("[" + panel.GetType().Name + "]");
            for (int i = 0; i < panel.transform.childCount; i++)
            {
                GameObject part = panel.transform.GetChild(i).gameObject;
                if (part.activeSelf)
                {
                    Toggle toggle = part.GetComponent<Toggle>();
                    Scrollbar scrollbar = part.GetComponent<Scrollbar>();
                    screen.Append(" " + part.name + (toggle != null ? (toggle.isOn ? "[on]" : "[off]") : "")
                        + (scrollbar != null ? "[" + scrollbar.value.ToString("0.00", CultureInfo.InvariantCulture) + "]" : "")
                        + (part.GetComponent<Bar>() != null ? "[" + BootMatch.Fullness(part.GetComponent<Bar>()) + "]" : "")
                        + (part.GetComponent<PipBar>() != null ? "[" + BootMatch.Fullness(part.GetComponent<PipBar>()) + "]" : ""));
                }
            }
            screen.AppendLine();
        }
        foreach (string text in UIHost.ScreenTexts())
        {
            screen.AppendLine("  " + text.Trim().Replace("\n", "\n  "));
        }
        screen.Append(BootMatch.Describe());
        screen.Append(BootLevel.Describe());
        return screen.ToString();
    }
}
