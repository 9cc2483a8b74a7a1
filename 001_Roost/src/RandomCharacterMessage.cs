/*
 * Holds a pool of character messages and picks one at random. GetRandomCharacterMessage first
 * rolls against ChanceForNoMessage, then keeps entries that have a message and either no
 * character, the filter character, or, with no filter, a character some valid player is currently
 * playing; one survivor is chosen uniformly.
 */
using UnityEngine;
using Roost;
using Random = UnityEngine.Random;
using System;
using System.Collections.Generic;
using System.Linq;

[CreateAssetMenu()]
public class RandomCharacterMessage : ScriptableObject
{
	[Serializable]
	public class CharacterMessageEntry
	{
		public PlayableCharacterDefinition Character;

		public CharacterMessageDefinition Message;
	}

	public List<CharacterMessageEntry> CharacterMessages = new List<CharacterMessageEntry>();
    
	[Range(0f, 1f)]
	public float ChanceForNoMessage = 0.0f;

	public static CharacterMessageDefinition GetRandomCharacterMessage(RandomCharacterMessage randomCharacterMessage, PlayableCharacterDefinition characterFilter)
	{
		Roost.Debug.Assert(randomCharacterMessage != null);

		// Starting above zero means a chance of 0 never suppresses and 1 always does; 0.25 returns
		// null about a quarter of the time.
		float roll = Random.Range(float.Epsilon, 1.0f);
		if (roll <= randomCharacterMessage.ChanceForNoMessage)
		{
			return null;
		}

		var messages = randomCharacterMessage.CharacterMessages
			.Where(entry =>
			{
				if (entry.Message == null)
				{
					return false;
				}

				if (entry.Character == null)
				{
					return true;
				}

				if (characterFilter != null)
				{
					return entry.Character == characterFilter;
				}

				return GameManager.Instance.GameData.ValidPlayers.Any(playerData =>
				{
					PlayerCharacter playerCharacter = playerData.GetPlayerCharacter();
					if (playerCharacter == null)
					{
						return false;
					}

					return playerCharacter.PlayableCharacterDefinition == entry.Character;
				});
			})
			.Select(entry => entry.Message).ToList();

		// Reached both when the list is empty and when the filter removes every entry.
		if (messages == null || messages.Count == 0)
		{
			UnityEngine.Debug.LogError("No character messages hooked up to RandomCharacterMessage " + randomCharacterMessage.name, randomCharacterMessage);
			return null;
		}

		Roost.Debug.Assert(messages.Count > 0);
		Roost.Debug.Assert(messages.All(definition => definition != null));

		return messages[Random.Range(0, messages.Count)];
	}

}
