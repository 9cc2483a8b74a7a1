/*
 * Stops the ParticleSystem on this object a set number of seconds after it starts; by default Stop
 * halts emission and lets live particles finish.
 */
using System.Collections;
using UnityEngine;

public class ParticleStop : MonoBehaviour
{
    private ParticleSystem m_thisParticleSystem;
    public float m_stopInSeconds = 1.00F;

    private void Start()
    {
        StartCoroutine(StopParticles());
    }

    private IEnumerator StopParticles()
    {
        m_thisParticleSystem = GetComponent<ParticleSystem>();

        yield return new WaitForSeconds(m_stopInSeconds);

        m_thisParticleSystem.Stop();
    }

}
