/*
 * Tests the debug tools: DebugCommandExecutor running a command of a qualified static method
 * followed by comma-separated arguments and a closing ';', the generic numeric mapping between a
 * value and the 0..1 range, and GUIDebugMenu's toolbar and submenu state. Menu tests build the
 * menu from a prefab, add submenus with AddSubmenu, then queue simulated GUI clicks and step a
 * frame so the menu handles them.
 */
using UnityEngine;
using Xunit;

public class DebugMenuTests
{
    [Fact]
    public void TerminatedCommandCallsTheMethodWithTheParsedArguments()
    {
        int resultCode;
        // The command calls Math.Pow(2, 10), whose double result 1024 comes back with code 0.
        object result = DebugCommandExecutor.Execute("System.Math.Pow, 2, 10;", out resultCode);

        Assert.Equal(0, resultCode);
        Assert.Equal(1024.0, result);
    }

    /// <summary>
    /// Each command fails in one way: no closing ';', too few arguments for Pow, or an unknown
    /// type; each gives a non-zero code and a null result.
    /// </summary>
    [Theory]
    [InlineData("System.Math.Pow, 2, 10")]
    [InlineData("System.Math.Pow, 2;")]
    [InlineData("NoSuchType.Pow, 2, 10;")]
    public void BadCommandGivesAFailingResultCode(string command)
    {
        int resultCode;
        object result = DebugCommandExecutor.Execute(command, out resultCode);

        Assert.NotEqual(0, resultCode);
        Assert.Null(result);
    }

    /// <summary>
    /// A value maps to (value - minimum) / (maximum - minimum), so -5 in [-10, 0] gives 0.5; the
    /// mapping back is expected to return the same integer.
    /// </summary>
    [Theory]
    [InlineData(0, 0, 10, 0.0)]
    [InlineData(10, 0, 10, 1.0)]
    [InlineData(5, 0, 10, 0.5)]
    [InlineData(-5, -10, 0, 0.5)]
    public void NumericValueNormalisesAndDenormalises(int value, int minimum, int maximum, double normalised)
    {
        Assert.Equal(normalised, GUIDebugMenuEntryValueType<int>.NormalizeNumericValue(value, minimum, maximum), 6);
        Assert.Equal(value, GUIDebugMenuEntryValueType<int>.DenormalizeNumericValue(normalised, minimum, maximum));
    }

    [Fact]
    public void DenormaliseSnapsNearTheEndsToTheLimits()
    {
        // 0.99995 scaled to [1, 3] is 2.9999 and 0.00005 is 1.0001, yet exact ends are expected,
        // so values this close to an end snap to the limit.
        Assert.Equal(3.0f, GUIDebugMenuEntryValueType<float>.DenormalizeNumericValue(0.99995, 1.0f, 3.0f));
        Assert.Equal(1.0f, GUIDebugMenuEntryValueType<float>.DenormalizeNumericValue(0.00005, 1.0f, 3.0f));
    }

    [Fact]
    public void ToolbarButtonOpensItsSubmenuAndClosesItAgain()
    {
        EngineHost.Reset();
        GUIDebugMenu menu = MakeMenu();
        GUIDebugMenuEntrySubmenu cheats = AddSubmenu(menu, menu.GetRootMenu(), "Cheats");
        menu.SetExpanded(true);

        // A closed submenu's toolbar button reads "[+] label"; after the click the root's
        // selection is expected at index 0, and "[-] label" closes it and clears the selection.
        UIHost.ClickGUI("[+] Cheats");
        EngineHost.Step();
        Assert.Same(cheats, menu.GetActiveSubmenu());
        Assert.Equal(0, menu.GetRootMenu().GetSelectedItemIndex());

        UIHost.ClickGUI("[-] Cheats");
        EngineHost.Step();
        Assert.Null(menu.GetActiveSubmenu());
        Assert.Equal(GUIDebugMenu.kInvalidItemIndex, menu.GetRootMenu().GetSelectedItemIndex());
    }

    [Fact]
    public void CollapsingTheMenuClosesEveryOpenSubmenu()
    {
        EngineHost.Reset();
        GUIDebugMenu menu = MakeMenu();
        GUIDebugMenuEntrySubmenu cheats = AddSubmenu(menu, menu.GetRootMenu(), "Cheats");
        GUIDebugMenuEntrySubmenu more = AddSubmenu(menu, cheats, "More");

        // "DEBUG" expands the menu, "[+] Cheats" opens the first level and "More..." the nested
        // submenu, all handled in the one step that follows.
        UIHost.ClickGUI("DEBUG");
        UIHost.ClickGUI("[+] Cheats");
        UIHost.ClickGUI("More...");
        EngineHost.Step();
        Assert.Same(more, menu.GetActiveSubmenu());

        // Collapsing is expected to close the nested submenu and its parent and clear the root's
        // selection.
        menu.SetExpanded(false);
        EngineHost.Step();
        Assert.Null(menu.GetActiveSubmenu());
        Assert.Equal(GUIDebugMenu.kInvalidItemIndex, menu.GetRootMenu().GetSelectedItemIndex());
    }

    // From a prefab, as in a scene: its serialized lists are loaded (empty) before Awake runs.
    static GUIDebugMenu MakeMenu()
    {
        return Object.Instantiate(EngineHost.MakePrefab<GUIDebugMenu>());
    }

    static GUIDebugMenuEntrySubmenu AddSubmenu(GUIDebugMenu menu, GUIDebugMenuEntrySubmenu parent, string label)
    {
        // The definition records the menu and the parent, and AddMenu registers the submenu
        // beneath that parent.
        GUIDebugMenuEntrySubmenu submenu = new GUIDebugMenuEntrySubmenu(GUIDebugMenuItemDefinition.CreateForSubmenu(label, menu, parent));
        menu.AddMenu(parent, submenu);
        return submenu;
    }
}
