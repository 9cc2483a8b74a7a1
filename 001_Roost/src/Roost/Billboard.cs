namespace Roost
{
    using UnityEngine;

    public class Billboard : MonoBehaviour
    {

        /// <summary>
        /// Set eulerAngles to camera
        /// </summary>
        private void Update()
        {
            if (Camera.main != null)
            {
                // Set the look rotation to camera
                transform.LookAt(transform.position + Camera.main.transform.rotation * Vector3.forward,
                    Camera.main.transform.rotation * Vector3.up);
            }
        }
    }
}
