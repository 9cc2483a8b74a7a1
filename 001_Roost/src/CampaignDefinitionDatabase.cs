/*
 * Asset listing campaign definitions, looked up by ID through ObjectDatabase.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Databases/CampaignDefinitionDatabase")]
public class CampaignDefinitionDatabase : ObjectDatabase<CampaignDefinition>
{
}
