/*
 * Base data shared by player characters and enemies: prefab, name, award, kill stat.
 */
using Roost;
using UnityEngine;

public class EntityDefinition : DatabaseScriptableObject
{
	public BaseEntity Prefab;

	public string Name;

    public AwardDefinition Award;

    [Header("Stats")]
	public Stat Stat_Enemy_Kills;
}
