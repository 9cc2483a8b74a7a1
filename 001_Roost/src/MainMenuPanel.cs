/*
 * Main menu button references. At Start it copies the global version string into the version
 * label, but only when a label is assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainMenuPanel : Panel
{
	public Button PlayOnlineButton;
	public Button PlayOfflineButton;
	public Button OptionsButton;
	public Button ExtrasButton;
	public Button ExitButton;
	public Text VersionText;

	protected override void Start()
	{
		base.Start();

		if(null != VersionText)
		{
			VersionText.text = GlobalSettings.Version;
		}
	}
}
