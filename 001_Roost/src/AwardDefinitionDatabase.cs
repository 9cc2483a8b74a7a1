/*
 * Asset listing award definitions, with two specific awards exposed as fields.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Databases/AwardDefinitionDatabase")]
public class AwardDefinitionDatabase : ObjectDatabase<AwardDefinition>
{
	// Specific award definitons

	public AwardDefinition DebugAward;

	public AwardDefinition ReviveAward;
}
