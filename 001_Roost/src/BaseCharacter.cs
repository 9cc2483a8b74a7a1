/*
 * Drives a networked character that moves through a CharacterController. Each Update tracks the
 * target, applies push and gravity, then casts downward to decide whether the character is
 * grounded, and Land runs on the first grounded frame after being airborne. Incoming hits run as a
 * coroutine that ends in one of four outcomes: a block spark, a light flash, knockback with crowd
 * control or smash, and optional chain damage to nearby entities. Most state-changing paths end in
 * Cancel, which stops the push and broadcasts ClearState so subclasses reset along with the base
 * fields. Static helpers gather hostile, vulnerable entities in a sphere for area damage.
 */
using UnityEngine;
using System.Collections;
using Roost;
using System.Collections.Generic;
using System.Linq;
using Debug = Roost.Debug;

public abstract class BaseCharacter : BaseEntity
{
    #region Attribute Fields
    [HeaderAttribute("Base Character")]

    [SerializeField] protected BaseCharacterController m_baseCharacterController;
    protected CharacterController m_characterController;
    protected CharacterFX m_characterFX;
    protected Animation m_animation;
    /// <summary>
    /// Seconds spent airborne; it delays the fall animation and decides whether Land plays its
    /// landing effects.
    /// </summary>
    protected float m_airTime;
    protected bool m_onTopOfAnotherCharacter;
    bool m_isGrounded;
    bool m_isFalling;
    /// <summary>
    /// Set by Push and cleared by StopPush; while it is not None, Update calls CheckPush every
    /// frame.
    /// </summary>
    PushState m_pushDirection;
    float m_pushSpeed;
    /// <summary>
    /// Only forward pushes ease this value toward m_pushSpeed, so they ramp in instead of jumping
    /// to full speed.
    /// </summary>
    float m_smoothPushSpeed;
    protected bool m_inAction;
    protected bool m_inLightAction;
    protected HitState m_hitState;
    protected bool m_isHit;
    protected bool m_isSmashed;
    /// <summary>
    /// Incremented on each knockback hit; a hit coroutine clears the hit state only if no newer hit
    /// has changed this count.
    /// </summary>
    protected int m_hitCounter;
    /// <summary>
    /// Alternates between 0 and 1 on each hit reaction, so both hit reaction arrays need at least
    /// two clips.
    /// </summary>
    protected int m_hitAnimationNumber;
    protected BaseEntity m_target;
    protected float m_targetDistance;
    /// <summary>
    /// While set, Update keeps the character yawed toward the target; ClearState turns it off.
    /// </summary>
    protected bool m_followLock;

    [SerializeField] protected BaseCharacterAnimations m_baseAnimations = new BaseCharacterAnimations();
    [SerializeField] protected BaseEffects m_baseEffects = new BaseEffects();
    [SerializeField] string[] m_cancelFuncitons = new string[0];
    [SerializeField] List<Collider> m_bodyColliders = new List<Collider>();

    [HeaderAttribute("Modifiers")]
    [SerializeField] protected CharacterModifiers m_characterMods = new CharacterModifiers();
    [SerializeField] protected Color m_hitFlashColor = new Color(0.75F, 0.75F, 0.0F, 0.25F);

    protected float m_moveSpeedModifier = 1.0f;
    /// <summary>
    /// Vertical speed in units per second along transform.up; a negative value moves down, and a
    /// positive knock up moves the character up.
    /// </summary>
    protected float m_gravity = -20.0f;
    protected float m_gravitySpeed = 1.0f;
    protected bool m_canLand = true;
    protected bool m_canBlock = true;

    protected Quaternion m_targetRotation = Quaternion.identity;

    

    [System.Serializable]
    public class BaseCharacterAnimations
    {
        public AnimationClip Idle;
        public AnimationClip Run;
        public AnimationClip Jump;
        public AnimationClip Fall;
        public AnimationClip Land;
        public AnimationClip Smash;
        public AnimationClip SmashRecover;
        public AnimationClip Death;
        public AnimationClip[] HitReactionLand = new AnimationClip[0];
        public AnimationClip[] HitReactionAir = new AnimationClip[0];
    }

    [System.Serializable]
    public class BaseEffects
    {
        public Transform IceBlock;
        public Transform[] SwipeEffects = new Transform[0];
    }

