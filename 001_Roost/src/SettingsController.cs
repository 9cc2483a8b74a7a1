/*
 * Binds the settings panel to the profile's stored settings. Each toggle and scrollbar starts at
 * the stored value, and on every change it writes the new value back and saves the profile; each
 * row button just flips its toggle. Video choices for resolution, quality and fullscreen stay in
 * captured local state and are only written and applied when Apply is pressed, and Apply is shown
 * only while they differ from what is applied. Reset and revert each open a yes/no prompt that
 * hides the panel until it closes. UpdateController lets analog input move the selected scrollbar
 * and close the panel, and CleanUp destroys any open prompt.
 */
using System;
using System.Collections.Generic;
using Roost;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Debug = Roost.Debug;

public class SettingsController : PanelController
{
    /// <summary>
    /// Caches the profile's settings and video data when constructed; every listener in Initialize
    /// reads and writes through these two fields.
    /// </summary>
    public SettingsController(
        SettingsPanel settingsPanel,
        Action onBack)
        : base(settingsPanel)
    {
        Debug.Assert(settingsPanel != null);
        Debug.Assert(onBack != null);
        m_settingsPanel = settingsPanel;
        m_onBack = onBack;
        m_settingsData = ApplicationManager.Instance.Profile.Settings;
        m_video = ApplicationManager.Instance.Profile.Video;
    }

    /// <summary>
    /// Must run once: every call adds listeners to the panel's controls rather than replacing them,
    /// and builds a new set of captured video state.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();
        Debug.Assert(m_settingsPanel != null);
        Debug.Assert(m_onBack != null);

        Debug.Assert(m_settingsPanel.InvertCameraButton != null);
        Debug.Assert(m_settingsPanel.InvertCameraToggle != null);
        // Setting isOn before adding the listener means loading the stored value fires nothing and
        // does not save; the same order is used for every control below.
        m_settingsPanel.InvertCameraToggle.isOn = m_settingsData.InvertCamera;
        m_settingsPanel.InvertCameraToggle.onValueChanged.AddListener((bool newValue) =>
        {
            m_settingsData.InvertCamera = newValue;
            SaveProfile();
        });
        // The row button only flips the toggle, which raises onValueChanged and so reaches the
        // store-and-save listener above; the chat and subtitle rows work the same way.
        m_settingsPanel.InvertCameraButton.onClick.AddListener(() =>
        {
            m_settingsPanel.InvertCameraToggle.isOn = !m_settingsPanel.InvertCameraToggle.isOn;
        });

        m_settingsPanel.ChatToggle.isOn = m_settingsData.EnableChat;
        m_settingsPanel.ChatToggle.onValueChanged.AddListener((bool newValue) =>
        {
            m_settingsData.EnableChat = newValue;
            SaveProfile();
        });
        m_settingsPanel.ChatButton.onClick.AddListener(() =>
        {
            m_settingsPanel.ChatToggle.isOn = !m_settingsPanel.ChatToggle.isOn;
        });

        // Scrollbar values stay within 0 to 1, so the stored sensitivity and volume values written
        // by these listeners are in that range too.
        m_settingsPanel.MouseSensitivityScrollbar.value = m_settingsData.CameraMouseSensitivity;
        m_settingsPanel.MouseSensitivityScrollbar.onValueChanged.AddListener((float newValue) =>
        {
            m_settingsData.CameraMouseSensitivity = newValue;
            SaveProfile();
        });

        m_settingsPanel.AnalogSensitivityScrollbar.value = m_settingsData.CameraAnalogSensitivity;
        m_settingsPanel.AnalogSensitivityScrollbar.onValueChanged.AddListener((float newValue) =>
        {
            m_settingsData.CameraAnalogSensitivity = newValue;
            SaveProfile();
        });

