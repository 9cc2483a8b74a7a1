/*
 * Scene-level singleton that coordinates networked gameplay over one PhotonView. Its public
 * methods check the expected role with assertions, then send an RPC by name to the master client,
 * to one player or to everyone. On the receiving side, a matching _RPC method looks the sent IDs
 * up in the GameplayDatabase and passes the results to the current GameState, the GameMode or the
 * player profile. Entities are created with a view ID allocated up front and sent buffered to the
 * other clients. Each hit point then gets its own view ID the same way. Start needs the PhotonView
 * and the level data that Awake checks and finds.
 */
using System.Collections.Generic;
using System.Linq;
using Roost;
using UnityEngine;
using Debug = Roost.Debug;

public sealed class GameManager : Singleton_MonoBehaviour<GameManager>
{
    /// <summary>
    /// Serializable so the two manager prefabs can be assigned in the inspector; Awake asserts both
    /// are set and instantiates one copy of each.
    /// </summary>
    [System.Serializable]
    public class Prefabs
    {
        public SFXManager   SFXManager;
        public FXManager    FXManager;
    }

    /// <summary>
    /// Resolves each layer index by name on every access rather than caching it;
    /// LayerMask.NameToLayer returns -1 for a name with no layer defined.
    /// </summary>
    public class LayerDefinitions
    {
        public int TerrainLayer
        {
            get
            {
				return LayerMask.NameToLayer("Terrain");
            }
        }

        public int PlayerLayer
        {
            get
            {
				return LayerMask.NameToLayer("Character");
            }
        }

        public int EnemyLayer
        {
            get
            {
				return LayerMask.NameToLayer("Enemy");
            }
        }

        public int PhasedLayer
        {
            get
            {
                return LayerMask.NameToLayer("Phased");
            }
        }
    }

    /// <summary>
    /// Signature of event_OnEntityKilled; EntityKilled passes its three arguments through
    /// unchanged.
    /// </summary>
    public delegate void KilledEventDelegate(BaseEntity victim, BaseEntity attacker, HitInfo hitInfo);

    [SerializeField]
    PhotonView               m_photonView;
    [SerializeField]
    Prefabs                  m_prefabs                = new Prefabs();
    LayerDefinitions         m_layerDefinitions       = new LayerDefinitions();
    /// <summary>
    /// Found once in Awake from the scene; PutCameraInMenuMode reads it from Start onward.
    /// </summary>
    LevelData                m_levelData;
    
    #region Attributes

    /// <summary>
    /// Set only by MakeLocalPlayer_RPC on the client that was handed a character; stays null on
    /// machines that never receive one.
    /// </summary>
    public PlayerCharacter   LocalPlayer              { get; private set; }
    public RWBYCamera        PlayerCamera             { get { return RWBYCamera.Instance; } }
    /// <summary>
    /// Created empty in Awake; KillAllEnemies walks this list.
    /// </summary>
    public List<BaseEntity>  Entities                 { get; private set; }
    
    public LayerDefinitions  Layers                   { get { return m_layerDefinitions; } }
    public GameplayDatabase  GameplayDatabase         { get { return ApplicationManager.Instance.GameplayDatabase; } }
    public LevelData         LevelData                { get { return m_levelData; } }
    public GameData          GameData                 { get { return ApplicationManager.Instance.Data; } }
    /// <summary>
    /// Both control flags delegate to the current state, so they are only meaningful while a state
    /// is active.
    /// </summary>
    public bool              AllowPlayerControl       { get { Debug.Assert(State != null); return State.AllowPlayerControl(); } }
    public bool              AllowEntityControl       { get { Debug.Assert(State != null); return State.AllowEntityControl(); } }
    public GameState         State                    { get { return ApplicationManager.Instance.State; } }
    /// <summary>
    /// The as-cast yields null when the active mode is not a GameMode; entity creation and award
    /// handling assert against that.
    /// </summary>
    public GameMode          Mode                     { get { return ApplicationManager.Instance.Mode as GameMode; } }

    #endregion

    public event KilledEventDelegate event_OnEntityKilled;

    #region Unity Messages 

