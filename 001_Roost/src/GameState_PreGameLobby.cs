using UnityEngine;
using UnityEngine.UI;
using Roost;
using UnityEngine.Events;
using Debug = Roost.Debug;

/// <summary>
/// Pre-game lobby: room privacy (server only), character selection overlay, player list and chat,
/// all refreshed every frame in Update.
/// </summary>
public class GameState_PreGameLobby : GameState_OfflineShellUI
{
	private LobbyPanel m_lobbyPanel = null;

	private UnityAction m_onEnterGame = null;
	private UnityAction m_onBack = null;
	
	private CharacterSelectionController m_characterSelectionController;

	public GameState_PreGameLobby(UnityAction onStartGame, UnityAction onBack) : base()
	{
		Debug.Assert(null != onStartGame);
		Debug.Assert(null != onBack);

		m_onEnterGame = onStartGame;
		m_onBack = onBack;
	}

	protected override Panel InitializeUI()
	{
		m_lobbyPanel = UIManager.Instance.CreatePanel<LobbyPanel>(UIManager.Instance.PanelPrefabs.PreGameLobbyScreen);
		Debug.Assert(null != m_lobbyPanel);

		m_lobbyPanel.StartGameButton.onClick.AddListener(m_onEnterGame);
		m_lobbyPanel.BackButton.onClick.AddListener(m_onBack);
		
		// Set initial toggle value (in UI) of the privacy from the connectionManager if you are the server.
		if (ConnectionManager.Instance.IsServer)
		{
			// Anything other than Public shows the toggle as on; toggling writes InviteOnly, so other
			// privacy values become InviteOnly once changed.
			m_lobbyPanel.PrivacyToggle.isOn = (ConnectionManager.Instance.RoomProperties.Privacy != ConnectionManager.RoomPrivacy.Public)
				? true
				: false;
		}

		// Update the privacy property for the room based on presses of the switch.
		m_lobbyPanel.PrivacyToggle.onValueChanged.AddListener(
			(bool newValue) =>
			{
				// Only the server may publish room properties; clients can move the toggle
				// locally, but nothing is sent.
				if (ConnectionManager.Instance.IsServer)
				{
					ConnectionManager.Instance.RoomProperties.Privacy =
						(newValue) ? ConnectionManager.RoomPrivacy.InviteOnly : ConnectionManager.RoomPrivacy.Public;
					ConnectionManager.Instance.PublishRoomProperties();
				}
			}
		);
		
		m_lobbyPanel.PrivacyButton.onClick.AddListener(
			() =>
			{
				if (ConnectionManager.Instance.IsServer)
				{
					// Setting isOn fires onValueChanged, which in turn publishes the new privacy.
					m_lobbyPanel.PrivacyToggle.isOn = !m_lobbyPanel.PrivacyToggle.isOn;
				}
			}
		);

		m_lobbyPanel.SelectCharacterButton.onClick.AddListener(
			() =>
			{
				m_lobbyPanel.Hide();

				// Shared by cancel and select: removes the character panel and brings the lobby
				// back.
				System.Action onBack =
					() =>
					{
						m_characterSelectionController.CleanUp();
						m_characterSelectionController = null;
						m_lobbyPanel.Show();
					};
				
				System.Action<PlayableCharacterDefinition> onSelect =
					(PlayableCharacterDefinition chosenCharacter) =>
					{
						// Save new character selection.
						ApplicationManager.Instance.SelectCharacterDefinition(chosenCharacter);
						
						// The choice is saved first, then the same path as back closes the panel.
						onBack();
					};
				
				m_characterSelectionController = new CharacterSelectionController(
					UIManager.Instance.CreatePanel<CharacterSelectionPanel>(UIManager.Instance.PanelPrefabs.CharacterSelectionPanel),
					onSelect, onBack
					);
				m_characterSelectionController.Initialize();
			}
		);
		
		GameManager.Instance.PutCameraInMenuMode();

		GameManager.Instance.PlayMusic(ApplicationManager.Instance.GameplayDatabase.MusicDatabase.LobbyMusic);

		return m_lobbyPanel;
	}

