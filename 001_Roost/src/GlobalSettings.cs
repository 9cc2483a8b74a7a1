/*
 * Holds process-wide settings as static fields with built-in defaults, which Initialize overwrites
 * with values from Config.FindGlobal under keys that match the field names. Each typed parser
 * receives the field's current value as its fallback, so a missing or unparseable entry leaves the
 * setting as it was. Calling Initialize again re-reads the config on top of whatever values are
 * current. GameSetup is the exception: it is only read from config while it still holds Default.
 */
using UnityEngine;
using Roost;

public static class GlobalSettings
{
    /// <summary>
    /// Kept as is unless the Version config entry is present and non-empty.
    /// </summary>
    public static string Version                        = "DEFAULT";

    /// <summary>
    /// readonly, so Initialize never replaces it; DebugPlayerCount takes its starting value from
    /// it.
    /// </summary>
    public readonly static int MaxPlayersInRoom         = 4;

    // By default, we're not using the pre-defined contents of a level
    public static bool         UseCampaign              = false;
    public static string       CampaignID               = string.Empty;
    public static string       LevelID                  = string.Empty;
    public static bool         UseDebugSpawnPoint       = false;
    public static bool         OneHitKillMode           = false;
    public static bool         GodMode                  = false;
    public static bool         InfiniteSpecial          = false;
    public static int          StartingSkillPoints      = 0;
    public static int          StartingExperience       = 0;

    // Main GUI setting
    public static bool         ShowUI                   = true;
    public static bool         ShowCharacters           = true;

    // Spawning on by default
    public static bool         EnableEnemySpawns        = true;

    // Shows indicator of who has control over each entity
    public static bool         ShowAIOwnershipIndicator = false;

	// Camera / mouselook sensitivity
	public static float 	   MinMouseLookSensitivity  = 0.5f;
	public static float 	   MaxMouseLookSensitivity  = 3.5f;
	public static float 	   MinAnalogLookSensitivity = 1.0f;
    public static float        MaxAnalogLookSensitivity = 9.0f;
    public static float        CameraDistance           = -10.0f;
    public static float        CameraHeight             = 1.1f;
	public static bool		   SpawnEnemiesOnPlayer     = true;

    public static bool         ShowEnemyHealthNumbers   = false;

    /// <summary>
    /// Can be set before Initialize runs; a value other than Default then survives, because the
    /// config is only consulted while this is Default.
    /// </summary>
    public static ApplicationManager.GameSetup GameSetup = ApplicationManager.GameSetup.Default;
    public static string DebugEnemyID					= string.Empty;

    // Debug UI
    public static bool DebugUI = true;

    // Watermark
    public static bool ShowWatermark = true;
    public static string WatermarkMessage = "PRE-PRE-ALPHA BUILD";

    // All Abilities unlocked
    public static bool UnlockAllAbilities = false;

    // Save every X seconds
    public static float ProfileSaveIntervalSeconds = 5.0f;

    // Override the debug player count
    public static bool UseDebugPlayerCount = false;
    /// <summary>
    /// Static fields initialize in textual order, so MaxPlayersInRoom is already set here and this
    /// starts at 4.
    /// </summary>
    public static int DebugPlayerCount = MaxPlayersInRoom;

    public static int InactivityTimeoutSeconds = 300;

    // Voice / music / sound settings
    public static float MaxVoicedB      = 5.0f;
    public static float MinVoicedB      = -30.0f;
    public static float MaxSFXdB        = 0.0f;
    public static float MinSFXdB        = -30.0f;
    public static float MaxMusicdB      = 0.0f;
    public static float MinMusicdB      = -30.0f;

