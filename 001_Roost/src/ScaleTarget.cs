using UnityEngine;

/// <summary>
/// This class will scale object on Z axis in direction on a target
/// </summary>
public class ScaleTarget : MonoBehaviour
{
    private BaseEntity m_target;

    /// <summary>
    /// Set target that this script will scale towards
    /// </summary>
    /// <param name="newTarget">Target of instantiating projectile</param>
    public void SetTarget(BaseEntity newTarget)
    {
        m_target = newTarget;
    }

    /// <summary>
    /// Update the rotation and scale of the gameObject, if it has a target
    /// </summary>
    private void Update()
    {
        // Only if there is a target
        if (m_target)
        {
            // Rotate gameObject towards target
            Vector3 targetDir = m_target.Center() - transform.position;
            // The facing and the length both use the target's centre, so the beam reaches it.
            Quaternion targetRotation = Quaternion.LookRotation(targetDir);

            //Get distance from this to target
            float distance = Vector3.Distance(transform.position, m_target.Center());

            //Set scaling on z-axis after distance towards target
            transform.localScale = new Vector3(1, 1, distance);

            //Set rotation towards target
            transform.rotation = targetRotation;
        }
    }
}
