using Roost;
using UnityEngine;

/// <summary>
/// Defines the data for an achievement.
/// </summary>
[CreateAssetMenu()]
public class Achievement : DatabaseScriptableObject
{
    #region Fields

    /// <summary>
    /// The stat that is tracked for this achievement.
    /// </summary>
    public Stat RequiredStatType;

    /// <summary>
    /// The amount of the stat needed for this achievement.
    /// </summary>
    public int RequiredStatQuantity = 5;

    /// <summary>
    /// The displayed name of this achievement.
    /// </summary>
    public string Name = "The Stabby Carrot";

    /// <summary>
    /// The displayed description of this achievement.
    /// </summary>
    public string Description = "Stab a Carrot 5 times to unlock this achievement!";
    #endregion
}
