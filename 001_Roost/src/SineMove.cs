using UnityEngine;

public class SineMove : MonoBehaviour
{
    private Vector3 axis;
    private Vector3 pos;

    /// <summary>
    /// Set movement speed of gameObject
    /// </summary>
    public float MoveSpeed = 5.0f;

    /// <summary>
    /// Set frequency of gameObject (sineWave with)
    /// </summary>
    public float frequency = 20.0f;

    /// <summary>
    /// Set magnitude of gameObject (sinc wave)
    /// </summary>
    public float magnitude = 0.5f;

    /// <summary>
    /// Start funciton to calculate movement around gameObject
    /// </summary>
    private void Start()
    {
        // The base position is tracked separately so the wave offset never accumulates.
        pos = transform.position;
        axis = transform.up;
    }

    /// <summary>
    /// Update the move position of gameObject
    /// </summary>
    private void Update()
    {
        pos += transform.forward * Time.deltaTime * MoveSpeed;
        // The offset is recomputed each frame from time; at frequency 20 the period is about 0.31
        // seconds and the amplitude is magnitude units along the starting up axis.
        transform.position = pos + axis * Mathf.Sin(Time.time * frequency) * magnitude;
    }
}
