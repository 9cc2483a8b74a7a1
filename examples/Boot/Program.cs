// The start: boots the game (see Boot) and reads typed lines from standard input, one command a line:
//   click NAME       click the on-screen button (or toggle) of that name (the panel's field name, e.g. OptionsButton)
//   press KEY        key down for one frame (a UnityEngine.KeyCode name: Escape, Return, W, Mouse0 ...)
//   hold KEY         key down until released          release KEY   key up
//   wait SECONDS     run the game for that many seconds of game time
//   print            the screen: visible panels with their active parts, then the visible texts
//   quit             end (also when the input ends, or when the game quits)
// Game time advances only by the commands (a frame after each), so a script of lines runs the same way every time.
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
        if (command == "quit")
        {
            return false;
        }
        else if (command == "print")
        {
            output.Write(PrintScreen());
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
        else if ((command == "press" || command == "hold" || command == "release") && Enum.TryParse(argument, true, out key))
        {
            if (command == "press") { EngineHost.TapKey(key); }
            else if (command == "hold") { EngineHost.PressKey(key); }
            else { EngineHost.ReleaseKey(key); }
            EngineHost.Step();
        }
        else
        {
            output.WriteLine("Commands: click NAME | press KEY | hold KEY | release KEY | wait SECONDS | print | quit");
        }
        return true;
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
                        + (scrollbar != null ? "[" + scrollbar.value.ToString("0.00", CultureInfo.InvariantCulture) + "]" : ""));
                }
            }
            screen.AppendLine();
        }
        foreach (string text in UIHost.ScreenTexts())
        {
            screen.AppendLine("  " + text.Trim().Replace("\n", "\n  "));
        }
        return screen.ToString();
    }
}
