using InControl;
using Roost;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Debug = Roost.Debug;

/// <summary>
/// The playable characters' shared combat code. The owner reads the player's input and picks the
/// move by name (ComboLand01.., ComboAir01.., BlastLand/BlastAir, Shoot, DodgeLand/DodgeAir,
/// DodgeAttack/DodgeBlast, or an equipped ability's coroutine); every client then runs that move
/// of the character class. A move sets m_canCombo when input during it may lead into a follow-up;
/// such input is held until the move's CheckCombo window, where the follow-up takes over.
/// </summary>
public abstract class PlayerCharacter : BaseCharacter
{
    #region Attribute Fields
    [System.Serializable]
    public class Hardpoints
    {
        public Transform FrontAndCenter;
        public Transform MuzzlePrimary;
        public Transform MuzzleSecondary;
        public Transform rootBone;
    }

    [System.Serializable]
    public class PlayerAnimations
    {
        public AnimationClip DodgeLand;
        public AnimationClip DodgeAir;
    }

    [System.Serializable]
    public class PlayerEffects
    {
        public Transform MuzzleFlash;
        public AudioClip ShootSound;
        public Projectile Bullet;
        public float BulletForce = 4000.0f;
        public Transform ShadowLines;
    }

    private enum ActionInput
    {
        None,
        Attack,
        Shoot,
        Dodge,
        Ability0,
        Ability1,
        Ability2
    }

    [HeaderAttribute("Player Character")]
    [SerializeField] protected Hardpoints m_hardpoints = new Hardpoints();
    [SerializeField] protected PlayerAnimations m_playerAnimations = new PlayerAnimations();
    [SerializeField] PlayerEffects m_playerEffects = new PlayerEffects();
    [SerializeField] AbilityData[] m_equippedAbilities = new AbilityData[3];
    /// <summary>
    /// Targeting used by the basic moves; abilities use their own AutotargetData.
    /// </summary>
    [SerializeField] AutotargetData m_autotargetData;
    [SerializeField] float m_abilityChargeTime = 1.0f;
    [SerializeField] POITarget m_deadPOI;

    protected int m_basicComboCounter;
    protected int m_shootComboCounter;
    protected int m_shootModifier;
    protected bool m_canCombo;
    protected bool m_abilityFullyCharged;
    protected bool m_isChargingAbility;
    protected bool m_isBlastDashing;

    Timer m_dodgeTimer;
    ActionInput m_queuedInput;
    bool m_comboWindowOpen;
    // Bumped whenever a move starts or the state is cleared, so a combo window only closes the
    // chain of the move that opened it.
    int m_actionNumber;
    Coroutine m_currentAction;
    bool? m_remoteChargeResult;
    HashSet<string> m_appliedUpgrades = new HashSet<string>();

    WorldWidget m_playerNameplate;
    WorldWidget m_reviveIndicator;
    #endregion

    #region Events
    public delegate void AbilityChangeDelegate();
    public event AbilityChangeDelegate event_OnAbilityChange;

    public delegate void NotEnoughAuraDelegate();
    public event NotEnoughAuraDelegate event_OnNotEnoughAura;
    #endregion

    #region Accessors
    public PlayerData Data { get { return GameManager.Instance.GameData.GetPlayerData(this); } }
    public int PlayerIndex { get { PlayerData data = Data; return data != null ? data.PlayerIndex : -1; } }
    public PlayableCharacterDefinition PlayableCharacterDefinition { get { return Definition as PlayableCharacterDefinition; } }
    public Hardpoints HardPoints { get { return m_hardpoints; } }
    public AbilityData[] EquippedAbilities { get { return m_equippedAbilities; } }
    public WorldWidget PlayerNameplate { get { return m_playerNameplate; } }
    public WorldWidget ReviveIndicator { get { return m_reviveIndicator; } }
    public POITarget DeadPOI { get { return m_deadPOI; } }
    /// <summary>
    /// Set by the owner's PlayerController: the view id of the fallen teammate being revived (-1
    /// for none) and how far that revive is (0..1). Sent to the other clients.
    /// </summary>
    public int ReviveTargetPhotonViewID { get; set; }
    public float ReviveProgress { get; set; }

    public Sprite GetCharacterPortraitSprite()
    {
        PlayableCharacterDefinition definition = PlayableCharacterDefinition;
        return definition != null ? definition.CharacterPortrait : null;
    }