    [System.Serializable]
    public class CharacterModifiers
    {
        public HitState DefaultHitState;
        public float LockDistance = 50.0F;
        public float MoveSpeed = 8.0F;
        public float WalkSpeed = 4.0F;
        /// <summary>
        /// Scales knockback speed: 1 keeps it as given and 0 cancels it.
        /// </summary>
        [Range(0.0F, 1.0F)] public float KnockBackDampening = 1.0F;
        public bool CanBeKnockedUp = true;
        public bool CanBeSmashed = true;
        public bool CanBeCrowdControlled = true;
    }

    public enum PushState
    {
        None,
        Forward,
        Up
    }

    public enum SwipeRotateDirection
    {
        None,
        Clockwise,
        CounterClockwise,
    }

    public enum BodyPoint
    {
        Center,
        Top,
        Bottom,
        Front,
        Back,
        Right,
        Left
    }

    public enum HitState
    {
        None,
        Blocking,
        Immune,
        Stunned,
        Frozen
    }
    #endregion

    #region Accessors
    public Animation Animation { get { return m_animation; } }
    public CharacterFX FX { get { return m_characterFX; } }
    public HitState CurrentHitState { get { return m_hitState; } set { m_hitState = value; } }
    public bool InAction { get { return m_inAction; } set { m_inAction = value; } }
    public bool InLightAction { get { return m_inLightAction; } set { m_inLightAction = value; } }
    public bool IsHit { get { return m_isHit; } }
    public bool IsGrounded { get { return m_isGrounded; } }
    public BaseEntity Target { get { return m_target; } set { m_target = value; } }
    public float TargetDistance { get { return m_targetDistance; } }
    public float Gravity { get { return m_gravity; } set { m_gravity = value; } }
    public bool IsSmashed { get { return m_isSmashed; } }
    public float LockDistance { get { return m_characterMods.LockDistance; } }
    public float MovementSpeed {
        // Returns walk speed whenever the game state forces walking, otherwise the full move
        // speed.
        get { return GameManager.Instance.State.ForcePlayerWalking() ? m_characterMods.WalkSpeed : m_characterMods.MoveSpeed; }
    }
    public float WalkSpeed { get { return m_characterMods.WalkSpeed; } }
    public float MovementSpeedModifier { get { return m_moveSpeedModifier; } set { m_moveSpeedModifier = value; } }
    public bool IsFrozen { get { return CurrentHitState == HitState.Frozen; } }
    public override bool IsBlocking { get { return CurrentHitState == HitState.Blocking; } }
    #endregion

    #region MonoBehaviour Composition
    protected override void Awake()
    {
        base.Awake();
        m_characterFX = GetComponent<CharacterFX>();
        Debug.Assert(m_characterFX != null);
        m_animation = GetComponent<Animation>();
        Debug.Assert(m_animation != null);
        m_characterController = GetComponent<CharacterController>();
        Debug.Assert(m_characterController != null);
    }

    protected override void Start()
    {
        base.Start();
        // Only CheckGrounded sets IsGrounded, and it first runs in Update, so here the flag is
        // still false and ForceLand makes the first grounded frame play a landing.
        if (!IsGrounded)
            ForceLand();
    }

