/*
 * Holds the title and subtitle ShadowText references of a message widget.
 */
using UnityEngine;
using UnityEngine.UI;

public class TitleMessage : MonoBehaviour
{
    public ShadowText Title;
    public ShadowText Subtitle;
}
