/*
 * Eases this object toward a target each frame, covering a fraction of the remaining gap so it
 * slows as it nears.
 */
using UnityEngine;

public class Follow: MonoBehaviour
{
    [SerializeField]
    private Transform m_target;

    [SerializeField]
    private float m_speed = 1.00F;

    void Update()
    {
        if (m_target != null)
        {
            // With speed 1 at 60 fps each frame closes about 1/60 of the gap; Lerp clamps a
            // product above 1, which snaps onto the target.
            transform.position = Vector3.Lerp(transform.position, m_target.position, m_speed * Time.deltaTime);
        }
    }

    /// <summary>
    /// Null is ignored, so this cannot clear a target.
    /// </summary>
    protected void SetFollowTarget(Transform target)
    {
        if (target != null)
        {
            m_target = target;
        }
    }
}
