/*
 * Asset holding a campaign's name, description and ordered levels; GetNextLevel returns the level
 * after the given one, null after the last, and the first level when the given one isn't listed.
 */
using System.Linq;
using Roost;
using UnityEngine;

[CreateAssetMenu()]
public class CampaignDefinition : DatabaseScriptableObject
{
	public string Name = string.Empty;

	public string Description = string.Empty;

	public LevelDefinition[] Levels = new LevelDefinition[0];

	public LevelDefinition GetNextLevel(LevelDefinition currentLevel)
	{
		Roost.Debug.Assert(currentLevel != null);

		for (int i = 0; i < Levels.Length; ++i)
		{
			LevelDefinition ld = Levels[i];

			if (ld == currentLevel)
			{
				return (i + 1) < Levels.Length ? Levels[i + 1] : null;
			}
		}

		UnityEngine.Debug.LogError(string.Format("Current level ({0}), is NOT part of this campaign ({1}). Using first level instead.", currentLevel.SceneName, Name));

		// Null when Levels is empty.
		return Levels.FirstOrDefault();
	}
}
