/*
 * Panel is the base for the screens here. It makes sure a CanvasGroup exists and shows or hides
 * itself by setting alpha, interactivity and raycast blocking together. While visible, it keeps
 * the event system's selection on one of its elements for controller navigation. IsVisible reads
 * the CanvasGroup's interactable flag, so it works only after Awake. PanelController wraps one
 * panel, allows player control only while that panel is hidden, runs the per-frame hooks, and has
 * the UI manager destroy the panel on CleanUp.
 */
using UnityEngine;

public class Panel : MonoBehaviour
{
	public UnityEngine.UI.Selectable FirstSelected;

	public CanvasGroup CanvasGroup
	{
		get { return m_canvasGroup; }
	}

	public bool IsVisible
	{
		// Visibility is tracked through interactable, not alpha, so changing the CanvasGroup
		// directly also changes what IsVisible reports.
		get { return m_canvasGroup.interactable; }
	}

	protected virtual void Awake()
	{
		// Subclasses that override Awake must call base.Awake; otherwise m_canvasGroup stays null,
		// and IsVisible and SetVisibility throw.
		m_canvasGroup = GetComponent<CanvasGroup>();
		if (null == m_canvasGroup)
		{
			m_canvasGroup = gameObject.AddComponent<CanvasGroup>();
		}
	}

	protected virtual void Start()
	{
		Roost.Debug.Assert(null != UnityEngine.EventSystems.EventSystem.current);
		// This selects FirstSelected once at Start, even when the panel begins hidden.
		if (null != FirstSelected)
		{
			UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(FirstSelected.gameObject);
		}
	}

	public void Show()
	{
		SetVisibility(true);
	}

	public void Hide()
	{
		SetVisibility(false);
	}

	public void SetVisibility(bool visible)
	{
		Roost.Debug.Assert(null != m_canvasGroup);

		m_canvasGroup.alpha = visible ? 1.0f : 0.0f;
		m_canvasGroup.interactable = visible;
		m_canvasGroup.blocksRaycasts = visible;

		// Hiding clears the selection only if it lies inside this panel. A hidden panel cannot
		// keep controller focus, and another panel's selection is left alone.
		if (!visible && null != UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject && UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.transform.IsChildOf(m_canvasGroup.transform))
		{
			UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
		}
	}

	protected virtual void Update()
	{
		//Keep controller focused on panel first selected item.
		if (IsVisible)
		{
			// Restores the last remembered selection first and falls back to FirstSelected, so
			// focus returns to where it was after something clears the selection.
			if (null == UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject)
			{
				if (null != m_lastSelectedGameObject)
				{
					UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(m_lastSelectedGameObject);
				}
				else if (null != FirstSelected)
				{
					UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(FirstSelected.gameObject);
				}
			}

			if (null != UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject)
			{
				// Remembered even if the selected object lies outside this panel.
				m_lastSelectedGameObject = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
			}
		}
	}

	private GameObject m_lastSelectedGameObject;
	private CanvasGroup m_canvasGroup;
};

public class PanelController
{
	public PanelController(Panel panel)
	{
		Roost.Debug.Assert(null != panel);
		Roost.Debug.Assert(null == m_panel);

		m_panel = panel;
		Roost.Debug.Assert(null != m_panel);
	}

	public virtual bool AllowPlayerControl
	{
		get
		{
			if (null != m_panel)
			{
				// Player control is allowed only while the panel is hidden; a cleaned-up
				// controller with no panel always allows it.
				return !m_panel.IsVisible;
			}

			return true;
		}
	}

	public virtual void Initialize()
	{
		Roost.Debug.Assert(null != m_panel);
	}

	public void Update()
	{
		// UpdateController runs every frame, while UpdatePanel runs only when the panel is
		// visible.
		UpdateController();
		if (null != m_panel && m_panel.IsVisible)
		{
			UpdatePanel();
		}
	}

	public virtual void CleanUp()
	{
		if (null != m_panel)
		{
			// After CleanUp the controller holds no panel, so Update skips UpdatePanel and
			// AllowPlayerControl returns true.
			UIManager.Instance.DestroyPanel(m_panel);
			m_panel = null;
		}

		Roost.Debug.Assert(null == m_panel);
	}

	protected virtual void UpdateController() { }
	protected virtual void UpdatePanel() { }

	private Panel m_panel;
}
