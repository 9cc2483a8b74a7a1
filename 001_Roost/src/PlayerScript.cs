/*
 * Controls the player character: camera-relative movement and turning, jumping over Photon RPC,
 * locomotion animation driven by measured speed, and choosing an autotarget. Update runs on every
 * instance and picks idle, walk or run from the average of the last 15 frame speeds. It only reads
 * input and moves the CharacterController when the instance is controlled locally and player
 * control is allowed. FindTarget scores visible hostile entities through AutotargetData, holds on
 * to the previous pick for a short window, and writes the result into m_base.Target.
 * GetDesiredDirection then faces that target. A focus lock is set by RPC and released in Update
 * once the target moves beyond LockDistance.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Roost;
using UnityEngine;

public class PlayerScript : BaseCharacterController
{
    #region Member Variables

    /// <summary>
    /// A previous target can be kept only if it was last chosen less than 0.5 s ago. FindTarget
    /// renews the timestamp on every local call, so steady calls keep the window open.
    /// </summary>
    private const float kTargetStickTimeSeconds = 0.5f;

    /// <summary>
    /// At 60 frames per second, 15 samples cover about a quarter of a second of movement.
    /// </summary>
    private const int kVelocityQueueSize = 15;

    [SerializeField]
    private float m_jumpHeight = 30f;

    [SerializeField]
    private AnimationClip m_idleAnimation;

    [SerializeField]
    private AnimationClip m_walkAnimation;

    [SerializeField]
    private AnimationClip m_runAnimation;

    [SerializeField]
    private AnimationClip m_jumpAnimation;

    [SerializeField]
    private AnimationClip m_koFallAnimation;

    /// <summary>
    /// Update maps the clamped stick magnitude (0 to 1) through this curve to get the movement
    /// scale.
    /// </summary>
    [SerializeField]
    private AnimationCurve m_inputCurve = new AnimationCurve();

    private Vector3 m_moveDirection = Vector3.zero;

    private Animation m_animation;

    private CharacterController m_characterController;

    private Transform m_focusTarget;

    private Vector3 m_lastPosition;

    /// <summary>
    /// Multiplier applied to both the forward and sideways movement amounts in Update.
    /// </summary>
    private float m_scaler = 1f;

    /// <summary>
    /// Holds per-frame speeds in units per second; Update caps it at kVelocityQueueSize entries.
    /// </summary>
    private Queue<float> m_velocities = new Queue<float>();

    /// <summary>
    /// The target kept between FindTarget calls so it can stick; it may be null.
    /// </summary>
    private BaseEntity m_lastTarget;

    private float m_lastTargetTime = 0f;

    #endregion

    #region AutoTarget

    /// <summary>
    /// Returns the base result when autotarget is null, and null for instances not controlled
    /// locally.
    /// </summary>
    public override BaseEntity FindTarget(AutotargetData autotarget)
    {
        Roost.Debug.Assert(autotarget != null);

        if (autotarget == null)
        {
            return base.FindTarget(autotarget);
        }

        // Scores a candidate against the input direction when the stick is pushed past 0.75, and
        // otherwise against the flattened camera forward. The score is multiplied by
        // WindupModifier for AI that is winding up; for example, a base score of 0.4 with a
        // modifier of 2 becomes 0.8.
        System.Func<BaseEntity, float> EvaluateTarget = (BaseEntity target) =>
        {
            Vector3 predictedDirection = GameManager.Instance.PlayerCamera.transform.forward;
            predictedDirection.y = 0f;
            predictedDirection.Normalize();

            Vector3 predictedDirectionFromInput = DidPlayerInputDirection() ? GetInputDirection() : predictedDirection;
            predictedDirectionFromInput.Normalize();

            float windupModifier = 1f;

            RWBYAI ai = target.GetComponent<RWBYAI>();
            if (ai != null && ai.IsWindingUp)
            {
                windupModifier = autotarget.WindupModifier;
            }

            return autotarget.EvaluateTarget(target.transform.position, transform.position, predictedDirectionFromInput, DidPlayerInputDirection()) * windupModifier;
        };

        // The null test comes first, so a null m_lastTarget simply counts as invalid. A candidate
        // must be hostile, vulnerable, not a Prop, near the screen, within LockDistance and score
        // above TargetValue.
        System.Func<BaseEntity, bool> IsBestTarget = (BaseEntity target) =>
        {
            return target != null
                && m_base.IsHostileTowards(target)
                && target.IsVulnerableToAttack()
                && !(target is Prop)
                && IsPositionWithinViewFrustum(target.transform.position)
                && Vector3.Distance(target.transform.position, transform.position) < m_base.LockDistance
                && EvaluateTarget(target) > autotarget.TargetValue;
        };

        if (m_base.IsControlledLocally)
        {
            // A previous target is valid only if it still passes every filter and was chosen
            // within kTargetStickTimeSeconds.
            bool isLastTargetValid = IsBestTarget(m_lastTarget) && (Time.time - m_lastTargetTime) < kTargetStickTimeSeconds;

            // Early out if we are keeping the same target.
            if (!DidPlayerInputDirection() && isLastTargetValid)
            {
            }
            else
            {
                // Picks the highest-scoring candidate, or null when none pass the filter.
                BaseEntity autotargetTarget = GameManager.Instance.Entities.Where(IsBestTarget).OrderByDescending(EvaluateTarget).FirstOrDefault();

                // Stickyness only applies when the player is inputting a direction.
                if (DidPlayerInputDirection() && isLastTargetValid && autotargetTarget != m_lastTarget)
                {
                    Roost.Debug.Assert(m_lastTarget != null);
                    Roost.Debug.Assert(autotargetTarget != null);

                    float lastTargetValue = EvaluateTarget(m_lastTarget);
                    float currentTargetValue = EvaluateTarget(autotargetTarget);

                    // If the new target is exceedingly better than the old target,.
                    if ((currentTargetValue - lastTargetValue) > autotarget.TargetImprovement)
                    {
                        m_lastTarget = autotargetTarget;
                    }
                }
                else
                {
                    // Takes the new best even when it is null, which clears the target.
                    m_lastTarget = autotargetTarget;
                }
            }

            // Runs on every local call, including when the target was kept, which keeps the stick
            // window open.
            m_lastTargetTime = Time.time;
            m_base.Target = m_lastTarget;
            return m_lastTarget;
        }

        return null;
    }

    /// <summary>
    /// Accepts points up to 10% beyond each screen edge, so x = 1.05 passes and 1.2 fails. z &gt;=
    /// 0 requires the point to be in front of the camera.
    /// </summary>
    private bool IsPositionWithinViewFrustum(Vector3 position)
    {
        Vector3 viewportPoint = GameManager.Instance.PlayerCamera.Camera.WorldToViewportPoint(position);

        return viewportPoint.x >= -0.1f && viewportPoint.x <= 1.1f
            && viewportPoint.y >= -0.1f && viewportPoint.y <= 1.1f
            && viewportPoint.z >= 0f;
    }

    #endregion

    protected override void Awake()
    {
        base.Awake();

        m_animation = GetComponent<Animation>();
        Roost.Debug.Assert(m_animation != null);

        m_characterController = GetComponent<CharacterController>();
        Roost.Debug.Assert(m_characterController != null);

        m_lastPosition = this.transform.position;
    }

    /// <summary>
    /// A target takes priority over input. With strong input the result blends input and current
    /// facing by stick magnitude: at 0.8 it is 0.8 × input + 0.2 × forward, not renormalized.
    /// </summary>
    public override Vector3 GetDesiredDirection()
    {
        if (m_base.Target != null)
        {
            return (m_base.Target.transform.position - transform.position).normalized;
        }

        if (DidPlayerInputDirection())
        {
            float magnitude = InputMagnitude();

            return GetInputDirection() * magnitude + transform.forward * (1f - magnitude);
        }

        return transform.forward;
    }

    /// <summary>
    /// Converts stick axes into a flattened, unit-length world direction relative to Camera.main.
    /// </summary>
    private Vector3 GetInputDirection()
    {
        float x = ApplicationManager.Instance.PlayerInput.Move.X;
        float y = ApplicationManager.Instance.PlayerInput.Move.Y;

        Vector3 cameraForward = Camera.main.transform.TransformDirection(Vector3.forward);
        cameraForward.y = 0f;
        cameraForward.Normalize();

        Vector3 cameraRight = Camera.main.transform.TransformDirection(Vector3.right);
        cameraRight.y = 0f;
        cameraRight.Normalize();

        return (cameraForward * y + cameraRight * x).normalized;
    }

    private float InputMagnitude()
    {
        // Clamping keeps a diagonal stick such as (1, 1), with magnitude 1.414, at 1.
        return Mathf.Clamp01(new Vector2(ApplicationManager.Instance.PlayerInput.Move.X, ApplicationManager.Instance.PlayerInput.Move.Y).magnitude);
    }

    /// <summary>
    /// Counts as directional input only above 75% stick deflection.
    /// </summary>
    private bool DidPlayerInputDirection()
    {
        return InputMagnitude() > 0.75f;
    }

    private void Update()
    {
        // Speed comes from actual displacement, so it also reflects pushes and RPC-driven motion,
        // not just input.
        float velocity = Vector3.Distance(m_lastPosition, transform.position) / Time.deltaTime;
        m_velocities.Enqueue(velocity);
        if (m_velocities.Count > kVelocityQueueSize)
        {
            m_velocities.Dequeue();
        }

        float averageVelocity = m_velocities.Average();

        if (m_base.IsGrounded && !m_base.InAction)
        {
            // Below 0.5 units per second plays idle, below WalkSpeed plays walk, and anything
            // faster plays run; the cross-fade is requested every frame.
            if (averageVelocity < 0.5f)
            {
                m_animation.CrossFade(m_idleAnimation.name, 0.15f);
            }
            else if (averageVelocity < m_base.WalkSpeed)
            {
                m_animation.CrossFade(m_walkAnimation.name, 0.15f);
            }
            else
            {
                m_animation.CrossFade(m_runAnimation.name, 0.15f);
            }
        }
        else
        {
            // Locomotion clips are stopped while airborne or in an action so they do not blend
            // over other animations.
            m_animation.Stop(m_idleAnimation.name);
            m_animation.Stop(m_walkAnimation.name);
            m_animation.Stop(m_runAnimation.name);
        }

        // This is recorded before the local-control early return, so remote copies also measure
        // speed for their animations.
        m_lastPosition = this.transform.position;

        if (!m_base.IsControlledLocally || !GameManager.Instance.AllowPlayerControl)
        {
            return;
        }

        float x = ApplicationManager.Instance.PlayerInput.Move.X;
        float y = ApplicationManager.Instance.PlayerInput.Move.Y;

        // The direction is normalized and then scaled by the curve. For example, (0.3, 0.4) has
        // magnitude 0.5, so it becomes the direction (0.6, 0.8) times curve(0.5).
        Vector2 dir = new Vector2(x, y);
        float inputModifier = Mathf.Clamp01(dir.magnitude);
        inputModifier = m_inputCurve.Evaluate(inputModifier);
        dir = dir.normalized * inputModifier;

        x = dir.x;
        y = dir.y;

        Vector3 cameraForward = Camera.main.transform.TransformDirection(Vector3.forward);
        cameraForward.y = 0f;
        cameraForward.Normalize();

        Vector3 cameraRight = Camera.main.transform.TransformDirection(Vector3.right);
        cameraRight.y = 0f;

        m_moveDirection = new Vector3(x, 0f, y);
        m_moveDirection.y = 0f;

        Vector3 moveAmountForward = Vector3.zero;
        Vector3 moveAmountSideways = Vector3.zero;

        if (!m_base.InAction && !m_base.IsHit && m_base.CurrentHitState != BaseCharacter.HitState.Blocking && m_moveDirection != Vector3.zero)
        {
            // Adds the stick heading to the camera yaw to get a world heading. LerpAngle with 10 ×
            // deltaTime turns a fraction of the way each frame.
            Vector3 forward = Quaternion.LookRotation(m_moveDirection).eulerAngles;
            forward = new Vector3(0f, forward.y + Camera.main.transform.eulerAngles.y, 0f);

            Vector3 tempRotation = transform.eulerAngles;
            tempRotation.y = Mathf.LerpAngle(transform.eulerAngles.y, forward.y, 10f * Time.deltaTime);
            transform.eulerAngles = tempRotation;

            // During a light action the character still turns toward the input but does not move.
            if (!m_base.InLightAction)
            {
                moveAmountForward = m_scaler * cameraForward * (m_base.MovementSpeed * m_base.MovementSpeedModifier) * y;
                moveAmountSideways = m_scaler * cameraRight * (m_base.MovementSpeed * m_base.MovementSpeedModifier) * x;

                m_characterController.Move(moveAmountForward * Time.deltaTime);
                m_characterController.Move(moveAmountSideways * Time.deltaTime);
            }
        }
        else
        {
            m_moveDirection = Vector3.zero;
        }

        if (!m_base.InAction && !m_base.IsHit
             && !ApplicationManager.Instance.PlayerInput.SpecialModifier.IsPressed
             && ApplicationManager.Instance.PlayerInput.Jump.WasPressed
             && m_base.IsGrounded
             && !GameManager.Instance.State.ForcePlayerWalking())
        {
            // Sent to every client so all copies apply the same jump height.
            m_base.PhotonView.RPC("Jump", PhotonTargets.All, m_jumpHeight);
        }

        // The focus lock is released once the target moves beyond LockDistance.
        if (m_focusTarget != null && m_base.TargetDistance > m_base.LockDistance)
        {
            CancelTarget();
        }
    }

    #region Player Actions

    /// <summary>
    /// Cancels the current action, sets gravity to the jump height, and restarts animation from the
    /// jump clip.
    /// </summary>
    [PunRPC]
    private void Jump(float height)
    {
        m_base.Cancel();
        m_base.Gravity = height;

        m_animation.Stop();
        m_animation.CrossFade(m_jumpAnimation.name, 0.1f);
    }

    [PunRPC]
    private void SetFocusTarget()
    {
        // Locks onto whatever m_base.Target is when the RPC arrives and points the player camera
        // at it.
        m_focusTarget = m_base.Target.transform;
        Roost.Debug.Assert(m_focusTarget != null);

        SFXManager.Instance.PlaySound(transform.position, 5f, 2f, 0.1f);
        GameManager.Instance.PlayerCamera.SetLockTarget(m_focusTarget);
    }

    /// <summary>
    /// Clears both the entity target and the focus transform, and releases the camera lock.
    /// </summary>
    private void CancelTarget()
    {
        m_base.Target = null;
        m_focusTarget = null;

        GameManager.Instance.PlayerCamera.CancelLockTarget();

        UnityEngine.Debug.Log("Cancelling Target!");
    }

    #endregion

    #region Events
    private void OnDeath()
    {
        StartCoroutine(OnDeath_Coroutine());
    }

    /// <summary>
    /// The death sound plays at once; the KO fall animation waits until the character is grounded.
    /// </summary>
    private IEnumerator OnDeath_Coroutine()
    {
        m_base.FX.DeathSound(1f);

        while (!m_base.IsGrounded)
        {
            yield return new WaitForEndOfFrame();
        }

        m_animation.CrossFade(m_koFallAnimation.name, 0.1f);
    }

    #endregion

    #region
    /// <summary>
    /// Adds nothing to the stream in either direction.
    /// </summary>
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
    }
    #endregion
}
