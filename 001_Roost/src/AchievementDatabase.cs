using Roost;
using UnityEngine;

/// <summary>
/// Defines the achievements that are in the game.
/// </summary>
[CreateAssetMenu(menuName = "Databases/AchievementDatabase")]
public class AchievementDatabase : ObjectDatabase<Achievement>
{
}