    protected override void Update()
    {
        base.Update();
        if (m_target != null && !IsDead)
        {
            Vector3 direction = m_target.transform.position - transform.position;
            // Flattening the direction to the horizontal plane keeps distance and facing
            // independent of height differences.
            direction.y = 0.0F;
            m_targetDistance = direction.magnitude;
            m_targetRotation = Quaternion.LookRotation(direction);
            // Facing is only corrected beyond 0.5 units and only while m_followLock is set; only
            // yaw is applied, so the character never tilts.
            if (m_targetDistance > 0.5f && m_followLock)
                transform.eulerAngles = new Vector3(0.0F, m_targetRotation.eulerAngles.y, 0.0F);

            if (!IsGrounded)
            {
                if (m_inAction || m_isHit)
                {
                    float sensitivity = 0.2f;
                    // While airborne in an action or hit, the character drifts vertically toward
                    // the target's center at 1.5 units per second when the gap exceeds 0.2 units;
                    // for a target center above it, that is about 0.03 units up in a 0.02 s frame.
                    if (m_target.Center().y > transform.position.y + sensitivity || m_target.Center().y < transform.position.y - sensitivity)
                        m_characterController.Move(transform.up * Time.deltaTime * 1.5f * (m_target.Center().y > transform.position.y ? 1.0f : -1.0f));
                }
            }
        }

        if (m_pushDirection != BaseCharacter.PushState.None)
            CheckPush();
        // Push speed decays toward zero each frame: with deltaTime 0.02, a speed of 10 becomes
        // 9.8.
        if (m_pushSpeed != 0.0f)
            m_pushSpeed = Mathf.Lerp(m_pushSpeed, 0.0f, Time.deltaTime);

        if (!IsGrounded)
        {
            m_isFalling = true;
            m_airTime += Time.deltaTime;
            // The fall clip starts only after 0.3 s in the air, so short hops and steps don't
            // trigger it.
            if (m_baseAnimations.Fall != null && m_airTime >= 0.3f)
                m_animation.CrossFade(m_baseAnimations.Fall.name, 0.25F);
        }
        else
        {
            // Landing is detected as the change from falling to grounded, so Land runs once per
            // airborne spell.
            if (m_isFalling)
                Land();
        }
        
        // Gravity eases toward -65 every frame, grounded or not, and CheckGrounded resets it to
        // -10 on ground; from -10 with deltaTime 0.02 it becomes -11.1.
        m_gravity = Mathf.Lerp(m_gravity, -65.0F, Time.deltaTime);

        // Move the character down.
        m_characterController.Move(transform.up * m_gravity * m_gravitySpeed * Time.deltaTime);

        // Runs after the move, so the grounded flag reflects this frame's collision flags.
        CheckGrounded();
    }

    private void CheckGrounded()
    {
        bool newIsGrounded = false;
        RaycastHit hit;
        // Both capsule ends sit at Center, so this casts a sphere with the controller radius times
        // the x scale, 1 unit down, against the terrain layer only.
        newIsGrounded = Physics.CapsuleCast(Center(), Center(), m_characterController.radius * transform.localScale.x, -transform.up, out hit, 1.0F, 1 << GameManager.Instance.Layers.TerrainLayer);

        if (newIsGrounded)
        {
            // Make sure m_isGrounded will stop resetting gravity if the collision flags suddenly disappear. This should stop the player
            // from "climbing" onto ceilings, because when that happens the character controller loses its collisions flags while 
            // CapsuleCast is still detecting the terrain.
            m_isGrounded = (m_characterController.collisionFlags & CollisionFlags.Below) != 0;
            if (m_isGrounded)
                m_gravity = -10.0F;
        }
        else
        {
            m_isGrounded = false;
        }

        // When the controller touches something below that the terrain cast did not report, the
        // character is pushed backward at 15 units per second until it drops off.
        if (!m_isGrounded && (m_characterController.collisionFlags & CollisionFlags.Below) != 0)
            m_characterController.Move(transform.forward * -15.0F * Time.deltaTime);
    }

    /// <summary>
    /// Marks the character busy and snaps its yaw toward the current target; subclasses extend this
    /// per attack.
    /// </summary>
    protected virtual void SetAttack()
    {
        m_inAction = true;
        QuickLock(m_target);
    }

    /// <summary>
    /// Puts the character in its spawn state: immune, busy, dropping fast at -200 and unable to
    /// trigger landing until ClearState restores m_canLand.
    /// </summary>
    protected void SetSpawn()
    {
        m_inAction = true;
        m_canLand = false;
        m_gravity = -200.0f;
        m_hitState = HitState.Immune;
    }

    protected void CancelFunctions()
    {
        // Only coroutines started by name are stopped here, so each entry must match a name passed
        // to StartCoroutine as a string.
        foreach (string l_cancelFunciton in m_cancelFuncitons)
            StopCoroutine(l_cancelFunciton);
    }

    #endregion

    #region Movement Helpers

