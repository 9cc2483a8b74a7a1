/*
 * Settings screen references, grouped by header into game, camera, audio and video sections. Most
 * settings pair a ShellUIButton row with a toggle, scrollbar or text that shows the value. Pip
 * holds the full and empty objects of a single indicator, and neither class adds behavior.
 */
using UnityEngine;
using UnityEngine.UI;

public class Pip : MonoBehaviour
{
	public GameObject Full;
	public GameObject Empty;
}

public class SettingsPanel : Panel 
{
	/// <summary>
	/// Several headers are stacked above one field, so the inspector shows a section title and a
	/// row title together above it.
	/// </summary>
	[Header("GAME")]

	[Header("Chat")]
	public ShellUIButton ChatButton;
	public Toggle ChatToggle;
	[Header("Erase Profile")]
	public ShellUIButton ResetProfileButton;
	[Header("Reset to Defaults")]
	public ShellUIButton RevertToDefaultsButton;
	[Header("CAMERA")]
	[Header("Invert")]
	public ShellUIButton InvertCameraButton;
	public Toggle InvertCameraToggle;
	[Header("Mouse Sensitivity")]
	public ShellUIButton MouseSensitivityButton;
	public Scrollbar MouseSensitivityScrollbar;
	[Header("Analog Sensitivity")]
	public ShellUIButton AnalogSensitivityButton;
	public Scrollbar AnalogSensitivityScrollbar;
	[Header("Subtitles")]

	[Header("AUDIO")]
	public ShellUIButton SubtitlesButton;
	public Toggle SubtitlesToggle;
	[Header("Music Volume")]
	public ShellUIButton MusicVolumeButton;
	public Scrollbar MusicVolumeScrollbar;
	[Header("Voice Volume")]
	public ShellUIButton VoiceVolumeButton;
	public Scrollbar VoiceVolumeScrollbar;
	[Header("SFX Volume")]
	public ShellUIButton SFXVolumeButton;
	public Scrollbar SFXVolumeScrollbar;

	[Header("Apply")]

	[Header("VIDEO")]
	public ShellUIButton ApplyGraphicsButton;
	[Header("Fullscreen")]
	public ShellUIButton FullscreenButton;
	public Toggle FullscreenToggle;
	[Header("Graphics")]
	public ShellUIButton QualityButton;
	public Text QualityLabel;
	[Header("Resolution")]
	public ShellUIButton ResolutionButton;
	public Text ResolutionText;

	[Header("ETC")]
	public ShellUIButton BackButton;
}
