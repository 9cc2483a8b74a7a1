using System;

namespace Roost
{
    /// <summary>
    /// Marks a Singleton_MonoBehaviour whose instance is kept across scene loads (DontDestroyOnLoad).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PersistantSingletonAttribute : Attribute
    {
    }
}
