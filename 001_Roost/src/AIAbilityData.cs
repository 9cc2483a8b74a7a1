using UnityEngine;

/// <summary>
/// Defines the data for an ability that an AI can use.
/// </summary>
[CreateAssetMenu(fileName = "AIAbilityData", menuName = "AbilityData/AI AbilityData")]
public class AIAbilityData : AbilityData
{
    #region Fields

    /// <summary>
    /// Should the AI be restricted to use this ability only once?
    /// </summary>
    public bool SingleUse;

    /// <summary>
    /// Interval to use this ability. A count greater than zero requires the AI to dodge at least once during the engagement.
    /// </summary>
    public int AbilityCountInterval;

    /// <summary>
    /// Minimum distance to use this ability.
    /// </summary>
    public float MinDistance;

    /// <summary>
    /// Maximum distance to use this ability.
    /// </summary>
    public float MaxDistance = 100;

    /// <summary>
    /// Minimum percent health to use this ability.
    /// </summary>
    [Range(0.0f, 100.0f)]
    public float MinHealthPercent;

    /// <summary>
    /// Maximum percent health to use this ability.
    /// </summary>
    [Range(0.0f, 100.0f)]
    public float MaxHealthPercent = 100;
    #endregion
}