    bool IsDodging { get { return m_dodgeTimer != null && !m_dodgeTimer.HasElapsed; } }
    #endregion

    #region MonoBehaviour Composition
    protected override void Awake()
    {
        base.Awake();
        ReviveTargetPhotonViewID = -1;
        if (m_baseCharacterController == null)
            m_baseCharacterController = GetComponent<BaseCharacterController>();
    }

    protected override void Start()
    {
        base.Start();

        // Both widgets stay hidden until the local PlayerController shows them for teammates.
        m_playerNameplate = Util.InstantiatePrefabAsChild(WorldUI.Instance.PlayerNameplate, WorldUI.Instance.WorldUITransform);
        m_playerNameplate.Initialize(transform);
        m_playerNameplate.gameObject.SetActive(false);
        m_reviveIndicator = Util.InstantiatePrefabAsChild(WorldUI.Instance.ReviveIndicatorPrefab, WorldUI.Instance.WorldUITransform);
        m_reviveIndicator.Initialize(transform);
        m_reviveIndicator.gameObject.SetActive(false);
    }

    protected override void Update()
    {
        base.Update();

        ApplyNewUpgrades();

        if (IsControlledLocally && IsAlive && GameManager.Instance.AllowPlayerControl)
            UpdateInput();
    }

    protected override void OnDeath()
    {
        base.OnDeath();
        Cancel();
    }

    protected override void ClearState()
    {
        base.ClearState();

        // Stops the running move, as well as any named in the cancel list (moves that other moves
        // start by name).
        CancelFunctions();
        if (m_currentAction != null)
            StopCoroutine(m_currentAction);
        m_currentAction = null;

        m_actionNumber++;
        m_canCombo = false;
        m_comboWindowOpen = false;
        m_queuedInput = ActionInput.None;
        m_isChargingAbility = false;

        // A knocked out character stays in action, so nothing moves or animates it but its death.
        if (IsDead)
            m_inAction = true;
    }
    #endregion

    #region Input
    private void UpdateInput()
    {
        if (m_isHit || m_hitState == HitState.Stunned || m_hitState == HitState.Frozen)
            return;

        ActionInput pressed = ReadPressedInput();
        if (pressed != ActionInput.None)
        {
            if (!m_inAction)
                PerformAction(pressed, false);
            else if (m_canCombo)
                m_queuedInput = pressed;
        }

        if (m_comboWindowOpen && m_queuedInput != ActionInput.None)
        {
            ActionInput queued = m_queuedInput;
            m_queuedInput = ActionInput.None;
            PerformAction(queued, true);
        }
    }

    private ActionInput ReadPressedInput()
    {
        PlayerInput input = ApplicationManager.Instance.PlayerInput;
        for (int i = 0; i < 3; ++i)
        {
            if (AbilityInput(input, i, false))
                return ActionInput.Ability0 + i;
        }
        // With the special modifier held the face buttons pick abilities only.
        if (input.SpecialModifier.IsPressed)
            return ActionInput.None;
        if (input.Dodge.WasPressed)
            return ActionInput.Dodge;
        if (input.Attack.WasPressed)
            return ActionInput.Attack;
        if (input.Shoot.WasPressed)
            return ActionInput.Shoot;
        return ActionInput.None;
    }

    /// <summary>
    /// Ability i is its Special key, or the special modifier with Attack, Shoot or Jump.
    /// </summary>
    private static bool AbilityInput(PlayerInput input, int abilityIndex, bool held)
    {
        PlayerAction special = abilityIndex == 0 ? input.Special1 : abilityIndex == 1 ? input.Special2 : input.Special3;
        PlayerAction button = abilityIndex == 0 ? input.Attack : abilityIndex == 1 ? input.Shoot : input.Jump;
        if (held)
            return special.IsPressed || (input.SpecialModifier.IsPressed && button.IsPressed);
        return special.WasPressed || (input.SpecialModifier.IsPressed && button.WasPressed);
    }

