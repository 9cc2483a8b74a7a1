/*
 * Drives a row of pips: SetTotalPips shows the first N pips and SetFullPips fills the first N, and
 * each clamps N to the pip count.
 */
using Roost;
using UnityEngine;

public class PipBar : MonoBehaviour
{
    [SerializeField]
    RectTransform m_frame;
    [SerializeField]
    Pip[] m_pips = new Pip[0];
    [SerializeField]
    float[] m_widths = new float[0];

    public void SetTotalPips(int totalPips)
    {
        totalPips = Mathf.Clamp(totalPips, 0, m_pips.Length);
        for (int i = 0; i < m_pips.Length; ++i)
        {
            m_pips[i].gameObject.SetActive(i < totalPips);
        }

        // The frame width comes from m_widths indexed by count minus one, so 3 pips use
        // m_widths[2]; zero pips or a too-short table leave the width unchanged.
        if (m_frame != null && m_widths.Length > (totalPips - 1) && totalPips > 0)
        {
            m_frame.sizeDelta = Util.SetVector2X(m_frame.sizeDelta, m_widths[totalPips - 1]);
        }
    }

    public void SetFullPips(int fullPips)
    {
        fullPips = Mathf.Clamp(fullPips, 0, m_pips.Length);
        for (int i = 0; i < m_pips.Length; ++i)
        {
            m_pips[i].Full.SetActive(i < fullPips);
        }
    }
}
