/*
 * Runs the main in-game state. Initialize builds the HUD panel and the progression, player,
 * minimap and in-game menu controllers, then starts a coroutine that attaches the player camera
 * once the local player's data is loaded. Each Update ticks those controllers, copies the shared
 * GameData onto the HUD, follows the networked cutscene view ID by moving the camera onto the
 * cutscene's PhotonView and back, and sets the cursor lock. Character messages are queued and
 * shown one at a time by a coroutine on their own keeper, while awards are queued and drained into
 * free HUD slots during the UI refresh. OnEndState tears all of this down, so it relies on
 * Initialize having run first.
 */
using Roost;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Debug = Roost.Debug;

public class GameState_Main : GameState
{
    //------------------------------------------------------
    //Members
    //------------------------------------------------------
    #region members

    const float kChatRemainSeconds = 10.0f;

    PlayerController m_playerController = null;
    MinimapController m_minimapController = null;
    MicroprogressionController m_microprogressionController = null;
    PanelController m_inGameMenuController = null;
    HUDPanel m_hudPanel = null;

    TitleMessage m_currentTitleMessage = null;
    Text m_currentTopAlertMessage = null;
    Text m_currentBottomAlertMessage = null;
    /// <summary>
    /// A keeper separate from m_coroutineKeeper, so an interrupting message can call
    /// StopAllCoroutines without also stopping the camera setup coroutine.
    /// </summary>
    CoroutineKeeper m_characterMessageCoroutineKeeper = null;
    CharacterMessage m_currentCharacterMessage = null;
    /// <summary>
    /// Messages waiting to be shown, in arrival order. The message on screen has already been
    /// dequeued, so it is not in this queue.
    /// </summary>
    Queue<CharacterMessageDefinition> m_characterMessageQueue = new Queue<CharacterMessageDefinition>();
    Text m_currentCharacterMessageSubitle = null;
    UIManager.SFXHandle m_currentCharacterMessageSFX = null;
    /// <summary>
    /// Non-null exactly while a cutscene is active; InCutscene is derived from it.
    /// </summary>
    PhotonView m_cutscenePhotonView = null;
    /// <summary>
    /// The camera's parent and local pose from before the cutscene, saved when one starts and put
    /// back by CancelCutscene.
    /// </summary>
    Transform m_cachedCameraTransform = null;
    Vector3 m_cachedCameraLocalPosition = Vector3.zero;
    Quaternion m_cachedCameraLocalRotation = Quaternion.identity;

    /// <summary>
    /// Awards waiting for a free HUD award slot; UpdateUI drains as many as there are empty slots.
    /// </summary>
    Queue<AwardDefinition> m_awardFeedQueue = new Queue<AwardDefinition>();

    /// <summary>
    /// Null until the chat first closes or first receives text. While it is null or elapsed, and
    /// chat input is closed, the chat box is hidden.
    /// </summary>
    Timer m_chatTimer = null;
    /// <summary>
    /// True while the chat input field is open. It blocks player control and keeps the chat box
    /// visible.
    /// </summary>
    bool m_chatting = false;

    bool m_cursorLock = true;

    #endregion

    //------------------------------------------------------
    //Public methods
    //------------------------------------------------------
    #region public methods

    public override bool AllowPlayerControl()
    {
        // Every condition must hold. The controller fields are assigned in Initialize, so this is
        // only meaningful after it has run.
        Debug.Assert(m_microprogressionController != null);
        return m_cursorLock &&
               m_microprogressionController.AllowPlayerControl &&
               !InCutscene &&
               !m_chatting &&
               m_inGameMenuController.AllowPlayerControl;
    }
    
    public override bool AllowEntityControl()
    {
        // Entities keep acting except during a cutscene.
        return !InCutscene;
    }

    public bool InCutscene
    {
        get
        {
            return m_cutscenePhotonView != null;
        }
    }

