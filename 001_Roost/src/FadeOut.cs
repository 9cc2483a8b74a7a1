/*
 * Fades a renderer's material colour alpha, and the volume of any AudioSource on the same object,
 * from a starting to an ending value over a set time after an optional delay, and can then destroy
 * the object. Start launches the coroutine only when fading at start is enabled. The coroutine
 * reads the colour once and rewrites only its alpha each frame.
 */
using Roost;
using System.Collections;
using UnityEngine;

public class FadeOut : MonoBehaviour
{
    [SerializeField, Header("Renderer")]
    private Renderer m_renderer;

    [SerializeField, Header("Properties")]
    private bool m_fadeAtStart = true;

    [SerializeField]
    private bool m_destroyAfterFading = false;

    [SerializeField]
    private float m_startingAlpha = 1.00F;

    [SerializeField]
    private float m_endingAlpha = 0.00F;

    [SerializeField]
    private float m_delaySeconds = 0.00F;

    [SerializeField]
    private float m_fadeInSeconds = 1.00F;

    [SerializeField]
    private string m_colorName = "_TintColor";

    private void Start()
    {
        if (m_fadeAtStart)
        {
            StartCoroutine(FadeOut_Coroutine());
        }
    }

    IEnumerator FadeOut_Coroutine()
    {
        // Falls back to this object's own Renderer when none is assigned; if neither exists or it
        // is disabled, the fade is skipped but destruction below still runs.
        Renderer renderer = m_renderer ? m_renderer : GetComponent<Renderer>();
        AudioSource audioSource = GetComponent<AudioSource>();

        if (renderer && renderer.enabled)
        {
            yield return new WaitForSeconds(m_delaySeconds);

            Color color = renderer.material.GetColor(m_colorName);
            Timer timer = new Timer(m_fadeInSeconds);
            while (!timer.HasElapsed)
            {
                color.a = Mathf.Lerp(m_startingAlpha, m_endingAlpha, timer.Progress01);
                renderer.material.SetColor(m_colorName, color);

                if (audioSource != null)
                {
                    // Volume reuses the alpha range, so with the defaults of 1 and 0 the sound
                    // fades out in step, at 0.5 halfway through.
                    audioSource.volume = Mathf.Lerp(m_startingAlpha, m_endingAlpha, timer.Progress01);
                }

                yield return new WaitForEndOfFrame();
            }
        }
        
        if (m_destroyAfterFading)
        {
            Destroy(gameObject);
        }

    }

}
