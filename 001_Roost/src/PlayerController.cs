/*
 * Runs the local player's HUD and interaction logic: health and shield bars, shield sound loops,
 * special pips, the hit-chain counter, reviving nearby fallen teammates and the respawn countdown.
 * The constructor subscribes to character, game, shield and input events. Update must run once per
 * frame; it consumes the hits that OnHit gathers between frames and drives the revive state
 * machine. Revive target and progress are written onto the player character, and while this player
 * is dead, Update reads the same fields from other characters to show incoming revive progress.
 * CleanUp releases the coroutine keepers and sound handles and detaches the character and input
 * handlers.
 */
using Roost;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Debug = Roost.Debug;

public class PlayerController
{
	public const int SkillPointsPerLevel = 1;
	public const int MaxLevelSkillPointBonus = 1;

	/// <summary>
	/// Compared against HealthPercentage, the same value that sets the health bar's fullness, so
	/// 0.25 means a quarter-full bar.
	/// </summary>
	public const float LowHealthThreshold = .25f;

	/// <summary>
	/// Length of the countdown that OnKilled starts; the countdown stops early if the player is
	/// alive again.
	/// </summary>
	public const float RespawnTimeSeconds = 45f;
	/// <summary>
	/// OnHit restarts a timer of this length on every hit; if it elapses, Update cancels the chain.
	/// </summary>
	public const float HitchainResetSeconds = 3f;

	public const float TotalReviveTimeSeconds = 3f;
	/// <summary>
	/// Progress drains at 1/6 per second when not being filled, so a full bar empties in six
	/// seconds.
	/// </summary>
	public const float TotalReviveLossTimeSeconds = 6f;
	public const float ReviveDistance = 3f;

	/// <summary>
	/// A character revived by this player is ignored for this long, so it gets no indicator or new
	/// revive while IsDead still reports true.
	/// </summary>
	public const float RecentRevivalThresholdSeconds = 2f;
	/// <summary>
	/// OnDamageReceived multiplies this player's own revive progress by this, so 0.8 becomes 0.56.
	/// </summary>
	public const float DamagedWhileRevivedProgressMaintained = 0.7f;

	private readonly PlayerCharacter m_playerCharacter;
	private readonly HUDPanel m_hudPanel;
	private readonly CoroutineKeeper m_coroutineKeeper;
	/// <summary>
	/// Kept apart from m_coroutineKeeper so that stopping the vignette pulse on each hit cannot
	/// stop the respawn countdown.
	/// </summary>
	private readonly CoroutineKeeper m_damageVignetteCoroutineKeeper;
	private readonly Color m_initialDamageVignetteColor;

	/// <summary>
	/// Largest hitchainAmount reported by OnHit since the last Update, which adds it to m_hitCount
	/// and sets it back to zero.
	/// </summary>
	int m_hitsThisFrame = 0;

	int m_hitCount = 0;
	/// <summary>
	/// Damage taken since the chain began or the last award; once it exceeds hitchainResilaince the
	/// chain is cancelled.
	/// </summary>
	int m_hitsSustained = 0;
	Timer m_hitCountTimer = null;

	bool m_previousSpecialModifierInput = false;

	UIManager.SFXHandle m_shieldRechargingSFX;
	UIManager.SFXHandle m_shieldDepletedSFX;

	/// <summary>
	/// Null until second wind first fires; after that, the cooldown that must elapse before it can
	/// fire again.
	/// </summary>
	Timer m_secondWindTimer = null;

	PlayerCharacter m_reviveTarget = null;
	/// <summary>
	/// Fraction from 0 to 1 of the revive of m_reviveTarget; reaching 1 completes the revive.
	/// </summary>
	float m_reviveProgress = 0f;
	/// <summary>
	/// Time.time at which this player finished reviving each character, read by WasRecentlyRevived.
	/// </summary>
	Dictionary<BaseCharacter, float> m_recentlyRevivedCharacters = new Dictionary<BaseCharacter, float>();

