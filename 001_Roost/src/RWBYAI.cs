using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Roost;
using UnityEngine;
using Debug = Roost.Debug;

/// <summary>
/// The enemies' controller, the AI counterpart of PlayerScript. On the server the EngagementManager
/// puts each AI in a state: idle until it has an aggro target, then melee or ranged combat, where it
/// closes to its fighting distance and faces the target. The manager paces the attacks: it asks
/// CanAttack and calls Attack, which winds up (the attack indicator) and then starts one of the
/// AI's abilities, the enemy's attack coroutine, on every client.
/// </summary>
public class RWBYAI : BaseCharacterController
{
  #region States

  public abstract class AIState
  {
    protected readonly RWBYAI m_ai;

    protected AIState(RWBYAI ai)
    {
      Debug.Assert(ai != null);
      m_ai = ai;
    }

    public virtual void Enter()
    {
    }

    public virtual void Exit()
    {
    }

    public abstract void Update();
  }

  /// <summary>
  /// Waits for an aggro target and reports it. It never calls the release callback: an idle AI is
  /// already unallocated, and the manager does not release an AI twice without allocating it in
  /// between (a dead idle AI simply sees nothing any more).
  /// </summary>
  public class IdleState : AIState
  {
    private readonly Action<RWBYAI, BaseEntity> m_enemySpotted;
    private bool m_done;

    public IdleState(RWBYAI ai, Action<RWBYAI> release, Action<RWBYAI, BaseEntity> enemySpotted) : base(ai)
    {
      m_enemySpotted = enemySpotted;
    }

    public override void Update()
    {
      // An attack still running keeps its target until it ends.
      if (!m_ai.m_base.InAction)
      {
        m_ai.m_base.Target = null;
      }

      // The callback hands the AI back to the manager, which gives it its next state.
      if (m_done)
      {
        return;
      }

      BaseEntity target = m_ai.GetAggroTarget();
      if (target != null)
      {
        m_done = true;
        m_enemySpotted(m_ai, target);
      }
    }
  }

  /// <summary>
  /// Fights one target: reports the enemy lost when the target dies or gets out of lock range,
  /// leaves (the leave callback) when the AI dies or the state no longer suits the distance, and
  /// otherwise keeps its fighting distance.
  /// </summary>
  public abstract class CombatState : AIState
  {
    protected readonly BaseEntity m_target;
    private readonly Action<RWBYAI> m_leave;
    private readonly Action<RWBYAI> m_enemyLost;
    private bool m_done;

    protected CombatState(RWBYAI ai, Action<RWBYAI> leave, BaseEntity target, Action<RWBYAI> enemyLost) : base(ai)
    {
      Debug.Assert(target != null);
      m_leave = leave;
      m_target = target;
      m_enemyLost = enemyLost;
    }

    public BaseEntity Target { get { return m_target; } }

    protected abstract float FightingDistance { get; }

    protected virtual bool ShouldLeave()
    {
      return false;
    }

    public override void Enter()
    {
      m_ai.m_base.Target = m_target;
      m_ai.m_engagement = new EngagementInfo();
    }

    public override void Exit()
    {
      m_ai.CancelWindup();
    }

    public override void Update()
    {
      if (m_done)
      {
        return;
      }

      if (m_ai.m_base.IsDead)
      {
        m_done = true;
        m_leave(m_ai);
      }
      else if (m_target == null || m_target.IsDead || m_ai.DistanceTo(m_target) > m_ai.m_base.LockDistance)
      {
        m_done = true;
        m_enemyLost(m_ai);
      }
      else if (ShouldLeave())
      {
        m_done = true;
        m_leave(m_ai);
      }
      else
      {
        m_ai.MoveTowards(m_target, FightingDistance);
      }
    }
  }

  public class MeleeCombatState : CombatState
  {
    public MeleeCombatState(RWBYAI ai, Action<RWBYAI> leave, BaseEntity target, Action<RWBYAI> enemyLost)
      : base(ai, leave, target, enemyLost)
    {
    }

    protected override float FightingDistance { get { return m_ai.m_meleeDistance; } }
  }

  public class RangedCombatState : CombatState
  {
    public RangedCombatState(RWBYAI ai, Action<RWBYAI> leave, BaseEntity target, Action<RWBYAI> enemyLost)
      : base(ai, leave, target, enemyLost)
    {
    }

    protected override float FightingDistance { get { return m_ai.m_rangedDistance; } }

    // A target that comes too close makes the AI ask for a new place; the manager then sends it to melee.
    protected override bool ShouldLeave()
    {
      return m_ai.InsideMinimumRangedDistance(m_target);
    }
  }

  /// <summary>
  /// The AI's record of its current engagement. It starts as if the AI had just attacked, so a fresh
  /// aggressor closes in for one cool-down before its first blow.
  /// </summary>
  public class EngagementInfo
  {
    public float LastAttackTime = Time.time;

