/*
 * Entity definition for a playable character: names, portrait, the OrderNumber
 * PlayableCharacterDatabase sorts by, all and starting upgrades, microprogression node sprites and
 * panel headers, and per-character stats.
 */
using UnityEngine;


[CreateAssetMenu]
public class PlayableCharacterDefinition : EntityDefinition
{
    public string FullName = "Ruby Rose";

    public string Adjective = "Huntress";

    [Header("PlayableCharacterDefinition")]
    public Sprite CharacterPortrait;

	public int OrderNumber;

	public CharacterUpgrade[] CharacterUpgrades = new CharacterUpgrade[0];

	public CharacterUpgrade[] StartingUpgrades = new CharacterUpgrade[0];

	[Header("Microprogression Node")]
	public Sprite NodeBackgroundOn;

	public Sprite NodeBackgroundOff;

	public string[] MicroprogressionPanelHeaders = new string[4];

	[Header("PlayableCharacterDefinition - Stats")]
	public Stat Stat_Kills_Total;

	public Stat Stat_MaxLevel;

	public Stat Stat_Kills_ShieldDepleted;
}