	public PlayerController(PlayerCharacter playerCharacter, HUDPanel hudPanel)
	{
		Debug.Assert(playerCharacter != null);
		Debug.Assert(hudPanel != null);

		GameManager.Instance.event_OnEntityKilled += OnEntityKilled;

		m_playerCharacter = playerCharacter;
		m_playerCharacter.event_OnHit += OnHit;
		m_playerCharacter.event_OnDamageReceived += OnDamageReceived;
		m_playerCharacter.event_OnKilled += OnKilled;
		m_playerCharacter.event_OnNotEnoughAura += OnNotEnoughAura;
		m_playerCharacter.event_OnAbilityChange += SetupAbilitySliderUI;

		m_hudPanel = hudPanel;
		// Stored so PulseDamagedVignette can restore the vignette's color after fading its alpha.
		m_initialDamageVignetteColor = m_hudPanel.DamagedVignette.color;

		m_coroutineKeeper = CoroutineKeeper.Create();
		m_damageVignetteCoroutineKeeper = CoroutineKeeper.Create();

		// Sliders are snapped to 0 here, then OnInputDeviceChanged below snaps them to the value
		// for the current device.
		SetupAbilitySliderUI();
		foreach (var abilitySlider in m_hudPanel.AbilitySliders)
		{
			Debug.Assert(abilitySlider != null);
			abilitySlider.SetTargetValue(0f, immediate: true);
		}

		m_shieldRechargingSFX = UIManager.Instance.CreateSFXHandle(UIManager.Instance.UISounds.ShieldRechargeLoop);
		m_shieldDepletedSFX = UIManager.Instance.CreateSFXHandle(UIManager.Instance.UISounds.ShieldDepletedLoop);

		// Second wind needs the stat and an elapsed cooldown; it grants a truncated share of max
		// special, e.g. MaxSpecial 5 at 0.5 gives 2. The depleted sound plays on every depletion
		// while alive.
		m_playerCharacter.Stats.event_shieldDepeleted += delegate ()
		{
			if (!m_playerCharacter.IsDead)
			{
				if (m_playerCharacter.Stats.m_stats.hasSecondWind)
				{
					if (m_secondWindTimer == null || m_secondWindTimer.HasElapsed)
					{
						m_playerCharacter.SecondWind();

						m_secondWindTimer = new Timer(m_playerCharacter.Stats.m_stats.secondWindCooldownSeconds);

						int amountToAdd = (int)(m_playerCharacter.Stats.MaxSpecial * m_playerCharacter.Stats.m_stats.secondWindSpecialPercentage);
						AddSpecial(amountToAdd);
					}
				}

				UIManager.Instance.PlaySoundEffect(UIManager.Instance.UISounds.ShieldDepleted);
			}
		};

		m_playerCharacter.Stats.event_shieldRechargeBegin += delegate ()
		{
			if (!m_playerCharacter.IsDead)
				UIManager.Instance.PlaySoundEffect(UIManager.Instance.UISounds.ShieldRechargeBegin);
		};

		m_playerCharacter.Stats.event_shieldRechargeComplete += delegate ()
		{
			if (!m_playerCharacter.IsDead)
				UIManager.Instance.PlaySoundEffect(UIManager.Instance.UISounds.ShieldRechargeComplete);
		};

		ApplicationManager.Instance.PlayerInput.event_OnInputMethodChanged += OnInputDeviceChanged;
		OnInputDeviceChanged();
	}

