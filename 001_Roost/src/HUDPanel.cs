/*
 * Collects the references a gameplay HUD needs, grouped by header into player bars, objective and
 * challenge widgets, messages, minimap, revive, chat and abilities. It adds no behavior beyond
 * what Panel provides, so show, hide and focus handling all come from the base class.
 */
using UnityEngine;
using UnityEngine.UI;

public class HUDPanel : Panel
{

	[Header("Player")]
	public Bar PlayerHealthBar;
	public Bar PlayerShieldbar;
	public PipBar SpecialBar;

	[Header("Hitchain")]
	public Image HitchainImage;
	public Text HitchainLabel;

	[Header("Point Defense")]
	public GameObject PointDefenseChallengeWidgets;
	public Bar PointHealthBar;
	public Text PointLabel;

	[Header("Boss")]
	public GameObject BossChallengeWidgets;
	public Bar BossHealthBar;
	public Text BossLabel;

	[Header("Payload")]
	public GameObject PayloadWidgets;
	public Scrollbar PayloadBar;
	public Text PayloadLabel;
	[Header("Timer")]
	public GameObject TimerWidgets;
	public Text TimerLabel;

	[Header("Objective")]
	public GameObject ObjectiveWidget;
	public Text ObjectiveInfo;
	public Text WaveInfo;
	public Text EnemyCountInfo;

	[Header("Experience")]
	public GameObject ExperienceWidget;
	public Bar ExperienceBar;
	public Text ExperienceLabel;
	public Text LevelLabel;
	public GameObject NewSkillsAvailable;

	[Header("Messages")]
	public Transform TitleMessageTransform;
	public Transform CharacterMessageTransform;
	public Transform TopAlertMessageTransform;
	public Transform BottomAlertMessageTransform;
	public Transform POITransform;
	public Transform SubtitleMessageTransform;
	/// <summary>
	/// Defaults to three slots, but the inspector can change the length, so code that indexes these
	/// transforms should check Length rather than assume three.
	/// </summary>
	public Transform[] AwardTransforms = new Transform[3];

	[Header("Low-health/Dying")]
	public Image DamagedVignette;
	public Image LowHealthVignette;
	public GameObject KOdMessaage;
	public Text RespawnCountdown;

	[Header("MiniMap")]
	public Minimap Minimap;
	
	[Header("Revive")]
	public GameObject ReviveWidget;
	public Bar ReviveBar;
	public Text ReviveLabel;

	[Header("Chat")]
	public ShellUIChatBox ChatBox;
		
	/// <summary>
	/// Defaults to three widgets. The array is sized in the inspector, so its length is not fixed
	/// by code.
	/// </summary>
	public TeammateStatusWidget[] TeammateStatusWidgets = new TeammateStatusWidget[3];

	[Header("Ability")]
	public UISlider[] AbilitySliders = new UISlider[3];
	public AbilityUI[] Abilities = new AbilityUI[3];

}