    private void CheckPush()
    {
        switch (m_pushDirection)
        {
            case BaseCharacter.PushState.Forward:
                // A forward push moves the character only when it won't drive into a target closer
                // than 0.5 units. It moves when there is no target, when the target is farther
                // away, when the push is backward, during a light action, or when the character is
                // on the phased layer.
                if (m_target == null || m_targetDistance > 0.5f || m_pushSpeed < 0.0F || m_inLightAction || gameObject.layer == GameManager.Instance.Layers.PhasedLayer)
                {
                    // The smoothed speed closes 15 × deltaTime of the gap per frame, which is 0.3
                    // of the gap at deltaTime 0.02.
                    m_smoothPushSpeed = Mathf.Lerp(m_smoothPushSpeed, m_pushSpeed, 15.0F * Time.deltaTime);
                    m_characterController.Move(transform.forward * m_smoothPushSpeed * Time.deltaTime);
                }
                break;
            case BaseCharacter.PushState.Up:
                // Upward pushes move at the raw speed, with no smoothing and no target check.
                m_characterController.Move(transform.up * m_pushSpeed * Time.deltaTime);
                break;
        }
    }

    protected void Push(PushState direction, float speed)
    {
        // Clears the old push first; when airborne, that clearing waits until the character is
        // grounded.
        StopPush();
        m_pushDirection = direction;
        m_pushSpeed = speed;
    }

    protected IEnumerator PushForward(float forTime, float amount)
    {
        // Moves at amount units per second, not amount units in total, until the timer elapses; a
        // negative amount moves backward.
        Timer timer = new Timer(forTime);
        while (!timer.HasElapsed)
        {
            m_characterController.Move(transform.forward * amount * Time.deltaTime);
            yield return new WaitForEndOfFrame();
        }
    }

    protected void ScalePush(float from, float to, float inTime)
    {
        StartCoroutine(ScalePushCoroutine(from, to, inTime));
    }

    private IEnumerator ScalePushCoroutine(float from, float to, float inTime)
    {
        Timer timer = new Timer(inTime);
        // Stops early once the push is cleared, leaving m_pushSpeed at its last interpolated
        // value.
        while (!timer.HasElapsed && m_pushDirection != BaseCharacter.PushState.None)
        {
            m_pushSpeed = Mathf.Lerp(from, to, timer.Progress01);
            yield return new WaitForEndOfFrame();
        }
    }

    protected void StopPush()
    {
        // In the air, an active push keeps moving the character until it lands.
        if (IsGrounded)
            m_pushDirection = BaseCharacter.PushState.None;
        else
            StartCoroutine(StopPushWhenGrounded());
    }

    private IEnumerator StopPushWhenGrounded()
    {
        while (!IsGrounded)
            yield return new WaitForEndOfFrame();
        m_pushDirection = BaseCharacter.PushState.None;
    }

    #endregion

    #region Damage Helpers
    /// <returns>True if the target has been hit</returns>
    public bool CheckHit(Attack attack)
    {
        // CheckHit passes no primary victim, so every target in the attack collider's sphere
        // receives splashHitInfo when it exists, and the full HitInfo otherwise.
        Debug.Assert(attack != null);
        Debug.Assert(attack.HitInfo != null);
        Debug.Assert(attack.Collider != null);

        // The sphere center is the attack collider's position rotated by the character's rotation
        // and then offset by the character's position.
        Vector3 twistedVector = transform.rotation * attack.Collider.transform.position;
        twistedVector += transform.position;

        return DamageTargetsInRadius(this, null, attack.HitInfo, twistedVector, attack.Collider.radius);
    }

    public override bool IsVulnerableToAttack()
    {
        // Immunity, such as from SetSpawn, blocks attacks before the base checks run.
        if (CurrentHitState == HitState.Immune)
            return false;

        return base.IsVulnerableToAttack();
    }

