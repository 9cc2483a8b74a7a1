/*
 * Asset describing one level: loading image, scene name and display name, whether it is playable
 * or a menu level, and its join-in-progress rules.
 */
using Roost;
using UnityEngine;

[CreateAssetMenu]
public class LevelDefinition : DatabaseScriptableObject
{
	public Sprite LoadingImage;

	public string SceneName = "Emerald_Hill_Zone_01A";

    public string PrettySceneName = "Emerald Hill Zone";

	public bool IsPlayable = true;

	public bool IsMenuLevel = false;

	public JoinInProgressCategory JoinInProgress;

	public enum JoinInProgressCategory
	{
		NotJoinable,
		Joinable_BestCase,
		Joinable_WorstCase
	};

	[Tooltip("If the game has reached the checkpoint index indicated, DON'T allow new players to join in progress.")]
	public int JoinCheckpointCutoff = 1;
}