    // Attacks made since each ability was last used in this engagement.
    public readonly Dictionary<AIAbilityData, int> AttacksSinceUse = new Dictionary<AIAbilityData, int>();
  }

  #endregion

  #region Members

  [SerializeField]
  private AIAbilityData[] m_abilities = new AIAbilityData[0];

  [SerializeField, Tooltip("What this AI adds to its engagement's melee group.")]
  private float m_meleeScore = 1f;

  [SerializeField, Tooltip("What this AI adds to its engagement's ranged group.")]
  private float m_rangedScore = 0f;

  [SerializeField]
  private float m_meleeDistance = 2.5f;

  [SerializeField]
  private float m_rangedDistance = 12f;

  [SerializeField, Tooltip("Closer than this, a ranged AI switches to melee.")]
  private float m_minimumRangedDistance = 5f;

  [SerializeField, Tooltip("How far an idle AI sees; awake ones see as far as their lock distance.")]
  private float m_idleSightDistance = 10f;

  [SerializeField]
  private float m_attackCooldownSeconds = 2f;

  [SerializeField]
  private float m_windupSeconds = 0.5f;

  [SerializeField]
  private AnimationClip m_idleAnimation;

  [SerializeField]
  private AnimationClip m_runAnimation;

  private Animation m_animation;
  private CharacterController m_characterController;
  private Vector3 m_lastPosition;
  private AIState m_state;
  private EngagementInfo m_engagement = new EngagementInfo();
  private HashSet<AIAbilityData> m_usedSingleUseAbilities = new HashSet<AIAbilityData>();
  private Coroutine m_windup;
  private bool m_isWindingUp;
  private bool m_started;

  #endregion

  #region Properties

  public EngagementInfo Engagement { get { return m_engagement; } }
  public bool IsWindingUp { get { return m_isWindingUp; } }
  public float MeleeScore { get { return m_meleeScore; } }
  public float RangedScore { get { return m_rangedScore; } }
  public AIState State { get { return m_state; } }

  /// <summary>
  /// An idle AI (Spawner.Spawn(true)) only engages what comes within its sight or hurts it.
  /// </summary>
  public bool IsIdle { get; set; }

  #endregion

  #region Unity Messages

  protected override void Awake()
  {
    base.Awake();

    m_animation = GetComponent<Animation>();
    Debug.Assert(m_animation != null);
    m_characterController = GetComponent<CharacterController>();
    Debug.Assert(m_characterController != null);
    m_lastPosition = transform.position;

    m_base.event_OnDamageReceived += OnDamageReceived;
  }

  private void Start()
  {
    m_started = true;
  }

  private void Update()
  {
    // Locomotion follows the actual displacement, so remote copies animate from the synced position too.
    Vector3 displacement = transform.position - m_lastPosition;
    displacement.y = 0f;
    m_lastPosition = transform.position;
    if (m_base.IsGrounded && !m_base.InAction && Time.deltaTime > 0f)
    {
      AnimationClip clip = displacement.magnitude / Time.deltaTime < 0.5f ? m_idleAnimation : m_runAnimation;
      if (clip != null)
      {
        m_animation.CrossFade(clip.name, 0.15f);
      }
    }

    // Only the owner (the server) thinks, and only while the game state lets entities act.
    if (m_state == null || !m_base.IsControlledLocally || !GameManager.Instance.AllowEntityControl)
    {
      return;
    }

    m_state.Update();
  }

  #endregion

  #region Engagement Interface

  public void SwitchState(AIState state)
  {
    Debug.Assert(state != null);

    if (m_state != null)
    {
      m_state.Exit();
    }

    m_state = state;
    m_state.Enter();
  }

  /// <summary>
  /// The hostile entity with the most aggro in sight, the nearest on a tie; none before the AI has
  /// started (so a spawner can still make it idle) or once it is dead.
  /// </summary>
  public BaseEntity GetAggroTarget()
  {
    if (!m_started || m_base.IsDead)
    {
      return null;
    }

    float sightDistance = IsIdle ? m_idleSightDistance : m_base.LockDistance;

    return GameManager.Instance.Entities
      .Where(entity => entity != null && m_base.IsHostileTowards(entity) && DistanceTo(entity) <= sightDistance)
      .OrderByDescending(entity => entity.Aggro)
      .ThenBy(entity => DistanceTo(entity))
      .FirstOrDefault();
  }

  public bool InsideMinimumRangedDistance(BaseEntity target)
  {
    Debug.Assert(target != null);
    return DistanceTo(target) < m_minimumRangedDistance;
  }