    /// <summary>
    /// Picks the move for the input. continuesChain is true when it comes out of a combo window:
    /// the counters then go on, otherwise a new chain starts from its first step.
    /// </summary>
    private void PerformAction(ActionInput actionInput, bool continuesChain)
    {
        string actionName = null;
        bool isAbility = false;
        AutotargetData autotarget = m_autotargetData;
        bool dodging = IsDodging;
        if (!dodging)
            m_isBlastDashing = false;

        switch (actionInput)
        {
            case ActionInput.Attack:
                if (dodging)
                {
                    actionName = "DodgeAttack";
                }
                else
                {
                    string prefix = IsGrounded ? "ComboLand" : "ComboAir";
                    int step = (continuesChain ? m_basicComboCounter : 0) + 1;
                    actionName = prefix + step.ToString("00");
                    // Past the last step of this character's chain it starts over.
                    if (!HasAction(actionName))
                    {
                        actionName = prefix + "01";
                        continuesChain = false;
                    }
                }
                break;
            case ActionInput.Shoot:
                if (dodging && !m_isBlastDashing)
                    actionName = "DodgeBlast";
                else if (continuesChain && m_basicComboCounter > 0)
                    actionName = IsGrounded ? "BlastLand" : "BlastAir";
                else
                    actionName = "Shoot";
                break;
            case ActionInput.Dodge:
                if (dodging)
                    return;
                actionName = IsGrounded ? "DodgeLand" : "DodgeAir";
                autotarget = null;
                break;
            default:
                int abilityIndex = actionInput - ActionInput.Ability0;
                AbilityData ability = abilityIndex < m_equippedAbilities.Length ? m_equippedAbilities[abilityIndex] : null;
                if (ability == null || !HasAction(ability.CoroutineName))
                    return;
                if (Stats.CurrentSpecial < ability.SpecialCost && !GlobalSettings.InfiniteSpecial)
                {
                    if (event_OnNotEnoughAura != null)
                        event_OnNotEnoughAura();
                    return;
                }
                Stats.AddSpecial(-ability.SpecialCost);
                actionName = ability.CoroutineName;
                autotarget = ability.AutotargetData;
                isAbility = true;
                break;
        }

        if (!HasAction(actionName))
            return;

        // A dodge follow-up uses up the dodge.
        if (actionName == "DodgeAttack" || actionName == "DodgeBlast")
            m_dodgeTimer = null;

        if (autotarget != null)
            QuickTarget(autotarget);

        photonView.RPC("PerformAction_RPC", PhotonTargets.All, actionName, continuesChain, isAbility);
    }

    private bool HasAction(string actionName)
    {
        return !string.IsNullOrEmpty(actionName) && FindAction(actionName) != null;
    }

    private MethodInfo FindAction(string actionName)
    {
        return GetType().GetMethod(actionName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null);
    }

    /// <summary>
    /// Runs the move on this client: a coroutine move is started, a plain method is called.
    /// </summary>
    [PunRPC]
    void PerformAction_RPC(string actionName, bool continuesChain, bool isAbility)
    {
        MethodInfo action = FindAction(actionName);
        if (action == null)
        {
            UnityEngine.Debug.LogError(GetType().Name + " has no move named " + actionName);
            return;
        }

        if (continuesChain)
        {
            // The follow-up replaces everything the current move started: the move, its combo
            // window and any move it started by name (such as a shot variant).
            StopAllCoroutines();
        }
        else
        {
            ResetHitCounter();
        }

        m_actionNumber++;
        m_canCombo = false;
        m_comboWindowOpen = false;
        m_queuedInput = ActionInput.None;
        m_remoteChargeResult = null;
        m_currentAction = null;

        if (isAbility)
            m_characterFX.AbilityStart();

        IEnumerator routine = action.Invoke(this, null) as IEnumerator;
        if (routine != null)
            m_currentAction = StartCoroutine(routine);
    }
    #endregion

    #region Combo and Dodge
    /// <summary>
    /// Waits out the combo window at the end of a move. While it is open, input that came in while
    /// m_canCombo was set takes over with the next move; if none does, the chain is over when it
    /// closes and the counters start again.
    /// </summary>
    protected IEnumerator CheckCombo(float comboTime)
    {
        int actionNumber = m_actionNumber;
        m_comboWindowOpen = true;

        yield return new WaitForSeconds(comboTime);

        if (actionNumber == m_actionNumber)
        {
            m_comboWindowOpen = false;
            ResetHitCounter();
        }
    }

