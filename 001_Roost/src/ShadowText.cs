/*
 * Keeps a regular and a shadow Text showing the same string. Reading returns the regular text, or
 * empty when it is unassigned, and writing updates whichever of the two are assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShadowText : MonoBehaviour
{
    public string text
    {
        get
        {
            return m_regularText != null ? m_regularText.text : string.Empty;
        }

        set
        {
            if (m_regularText != null)
            {
                m_regularText.text = value;
            }
            if (m_shadowText != null)
            {
                m_shadowText.text = value;
            }
        }
    }

    [SerializeField]
    Text m_regularText;
    [SerializeField]
    Text m_shadowText;
}
