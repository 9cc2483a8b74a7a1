/*
 * Shows the play-online screen: InitializeUI creates its panel and binds the Quick Game, Join New
 * Game, Play Friends and Back buttons straight to the four callbacks passed to the constructor.
 * The state reports that it requires a connected, ready session.
 */
using UnityEngine;
using UnityEngine.UI;
using Roost;
using UnityEngine.Events;
using Debug = Roost.Debug;

public class GameState_PlayOnlineMenu : GameState_OfflineShellUI
{
	private PlayOnlinePanel m_playOnlineMenuPanel = null;
	
	private readonly UnityAction m_onQuickGame;
	private readonly UnityAction m_onJoinNewGame;
	private readonly UnityAction m_onPlayFriends;
	private readonly UnityAction m_onBack;
	
	public GameState_PlayOnlineMenu(
		UnityAction onQuickGame, UnityAction onJoinNewGame, UnityAction onPlayFriends , UnityAction onBack
		)
		: base()
	{
		// Each callback goes to a button listener unchecked, so null is ruled out here.
		Debug.Assert(null != onQuickGame);
		Debug.Assert(null != onJoinNewGame);
		Debug.Assert(null != onPlayFriends);
		Debug.Assert(null != onBack);
		
		m_onQuickGame = onQuickGame;
		m_onJoinNewGame = onJoinNewGame;
		m_onPlayFriends = onPlayFriends;
		m_onBack = onBack;
	}

	protected override Panel InitializeUI()
	{
		m_playOnlineMenuPanel = UIManager.Instance.CreatePanel<PlayOnlinePanel>(UIManager.Instance.PanelPrefabs.PlayOnlineScreen);
		Debug.Assert(null != m_playOnlineMenuPanel);

		m_playOnlineMenuPanel.QuickGameButton.onClick.AddListener(m_onQuickGame);
		m_playOnlineMenuPanel.JoinNewGameButton.onClick.AddListener(m_onJoinNewGame);
		m_playOnlineMenuPanel.PlayFriendsButton.onClick.AddListener(m_onPlayFriends);
		m_playOnlineMenuPanel.BackButton.onClick.AddListener(m_onBack);

		return m_playOnlineMenuPanel;
	}
	
	/// <summary>
	/// Always true, marking this screen as usable only when connected and ready.
	/// </summary>
	public override bool RequireConnectedAndReady()
	{
		return true;
	}
}
