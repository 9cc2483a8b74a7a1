// Stand-in for Unity's Application, Time, Screen, Cursor and QualitySettings: plain values the game sets and reads
// back (nothing is drawn; the screen mode is kept in PlayerPrefs across runs); scenes and quitting go through
// EngineHost, and time advances one fixed step per frame.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        PS3 = 9,
        XBOX360 = 10,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        WebGLPlayer = 17,
        PS4 = 25,
        XboxOne = 27
    }

    public enum CursorLockMode
    {
        None = 0,
        Locked = 1,
        Confined = 2
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }

        public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
    }

    public static class Application
    {
        /// <summary>
        /// Fixed values, whatever the project settings: never the editor, always playing, always a
        /// Linux player, version always 1.0.
        /// </summary>
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static string version { get { return "1.0"; } }
        /// <summary>
        /// The working folder, not the player's data folder as in Unity.
        /// </summary>
        public static string dataPath { get { return Directory.GetCurrentDirectory(); } }

        /// <summary>
        /// A folder named PersistentData under the working folder, made on each read if missing,
        /// instead of Unity's per-user system folder.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Path.Combine(Directory.GetCurrentDirectory(), "PersistentData");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string loadedLevelName { get { return EngineHost.loadedLevelName; } }
        public static int loadedLevel { get { return EngineHost.loadedLevel; } }
        public static int levelCount { get { return EngineHost.sceneNames.Count; } }

        public static void LoadLevel(string name) { EngineHost.RequestLoad(name); }

        public static void LoadLevel(int index)
        {
            if (index < 0 || index >= EngineHost.sceneNames.Count)
            {
                Debug.LogError("Application.LoadLevel: no scene with index " + index);
                return;
            }
            EngineHost.RequestLoad(EngineHost.sceneNames[index]);
        }

        public static void Quit() { EngineHost.QuitRequested = true; }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
        public static float fixedDeltaTime { get { return EngineHost.FixedStep; } }
        public static float timeSinceLevelLoad { get { return time - EngineHost.levelLoadTime; } }

        // The frame clock, not the wall clock, so runs repeat exactly.
        public static float realtimeSinceStartup { get { return unscaledTime; } }

        internal static void Reset()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = 0f;
            timeScale = 1f;
            frameCount = 0;
        }
    }

    // The screen mode (size and fullscreen) lives in PlayerPrefs, under the keys the engine keeps it under, so the
    // mode set last is the one the next run starts in; the display runs at 60 Hz.
    public static class Screen
    {
        const string WidthKey = "Screenmanager Resolution Width";
        const string HeightKey = "Screenmanager Resolution Height";
        const string FullscreenKey = "Screenmanager Is Fullscreen mode";

        /// <summary>
        /// Three fixed 60 Hz modes, not the display's real list.
        /// </summary>
        static readonly Resolution[] modes =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 }
        };

        public static int width { get { return PlayerPrefs.GetInt(WidthKey, 1920); } }
        public static int height { get { return PlayerPrefs.GetInt(HeightKey, 1080); } }

        public static bool fullScreen
        {
            get { return PlayerPrefs.GetInt(FullscreenKey, 1) != 0; }
            set { PlayerPrefs.SetInt(FullscreenKey, value ? 1 : 0); }
        }

        public static Resolution[] resolutions { get { return (Resolution[])modes.Clone(); } }
        public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = 60 }; } }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            PlayerPrefs.SetInt(WidthKey, width);
            PlayerPrefs.SetInt(HeightKey, height);
            fullScreen = fullscreen;
        }

        /// <summary>
        /// The preferred refresh rate is ignored here, while Unity uses it for fullscreen modes.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
        {
            SetResolution(width, height, fullscreen);
        }
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class QualitySettings
    {
        static readonly string[] levels = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
        static int level = 3;

        public static string[] names { get { return (string[])levels.Clone(); } }
        public static int GetQualityLevel() { return level; }

        /// <summary>
        /// applyExpensiveChanges is ignored; an index out of range is clamped, so 9 gives 5 and -2
        /// gives 0.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true)
        {
            level = Math.Max(0, Math.Min(levels.Length - 1, index));
        }
    }
}
