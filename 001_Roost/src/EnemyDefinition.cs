/*
 * Entity definition for an enemy, adding an easy, medium or hard difficulty.
 */
using UnityEngine;

[CreateAssetMenu]
public class EnemyDefinition : EntityDefinition
{
	[Header("EnemyDefinition")]
	public DifficultyEnum Difficulty;

	public enum DifficultyEnum
	{
		easy,
		medium,
		hard
	}
}
