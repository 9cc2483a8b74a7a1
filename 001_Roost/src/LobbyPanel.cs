/*
 * Holds the lobby's level display, player entry slots, start and back buttons, privacy controls
 * and chat box. The player list starts as an empty array rather than null.
 */
using UnityEngine;
using UnityEngine.UI;

public class LobbyPanel : Panel
{
	[Header("Level Data")]
	public Image LevelImage;
	public Text LevelNameText;

	[Header("Player List")]
	public LobbyPlayerEntry[] PlayerEntries = new LobbyPlayerEntry[0];

	[Header("Game Start Info")]
	public Button StartGameButton;
	public Button SelectCharacterButton;
	public Button BackButton;
	public ShellUIButton PrivacyButton;
	public Toggle PrivacyToggle;
	public ShellUIChatBox ChatBox;
}