	public void Update()
	{
		Debug.Assert(m_hudPanel != null);
		Debug.Assert(m_hudPanel.PlayerHealthBar != null);

		m_hudPanel.PlayerHealthBar.SetBarFullness(m_playerCharacter.Stats.HealthPercentage);

		m_hudPanel.PlayerShieldbar.SetBarFullness(m_playerCharacter.Stats.ShieldPercentage);
		// (int)(Time.time * 5) flips parity every 0.2 seconds, so a depleted shield bar blinks,
		// hidden half the time.
		m_hudPanel.PlayerShieldbar.gameObject.SetActive(!(m_playerCharacter.Stats.ShieldDepeleted && (int)(Time.time * 5) % 2 == 0));
		m_hudPanel.PlayerShieldbar.SetWidth(m_playerCharacter.Stats.m_stats.ShieldBarWidth);

		// The looping sounds follow shield state each frame and go quiet while the player is dead.
		m_shieldDepletedSFX.IsPlaying = m_playerCharacter.IsAlive && m_playerCharacter.Stats.ShieldDepeleted;
		m_shieldRechargingSFX.IsPlaying = m_playerCharacter.IsAlive && m_playerCharacter.Stats.ShieldRecharging;

		m_hudPanel.SpecialBar.SetTotalPips(m_playerCharacter.Stats.MaxSpecial);
		m_hudPanel.SpecialBar.SetFullPips(m_playerCharacter.Stats.CurrentSpecial);

#region Hitchain
		{
			if(m_hitCountTimer != null && m_hitCountTimer.HasElapsed)
			{
				CancelHitchain();
			}
		}
#endregion

		//Revive
		{
			// Clears both target and progress together so a stale fraction never carries over to
			// another target.
			System.Action CancelRevive = delegate()
			{
				m_reviveTarget = null;
				m_reviveProgress = 0f;
			};

			bool reviveThisFrame = false;
			// A fresh press picks the target; holding the button is what fills progress.
			bool isReviving = ApplicationManager.Instance.PlayerInput.Interact.WasPressed;
			bool isLongPressing = ApplicationManager.Instance.PlayerInput.Interact.IsPressed;
			foreach(var playerData in GameManager.Instance.GameData.Players)
			{
				PlayerCharacter otherPlayerCharacter = playerData.GetPlayerCharacter();
				if(otherPlayerCharacter == null || otherPlayerCharacter == m_playerCharacter)
					continue;

				otherPlayerCharacter.PlayerNameplate.TextWidget.text = playerData.DisplayName;
				otherPlayerCharacter.PlayerNameplate.gameObject.SetActive(GlobalSettings.ShowUI);

				otherPlayerCharacter.DeadPOI.Show = false;
				if(otherPlayerCharacter.IsDead && !WasRecentlyRevived(otherPlayerCharacter))
				{
					if(Vector3.Distance(otherPlayerCharacter.transform.position, m_playerCharacter.transform.position) <= ReviveDistance)
					{
						if(isReviving)
						{
							// Switching to a different fallen player restarts progress from zero.
							if(m_reviveTarget != otherPlayerCharacter)
								m_reviveProgress = 0f;

							m_reviveTarget = otherPlayerCharacter;
						}

						// Holding fills only the chosen target; another fallen player in range keeps
						// its indicator.
						if(m_reviveTarget == otherPlayerCharacter && isLongPressing)
						{
							otherPlayerCharacter.ReviveIndicator.gameObject.SetActive(false);
							// Each frame adds its share of the stat's revive time, e.g. 3 seconds
							// at 60 frames per second adds about 0.0056.
							m_reviveProgress += Time.deltaTime / m_playerCharacter.Stats.m_stats.TotalReviveTimeSeconds;
							reviveThisFrame = true;

							if(m_reviveProgress >= 1f)
							{
								ApplicationManager.Instance.Profile.IncrementStat(Stat.Database.Stat_Revives_Total);
								GameManager.Instance.RevivePlayer(m_reviveTarget);
								GameManager.Instance.GrantAwardFromClient(m_playerCharacter.Data, GameManager.Instance.GameplayDatabase.AwardDefinitionDatabase.ReviveAward);
								PlayFlavorMessage(GameManager.Instance.GameplayDatabase.CharacterMessages.RandomMessage_Revived, m_reviveTarget.PlayableCharacterDefinition);

								// Recorded so the next frames skip this character even while
								// IsDead still reports true.
								m_recentlyRevivedCharacters[m_reviveTarget] = Time.time;

								CancelRevive();
							}
						}
						else
						{
							otherPlayerCharacter.ReviveIndicator.gameObject.SetActive(true);
						}
					}
					else
					{
						otherPlayerCharacter.DeadPOI.Show = true;
						otherPlayerCharacter.ReviveIndicator.gameObject.SetActive(false);
					}
				}
				else
				{
					otherPlayerCharacter.ReviveIndicator.gameObject.SetActive(false);
				}
			}

			string hudMessage = "REVIVING...";
			// A target exists but was not filled this frame because it is out of range, released,
			// or recently revived. Holding still shows the distance message, and progress decays
			// until it reaches zero and the revive is dropped.
			if (m_reviveTarget != null && !reviveThisFrame)
			{
				if (ApplicationManager.Instance.PlayerInput.Interact.IsPressed)
				{
					hudMessage = "TOO FAR TO REVIVE";
				}
				else
				{
					hudMessage = string.Empty;
				}

				m_reviveProgress -= Time.deltaTime / TotalReviveLossTimeSeconds;
				if(m_reviveProgress <= 0f)
					CancelRevive();
			}

			// Drops a target that came back to life by other means, such as another player's
			// revive or a respawn.
			if(m_reviveTarget != null && m_reviveTarget.IsAlive)
			{
				CancelRevive();
			}

			// -1 means no target; other controllers match this ID against their own character's
			// view ID.
			m_playerCharacter.ReviveTargetPhotonViewID = (m_reviveTarget != null) ? m_reviveTarget.photonView.viewID : -1;
			m_playerCharacter.ReviveProgress = m_reviveProgress;
			m_hudPanel.ReviveWidget.gameObject.SetActive(m_reviveTarget != null);
			m_hudPanel.ReviveBar.SetBarFullness(m_reviveProgress);
			m_hudPanel.ReviveLabel.text = hudMessage;

			// While dead, the widget shows the highest progress any other character reports toward
			// this player, replacing the values set just above.
			if(m_playerCharacter.IsDead)
			{
				float reviveProgress = 0f;
				foreach(var playerData in GameManager.Instance.GameData.Players)
				{
					PlayerCharacter otherPlayerCharacter = playerData.GetPlayerCharacter();
					if(otherPlayerCharacter == null || otherPlayerCharacter == m_playerCharacter)
						continue;

					if(otherPlayerCharacter.ReviveTargetPhotonViewID == m_playerCharacter.photonView.viewID)
					{
						reviveProgress = Mathf.Max(otherPlayerCharacter.ReviveProgress, reviveProgress);
					}
				}

				m_hudPanel.ReviveWidget.gameObject.SetActive(reviveProgress > 0f);
				m_hudPanel.ReviveBar.SetBarFullness(reviveProgress);
				m_hudPanel.ReviveLabel.text = "BEING REVIVED...";
			}
		}

		//Keyboard-And-Mouse versus Gamepad UX Changes
		if(ApplicationManager.Instance.PlayerInput.IsUsingGamepad)
		{
			// On gamepad, ability sliders rise to 1 only while the modifier is held, and a sound
			// marks each press and release edge; with keyboard and mouse they stay where
			// OnInputDeviceChanged put them.
			bool isSpecialModifierInput = ApplicationManager.Instance.PlayerInput.SpecialModifier.IsPressed;
			if (isSpecialModifierInput != m_previousSpecialModifierInput)
			{
				if (isSpecialModifierInput)
				{
					UIManager.Instance.PlaySoundEffect(UIManager.Instance.UISounds.AuraActivated);
				}
				else
				{
					UIManager.Instance.PlaySoundEffect(UIManager.Instance.UISounds.AuraDeactivated);
				}

				foreach (var abilitySlider in m_hudPanel.AbilitySliders)
				{
					abilitySlider.SetTargetValue(isSpecialModifierInput ? 1f : 0f);
				}
			}

			m_previousSpecialModifierInput = isSpecialModifierInput;
		}

		// Shown at low health or whenever the shield is depleted.
		m_hudPanel.LowHealthVignette.gameObject.SetActive(m_playerCharacter.Stats.HealthPercentage <= LowHealthThreshold || m_playerCharacter.Stats.ShieldDepeleted);

		//Hitchain
		if(m_hitsThisFrame > 0)
		{
			m_hitCount += m_hitsThisFrame;
			
			int hitsPerAward = m_playerCharacter.Stats.m_stats.hitsPerSpecialAward;
			m_hudPanel.HitchainLabel.text = string.Format("x{0}", m_hitCount.ToString());
			// hitsPerSpecialAward must be positive. The ring shows progress toward the next award,
			// e.g. 13 hits with 10 per award fills 0.3.
			m_hudPanel.HitchainImage.fillAmount = ((m_hitCount % hitsPerAward) * 1.0f) / hitsPerAward * 1.0f;

			// An award fires when the running count reaches or passes a multiple, also in a frame
			// that adds several hits (for example 9 to 11).
			if(m_hitCount / hitsPerAward != (m_hitCount - m_hitsThisFrame) / hitsPerAward)
			{
				// Each award resets sustained damage, giving the chain its full resilience again.
				m_hitsSustained = 0;
				AddSpecial(m_playerCharacter.Stats.m_stats.specialPerAward);
			}

			m_hitsThisFrame = 0;
		}
	}