        Debug.Assert(m_settingsPanel.ResetProfileButton != null);
        // Opens a confirmation prompt over the modal layer and hides the panel; the assert expects
        // no prompt to be open already, because both openers share m_yesNoPrompt.
        m_settingsPanel.ResetProfileButton.onClick.AddListener(() =>
        {
            Debug.Assert(m_yesNoPrompt == null);
            m_yesNoPrompt = UIManager.Instance.CreateWidget<YesNoPrompt>(UIManager.Instance.PanelPrefabs.YesNoPrompt, UIManager.Instance.ModalOverlayTransform);
            Debug.Assert(m_yesNoPrompt != null);
            m_settingsPanel.Hide();

            m_yesNoPrompt.Description.text = "This will permanently erase all progress towards challenges.  This action cannot be undone.";
            // Destroys the prompt, clears the field so a later prompt can open, and shows the
            // settings panel again; both Yes and No end here.
            Action closePrompt = () =>
            {
                Debug.Assert(m_yesNoPrompt != null);
                UnityEngine.Object.Destroy(m_yesNoPrompt.gameObject);
                m_yesNoPrompt = null;
                m_settingsPanel.Show();
            };
            m_yesNoPrompt.YesButton.onClick.AddListener(() =>
                {
                    PlayerProfile.ClearPlayerProfile();
                    closePrompt();
                });
            m_yesNoPrompt.NoButton.onClick.AddListener(() =>
                {
                    closePrompt();
                });
        });

        Debug.Assert(m_settingsPanel.RevertToDefaultsButton != null);
        m_settingsPanel.RevertToDefaultsButton.onClick.AddListener(() =>
        {
            Debug.Assert(m_yesNoPrompt == null);
            m_yesNoPrompt = UIManager.Instance.CreateWidget<YesNoPrompt>(UIManager.Instance.PanelPrefabs.YesNoPrompt, UIManager.Instance.ModalOverlayTransform);
            Debug.Assert(m_yesNoPrompt != null);
            m_settingsPanel.Hide();
            m_yesNoPrompt.Description.text = "This will revert game, camera, and audio settings to default.  Video settings and your player profile will be unaffected.";

            Action closePrompt = () =>
            {
                Debug.Assert(m_yesNoPrompt != null);
                UnityEngine.Object.Destroy(m_yesNoPrompt.gameObject);
                m_yesNoPrompt = null;
                m_settingsPanel.Show();
            };
            m_yesNoPrompt.YesButton.onClick.AddListener(() =>
                {
                    // Unlike the reset prompt, confirming here also calls m_onBack after closing,
                    // so the user leaves the settings panel rather than returning to it.
                    PlayerProfile.ClearSettings();
                    closePrompt();
                    m_onBack();
                });
            m_yesNoPrompt.NoButton.onClick.AddListener(() =>
                {
                    closePrompt();
                });
        });

        m_settingsPanel.SubtitlesToggle.isOn = m_settingsData.Subtitles;
        m_settingsPanel.SubtitlesToggle.onValueChanged.AddListener((bool newValue) =>
        {
            m_settingsData.Subtitles = newValue;
            SaveProfile();
        });
        m_settingsPanel.SubtitlesButton.onClick.AddListener(() =>
        {
            m_settingsPanel.SubtitlesToggle.isOn = !m_settingsPanel.SubtitlesToggle.isOn;
        });

        m_settingsPanel.MusicVolumeScrollbar.value = m_settingsData.MusicVolume;
        m_settingsPanel.MusicVolumeScrollbar.onValueChanged.AddListener((float newValue) =>
        {
            m_settingsData.MusicVolume = newValue;
            SaveProfile();
        });

        m_settingsPanel.VoiceVolumeScrollbar.value = m_settingsData.VoiceVolume;
        m_settingsPanel.VoiceVolumeScrollbar.onValueChanged.AddListener((float newValue) =>
        {
            m_settingsData.VoiceVolume = newValue;
            SaveProfile();
        });

        m_settingsPanel.SFXVolumeScrollbar.value = m_settingsData.SFXVolume;
        m_settingsPanel.SFXVolumeScrollbar.onValueChanged.AddListener((float newValue) =>
        {
            m_settingsData.SFXVolume = newValue;
            SaveProfile();
        });

