/*
 * Asset holding effect prefabs and particle systems assigned in the Unity editor, created from the
 * Databases menu.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Databases/FXDatabase")]
public class FXDatabase : ScriptableObject
{
    public Transform BlockHitSpark;
    public Transform IceBlockHit;
    public Transform IceBlockBreak;

    public Transform LevelUp;

    public ParticleSystem DustSpike;
    public ParticleSystem DustWave;
    public ParticleSystem DodgeWave;
}
