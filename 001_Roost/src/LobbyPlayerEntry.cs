/*
 * A Panel used as one row of a lobby player list, showing voice status, name, server status and
 * character image.
 */
using UnityEngine;
using UnityEngine.UI;


public class LobbyPlayerEntry : Panel 
{
	[Header("Online Player Info")]
	public Image VoiceStatusImage;

	[Header("Session Player Info")]
	public Text SessionPlayerNameText;
	public Image ServerStatusImage;
	public Image CharacterImage;

	protected override void Awake()
	{
		base.Awake();
		// CharacterImage is not asserted, so a row may leave it unassigned.
		Roost.Debug.Assert(null != VoiceStatusImage );
		Roost.Debug.Assert(null != SessionPlayerNameText);
		Roost.Debug.Assert(null != ServerStatusImage );
	}
}
