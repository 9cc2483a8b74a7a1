using UnityEngine;

/// <summary>
/// Lookup asset for character upgrades.
/// </summary>
[CreateAssetMenu(menuName = "Databases/CharacterUpgradeDatabase")]
public class CharacterUpgradeDatabase : ObjectDatabase<CharacterUpgrade>
{
}
