/*
 * Asset listing sound effects, looked up by ID through ObjectDatabase.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Databases/SoundEffectDatabase")]
public class SoundEffectDatabase : ObjectDatabase<SoundEffect>
{
}
