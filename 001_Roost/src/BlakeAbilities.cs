using UnityEngine;

/// <summary>
/// Defines the data for the Blake Clone ability.
/// </summary>
[CreateAssetMenu(fileName = "BlakeCloneData", menuName = "AbilityData/BlakeCloneData")]
public class BlakeCloneData : AbilityData
{
    #region Fields

    /// <summary>
    /// When Blake disappears using Strike, this will spawn over the area.
    /// </summary>
    public Transform DustClone;

    #endregion
}

/// <summary>
/// Defines the data for the Blake Strike ability.
/// </summary>
[CreateAssetMenu(fileName = "BlakeStrikeData", menuName = "AbilityData/BlakeStrikeData")]
public class BlakeStrikeData : AbilityData
{
    /// <summary>
    /// The main cut that Blake does after he reappears.
    /// </summary>
    public Attack StrikeHit;

    /// <summary>
    /// The clone that shoots fire backwards.
    /// </summary>
    public Projectile ShadowClone;

    /// <summary>
    /// The total amount of shadow clones.
    /// </summary>
    public int TotalClones = 1;

    /// <summary>
    /// The closer this value is to zero, the more the clones will be congregated to each other.
    /// </summary>
    public float DivergenceRadius = 10.0f;
}

/// <summary>
/// Defines the data for the Blake Beam ability.
/// </summary>
[CreateAssetMenu(fileName = "BlakeBeamData", menuName = "AbilityData/BlakeBeamData")]
public class BlakeBeamData : AbilityData
{
    /// <summary>
    /// Is this ability able to be charged up?
    /// </summary>
    public bool IsChargeable;

    /// <summary>
    /// The amount of bullets used if the player doesn't decided to charge.
    /// </summary>
    public int TotalBaseBeams = 1;

    /// <summary>
    /// The amount of bullets used if the player charges the ability.
    /// </summary>
    public int TotalChargeBeams = 3;

    /// <summary>
    /// The beam that pops out initally and continues forward.
    /// </summary>
    public Projectile MainBeam;

    /// <summary>
    /// The primary beam that will come out when the ability is charged fully.
    /// </summary>
    public Projectile ChargeBeam;

    /// <summary>
    /// The glowing effect behind Blake that showcases that she's occupied.
    /// </summary>
    public ParticleSystem ChargeEffect;

    /// <summary>
    /// The initial effect that comes out when the ability is used.
    /// </summary>
    public ParticleSystem FireEffect;
}
