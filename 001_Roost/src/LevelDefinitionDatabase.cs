/*
 * Asset listing level definitions; FindLevelFromSceneName returns the first with an exactly
 * matching scene name, or null.
 */
using System.Linq;
using UnityEngine;

[CreateAssetMenu(menuName = "Databases/LevelDefinitionDatabase")]
public class LevelDefinitionDatabase : ObjectDatabase<LevelDefinition>
{
	public LevelDefinition FindLevelFromSceneName(string sceneName)
	{
		return GetData().FirstOrDefault(item => item.SceneName == sceneName);
	}
}
