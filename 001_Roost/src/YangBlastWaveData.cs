using UnityEngine;

/// <summary>
/// Defines the data for Yang's Blast Wave ability.
/// </summary>
[CreateAssetMenu(fileName = "YangBlastWaveData", menuName = "AbilityData/YangBlastWaveData")]
public class YangBlastWaveData : AbilityData
{
    /// <summary>
    /// Can this ability be charged?
    /// </summary>
    public bool CanCharge;

    /// <summary>
    /// The base shockwave that comes out when the ability is released without charge.
    /// </summary>
    public ParticleSystem BaseShockwave;

    /// <summary>
    /// The shockwave that comes out of the charge effect when the ability is released.
    /// </summary>
    public ParticleSystem ChargedShockwave;

    /// <summary>
    /// The underlying effect of the charge effect.
    /// </summary>
    public ParticleSystem ChargeEffect;

    /// <summary>
    /// The effect that pops out from the ground when charging.
    /// </summary>
    public ParticleSystem ChargeDustEffect;
}
