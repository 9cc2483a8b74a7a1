using UnityEngine;

/// <summary>
/// Defines the data for the Weis Barrage ability.
/// </summary>
[CreateAssetMenu(fileName = "WeissBarrageData", menuName = "AbilityData/WeissBarrageData")]
public class WeissBarrageData : AbilityData
{
    /// <summary>
    /// Is this ability able to be charged up?
    /// </summary>
    public bool CanBeCharged;

    /// <summary>
    /// Should the ability shoot out a giant beam?
    /// </summary>
    public bool ShootGiantBeam;

    /// <summary>
    /// The amount of bullets used if the player doesn't decided to charge.
    /// </summary>
    public int BaseBeams = 3;

    /// <summary>
    /// The amount of bullets used if the player charges the ability.
    /// </summary>
    public int ChargedBeams = 5;

    /// <summary>
    /// The closer this value is to zero, the more the beams will be congregated to each other.
    /// </summary>
    public int DivergenceRadius = 10;

    /// <summary>
    /// The beam cast away from Weiss.
    /// </summary>
    public Transform Beam;
}

/// <summary>
/// Defines the data for the Weis Nova ability.
/// </summary>
[CreateAssetMenu(fileName = "WeissNovaData", menuName = "AbilityData/WeissNovaData")]
public class WeissNovaData : AbilityData
{
    /// <summary>
    /// If enabled, Weiss's Nova will be able to heal allies.
    /// </summary>
    public bool HealsAllies;

    /// <summary>
    /// Is this ability able to be charged up?
    /// </summary>
    public bool CanBeCharged;

    /// <summary>
    /// When Weiss releases Nova, will enemies be pushed back with ice?
    /// </summary>
    public bool CanBlow;

    /// <summary>
    /// The attack that is released by allies that are healed by Nova. Or the attack that is released by enemies that are damaged with Nova.
    /// </summary>
    public Attack NovaBaseAttack;

    /// <summary>
    /// The attack that is released by allies that are healed by Nova when charged. Or the attack that is released by enemies that are damaged with Nova when charged.
    /// </summary>
    public Attack NovaChargedAttack;

    /// <summary>
    /// The attack that is released when Nova is suck in. Used by enemies that are refrozen with Nova.
    /// </summary>
    public Attack NovaSuckAttack;

    /// <summary>
    /// The particle effect that's sole purpose is to be placed on Weiss.
    /// </summary>
    public ParticleSystem NovaChargeEffect;

    /// <summary>
    /// The shockwave that damages all characters once released.
    /// </summary>
    public ParticleSystem NovaReleaseEffectSmall;

    /// <summary>
    /// The shockwave that damages and pushes all characters once released.
    /// </summary>
    public ParticleSystem NovaReleaseEffectLarge;

    /// <summary>
    /// The effect that's played when the ice ring comes out when someone is healed by Nova.
    /// </summary>
    public Transform IceRingSmall;

    /// <summary>
    /// The effect that's played when someone is pushed back by ice after release Nova.
    /// </summary>
    public Transform IceRingLarge;
}

/// <summary>
/// Defined the data for the Weiss Pierce ability.
/// </summary>
[CreateAssetMenu(fileName = "WeissPierceData", menuName = "AbilityData/WeissPierceData")]
public class WeissPierceData : AbilityData
{
    /// <summary>
    /// The amount of power that is added to Weiss's dash.
    /// </summary>
    public float DashPower = 65.0f;

    /// <summary>
    /// The length of time for Weiss to dash forward.
    /// </summary>
    public float DashSpeed = 1.0f;

    /// <summary>
    /// Does this dash have an ice cone at the end that damages surrounding targets?
    /// </summary>
    public bool CreatesFreezeCone;

    /// <summary>
    /// The attack of during the dash.
    /// </summary>
    public Attack PierceAttack;

    /// <summary>
    /// The mini ice cone that forms at the end of the dash.
    /// </summary>
    public Projectile IceSpike;
}
