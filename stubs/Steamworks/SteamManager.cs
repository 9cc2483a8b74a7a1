// Stand-in for the SteamManager sample script of Steamworks.NET: a lazily made DontDestroyOnLoad object that starts
// the in-process Steam session (Initialized is always true: the local user is signed in) and, each frame, raises the
// callbacks queued on earlier frames, as the real script does with SteamAPI.RunCallbacks.
using UnityEngine;
using Steamworks;

public class SteamManager : MonoBehaviour
{
    private static SteamManager s_instance;

    public static bool Initialized
    {
        get
        {
            EnsureRunning();
            return true;
        }
    }

    // After EngineHost.Reset the object is gone: a new one starts a fresh session (lobbies, presence, handlers).
    internal static void EnsureRunning()
    {
        if (s_instance == null)
        {
            s_instance = new GameObject("SteamManager").AddComponent<SteamManager>();
            SteamSession.Begin();
        }
    }

    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    private void Update()
    {
        SteamSession.Current.RunCallbacks();
    }
}