	/// <summary>
	/// Call before discarding the controller; the sound handles are set to null after release, so
	/// Update must not run afterwards.
	/// </summary>
	public void CleanUp()
	{
		m_playerCharacter.event_OnHit -= OnHit;
		m_playerCharacter.event_OnDamageReceived -= OnDamageReceived;
		m_playerCharacter.event_OnKilled -= OnKilled;
		m_playerCharacter.event_OnNotEnoughAura -= OnNotEnoughAura;
		m_playerCharacter.event_OnAbilityChange -= SetupAbilitySliderUI;

		m_coroutineKeeper.Release();
		m_damageVignetteCoroutineKeeper.Release();

		m_shieldDepletedSFX.Release();
		m_shieldDepletedSFX = null;

		m_shieldRechargingSFX.Release();
		m_shieldRechargingSFX = null;

		ApplicationManager.Instance.PlayerInput.event_OnInputMethodChanged -= OnInputDeviceChanged;
	}

	#region Callbacks
	void OnHit(BaseEntity victim, BaseEntity attacker, HitInfo hitInfo)
	{
		Debug.Assert(hitInfo != null);
		if(hitInfo.countTowardsHitchain)
		{
			// Hits in the same frame take the maximum, not the sum: amounts 1 and 3 add 3.
			m_hitsThisFrame = Mathf.Max(m_hitsThisFrame, hitInfo.hitchainAmount);
		}

		// The reset timer restarts on every hit, including hits that do not count toward the
		// chain.
		m_hitCountTimer = new Timer(HitchainResetSeconds);
	}