    private void Awake()
    {
        // When the singleton is already claimed, setup stops here and none of the fields below are
        // initialized on this object.
        if (!InitializeSingletonInstance(this))
        {
            return;
        }
        Debug.Assert(m_photonView != null);
        Debug.Assert(m_prefabs.SFXManager != null);
        Debug.Assert(m_prefabs.FXManager != null);
        // If the scene holds several LevelData objects, FirstOrDefault takes whichever comes
        // first; if it holds none, the result is null.
        m_levelData = FindObjectsOfType<LevelData>().FirstOrDefault();
        Debug.Assert(m_levelData != null);
        Entities = new List<BaseEntity>();
        Util.InstantiatePrefab<SFXManager>(m_prefabs.SFXManager);
        Util.InstantiatePrefab<FXManager>(m_prefabs.FXManager);
    }

    private void Start()
    {
		// With synchronization off, the view sends no observed state; here it carries only the
		// RPCs below.
		Util.SetupPhotonView(this, m_photonView, ViewSynchronization.Off);
        PutCameraInMenuMode();
    }
    
    #endregion

    #region Music

    public void PlayMusic(MusicTrack track)
    {
        Debug.Assert(track != null);
        if (track != null)
        {
            // Only the track ID is written to the shared game data, and a null track leaves the
            // stored ID unchanged; StopMusic clears it to an empty string.
            GameData.MusicTrackID = track.ID;
        }
    }
    
    public void StopMusic()
    {
        Debug.Assert(ConnectionManager.Instance.IsServer);
        GameData.MusicTrackID = string.Empty;
    }
    
    #endregion

    public void TransferCharacterControlToClient(PhotonPlayer client, BaseCharacter character)
    {
        Debug.Assert(ConnectionManager.Instance.IsServer);
        Debug.Assert(client != null);
        Debug.Assert(character != null);
        UnityEngine.Debug.Log("GameManager.TransferCharacterControlToClient(): '" + client.name + "' : " + character.photonView.viewID);
		// Ownership moves before the client is told which character to treat as its local player;
		// the RPC goes to that one client and carries the view ID, not the object.
		character.PhotonView.TransferOwnership(client);
        m_photonView.RPC("MakeLocalPlayer_RPC", client, character.photonView.viewID);
    }

    [PunRPC]
    void MakeLocalPlayer_RPC(int playerNetworkViewID)
    {
        // Each client is expected to receive this at most once; if the view cannot be found,
        // LocalPlayer stays unset and only an error is logged.
        Debug.Assert(LocalPlayer == null);
        PlayerCharacter player = Util.GetComponentFromPhotonViewID<PlayerCharacter>(playerNetworkViewID);
        if (player != null)
        {
            LocalPlayer = player;
        }
        else
        {
            UnityEngine.Debug.LogError("MakeLocalPlayer failed because we were unable to find a PhotonView with ID: " + playerNetworkViewID);
        }
    }

    public void KickPlayer(PhotonPlayer photonPlayer)
    {
        Debug.Assert(photonPlayer != null);
        // Sent only to the kicked player, whose handler aborts its own state; nothing else happens
        // on the sender.
        m_photonView.RPC("KickPlayer_RPC", photonPlayer);
    }

    [PunRPC]
    void KickPlayer_RPC()
    {
        Debug.Assert(ConnectionManager.Instance.IsClient);
        ApplicationManager.Instance.AbortStateAndRecover(false);
    }

    public void PutCameraInMenuMode()
    {
        Transform gameCameraStart = m_levelData.GetCameraStart();
        // worldPositionStays is false and the local pose is reset next, so the camera lands
        // exactly on the level's camera start whatever its previous parent was.
        PlayerCamera.transform.SetParent(gameCameraStart, false);
        PlayerCamera.transform.localPosition = Vector3.zero;
        PlayerCamera.transform.localRotation = Quaternion.identity;
        PlayerCamera.DepthOfField.enabled = true;
    }

    /// <summary>
    /// PhotonTargets.All includes the sender, so the caller shows the message through the same RPC
    /// handler as every other player.
    /// </summary>
    public void ShowTitleMessage(string title, string subtitle)
    {
        // Call over the network
        m_photonView.RPC("ShowTitleMessage_RPC", PhotonTargets.All, title, subtitle);
    }

