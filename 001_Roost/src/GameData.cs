/*
 * Holds a fixed array of player slots, filled once in the constructor, plus the challenge HUD
 * fields. Slots are never replaced: a freed slot is reset in place, and lookups only search slots
 * marked valid. OnPhotonSerializeView runs each field through one generic helper that writes when
 * the stream is writing and overwrites the field when it is reading. Both ends therefore have to
 * walk the fields in the same order, down to each slot's transient data and purchased upgrade
 * list.
 */
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The session state the server owns and sends to every client: the four player slots and what the
/// HUD shows of the current challenge.
/// </summary>
public class GameData
{
    /// <summary>
    /// The length is fixed by GlobalSettings.MaxPlayersInRoom, and the constructor fills every
    /// element, so no slot is ever null.
    /// </summary>
    public PlayerData[] Players = new PlayerData[GlobalSettings.MaxPlayersInRoom];

    public string CampaignID = string.Empty;
    public string MusicTrackID = string.Empty;
    /// <summary>
    /// GameMode spawns players at this checkpoint's spawn points and compares it with the level's
    /// join cut-off.
    /// </summary>
    public int LastCheckpoint;
    /// <summary>
    /// View id of the running cutscene's transform; negative when none runs.
    /// </summary>
    public int CutsceneTransformViewID = -1;
    public bool ForcePlayerWalking;
    public string Objective = string.Empty;

    public bool ShowPointDefenseUI;
    public float PointHealth;
    public string PointLabel = string.Empty;

    public bool ShowBossUI;
    public float BossHealth;
    public string BossLabel = string.Empty;

    public string WaveInfo = string.Empty;
    public string EnemyCount = string.Empty;

    public bool ShowPayloadUI;
    public float PayloadProgress;
    public string PayloadLabel = string.Empty;

    public bool ShowTimer;
    /// <summary>
    /// In PhotonNetwork.time, so every client counts down to the same moment.
    /// </summary>
    public float NetworkTimerExpireTime;
    public string TimerLabel = string.Empty;

    public GameData()
    {
        for (int i = 0; i < Players.Length; ++i)
        {
            Players[i] = new PlayerData(i);
        }
    }

    /// <summary>
    /// The query is lazy and is filtered again on each enumeration. A caller that changes
    /// ValidPlayer while looping should copy it first, as GameMode does with ToArray.
    /// </summary>
    public IEnumerable<PlayerData> ValidPlayers
    {
        get { return Players.Where(player => player.ValidPlayer); }
    }

    public int ActivePlayerCount
    {
        get { return ValidPlayers.Count(); }
    }

    /// <summary>
    /// Null when every slot is taken.
    /// </summary>
    public PlayerData GetFirstUnallocatedPlayerData()
    {
        // A free slot is one whose ValidPlayer is false, and the lowest index wins.
        return Players.FirstOrDefault(player => !player.ValidPlayer);
    }

    public PlayerData GetPlayerDataFromPhotonPlayer(PhotonPlayer photonPlayer)
    {
        return photonPlayer != null ? GetPlayerDataFromPhotonPlayerID(photonPlayer.ID) : null;
    }

    public PlayerData GetPlayerDataFromPhotonPlayerID(int photonPlayerID)
    {
        // Only valid slots are searched, so a freed slot never matches, whatever id it holds.
        return ValidPlayers.FirstOrDefault(player => player.PhotonPlayerID == photonPlayerID);
    }

    public PlayerData GetPlayerData(PlayerCharacter playerCharacter)
    {
        // A character is matched to its slot through the photon view id that was stored when it
        // was spawned.
        return playerCharacter != null ? ValidPlayers.FirstOrDefault(player => player.CharacterPhotonViewID == playerCharacter.photonView.viewID) : null;
    }

    /// <summary>
    /// Frees the slot: it becomes as a new slot of the same index.
    /// </summary>
    public void ResetPlayerData(PlayerData playerData)
    {
        // The defaults come from a fresh PlayerData, so a reset always agrees with the
        // constructor. The same object is kept, so references to the slot stay attached to it.
        PlayerData blank = new PlayerData(playerData.PlayerIndex);
        playerData.ValidPlayer = blank.ValidPlayer;
        playerData.PhotonPlayerID = blank.PhotonPlayerID;
        playerData.CharacterDefinitionID = blank.CharacterDefinitionID;
        playerData.CharacterPhotonViewID = blank.CharacterPhotonViewID;
        playerData.LoadedAndReady = blank.LoadedAndReady;
        playerData.FuelCount = blank.FuelCount;
        playerData.Transient = blank.Transient;
        playerData.StoredTransient = blank.StoredTransient;
    }

    /// <summary>
    /// The server writes every field in a fixed order; clients read them back in the same order.
    /// </summary>
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // Reading and writing share this order; a new field must go in at the same place for both.
        Serialize(stream, ref CampaignID);
        Serialize(stream, ref MusicTrackID);
        Serialize(stream, ref LastCheckpoint);
        Serialize(stream, ref CutsceneTransformViewID);
        Serialize(stream, ref ForcePlayerWalking);
        Serialize(stream, ref Objective);
        Serialize(stream, ref ShowPointDefenseUI);
        Serialize(stream, ref PointHealth);
        Serialize(stream, ref PointLabel);
        Serialize(stream, ref ShowBossUI);
        Serialize(stream, ref BossHealth);
        Serialize(stream, ref BossLabel);
        Serialize(stream, ref WaveInfo);
        Serialize(stream, ref EnemyCount);
        Serialize(stream, ref ShowPayloadUI);
        Serialize(stream, ref PayloadProgress);
        Serialize(stream, ref PayloadLabel);
        Serialize(stream, ref ShowTimer);
        Serialize(stream, ref NetworkTimerExpireTime);
        Serialize(stream, ref TimerLabel);

        // Slots go in array order, so sender and receiver need arrays of the same length.
        foreach (PlayerData player in Players)
        {
            Serialize(stream, ref player.ValidPlayer);
            Serialize(stream, ref player.PhotonPlayerID);
            Serialize(stream, ref player.CharacterDefinitionID);
            Serialize(stream, ref player.CharacterPhotonViewID);
            Serialize(stream, ref player.LoadedAndReady);
            Serialize(stream, ref player.FuelCount);
            // Transient data is an object whose fields are changed in place, so it is passed
            // without ref.
            Serialize(stream, player.Transient);
            Serialize(stream, player.StoredTransient);
        }
    }

    private static void Serialize<T>(PhotonStream stream, ref T value)
    {
        if (stream.isWriting)
        {
            stream.SendNext(value);
        }
        else
        {
            // The received object is cast to T, so its type must match what the sender wrote at
            // this position.
            value = (T)stream.ReceiveNext();
        }
    }

    private static void Serialize(PhotonStream stream, PlayerData.TransientData transient)
    {
        Serialize(stream, ref transient.Score);
        Serialize(stream, ref transient.Kills);
        Serialize(stream, ref transient.Deaths);
        Serialize(stream, ref transient.Experience);
        Serialize(stream, ref transient.SkillPoints);
        // The list travels as a string array. After the call it is rebuilt from that array: the
        // received contents when reading, the same contents when writing.
        string[] upgrades = transient.PurchasedCharacterUpgrades.ToArray();
        Serialize(stream, ref upgrades);
        transient.PurchasedCharacterUpgrades = new List<string>(upgrades);
    }
}
