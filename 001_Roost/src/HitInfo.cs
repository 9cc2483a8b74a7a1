/*
 * Asset describing one kind of hit: spark effect, damage to targets and to player health by shield
 * state, knockback, slow, hit time, crowd control, chaining and kill stats. splashHitInfo and
 * ChainHit point at other HitInfo assets, so one hit can name further hits.
 */
using Roost;
using UnityEngine;

[CreateAssetMenu]
public class HitInfo : DatabaseScriptableObject
{
   [Header("Basic Parameters")]
    
	public Transform hitSpark;

	public bool isSmash;

	public bool isAOE;

    public HitInfo splashHitInfo;

    public bool isArmorPiercing = true;

    public bool canDamageArmoredTarget = true;
   
    public bool onlyHitGround;

    public bool countTowardsHitchain;

    public int hitchainAmount = 1;

    [Tooltip("Used for players damaging enemies and enemies damaging player aura")]
    public float baseDamage = 20;


    [Tooltip("If the player completely full shield before they're hit, they still take this much damage!")]
    public int FullShieldHealthDamage;

    [Tooltip("If the player has partially full shield when they're hit AND the attack reduces their aura to 0, they take this much damage")]
    public int PartialShieldHealthDamage;

    [Tooltip("If the player has NO shield when they're hit, they take this much damage")]
    public int NoShieldHealthDamage;

    public float knockBack = 20;

    public float knockUp;

    public float slowMultiplier = 1;

    public float hitTime = 0.2f;

    [Header("Crowd Control")]
    public CrowdControlType CrowdControlType;

    public float CrowdControlTime;

    [Header("Chaining")]
    public ScaleTarget ChainEffect;

    public float ChainDistance = 5;

    public int ChainCount = 3;

    public HitInfo ChainHit;

    public bool CanChainToEnemies;

    public Stat[] KillStats = new Stat[0];
}
