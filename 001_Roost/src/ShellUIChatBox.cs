/*
 * Shows a scrolling chat log with an input field. Start clears both texts and hooks the field's
 * end-edit event, Initialize supplies the send and end-edit callbacks, and UpdateChatText replaces
 * the log when the given text changes. Typed text is sent only when Return ends the edit and the
 * text is non-empty. The log follows new lines only while the view is already near the bottom.
 */
using System;
using Roost;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Debug = Roost.Debug;

public class ShellUIChatBox : MonoBehaviour
{
    public CanvasGroup ChatBoxCanvasGroup
    {
        get
        {
            return m_chatBoxCanvasGroup;
        }
    }

    public CanvasGroup InputWidget
    {
        get
        {
            return m_inputWidget;
        }
    }

    public bool Initialized
    {
        get
        {
            return m_initialized;
        }
    }

    private void Start()
    {
        Debug.Assert(m_input != null);
        Debug.Assert(m_text != null);
        Debug.Assert(m_scrollRect != null);
        Debug.Assert(m_contentSizeFitter != null);
        m_text.text = string.Empty;
        m_input.text = string.Empty;
        m_input.onEndEdit.AddListener(OnEndEdit);
    }

    public void Initialize(Action<string> onChatSent, Action onEndEdit)
    {
        m_initialized = true;
        m_onChatSent = onChatSent;
        m_onEndEdit = onEndEdit;
    }

    /// <summary>
    /// Runs whenever editing ends, including when focus is lost; checking Return tells a send apart
    /// from a click-away, and m_onEndEdit is called either way. The callbacks can be null until
    /// Initialize runs.
    /// </summary>
    void OnEndEdit(string inputString)
    {
        Debug.Assert(m_input != null);
        if (Input.GetKeyDown(KeyCode.Return) && !string.IsNullOrEmpty(inputString))
        {
            if (m_onChatSent != null)
            {
                m_onChatSent(inputString);
            }
            m_input.text = string.Empty;
        }
        if (m_onEndEdit != null)
        {
            m_onEndEdit();
        }
    }

    /// <summary>
    /// Returns true and plays the chirp only when the text differs from the last one shown. The
    /// scroll position is read before the new text resizes the content. If it was below 0.05, near
    /// the bottom where 0 is the bottom, the view snaps back to 0 after the update; with alwaysLock
    /// set it always snaps.
    /// </summary>
    public bool UpdateChatText(string chatText, bool alwaysLock)
    {
        if (chatText != m_previousChatText)
        {
            if (m_chirpSoundEffect != null)
            {
                UIManager.Instance.PlaySoundEffect(m_chirpSoundEffect);
            }

            var shouldLock = m_scrollRect.verticalNormalizedPosition < kScrollLockThreshold;
            m_previousChatText = chatText;
            m_text.text = m_previousChatText.Trim();
            m_contentSizeFitter.SetLayoutVertical();
            if (shouldLock || alwaysLock)
            {
                m_scrollRect.verticalNormalizedPosition = 0.0f;
            }
            return true;
        }
        return false;
    }

    public bool IsInputFocused()
    {
        Debug.Assert(EventSystem.current != null);
        Debug.Assert(m_input != null);
        return EventSystem.current.currentSelectedGameObject == m_input.gameObject;
    }

    public void ActivateAndClearInputField()
    {
        Debug.Assert(EventSystem.current != null);
        Debug.Assert(m_input != null);
        m_input.text = string.Empty;
        EventSystem.current.SetSelectedGameObject(m_input.gameObject);
        m_input.ActivateInputField();
    }

    string m_previousChatText = string.Empty;

    const float kScrollLockThreshold = 0.05f;
    [SerializeField]
    CanvasGroup m_chatBoxCanvasGroup;
    [SerializeField]
    CanvasGroup m_inputWidget;
    [SerializeField]
    InputField m_input;
    [SerializeField]
    Text m_text;
    [SerializeField]
    public ContentSizeFitter m_contentSizeFitter;
    [SerializeField]
    ScrollRect m_scrollRect;
    [SerializeField]
    SoundEffect m_chirpSoundEffect;

    Action<string> m_onChatSent;
    Action m_onEndEdit;

    bool m_initialized;
}
