// Stand-in for Unity's UnityEngine.UI selectables: Selectable (interactable, honouring parent CanvasGroups; Select
// through EventSystem.current), Button, Toggle, Scrollbar and InputField. Colour transitions and navigation are
// visual/pad features and are left out; nothing is drawn.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, IPointerEnterHandler, IPointerDownHandler, ISelectHandler, IDeselectHandler
    {
        bool m_Interactable = true;

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        public virtual bool IsInteractable()
        {
            return m_Interactable && GroupsAllowInteraction();
        }

        // A CanvasGroup with interactable off on this object or any parent makes it non-interactable.
        bool GroupsAllowInteraction()
        {
            // Every ancestor is checked. Unity's Selectable stops walking up at the first
            // non-interactable CanvasGroup, or at one with ignoreParentGroups set, so groups above
            // such a group are ignored there but counted here.
            for (Transform t = transform; t != null; t = t.parent)
            {
                foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
                {
                    if (group.enabled && !group.interactable)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public virtual void Select()
        {
            if (EventSystem.current == null || EventSystem.current.alreadySelecting)
            {
                return;
            }
            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public virtual void OnPointerEnter(PointerEventData eventData) { }

        /// <summary>
        /// Any pointer button selects here. Unity's Selectable returns at once for buttons other
        /// than the left one, and also skips the selection when its navigation mode is None.
        /// </summary>
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (IsInteractable() && EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            }
        }

        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return m_OnClick; }
            set { m_OnClick = value; }
        }

        void Press()
        {
            if (IsActive() && IsInteractable())
            {
                m_OnClick.Invoke();
            }
        }

        /// <summary>
        /// Clicks with any pointer button press the Button here. Unity's Button ignores clicks that
        /// are not from the left button.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData) { Press(); }
        public virtual void OnSubmit(BaseEventData eventData) { Press(); }
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        public ToggleEvent onValueChanged = new ToggleEvent();
        bool m_IsOn;

        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn != value)
                {
                    m_IsOn = value;
                    onValueChanged.Invoke(value);
                }
            }
        }

        void InternalToggle()
        {
            if (IsActive() && IsInteractable())
            {
                isOn = !isOn;
            }
        }

        /// <summary>
        /// Clicks with any pointer button flip the Toggle here. Unity's Toggle acts only on the
        /// left button and keeps ToggleGroup rules, which this stub does not have.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData) { InternalToggle(); }
        public virtual void OnSubmit(BaseEventData eventData) { InternalToggle(); }
    }

    public class Scrollbar : Selectable
    {
        [Serializable]
        public class ScrollEvent : UnityEvent<float> { }

        float m_Value;
        float m_Size = 0.2f;
        ScrollEvent m_OnValueChanged = new ScrollEvent();

        public float value
        {
            get { return m_Value; }
            set
            {
                float previous = m_Value;
                m_Value = Mathf.Clamp01(value);
                if (previous != m_Value)
                {
                    m_OnValueChanged.Invoke(m_Value);
                }
            }
        }

        public float size
        {
            get { return m_Size; }
            set { m_Size = Mathf.Clamp01(value); }
        }

        public ScrollEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }
    }

    // Typing reaches the field only while it is focused (activated and selected): Input.inputString is appended,
    // Return/Enter ends the edit, Escape ends it restoring the text it had; losing the selection ends it too. Each
    // end raises onEndEdit. As in Unity, ActivateInputField takes effect at the next LateUpdate.
    public class InputField : Selectable
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        string m_Text = string.Empty;
        SubmitEvent m_OnEndEdit = new SubmitEvent();
        [NonSerialized]
        bool m_AllowInput;
        [NonSerialized]
        bool m_ShouldActivateNextUpdate;
        [NonSerialized]
        string m_OriginalText;

        public string text
        {
            get { return m_Text; }
            // The text is stored as given. Unity's InputField setter also applies characterLimit
            // and content-type validation and raises onValueChanged.
            set { m_Text = value ?? string.Empty; }
        }

        public SubmitEvent onEndEdit
        {
            get { return m_OnEndEdit; }
            set { m_OnEndEdit = value; }
        }

        public bool isFocused
        {
            get { return m_AllowInput; }
        }

        public void ActivateInputField()
        {
            if (IsActive() && IsInteractable())
            {
                m_ShouldActivateNextUpdate = true;
            }
        }

        internal void ActivateInputFieldNow()
        {
            if (EventSystem.current == null)
            {
                return;
            }
            if (EventSystem.current.currentSelectedGameObject != gameObject)
            {
                EventSystem.current.SetSelectedGameObject(gameObject);
            }
            m_AllowInput = true;
            m_ShouldActivateNextUpdate = false;
            m_OriginalText = m_Text;
        }

        public void DeactivateInputField()
        {
            if (m_AllowInput)
            {
                m_AllowInput = false;
                m_OnEndEdit.Invoke(m_Text);
            }
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        void Update()
        {
            if (!m_AllowInput)
            {
                return;
            }
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                DeactivateInputField();
                return;
            }
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                m_Text = m_OriginalText;
                DeactivateInputField();
                return;
            }
            foreach (char c in Input.inputString)
            {
                if (c == '\b')
                {
                    m_Text = m_Text.Length > 0 ? m_Text.Substring(0, m_Text.Length - 1) : m_Text;
                }
                else if (c != '\n' && c != '\r')
                {
                    m_Text += c;
                }
            }
        }

        void LateUpdate()
        {
            if (m_ShouldActivateNextUpdate)
            {
                m_ShouldActivateNextUpdate = false;
                if (!m_AllowInput)
                {
                    ActivateInputFieldNow();
                }
            }
        }
    }
}
