/*
 * Asset describing an award: display name, points, experience for the recipient and for the whole
 * team, feed visibility and a random character message.
 */
using Roost;
using UnityEngine;

[CreateAssetMenu]
public class AwardDefinition : DatabaseScriptableObject
{
	public string Name = "Gold Star";

    public int Points = 0;

    [Tooltip("Don't use this for awards given to every player. Every player will get the experience 'n' times!"), Header("Everyone in the game gets this experience.")]
	public int TeamExperience = 0;

    [Header("Only the awarded player gets this experience.")]
	public int Experience = 20;

    public bool ShowInAwardFeed = true;

    public RandomCharacterMessage RandomMessage;
}
