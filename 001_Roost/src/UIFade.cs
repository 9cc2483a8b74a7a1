/*
 * Fades a CanvasGroup once when the object starts. After m_delaySeconds, it moves alpha from
 * m_startAlpha to m_endAlpha over m_fadeSeconds, with the curve reshaping the timer's progress,
 * and then sets the exact end value.
 */
using UnityEngine;
using System.Collections;
using Roost;
using Debug = Roost.Debug;

public class UIFade : MonoBehaviour
{
    // Editor

    [SerializeField] private float m_delaySeconds = 0f;
    [SerializeField] private float m_endAlpha;
    [SerializeField] private CanvasGroup m_canvasGroup;
    [SerializeField] private float m_fadeSeconds = 1f;
    [SerializeField] private float m_startAlpha = 1f;
    // Editor 

    [SerializeField] private AnimationCurve m_animationCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f)); 





    // MonoBehaviour Functions
    // --------------------------------------------------

    private IEnumerator Start()
    {
        Debug.Assert(m_canvasGroup != null);

        yield return new WaitForSeconds(m_delaySeconds); 

        var timer = new Timer(m_fadeSeconds);
        while (!timer.HasElapsed)
        {
            // The curve turns progress into the lerp factor and is linear by default. Clamp01
            // keeps alpha within 0-1 even if the curve returns values outside that range.
            m_canvasGroup.alpha = Mathf.Clamp01(Mathf.Lerp(m_startAlpha, m_endAlpha, m_animationCurve.Evaluate(timer.Progress01)));
            yield return new WaitForEndOfFrame();
        }
        // Sets the exact end value, because the last loop frame can stop short of progress 1.
        m_canvasGroup.alpha = m_endAlpha;
    }
}
