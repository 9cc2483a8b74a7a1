using UnityEngine;
using UnityEngine.UI;
using Roost;
using Debug = Roost.Debug;

/// <summary>
/// Settings state: the SettingsController builds its own panel, and m_onBack is given to it to
/// return to the menus.
/// </summary>
public class GameState_Settings : GameState_OfflineShellUI
{
	System.Action m_onBack = null;
	
	private SettingsController m_settingsController = null;

	public GameState_Settings(System.Action onBack) : base()
	{
		Debug.Assert(null != onBack);
		
		// Notify whomever put you in here that they may bring you back to menus now.
		m_onBack = onBack;
	}
	
	/// <summary>
	/// Overridden so that the base InitializeUI path, and so InitializeUI itself, is never used.
	/// </summary>
	protected override PanelController CreatePanelController()
	{
		m_settingsController = new SettingsController(UIManager.Instance.CreatePanel<SettingsPanel>(UIManager.Instance.PanelPrefabs.SettingsPanel), m_onBack);
		Debug.Assert(null != m_settingsController);
		return m_settingsController;
	}

	protected override Panel InitializeUI()
	{
		// Should never run, because CreatePanelController is overridden.
		Debug.Assert(false);
		return null;
	}
}
