using UnityEngine;

/// <summary>
/// Defines the data for Ruby's Reap ability/dodge.
/// </summary>
[CreateAssetMenu(fileName = "RubyReapData", menuName = "AbilityData/RubyReapData")]
public class RubyReapData : AbilityData
{
    /// <summary>
    /// Can this ability do a smash attack?
    /// </summary>
    public bool CanSmash;

    /// <summary>
    /// Is Ruby going forward or backwards?
    /// </summary>
    public bool IsForward;

    /// <summary>
    /// Can the ability be charged?
    /// </summary>
    public bool CanCharge;

    /// <summary>
    /// The height that Ruby will reach when she goes into the air.
    /// </summary>
    public int AirHeight = 20;

    /// <summary>
    /// The cut animation that Ruby does when she smashes into an enemy.
    /// </summary>
    public Transform ReapSwipe;

    /// <summary>
    /// The particle effect that's sole purpose is to be placed on Ruby.
    /// </summary>
    public ParticleSystem ChargeEffect;

    /// <summary>
    /// The hit that makes Ruby sail across the screen.
    /// </summary>
    public Attack ReapHit;

    /// <summary>
    /// The hit that comes out when Ruby smashes into the ground.
    /// </summary>
    public Attack ReapSmash;

    /// <summary>
    /// The effect that happens when Ruby is smashing.
    /// </summary>
    public Transform SmashPillar;
}
