using UnityEngine;

/// <summary>
/// Per-platform look and size settings for the debug menu. Assets are matched against the running
/// platform by name, and the first match wins.
/// </summary>
public class GUIDebugMenuDisplaySettings : ScriptableObject
{
    // The names of the platforms this Display Settings can be used on. Whitespaces will be ignored and comparison is case insensitive.
    public string platformNames;

    // Skin. Will be used to extract information that affects how the current GUIDebugMenu looks.
    public GUISkin debugMenuSkin;

    // Texture to use by the toggle menu button.
    public Texture2D guiMenuToggleButtonTexture;

    // Generic colours with individual settings. Colours are saved in the Display Settings ScriptableObjects.
    public Color defaultColor       = Color.white;
    public Color booleanToggleColor = Color.white;
    public Color numericLabelColor  = Color.white;
    public Color numericSliderColor = Color.white;
    public Color enumLabelColor     = Color.white;
    public Color enumValueColor     = Color.white;
    public Color textLabelColor     = Color.white;
    public Color textValueColor     = Color.white;
    public Color submenuLabelColor  = Color.white;
    public Color callbackLabelColor = Color.white;

    // Decorator text.
    public string toolbarCollapsedPrefix = "[+]";   // Collapsed state indicating it can be expanded.
    public string toolbarExpandedPrefix  = "[-]";   // Expanded state indicating it can be collapsed.
    public string submenuPostfix         = "...";  

    // Data required for the display of the debug menu(s). Saved per platform Display Settings.
    public float guiMenuToggleButtonWidth = 64.0f;
    public string guiMenuToggleButtonLabel = "DEBUG";
    public float guiToolbarButtonWidth = 200;   
    public float guiElementHeight = 64;         
    public float guiDebugMenuWidth = 300;       
    /// <summary>
    /// Applied on each side of an entry both horizontally and vertically, so each entry's content
    /// shrinks by twice this value in each direction.
    /// </summary>
    public float guiElementPadding = 5.0f;      
    public float guiScrollBarThicknessHint = 18;
}
