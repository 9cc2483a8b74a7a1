/*
 * Swings a required Light's intensity back and forth between two values on a triangle wave driven
 * by game time.
 */
using UnityEngine;

[RequireComponent(typeof(Light))]
public class LightFlicker : MonoBehaviour
{
    [SerializeField]
    private float m_baseIntensity = 10.00F;

    [SerializeField]
    private float m_targetIntensity = 1.00F;

    [SerializeField]
    private float m_speed = 1.00F;

    private float m_loopTimer;
    private Light m_light;

    private void Awake()
    {
        m_light = GetComponent<Light>();
        Roost.Debug.Assert(m_light != null);
    }

    void Update()
    {
        // PingPong rises 0 to 1 and back, so with speed 1 a cycle takes two seconds; at time 0.5
        // the defaults give 5.5.
        m_loopTimer = Mathf.PingPong(m_speed * Time.time, 1.00F);
        m_light.intensity = Mathf.Lerp(m_targetIntensity, m_baseIntensity, m_loopTimer);
    }
}
