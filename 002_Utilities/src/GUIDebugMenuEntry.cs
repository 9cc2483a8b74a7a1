/// <summary>
///  Base class inherited by all entries in the graphical debug menu system.
/// </summary>
public class GUIDebugMenuEntry
{
    protected GUIDebugMenuItemDefinition mDefinition;
        
    public GUIDebugMenuEntry(GUIDebugMenuItemDefinition definition)
    {
        mDefinition = definition;
    }

    public object GetCurrentValue()
    {
        return mDefinition.queryCurrentValue(this);
    }

    public object GetMinimumValue()
    {
        return mDefinition.minimumValue;
    }

    public object GetMaximumValue()
    {
        return mDefinition.maximumValue;
    }

    public string GetLabel()
    {
        return mDefinition.label;
    }

    protected GUIDebugMenu GetParentMenu()
    {
        return mDefinition.parentMenu;
    }

    public GUIDebugMenuEntrySubmenu GetParentMenuItem()
    {
        return mDefinition.parentItem;
    }

    /// <summary>
    /// Must be called on a submenu entry: any other entry makes the cast return null, and reading
    /// its definition throws.
    /// </summary>
    public GUIDebugMenuEntrySubmenu GetRootMenuItem()
    {
        GUIDebugMenuEntrySubmenu rootEntry = this as GUIDebugMenuEntrySubmenu;

        // Root's parent will always be null and thus we will know when we have found our object of interest.
        while (null != rootEntry.mDefinition.parentItem)
        {
            rootEntry = rootEntry.mDefinition.parentItem;
        }

        return rootEntry;
    }

    /// <summary>
    /// Passes the new value to the definition's callback; the entry keeps no value of its own and
    /// reads it back through queryCurrentValue.
    /// </summary>
    public void OnChange(object newValue)
    {
        mDefinition.updateCallback(newValue);
    }

    public virtual bool OnGUI(float top, float left)
    {
        return false;
    }

    /// <summary>
    /// Zero when the entry has no parent menu, so entries not yet attached take no space.
    /// </summary>
    public virtual float GetHeight()
    {
        GUIDebugMenu parentMenu = GetParentMenu();
        return (null != parentMenu) ? parentMenu.GetDefaultElementHeight() : 0;
    }
}