    public override void Initialize(GameState previousGameState)
    {
        // The controllers below are bound to the local player, so one must already exist when this
        // state starts.
        Debug.Assert(GameManager.Instance.LocalPlayer != null);
        
        base.Initialize(previousGameState);

        // The HUD panel is created first because each controller below takes it, or its minimap,
        // as an argument.
        m_hudPanel = UIManager.Instance.CreatePanel<HUDPanel>(UIManager.Instance.PanelPrefabs.HUDPanel);
        Debug.Assert(m_hudPanel != null);

        m_microprogressionController = new MicroprogressionController(m_hudPanel, GameManager.Instance.LocalPlayer);

        m_playerController = new PlayerController(GameManager.Instance.LocalPlayer, m_hudPanel);

        m_minimapController = new MinimapController(m_hudPanel.Minimap);

        // Passes three callbacks: one reports this state's AllowPlayerControl, one hides the HUD
        // and one shows it again. The menu controller decides when they run.
        m_inGameMenuController = new InGameMenuPanelController(UIManager.Instance.CreatePanel<InGameMenuPanel>(UIManager.Instance.PanelPrefabs.InGameMenuPanel),
            () =>
            {
                return this.AllowPlayerControl();
            },
            () =>
            {
                m_hudPanel.Hide();
            },
            () =>
            {
                m_hudPanel.Show();
            });
        m_inGameMenuController.Initialize();

        // The camera cannot be placed yet, because the player's data may still be loading, so a
        // coroutine waits for it.
        m_coroutineKeeper.StartCoroutine(this.SetupPlayerCamera());
        
        m_characterMessageCoroutineKeeper = CoroutineKeeper.Create();
    }

    IEnumerator SetupPlayerCamera()
    {
        PlayerCharacter localPlayer = GameManager.Instance.LocalPlayer;
        Debug.Assert(null != localPlayer);

        // Two separate waits are needed because Data must be non-null before LoadedAndReady can be
        // read. Each check repeats once per frame.
        while( localPlayer.Data == null )
        {
            yield return new WaitForEndOfFrame();
        }

        while( localPlayer.Data.LoadedAndReady == false )
        {
            yield return new WaitForEndOfFrame();
        }

        // The camera is parented under the level's main camera transform, then told to follow the
        // player's root bone.
        Transform parent = GameManager.Instance.LevelData.GetCameraMain();
        UnityEngine.Debug.Log(string.Format("GameState_Main.Initialize() setting PlayerCamera.transform.parent to '{0}' ('{1}')",
                                parent.name,
                                parent.transform.root.name));

        GameManager.Instance.PlayerCamera.transform.SetParent(parent);
        GameManager.Instance.PlayerCamera.SetFollowTarget(localPlayer.HardPoints.rootBone);
        GameManager.Instance.PlayerCamera.DepthOfField.enabled = false;

        yield break;
    }

