using Roost;
using UnityEngine;

/// <summary>
/// Defines the data for abilities that are in the game.
/// </summary>
[CreateAssetMenu(menuName = "Databases/AbilityData Database")]
public class AbilityDataDatabase : ObjectDatabase<AbilityData>
{
}