    /// <summary>
    /// Starts the chain over: basic and shoot steps and the alternating shot.
    /// </summary>
    protected void ResetHitCounter()
    {
        m_basicComboCounter = 0;
        m_shootComboCounter = 0;
        m_shootModifier = 0;
    }

    /// <summary>
    /// Only on the ground; an air chain keeps its count, so it cannot be stretched with abilities.
    /// </summary>
    protected void ResetHitCounterGrounded()
    {
        if (IsGrounded)
            ResetHitCounter();
    }

    /// <summary>
    /// Starts a dodge: the character is busy and immune, and for dodgeTime seconds it cannot dodge
    /// again while Attack and Shoot become DodgeAttack and DodgeBlast.
    /// </summary>
    protected void SetDodge(float dodgeTime)
    {
        m_inAction = true;
        m_hitState = HitState.Immune;
        m_dodgeTimer = new Timer(dodgeTime);
        m_isBlastDashing = false;
    }

    protected abstract IEnumerator DodgeLand();

    protected abstract IEnumerator DodgeAir();

    /// <summary>
    /// In the air the fall is stopped and slowed, so the character hangs for the move.
    /// </summary>
    protected void AirHover()
    {
        if (!IsGrounded)
        {
            m_gravity = 0.0f;
            m_gravitySpeed = 0.1f;
        }
    }

    /// <summary>
    /// Picks a target now and turns to it.
    /// </summary>
    protected void QuickTarget()
    {
        QuickTarget(m_autotargetData);
    }

    private void QuickTarget(AutotargetData autotarget)
    {
        if (m_baseCharacterController != null && autotarget != null)
            m_baseCharacterController.FindTarget(autotarget);
        QuickLock(m_target);
    }
    #endregion

    #region Abilities
    /// <summary>
    /// Charges while the ability's input is held, up to the charge time; held that long it is
    /// fully charged. The owner decides and tells the other clients.
    /// </summary>
    protected IEnumerator ChargeAbility(int abilityIndex)
    {
        m_isChargingAbility = true;
        m_abilityFullyCharged = false;

        if (IsControlledLocally)
        {
            Timer chargeTimer = new Timer(m_abilityChargeTime);
            while (!chargeTimer.HasElapsed && AbilityInput(ApplicationManager.Instance.PlayerInput, abilityIndex, true))
                yield return null;

            m_abilityFullyCharged = chargeTimer.HasElapsed;
            if (m_abilityFullyCharged)
                m_characterFX.GlowFlash(Color.white);
            photonView.RPC("EndAbilityCharge_RPC", PhotonTargets.Others, m_abilityFullyCharged);
        }
        else
        {
            // Gives up when the move is cut short before the owner's word arrives.
            int actionNumber = m_actionNumber;
            while (m_remoteChargeResult == null && actionNumber == m_actionNumber)
                yield return null;
            m_abilityFullyCharged = m_remoteChargeResult == true;
            m_remoteChargeResult = null;
        }

        m_isChargingAbility = false;
    }

    [PunRPC]
    void EndAbilityCharge_RPC(bool fullyCharged)
    {
        m_remoteChargeResult = fullyCharged;
    }

    public virtual void ApplyCharacterUpgrade(CharacterUpgrade characterUpgrade)
    {
        Debug.Assert(characterUpgrade != null);
        // What the upgrade changes is the character's own business; the HUD re-reads the kit.
        if (event_OnAbilityChange != null)
            event_OnAbilityChange();
    }

    /// <summary>
    /// Applies, once each, the definition's starting upgrades and those the player bought.
    /// </summary>
    private void ApplyNewUpgrades()
    {
        PlayableCharacterDefinition definition = PlayableCharacterDefinition;
        if (definition != null)
        {
            foreach (CharacterUpgrade startingUpgrade in definition.StartingUpgrades)
            {
                if (startingUpgrade != null && m_appliedUpgrades.Add(startingUpgrade.ID))
                    ApplyCharacterUpgrade(startingUpgrade);
            }
        }

        PlayerData data = Data;
        if (data == null)
            return;
        foreach (string upgradeID in data.Transient.PurchasedCharacterUpgrades)
        {
            if (m_appliedUpgrades.Contains(upgradeID))
                continue;
            CharacterUpgrade upgrade = GameManager.Instance.GameplayDatabase.CharacterUpgradeDatabase.Find(upgradeID);
            if (upgrade != null)
            {
                m_appliedUpgrades.Add(upgradeID);
                ApplyCharacterUpgrade(upgrade);
            }
        }
    }
    #endregion