	[PunRPC]
	void ShowTitleMessage_RPC(string title, string subtitle)
    {
        Debug.Assert(State != null);
        State.ShowTitleMessage(title, subtitle);
    }

    public void PlaySoundEffect(SoundEffect soundEffect)
    {
        // A null effect is sent as an empty ID; the receiver passes whatever FindOrGetDefault
        // returns for that ID on to the state.
        m_photonView.RPC("PlaySoundEffect_RPC", PhotonTargets.All, soundEffect != null ? soundEffect.ID : string.Empty);
    }

    [PunRPC]
    void PlaySoundEffect_RPC(string soundEffectID)
    {
        Debug.Assert(State != null);
        State.PlaySoundEffect(GameplayDatabase.SoundEffectDatabaes.FindOrGetDefault(soundEffectID));
    }

    public void ShowCharacterMessage(CharacterMessageDefinition characterMessageDefinition, bool interrupt)
    {
        // Remote copies always get optional set to false; ShowLocalCharacterMessage is the
        // local-only path that lets the caller choose it.
        m_photonView.RPC("ShowCharacterMessage_RPC", PhotonTargets.All, characterMessageDefinition.ID, interrupt); 
    }

    public void ShowLocalCharacterMessage(CharacterMessageDefinition characterMessageDefinition, bool interrupt, bool optional)
    {
        Debug.Assert(characterMessageDefinition != null);
        State.ShowCharacterMessage(characterMessageDefinition, interrupt, optional);
    }

    [PunRPC]
    void ShowCharacterMessage_RPC(string id, bool interrupt)
    {
        Debug.Assert(State != null);

        CharacterMessageDefinition characterMessageDefinition = GameplayDatabase.CharacterMessages.FindOrGetDefault(id);
        Debug.Assert(characterMessageDefinition != null);

        State.ShowCharacterMessage(characterMessageDefinition, interrupt, false);        
    }

    public void Debug_SpawnEntity(EntityDefinition entityDefinition, Vector3 position, Quaternion rotation)
    {
        // Routed to the master client, so only that machine allocates the view ID and spawns;
        // other clients receive the entity through NetworkInstantiateEntity.
        m_photonView.RPC("Debug_SpawnEntity_RPC", PhotonTargets.MasterClient, entityDefinition.ID, position, rotation);
    }

    [PunRPC]
    void Debug_SpawnEntity_RPC(string entityID, Vector3 position, Quaternion rotation)
    {
        Debug.Assert(ConnectionManager.Instance.IsServer);
        EntityDefinition entityDefinition = GameplayDatabase.GetEntityDefinitionByID(entityID);
        Debug.Assert(entityDefinition != null);
        NetworkInstantiateEntity<BaseEntity>(entityDefinition, position, rotation);
    }

    public void ShowTopAlertMessage(AlertMessage alertMessage)
    {
        Debug.Assert(ConnectionManager.Instance.IsServer);
        Debug.Assert(alertMessage != null);
        m_photonView.RPC("ShowTopAlertMessage_RPC", PhotonTargets.All, alertMessage.ID);
    }

    [PunRPC]
    void ShowTopAlertMessage_RPC(string alertMessageID)
    {
        Debug.Assert(State != null);
        // Unlike the sound and character-message handlers, this uses Find, so an unknown ID shows
        // nothing.
        AlertMessage alertMessage = GameplayDatabase.AlertMessages.Find(alertMessageID);
        if (alertMessage != null)
        {
            State.ShowTopAlertMessage(alertMessage);
        }
    }

    public void CameraShake(Vector3 center, CameraShakeDefinition cameraShakeDefinition)
    {
        Debug.Assert(ConnectionManager.Instance.IsServer);
        Debug.Assert(cameraShakeDefinition != null);
        // Only the definition's ID crosses the network; each receiver looks it up and shakes its
        // own camera around the same world point.
        m_photonView.RPC("CameraShake_RPC", PhotonTargets.All, center, cameraShakeDefinition.ID);
    }

    [PunRPC]
    void CameraShake_RPC(Vector3 center, string cameraShakeDefinitionID)
    {
        CameraShakeDefinition cameraShakeDefinition = GameplayDatabase.CameraShakeDefinitionDatabase.Find(cameraShakeDefinitionID);
        Debug.Assert(cameraShakeDefinition != null);
        PlayerCamera.Shake(center, cameraShakeDefinition);
    }

