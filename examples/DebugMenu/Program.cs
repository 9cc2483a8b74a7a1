// Example of the 002_Utilities library without Unity: a GUIDebugMenu with one submenu (a bool toggle, a numeric
// slider, an enum and a text entry) is drawn for a few IMGUI passes of the Unity stand-in while the host clicks its
// controls, then one DebugCommandExecutor command string is run on the game's MathFX.Sinerp.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Program
{
    enum Difficulty
    {
        Easy,
        Normal,
        Hard,
    }

    static bool sGodMode = false;
    static float sSpeed = 1.0f;
    static Difficulty sDifficulty = Difficulty.Normal;
    static string sPlayerName = "Ruby";

    public static void Main()
    {
        EngineHost.Reset();

        // The menu comes from a prefab, as in a scene: its serialized lists are loaded (empty) before Awake runs.
        GUIDebugMenu menu = UnityEngine.Object.Instantiate(EngineHost.MakePrefab<GUIDebugMenu>());
        GUIDebugMenuEntrySubmenu root = menu.GetRootMenu();
        GUIDebugMenuEntrySubmenu cheats = new GUIDebugMenuEntrySubmenu(GUIDebugMenuItemDefinition.CreateForSubmenu("Cheats", menu, root));
        menu.AddMenu(root, cheats);

        // AddMenu adds submenus only; value entries go straight into the submenu's item list.
        List<GUIDebugMenuEntry> items = GUIDebugMenuEntrySubmenu.QueryCurrentValue(cheats);
        items.Add(new GUIDebugMenuEntryValueType<bool>(Define("God mode", menu, cheats, e => sGodMode, v => sGodMode = (bool)v, null, null)));
        items.Add(new GUIDebugMenuEntryValueType<float>(Define("Speed", menu, cheats, e => sSpeed, v => sSpeed = (float)v, 0.0f, 4.0f)));
        items.Add(new GUIDebugMenuEntryValueType<Difficulty>(Define("Difficulty", menu, cheats, e => sDifficulty, v => sDifficulty = (Difficulty)v, null, null)));
        items.Add(new GUIDebugMenuEntryValueType<string>(Define("Player name", menu, cheats, e => sPlayerName, v => sPlayerName = (string)v, null, null)));

        string before = Values();

        // Each request applies to the next OnGUI pass.
        UIHost.ClickGUI("DEBUG");
        EngineHost.Step();
        UIHost.ClickGUI("[+] Cheats");
        EngineHost.Step();
        Console.WriteLine("Panel: " + string.Join(" | ", Controls()));

        UIHost.ClickGUI("God mode");
        UIHost.SetGUISlider("Speed", 0.75f);
        UIHost.ClickGUI("Difficulty");
        UIHost.SetGUIText("Player name", "Weiss");
        EngineHost.Step();
        EngineHost.Step();
        Console.WriteLine("Before: " + before);
        Console.WriteLine("After:  " + Values());
        Console.WriteLine("Panel: " + string.Join(" | ", Controls()));

        string command = "MathFX.Sinerp, 0, 10, 0.5;";
        int resultCode;
        object result = DebugCommandExecutor.Execute(command, out resultCode);
        Console.WriteLine(string.Format("Execute(\"{0}\") = {1}, result code {2}", command, result, resultCode));
    }

    static GUIDebugMenuItemDefinition Define(string label, GUIDebugMenu menu, GUIDebugMenuEntrySubmenu parent,
        Func<GUIDebugMenuEntry, object> query, Action<object> update, object minimum, object maximum)
    {
        GUIDebugMenuItemDefinition definition = new GUIDebugMenuItemDefinition();
        definition.label = label;
        definition.parentMenu = menu;
        definition.parentItem = parent;
        definition.queryCurrentValue = query;
        definition.updateCallback = update;
        definition.minimumValue = minimum;
        definition.maximumValue = maximum;
        return definition;
    }

    static string Values()
    {
        return string.Format("God mode={0}, Speed={1}, Difficulty={2}, Player name={3}", sGodMode, sSpeed, sDifficulty, sPlayerName);
    }

    static List<string> Controls()
    {
        List<string> texts = new List<string>();
        foreach (GUIControl control in UIHost.LastGUIControls())
        {
            texts.Add(control.ToString().Replace(Environment.NewLine, " "));
        }
        return texts;
    }
}
