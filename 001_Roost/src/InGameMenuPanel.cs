/*
 * Holds four button references for an in-game menu and adds no behavior to Panel.
 */
using UnityEngine;

public class InGameMenuPanel : Panel
{
	public ShellUIButton ResumeButton;
	public ShellUIButton SettingsButton;
	public ShellUIButton HelpButton;
	public ShellUIButton ExitButton;
}
