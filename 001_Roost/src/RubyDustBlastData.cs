using UnityEngine;

/// <summary>
/// Defines the data for Ruby's Dust Blast ability.
/// </summary>
[CreateAssetMenu(fileName = "RubyDustBlastData", menuName = "AbilityData/RubyDustBlastData")]
public class RubyDustBlastData : AbilityData
{
    /// <summary>
    /// The projectile that this ability spawns.
    /// </summary>
    public Projectile DustProjectile;

    /// <summary>
    /// The particle system that plays before the blast is casted. (The effect in front of Ruby).
    /// </summary>
    public ParticleSystem DustCharge;

    /// <summary>
    /// The particle system that plays when the blast is casted. (the effect on the chainsaw)
    /// </summary>

    public ParticleSystem DustShoot;
}
