using UnityEngine;

namespace Roost
{
    /// <summary>
    /// Base of the managers that exist once. The first instance that initializes wins; a later one
    /// destroys its own GameObject. A type marked [PersistantSingleton] survives scene loads.
    /// </summary>
    public class Singleton_MonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T s_instance;

        // A destroyed instance compares equal to null (and a new one can take over), as Unity's objects do.
        public static T Instance
        {
            get { return s_instance; }
        }

        /// <summary>
        /// Returns false, and destroys the newcomer's GameObject, when another live instance exists.
        /// </summary>
        protected static bool InitializeSingletonInstance(T instance)
        {
            if (Instance != null && Instance != instance)
            {
                Destroy(instance.gameObject);
                return false;
            }

            s_instance = instance;
            if (typeof(T).IsDefined(typeof(PersistantSingletonAttribute), true))
            {
                DontDestroyOnLoad(instance.gameObject);
            }
            return true;
        }

        protected bool InitializeSingletonInstance()
        {
            return InitializeSingletonInstance(this as T);
        }
    }
}