    public T NetworkInstantiateEntity<T>(EntityDefinition entityDefinition, Vector3 position, Quaternion rotation)
        where T : BaseEntity
    {
        Debug.Assert(entityDefinition != null);
        Debug.Assert(Mode != null);

        // The ID is reserved on this machine before any object exists, so every copy of the entity
        // can carry the same view ID.
        int entityViewID = PhotonNetwork.AllocateViewID();

        // Instantiate this on all other clients
        // (We need the ViewID to be locked in before we load the resource, so it can be assigned in the Awake)
        m_photonView.RPC("NetworkInstantiateCharacter_RPC", PhotonTargets.OthersBuffered, entityViewID, entityDefinition.ID, position, rotation);
        
        // Then instantiate it on the server
        NetworkInstantiateCharacter_RPC(entityViewID, entityDefinition.ID, position, rotation);

        // The direct call above has already created the local copy and set its view ID, so this
        // lookup finds it; reversing those two steps would make the lookup fail.
        T entity = Util.GetComponentFromPhotonViewID<T>(entityViewID);
        Debug.Assert(entity != null);
        entity.photonView.instantiationId = entityViewID;

        // The mode is told about the entity only on this machine and before any hit point has an
        // ID.
        Mode.OnEntityCreated(entity);

        // Register all the hit points
        RegisterHitPoints(entity);

        // Return the entity
        return entity;
    }

    [PunRPC]
    void NetworkInstantiateCharacter_RPC(int networkID, string id, Vector3 position, Quaternion rotation)
    {
        EntityDefinition entityDefinition = GameplayDatabase.GetEntityDefinitionByID(id);
        Debug.Assert(entityDefinition != null);
        var entity = Util.InstantiatePrefab<BaseEntity>(entityDefinition.Prefab, position, rotation);
        // The prefab is created locally, so the view ID, instantiation ID and owner are set by
        // hand; the owner is the master client on every machine, whoever sent the spawn.
        entity.photonView.viewID = networkID;
        entity.photonView.instantiationId = networkID;
        entity.photonView.ownerId = PhotonNetwork.masterClient.ID;
        entity.Initialize(entityDefinition);
    }

    public void NetworkDestroyEntity(BaseEntity entity)
    {
        Debug.Assert(entity != null);
        Debug.Assert(ConnectionManager.Instance.IsServer);

        // Cache the entity view ID, and its hit points' ones
        var viewID = entity.photonView.viewID;
        // The IDs are copied into a list now because the entity and its hit points are gone once
        // Destroy runs.
        var hitPointViewIDs = entity.HitPoints.Select(hitPoint => hitPoint.photonView.viewID).ToList();

        // Destroys the entity on the server (and all clients), and the ViewID will be un-allocated
        PhotonNetwork.Destroy(entity.gameObject);

        // Remove the view lock on these IDs
        PhotonNetwork.UnAllocateViewID(viewID);
        // Each hit point's ID was allocated separately in RegisterHitPoints, so each is released
        // separately; an entity with two hit points frees three IDs in all.
        hitPointViewIDs.ForEach(PhotonNetwork.UnAllocateViewID);
    }

    void RegisterHitPoints(BaseEntity entity)
    {
        // Sends one RPC per hit point, each with a freshly allocated ID; an entity with three hit
        // points sends indexes 0, 1 and 2 with three different IDs. AllBuffered includes this
        // machine and players who join later, and an index only reaches the same hit point if
        // HitPoints has the same order on every copy.
        for (int hitPointIndex = 0; hitPointIndex < entity.HitPoints.Count; hitPointIndex++)
        {
            // Register a hit point with all other clients
            m_photonView.RPC("RegisterEntity_RPC", PhotonTargets.AllBuffered, entity.photonView.viewID, hitPointIndex, PhotonNetwork.AllocateViewID());
        }
    }

