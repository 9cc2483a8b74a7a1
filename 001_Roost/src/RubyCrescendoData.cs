using UnityEngine;

/// <summary>
/// Defines the data for the Ruby Crescendo ability.
/// </summary>
[CreateAssetMenu(fileName = "RubyCrescendoData", menuName = "AbilityData/RubyCrescendoData")]
public class RubyCrescendoData : AbilityData
{
    /// <summary>
    /// Is this ability able to be charged up?
    /// </summary>
    public bool CanCharge;

    /// <summary>
    /// Is this ability a multi hit attack?
    /// </summary>
    public bool IsMulti;

    /// <summary>
    /// The spin effect attack transform.
    /// </summary>
    public Transform SpinEffect;

    /// <summary>
    /// The spin effect particle system.
    /// </summary>
    public ParticleSystem SpinParticles;

    /// <summary>
    /// The currently charging particle system effect.
    /// </summary>
    public ParticleSystem ChargeEffect;

    /// <summary>
    /// The base hit that will come out if the ability is not charged.
    /// </summary>
    public Attack BaseAttack;

    /// <summary>
    /// The charged attack that will come out if the ability is charged.
    /// </summary>
    public Attack ChargedAttack;

    /// <summary>
    /// The final multi attack that will come out at the end of the multi attack
    /// too damage all hit units and leave no one in range exactly 100%.
    /// </summary>
    public Attack FinalMultiAttack;
}