    public override void Update()
    {
        Debug.Assert(m_hudPanel != null);
        Debug.Assert(m_playerController != null);

        // The controllers update before UpdateUI, so the HUD shows this frame's state.
        m_microprogressionController.Update();
        m_playerController.Update();
        m_minimapController.Update();
        m_inGameMenuController.Update();

        UpdateUI();

        //cutscene
        int cutsceneViewID = GameManager.Instance.GameData.CutsceneTransformViewID;
        // A negative view ID means no cutscene. The branch runs when a cutscene starts, or when
        // the active view no longer matches the ID, which covers both switching and leaving. If
        // Find returns null, the field stays null and the lookup repeats next frame while the ID
        // stays non-negative.
        if ((m_cutscenePhotonView == null && cutsceneViewID > -1) ||
            (m_cutscenePhotonView != null && m_cutscenePhotonView.viewID != cutsceneViewID))
        {
            // The previous cutscene is cancelled first, so the camera returns to its cached pose
            // before a new pose is cached. Otherwise the cache would record the old cutscene's
            // transform.
            if( this.InCutscene == true )
            {
                CancelCutscene();
            }

            m_cutscenePhotonView = PhotonView.Find(cutsceneViewID);
            if (m_cutscenePhotonView != null)
            {
                RWBYCamera camera = GameManager.Instance.PlayerCamera;
                Debug.Assert(camera != null);
                // The camera's parent and pose are saved before reparenting, so CancelCutscene can
                // restore them exactly.
                m_cachedCameraTransform = camera.transform.parent;
                m_cachedCameraLocalPosition = camera.transform.localPosition;
                m_cachedCameraLocalRotation = camera.transform.localRotation;
                // The HUD is hidden and the camera component disabled, so the camera stops
                // following the player. It is then pinned to the cutscene transform's origin with
                // no local rotation.
                m_hudPanel.gameObject.SetActive(false);
                camera.enabled = false;
                camera.transform.SetParent(m_cutscenePhotonView.transform);

                camera.transform.localPosition = Vector3.zero;
                camera.transform.localRotation = Quaternion.identity;
            }
        }
        else if (m_cutscenePhotonView != null && cutsceneViewID < 0)
        {
            CancelCutscene();
        }

        Compiler.Unused(m_cursorLock);
        // This is the cursor-lock condition: the cursor is locked and hidden
        // only for keyboard and mouse while the progress and menu controllers allow control.
        // Cutscenes and chat do not unlock it here, unlike AllowPlayerControl.
        bool lockCursor = ApplicationManager.Instance.PlayerInput.IsUsingKeyboardAndMouse &&
                          m_microprogressionController.AllowPlayerControl &&
                          m_inGameMenuController.AllowPlayerControl &&
                          m_cursorLock;
        // The cursor is locked exactly when it is hidden.
        Cursor.lockState = lockCursor ? CursorLockMode.Locked : CursorLockMode.None;
        Cursor.visible = lockCursor == false;
    }

    public override void ShowTitleMessage(string title, string subtitle)
    {
        // Only one title message exists at a time. A new call destroys the previous widget before
        // creating its replacement.
        Debug.Assert(UIManager.Instance.PanelPrefabs.TitleMessage != null);
        Debug.Assert(m_hudPanel != null);
        Debug.Assert(m_hudPanel.TitleMessageTransform != null);

        if (m_currentTitleMessage != null)
        {
            Object.Destroy(m_currentTitleMessage.gameObject);
            m_currentTitleMessage = null;
        }

        m_currentTitleMessage = UIManager.Instance.CreateWidget<TitleMessage>(UIManager.Instance.PanelPrefabs.TitleMessage, m_hudPanel.TitleMessageTransform);
        Debug.Assert(m_currentTitleMessage != null);
        m_currentTitleMessage.Title.text = title;
        m_currentTitleMessage.Subtitle.text = subtitle;
    }

    public override void PlaySoundEffect(SoundEffect soundEffect)
    {
        // A null sound effect is ignored.
        if (soundEffect != null)
        {
            UIManager.Instance.PlaySoundEffect(soundEffect);
        }
    }

    public override void ShowCharacterMessage(CharacterMessageDefinition charcterMessageDefinition,
                                              bool interrupt,
                                              bool optional)
    {
        // An optional message is dropped when any message is on screen; queued messages alone do
        // not block it.
        Debug.Assert(UIManager.Instance.PanelPrefabs.CharacterMessage != null);
        Debug.Assert(m_hudPanel != null);
        Debug.Assert(m_hudPanel.CharacterMessageTransform != null);

        if( optional && m_currentCharacterMessage != null )
        {
            return;
        }

        // The new message is queued before the interrupt check. Trimming the queue down to one
        // item therefore leaves only this message. Example: showing X, queue [A,B], interrupt C
        // gives [A,B,C], then X is destroyed, A and B are dropped, and C is left.
        m_characterMessageQueue.Enqueue(charcterMessageDefinition);
        if (interrupt)
        {
            this.CancelCharacterMessage();
            while (m_characterMessageQueue.Count > 1)
            {
                m_characterMessageQueue.Dequeue();
            }
            // This stops the old display coroutine, so its pending wait cannot later cancel the
            // new message or dequeue the next one.
            m_characterMessageCoroutineKeeper.StopAllCoroutines();
        }

        // Without an interrupt, a message that arrives while another is showing just waits in the
        // queue; the running coroutine picks it up when the current message ends.
        if (m_currentCharacterMessage == null)
        {
            m_characterMessageCoroutineKeeper.StartCoroutine(this.DisplayCharacterMessage());
        }
    }