    /// <summary>
    /// Finds the parent by its view ID, so the entity must already exist on the receiving machine
    /// when this arrives.
    /// </summary>
    [PunRPC]
    void RegisterEntity_RPC(int parentViewID, int hitPointIndex, int hitPointViewID)
    {
        // Get the entity
        var entity = Util.GetComponentFromPhotonViewID<BaseEntity>(parentViewID);

        // Assign a view ID to the hit point
        entity.HitPoints[hitPointIndex].photonView.viewID = hitPointViewID;
    }


    public void RevivePlayer(PlayerCharacter player)
    {
        Debug.Assert(player != null);
        // Sent to the character's owner, since only the controlling machine performs the revive.
        m_photonView.RPC("RevivePlayer_RPC", player.photonView.owner, player.photonView.viewID);
    }

    [PunRPC]
    void RevivePlayer_RPC(int playerCharacterID)
    {
        // Retrieve the player character
        PlayerCharacter player = Util.GetComponentFromPhotonViewID<PlayerCharacter>(playerCharacterID);
        if (player != null)
        {
            // Revives only on the controlling machine, and only when the state is GameState_Main;
            // any other state ignores the request.
            if (player.IsControlledLocally)
            {
                GameState_Main state = State as GameState_Main;
                if (state != null)
                {
                    state.RevivePlayer();
                }
            }
            else
            {
                // If this machine does not control the character, the request is re-sent to
                // whoever it currently sees as the owner.
                m_photonView.RPC("RevivePlayer_RPC", player.photonView.owner, playerCharacterID);
            }
        }
    }

    public PlayerCharacter GetFirstLivingPlayerCharacter()
    {
        // Scans ValidPlayers in order and returns the first character that exists and is alive;
        // with none, the result is null.
        var playerData = GameData.ValidPlayers.FirstOrDefault((player) =>
        {
            PlayerCharacter playerCharacter = player.GetPlayerCharacter();
            return playerCharacter != null && playerCharacter.IsAlive;
        });
        return playerData != null ? playerData.GetPlayerCharacter() : null;
    }

    public void LevelUp(PlayerData player, int numLevels)
    {
        Debug.Assert(ConnectionManager.Instance.IsServer);
        Debug.Assert(player != null);
        Debug.Assert(player.ValidPlayer);
        // No RPC is sent when the player has no Photon player, so the level-up is dropped.
        var photonPlayer = player.GetPhotonPlayer();
        if (photonPlayer != null)
        {
            m_photonView.RPC("LevelUp_RPC", photonPlayer, numLevels);
        }
    }

    [PunRPC]
    void LevelUp_RPC(int numLevels)
    {
        Debug.Assert(State != null);
        State.LevelUp(numLevels);
    }

    public void AcquireCharacterUpgrade(PlayerData playerData, CharacterUpgrade characterUpgrade)
    {
        Debug.Assert(ConnectionManager.Instance.Connected);
        Debug.Assert(playerData != null);
        Debug.Assert(characterUpgrade != null);
        // The player is named by Photon ID; the master client resolves both IDs and ignores the
        // request if either is unknown.
        m_photonView.RPC("AcquireCharacterUpgrade_RPC", PhotonTargets.MasterClient, playerData.PhotonPlayerID, characterUpgrade.ID);
    }

    [PunRPC]
    void AcquireCharacterUpgrade_RPC(int playerID, string characterUpgradeID)
    {
        Debug.Assert(ConnectionManager.Instance.IsServer);

        PlayerData playerData = GameData.GetPlayerDataFromPhotonPlayerID(playerID);
        CharacterUpgrade characterUpgrade = GameplayDatabase.CharacterUpgradeDatabase.Find(characterUpgradeID);
        if (playerData != null && characterUpgrade != null)
        {
            // The upgrade is added to the player's transient data on the server only; nothing here
            // sends it back to the client.
            playerData.Transient.AddCharacterUpgrade(characterUpgrade);
        }
    }

    public void GrantAwardFromClient(PlayerData awardedPlayer, AwardDefinition awardDefinition)
    {
        Debug.Assert(awardedPlayer != null);
        Debug.Assert(awardDefinition != null);
        // Handled on the master client, which applies the award with this player marked as the
        // primary recipient.
        m_photonView.RPC("Debug_GrantAward_RPC", PhotonTargets.MasterClient, awardedPlayer.PhotonPlayerID, awardDefinition.ID);
    }