	void OnDamageReceived(BaseEntity victim, BaseEntity attacker, HitInfo hitInfo)
	{
		// Damage shrinks the progress of a revive this player is performing.
		m_reviveProgress *= DamagedWhileRevivedProgressMaintained;

		m_damageVignetteCoroutineKeeper.StopAllCoroutines();
		// Restarting the pulse makes each new hit begin again at full alpha.
		m_damageVignetteCoroutineKeeper.StartCoroutine(PulseDamagedVignette());

		m_hitsSustained += 1;
		if(m_hitsSustained > m_playerCharacter.Stats.m_stats.hitchainResilaince)
		{
			CancelHitchain();
		}
	}

	/// <summary>
	/// Fades the vignette's alpha from 0.5 to 0 over 0.3 seconds, then restores the stored color
	/// and hides it.
	/// </summary>
	IEnumerator PulseDamagedVignette()
	{
		m_hudPanel.DamagedVignette.gameObject.SetActive(true);
		Timer timer = new Timer(.3f);
		while(timer.HasElapsed == false)
		{
			Color color = m_initialDamageVignetteColor;
			color.a = Mathf.Lerp(.5f, 0f, timer.Progress01);
			m_hudPanel.DamagedVignette.color = color;
			yield return new WaitForEndOfFrame();
		}

		m_hudPanel.DamagedVignette.color = m_initialDamageVignetteColor;
		m_hudPanel.DamagedVignette.gameObject.SetActive(false);
	}

	void CancelHitchain()
	{
		m_hitCount = 0;
		m_hitsSustained = 0;
		m_hitCountTimer = null;
		
		m_hudPanel.HitchainImage.fillAmount = 0f;
		m_hudPanel.HitchainLabel.text = string.Empty;
	}

