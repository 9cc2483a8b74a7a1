/*
 * Asset gathering every gameplay database behind one reference, and indexing all player characters
 * and enemies so an entity definition can be found by ID. Initialize must run before
 * GetEntityDefinitionByID; it fills the index once and later calls return early.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

[CreateAssetMenu()]
public class GameplayDatabase : ScriptableObject
{
    public EngagementData EngagementData;

    // Player Characters Databases

    public PlayableCharacterDatabase PlayableCharacters;

    // Enemies

    public EnemyDatabase Enemies;

    // Character Messages database

    public CharacterMessageDatabase CharacterMessages;

    public AlertMessageDatabase AlertMessages;

    // Hits

    public HitInfoDatabase HitInfo;

    // Music and Sound Effects

    public MusicDatabase MusicDatabase;

    public SoundEffectDatabase SoundEffectDatabaes;

    // Upgrades
    public CharacterUpgradeDatabase CharacterUpgradeDatabase;

    public ProgressionCurve DefaultProgressionCurve;

    public AbilityDataDatabase AbilityDataDatabase;

    public PickupDataDatabase PickupDataDatabase;

    // Levels 

    public LevelDefinitionDatabase LevelDefinitionDatabase;

    public CampaignDefinitionDatabase CampaignDefinitionDatabase;

    // Camera Shakes

    public CameraShakeDefinitionDatabase CameraShakeDefinitionDatabase;

    // Awards

    public AwardDefinitionDatabase AwardDefinitionDatabase;

    public AchievementDatabase AchievementDatabase;

	// Stats

	public StatDatabase StatDatabase;

	// Misc

	public InputBindingDatabase InputBindingDatabase;

	public FXDatabase FXDatabase;

	/// <summary>
	/// Not serialized, so the set starts empty on each load and Initialize must rebuild it.
	/// </summary>
	[System.NonSerialized]
	HashSet<EntityDefinition> m_entityDefinitions = new HashSet<EntityDefinition>();

	public void Initialize()
	{
		// If both source databases are empty the set stays empty, so this guard lets the whole
		// fill run again on every call.
		if (m_entityDefinitions.Any())
		{
			return;
		}

		// Player Characters
		foreach (PlayableCharacterDefinition playerCharacter in PlayableCharacters.GetData())
		{
			m_entityDefinitions.Add(playerCharacter);
		}

		// Enemies
		foreach (EnemyDefinition enemy in Enemies.GetData())
		{
			m_entityDefinitions.Add(enemy);
		}

		Roost.Debug.Assert(m_entityDefinitions.Any());
	}

	public EntityDefinition GetEntityDefinitionByID(string id)
	{
		Roost.Debug.Assert(m_entityDefinitions.Any());

		// The set drops repeated references; if two definitions share an ID, which one is returned
		// depends on set order.
		return m_entityDefinitions.FirstOrDefault(entry => entry.ID == id);
	}
}
