/*
 * Extends the UI Button with menu sounds and a description line. Hovering selects the button only
 * when the mouse actually moved. Selecting plays the select sound and shows this button's
 * description, and deselecting hides and clears it. Submit and click play the override sound, or
 * else the default menu sound, before the normal button behavior runs.
 */
using Roost;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ShellUIButton : Button
{
    [SerializeField]
    string m_description = string.Empty;
    [SerializeField]
    Text m_descriptionText;
    [SerializeField]
    SoundEffect m_overrideSoundEffect;

    /// <summary>
    /// Base hover handling is not called; hover only moves selection when input reports mouse
    /// movement, so a cursor resting over the button does not take selection.
    /// </summary>
    public override void OnPointerEnter(PointerEventData eventData)
    {
        if (this.IsInteractable() &&
            EventSystem.current != null &&
            gameObject != null &&
            ApplicationManager.Instance.PlayerInput.DidMouseMove)
        {
            EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }

    public override void OnSelect(BaseEventData eventData)
    {
        Compiler.Unused(m_descriptionText);
        if (this.IsInteractable())
        {
            UIManager.Instance.PlaySoundEffect(UIManager.Instance.UISounds.MenuSelect);
        }
        if (m_descriptionText != null)
        {
            m_descriptionText.gameObject.SetActive(true);
            m_descriptionText.text = m_description;
        }

        base.OnSelect(eventData);
    }

    /// <summary>
    /// Base runs first, then the shared description text is hidden and cleared; the next selected
    /// button fills it again.
    /// </summary>
    public override void OnDeselect(BaseEventData eventData)
    {
        base.OnDeselect(eventData);

        if (m_descriptionText != null)
        {
            m_descriptionText.gameObject.SetActive(false);
            m_descriptionText.text = string.Empty;
        }
    }

    public override void OnSubmit(BaseEventData eventData)
    {
        if (this.IsInteractable())
        {
            UIManager.Instance.PlaySoundEffect(m_overrideSoundEffect != null ? m_overrideSoundEffect : UIManager.Instance.UISounds.MenuOpened);
        }
        base.OnSubmit(eventData);
    }

    public override void OnPointerClick(PointerEventData eventData)
    {
        if (this.IsInteractable())
        {
            UIManager.Instance.PlaySoundEffect(m_overrideSoundEffect != null ? m_overrideSoundEffect : UIManager.Instance.UISounds.MenuOpened);
        }
        base.OnPointerClick(eventData);
    }
}
