/*
 * Asset for a pickup: the health it carries and an award.
 */
using Roost;
using UnityEngine;

[CreateAssetMenu]
public class PickupData : DatabaseScriptableObject
{
	public int Health;

	public AwardDefinition Award;
}