	/// <summary>
	/// The countdown runs on m_coroutineKeeper, which damage pulses never stop.
	/// </summary>
	void OnKilled(BaseEntity victim, BaseEntity attacker, HitInfo hitInfo)
	{
		m_coroutineKeeper.StartCoroutine(WaitAndRespawn_Coroutine(RespawnTimeSeconds));
	}

	IEnumerator WaitAndRespawn_Coroutine(float timeSeconds)
	{
		// The loop checks GameManager's LocalPlayer, not m_playerCharacter, and ends as soon as
		// that player is alive; the shown seconds are truncated, so 44.9 reads 44.
		while(timeSeconds > 0f)
		{
			if(GameManager.Instance.LocalPlayer.IsDead)
			{
				m_hudPanel.KOdMessaage.SetActive(true);
				m_hudPanel.RespawnCountdown.text = string.Format("RESPAWNING IN: {0}", ((int)timeSeconds).ToString());
			}
			else
			{
				break;
			}

			timeSeconds -= Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}

		// Reached both when time runs out and after an early break; Revive ignores a character
		// that is already alive.
		Revive(isRespawn: true);
	}

	/// <summary>
	/// Does nothing unless dead. A respawn goes to the first living player's position if any,
	/// otherwise to the last checkpoint's spawn point for this player index; a non-respawn revive
	/// keeps the current position.
	/// </summary>
	public void Revive(bool isRespawn)
	{
		if(m_playerCharacter.IsDead)
		{
			m_hudPanel.KOdMessaage.SetActive(false);

			Transform spawnPoint = m_playerCharacter.transform;
			if (isRespawn)
			{
				spawnPoint = GameManager.Instance.LevelData.GetPlayerSpawnPoint(GameManager.Instance.GameData.LastCheckpoint, m_playerCharacter.PlayerIndex);

				PlayerCharacter firstLivingPlayerCharacter = GameManager.Instance.GetFirstLivingPlayerCharacter();
				if (firstLivingPlayerCharacter != null)
				{
					spawnPoint = firstLivingPlayerCharacter.transform;
				}
			}
			m_playerCharacter.Respawn(spawnPoint);
		}
	}

	public void LevelUp(int numLevels)
	{
		m_playerCharacter.LevelUp();

		// Adds 999 to both special and health after the level-up.
		m_playerCharacter.Stats.AddSpecial(999);
		m_playerCharacter.Stats.AddHealth(999);
	}
	
	void OnNotEnoughAura()
	{
		GameManager.Instance.State.ShowBottomAlertMessage(UIManager.Instance.UIAlerts.NotEnoughSpecial);
	}

	void SetupAbilitySliderUI()
	{
		// Reads the first three equipped slots; an empty slot hides its HUD entry, and a filled
		// one shows its name and a full row of cost pips.
		for(int i = 0; i < 3; ++i)
		{
			AbilityData ability = m_playerCharacter.EquippedAbilities[i];
			m_hudPanel.Abilities[i].gameObject.SetActive(ability != null);

			if(ability != null)
			{
				AbilityUI abilityUI = m_hudPanel.Abilities[i];
				Debug.Assert(abilityUI != null);
				abilityUI.Title.text = ability.AbilityName;

				abilityUI.CostPips.SetTotalPips(ability.SpecialCost);
				abilityUI.CostPips.SetFullPips(ability.SpecialCost);
			}
		}
	}

	/// <summary>
	/// Example: revived at 10.0, this returns true at 11.5 and false from 12.0 on.
	/// </summary>
	bool WasRecentlyRevived(PlayerCharacter playerCharacter)
	{
		Debug.Assert(playerCharacter != null);

		float revivedTime;
		if (m_recentlyRevivedCharacters.TryGetValue(playerCharacter, out revivedTime))
		{
			return (Time.time - revivedTime) < RecentRevivalThresholdSeconds; 
		}

		// Default return value if there is no key, thus never revived
		return false;
	}

