/*
 * Slides the object each frame along a direction in its own local axes; an unnormalised direction
 * scales the speed by its length.
 */
using UnityEngine;

public class MoveObject : MonoBehaviour {

    [SerializeField]
    private Vector3 m_direction = Vector3.forward;

    [SerializeField]
    private float m_moveSpeed = 5.00F;

    void Update ()
    {
        transform.Translate(m_direction * m_moveSpeed * Time.deltaTime, Space.Self);
	}
	
}
