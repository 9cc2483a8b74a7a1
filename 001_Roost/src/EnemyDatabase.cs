/*
 * Asset listing enemy definitions, also read by GameplayDatabase to index entities.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Databases/EnemyDatabase")]
public class EnemyDatabase : ObjectDatabase<EnemyDefinition>
{
}
