/*
 * Moves a RectTransform along the line from m_positionA to m_positionB, where value 0 is A and 1
 * is B. SetTargetValue either jumps straight to the target or starts a Timer whose length scales
 * with the change in value. Update then interpolates from the starting value each frame until the
 * timer elapses.
 */
using UnityEngine;
using Roost;
using Debug = Roost.Debug;

public class UISlider : MonoBehaviour
{
    // Editor

    [SerializeField] private RectTransform m_positionA;
    [SerializeField] private RectTransform m_positionB;
    [SerializeField] private RectTransform m_target;
    [SerializeField] private float m_totalTime = 0.5f; // in seconds (from value 0 to value 1)
    // Editor

    private Timer m_timer;
    private float m_currentValue; // range 0-1
    private float m_startingValue;
    private float m_targetValue;
    private Vector3 m_aToB;





    // Public Functions
    // --------------------------------------------------

    public void SetTargetValue(float targetValue, bool immediate = false)
    {
        m_startingValue = m_currentValue;
        m_targetValue = targetValue;

        if (immediate)
        {
            m_currentValue = m_targetValue;
            m_timer = null;
            SetPosition();
        }
        else
        {
            // The duration is proportional to the change in value; for example, 0.2 to 0.8 with
            // m_totalTime 0.5 takes 0.3 s. A new call mid-move starts again from the current
            // value.
            m_timer = new Timer(Mathf.Abs((m_startingValue - m_targetValue)) * m_totalTime);
        }
    }






    // MonoBehaviour Functions
    // --------------------------------------------------
    private void Awake()
    {
        Debug.Assert(m_positionA != null);
        Debug.Assert(m_positionB != null);
        Debug.Assert(m_target != null);

        // Computed once in Awake from local positions, so later moves of A or B are not picked up.
        m_aToB = m_positionB.localPosition - m_positionA.localPosition;
    }

    private void Update()
    {
        if (m_timer != null)
        {
            if (!m_timer.HasElapsed)
            {
                m_currentValue = m_startingValue + (m_targetValue - m_startingValue) * m_timer.Progress01;
            }
            else if (m_timer.HasElapsed)
            {
                m_currentValue = m_targetValue;
                // Clearing the timer stops Update from moving the target until the next
                // SetTargetValue.
                m_timer = null;
            }

            SetPosition();
        }        
    }

    void SetPosition()
    {
        if (!float.IsNaN(m_currentValue)) // Runner game - not sure why m_currentValue was getting set to NaN at times..
        {
            // Values are clamped, so a target outside 0-1 stops at A or B, although the timer
            // still runs for the unclamped distance.
            m_target.localPosition = m_positionA.localPosition + m_aToB.normalized * m_aToB.magnitude * Mathf.Clamp(m_currentValue, 0.0f, 1.0f);
        }
    }
}