    #region Shooting and Effects
    /// <summary>
    /// The gun going off at a muzzle: flash, shell and sound.
    /// </summary>
    protected void Shoot(Transform muzzle)
    {
        Debug.Assert(muzzle != null);
        FXManager.Instance.SpawnEffect(m_playerEffects.MuzzleFlash, muzzle.position, muzzle.rotation).SetParent(muzzle, true);
        m_characterFX.EjectShell(muzzle.position);
        m_characterFX.CallSound(m_playerEffects.ShootSound);
    }

    /// <summary>
    /// A bullet from the primary muzzle, at the target's center or straight ahead.
    /// </summary>
    protected void FireBullet()
    {
        Transform muzzle = m_hardpoints.MuzzlePrimary;
        Quaternion aim = m_target != null ? Quaternion.LookRotation(m_target.Center() - muzzle.position) : transform.rotation;
        Projectile bullet = Util.InstantiatePrefab(m_playerEffects.Bullet, muzzle.position, aim);
        bullet.SetOwner(this);
        bullet.GetComponent<Rigidbody>().AddForce(bullet.transform.forward * m_playerEffects.BulletForce);
    }

    /// <summary>
    /// Dust thrown up where the character slams the ground.
    /// </summary>
    protected void DustSmash()
    {
        FXManager.Instance.SmashDust(transform);
        Util.InstantiatePrefab(GameManager.Instance.GameplayDatabase.FXDatabase.DustWave, transform.position, transform.rotation);
    }

    /// <summary>
    /// Speed lines that travel with the character through a dash.
    /// </summary>
    protected void ShadowLines()
    {
        FXManager.Instance.SpawnEffect(m_playerEffects.ShadowLines, Center(), transform.rotation).SetParent(transform, true);
    }
    #endregion

    #region Life
    /// <summary>
    /// Players fight the Grimm, their weak points and breakable props.
    /// </summary>
    public override bool IsHostileTowards(BaseEntity baseEntity)
    {
        if (baseEntity == null || baseEntity.IsDead)
            return false;
        if (baseEntity is GrimmCharacter || baseEntity is HitPoint)
            return true;
        Prop prop = baseEntity as Prop;
        return prop != null && prop.PropType == Prop.PropTypeEnum.Breakable;
    }

    /// <summary>
    /// Brings a knocked out player back at the spawn point on every client.
    /// </summary>
    public void Respawn(Transform spawnPoint)
    {
        Debug.Assert(spawnPoint != null);
        photonView.RPC("Respawn_RPC", PhotonTargets.All, spawnPoint.position, spawnPoint.rotation);
    }

    [PunRPC]
    void Respawn_RPC(Vector3 position, Quaternion rotation)
    {
        Teleport_RPC(position, rotation);
        m_isDead = false;
        Stats.SetRespawnStats();
        gameObject.layer = OriginalLayer;
        Cancel();
        m_characterFX.SetVisibility(true);
    }

    public void SecondWind()
    {
        photonView.RPC("SecondWind_RPC", PhotonTargets.All);
    }

    [PunRPC]
    void SecondWind_RPC()
    {
        m_characterFX.AbilityStart();
        m_characterFX.CombatText("SECOND WIND", Color.white, new Color(1.0f, 1.0f, 1.0f, 0.0f));
    }

    public void LevelUp()
    {
        photonView.RPC("LevelUp_RPC", PhotonTargets.All);
    }

    [PunRPC]
    void LevelUp_RPC()
    {
        Util.InstantiatePrefab(GameManager.Instance.GameplayDatabase.FXDatabase.LevelUp, transform.position, transform.rotation, transform);
        m_characterFX.CombatText("LEVEL UP", Color.yellow, new Color(1.0f, 0.92f, 0.016f, 0.0f));
    }
    #endregion

    #region Serialization
    public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        base.OnPhotonSerializeView(stream, info);
        if (stream.isWriting)
        {
            stream.SendNext(ReviveTargetPhotonViewID);
            stream.SendNext(ReviveProgress);
        }
        else
        {
            ReviveTargetPhotonViewID = (int)stream.ReceiveNext();
            ReviveProgress = (float)stream.ReceiveNext();
        }
    }
    #endregion
}