    IEnumerator DisplayCharacterMessage()
    {
        // Callers always enqueue, or check Any, before starting this coroutine, so the queue is
        // non-empty here.
        CharacterMessageDefinition charcterMessageDefinition = m_characterMessageQueue.Dequeue();
        Debug.Assert(charcterMessageDefinition != null);

        m_currentCharacterMessage = UIManager.Instance.CreateWidget<CharacterMessage>(UIManager.Instance.PanelPrefabs.CharacterMessage,
                                                                                      m_hudPanel.CharacterMessageTransform);
        Debug.Assert(m_currentCharacterMessage != null);
        Debug.Assert(m_currentCharacterMessage.Image != null);
        m_currentCharacterMessage.Image.sprite = charcterMessageDefinition.Thumbnail;

        // The subtitle widget is created only when the profile's subtitle setting is on, so it may
        // stay null.
        if (ApplicationManager.Instance.Profile.Settings.Subtitles)
        {
            m_currentCharacterMessageSubitle = UIManager.Instance.CreateWidget<Text>(UIManager.Instance.PanelPrefabs.SubtitleMessage,
                                                                                     m_hudPanel.SubtitleMessageTransform);
            m_currentCharacterMessageSubitle.text = charcterMessageDefinition.Message;
        }

        if (charcterMessageDefinition.Clip != null)
        {
            // A sound handle exists only for messages with a clip. CancelCharacterMessage releases
            // it.
            m_currentCharacterMessageSFX = UIManager.Instance.CreateSFXHandle(charcterMessageDefinition);
            m_currentCharacterMessageSFX.Play();
        }

        // The display time comes from the clip's length, or from the default when there is no
        // clip. A positive override always wins. Example: with a 3.2 s clip and an override of 5,
        // the message shows for 5 s; with no clip and an override of 0, it shows for
        // DefaultLengthSeconds.
        float displayLength = m_currentCharacterMessageSFX != null ? m_currentCharacterMessageSFX.LengthSeconds : SoundEffect.DefaultLengthSeconds;
        if (charcterMessageDefinition.OverrideDisplayTimeSeconds > 0.0f)
        {
            displayLength = charcterMessageDefinition.OverrideDisplayTimeSeconds;
        }
        yield return new WaitForSeconds(displayLength);

        // The finished message is torn down first, so m_currentCharacterMessage is null before the
        // next one starts. The next message is chained within the same frame.
        CancelCharacterMessage();

        //If the queue isn't empty, start to go through it
        if( m_characterMessageQueue.Any() )
        {
            m_characterMessageCoroutineKeeper.StartCoroutine(this.DisplayCharacterMessage());
        }

        yield break;
    }

    void CancelCharacterMessage()
    {
        // Each part is null-checked, so this can run when nothing is showing, as interrupts and
        // OnEndState do. It does not stop the display coroutine.
        if (m_currentCharacterMessage != null)
        {
            Object.Destroy(m_currentCharacterMessage.gameObject);
            m_currentCharacterMessage = null;
        }

        if (m_currentCharacterMessageSubitle != null)
        {
            Object.Destroy(m_currentCharacterMessageSubitle.gameObject);
            m_currentCharacterMessageSubitle = null;
        }

        if ( m_currentCharacterMessageSFX != null )
        {
            m_currentCharacterMessageSFX.Release();
            m_currentCharacterMessageSFX = null;
        }
    }