    public static void Initialize()
    {
        Version                         = ParseString("Version",                        Version);
        UseCampaign                     = ParseBool  ("UseCampaign",                    UseCampaign);
        CampaignID                      = ParseString("CampaignID",                     CampaignID);
        LevelID                         = ParseString("LevelID",                        LevelID);
        UseDebugSpawnPoint              = ParseBool  ("UseDebugSpawnPoint",             UseDebugSpawnPoint);
        OneHitKillMode                  = ParseBool  ("OneHitKillMode",                 OneHitKillMode);
        GodMode                         = ParseBool  ("GodMode",                        GodMode);
        InfiniteSpecial                 = ParseBool("InfiniteSpecial",                  InfiniteSpecial);
        StartingSkillPoints             = ParseInt   ("StartingSkillPoints",            StartingSkillPoints);
        StartingExperience              = ParseInt   ("StartingExperience",             StartingExperience);
        ShowUI                          = ParseBool  ("ShowUI",                         ShowUI);
        ShowCharacters                  = ParseBool  ("ShowCharacters",                 ShowCharacters);
        EnableEnemySpawns               = ParseBool  ("EnableEnemySpawns",              EnableEnemySpawns);
        ShowAIOwnershipIndicator        = ParseBool  ("ShowAIOwnershipIndicator",       ShowAIOwnershipIndicator);
        MinMouseLookSensitivity         = ParseFloat ("MinMouseLookSensitivity",        MinMouseLookSensitivity);
        MaxMouseLookSensitivity         = ParseFloat ("MaxMouseLookSensitivity",        MaxMouseLookSensitivity);
        MinAnalogLookSensitivity        = ParseFloat ("MinAnalogLookSensitivity",       MinAnalogLookSensitivity);
        MaxAnalogLookSensitivity        = ParseFloat ("MaxAnalogLookSensitivity",       MaxAnalogLookSensitivity);
        CameraDistance                  = ParseFloat ("CameraDistance",                 CameraDistance);
        CameraHeight                    = ParseFloat ("CameraHeight",                   CameraHeight);
        SpawnEnemiesOnPlayer            = ParseBool  ("SpawnEnemiesOnPlayer",           SpawnEnemiesOnPlayer);
        ShowEnemyHealthNumbers          = ParseBool  ("ShowEnemyHealthNumbers",         ShowEnemyHealthNumbers);
        // A GameSetup already changed from Default keeps its value; only an unchanged Default is
        // replaced by the config entry.
        if (GameSetup == ApplicationManager.GameSetup.Default)
        {
            GameSetup                   = ParseEnum<ApplicationManager.GameSetup>("GameSetup", GameSetup);
        }
        DebugEnemyID                    = ParseString("DebugEnemyID",                   DebugEnemyID);
        DebugUI                         = ParseBool  ("DebugUI",                        DebugUI);
        ShowWatermark                   = ParseBool  ("ShowWatermark",                  ShowWatermark);
        WatermarkMessage                = ParseString("WatermarkMessage",               WatermarkMessage);
        UnlockAllAbilities              = ParseBool  ("UnlockAllAbilities",             UnlockAllAbilities);
        ProfileSaveIntervalSeconds      = ParseFloat ("ProfileSaveIntervalSeconds",     ProfileSaveIntervalSeconds);
        UseDebugPlayerCount             = ParseBool  ("UseDebugPlayerCount",            UseDebugPlayerCount);
        DebugPlayerCount                = ParseInt   ("DebugPlayerCount",               DebugPlayerCount);
        InactivityTimeoutSeconds        = ParseInt   ("InactivityTimeoutSeconds",       InactivityTimeoutSeconds);
        MaxVoicedB                      = ParseFloat ("MaxVoicedB",                     MaxVoicedB);
        MinVoicedB                      = ParseFloat ("MinVoicedB",                     MinVoicedB);
        MaxSFXdB                        = ParseFloat ("MaxSFXdB",                       MaxSFXdB);
        MinSFXdB                        = ParseFloat ("MinSFXdB",                       MinSFXdB);
        MaxMusicdB                      = ParseFloat ("MaxMusicdB",                     MaxMusicdB);
        MinMusicdB                      = ParseFloat ("MinMusicdB",                     MinMusicdB);
    }

    static string ParseString(string key, string defaultValue)
    {
        // An empty config value counts as absent, so the config cannot set a string setting to
        // empty; the default is kept instead.
        var value = Config.FindGlobal(key);
        if (!string.IsNullOrEmpty(value))
        {
            return value;
        }

        return defaultValue;
    }

    static T ParseEnum<T>(string key, T defaultValue)
    {
        var enumType = typeof(T);
        var enumValue = defaultValue;
        try
        {
            var value = Config.FindGlobal(key);
            if (!string.IsNullOrEmpty(value))
            {
                // Parsing ignores case, so any casing of a member name matches that member.
                // Enum.Parse also accepts a plain number, which IsDefined then rejects unless it
                // matches a declared member; for example, 42 falls back to the default when no
                // member has that value.
                enumValue = (T)System.Enum.Parse(enumType, value, true);
                if (!System.Enum.IsDefined(enumType, enumValue))
                {
                    enumValue = defaultValue;
                }
            }
        }
        catch (System.Exception e)
        {
            // Text that names no member makes Enum.Parse throw; the exception is logged and the
            // default is kept.
            enumValue = defaultValue;
            UnityEngine.Debug.LogException(e);
        }
        return enumValue;
    }

    static bool ParseBool(string key, bool defaultValue)
    {
        bool result;
        // bool.TryParse accepts only true or false, ignoring case and surrounding whitespace; 1,
        // yes or a missing key leave the default.
        if (bool.TryParse(Config.FindGlobal(key), out result))
        {
            return result;
        }
        return defaultValue;
    }

    static int ParseInt(string key, int defaultValue)
    {
        int result;
        // TryParse reads with the current culture and also fails on overflow, so 3000000000 keeps
        // the default instead of wrapping.
        if (int.TryParse(Config.FindGlobal(key), out result))
        {
            return result;
        }
        return defaultValue;
    }

    static float ParseFloat(string key, float defaultValue)
    {
        float result;
        // The invariant culture fixes the decimal separator to a dot, so 0.5 parses the same under
        // any system locale. NumberStyles.Float allows a sign, an exponent and surrounding
        // whitespace but not group separators, so 1,5 keeps the default.
        if (float.TryParse(Config.FindGlobal(key), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out result))
        {
            return result;
        }
        return defaultValue;
    }
}