	public override void Update()
	{
		base.Update();

		// Update level details if server is connected.
		LevelDefinition levelDefinition = ConnectionManager.Instance.TryGetServerLevelDefinition();
		if (null != levelDefinition)
		{
			m_lobbyPanel.LevelNameText.text = levelDefinition.PrettySceneName;
			m_lobbyPanel.LevelImage.sprite = levelDefinition.LoadingImage;
		}

		PlayerData[] playerDataArray = ApplicationManager.Instance.Data.Players;
		// One entry per UI slot. An index past the player array gives null, which the assert
		// reports.
		for (int i = 0; i < m_lobbyPanel.PlayerEntries.Length; ++i)
		{
			PlayerData playerData = (i < playerDataArray.Length) ? playerDataArray[i] : null;
			Debug.Assert(null != playerData);

			// Update each lobby player entry item.
			UpdatePlayerListItem(m_lobbyPanel.PlayerEntries[i], playerData);
		}

		// Show the start button only if you are the server and you already set your player data into the room.
		bool playable = ConnectionManager.Instance.IsServer &&
			!(null == ApplicationManager.Instance.Data.GetPlayerDataFromPhotonPlayer(PhotonNetwork.player));
		// The UI is touched only when visibility changes, so the toggle is not reset from room
		// properties on every frame.
		bool needsUpdate = m_lobbyPanel.StartGameButton.gameObject.GetActive() != playable;
		if (needsUpdate)
		{
			m_lobbyPanel.StartGameButton.gameObject.SetActive(playable);
			m_lobbyPanel.StartGameButton.enabled = playable;

			m_lobbyPanel.PrivacyButton.gameObject.SetActive(playable);

			// Update the UI toggle with the current privacy information.
			if (playable)
			{
				// Resync the toggle when this player becomes able to start, since the room privacy
				// may have changed meanwhile.
				m_lobbyPanel.PrivacyToggle.isOn = (ConnectionManager.Instance.RoomProperties.Privacy != ConnectionManager.RoomPrivacy.Public)
					? true
					: false;
			}
		}
		
		if (ApplicationManager.Instance.Profile.Settings.EnableChat)
		{
			// Enable and initialize chat box.
			m_lobbyPanel.ChatBox.gameObject.SetActive(true);
			// The chat box is initialized only once; later frames only refresh its text from the
			// chat log.
			if (!m_lobbyPanel.ChatBox.Initialized)
			{
				m_lobbyPanel.ChatBox.Initialize(
					(string message) =>
					{
						ApplicationManager.Instance.SendChatMessage(message);

						// Re-activate and clear the chat box's input field.
						m_lobbyPanel.ChatBox.ActivateAndClearInputField();
					}, null
				);
			}
			
			// Update text in chat box.
			m_lobbyPanel.ChatBox.UpdateChatText(ApplicationManager.Instance.ChatLog, false);
		}
		else
		{
			// Disable chat box.
			m_lobbyPanel.ChatBox.gameObject.SetActive(false);
		}

		if (null != m_characterSelectionController)
		{
			m_characterSelectionController.Update();
		}
	}
	
	public override void OnEndState (GameState nextGameState)
	{
		// Close any open character selection so its panel does not outlive the lobby.
		if (null != m_characterSelectionController)
		{
			m_characterSelectionController.CleanUp();
			m_characterSelectionController = null;
		}
		
		base.OnEndState (nextGameState);
	}
	
	public override bool RequireConnectedAndReady()
	{
		return true;
	}

	private void UpdatePlayerListItem(LobbyPlayerEntry playerItem, PlayerData playerData)
	{
		Debug.Assert(null != playerItem);
		Debug.Assert(null != playerData);

		// Update each player's entry (player name, server status, character).
		PhotonPlayer photonPlayer = playerData.GetPhotonPlayer();
		
		// Hide voice status.
		playerItem.VoiceStatusImage.canvasRenderer.SetAlpha(0.0f);

		// Hide socket status in case the player left or became the server.
		playerItem.ServerStatusImage.canvasRenderer.SetAlpha(0.0f);

		if (null != photonPlayer)
		{
			playerItem.SessionPlayerNameText.text = playerData.DisplayName;
			

			// Show if the client socket is connected.
			if (photonPlayer.isMasterClient)
			{
				playerItem.ServerStatusImage.canvasRenderer.SetAlpha(1.0f);
			}

			// Set chosen character
			PlayableCharacterDefinition playableCharacterDef =
				ApplicationManager.Instance.GameplayDatabase.PlayableCharacters.Find(playerData.CharacterDefinitionID);
			playerItem.CharacterImage.gameObject.SetActive(null != playableCharacterDef);
			if (null != playableCharacterDef)
			{
				playerItem.CharacterImage.sprite = playableCharacterDef.CharacterPortrait;
			}
		}
		else
		{
			// An entry with no Photon player is shown as an open slot.
			playerItem.SessionPlayerNameText.text = "Available";
			playerItem.CharacterImage.gameObject.SetActive(false);
		}
	}

	// Return the correct message to the user.
	private string GetSessionStatusText()
	{
		if (ConnectionManager.Instance.IsServer)
		{
			return "Ready to Start";
		}
		else if (ConnectionManager.Instance.IsClient)
		{
			PlayerData masterClientPlayerData = null;
			if (null != PhotonNetwork.masterClient)
			{
				masterClientPlayerData = ApplicationManager.Instance.Data.GetPlayerDataFromPhotonPlayerID(PhotonNetwork.masterClient.ID);
			}
			
			// Falls back to "host" when there is no master client or it has no player data yet.
			string masterClientName = (null != masterClientPlayerData) ? masterClientPlayerData.DisplayName : "host";
			return string.Format("Waiting for {0} to start game", masterClientName);
		}
		else
		{
			return string.Empty;
		}
	}
}
