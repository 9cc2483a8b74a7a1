/*
 * Asset listing playable characters; the ordered getter returns a new array sorted by OrderNumber,
 * ties kept in list order.
 */
using System.Linq;
using UnityEngine;

[CreateAssetMenu(menuName = "Databases/PlayableCharacterDatabase")]
public class PlayableCharacterDatabase : ObjectDatabase<PlayableCharacterDefinition>
{
	public PlayableCharacterDefinition[] GetOrderedPlayableCharacterDefinitions()
	{
		return GetData().OrderBy(character => character.OrderNumber).ToArray();
	}
}
