/*
 * Base behaviour for networked game entities. It caches the stats and collider in Awake, registers
 * with the game manager in Start, and smooths copies it does not own toward the pose received
 * through Photon serialization. Damage passes from Damage, which checks whether this client may
 * send the hit, to a Damage_RPC broadcast to all clients. Each receiver looks the hit up by ID and
 * runs GetHit_Coroutine and then RecieveDamage. Only the owner changes stats, and when
 * CharacterStats reports zero health it broadcasts Die, which every client runs to mark the entity
 * dead and raise kill notifications. Teleport snaps every copy and briefly pauses smoothing.
 */
using Roost;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Debug = Roost.Debug;

public class BaseEntity : Photon.MonoBehaviour
{
    #region Private and Protected Members
    [SerializeField]
    private float m_baseAggro;
    protected CharacterStats m_statsScript;
    protected Collider m_collider;
    /// <summary>
    /// Layer the object had at Awake, readable through OriginalLayer after anything changes the
    /// layer.
    /// </summary>
    private int m_originalLayer;
    /// <summary>
    /// Set by OnDeath, which Die reaches through SendMessage. Die checks it first, so a repeated
    /// Die call does nothing.
    /// </summary>
    protected bool m_isDead;
    [SerializeField]
    private List<HitPoint> m_hitPoints = new List<HitPoint>(0);
    private EntityDefinition m_entityDefinition;

    /// <summary>
    /// Latest pose received from the owner in OnPhotonSerializeView, which Update lerps copies
    /// toward. Start seeds these fields so a copy does not drift toward the origin before the first
    /// packet arrives.
    /// </summary>
    private Vector3 m_correctPosition = Vector3.zero;
    private Quaternion m_correctRotation = Quaternion.identity;
    /// <summary>
    /// Null until the first Teleport_RPC. While its one-second timer runs, Update skips smoothing,
    /// so the snapped transform is not pulled back toward the old received pose.
    /// </summary>
    private Timer m_teleportFudgeTimer;
    #endregion

    #region Events
    public delegate void DamageEventDelegate(
        BaseEntity victim,
        BaseEntity attacker,
        HitInfo hitInfo);
    /// <summary>
    /// Raised on the attacker, on every client, when one of its hits deals positive damage.
    /// </summary>
    public event DamageEventDelegate event_OnHit;
    /// <summary>
    /// Raised on the victim, on every client, when it receives positive damage.
    /// </summary>
    public event DamageEventDelegate event_OnDamageReceived;

    public delegate void KilledEventDelegate(
        BaseEntity victim,
        BaseEntity attacker, 
        HitInfo hitInfo);
    /// <summary>
    /// Raised on every client from Die, before the game manager is told. The attacker and hit info
    /// may be null if their lookups fail on that client.
    /// </summary>
    public event KilledEventDelegate event_OnKilled;
    #endregion

    #region Properties
    public CharacterStats Stats
    {
        get { return this.m_statsScript; }
    }
    public int OriginalLayer
    {
        get { return this.m_originalLayer; }
    }
    public PhotonView PhotonView
    {
        get { return this.photonView; }
    }
    public virtual bool IsControlledLocally
    {
        get { return this.photonView.isMine; }
    }
    public bool IsDead
    {
        get { return this.m_isDead; }
    }
    public bool IsAlive
    {
        get { return !IsDead; }
    }
    /// <summary>
    /// Requires the collider cached in Awake, and returns the world-space centre of its bounds.
    /// </summary>
    public Vector3 Center()
    {
        Debug.Assert(this.m_collider != null);
        return this.m_collider.bounds.center;
    }
    public virtual float Radius
    {
        get
        {
            // A capsule returns its own radius. Any other collider falls back to the length of its
            // bounds' half-size, so extents of (1,1,1) give about 1.73.
            if (this.m_collider as CapsuleCollider != null)
            {
                var collider = this.m_collider as CapsuleCollider;
                return collider.radius;
            }
            return m_collider.bounds.extents.magnitude;
        }
    }
    public EntityDefinition Definition
    {
        get { return this.m_entityDefinition; }
    }
    public float Aggro
    {
        get { return this.m_baseAggro; }
    }
    public List<HitPoint> HitPoints
    {
        get { return this.m_hitPoints; }
    }
    public virtual bool IsBlocking
    {
        get { return false; }
    }
    #endregion

    #region MonoBehaviour
    public virtual void Initialize(EntityDefinition entityDefinition)
    {
        // The asserts require exactly one call, with a non-null definition.
        Debug.Assert(this.m_entityDefinition == null);
        Debug.Assert(entityDefinition != null);
        this.m_entityDefinition = entityDefinition;
    }