    protected override IEnumerator GetHit_Coroutine(BaseEntity attacker, HitInfo hitInfo)
    {
        // When RecieveDamage returns false, only the block spark is spawned.
        if (RecieveDamage(attacker, hitInfo))
        {
            if (hitInfo.hitSpark != null)
                FXManager.Instance.SpawnEffect(hitInfo.hitSpark, Center(), attacker.transform.rotation);

            if (hitInfo.CanChainToEnemies)
                CheckAttackChain(attacker, hitInfo);

            // Hits with knockback or smash run the full reaction; other hits only stutter, flash
            // and clear the hit state.
            if (hitInfo.knockBack != 0.0f || hitInfo.isSmash)
            {
                // A frozen character isn't knocked back; it only gets the ice block hit effect.
                if (IsFrozen)
                {
                    Util.InstantiatePrefab(GameManager.Instance.GameplayDatabase.FXDatabase.IceBlockHit, Center(), transform.rotation, transform);
                }
                else
                {
                    // Cancel runs first so the previous state and any smash coroutine are cleared
                    // before the new reaction begins.
                    Cancel();
                    m_isHit = true;
                    m_hitCounter++;
                    // Kept so that, after the wait, the coroutine can tell whether a newer hit
                    // arrived.
                    int currenthitCounter = m_hitCounter;

                    float knockDistance = hitInfo.knockBack;
                    float knockTime = hitInfo.hitTime;
                    // Dampening scales the push speed: knockBack 10 with dampening 0.5 pushes back
                    // at 5 units per second for hitTime seconds.
                    knockDistance *= m_characterMods.KnockBackDampening;

                    // Runs before knockUp is applied, so the choice between air and land clip
                    // reflects gravity from before this hit.
                    PickHitAnimation();

                    QuickLock(attacker);

                    StartCoroutine(PushForward(knockTime, -knockDistance));

                    m_characterFX.HitSound(0.4f);
                    m_characterFX.GlowFlash(m_hitFlashColor);

                    FXManager.Instance.InverseDashDust(transform, 1.0f);

                    // A positive knockUp replaces gravity, so Update's Move lifts the character
                    // until gravity eases back below zero.
                    if (m_characterMods.CanBeKnockedUp && hitInfo.knockUp != 0.0f)
                        m_gravity = hitInfo.knockUp;

                    // Crowd control and smash apply only when no hit state such as blocking or
                    // stun is active, and crowd control takes precedence.
                    if (hitInfo.CrowdControlType != CrowdControlType.None && CurrentHitState == HitState.None)
                    {
                        CheckCrowdControl(hitInfo);
                    }
                    else if (m_characterMods.CanBeSmashed && hitInfo.isSmash && CurrentHitState == HitState.None)
                    {
                        // Started by name so that StopCoroutines can stop it.
                        StartCoroutine("Smash");
                    }
                    else
                    {
                        // If hits land at 0 s and 0.2 s, the counter goes to 1 and then 2. At 0.3
                        // s the first coroutine sees 1 ≠ 2 and leaves the state alone, and the
                        // second clears it at 0.5 s.
                        yield return new WaitForSeconds(0.3f);
                        if (currenthitCounter == m_hitCounter)
                        {
                            m_hitCounter = 0;
                            m_isHit = false;
                        }
                    }
                }
            }
            else
            {
                FX.QuickStutter();
                FX.GlowFlash(new Color(0.75F, 0.75F, 0.0F, 0.25F));
                m_hitCounter = 0;
                m_isHit = false;
            }
        }
        else
        {
            Util.InstantiatePrefab(GameManager.Instance.GameplayDatabase.FXDatabase.BlockHitSpark, Center(), transform.rotation, null);
        }
    }

    private void PickHitAnimation()
    {
        Debug.Assert(m_baseAnimations.HitReactionAir.Length == m_baseAnimations.HitReactionLand.Length);

        // A positive gravity, as after a knock up, selects the air reaction.
        StopAndCrossFadeAnimation(m_gravity > 0.0f ? m_baseAnimations.HitReactionAir[m_hitAnimationNumber] : m_baseAnimations.HitReactionLand[m_hitAnimationNumber], 0.1f);

        m_hitAnimationNumber = m_hitAnimationNumber == 0 ? 1 : 0;
    }

    private IEnumerator Smash()
    {
        Debug.Assert(m_baseAnimations.Smash != null);
        Debug.Assert(m_baseAnimations.SmashRecover != null);

        m_isHit = true;
        m_isSmashed = true;
        m_animation.Stop();

        // Drives the character down at 30 units per second on top of gravity, reapplying the smash
        // clip each frame until it is grounded.
        while (!IsGrounded)
        {
            m_animation.CrossFade(m_baseAnimations.Smash.name, 0.1f);
            m_characterController.Move(transform.up * -30.0F * Time.deltaTime);
            yield return new WaitForEndOfFrame();
        }

        m_animation.CrossFade(m_baseAnimations.SmashRecover.name, 0.1f);
        // Two backward pushes, at 15 and then 5 units per second, slide the character after
        // impact; each Push clears the earlier push first.
        Push(PushState.Forward, -15.0f);
        FXManager.Instance.SmashDust(transform);
        FXManager.Instance.LandDust(transform);
        SFXManager.Instance.PlaySound(transform.position, 1.0f, 5.0f);

        yield return new WaitForSeconds(0.4F);

        SFXManager.Instance.PlaySound(transform.position, 1.0f, 5.0f);
        Push(PushState.Forward, -5.0f);
        FXManager.Instance.LandDust(transform);

        yield return new WaitForSeconds(0.7F);

        // Cancel ends the smash through ClearState, which also clears m_isSmashed and m_isHit.
        m_hitCounter = 0;
        Cancel();
    }

