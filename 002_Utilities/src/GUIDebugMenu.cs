/*
 * Hosts an immediate-mode GUI debug menu. A root submenu is drawn as a horizontal toolbar at the
 * top or bottom of the screen, with an optional toggle button to expand or collapse it, and the
 * submenu on top of the active-submenu stack is drawn as a panel placed under its selected toolbar
 * button. Awake chooses the display settings for the running platform before it builds the root,
 * because every size, colour and skin used while drawing comes from them. Entries read those
 * values through DisplaySettings. OnGUI draws the toolbar, then the active panel, and closes open
 * submenus while the menu is collapsed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public class GUIDebugMenu : MonoBehaviour
{
    public const int kInvalidItemIndex = -1;

    public enum eMenuLocation
    {
        Top = 0,
        Bottom,
    };

    [SerializeField]
    public eMenuLocation Location = eMenuLocation.Top;

    [SerializeField]
    public bool MenuToggleButton = true;

    [SerializeField]
    private bool InitiallyVisible = true;

    [SerializeField]
    private List<GUIDebugMenuDisplaySettings> PlatformSettingsList = null;

    [SerializeField]
    private bool PrecacheFontData = true;

    private GUIDebugMenuDisplaySettings mDisplaySettings = null;

    private GUIDebugMenuEntrySubmenu mRoot = null;
    /// <summary>
    /// The top of this stack is the submenu whose panel is drawn; SetActiveSubmenu pushes and
    /// PopActiveSubmenu pops, so nested submenus stack in the order they were opened.
    /// </summary>
    private Stack<GUIDebugMenuEntrySubmenu> mActiveSubmenuStack = null;
    /// <summary>
    /// Visibility is a counter, not a flag: the menu shows while it is above zero. Starting at 1,
    /// two SetVisible(false) calls leave -1, and two SetVisible(true) calls are then needed before
    /// it shows again.
    /// </summary>
    private int mShowMenuCount = 0;
    private bool mExpanded = false;

    private enum eMenuAnchor
    {
        _anchorLeft = 0,
        _anchorCenter,
        _anchorRight,
    };

    private static readonly string kPrecacheFontGlyphsString = @"abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789!@#$%^&*()-_+=~`[]{}|\:;""'<>,.?/ ";

    private struct CachedFont
    {
        public string   name;
        public int      size;
        public FontStyle style;
    };

    public GUIDebugMenuDisplaySettings DisplaySettings
    {
        get { return mDisplaySettings; }
    }

    void Awake() 
    {
        LoadPlatformSpecificDisplaySettings();
        
        // Turning off GUILayout skips Unity's layout pass for this component's OnGUI, so all
        // drawing here and in the entries must use explicit Rects.
        useGUILayout = false;
        
        mRoot = new GUIDebugMenuEntrySubmenu(GUIDebugMenuItemDefinition.CreateForSubmenu("Debug Menu", this, null));
        mActiveSubmenuStack = new Stack<GUIDebugMenuEntrySubmenu>();

        mShowMenuCount = InitiallyVisible ? 1 : 0;
        // With a toggle button the menu starts collapsed and waits for a click; without one, the
        // only way it is expanded is by starting visible.
        mExpanded = !MenuToggleButton && InitiallyVisible;
    }

    void Start() {}

    public bool GetVisible()
    {
        return (0 < mShowMenuCount) && (null != mRoot);
    }

    public void SetVisible(bool visible)
    {
        mShowMenuCount += (visible ? 1 : -1);
    }

    public bool GetExpanded()
    {
        return mExpanded;
    }

    public void SetExpanded(bool expanded)
    {
        mExpanded = expanded;
    }

    public bool ToolbarMenuScrolls()
    {
        // Compares the toolbar's full width with the screen width. With the default sizes, a 64
        // toggle button plus 5 items at 200 each gives 1064, which exceeds a 1024-pixel screen, so
        // the toolbar scrolls.
        return ((MenuToggleButton ? DisplaySettings.guiMenuToggleButtonWidth : 0) + (mRoot.GetItemCount() * mDisplaySettings.guiToolbarButtonWidth)) > Screen.width;
    }

    void OnGUIToggleButton( float top, float left )
    {
        float width = DisplaySettings.guiMenuToggleButtonWidth;
        float height = GetDefaultElementHeight();
        Rect buttonRect = new Rect(left, top, width, height);
        bool isExpanded = GetExpanded();
        if (null != DisplaySettings.guiMenuToggleButtonTexture)
        {
            if (GUI.Button(buttonRect, DisplaySettings.guiMenuToggleButtonTexture))
            {
                SetExpanded(!isExpanded);
            }
        }
        else
        {
            if (!string.IsNullOrEmpty(DisplaySettings.guiMenuToggleButtonLabel))
            {
                if (GUI.Button(buttonRect, DisplaySettings.guiMenuToggleButtonLabel))
                {
                    SetExpanded(!isExpanded);
                }
            }
        }

    }

    void OnGUI()
    {
        if (GetVisible() == false) return;

        bool toolbarScroll = ToolbarMenuScrolls();

        // A bottom toolbar sits one element height above the screen's lower edge; a top toolbar
        // starts at 0.
        float top = ((int)Location == (int)eMenuLocation.Top) ? 0 : (Screen.height - GetDefaultElementHeight());
        float left = 0;

        if (null != mDisplaySettings.debugMenuSkin)
        {
            GUI.skin = mDisplaySettings.debugMenuSkin;
        }

        // Menu Handle?
        if(MenuToggleButton)
        {
            OnGUIToggleButton(top, left);
                
            left += DisplaySettings.guiMenuToggleButtonWidth;
        }

        // At the bottom, a scrolling toolbar is lifted by the scroll-bar thickness so its
        // horizontal scroll bar still fits on screen; at the top nothing moves.
        top -= (((int)Location == (int)eMenuLocation.Top) ? 0 : (toolbarScroll ? mDisplaySettings.guiScrollBarThicknessHint : 0));

        // Root/Main title bar
        mRoot.OnGUI(top, left);

        // The panel is aligned using the root's selected index, item list and horizontal scroll,
        // so it stays under the toolbar button that opened it even after the toolbar is scrolled.
        GUIDebugMenuEntrySubmenu activeSubmenu = GetActiveSubmenu();
        if (null != activeSubmenu)
        {
            int currentItemIndex = mRoot.GetSelectedItemIndex();
            List<GUIDebugMenuEntry> itemList = mRoot.GetCurrentValue() as List<GUIDebugMenuEntry>;
            Vector2 scrollPosition = mRoot.GetScrollPosition();

            // Chooses where the panel hangs relative to its button. One item or fewer gives left.
            // An even count puts the first half left and the rest right, so with 4 items index 1
            // is left and index 2 is right. An odd count also centres the middle item, so with 5
            // items index 2 is centre.
            eMenuAnchor anchor = (eMenuAnchor)((1 < itemList.Count) ? ((0 == (itemList.Count & 1)) ? ((currentItemIndex < itemList.Count / 2) ? eMenuAnchor._anchorLeft : eMenuAnchor._anchorRight) : ((currentItemIndex < ((itemList.Count - 1) / 2)) ? eMenuAnchor._anchorLeft : ((currentItemIndex == ((itemList.Count - 1) / 2)) ? eMenuAnchor._anchorCenter : eMenuAnchor._anchorRight))) : 0);

            if (eMenuAnchor._anchorLeft == anchor)
            {
                left += currentItemIndex * mDisplaySettings.guiToolbarButtonWidth;
            }
            else if (eMenuAnchor._anchorCenter == anchor)
            {
                // Centres the panel on the button. With button width 200, menu width 300, scroll
                // hint 18 and index 2: 400 + (200 - 300 + 18) / 2 = 359.
                left += ((currentItemIndex * mDisplaySettings.guiToolbarButtonWidth) + (mDisplaySettings.guiToolbarButtonWidth - GetMenuWidth() + mDisplaySettings.guiScrollBarThicknessHint) / 2);
            }
            else
            {
                // Aligns the panel's right edge, less the scroll-bar hint, with the button's right
                // edge. With the same numbers: 400 + 200 - 300 + 18 = 318.
                left += ((currentItemIndex * mDisplaySettings.guiToolbarButtonWidth) + mDisplaySettings.guiToolbarButtonWidth - GetMenuWidth() + mDisplaySettings.guiScrollBarThicknessHint);
            }
            

            // A top menu drops the panel below the toolbar and its scroll bar. A bottom menu
            // raises the panel by its full expanded height above the toolbar and scroll bar.
            top = ((int)Location == (int)eMenuLocation.Top) ? top + GetDefaultElementHeight() + (toolbarScroll ? mDisplaySettings.guiScrollBarThicknessHint : 0) : Screen.height - GetDefaultElementHeight() - activeSubmenu.GetExpandedMenuHeight() - (toolbarScroll ? (mDisplaySettings.guiScrollBarThicknessHint) : 0);
            // Clamps to the screen top, so a panel taller than the space above a bottom toolbar
            // starts at 0 instead of off screen.
            top = Mathf.Max(top, 0);

            // Submenu Panel
            activeSubmenu.OnGUI(top, left - scrollPosition.x);
        }

        if (false == GetExpanded())
        {
            // While collapsed, closes the top submenu and re-reads the stack each time, stopping
            // only once GetActiveSubmenu returns null.
            while(null != activeSubmenu)
            {
                activeSubmenu.CloseSubmenu();
                activeSubmenu = GetActiveSubmenu();
            };
        }
    }

    public GUIDebugMenuEntrySubmenu GetRootMenu()
    {
        return mRoot;
    }

    public GUIDebugMenuEntrySubmenu GetActiveSubmenu()
    {
        return ((null != mActiveSubmenuStack) && (mActiveSubmenuStack.Count > 0)) ? mActiveSubmenuStack.Peek() : null;
    }

    public void SetActiveSubmenu(GUIDebugMenuEntrySubmenu submenu)
    {
        mActiveSubmenuStack.Push(submenu);
    }

    public GUIDebugMenuEntrySubmenu PopActiveSubmenu()
    {
        GUIDebugMenuEntrySubmenu previousSubmenu = null;
        if (0 < mActiveSubmenuStack.Count)
        {
            previousSubmenu = mActiveSubmenuStack.Pop();
        }
        // Resets the root's selection whenever the stack ends up empty, even if there was nothing
        // to pop.
        if (mActiveSubmenuStack.Count == 0)
        {
            mRoot.ResetSelectionData();
        }

        return previousSubmenu;
    }

    public float GetMenuWidth()
    {
        return mDisplaySettings.guiDebugMenuWidth;
    }

    public float GetDefaultElementHeight()
    {
        return mDisplaySettings.guiElementHeight;
    }

    public void AddMenu(GUIDebugMenuEntrySubmenu branchMenu, GUIDebugMenuEntrySubmenu childMenu)
    {
        // WARNING: No validation on branchMenu and branchMenu'scurrentValue
        if (mRoot == null)
        {
            // mRoot is already built in Awake, so the branch only becomes the root when this runs
            // before Awake. The child is then appended to the branch's item list without checks.
            mRoot = branchMenu;
        }

        List<GUIDebugMenuEntry> itemList = GUIDebugMenuEntrySubmenu.QueryCurrentValue(branchMenu);

        itemList.Add(childMenu);
    }

    private void LoadPlatformSpecificDisplaySettings()
    {
        String currentRuntimePlatform = GetRuntimePlatformString();

        Debug.Log(string.Format("RuntimePlatform= '{0}'", currentRuntimePlatform));

        if (0 < PlatformSettingsList.Count)
        {
            // A comma is appended to both sides so whole comma-separated names can be matched. For
            // example, "WindowsPlayer" becomes "windowsplayer,", which is found in
            // "osxplayer,windowsplayer," after the whitespace is stripped and the text is
            // lowercased.
            currentRuntimePlatform = currentRuntimePlatform.ToLower() + ",";

            foreach (GUIDebugMenuDisplaySettings displaySettings in PlatformSettingsList)
            {
                if ((null != displaySettings) && (false == string.IsNullOrEmpty(displaySettings.platformNames)))
                {
                    // Remove all whitespaces.
                    string platformNames = Regex.Replace(displaySettings.platformNames, @"\s+", string.Empty).ToLower() + ",";

                    // The first settings asset in list order whose names match wins, and the
                    // search stops there.
                    if (platformNames.Contains(currentRuntimePlatform))
                    {
                        mDisplaySettings = displaySettings;
                        break;
                    }
                }
            }
        }

        // With no match, a fresh settings instance supplies its field defaults; it has no skin, so
        // no glyphs are precached.
        if (null == mDisplaySettings)
        {
            mDisplaySettings = ScriptableObject.CreateInstance<GUIDebugMenuDisplaySettings>();
        }

        // Previously, a viable skin was absolutely required due to the fact that we needed (need) access to
        //  at least one Font, so that we could pre-cache its glyphs
        if (PrecacheFontData && (null != mDisplaySettings.debugMenuSkin))
        {
            Font overrideFont = mDisplaySettings.debugMenuSkin.font;

            GUIStyle[] theStyles = new GUIStyle[5] {
                mDisplaySettings.debugMenuSkin.button,
                mDisplaySettings.debugMenuSkin.toggle,
                mDisplaySettings.debugMenuSkin.label,
                mDisplaySettings.debugMenuSkin.textArea,
                mDisplaySettings.debugMenuSkin.textField,
            };

            bool useSkinFont = false;
            // Each style adds at most one entry, so five slots cannot overflow. cachedFontCount
            // tracks how many are filled.
            CachedFont[] cachedFonts = new CachedFont[theStyles.Length];
            int cachedFontCount = 0;
            
            for (int i = 0; i < theStyles.Length; i++)
            {
                // A dynamic font set on the style is precached at that style's size and font
                // style, once per distinct name, size and style combination.
                if ((null != theStyles[i].font) && theStyles[i].font.dynamic)
                {
                    if (false == CachedFontAlreadyCached(cachedFonts, cachedFontCount, theStyles[i].font.name, theStyles[i].fontSize, theStyles[i].fontStyle))
                    {
                        cachedFonts[cachedFontCount].name = theStyles[i].font.name;
                        cachedFonts[cachedFontCount].size = theStyles[i].fontSize;
                        cachedFonts[cachedFontCount].style = theStyles[i].fontStyle;

                        ++cachedFontCount;

                        StartCoroutine(PrecacheFontGlyphs(theStyles[i].font, theStyles[i].fontSize, theStyles[i].fontStyle, kPrecacheFontGlyphsString));
                    }
                }
                else if ((0 < theStyles[i].fontSize) || (FontStyle.Normal != theStyles[i].fontStyle))
                {
                    // Styles without their own font but with a non-default size or font style fall
                    // back to the skin font, when it is dynamic, at those settings.
                    if ((null != overrideFont) && overrideFont.dynamic)
                    {
                        if (false == CachedFontAlreadyCached(cachedFonts, cachedFontCount, overrideFont.name, theStyles[i].fontSize, theStyles[i].fontStyle))
                        {
                            cachedFonts[cachedFontCount].name = overrideFont.name;
                            cachedFonts[cachedFontCount].size = theStyles[i].fontSize;
                            cachedFonts[cachedFontCount].style = theStyles[i].fontStyle;

                            ++cachedFontCount;

                            StartCoroutine(PrecacheFontGlyphs(overrideFont, theStyles[i].fontSize, theStyles[i].fontStyle, kPrecacheFontGlyphsString));

                            useSkinFont |= (0 == theStyles[i].fontSize) && (FontStyle.Normal == theStyles[i].fontStyle);
                        }
                    }
                }
            }

            // Precaches the skin font at size 0 and normal style, which is what styles without
            // their own size or font style draw with.
            if ((false == useSkinFont) && (null != overrideFont))
            {
                StartCoroutine(PrecacheFontGlyphs(overrideFont, 0, FontStyle.Normal, kPrecacheFontGlyphsString));
            }
        }
    }

    private bool CachedFontAlreadyCached(CachedFont[] cachedFonts, int cachedFontCount, string name, int size, FontStyle style)
    {
        // Linear scan over the filled slots only; an entry counts as a match only if name, size
        // and style are all equal.
        for (int i = 0; i < cachedFontCount; i++)
        {
            if (string.Equals(cachedFonts[i].name, name) && (cachedFonts[i].size == size) && (cachedFonts[i].style == style))
            {
                return true;
            }
        }

        return false;
    }

    private IEnumerator PrecacheFontGlyphs(Font theFont, int fontSize, FontStyle style, string glyphs)
    {
        for (int i = 0; i < glyphs.Length; i++)
        {
            // Requests one glyph per frame, so a whole string takes as many frames as it has
            // characters, spreading the texture work across frames.
            theFont.RequestCharactersInTexture(glyphs[i].ToString(), fontSize, style);
            yield return null;
        }
    }

    private string GetRuntimePlatformString()
    {
        return Application.platform.ToString();
    }
}
