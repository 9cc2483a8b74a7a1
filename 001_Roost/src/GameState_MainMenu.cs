/*
 * Drives the main menu screen: InitializeUI builds the menu panel, binds its buttons to the
 * callbacks passed to the constructor, and starts the title music. At most one modal YesNoPrompt
 * is held in m_yesNoPrompt. Every path that opens one first calls CloseYesNoPrompt to destroy the
 * old prompt, then hides the menu panel, and closing the prompt shows the panel again. Play Online
 * goes through Connect, which adds a cancellable connecting prompt when not yet connected. Ending
 * the state closes any open prompt before the base class cleans up the panel controller.
 */
using UnityEngine;
using UnityEngine.UI;
using Roost;
using UnityEngine.Events;
using Debug = Roost.Debug;

public class GameState_MainMenu : GameState_OfflineShellUI
{
	/// <summary>
	/// Set by InitializeUI. CloseYesNoPrompt dereferences it without a check, so
	/// ShowLoggedOutMessage and every prompt path need InitializeUI to have run first.
	/// </summary>
	private MainMenuPanel m_mainMenuPanel = null;

	/// <summary>
	/// Not bound to the button directly: Connect invokes it after deciding whether to show the
	/// connecting prompt.
	/// </summary>
	private readonly UnityAction m_onPlayOnline;
	private readonly UnityAction m_onPlayOffline;
	private readonly UnityAction m_onOptions;
	private readonly UnityAction m_onExtras;
	private readonly UnityAction m_onExit;

	/// <summary>
	/// The single open prompt, or null. It is replaced each time a prompt opens and is destroyed
	/// and cleared by CloseYesNoPrompt.
	/// </summary>
	private YesNoPrompt m_yesNoPrompt = null;
	
	public GameState_MainMenu(
		UnityAction onPlayOnline, UnityAction onPlayOffline, UnityAction onOptions, UnityAction onExtras, UnityAction onExit
	) : base()
	{
		// All five callbacks must be non-null because the button handlers hand them on or invoke
		// them without checks.
		Debug.Assert(null != onPlayOnline);
		Debug.Assert(null != onPlayOffline);
		Debug.Assert(null != onOptions);
		Debug.Assert(null != onExtras);
		Debug.Assert(null != onExit);
		
		m_onPlayOnline = onPlayOnline;
		m_onPlayOffline = onPlayOffline;
		m_onOptions = onOptions;
		m_onExtras = onExtras;
		m_onExit = onExit;
	}

	/// <summary>
	/// Replaces any open prompt with an OK-only notice: the yes button is hidden, the spacer is
	/// shown, and OK just closes the prompt, which restores the menu.
	/// </summary>
	public void ShowLoggedOutMessage()
	{
		CloseYesNoPrompt();
		
		m_yesNoPrompt =
			UIManager.Instance.CreateWidget<YesNoPrompt>(
				UIManager.Instance.PanelPrefabs.YesNoPrompt,
				UIManager.Instance.ModalOverlayTransform
				);
		
		Debug.Assert(null != m_yesNoPrompt);
		
		// Hide main menu panel.
		m_mainMenuPanel.Hide();
		
			// Setup default YesNoPrompt.
		m_yesNoPrompt.Title.text = "LOGGED OUT";
		m_yesNoPrompt.Description.text = "You were automatically logged out due to inactivity.";

		m_yesNoPrompt.NoButtonText.text = "OK";
		m_yesNoPrompt.NoButton.onClick.AddListener(CloseYesNoPrompt);
		// Gives keyboard or controller focus to OK, since it is the only visible button.
		m_yesNoPrompt.NoButton.Select();

		// Show Spacer.
		m_yesNoPrompt.Spacer.SetActive(true);

		// Hide YesButton.
		m_yesNoPrompt.YesButton.gameObject.SetActive(false);
	}

