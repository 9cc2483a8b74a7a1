/*
 * Serializable settings bundle that exposes read-only delay values for an encounter: a minimum and
 * maximum delay pair, a toggle for delaying elites with its own delay, and a delay before a second
 * wave. The values are set in the editor and read only through the getters.
 */
using UnityEngine;

// EncounterAdvanced
//
// Wraps up the advanced data for an enemy encounter 
// 
[System.Serializable]
public class EncounterAdvanced
{
    [SerializeField]
    private bool m_delayElites;

    [SerializeField]
    private float m_minDelay = 0.5f;

    [SerializeField]
    private float m_maxDelay = 1.5f;

    [SerializeField]
    private float m_delayBeforeElites = 10.0f;

    [SerializeField]
    private float m_delayBeforeWaveTwo = 15.0f;

    public float MinDelay
    {
        get
        {
            return m_minDelay;
        }
    }

    public float MaxDelay
    {
        get
        {
            return m_maxDelay;
        }
    }

    public bool DelayElites
    {
        get
        {
            return m_delayElites;
        }
    }

    public float DelayBeforeElites
    {
        get
        {
            return m_delayBeforeElites;
        }
    }

    public float DelayBeforeWaveTwo
    {
        get
        {
            return m_delayBeforeWaveTwo;
        }
    }


};
