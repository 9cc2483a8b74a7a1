/*
 * Drives the character upgrade overlay. The constructor builds one node widget per upgrade of the
 * character definition. Update runs each frame: it lazily finds the player's data, toggles the
 * overlay and refreshes the HUD experience and level labels. While the overlay is open, it also
 * restores focus, recolors every node and shows details or challenge progress for the selected
 * node. The ownership, preclusion, dependency, challenge and cost checks all read the cached
 * player data, so they are only reached after that data has been found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Roost;
using UnityEngine;
using UnityEngine.EventSystems;
using Debug = Roost.Debug;

public class MicroprogressionController
{
    private readonly PlayerCharacter m_playerCharacter;
    private readonly HUDPanel m_hudPanel;

    private PlayerData m_playerData;
    private PlayableCharacterDefinition m_playableCharacterDefinition;
    private bool m_showPanel;
    private MicroprogressionOverlay m_panel;
    private bool m_newSkills;
    /// <summary>
    /// Number of node slots per row in a column's NodeTransforms; a slot's index is Y times this
    /// plus X.
    /// </summary>
    private int kColumnWidth = 5;
    /// <summary>
    /// Every node built by the constructor, in upgrade order; the first entry is the fallback focus
    /// when nothing has been selected yet.
    /// </summary>
    private List<MicroprogressionNode> m_allNodes = new List<MicroprogressionNode>();
    /// <summary>
    /// Node last seen selected while the overlay was open, used to restore focus after the
    /// selection is cleared, for example on opening.
    /// </summary>
    private MicroprogressionNode m_lastSelectedNode;

    public MicroprogressionController(HUDPanel hudPanel, PlayerCharacter playerCharacter)
    {
        Debug.Assert(hudPanel != null);
        Debug.Assert(playerCharacter != null);
        m_hudPanel = hudPanel;
        m_playerCharacter = playerCharacter;

        m_playableCharacterDefinition = m_playerCharacter.PlayableCharacterDefinition;
        Debug.Assert(m_playableCharacterDefinition != null);

        m_panel = UIManager.Instance.CreateWidget<MicroprogressionOverlay>(UIManager.Instance.PanelPrefabs.MicroprogressionOverlay, UIManager.Instance.MicroprogressionPanelTransform);
        Debug.Assert(m_panel != null);
        m_panel.SetVisibility(false);

        foreach (CharacterUpgrade characterUpgrade in m_playableCharacterDefinition.CharacterUpgrades)
        {
            Debug.Assert(characterUpgrade != null);
            MicroprogressionColumn column = m_panel.Columns[characterUpgrade.Column];

            // Maps the upgrade's grid cell to a slot, e.g. X 2 and Y 1 give index 1*5+2 = 7 in
            // that column.
            Transform targetTransform = column.NodeTransforms[characterUpgrade.Y * kColumnWidth + characterUpgrade.X];
            Debug.Assert(targetTransform != null);
            MicroprogressionNode node = UIManager.Instance.CreateWidget<MicroprogressionNode>(UIManager.Instance.PanelPrefabs.MicroprogressionNode, targetTransform);
            // The node is given OnSelectionChange as its callback.
            node.Initialize(characterUpgrade, m_playableCharacterDefinition, OnSelectionChange);
            m_allNodes.Add(node);
        }

        // Headers are matched to columns by index, so the panel needs at least as many columns as
        // the definition has headers.
        for (int i = 0; i < m_playableCharacterDefinition.MicroprogressionPanelHeaders.Length; i++)
        {
            m_panel.Columns[i].Title.text = m_playableCharacterDefinition.MicroprogressionPanelHeaders[i];
        }
    }

    public bool AllowPlayerControl
    {
        get { return !m_showPanel; }
    }

    public void Update()
    {
        // Player data may not exist when the controller is built, so it is looked up each frame
        // until found; on the first successful lookup the new-skills badge is raised if unspent
        // skill points remain.
        if (m_playerData == null)
        {
            m_playerData = GameManager.Instance.GameData.GetPlayerData(m_playerCharacter);

            if (m_playerData != null)
            {
                m_newSkills = m_playerData.Transient.SkillPoints > 0;
            }
        }

        // Opening needs the menu button, a closed overlay and a game state that allows control;
        // the else-if keeps the same press from closing the overlay in the frame it opened.
        if (ApplicationManager.Instance.PlayerInput.ProgressionMenu.WasPressed && !m_showPanel && GameManager.Instance.State.AllowPlayerControl())
        {
            TogglePanelOpen();
            // Clearing the selection makes the open-overlay block below focus the last or first
            // node.
            EventSystem.current.SetSelectedGameObject(null);
        }
        else if (m_showPanel)
        {
            if (ApplicationManager.Instance.PlayerInput.MenuClose.WasPressed || ApplicationManager.Instance.PlayerInput.ProgressionMenu.WasPressed)
            {
                TogglePanelOpen();
            }
        }

        if (m_playerData != null)
        {
            m_hudPanel.NewSkillsAvailable.SetActive(m_newSkills);

            ProgressionCurve progressionCurve = GameManager.Instance.GameplayDatabase.DefaultProgressionCurve;
            Debug.Assert(progressionCurve);

            int currentLevelValue;
            int nextLevelValue;
            float progress = progressionCurve.GetProgress(m_playerData.Transient.Experience, out currentLevelValue, out nextLevelValue);
            // GetLevel is zero-based here, so one is added for display; e.g. a returned 0 shows
            // LEVEL 1.
            int playerLevel = progressionCurve.GetLevel(m_playerData.Transient.Experience) + 1;
            // At the maximum level the experience text is cleared and the bar hidden instead of
            // filled.
            if (playerLevel != progressionCurve.MaxLevel)
            {
                m_hudPanel.ExperienceLabel.text = string.Format("EXPERIENCE ({0}/{1})", currentLevelValue, nextLevelValue);
                m_hudPanel.ExperienceBar.SetBarFullness(progress);
            }
            else
            {
                m_hudPanel.ExperienceLabel.text = string.Empty;
                m_hudPanel.ExperienceBar.gameObject.SetActive(false);
            }

            m_hudPanel.LevelLabel.text = string.Format("LEVEL {0}", playerLevel);

            if (m_showPanel)
            {
                // If nothing is focused, focus goes back to the last selected node, or to the
                // first node when none was selected; with no nodes at all nothing is focused.
                if (EventSystem.current.currentSelectedGameObject == null)
                {
                    if (m_lastSelectedNode == null)
                    {
                        m_lastSelectedNode = m_allNodes.FirstOrDefault();
                    }

                    if (m_lastSelectedNode != null)
                    {
                        EventSystem.current.SetSelectedGameObject(m_lastSelectedNode.gameObject);
                    }
                }

                m_newSkills = false;
                m_panel.CharacterNameLabel.text = m_playableCharacterDefinition.FullName.ToUpper();
                m_panel.CharacterLevelLabel.text = string.Format("LEVEL: {0}", playerLevel.ToString());
                m_panel.SkillPointLabel.text = string.Format("POINTS: {0}", m_playerData.Transient.SkillPoints.ToString());

                UpdateNodeStates();

                MicroprogressionNode selectedNode = GetSelectedNode();

                if (selectedNode != null)
                {
                    CharacterUpgrade characterUpgrade = selectedNode.Upgrade;
                    Debug.Assert(characterUpgrade != null);
                    MicroprogressionColumn column = m_panel.Columns[selectedNode.Upgrade.Column];
                    Debug.Assert(column != null);

                    // Affordability only decides whether the acquire prompt appears; node coloring
                    // in UpdateNodeStates ignores cost.
                    bool isPlayerEligibleForUpgrade = IsPlayerEligibleForUpgrade(characterUpgrade);
                    bool doesPlayerMeetChallengeRequirements = DoesPlayerMeetChallengeRequirements(characterUpgrade);

                    // Skill details and challenge info are mutually exclusive, and both sit at the
                    // selected column's footer.
                    m_panel.SkillInfo.gameObject.SetActive(doesPlayerMeetChallengeRequirements);
                    m_panel.SkillInfo.position = column.FooterTransform.position;
                    m_panel.SkillNameLabel.text = characterUpgrade.Name;
                    m_panel.SkillDescriptionLabel.text = characterUpgrade.Description;
                    m_panel.SkillCostLabel.text = string.Format("COST: {0}", characterUpgrade.SkillPointCost.ToString());
                    m_panel.AcquireSkill.SetActive(isPlayerEligibleForUpgrade);

                    m_panel.ChallengeInfoWidgets.gameObject.SetActive(!doesPlayerMeetChallengeRequirements);
                    m_panel.ChallengeInfoWidgets.position = column.FooterTransform.position;

                    if (!doesPlayerMeetChallengeRequirements)
                    {
                        // Not meeting the challenge requirements means this lookup found an
                        // achievement, so the result is not null here.
                        Achievement firstUnaccomplishedAchievement = GetFirstUnaccomplishedAchievement(characterUpgrade);
                        m_panel.ChallengeTitle.text = firstUnaccomplishedAchievement.Name;
                        m_panel.ChallengeDescription.text = firstUnaccomplishedAchievement.Description;
                        int playerStat = ApplicationManager.Instance.Profile.GetStat(firstUnaccomplishedAchievement.RequiredStatType);
                        // Floats avoid integer division; e.g. 3 of 12 gives 25, shown as 25% by
                        // the ##0 format.
                        float percent = ((playerStat * 1.0f) / (firstUnaccomplishedAchievement.RequiredStatQuantity * 1.0f)) * 100.0f;
                        m_panel.ChallengeProgress.text = string.Format("PROGRESS: {0}/{1} ({2:##0}%)", playerStat, firstUnaccomplishedAchievement.RequiredStatQuantity, percent);
                    }

                    // Eligibility is checked again at confirm time, so a press on an owned,
                    // unaffordable or locked upgrade does nothing.
                    if (ApplicationManager.Instance.PlayerInput.MenuConfirm.WasPressed && IsPlayerEligibleForUpgrade(characterUpgrade))
                    {
                        UIManager.Instance.PlaySoundEffect(UIManager.Instance.UISounds.UpgradeAcquired);
                        GameManager.Instance.AcquireCharacterUpgrade(m_playerData, characterUpgrade);
                    }

                    // Remembered only while a node is actually selected, so focus lost to another
                    // object leaves the previous node to restore.
                    m_lastSelectedNode = selectedNode;
                }
            }
        }
    }

    /// <summary>
    /// Any level-up raises the new-skills badge that Update shows on the HUD.
    /// </summary>
    public void LevelUp(int numLevels)
    {
        m_newSkills = true;
    }

    /// <summary>
    /// Destroys the overlay; TogglePanelOpen uses m_panel, so the controller must not be updated
    /// afterwards.
    /// </summary>
    public void CleanUp()
    {
        UnityEngine.Object.Destroy(m_panel.gameObject);
        m_panel = null;
    }

    private void UpdateNodeStates()
    {
        MicroprogressionNode selectedNode = GetSelectedNode();

        foreach (MicroprogressionNode node in m_allNodes)
        {
            Debug.Assert(node != null);
            Debug.Assert(node.Upgrade != null);
            MicroprogressionNode.NodeState state = MicroprogressionNode.NodeState.Unavailable;
            bool isNodeSelected = node == selectedNode;

            // Checks run in priority order: owned, then precluded, challenge-locked,
            // dependency-locked, else available. Every state but Unavailable has an _On variant
            // for the selected node and _Off otherwise.
            if (DoesPlayerOwnUpgrade(node.Upgrade))
            {
                state = isNodeSelected ? MicroprogressionNode.NodeState.Equipped_On : MicroprogressionNode.NodeState.Equipped_Off;
            }
            else if (!DoesPlayerMeetPreclusionRequirements(node.Upgrade))
            {
                state = MicroprogressionNode.NodeState.Unavailable;
            }
            else if (!DoesPlayerMeetChallengeRequirements(node.Upgrade))
            {
                state = isNodeSelected ? MicroprogressionNode.NodeState.ChallengeLocked_On : MicroprogressionNode.NodeState.ChallengeLocked_Off;
            }
            else if (!DoesPlayerMeetDependencyRequirements(node.Upgrade))
            {
                state = isNodeSelected ? MicroprogressionNode.NodeState.Locked_On : MicroprogressionNode.NodeState.Locked_Off;
            }
            else
            {
                state = isNodeSelected ? MicroprogressionNode.NodeState.Available_On : MicroprogressionNode.NodeState.Available_Off;
            }

            node.SetNodeState(state);
        }
    }

    /// <summary>
    /// All five checks must pass: dependencies, no preclusions, challenges, enough points and not
    /// already owned.
    /// </summary>
    private bool IsPlayerEligibleForUpgrade(CharacterUpgrade characterUpgrade)
    {
        return DoesPlayerMeetDependencyRequirements(characterUpgrade) && DoesPlayerMeetPreclusionRequirements(characterUpgrade) && DoesPlayerMeetChallengeRequirements(characterUpgrade) && CanPlayerAffordUpgrade(characterUpgrade) && !DoesPlayerOwnUpgrade(characterUpgrade);
    }

    private bool DoesPlayerMeetPreclusionRequirements(CharacterUpgrade characterUpgrade)
    {
        // Owning any single upgrade in the preclusion list makes this one unavailable.
        return !characterUpgrade.Preclusions.Any(preclusion => DoesPlayerOwnUpgrade(preclusion));
    }

    private bool DoesPlayerMeetDependencyRequirements(CharacterUpgrade characterUpgrade)
    {
        // An upgrade with no dependencies always passes; otherwise owning at least one of them
        // suffices, not all of them.
        return (characterUpgrade.Dependencies.Count() == 0) || characterUpgrade.Dependencies.Any(dependency => DoesPlayerOwnUpgrade(dependency));
    }

    private Achievement GetFirstUnaccomplishedAchievement(CharacterUpgrade characterUpgrade)
    {
        Debug.Assert(characterUpgrade != null);
        // Null entries in the requirement list are skipped; the result is null when every
        // remaining achievement is unlocked or the list is empty.
        return characterUpgrade.Requirements.FirstOrDefault(requiredAchievement => requiredAchievement != null && !ApplicationManager.Instance.Profile.DidPlayerUnlockAchievement(requiredAchievement));
    }

    private bool DoesPlayerMeetChallengeRequirements(CharacterUpgrade characterUpgrade)
    {
        Debug.Assert(characterUpgrade != null);
        return GetFirstUnaccomplishedAchievement(characterUpgrade) == null || GlobalSettings.UnlockAllAbilities;
    }

    private bool CanPlayerAffordUpgrade(CharacterUpgrade characterUpgrade)
    {
        return m_playerData.Transient.SkillPoints >= characterUpgrade.SkillPointCost;
    }

    private bool DoesPlayerOwnUpgrade(CharacterUpgrade characterUpgrade)
    {
        return m_playerData.Transient.PurchasedCharacterUpgrades.Contains(characterUpgrade.ID);
    }

    private void TogglePanelOpen()
    {
        // The HUD and overlay are always shown opposite each other, and the music switches to the
        // UI snapshot while the overlay is open.
        m_showPanel = !m_showPanel;
        m_hudPanel.SetVisibility(!m_showPanel);
        m_panel.SetVisibility(m_showPanel);
        UIManager.Instance.PlaySoundEffect(m_showPanel ? UIManager.Instance.UISounds.MenuOpened : UIManager.Instance.UISounds.MenuClosed);

        if (m_showPanel)
        {
            MusicManager.Instance.TransitionToInGameUISnapshot();
        }
        else
        {
            MusicManager.Instance.TransitionToNormalSnapshot();
        }
    }

    private MicroprogressionNode GetSelectedNode()
    {
        MicroprogressionNode selectedNode = null;

        // Returns null when there is no event system, no focused object, or the focused object is
        // not a node.
        if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != null)
        {
            selectedNode = EventSystem.current.currentSelectedGameObject.GetComponent<MicroprogressionNode>();
        }

        return selectedNode;
    }

    private void OnSelectionChange()
    {
        MicroprogressionNode selectedNode = GetSelectedNode();
        Debug.Assert(selectedNode != null);

        // Only the selected upgrade's column shows its border bars and title bar; every other
        // column's are hidden.
        for (int i = 0; i < m_panel.Columns.Length; i++)
        {
            foreach (GameObject borderBar in m_panel.Columns[i].BorderBars)
            {
                borderBar.SetActive(selectedNode.Upgrade.Column == i);
            }

            m_panel.Columns[i].TitleBar.SetActive(selectedNode.Upgrade.Column == i);
        }
    }
}