  /// <summary>
  /// True in combat, with the cool-down since the last attack run out, the character free to act,
  /// and an ability that fits the distance to the target.
  /// </summary>
  public bool CanAttack()
  {
    CombatState combatState = m_state as CombatState;

    return combatState != null
      && m_base.IsAlive
      && !m_base.InAction
      && !m_base.IsHit
      && !m_isWindingUp
      && GameManager.Instance.AllowEntityControl
      && Time.time - m_engagement.LastAttackTime >= m_attackCooldownSeconds
      && GetUsableAbilities(combatState.Target).Any();
  }

  /// <summary>
  /// Picks one of the usable abilities at random, shows the attack indicator on every client and,
  /// after the wind-up, starts the ability's coroutine on every client.
  /// </summary>
  public void Attack(BaseEntity target)
  {
    Debug.Assert(target != null);

    AIAbilityData[] usable = GetUsableAbilities(target).ToArray();
    Debug.Assert(usable.Length > 0);
    AIAbilityData ability = usable[UnityEngine.Random.Range(0, usable.Length)];

    m_engagement.LastAttackTime = Time.time;
    foreach (AIAbilityData other in m_abilities.Where(item => item != null))
    {
      m_engagement.AttacksSinceUse[other] = (other == ability) ? 0 : AttacksSinceUse(other) + 1;
    }
    if (ability.SingleUse)
    {
      m_usedSingleUseAbilities.Add(ability);
    }

    m_base.Target = target;
    m_windup = StartCoroutine(Attack_Coroutine(ability));
  }

  #endregion

  #region Helpers

  private IEnumerator Attack_Coroutine(AIAbilityData ability)
  {
    m_isWindingUp = true;
    photonView.RPC("IndicateAttack_RPC", PhotonTargets.All);

    yield return new WaitForSeconds(m_windupSeconds);

    m_isWindingUp = false;
    m_windup = null;

    // A hit during the wind-up (which cancels the character's actions) calls the attack off.
    if (m_base.IsAlive && !m_base.InAction && !m_base.IsHit)
    {
      photonView.RPC("StartCoroutineOverRPC", PhotonTargets.All, ability.CoroutineName);
    }
  }

  [PunRPC]
  private void IndicateAttack_RPC()
  {
    GrimmCharacter grimm = m_base as GrimmCharacter;
    if (grimm != null)
    {
      grimm.IndicateAttack();
    }
  }

  private void CancelWindup()
  {
    if (m_windup != null)
    {
      StopCoroutine(m_windup);
      m_windup = null;
    }
    m_isWindingUp = false;
  }

  private IEnumerable<AIAbilityData> GetUsableAbilities(BaseEntity target)
  {
    float distance = DistanceTo(target);
    float healthPercent = m_base.Stats.HealthPercentage * 100f;

    // An ability with a count interval needs that many other attacks in the engagement since its last use.
    return m_abilities.Where(ability => ability != null
      && !string.IsNullOrEmpty(ability.CoroutineName)
      && !m_usedSingleUseAbilities.Contains(ability)
      && distance >= ability.MinDistance && distance <= ability.MaxDistance
      && healthPercent >= ability.MinHealthPercent && healthPercent <= ability.MaxHealthPercent
      && AttacksSinceUse(ability) >= ability.AbilityCountInterval);
  }

  private int AttacksSinceUse(AIAbilityData ability)
  {
    int count;
    m_engagement.AttacksSinceUse.TryGetValue(ability, out count);
    return count;
  }

  private float DistanceTo(BaseEntity entity)
  {
    Vector3 offset = entity.transform.position - transform.position;
    offset.y = 0f;
    return offset.magnitude;
  }

  /// <summary>
  /// Turns towards the target as PlayerScript turns towards the stick, and runs up to the given
  /// distance unless acting, hit, blocking or winding up.
  /// </summary>
  private void MoveTowards(BaseEntity target, float stopDistance)
  {
    Vector3 direction = target.transform.position - transform.position;
    direction.y = 0f;
    float distance = direction.magnitude;
    if (m_base.InAction || distance < 0.01f)
    {
      return;
    }
    direction /= distance;

    Vector3 rotation = transform.eulerAngles;
    rotation.y = Mathf.LerpAngle(rotation.y, Quaternion.LookRotation(direction).eulerAngles.y, 10f * Time.deltaTime);
    transform.eulerAngles = rotation;

    if (distance > stopDistance && !m_base.IsHit && !m_isWindingUp && m_base.CurrentHitState != BaseCharacter.HitState.Blocking)
    {
      float step = Mathf.Min(m_base.MovementSpeed * m_base.MovementSpeedModifier * Time.deltaTime, distance - stopDistance);
      m_characterController.Move(direction * step);
    }
  }

  private void OnDamageReceived(BaseEntity victim, BaseEntity attacker, HitInfo hitInfo)
  {
    // Being hurt wakes an idle AI.
    if (attacker != null && m_base.IsHostileTowards(attacker))
    {
      IsIdle = false;
    }
  }

  #endregion
}