    public override void ShowTopAlertMessage(AlertMessage alertMessage)
    {
        // The top slot holds one alert; a new one replaces the old widget. This method does not
        // remove alerts on a timer.
        Debug.Assert(UIManager.Instance.PanelPrefabs.AlertMessage != null);
        Debug.Assert(m_hudPanel != null);
        Debug.Assert(m_hudPanel.TopAlertMessageTransform != null);
        Debug.Assert(alertMessage != null);

        if (m_currentTopAlertMessage != null)
        {
            Object.Destroy(m_currentTopAlertMessage.gameObject);
            m_currentTopAlertMessage = null;
        }

        m_currentTopAlertMessage = UIManager.Instance.CreateWidget<Text>(UIManager.Instance.PanelPrefabs.AlertMessage, m_hudPanel.TopAlertMessageTransform);
        Debug.Assert(m_currentTopAlertMessage != null);
        m_currentTopAlertMessage.text = alertMessage.Message;
        if (alertMessage.SoundEffect != null)
        {
            UIManager.Instance.PlaySoundEffect(alertMessage.SoundEffect);
        }
    }

    public override void ShowBottomAlertMessage(AlertMessage alertMessage)
    {
        // Same replacement rule as the top alert, but placed in the bottom alert slot.
        Debug.Assert(UIManager.Instance.PanelPrefabs.AlertMessage != null);
        Debug.Assert(m_hudPanel != null);
        Debug.Assert(m_hudPanel.BottomAlertMessageTransform != null);
        Debug.Assert(alertMessage != null);

        if (m_currentBottomAlertMessage != null)
        {
            Object.Destroy(m_currentBottomAlertMessage.gameObject);
            m_currentBottomAlertMessage = null;
        }

        m_currentBottomAlertMessage = UIManager.Instance.CreateWidget<Text>(UIManager.Instance.PanelPrefabs.AlertMessage, m_hudPanel.BottomAlertMessageTransform);
        Debug.Assert(m_currentBottomAlertMessage != null);
        m_currentBottomAlertMessage.text = alertMessage.Message;
        if (alertMessage.SoundEffect != null)
        {
            UIManager.Instance.PlaySoundEffect(alertMessage.SoundEffect);
        }
    }

    public override void LevelUp(int numLevels)
    {
        // The banner and sound come first, then progression and the player controller receive the
        // level count, and finally a random level-up flavor line plays.
        ShowTitleMessage("LEVEL UP", "ABILITY POINTS GAINED");
        PlaySoundEffect(UIManager.Instance.UISounds.LevelUp);
        m_microprogressionController.LevelUp(numLevels);
        m_playerController.LevelUp(numLevels);
        m_playerController.PlayFlavorMessage(GameManager.Instance.GameplayDatabase.CharacterMessages.RandomMessage_LevelUp, null);
    }

    public void RevivePlayer()
    {
        // Revives through the player controller, then plays a random revive flavor line.
        m_playerController.Revive(false);
        m_playerController.PlayFlavorMessage(GameManager.Instance.GameplayDatabase.CharacterMessages.RandomMessage_Revived, null);
    }

    #endregion

    //------------------------------------------------------
    //Helper methods
    //------------------------------------------------------
    #region helper methods

