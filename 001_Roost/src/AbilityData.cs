using Roost;
using UnityEngine;

/// <summary>
/// Defines the data for an ability (usually a special or super ability).
/// </summary>
[CreateAssetMenu()]
public class AbilityData : DatabaseScriptableObject
{
    #region Fields

    /// <summary>
    /// A string identifier for this AbilityData.
    /// </summary>
    public string AbilityName = string.Empty;

	/// <summary>
	/// A string identifier for the ability coroutine.
	/// </summary>
	public string CoroutineName = string.Empty;

    /// <summary>
    /// The amount of special you lose when using this ability.
    /// </summary>
    public int SpecialCost = 1;

    /// <summary>
    /// If not null, this ability will check and aim with auto-targeting 
    /// data when it shoots at something.
    /// </summary>
    public AutotargetData AutotargetData;
    #endregion
}
