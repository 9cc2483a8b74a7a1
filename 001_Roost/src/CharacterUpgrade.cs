using UnityEngine;

/// <summary>
/// A node of a character's upgrade tree: where it sits on the microprogression panel, what it costs
/// and needs, and the attacks it replaces.
/// </summary>
[CreateAssetMenu]
public class CharacterUpgrade : DatabaseScriptableObject
{
    public string Name = string.Empty;

    public string Description = string.Empty;

    public Sprite EquippedIcon;

    public Sprite UnequippedIcon;

    [Header("Panel placement")]
    public int Column;

    public int X;

    public int Y;

    [Header("Requirements")]
    public int SkillPointCost = 1;

    /// <summary>
    /// Owning any one of these makes the upgrade available; empty means no dependency.
    /// </summary>
    public CharacterUpgrade[] Dependencies = new CharacterUpgrade[0];

    /// <summary>
    /// Owning any of these locks the upgrade out.
    /// </summary>
    public CharacterUpgrade[] Preclusions = new CharacterUpgrade[0];

    /// <summary>
    /// Achievements that must be unlocked first.
    /// </summary>
    public Achievement[] Requirements = new Achievement[0];

    [Header("Combo final (Blake)")]
    public bool IsComboFinalUpgrade;

    public Attack ComboFinalLand;

    public Attack ComboFinalAir;

    [Header("Blast attack (Weiss)")]
    public bool IsBlastAttackUpgrade;

    public Attack BlastAttackUpgrade;
}
