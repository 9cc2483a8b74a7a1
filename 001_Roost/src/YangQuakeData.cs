using UnityEngine;

/// <summary>
/// Data for Yang's Quake. Every charged effect, including the pillars, also requires CanCharge.
/// </summary>
[CreateAssetMenu(fileName = "YangQuakeData", menuName = "AbilityData/YangQuakeData")]
public class YangQuakeData : AbilityData
{
    /// <summary>
    /// Can this ability be charged?
    /// </summary>
    public bool CanCharge;

    /// <summary>
    /// The earthquake shockwave effect that comes out when Quake is executed without charging.
    /// </summary>
    public Projectile QuakeExplosionBase;

    /// <summary>
    /// The earthquake shockwave effect that comes out when Quake is executed with charging.
    /// </summary>
    public Projectile QuakeExplosionCharged;

    /// <summary>
    /// The pillar that forms after a fully charged quake lands.
    /// </summary>
    public Projectile QuakePillar;

    /// <summary>
    /// The amount of pillars to create.
    /// </summary>
    public int TotalEarthPillars;

    /// <summary>
    /// The time to wait between creating each pillar.
    /// </summary>
    public float TimeBetweenPillars = 0.2f;

    /// <summary>
    /// The distance in between each pillar.
    /// </summary>
    public float PillarDistanceFromUser = 3.0f;

    /// <summary>
    /// The glow effect that is attached to Yang during the duration of whatever Quake is doing.
    /// </summary>
    public ParticleSystem QuakeChargeEffect;
}
