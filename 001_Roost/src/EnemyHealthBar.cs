/*
 * Draws a world-space enemy health bar on top of WorldWidget, which follows the target and fades
 * the bar in or out; ShowWidget keeps it visible only while health is strictly between 0 and 1.
 * SetBarWidth sets the full width first. Each UpdateHealth call then scales the fill and the
 * overlay to that width and tints the fill. When health has dropped since the last call,
 * UpdateHealth also starts a short overlay flash.
 */
using UnityEngine;
using System.Collections;
using Roost;
using Debug = Roost.Debug;
using UnityEngine.UI;

public class EnemyHealthBar : WorldWidget
{
    // Config

    [SerializeField] private RectTransform m_rectTransform; // the transform of the entire bar
    [SerializeField] private Image m_healthBarImage;        // the image of the health bar itself
    [SerializeField] private Image m_overlayImage;          // the image of the flashing overlay
    // Config


    // Constants

    private readonly Color StartColor = new Color(1f, 0.5f, 0f, 1f);
    /// <summary>
    /// The fill color is lerped from StartColor at 0 health to this color at full health; for
    /// example, 0.5 gives (0.5, 0.75, 0.35, 1).
    /// </summary>
    private readonly Color EndColor = new Color(0f, 1f, 0.7f, 1f);
    // Constants


    // Local State

    private float m_lastPercentage = 0f;
    // Local State





    // Properties
    // --------------------------------------------------

    // Hide health bar at full health
    protected override bool ShowWidget { get { return m_lastPercentage > 0 && m_lastPercentage < 1f; } }




    // Public Functions
    // --------------------------------------------------

    public override void Initialize(Transform target)
    {
        base.Initialize(target);

        Debug.Assert(m_rectTransform != null);
        Debug.Assert(m_healthBarImage != null);
    }

    public void SetBarWidth(float barWidth)
    {
        // This sets the outer width and the fill width but not the overlay width. UpdateHealth
        // takes the fill width from the outer width, so call this first.
        m_rectTransform.sizeDelta = m_rectTransform.sizeDelta.SetVector2X(barWidth);
        m_healthBarImage.rectTransform.sizeDelta = m_healthBarImage.rectTransform.sizeDelta.SetVector2X(barWidth);
    }

    public void UpdateHealth(float healthPercentage)
    {
        // m_lastPercentage starts at 0, so the first update never flashes; only a drop below the
        // previous value does.
        if (healthPercentage < m_lastPercentage)
        {
            StartCoroutine(FlashOverlay(1f, 0f, 0.1f));
        }
        m_lastPercentage = healthPercentage;

        // The fill width is the outer width times the fraction, for example 200 * 0.25 = 50, and
        // the overlay is then matched to the fill.
        m_healthBarImage.rectTransform.sizeDelta = m_healthBarImage.rectTransform.sizeDelta.SetVector2X(m_rectTransform.sizeDelta.x * healthPercentage);
        m_overlayImage.rectTransform.sizeDelta = m_overlayImage.rectTransform.sizeDelta.SetVector2X(m_healthBarImage.rectTransform.sizeDelta.x);

        m_healthBarImage.color = Color.Lerp(StartColor, EndColor, healthPercentage);
    }

    private IEnumerator FlashOverlay(float fromAlpha, float toAlpha, float timeSeconds)
    { 
        // Alpha runs from fromAlpha to toAlpha over timeSeconds, updated once per frame. The
        // overlay's other color channels keep their current values.
        var timer = new Timer(timeSeconds);
        var color = m_overlayImage.color;
        while (!timer.HasElapsed)
        {
            color.a = Mathf.Lerp(fromAlpha, toAlpha, timer.Progress01);
            m_overlayImage.color = color;
            yield return new WaitForEndOfFrame();
        }
    }
}