        // Video
        {
            // Initial values are the ones currently applied and current values are the ones chosen
            // in the panel; the lambdas below capture these locals and compare the two.
            bool initialFullscreenState = Screen.fullScreen;
            bool currentFullscreenState = initialFullscreenState;

            // Looks for the current resolution in Screen.resolutions by width, height and refresh
            // rate; with three entries and no match the loop stops at 3, which falls back to 0.
            int initialResolutionIndex = 0;
            for (; initialResolutionIndex < Screen.resolutions.Length; ++initialResolutionIndex)
            {
                var resolution = Screen.resolutions[initialResolutionIndex];
                if (resolution.width == Screen.currentResolution.width &&
                    resolution.height == Screen.currentResolution.height &&
                    resolution.refreshRate == Screen.currentResolution.refreshRate)
                {
                    break;
                }
            }
            if (initialResolutionIndex == Screen.resolutions.Length)
            {
                initialResolutionIndex = 0;
            }
            int currentResolutionIndex = initialResolutionIndex;

            List<string> qualitySettingNames = new List<string>(QualitySettings.names);
            int initialQualitySettingIndex = QualitySettings.GetQualityLevel();
            int currentQualitySettingIndex = initialQualitySettingIndex;

            // Shows Apply only while a chosen video value differs from the applied one.
            Action updateApplyButton = () =>
            {
                m_settingsPanel.ApplyGraphicsButton.gameObject.SetActive(
                    currentResolutionIndex != initialResolutionIndex ||
                    currentQualitySettingIndex != initialQualitySettingIndex ||
                    currentFullscreenState != initialFullscreenState);
            };

            // Stores the chosen values in the profile, saves, applies them, then makes them the
            // new baseline so Apply hides again.
            m_settingsPanel.ApplyGraphicsButton.onClick.AddListener(() =>
            {
                m_video.Resolution = Screen.resolutions[currentResolutionIndex];
                m_video.Fullscreen = currentFullscreenState;
                m_video.Quality = currentQualitySettingIndex;
                SaveProfile();
                ApplicationManager.Instance.Profile.ApplyVideoSettings(true);

                if (currentResolutionIndex != initialResolutionIndex ||
                    currentFullscreenState != initialFullscreenState)
                {
                    initialResolutionIndex = currentResolutionIndex;
                    initialFullscreenState = currentFullscreenState;
                }
                if (currentQualitySettingIndex != initialQualitySettingIndex)
                {
                    initialQualitySettingIndex = currentQualitySettingIndex;
                }

                updateApplyButton();
                // Apply has just hidden itself, so selection is moved to the panel's first
                // selectable control.
                EventSystem.current.SetSelectedGameObject(m_settingsPanel.FirstSelected.gameObject);
            });
            // Current equals initial at this point, so Apply starts hidden.
            updateApplyButton();

            m_settingsPanel.FullscreenToggle.isOn = currentFullscreenState;
            m_settingsPanel.FullscreenButton.onClick.AddListener(() =>
            {
                m_settingsPanel.FullscreenToggle.isOn = !m_settingsPanel.FullscreenToggle.isOn;
            });
            m_settingsPanel.FullscreenToggle.onValueChanged.AddListener((bool value) =>
            {
                currentFullscreenState = value;
                updateApplyButton();
            });

            // resolutions
            {
                Action updateResolutionButtonText = () =>
                {
                    var resolution = Screen.resolutions[currentResolutionIndex];
                    m_settingsPanel.ResolutionText.text = string.Format("RESOLUTION: {0}x{1}@{2}hz", resolution.width, resolution.height, resolution.refreshRate);
                };
                m_settingsPanel.ResolutionButton.onClick.AddListener(() =>
                {
                    // Steps to the next resolution and wraps, so with four resolutions index 3
                    // becomes 0; the label and Apply visibility are then refreshed.
                    currentResolutionIndex = ++currentResolutionIndex % Screen.resolutions.Length;
                    updateResolutionButtonText();
                    updateApplyButton();
                });
                updateResolutionButtonText();
            }

            // quality
            {
                Action updateQualitySettingsText = () =>
                {
                    m_settingsPanel.QualityLabel.text = string.Format("QUALITY: {0}", qualitySettingNames[currentQualitySettingIndex].ToString().ToUpper());
                };
                m_settingsPanel.QualityButton.onClick.AddListener(() =>
                {
                    // Cycles quality levels the same way, wrapping at the number of named levels.
                    currentQualitySettingIndex = ++currentQualitySettingIndex % qualitySettingNames.Count;
                    updateQualitySettingsText();
                    updateApplyButton();
                });
                updateQualitySettingsText();
            }
        }

