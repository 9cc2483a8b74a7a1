using System.Collections.Generic;
using System.Linq;
using Roost;

/// <summary>
/// One of the session's player slots: who holds it, their character and their progress this game.
/// </summary>
public class PlayerData
{
    /// <summary>
    /// Per-player progress and score; copied aside before a host migration and restored after it.
    /// </summary>
    public class TransientData
    {
        public int Score;
        public int Kills;
        public int Deaths;
        public int Experience = GlobalSettings.StartingExperience;
        public int SkillPoints = GlobalSettings.StartingSkillPoints;
        public List<string> PurchasedCharacterUpgrades = new List<string>();

        public TransientData()
        {
        }

        public TransientData(TransientData other)
        {
            Score = other.Score;
            Kills = other.Kills;
            Deaths = other.Deaths;
            Experience = other.Experience;
            SkillPoints = other.SkillPoints;
            PurchasedCharacterUpgrades = new List<string>(other.PurchasedCharacterUpgrades);
        }

        /// <summary>
        /// Buys the upgrade: pays its skill point cost and records its ID. An owned upgrade is not
        /// bought again.
        /// </summary>
        public void AddCharacterUpgrade(CharacterUpgrade characterUpgrade)
        {
            if (!PurchasedCharacterUpgrades.Contains(characterUpgrade.ID))
            {
                SkillPoints -= characterUpgrade.SkillPointCost;
                PurchasedCharacterUpgrades.Add(characterUpgrade.ID);
            }
        }
    }

    /// <summary>
    /// Slot number, 0 to 3; -1 for data that is not in a slot.
    /// </summary>
    public readonly int PlayerIndex = -1;

    public bool ValidPlayer;
    public int PhotonPlayerID = -1;
    public string CharacterDefinitionID = string.Empty;
    public int CharacterPhotonViewID = -1;
    public bool LoadedAndReady;
    public int FuelCount;
    public TransientData Transient = new TransientData();
    public TransientData StoredTransient = new TransientData();

    public PlayerData(int playerIndex)
    {
        PlayerIndex = playerIndex;
    }

    /// <summary>
    /// The Photon player's name; empty while the slot has no connected player.
    /// </summary>
    public string DisplayName
    {
        get
        {
            PhotonPlayer photonPlayer = GetPhotonPlayer();
            return photonPlayer != null ? photonPlayer.name : string.Empty;
        }
    }

    public PhotonPlayer GetPhotonPlayer()
    {
        return PhotonNetwork.playerList.FirstOrDefault(photonPlayer => photonPlayer.ID == PhotonPlayerID);
    }

    public PlayerCharacter GetPlayerCharacter()
    {
        return Util.GetComponentFromPhotonViewID<PlayerCharacter>(CharacterPhotonViewID);
    }
}