	protected override Panel InitializeUI()
	{
		m_mainMenuPanel = UIManager.Instance.CreatePanel<MainMenuPanel>(UIManager.Instance.PanelPrefabs.MainMenuScreen);
		Debug.Assert(null != m_mainMenuPanel);

		m_mainMenuPanel.PlayOnlineButton.onClick.AddListener(Connect);
		m_mainMenuPanel.PlayOfflineButton.onClick.AddListener(m_onPlayOffline);
		m_mainMenuPanel.OptionsButton.onClick.AddListener(m_onOptions);
		m_mainMenuPanel.ExtrasButton.onClick.AddListener(m_onExtras);

		// Confirm-exit prompt: Yes runs the exit callback, and No closes the prompt and shows the
		// menu again.
		m_mainMenuPanel.ExitButton.onClick.AddListener(() =>
			{
				// Prompt yes/no:"Are you sure you want to exit?"
				CloseYesNoPrompt();
				
				m_yesNoPrompt =
					UIManager.Instance.CreateWidget<YesNoPrompt>(
						UIManager.Instance.PanelPrefabs.YesNoPrompt,
						UIManager.Instance.ModalOverlayTransform
						);
				
				Debug.Assert(null != m_yesNoPrompt);

				// Hide main menu panel.
				m_mainMenuPanel.Hide();
				
					// Setup default YesNoPrompt.
				m_yesNoPrompt.Title.text = "LEAVING SO SOON?";
				m_yesNoPrompt.Description.text = "Are you sure you want to exit the application?";
					
				m_yesNoPrompt.YesButtonText.text = "YES";
				m_yesNoPrompt.YesButton.onClick.AddListener(() => m_onExit());

				m_yesNoPrompt.NoButtonText.text = "NO";
				m_yesNoPrompt.NoButton.onClick.AddListener(() => CloseYesNoPrompt());
			}
		);

		GameManager.Instance.PlayMusic(ApplicationManager.Instance.GameplayDatabase.MusicDatabase.TitleMusic);

		return m_mainMenuPanel;
	}

	public override void OnEndState(GameState nextGameState)
	{
		// Destroys a lingering prompt so it does not outlive the state. This also calls Show on
		// the menu panel before the base class cleans up.
		CloseYesNoPrompt();
		
		base.OnEndState (nextGameState);
	}

	/// <summary>
	/// With no prompt open, this only shows the menu panel, so callers use it both to close a
	/// prompt and as a reset before opening a new one.
	/// </summary>
	private void CloseYesNoPrompt()
	{
		if (m_yesNoPrompt != null)
		{
			Object.Destroy(m_yesNoPrompt.gameObject);
			m_yesNoPrompt = null;
		}
		
		// Show main menu panel.
		m_mainMenuPanel.Show();
	}

	/// <summary>
	/// When already connected, no prompt appears and the play-online callback runs at once.
	/// Otherwise the connecting prompt with its spinner is shown and the callback still runs right
	/// after, so the prompt stays up while the connection proceeds.
	/// </summary>
	private void Connect()
	{
		if (!ConnectionManager.Instance.Connected)
		{
			CloseYesNoPrompt();

			m_yesNoPrompt =
				UIManager.Instance.CreateWidget<YesNoPrompt>(
				UIManager.Instance.PanelPrefabs.YesNoPrompt,
				UIManager.Instance.ModalOverlayTransform
				);

			Debug.Assert(null != m_yesNoPrompt);

			// Hide main menu panel.
			m_mainMenuPanel.Hide();

			// Setup default YesNoPrompt.
			m_yesNoPrompt.Title.text = "CONNECTING...";
			m_yesNoPrompt.Description.text = string.Empty;
			
			// Enable spinner.
			m_yesNoPrompt.Spinner.SetActive(true);

			m_yesNoPrompt.NoButtonText.text = "CANCEL";
			m_yesNoPrompt.NoButton.onClick.AddListener(() =>
				{
					// Cancel stops the master server connection attempt before closing the prompt.
					ConnectionManager.Instance.HaltMasterServerConnectionAttempt();
					CloseYesNoPrompt();
				}
				);

			// Show Spacer.
			m_yesNoPrompt.Spacer.SetActive(true);

			// Hide YesButton.
			m_yesNoPrompt.YesButton.gameObject.SetActive(false);
		}
		
		m_onPlayOnline();
	}
}