	void OnEntityKilled(BaseEntity victim, BaseEntity attacker, HitInfo hitInfo)
	{
		// Only kills made by this player update stats or show rewards; victims without a
		// definition are skipped.
		if(attacker != m_playerCharacter)
			return;

		if (victim == null)
			return;

		if (victim.Definition == null)
			return;

		Debug.Assert(victim != null);
		Debug.Assert(victim.Definition != null);

		ApplicationManager.Instance.Profile.IncrementStat(victim.Definition.Stat_Enemy_Kills);
		ApplicationManager.Instance.Profile.IncrementStat(Stat.Database.Stat_Enemy_Kills_Total);
		ApplicationManager.Instance.Profile.IncrementStat(m_playerCharacter.PlayableCharacterDefinition.Stat_Kills_Total);

		foreach(var killStats in hitInfo.KillStats)
		{
			ApplicationManager.Instance.Profile.IncrementStat(killStats);
		}

		if (victim.Definition.Award != null && GlobalSettings.ShowUI)
		{
			Text floatingText = Util.InstantiatePrefabAsChild<Text>(WorldUI.Instance.WorldSpaceMessagePrefab, WorldUI.Instance.EnemyBarTransform);
			Debug.Assert(floatingText != null);
			// The floating text shows team and personal experience added together, e.g. 20 and 5
			// give +25XP.
			floatingText.text = string.Format("+{0}XP", victim.Definition.Award.TeamExperience + victim.Definition.Award.Experience);
			floatingText.transform.position = victim.transform.position;

			GrimmCharacter grimmCharacter = victim as GrimmCharacter;
			// Grimm victims show the text at their health bar instead of their position.
			if (grimmCharacter != null)
				floatingText.transform.position = grimmCharacter.HealthBarTransform.position;
		}

		// Random.value falls in [0, 1], so a chance of 0.2 grants the bonus on roughly one kill in
		// five.
		if (m_playerCharacter.Stats.m_stats.bonusSpecialOnKillChance > 0f && UnityEngine.Random.value < m_playerCharacter.Stats.m_stats.bonusSpecialOnKillChance)
		{
			AddSpecial(m_playerCharacter.Stats.m_stats.specialPerAward);
		}

		// Records a kill made while this player's shield was depleted.
		if(m_playerCharacter.Stats.ShieldDepeleted)
		{
			ApplicationManager.Instance.Profile.IncrementStat(m_playerCharacter.PlayableCharacterDefinition.Stat_Kills_ShieldDepleted);
		}
	}

	/// <summary>
	/// Every gain of special goes through here so it always plays the gain sound.
	/// </summary>
	void AddSpecial(int amount)
	{
		UIManager.Instance.PlaySoundEffect(UIManager.Instance.UISounds.AuraGained);
		m_playerCharacter.Stats.AddSpecial(amount);
	}

	void OnInputDeviceChanged()
	{
		foreach (var abilitySlider in m_hudPanel.AbilitySliders)
		{
			// Keyboard and mouse snap sliders to 1; gamepad snaps them to 0 until the modifier is
			// held in Update.
			abilitySlider.SetTargetValue(ApplicationManager.Instance.PlayerInput.IsUsingKeyboardAndMouse ? 1f : 0f, immediate: true);
		}
	}
	#endregion // Callbacks

	public void PlayFlavorMessage(RandomCharacterMessage randomCharacterMessage, PlayableCharacterDefinition characterFilter = null)
	{
		Debug.Assert(randomCharacterMessage != null);

		// With no filter, messages are chosen for this player's own character; nothing is shown if
		// no character or message is found.
		if (characterFilter == null)
		{
			characterFilter = m_playerCharacter.PlayableCharacterDefinition;
		}

		if (characterFilter != null)
		{
			CharacterMessageDefinition selectedMessage = RandomCharacterMessage.GetRandomCharacterMessage(randomCharacterMessage, characterFilter);
			if (selectedMessage != null)
			{
				bool waitForCurrentMessage = false;
				bool showWorldSpaceUI = true;
				// Shown at once without waiting for a current message, also in world space.
				GameManager.Instance.ShowLocalCharacterMessage(selectedMessage, waitForCurrentMessage, showWorldSpaceUI);
			}
		}
	}
}