    void UpdateUI()
    {
        // The HUD is refreshed by pulling from GameData every frame, rather than by events.
        Debug.Assert(m_hudPanel != null);
        Debug.Assert(m_hudPanel.PointHealthBar != null);
        Debug.Assert(m_hudPanel.WaveInfo != null);
        Debug.Assert(m_hudPanel.EnemyCountInfo != null);

        GameData gameData = GameManager.Instance.GameData;
        Debug.Assert(gameData != null);

        //point defense challenge
        m_hudPanel.PointDefenseChallengeWidgets.SetActive(gameData.ShowPointDefenseUI);
        m_hudPanel.PointHealthBar.SetBarFullness(gameData.PointHealth);
        m_hudPanel.PointLabel.text = gameData.PointLabel;

        //boss progress
        m_hudPanel.BossChallengeWidgets.SetActive(gameData.ShowBossUI);
        m_hudPanel.BossHealthBar.SetBarFullness(gameData.BossHealth);
        m_hudPanel.BossLabel.text = gameData.BossLabel;

        //objective
        m_hudPanel.ObjectiveInfo.text = gameData.Objective;

        //wave
        m_hudPanel.WaveInfo.text = gameData.WaveInfo;
        m_hudPanel.EnemyCountInfo.text = gameData.EnemyCount;

        //payload info
        m_hudPanel.PayloadWidgets.SetActive(gameData.ShowPayloadUI);
        m_hudPanel.PayloadBar.value = gameData.PayloadProgress;
        m_hudPanel.PayloadLabel.text = gameData.PayloadLabel;

        //timer info
        m_hudPanel.TimerWidgets.SetActive(gameData.ShowTimer);
        if( gameData.ShowTimer )
        {
            // The time left is truncated to whole seconds and clamped at zero, then shown as
            // mm:ss. Example: an expiry of 1000.0 at network time 875.4 gives 124, which displays
            // as "02:04"; a past expiry displays as "00:00".
            int timeRemaining = (int)(gameData.NetworkTimerExpireTime - PhotonNetwork.time);
            timeRemaining = Mathf.Max(timeRemaining, 0);
            m_hudPanel.TimerLabel.text = gameData.TimerLabel + string.Format("{0:00}:{1:00}",
                                                                             timeRemaining/60, 
                                                                             timeRemaining%60);
        }

        //player health
        for(int i = 0; i < m_hudPanel.TeammateStatusWidgets.Length; ++i)
        {
            // All teammate widgets are hidden first, then re-shown for each remote teammate found,
            // so slots left over from players who departed stay hidden.
            m_hudPanel.TeammateStatusWidgets[i].gameObject.SetActive(false);
        }

        // Widgets are assigned in order to non-local players only. Example: with the local player
        // in slot 1 and others in slots 0 and 2, those two players fill widgets 0 and 1. Players
        // beyond the widget count are not shown.
        int teammateStatusWidgetIndex = 0;
        for (int i = 0; i < GlobalSettings.MaxPlayersInRoom; ++i)
        {
            PlayerData playerData = gameData.Players[i];
            PlayerCharacter teammate = playerData.GetPlayerCharacter();
            if( teammate != null &&
                teammate.IsControlledLocally == false &&
                teammateStatusWidgetIndex < m_hudPanel.TeammateStatusWidgets.Length )
            {
                TeammateStatusWidget teammateStatusWidget = m_hudPanel.TeammateStatusWidgets[teammateStatusWidgetIndex];
                if (teammateStatusWidget != null)
                {
                    teammateStatusWidget.gameObject.SetActive(true);
                    teammateStatusWidget.HealthBar.SetBarFullness(teammate.Stats.HealthPercentage);
                    teammateStatusWidget.CharacterPortrait.sprite = teammate.GetCharacterPortraitSprite();
                    teammateStatusWidgetIndex++;
                }
            }
        }

        //award feed
        while( m_awardFeedQueue.Any() )
        {
            // A slot counts as free when it has no children. When no slot is free, the loop stops,
            // and the remaining awards wait for a later frame.
            Transform freeTransform = m_hudPanel.AwardTransforms.FirstOrDefault(item => item.childCount == 0);
            if (freeTransform != null)
            {
                AwardDefinition awardDefinition = m_awardFeedQueue.Dequeue();

                Debug.Assert(awardDefinition != null);
                Debug.Assert(awardDefinition.ShowInAwardFeed == true);
                Text awardText = UIManager.Instance.CreateWidget<Text>(UIManager.Instance.PanelPrefabs.AwardMessage, freeTransform);
                Debug.Assert(awardText != null);

                // Team and personal experience are summed for the label. Example: 50 team XP plus
                // 25 personal XP shows "Name (75XP)"; a total of 0 shows only the name.
                int totalAwardXP = awardDefinition.TeamExperience + awardDefinition.Experience;
                if (totalAwardXP > 0)
                {
                    awardText.text = string.Format("{0} ({1}XP)", awardDefinition.Name, totalAwardXP);
                }
                else
                {
                    awardText.text = awardDefinition.Name;
                }
            }
            else
            {
                break;
            }
        }

        //chat
        if (ApplicationManager.Instance.Profile.Settings.EnableChat)
        {
            if (!m_hudPanel.ChatBox.Initialized)
            {
                // The chat box is set up once, with the send callback and a close callback. The
                // close callback ends chatting, hides and disables the input field, and starts the
                // linger timer.
                m_hudPanel.ChatBox.Initialize(ApplicationManager.Instance.SendChatMessage,
                () =>
                {
                    m_chatting = false;
                    m_hudPanel.ChatBox.InputWidget.alpha = 0.0f;
                    m_hudPanel.ChatBox.InputWidget.interactable = false;

                    m_chatTimer = new Timer(kChatRemainSeconds);
                });
            }

            // Chat opens only when it is not already open and player control is allowed. Because
            // AllowPlayerControl is false while chatting, the chat key cannot reopen it.
            if (!m_chatting && ApplicationManager.Instance.PlayerInput.Chat.WasPressed && this.AllowPlayerControl())
            {
                m_chatting = true;
                m_hudPanel.ChatBox.InputWidget.alpha = 1.0f;
                m_hudPanel.ChatBox.InputWidget.interactable = true;
                m_hudPanel.ChatBox.ActivateAndClearInputField();
            }

            // Newly arrived chat text restarts the linger timer, so the box reappears for
            // kChatRemainSeconds.
            if (m_hudPanel.ChatBox.UpdateChatText(ApplicationManager.Instance.ChatLog, true))
            {
                m_chatTimer = new Timer(kChatRemainSeconds);
            }

            // The chat box stays visible while chatting or until the linger timer elapses.
            m_hudPanel.ChatBox.ChatBoxCanvasGroup.alpha = !m_chatting && (m_chatTimer == null || m_chatTimer.HasElapsed) ? 0.0f : 1.0f;
        }

        //Debug
        if (this.AllowPlayerControl() && UnityEngine.Debug.isDebugBuild)
        {
            // Debug hotkeys work only in debug builds while player control is allowed, so they are
            // inactive during chat, menus and cutscenes.
            Debug_Update();
        }
    }

