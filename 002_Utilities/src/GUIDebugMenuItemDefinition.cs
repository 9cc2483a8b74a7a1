using System;

/// <summary>
/// What a debug menu entry shows and does: its label, the menu and submenu it belongs to, how it
/// reads its current value and where it sends a new one. Values and limits are boxed; numeric
/// limits must be boxed as exactly the entry's value type.
/// </summary>
public class GUIDebugMenuItemDefinition
{
    public string label;
    public GUIDebugMenu parentMenu;
    public GUIDebugMenuEntrySubmenu parentItem;
    public Func<GUIDebugMenuEntry, object> queryCurrentValue;
    public Action<object> updateCallback;
    public object minimumValue;
    public object maximumValue;

    /// <summary>
    /// A submenu's value is its own list of child entries; a submenu takes no new value, so it has
    /// no update callback. parentItem is null for the root.
    /// </summary>
    public static GUIDebugMenuItemDefinition CreateForSubmenu(string label, GUIDebugMenu parentMenu, GUIDebugMenuEntrySubmenu parentItem)
    {
        GUIDebugMenuItemDefinition definition = new GUIDebugMenuItemDefinition();
        definition.label = label;
        definition.parentMenu = parentMenu;
        definition.parentItem = parentItem;
        definition.queryCurrentValue = (entry) => GUIDebugMenuEntrySubmenu.QueryCurrentValue(entry as GUIDebugMenuEntrySubmenu);
        return definition;
    }
}
