using UnityEngine;

namespace Roost
{
    /// <summary>
    /// Holder that runs coroutines for objects that are not MonoBehaviours (game states, modes,
    /// challenges). It is kept across scene loads, so its coroutines are not stopped by them.
    /// </summary>
    public class CoroutineKeeper : MonoBehaviour
    {
        public static CoroutineKeeper Create()
        {
            GameObject holder = new GameObject("CoroutineKeeper");
            DontDestroyOnLoad(holder);
            return holder.AddComponent<CoroutineKeeper>();
        }

        /// <summary>
        /// Stops every coroutine it runs and destroys the holder.
        /// </summary>
        public void Release()
        {
            StopAllCoroutines();
            Destroy(gameObject);
        }
    }
}