    [PunRPC]
    void Debug_GrantAward_RPC(int photonPlayerID, string awardDefinitionID)
    {
        Debug.Assert(ConnectionManager.Instance.IsServer);
        Debug.Assert(Mode != null);
        PlayerData awardedPlayer    = GameData.GetPlayerDataFromPhotonPlayerID(photonPlayerID);
        AwardDefinition award       = GameplayDatabase.AwardDefinitionDatabase.Find(awardDefinitionID);

        if (awardedPlayer != null && award != null)
        {
            ApplyAward(awardedPlayer, award, true);
        }
    }

    public void ApplyAwardAll(AwardDefinition awardDefinition, PlayerCharacter primaryRecipient)
    {
        Debug.Assert((bool)awardDefinition);
        Debug.Assert(ConnectionManager.Instance.IsServer);
        Debug.Assert(Mode != null);
        foreach (PlayerData player in GameData.ValidPlayers)
        {
            // A null primaryRecipient makes no player primary; with three players where the second
            // owns the recipient's data, the flags are false, true, false.
            bool isPrimaryRecipient = primaryRecipient != null && primaryRecipient.Data == player;
            ApplyAward(player, awardDefinition, isPrimaryRecipient);
        }
    }

    /// <summary>
    /// The mode's server-side award logic runs first, then the award is sent only to the awarded
    /// player's client along with the primary flag.
    /// </summary>
    public void ApplyAward(PlayerData awardedPlayer, AwardDefinition awardDefinition, bool isPrimaryRecipient)
    {
        Debug.Assert(awardedPlayer != null);
        Debug.Assert(awardDefinition != null);
        Debug.Assert(ConnectionManager.Instance.IsServer);
        Debug.Assert(Mode != null);

        // Run any logic associated with this award server-side
        Mode.ApplyAward(awardedPlayer, awardDefinition);

        // Trigger an award RPC on the target client
        m_photonView.RPC("ApplyAward_RPC", awardedPlayer.GetPhotonPlayer(), awardDefinition.ID, isPrimaryRecipient);
    }

    [PunRPC]
    void ApplyAward_RPC(string awardDefinitionID, bool isPrimaryRecipient)
    {
        // Find the award with this ID
        AwardDefinition awardDefinition = GameplayDatabase.AwardDefinitionDatabase.Find(awardDefinitionID);
        // An unknown ID is ignored; a known award goes to the current state with the primary flag
        // as received.
        if (awardDefinition != null)
        {
            State.ApplyAward(awardDefinition, isPrimaryRecipient);
        }
    }

    public void AwardStat(PlayerData awardedPlayer, Stat awardedStat, int amount)
    {
        Debug.Assert(awardedPlayer != null);
        Debug.Assert(ConnectionManager.Instance.IsServer);
        // Amounts must be non-negative, and a null stat sends nothing.
        Debug.Assert(amount >= 0);
        if (awardedStat != null)
        {
            m_photonView.RPC("AwardStat_RPC", awardedPlayer.GetPhotonPlayer(), awardedStat.ID, amount);
        }
    }

    [PunRPC]
    void AwardStat_RPC(string statID, int amount)
    {
        var stat = GameplayDatabase.StatDatabase.FindOrGetDefault(statID);
        if (stat != null)
        {
            // The stat is added to the receiving machine's own profile, so each player's totals
            // are recorded on that player's client.
            ApplicationManager.Instance.Profile.AddStat(stat, amount);
        }
    }

    #region Game Event Handling

    public void EntityKilled(BaseEntity victim, BaseEntity attacker, HitInfo hitInfo)
    {
        // Raising with no subscribers does nothing; each subscriber receives the same victim,
        // attacker and hit info.
        if (event_OnEntityKilled != null)
        {
            event_OnEntityKilled(victim, attacker, hitInfo);
        }
    }

    #endregion

    public void KillAllEnemies()
    {
        // Each GrimmCharacter is damaged by itself using the database's kill-volume hit info; all
        // other entities are left alone.
        foreach (var entity in this.Entities)
        {
            // Is this an enemy?
            if (entity is GrimmCharacter)
            {
                // Kill it!
                entity.Damage(entity, GameplayDatabase.HitInfo.KillVolume);
            }
        }
    }
}
