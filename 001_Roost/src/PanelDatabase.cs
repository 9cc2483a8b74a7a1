using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Asset holding the UI panel prefabs used by screens and overlays.
/// </summary>
[CreateAssetMenu]
public class PanelDatabase : ScriptableObject
{
	// Loading, Victory, Defeat
	public RTXStartPanel RTXStartPanel;

	public RTXEndPanel RTXEndPanel;

	// HUD
	public HUDPanel HUDPanel;

	public Scoreboard Scoreboard;

	// Online Game

	public LoadingScreen LoadingScreen;

	public MainMenuPanel MainMenuScreen;

	public PlayOnlinePanel PlayOnlineScreen;

	public GameListPanel GameListScreen;

	public LobbyPanel PreGameLobbyScreen;

	public HostMigrationPanel HostMigrationScreen;

	public ReturnToShellPanel ReturnToShellScreen;

	// Shared by offline and online

	public CharacterSelectionPanel CharacterSelectionPanel;

	// In-Game menu
	public InGameMenuPanel InGameMenuPanel;

	// Settings
	public SettingsPanel SettingsPanel;

	// Help menu
	public Panel HelpPanel;

	// Yes/No Prompt
	public YesNoPrompt YesNoPrompt;

	// Microprogression
	public MicroprogressionOverlay MicroprogressionOverlay;

    // MicroprogressionNodePrefab
    public MicroprogressionNode MicroprogressionNode;

    // The header in the microprogression Panel
    public Text MicroprogressionHeader;

	// "Title messages", which appear in the top-middle of the screen 
	// when the player picks up an item or something of that nature
	public TitleMessage TitleMessage;

	// Character messages which popup from the bottom of the screen when
	// the player performs in-game actions, or alerts from other characters
	public CharacterMessage CharacterMessage;

	// Alert messages which are just text in the bottom-right of the screen
	public Text AlertMessage;

	// Points of Interest, i.e. enemy locations
	public POI POI;

	// Award messages
	public Text AwardMessage;

	// Subtitles which pop-up in the MessageOverlay during cutscenes
	public Text SubtitleMessage;
}