    private void CheckCrowdControl(HitInfo hitInfo)
    {
        if (IsDead)
            return;

        if (hitInfo.CrowdControlType == CrowdControlType.Stun)
        {
            // Stun and Freeze are started by reference, so StopCoroutines does not stop them; each
            // ends on its own conditions.
            StartCoroutine(Stun(hitInfo.CrowdControlTime));
        }
        else if (hitInfo.CrowdControlType == CrowdControlType.Freeze)
        {
            StartCoroutine(Freeze(hitInfo.CrowdControlTime));
        }
    }

    private void CheckAttackChain(BaseEntity attacker, HitInfo hitInfo)
    {
        // The hit character is in the set from the start, so ChainCount includes it: ChainCount 3
        // damages up to two more entities, and 1 or less chains none.
        HashSet<BaseEntity> chainedEntities = new HashSet<BaseEntity>();
        chainedEntities.Add(this);
        BaseEntity lastInChain = this;

        while (chainedEntities.Count < hitInfo.ChainCount)
        {
            Debug.Assert(lastInChain != null);
            // Each link takes the nearest hostile, vulnerable entity within ChainDistance of the
            // last link that isn't already chained; the chain stops when none is left.
            BaseEntity otherEntity = GetTargetsInRadius(attacker, lastInChain.Center(), hitInfo.ChainDistance)
                .Where((entity) => !chainedEntities.Contains(entity))
                .OrderBy((entity) => (entity.transform.position - lastInChain.transform.position).sqrMagnitude)
                .FirstOrDefault();

            if (otherEntity != null)
            {
                // The effect is spawned at the previous link's center and aimed at the new one.
                ScaleTarget scaleTarget = Util.InstantiatePrefab(hitInfo.ChainEffect, chainedEntities.Last().Center(), Quaternion.identity, transform);
                scaleTarget.SetTarget(otherEntity);

                otherEntity.Damage(attacker, hitInfo.ChainHit);

                chainedEntities.Add(otherEntity);
                lastInChain = otherEntity;
            }
            else
            {
                break;
            }
        }
    }
    #endregion

    #region Crowd Control States
    protected void StartCrowdControlState()
    {
        // Cancel runs before the state fields are set because ClearState resets m_hitState to the
        // default, so callers set Stunned or Frozen after this.
        Cancel();
        m_inAction = true;
        m_canLand = false;
    }

    protected IEnumerator Stun(float forTime)
    {
        StartCrowdControlState();
        m_hitState = HitState.Stunned;

        Timer timer = new Timer(forTime);

        // A stun ends early when a new hit lands.
        while (!timer.HasElapsed && !IsHit)
        {
            yield return new WaitForEndOfFrame();
        }

        Cancel();
    }

    protected IEnumerator Freeze(float forTime)
    {
        StartCrowdControlState();
        m_hitState = HitState.Frozen;
        // Disabling Animation holds the current pose while frozen.
        m_animation.enabled = false;

        Transform iceBlock = Util.InstantiatePrefab(m_baseEffects.IceBlock, Center(), transform.rotation, transform);

        Timer timer = new Timer(forTime);
        // Freeze ends when the timer elapses or the character dies; the ice block is then replaced
        // by a break effect.
        while (!timer.HasElapsed && !IsDead)
        {
            yield return new WaitForEndOfFrame();
        }

        m_animation.enabled = true;
        Util.InstantiatePrefab(GameManager.Instance.GameplayDatabase.FXDatabase.IceBlockBreak, transform.position, transform.rotation, null);
        Destroy(iceBlock.gameObject);

        Cancel();
    }
    #endregion