    protected virtual void Awake()
    {
        // Both components must be on the same GameObject, because Stats, Center, Radius and
        // RecieveDamage rely on them.
        this.m_statsScript = GetComponent<CharacterStats>();
        Debug.Assert(this.m_statsScript != null);

        this.m_collider = GetComponent<Collider>();
        Debug.Assert(this.m_collider != null);

        this.m_originalLayer = this.gameObject.layer;
    }

    protected virtual void Start()
    {
        // OnDestroy undoes this registration.
        GameManager.Instance.Entities.Add(this);
        m_correctPosition = this.transform.position;
        m_correctRotation = this.transform.rotation;
    }

    protected virtual void Update()
    {
        // Only copies this client does not own are moved here. The owner's own transform is what
        // OnPhotonSerializeView sends.
        if (!this.IsControlledLocally)
        {
            if (m_teleportFudgeTimer == null || m_teleportFudgeTimer.HasElapsed)
            {
                // The factor 5 * deltaTime moves the copy that fraction of the remaining gap each
                // frame, about 8% at 60 fps, so it eases in rather than snapping.
                this.transform.position = Vector3.Lerp(this.transform.position, m_correctPosition, 5 * Time.deltaTime);
                this.transform.rotation = Quaternion.Lerp(this.transform.rotation, m_correctRotation, 5 * Time.deltaTime);
            }
        }
    }
    #endregion

    #region Collision Detection stuff
    protected virtual void OnControllerColliderHit(
        ControllerColliderHit hit)
    {
        if (!this.IsDead &&
            hit.gameObject != null)
        {
            // Touching a kill volume applies the volume's attack with this entity as its own
            // attacker, without going through Damage. The owner check inside RecieveDamage still
            // decides whether health changes.
            var killVolume = hit.gameObject.GetComponent<KillVolume>();
            if (killVolume != null)
            {
                UnityEngine.Debug.LogWarning(this.gameObject.name + 
                    " was killed by a kill volume!  Your level is full of holes!!!");
                this.RecieveDamage(this, killVolume.GetAttack().HitInfo);
            }
        }
    }
    #endregion

    #region Public methods
    /// <summary>
    /// Base entities are hostile to nothing. Subclasses override this.
    /// </summary>
    public virtual bool IsHostileTowards(BaseEntity baseEntity)
    {
        return false;
    }
    public virtual bool IsVulnerableToAttack()
    {
        return !this.IsDead;
    }
    #endregion

    #region Gameplay methods
    // Called when we intentionally damage an entity
    public virtual void Damage(
        BaseEntity attacker,
        HitInfo hitInfo)
    {
        Debug.Assert(attacker != null);
        Debug.Assert(hitInfo != null);
        // The RPC is sent only when the local player is the attacker or the victim, or when this
        // client owns both entities. Otherwise the call does nothing.
        if (this.IsAllowedToDealDamage(attacker))
        {
            // Only IDs cross the network: the attacker's view ID and the hit's database ID. Each
            // receiver resolves them again in Damage_RPC.
            this.photonView.RPC(
                "Damage_RPC",
                PhotonTargets.All,
                attacker.photonView.viewID,
                hitInfo.ID);
        }
    }
    
