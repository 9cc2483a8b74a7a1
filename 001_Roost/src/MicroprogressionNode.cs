/*
 * Shows one CharacterUpgrade as a selectable node whose visuals follow a NodeState. Initialize
 * stores the upgrade and the selection callback, then fills the icons, the cost labels and the
 * equipped backgrounds from the character definition. SetNodeState switches which child images and
 * labels are active, and the Unavailable state also makes the node non-interactable. Selecting the
 * node, by navigation or by pointer hover, plays its animation, runs the callback, brings it in
 * front of its siblings and plays a cursor sound. Deselecting stops the animation and resets its
 * scale. After Start, the node moves itself up one level in the hierarchy.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Roost;
using System;


public class MicroprogressionNode : Selectable
{
    /// <summary>
    /// The _On states use the On icon and background. Of the cost displays, only Available_On shows
    /// the cost badge and only Locked_On the lock cost, while both ChallengeLocked states show the
    /// challenge label.
    /// </summary>
    public enum NodeState
    {
        Equipped_On,
        Equipped_Off,
        Available_On,
        Available_Off,
        Locked_On,
        Locked_Off,
        ChallengeLocked_On,
        ChallengeLocked_Off,
        Unavailable,
    }

    public const NodeState kDefaultNodeState = NodeState.Unavailable;

    [SerializeField]
    private Animation m_animation;
    [SerializeField]
    private CanvasGroup m_canvasGroup;
    [SerializeField]
    private Image m_equippedIcon;
    [SerializeField]
    private Image m_unequippedIconOn;
    [SerializeField]
    private Image m_unequippedIconOff;
    [SerializeField]
    private Image m_equippedBackgroundOn;
    [SerializeField]
    private Image m_equippedBackgroundOff;
    [SerializeField]
    private Image m_unequippedBackgroundOn;
    [SerializeField]
    private Image m_unequippedBackgroundOff;
    [SerializeField]
    private Image m_unavailableBackground;
    [SerializeField]
    private GameObject m_lock;
    [SerializeField]
    private Text m_lockCostLabel;
    [SerializeField]
    private Text m_lockChallengeLabel;
    [SerializeField]
    private GameObject m_cost;
    [SerializeField]
    private Text m_costLabel;

    /// <summary>
    /// Starts at the same value as kDefaultNodeState. SetNodeState skips equal values, so a first
    /// call with Unavailable redraws nothing.
    /// </summary>
    private NodeState m_nodeState = MicroprogressionNode.NodeState.Unavailable;
    private CharacterUpgrade m_characterUpgrade;
    private Action m_onSelected;
    /// <summary>
    /// Recorded in Start; Update compares against it to decide when to reparent.
    /// </summary>
    private Transform m_originalParent;

    public CharacterUpgrade Upgrade
    {
        get { return m_characterUpgrade; }
    }

    public void Initialize(CharacterUpgrade characterUpgrade, PlayableCharacterDefinition characterDefinition, Action onSelected)
    {
        Roost.Debug.Assert(characterUpgrade != null);
        Roost.Debug.Assert(characterDefinition != null);
        Roost.Debug.Assert(onSelected != null);

        Roost.Debug.Assert(m_canvasGroup != null);
        Roost.Debug.Assert(m_equippedIcon != null);
        Roost.Debug.Assert(m_unequippedIconOn != null);
        Roost.Debug.Assert(m_unequippedIconOff != null);
        Roost.Debug.Assert(m_equippedBackgroundOn != null);
        Roost.Debug.Assert(m_equippedBackgroundOff != null);
        Roost.Debug.Assert(m_unequippedBackgroundOn != null);
        Roost.Debug.Assert(m_unequippedBackgroundOff != null);
        Roost.Debug.Assert(m_unavailableBackground != null);
        Roost.Debug.Assert(m_lock != null);
        Roost.Debug.Assert(m_lockCostLabel != null);
        Roost.Debug.Assert(m_lockChallengeLabel != null);
        Roost.Debug.Assert(m_cost != null);
        Roost.Debug.Assert(m_costLabel != null);

        m_characterUpgrade = characterUpgrade;
        m_onSelected = onSelected;

        // Both unequipped icons share one sprite and both cost labels the same text; only the
        // equipped backgrounds vary by character.
        m_equippedIcon.sprite = m_characterUpgrade.EquippedIcon;
        m_unequippedIconOn.sprite = m_characterUpgrade.UnequippedIcon;
        m_unequippedIconOff.sprite = m_characterUpgrade.UnequippedIcon;
        m_lockCostLabel.text = m_characterUpgrade.SkillPointCost.ToString();
        m_costLabel.text = m_characterUpgrade.SkillPointCost.ToString();

        m_equippedBackgroundOn.sprite = characterDefinition.NodeBackgroundOn;
        m_equippedBackgroundOff.sprite = characterDefinition.NodeBackgroundOff;

        // Draws the current state right away, because SetNodeState would skip a call with an
        // unchanged state.
        UpdateImage();
    }

    protected override void Start()
    {
        base.Start();

        if (m_originalParent == null)
        {
            m_originalParent = transform.parent;
        }
    }

    private void Update()
    {
        // Whenever the node sits under the recorded parent, it moves to that parent's parent,
        // after which this check fails. Being at the grandparent level makes SetAsLastSibling in
        // OnSelect order it among that level's children.
        if (m_originalParent == transform.parent)
        {
            transform.SetParent(m_originalParent.parent);
        }
    }

    public void SetNodeState(NodeState newState)
    {
        // Redraws only on an actual change of state.
        if (m_nodeState != newState)
        {
            m_nodeState = newState;
            UpdateImage();
        }
    }

    private void UpdateImage()
    {
        // Everything is reset to interactable and hidden first, so each case turns on only what
        // its state needs; Unavailable is the only case that turns interaction off again.
        m_canvasGroup.interactable = true;

        m_equippedIcon.gameObject.SetActive(false);
        m_unequippedIconOn.gameObject.SetActive(false);
        m_unequippedIconOff.gameObject.SetActive(false);
        m_equippedBackgroundOn.gameObject.SetActive(false);
        m_equippedBackgroundOff.gameObject.SetActive(false);
        m_unequippedBackgroundOn.gameObject.SetActive(false);
        m_unequippedBackgroundOff.gameObject.SetActive(false);
        m_unavailableBackground.gameObject.SetActive(false);
        m_lock.SetActive(false);
        m_lockCostLabel.gameObject.SetActive(false);
        m_lockChallengeLabel.gameObject.SetActive(false);
        m_cost.SetActive(false);
        m_costLabel.gameObject.SetActive(false);

        switch (m_nodeState)
        {
            case MicroprogressionNode.NodeState.Equipped_On:
                m_equippedIcon.gameObject.SetActive(true);
                m_equippedBackgroundOn.gameObject.SetActive(true);
                break;
            case MicroprogressionNode.NodeState.Equipped_Off:
                m_equippedIcon.gameObject.SetActive(true);
                m_equippedBackgroundOff.gameObject.SetActive(true);
                break;
            case MicroprogressionNode.NodeState.Available_On:
                m_unequippedIconOn.gameObject.SetActive(true);
                m_unequippedBackgroundOn.gameObject.SetActive(true);
                m_cost.SetActive(true);
                m_costLabel.gameObject.SetActive(true);
                break;
            case MicroprogressionNode.NodeState.Available_Off:
                m_unequippedIconOff.gameObject.SetActive(true);
                m_unequippedBackgroundOff.gameObject.SetActive(true);
                break;
            case MicroprogressionNode.NodeState.Locked_On:
                m_unequippedIconOn.gameObject.SetActive(true);
                m_unequippedBackgroundOn.gameObject.SetActive(true);
                m_lock.SetActive(true);
                m_lockCostLabel.gameObject.SetActive(true);
                break;
            case MicroprogressionNode.NodeState.Locked_Off:
                m_unequippedIconOff.gameObject.SetActive(true);
                m_unequippedBackgroundOff.gameObject.SetActive(true);
                m_lock.SetActive(true);
                break;
            case MicroprogressionNode.NodeState.ChallengeLocked_On:
                m_unequippedIconOn.gameObject.SetActive(true);
                m_unequippedBackgroundOn.gameObject.SetActive(true);
                m_lock.SetActive(true);
                m_lockChallengeLabel.gameObject.SetActive(true);
                break;
            case MicroprogressionNode.NodeState.ChallengeLocked_Off:
                m_unequippedIconOff.gameObject.SetActive(true);
                m_unequippedBackgroundOff.gameObject.SetActive(true);
                m_lock.SetActive(true);
                m_lockChallengeLabel.gameObject.SetActive(true);
                break;
            case MicroprogressionNode.NodeState.Unavailable:
                m_unavailableBackground.gameObject.SetActive(true);
                m_canvasGroup.interactable = false;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Hovering selects the node only while it is interactable, so Unavailable nodes ignore the
    /// pointer; the base hover handling is not called.
    /// </summary>
    public override void OnPointerEnter(PointerEventData eventData)
    {
        if (EventSystem.current != null && m_canvasGroup.interactable)
        {
            EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }

    public override void OnSelect(BaseEventData eventData)
    {
        base.OnSelect(eventData);

        m_animation.Play();

        // Null until Initialize, in case selection happens earlier.
        if (m_onSelected != null)
        {
            m_onSelected();
        }

        // As the last sibling, the node renders above the other nodes at its level.
        transform.SetAsLastSibling();

        UIManager.Instance.PlaySoundEffect(UIManager.Instance.UISounds.CursorMove);
    }

    public override void OnDeselect(BaseEventData eventData)
    {
        base.OnDeselect(eventData);

        // Stopping the animation leaves the scale wherever it was, hence the reset to one.
        m_animation.Stop();
        transform.localScale = Vector3.one;
    }
}