    #region Animation and State Controls
    private void Land()
    {
        // Landing effects play only after more than 0.1 s airborne, and not while smashed or while
        // landing is disabled; the falling flag and air time are reset in every case.
        if (m_airTime > 0.1f && !m_isSmashed && m_canLand)
        {
            Cancel();
            if (m_baseAnimations.Land != null)
            {
                if (m_baseAnimations.Jump != null)
                    m_animation.Stop(m_baseAnimations.Jump.name);
                StopAndCrossFadeAnimation(m_baseAnimations.Land, 0.1F);
                SFXManager.Instance.PlaySound(transform.position, 1.0f, 3.0F);
                FXManager.Instance.LandDust(transform);
            }
        }
        m_isFalling = false;
        m_airTime = 0.0F;
    }

    protected void ForceLand()
    {
        // An air time of 5 s guarantees that the next grounded frame passes Land's 0.1 s check.
        m_airTime = 5.0F;
        m_isFalling = true;
    }

    /// <summary>
    /// Callable over the network as an RPC. SendMessage reaches ClearState on every component of
    /// this GameObject, including subclass overrides, and does not fail when none exists.
    /// </summary>
    [PunRPC]
    public void Cancel()
    {
        StopPush();
        SendMessage("ClearState", SendMessageOptions.DontRequireReceiver);
    }

    protected virtual void ClearState()
    {
        StopCoroutines();

        // Update eases this zero gravity back toward -65.
        m_gravity = 0.0f;
        m_gravitySpeed = 1.0f;
        // Restores the configured default hit state, not None.
        m_hitState = m_characterMods.DefaultHitState;
        m_inAction = false;
        m_inLightAction = false;
        m_canLand = true;
        m_isHit = false;
        m_isSmashed = false;
        m_followLock = false;
        if (m_baseAnimations.Run != null)
            m_animation.Stop(m_baseAnimations.Run.name);
    }

    private void StopCoroutines()
    {
        // Only a coroutine started by name can be stopped by name, so Smash is started by name.
        StopCoroutine("Smash");
    }
    #endregion

    #region Helpers
    /// <summary>
    /// Lets a remote call start a coroutine by name, which also makes it stoppable by name.
    /// </summary>
    [PunRPC]
    protected void StartCoroutineOverRPC(string coroutineToStart)
    {
        StartCoroutine(coroutineToStart);
    }

    /// <summary>
    /// Turns the character toward lockTarget, then drops pitch and roll so only yaw changes.
    /// </summary>
    protected void QuickLock(BaseEntity lockTarget)
    {
        if (lockTarget != null)
        {
            Vector3 lockDirection = lockTarget.transform.position - transform.position;
            transform.rotation = Quaternion.LookRotation(lockDirection);
            transform.eulerAngles = new Vector3(0.0F, transform.eulerAngles.y, 0.0F);
        }
    }

    /// <summary>
    /// Applies the same yaw-only lock to another transform, and does nothing if either argument is
    /// null.
    /// </summary>
    protected void ObjectLock(Transform locker, BaseEntity lockTarget)
    {
        if (locker != null && lockTarget != null)
        {
            Vector3 lockDirection = lockTarget.transform.position - locker.position;
            locker.rotation = Quaternion.LookRotation(lockDirection);
            locker.eulerAngles = new Vector3(0.0F, locker.eulerAngles.y, 0.0F);
        }
    }

    protected void StopAndCrossFadeAnimation(AnimationClip animationClip, float crossFadeTime)
    {
        Debug.Assert(m_animation != null);
        Debug.Assert(animationClip != null);
        // Stopping first restarts the clip from its beginning even if it is already playing.
        m_animation.Stop(animationClip.name);
        m_animation.CrossFade(animationClip.name, crossFadeTime);
    }

    protected void BlendAnimation(AnimationClip animationClip, float blendWeight, float crossFadeTime)
    {
        Debug.Assert(m_animation != null);
        Debug.Assert(animationClip != null);
        m_animation.Blend(animationClip.name, blendWeight, crossFadeTime);
    }

    protected void SetBodyColliders(bool state)
    {
        foreach (Collider collider in m_bodyColliders)
            collider.enabled = state;
    }

