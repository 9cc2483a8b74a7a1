/*
 * Resizes a UI bar: SetBarFullness sets a serialized Scrollbar's handle size, and SetWidth changes
 * the RectTransform width, which it looks up on first call.
 */
using UnityEngine;
using UnityEngine.UI;


public class Bar : MonoBehaviour
{
    [SerializeField]
    private Scrollbar m_scrollbar;
    private RectTransform m_rectTransform;

    public void SetBarFullness(float fullness)
    {
        if (m_scrollbar != null)
        {
            // Clamped to 0..1, so 1.4 shows a full bar and -0.2 an empty one.
            m_scrollbar.size = Mathf.Clamp01(fullness);
        }
    }

    public void SetWidth(float width)
    {
        if (m_rectTransform == null)
        {
            m_rectTransform = GetComponent<RectTransform>();
        }

        if (m_rectTransform != null)
        {
            Vector2 sizeDelta = m_rectTransform.sizeDelta;
            sizeDelta.x = width;
            m_rectTransform.sizeDelta = sizeDelta;
        }
    }
}