        Debug.Assert(m_settingsPanel.BackButton != null);
        m_settingsPanel.BackButton.onClick.AddListener(() =>
        {
            m_onBack();
        });
    }

    /// <summary>
    /// Each frame, the scrollbar whose row button is selected moves with analog camera left or
    /// right at half its range per second, so holding right for 0.2 s adds 0.1; pressing both gives
    /// 0.
    /// </summary>
    protected override void UpdateController()
    {
        base.UpdateController();
        Action<ShellUIButton, Scrollbar> adjustScrollbars = (ShellUIButton button, Scrollbar bar) =>
        {
            Debug.Assert(button != null);
            Debug.Assert(bar != null);
            if (EventSystem.current.currentSelectedGameObject == button.gameObject)
            {
                var leftRightValue = (ApplicationManager.Instance.PlayerInput.AnalogCameraLeft.IsPressed ? -1f : 0f)
                                       + (ApplicationManager.Instance.PlayerInput.AnalogCameraRight.IsPressed ? 1f : 0f);
                // Changing value raises the scrollbar's listener, so the setting is stored and the
                // profile saved on each frame the input is held.
                bar.value += leftRightValue * Time.deltaTime * 0.5f;
            }
        };
        adjustScrollbars(m_settingsPanel.MouseSensitivityButton, m_settingsPanel.MouseSensitivityScrollbar);
        adjustScrollbars(m_settingsPanel.AnalogSensitivityButton, m_settingsPanel.AnalogSensitivityScrollbar);
        adjustScrollbars(m_settingsPanel.MusicVolumeButton, m_settingsPanel.MusicVolumeScrollbar);
        adjustScrollbars(m_settingsPanel.VoiceVolumeButton, m_settingsPanel.VoiceVolumeScrollbar);
        adjustScrollbars(m_settingsPanel.SFXVolumeButton, m_settingsPanel.SFXVolumeScrollbar);

        // MenuClose leaves the panel through the same callback as the Back button.
        if (ApplicationManager.Instance.PlayerInput.MenuClose.WasPressed)
        {
            m_onBack();
        }
    }

    /// <summary>
    /// Destroys a prompt that is still open when the panel is cleaned up, so it does not outlive
    /// the panel.
    /// </summary>
    public override void CleanUp()
    {
        if (m_yesNoPrompt != null)
        {
            UnityEngine.Object.Destroy(m_yesNoPrompt.gameObject);
            m_yesNoPrompt = null;
        }

        base.CleanUp();
    }

    /// <summary>
    /// All saves go through the application's profile, which holds both the settings data and the
    /// video data cached here.
    /// </summary>
    void SaveProfile()
    {
        ApplicationManager.Instance.Profile.SavePlayerProfile();
    }

    SettingsPanel m_settingsPanel;
    /// <summary>
    /// The open confirmation prompt, or null; each opener asserts it is null, so only one is
    /// expected at a time.
    /// </summary>
    YesNoPrompt m_yesNoPrompt;
    Action m_onBack;
    PlayerProfile.SettingsData m_settingsData;
    PlayerProfile.VideoData m_video;
}