    // Called when the network needs to damage an entity
    [PunRPC]
    public virtual void Damage_RPC(
        int attackerViewID,
        string hitInfoID)
    {
        // Each receiving client resolves the hit from its local gameplay database. An unknown ID
        // is logged and the hit is dropped.
        var hitInfo = GameManager.Instance.
            GameplayDatabase.HitInfo.Find(hitInfoID);
        if (hitInfo == null)
        {
            UnityEngine.Debug.LogError("Couldn't find hitInfoID " + hitInfoID +
                " in HitInfoDatabase.");
            return;
        }

        // If the attacker's view or its BaseEntity cannot be found on this client, the hit is
        // ignored without a log.
        var attackerPhotonView = PhotonView.Find(attackerViewID);
        if (attackerPhotonView == null)
        {
            return;
        }
        var attacker = attackerPhotonView.GetComponent<BaseEntity>();
        if (attacker == null)
        {
            return;
        }
        this.StartCoroutine(GetHit_Coroutine(attacker, hitInfo));
    }
    /// <summary>
    /// Hook for subclasses that stage a hit. The base version applies the hit at once and ends.
    /// </summary>
    protected virtual IEnumerator GetHit_Coroutine(
        BaseEntity attacker,
        HitInfo hitInfo)
    {
        this.RecieveDamage(attacker, hitInfo);
        yield break;
    }
    private bool IsAllowedToDealDamage(
        BaseEntity attacker)
    {
        return (attacker == GameManager.Instance.LocalPlayer ||
            this == GameManager.Instance.LocalPlayer ||
            (this.photonView.isMine && attacker.photonView.isMine));
    }
    /// <summary>
    /// Runs on every client that receives the hit. Damage starts as baseDamage truncated to int. It
    /// is then zeroed for an armoured target hit by a non-piercing attack, set to 1000000 for the
    /// local player's attacks in one-hit-kill mode, and zeroed while blocking. Blocking is checked
    /// last, so it overrides the other cases. Returns true when the final value is positive.
    /// </summary>
    protected bool RecieveDamage(
        BaseEntity attacker,
        HitInfo hitInfo)
    {
        Debug.Assert(attacker != null);

        int damage = (int)hitInfo.baseDamage;
        if (!this.Stats.m_stats.isDamagedByNonArmorPiercingAttacks &&
            !hitInfo.canDamageArmoredTarget)
        {
            damage = 0;
        }

        if (GlobalSettings.OneHitKillMode &&
            GameManager.Instance.LocalPlayer == attacker)
        {
            damage = 1000000;
        }

        if (this.IsBlocking)
        {
            damage = 0;
        }

        if (damage > 0)
        {
            // The hit events fire only for positive damage, but they fire on every client.
            if (attacker.event_OnHit != null)
            {
                attacker.event_OnHit(this, attacker, hitInfo);
            }
            if (event_OnDamageReceived != null)
            {
                event_OnDamageReceived(this, attacker, hitInfo);
            }
        }
        // Only the owner feeds damage into the stats. CalculateDamage returns true once health is
        // exactly zero, so a single client decides the death.
        if (this.photonView.isMine &&
            m_statsScript.CalculateDamage(damage, hitInfo))
        {
            // Die() will reach through to *all* players.
            this.photonView.RPC("Die", PhotonTargets.All,
                attacker.photonView.viewID, hitInfo.ID);
        }
        // If we did damage, then return true.
        return damage > 0;
    }

    // NOTE: Upon death, all death logic gets handled by every player.
    [PunRPC]
    public void Die(int attackerID, string hitInfoID)
    {
        if (IsDead)
            return;

        // OnDeath in this class sets m_isDead, which makes the IsDead check stop later calls.
        // Other components can also receive OnDeath, but none is required to.
        this.gameObject.SendMessage("OnDeath", SendMessageOptions.DontRequireReceiver);

        var attackerPhotonView = PhotonView.Find(attackerID);
        var attacker = (attackerPhotonView != null) ? 
            attackerPhotonView.GetComponent<BaseEntity>() : null;

        // This may be null for an unknown ID, and it is still passed on to the listeners.
        var hitInfo = GameManager.Instance.
            GameplayDatabase.HitInfo.Find(hitInfoID);

        if (event_OnKilled != null)
        {
            event_OnKilled(this, attacker, hitInfo);
        }
        GameManager.Instance.EntityKilled(this, attacker, hitInfo);
    }

    /// <summary>
    /// Invoked through SendMessage in Die. An override that skips this base leaves IsDead false.
    /// </summary>
    protected virtual void OnDeath()
    {
        this.m_isDead = true;
    }

    protected virtual void OnDestroy()
    {
        GameManager.Instance.Entities.Remove(this);
    }
    #endregion

    #region Actions
    public void Teleport(Transform teleportTransform)
    {
        Debug.Assert(teleportTransform != null);
        // Only the server may start a teleport. It broadcasts the target transform's pose to every
        // copy, including its own.
        Debug.Assert(ConnectionManager.Instance.IsServer);
        this.photonView.RPC(
            "Teleport_RPC",
            PhotonTargets.All,
            teleportTransform.position,
            teleportTransform.rotation);
    }
    [PunRPC]
    public void Teleport_RPC(Vector3 teleportPosition, Quaternion teleportRotation)
    {
        transform.position = teleportPosition;
        transform.rotation = teleportRotation;
        // For one second Update does not lerp this copy toward m_correctPosition, so the snapped
        // pose is not undone by an older received pose.
        m_teleportFudgeTimer = new Timer(1f);
    }
    #endregion

    #region Serialization
    public virtual void OnPhotonSerializeView(
        PhotonStream stream, 
        PhotonMessageInfo info)
    {
        // Writes and reads must keep the same order: position, then rotation.
        if (stream.isWriting)
        {
            stream.SendNext(
                this.transform.position);
            stream.SendNext(
                this.transform.rotation);
        }
        else
        {
            this.m_correctPosition =
                (Vector3)stream.ReceiveNext();
            this.m_correctRotation =
                (Quaternion)stream.ReceiveNext();
        }
    }
    #endregion
}
