/*
 * Asset listing character message definitions, plus two named random-message sets for level-up and
 * revival.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Databases/CharacterMessageDatabase")]
public class CharacterMessageDatabase : ObjectDatabase<CharacterMessageDefinition>
{
    // Specific character messages

    public RandomCharacterMessage RandomMessage_LevelUp;

	public RandomCharacterMessage RandomMessage_Revived;
}
