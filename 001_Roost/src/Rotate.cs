using UnityEngine;

public class Rotate : MonoBehaviour {

    [SerializeField]
    private bool m_rotateSide = false;

    [SerializeField]
    private bool m_rotateAngle = false;

    [SerializeField]
    private bool m_rotateAlt = false;

    [SerializeField]
    private bool m_rotateSideAlt = false;

    [SerializeField]
    private float m_rotationAmount = 250.0f;

    [SerializeField]
    private bool m_rotateUp = true;

    private Renderer m_renderer;

    public float RotationAmount
    {
        get { return m_rotationAmount; }
        set { m_rotationAmount = value; }
    }

    private void Awake()
    {
        m_renderer = GetComponent<Renderer>();
    }

    void Update()
    {
        // Early out if we don't want to rotate
        if (m_renderer == null || !m_renderer.enabled)
        {
            return;
        }

        if (m_rotateUp)
        {
            // Rotate takes an Euler vector in local space by default, so this turns about the
            // object's own right axis.
            transform.Rotate(Vector3.right * m_rotationAmount * Time.deltaTime); // Rotate up
        }

        if (m_rotateSide)
        {
            // Writing eulerAngles directly adds to the Y angle about the world axis, unlike the
            // local Rotate calls.
            Vector3 currentRotation = transform.eulerAngles;
            currentRotation.y += (m_rotationAmount * Time.deltaTime);
            transform.eulerAngles = currentRotation;
        }

        if(m_rotateAngle)
        {
            transform.Rotate(Vector3.up * m_rotationAmount * Time.deltaTime); // Rotate angle to y(-90->90)
        }

        if (m_rotateAlt)
        {
            Vector3 currentRotation = transform.eulerAngles;
            currentRotation.z += (m_rotationAmount * Time.deltaTime); // rotate alt
            transform.eulerAngles = currentRotation;
        }

        if (m_rotateSideAlt)
        {
            // Spins about the local Y axis at the rotation amount in degrees per second.
            transform.Rotate(0, m_rotationAmount * Time.deltaTime, 0); // rotate side alt 
        }
    }

}