    public override void OnEndState(GameState nextGameState)
    {
        // Cleanup runs in order: the controllers first, then the HUD panel, then any character
        // message and cutscene. The character message keeper is released last, before the base
        // state ends.
        m_microprogressionController.CleanUp();
        m_playerController.CleanUp();
        m_minimapController.CleanUp();
        m_inGameMenuController.CleanUp();

        UIManager.Instance.DestroyPanel(m_hudPanel);
        this.CancelCharacterMessage();
        if (this.InCutscene)
        {
            // The camera is restored to its pre-cutscene parent and pose, so the next state does
            // not inherit it attached to the cutscene transform.
            CancelCutscene();
        }

        m_characterMessageCoroutineKeeper.Release();
        m_characterMessageCoroutineKeeper = null;

        base.OnEndState(nextGameState);
    }

    void CancelCutscene()
    {
        // The caller must ensure a cutscene is active. This method reverses what Update did on
        // entry: it shows the HUD, re-enables the camera and restores the cached parent and pose.
        Debug.Assert(m_cutscenePhotonView != null);

        RWBYCamera camera = GameManager.Instance.PlayerCamera;
        Debug.Assert(camera != null);

        if (m_hudPanel != null)
        {
            m_hudPanel.gameObject.SetActive(true);
        }
        camera.enabled = true;
        camera.transform.SetParent(m_cachedCameraTransform);
        camera.transform.localPosition = m_cachedCameraLocalPosition;
        camera.transform.localRotation = m_cachedCameraLocalRotation;
        m_cutscenePhotonView = null;
    }

