/*
 * Builds the offline character selection screen as a panel controller that fills one button per
 * playable character and reports the chosen character through a callback. The state passes
 * ApplicationManager's SelectCharacterDefinition as the choice callback and null as the back
 * callback, so the menu-close input does nothing on this screen.
 */
using UnityEngine;
using Roost;
using Debug = Roost.Debug;

using UnityEngine.Events;




public class GameState_CharacterSelection : GameState_OfflineShellUI
{
	public GameState_CharacterSelection()
	{
	}

	protected override PanelController CreatePanelController()
	{
		CharacterSelectionPanel characterSelectionPanel = UIManager.Instance.CreatePanel<CharacterSelectionPanel>(UIManager.Instance.PanelPrefabs.CharacterSelectionPanel);
		Debug.Assert(characterSelectionPanel != null);
		return new CharacterSelectionController(characterSelectionPanel, ApplicationManager.Instance.SelectCharacterDefinition, null);
	}

	/// <summary>
	/// The panel is made in CreatePanelController instead, so no panel is returned here.
	/// </summary>
	override protected Panel InitializeUI()
	{
		return null;
	}
	
	#region IGameStateInterface
	override public void Update()
	{
	}
	#endregion
}

public class CharacterSelectionController : PanelController
{
	public CharacterSelectionController(CharacterSelectionPanel characterSelectionPanel, System.Action<PlayableCharacterDefinition> onChoice, System.Action onBack)
		: base(characterSelectionPanel)
	{
		m_characterSelectionPanel = characterSelectionPanel;
		m_onChoice = onChoice;
		m_onBack = onBack;
	}

	/// <summary>
	/// Characters are taken in the database's order and paired by index with the panel's items; any
	/// character beyond the item count gets no button, and any extra item keeps its prefab text.
	/// </summary>
	public override void Initialize()
	{
		base.Initialize();

		PlayableCharacterDefinition [] characters = GameManager.Instance.GameplayDatabase.PlayableCharacters.GetOrderedPlayableCharacterDefinitions();
		for (var i = 0; i < characters.Length; ++i)
		{
			var character = characters[i];
			Debug.Assert(character != null);

			if (i < m_characterSelectionPanel.SelectionItems.Length)
			{
				CharacterSelectionItem characterSelectionItem = m_characterSelectionPanel.SelectionItems[i];
				Debug.Assert(characterSelectionItem != null);

				Debug.Assert(characterSelectionItem.Button != null);
				Debug.Assert(characterSelectionItem.Label != null);

				// For example, a character named Ruby appears on the button label as RUBY.
				characterSelectionItem.Label.text = character.Name.ToUpper();

				// Because character is declared inside the loop, each listener keeps its own
				// character instead of all of them sharing the last one.
				characterSelectionItem.Button.onClick.AddListener(() =>
				{
					if (m_onChoice != null)
						m_onChoice(character);
				});
			}
		}
	}

	protected override void UpdateController()
	{
		base.UpdateController();

		// The back input only acts when a back callback was given.
		if (ApplicationManager.Instance.PlayerInput.MenuClose && m_onBack != null)
		{
			m_onBack();
		}
	}

	private CharacterSelectionPanel m_characterSelectionPanel;
	private System.Action<PlayableCharacterDefinition> m_onChoice;
	private System.Action m_onBack;
}
