/*
 * Steers an object like a homing projectile: each frame it turns toward a target point at a capped
 * angular rate and moves forward, so it curves in rather than flying straight. Until SetTarget is
 * called it aims at a point a fixed distance ahead of its starting pose. Once a target is set it
 * tracks the target collider's bounds centre, or the transform position when there is no collider.
 * An upward and sideways drift set through SetOffset is added only during an initial window,
 * spreading paths apart.
 */
using UnityEngine;

public class OrbitalFollow : MonoBehaviour
{
    private Transform m_target = null;
    private Collider m_targetCollider = null;

    private Vector3 m_targetPos = new Vector3();

    [SerializeField]
    private float rotateSpeed = 5.00F;

    [SerializeField]
    private float moveSpeed = 5.00F;

    [SerializeField]
    private float verticalOffset = 1.00F;

    [SerializeField]
    private float horizontalOffset = 1.00F;

    [SerializeField]
    private float baseTargetPosDistance = 10.00F;

    [SerializeField]
    private float accurateInTime = 0.50F;

    private void Start()
    {
        m_targetPos = transform.position + transform.forward * baseTargetPosDistance;
    }

    void Update ()
    {
        // The collider is checked first so the aim is the middle of its bounds rather than the
        // transform origin.
        if (m_targetCollider != null)
        {
            m_targetPos = m_targetCollider.bounds.center;
        }
        else if (m_target != null)
        {
            m_targetPos = m_target.position;
        }

        Vector3 targetDir = m_targetPos - transform.position;
        Quaternion targetRotation = Quaternion.LookRotation(targetDir);
        // rotateSpeed is in degrees per second; at 5 and 60 fps each frame turns at most about
        // 0.083 degrees.
        transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRotation, rotateSpeed * Time.deltaTime);
        // Translate works in local space by default, so this moves along the current facing.
        transform.Translate(Vector3.forward * moveSpeed * Time.deltaTime);

        // The sideways drift applies only while accurateInTime is positive, and counts it down.
        if (accurateInTime > 0.00F)
        {
            transform.position += transform.up * verticalOffset * Time.deltaTime;
            transform.position += transform.right * horizontalOffset * Time.deltaTime;
            accurateInTime -= Time.deltaTime;
        }
	}

    /// <summary>
    /// newTarget must not be null; the collider is looked up once here rather than every frame.
    /// </summary>
    public void SetTarget(BaseEntity newTarget)
    {
        m_target = newTarget.transform;
        m_targetCollider = m_target.GetComponent<Collider>();
    }

    /// <summary>
    /// Offsets are units per second along the object's right and up axes; for example, 1 over the
    /// default 0.5 s window drifts 0.5 units each way.
    /// </summary>
    public void SetOffset(float newHorizontalOffset, float newVerticalOffset)
    {
        horizontalOffset = newHorizontalOffset;
        verticalOffset = newVerticalOffset;
    }

}
