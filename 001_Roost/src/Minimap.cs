/*
 * Holds minimap layout settings; Width reports the mask's sizeDelta width, or 0 when no mask is
 * assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class Minimap : MonoBehaviour
{
    public Mask Mask;
    public Transform Center;
    public RectTransform Border;
    public float Scale = 500;
    public float BorderThickness = 30;

    public float Width
    {
        get
        {
            if (Mask != null)
            {
                return Mask.rectTransform.sizeDelta.x;
            }
            else
            {
                return 0;
            }
        }
    }
}