    /// <summary>
    /// Takes a damage effect and applies it to everyone within a spherical area, but makes sure that only the primary victim takes full damage. 
    /// </summary>
    /// <returns> True if at least one target has been hit </returns>
    public static bool DamageTargetsInRadius(BaseEntity attacker, BaseEntity primaryVictim, HitInfo hitInfo, Vector3 spherePosition, float radius)
    {
        // When no splashHitInfo is set, every target, primary or not, receives the full HitInfo.
        bool hit = false;
        foreach (BaseEntity target in GetTargetsInRadius(attacker, spherePosition, radius))
        {
            if (target != primaryVictim && hitInfo.splashHitInfo != null)
                target.Damage(attacker, hitInfo.splashHitInfo);
            else
                target.Damage(attacker, hitInfo);

            hit = true;
        }

        return hit;
    }

    public static List<BaseEntity> GetTargetsInRadius(BaseEntity attacker, Vector3 spherePosition, float radius)
    {
        // Every collider in the sphere is checked; an entity with several colliders is listed once.
        Collider[] colliders = Physics.OverlapSphere(spherePosition, radius);
        List<BaseEntity> entities = new List<BaseEntity>();

        foreach (Collider col in colliders)
        {
            // Check if the colliding object is a BaseEntity that is hostile and vulnerable
            BaseEntity target = col.gameObject.GetComponent<BaseEntity>();
            // The attacker must not be null, since its hostility check runs for each collider;
            // only the collider's own GameObject is searched for a BaseEntity.
            if (target != null && !entities.Contains(target) && attacker.IsHostileTowards(target) && target.IsVulnerableToAttack())
            {
                // All checks have succeeded, mark this enemy to be hit.
                entities.Add(target);
            }
        }

        return entities;
    }

    protected void SetProjectileOwner(Transform projectileInstantiatorParent)
    {
        // Makes this character the owner of every Projectile under the given parent.
        Projectile[] projectiles = projectileInstantiatorParent.GetComponentsInChildren<Projectile>();
        foreach (Projectile projectile in projectiles)
            projectile.SetOwner(this);
    }

    protected void SetTimedProjectileInstantiatorOwner(Transform projectileInstantiatorParent)
    {
        TimedProjectileInstantiator[] projectileInstantiators = projectileInstantiatorParent.GetComponentsInChildren<TimedProjectileInstantiator>();
        foreach (TimedProjectileInstantiator projectileInstantiator in projectileInstantiators)
            projectileInstantiator.SetOwner(this);
    }

    private Vector3 AddBodyPoint(BodyPoint bodyPoint)
    {
        Vector3 point = Vector3.zero;
        // Offsets are in world space: front, back, right and left are 1 unit along the character's
        // axes, top and bottom are half the controller height along world Y, and Center adds
        // nothing.
        float height = m_characterController.height;

        switch (bodyPoint)
        {
            case BodyPoint.Center:
                break;
            case BodyPoint.Front:
                point = transform.forward * 1;
                break;
            case BodyPoint.Back:
                point = transform.forward * -1;
                break;
            case BodyPoint.Top:
                point = new Vector3(0, height / 2, 0);
                break;
            case BodyPoint.Bottom:
                point = new Vector3(0, -height / 2, 0);
                break;
            case BodyPoint.Right:
                point = transform.right * 1;
                break;
            case BodyPoint.Left:
                point = transform.right * -1;
                break;
        }

        return point;
    }

    protected Vector3 GetBodyPoint(BodyPoint bodyPoint)
    {
        Vector3 point = m_characterController.bounds.center;
        point += AddBodyPoint(bodyPoint);

        return point;
    }

    protected Vector3 GetCombinedBodyPoint(BodyPoint bodyPointA, BodyPoint bodyPointB)
    {
        // The two offsets add up: Front and Top with a height of 2 give the bounds center plus
        // forward plus (0, 1, 0).
        Vector3 point = m_characterController.bounds.center;
        point += AddBodyPoint(bodyPointA);
        point += AddBodyPoint(bodyPointB);

        return point;
    }

    protected Transform CreateSwipe(Transform swipeEffectToUse, Vector3 swipePosition, Quaternion swipeRotation)
    {
        // Adding the character's Euler angles makes the given rotation relative to the character's
        // facing.
        swipeRotation.eulerAngles += transform.rotation.eulerAngles;

        return Util.InstantiatePrefab(swipeEffectToUse, swipePosition, swipeRotation, transform);
    }
    #endregion
}
