using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// A debug menu entry holding child entries. The root submenu (no parent item) draws as the
/// toolbar, one button per child submenu; any other submenu draws as a panel of its entries,
/// stacked top to bottom. Opening a submenu pushes it on the menu's stack of open submenus; only
/// the top one is drawn as a panel.
/// </summary>
public class GUIDebugMenuEntrySubmenu : GUIDebugMenuEntry
{
    private List<GUIDebugMenuEntry> mItems;
    private int mSelectedItemIndex;
    // Only x moves: the toolbar scrolls sideways when its buttons are wider than the screen.
    private Vector2 mScrollPosition;

    public GUIDebugMenuEntrySubmenu(GUIDebugMenuItemDefinition definition)
        : base(definition)
    {
        mItems = new List<GUIDebugMenuEntry>();
        mSelectedItemIndex = GUIDebugMenu.kInvalidItemIndex;
        mScrollPosition = Vector2.zero;
    }

    public static List<GUIDebugMenuEntry> QueryCurrentValue(GUIDebugMenuEntrySubmenu submenu)
    {
        return submenu.mItems;
    }

    public int GetItemCount()
    {
        return mItems.Count;
    }

    /// <summary>
    /// The index of the child submenu opened from this one, or kInvalidItemIndex.
    /// </summary>
    public int GetSelectedItemIndex()
    {
        return mSelectedItemIndex;
    }

    public void ResetSelectionData()
    {
        mSelectedItemIndex = GUIDebugMenu.kInvalidItemIndex;
    }

    public Vector2 GetScrollPosition()
    {
        return mScrollPosition;
    }

    /// <summary>
    /// The height of the open panel: its entries, plus the back button of a nested panel.
    /// </summary>
    public float GetExpandedMenuHeight()
    {
        float height = IsNested() ? GetHeight() : 0;
        foreach (GUIDebugMenuEntry item in mItems)
        {
            height += item.GetHeight();
        }
        return height;
    }

    /// <summary>
    /// Closes this submenu and every submenu opened above it on the menu's stack. Popping stops
    /// when the stack is empty, so a call on a submenu that is not open empties the stack.
    /// </summary>
    public void CloseSubmenu()
    {
        GUIDebugMenuEntrySubmenu closed = null;
        do
        {
            closed = GetParentMenu().PopActiveSubmenu();
            if (null != closed)
            {
                closed.ResetSelectionData();
            }
        } while ((null != closed) && (this != closed));

        if (null != GetParentMenuItem())
        {
            GetParentMenuItem().ResetSelectionData();
        }
    }

    public override bool OnGUI(float top, float left)
    {
        if (null == GetParentMenuItem())
        {
            OnGUIToolbar(top, left);
        }
        else
        {
            OnGUIPanel(top, left);
        }
        return false;
    }

    private bool IsNested()
    {
        return (null != GetParentMenuItem()) && (null != GetParentMenuItem().GetParentMenuItem());
    }

    private void OpenItem(int index)
    {
        mSelectedItemIndex = index;
        GetParentMenu().SetActiveSubmenu(mItems[index] as GUIDebugMenuEntrySubmenu);
    }

    /// <summary>
    /// Drawn only while the menu is expanded. A button opens its submenu, closing the one open
    /// before; the open one's button closes it again.
    /// </summary>
    private void OnGUIToolbar(float top, float left)
    {
        GUIDebugMenu menu = GetParentMenu();
        if (false == menu.GetExpanded())
        {
            return;
        }

        GUIDebugMenuDisplaySettings settings = menu.DisplaySettings;
        float buttonWidth = settings.guiToolbarButtonWidth;
        float height = menu.GetDefaultElementHeight();

        // A slider under the toolbar serves as its scroll bar, ranging over the part that does not fit.
        float overflow = left + mItems.Count * buttonWidth - Screen.width;
        mScrollPosition.x = (0 < overflow)
            ? GUI.HorizontalSlider(new Rect(left, top + height, Screen.width - left, settings.guiScrollBarThicknessHint), mScrollPosition.x, 0, overflow)
            : 0;

        for (int i = 0; i < mItems.Count; i++)
        {
            GUIDebugMenuEntrySubmenu submenu = mItems[i] as GUIDebugMenuEntrySubmenu;
            float buttonLeft = left + i * buttonWidth - mScrollPosition.x;
            // Buttons scrolled under the toggle button are not drawn.
            if ((null == submenu) || (buttonLeft < left))
            {
                continue;
            }

            bool selected = (i == mSelectedItemIndex);
            string prefix = selected ? settings.toolbarExpandedPrefix : settings.toolbarCollapsedPrefix;
            GUI.color = settings.submenuLabelColor;
            if (GUI.Button(new Rect(buttonLeft, top, buttonWidth, height), string.Format("{0} {1}", prefix, submenu.GetLabel())))
            {
                if (GUIDebugMenu.kInvalidItemIndex != mSelectedItemIndex)
                {
                    (mItems[mSelectedItemIndex] as GUIDebugMenuEntrySubmenu).CloseSubmenu();
                }
                if (false == selected)
                {
                    OpenItem(i);
                }
            }
            GUI.color = settings.defaultColor;
        }
    }

    /// <summary>
    /// Entries draw themselves; a child submenu draws as a button that opens it, and a nested
    /// panel starts with a button that goes back to the panel it was opened from.
    /// </summary>
    private void OnGUIPanel(float top, float left)
    {
        GUIDebugMenu menu = GetParentMenu();
        GUIDebugMenuDisplaySettings settings = menu.DisplaySettings;
        float padding = settings.guiElementPadding;
        float width = menu.GetMenuWidth() - 2 * padding - settings.guiScrollBarThicknessHint;
        float height = menu.GetDefaultElementHeight() - 2 * padding;

        GUI.color = settings.submenuLabelColor;
        if (IsNested())
        {
            if (GUI.Button(new Rect(left + padding, top + padding, width, height), string.Format("{0} {1}", settings.toolbarExpandedPrefix, GetLabel())))
            {
                CloseSubmenu();
            }
            top += GetHeight();
        }

        for (int i = 0; i < mItems.Count; i++)
        {
            GUIDebugMenuEntry item = mItems[i];
            if (item is GUIDebugMenuEntrySubmenu)
            {
                GUI.color = settings.submenuLabelColor;
                if (GUI.Button(new Rect(left + padding, top + padding, width, height), item.GetLabel() + settings.submenuPostfix))
                {
                    OpenItem(i);
                }
            }
            else
            {
                item.OnGUI(top, left);
            }
            top += item.GetHeight();
        }
        GUI.color = settings.defaultColor;
    }
}
