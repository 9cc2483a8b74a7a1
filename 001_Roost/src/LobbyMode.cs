using System.Linq;
using UnityEngine;
using Roost;
using Debug = Roost.Debug;

/// <summary>
/// Server-side application mode that resolves the level to play, publishes it in the room
/// properties with Lobby status, and enters the pre-game lobby state.
/// </summary>
public class LobbyMode : ApplicationMode
{
	public LobbyMode()
	{

	}

	/// <summary>
	/// Must run on the server, since it writes and publishes room properties that other clients
	/// read.
	/// </summary>
	public override void Initialize(bool hostMigration)
	{
		Debug.Assert(ConnectionManager.Instance.IsServer);

		base.Initialize(hostMigration);

		LevelDefinition levelDefinitionBeingPlayed = null;

		if (GlobalSettings.UseCampaign)
		{
			// If the Campaign global setting is set, the level definition comes from the currently loaded campaign.
			CampaignDefinition campaignDefinition = ApplicationManager.Instance.GameplayDatabase.CampaignDefinitionDatabase.Find(GlobalSettings.CampaignID);
			if (campaignDefinition != null)
			{
				// Record the campaign ID in case of host migration (No need to track level ID as we start with the first level in the campaign...)
				ApplicationManager.Instance.Data.CampaignID = campaignDefinition.ID;
				levelDefinitionBeingPlayed = campaignDefinition.Levels.FirstOrDefault();
			}
		}
		else
		{
			// Otherwise, the level definition id will come from the global settings
			levelDefinitionBeingPlayed = ApplicationManager.Instance.GameplayDatabase.LevelDefinitionDatabase.Find(GlobalSettings.LevelID);
		}

		// Reached when the campaign or level ID is unknown, or the campaign has no levels; falls
		// back so the published level is never null.
		if (levelDefinitionBeingPlayed == null)
		{
			Debug.Log(string.Format("Could not resolve level definition. Check RWBY.txt.  Resorting to default!"));
			levelDefinitionBeingPlayed = ApplicationManager.Instance.GameplayDatabase.LevelDefinitionDatabase.GetDefault();
		}

		Debug.Assert(levelDefinitionBeingPlayed != null);

		// Status and level are set before publishing so clients receive both in one update.
		ConnectionManager.Instance.RoomProperties.Status = ConnectionManager.GameStatus.Lobby;
		ConnectionManager.Instance.RoomProperties.LevelDefinition = levelDefinitionBeingPlayed;
		ConnectionManager.Instance.PublishRoomProperties();

		ApplicationManager.Instance.EnterPreGameLobbyState();
	}

	public override void Update()
	{
	}
}
