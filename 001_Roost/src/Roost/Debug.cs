namespace Roost
{
    /// <summary>
    /// The game's logging front: forwards to UnityEngine.Debug, as Unity's own Debug does.
    /// </summary>
    public static class Debug
    {
        public static bool isDebugBuild
        {
            get { return UnityEngine.Debug.isDebugBuild; }
        }

        /// <summary>
        /// Logs an error when the condition is false; execution goes on.
        /// </summary>
        public static void Assert(bool condition)
        {
            if (!condition)
            {
                UnityEngine.Debug.LogError("Assertion failed");
            }
        }

        public static void Log(object message)
        {
            UnityEngine.Debug.Log(message);
        }

        public static void LogWarning(object message)
        {
            UnityEngine.Debug.LogWarning(message);
        }

        public static void LogError(object message)
        {
            UnityEngine.Debug.LogError(message);
        }
    }
}