    public override void ApplyAward(AwardDefinition awardDefinition, bool isPrimaryRecipient)
    {
        Debug.Assert(m_awardFeedQueue != null);
        Debug.Assert(awardDefinition != null);

        // Only awards flagged for the feed are queued; UpdateUI displays them later.
        if (awardDefinition.ShowInAwardFeed)
        {
            m_awardFeedQueue.Enqueue(awardDefinition);
        }

        //show character message if we are assigned the primary awardee
        if (isPrimaryRecipient &&
            awardDefinition.RandomMessage != null &&
            GameManager.Instance.LocalPlayer != null)
        {
            CharacterMessageDefinition characterMessageDefinition = RandomCharacterMessage.GetRandomCharacterMessage(awardDefinition.RandomMessage, GameManager.Instance.LocalPlayer.PlayableCharacterDefinition);
            if (characterMessageDefinition != null)
            {
                bool interrupt = false;
                bool optional = true;
                // The message is optional and does not interrupt, so it is dropped if another
                // character message is already on screen.
                this.ShowCharacterMessage(characterMessageDefinition, interrupt, /*optional*/optional);
            }
        }
    }
    
    void Debug_Update()
    {
        // Comma ends the game in defeat, period in victory, and F6 caches game data; these keys
        // need an active game mode.
        if (GameManager.Instance.Mode != null)
        {
            if (Input.GetKeyDown(KeyCode.Comma))
            {
                GameManager.Instance.Mode.GameOver();
            }

            if (Input.GetKeyDown(KeyCode.Period))
            {
                GameManager.Instance.Mode.Victory();
            }

            if (Input.GetKeyDown(KeyCode.F6))
            {
                ApplicationManager.Instance.CacheGameData();
            }
        }


        //Give Player Special
        if (Input.GetKeyDown(KeyCode.V))
        {
            // The remaining hotkeys act on the local player: V adds special, X deals default
            // damage to the player from itself, L grants the debug award, N kills all enemies and
            // Z writes profile stats.
            GameManager.Instance.LocalPlayer.Stats.AddSpecial(1);
        }

        //Damage Player
        if (Input.GetKeyDown(KeyCode.X))
        {
            GameManager.Instance.LocalPlayer.Damage(GameManager.Instance.LocalPlayer, GameManager.Instance.GameplayDatabase.HitInfo.GetDefault());
        }

        //Test Award 
        if (Input.GetKeyDown(KeyCode.L))
        {
            GameManager.Instance.GrantAwardFromClient(GameManager.Instance.LocalPlayer.Data,
                                                      GameManager.Instance.GameplayDatabase.AwardDefinitionDatabase.DebugAward);
        }

        //Kill All Enemies
        if (Input.GetKeyDown(KeyCode.N))
        {
            GameManager.Instance.KillAllEnemies();
        }

        //Print out profile stats
        if (Input.GetKeyDown(KeyCode.Z))
        {
            ApplicationManager.Instance.Profile.Debug_WriteStats();
        }

        //Spawn an enemy 
        if (Input.GetKeyDown(KeyCode.B))
        {
            EnemyDefinition enemyDefinition = GameManager.Instance.GameplayDatabase.Enemies.FindOrGetDefault(GlobalSettings.DebugEnemyID);
            Debug.Assert(enemyDefinition != null);
            Transform spawnLocation = null;
            
            // B spawns the debug enemy either at the player's transform or at the enemy spawn
            // point closest to the player, depending on the global setting.
            if (GlobalSettings.SpawnEnemiesOnPlayer)
            {
                spawnLocation = GameManager.Instance.LocalPlayer.transform;
            }
            else
            {
                spawnLocation = GameManager.Instance.LevelData.GetClosestEnemySpawnPoint(GameManager.Instance.LocalPlayer.transform.position);
            }
            Debug.Assert(spawnLocation != null);

            GameManager.Instance.Debug_SpawnEntity(enemyDefinition, spawnLocation.position, spawnLocation.rotation);
        }
    }

    public override void UnlockAchievement(Achievement achievement)
    {
        Debug.Assert(achievement != null);
        // The achievement name is shown in uppercase, and the level-up flavor message pool is
        // reused for this event.
        ShowTitleMessage(achievement.Name.ToUpper(), "CHALLENGE UNLOCKED");
        m_playerController.PlayFlavorMessage(GameManager.Instance.GameplayDatabase.CharacterMessages.RandomMessage_LevelUp, null);
    }

    #endregion
}
