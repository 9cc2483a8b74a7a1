using UnityEngine;

/// <summary>
/// Data for Yang's Sunbreaker. It must sit in equipped ability slot 1.
/// </summary>
[CreateAssetMenu(fileName = "YangSunbreakerData", menuName = "AbilityData/YangSunbreakerData")]
public class YangSunbreakerData : AbilityData
{
    /// <summary>
    /// Should the hit collider be disabled after a hit has been made.
    /// </summary>
    public bool HitMultipleTimes;

    /// <summary>
    /// The maximum height that Yang will jump up into the air before ending pointing downwards.
    /// </summary>
    public float LeapHeight = 15.0f;

    /// <summary>
    /// The particle system that comes out of Yang's fist when he's using this ability.
    /// </summary>
    public ParticleSystem Flames;

    /// <summary>
    /// The trail renderer that is attached to his fist that spawns onto the ground.
    /// </summary>
    public TrailRenderer FireTrail;

    /// <summary>
    /// The swipe effect that appears where his fist landed. This should be animated vertically to mimic more of a slash effect.
    /// </summary>
    public Transform FireSwipe;

    /// <summary>
    /// The attack that is casted whenever Yang hits someone.
    /// </summary>
    public Attack SunbreakerAttack;
}
