/*
 * Runs the in-game menu and the screens it opens. The owner supplies a gate for opening plus
 * opened and closed callbacks, and must call Initialize to wire the Resume, Settings, Help and
 * Exit buttons. Each child screen hides the menu and is held in a field that blocks player control
 * and takes the input. When it closes, it is cleaned up, its field is nulled and the menu is shown
 * again.
 */
using Roost;
using System;
using UnityEngine;
using UnityEngine.Events;


public class InGameMenuPanelController : PanelController
{
    private InGameMenuPanel m_inGameMenuPanel;

    private Func<bool> m_canOpenInGameMenuPanel;
    private Action m_onInGameMenuPanelOpened;
    private Action m_onInGameMenuPanelClosed;

    private YesNoPrompt m_yesNoPrompt;
    private SettingsController m_settingsController;
    private HelpMenuController m_helpMenuController;

    public InGameMenuPanelController(InGameMenuPanel inGameMenuPanel,
                                     Func<bool> canOpenInGameMenuPanel,
                                     Action onInGameMenuPanelOpened,
                                     Action onInGameMenuPanelClosed) :
        base(inGameMenuPanel)
    {
        Roost.Debug.Assert(inGameMenuPanel != null);
        Roost.Debug.Assert(canOpenInGameMenuPanel != null);
        Roost.Debug.Assert(onInGameMenuPanelOpened != null);
        Roost.Debug.Assert(onInGameMenuPanelClosed != null);

        m_inGameMenuPanel = inGameMenuPanel;
        // The panel starts hidden and appears only when Menu is pressed and the gate allows it.
        m_inGameMenuPanel.Hide();

        m_canOpenInGameMenuPanel = canOpenInGameMenuPanel;
        m_onInGameMenuPanelOpened = onInGameMenuPanelOpened;
        m_onInGameMenuPanelClosed = onInGameMenuPanelClosed;
    }

    /// <summary>
    /// Player control is withheld while any child screen or the exit prompt exists, on top of
    /// whatever the base panel decides.
    /// </summary>
    public override bool AllowPlayerControl
    {
        get
        {
            return base.AllowPlayerControl &&
                m_settingsController == null &&
                m_helpMenuController == null &&
                m_yesNoPrompt == null;
        }
    }

    public override void Initialize()
    {
        base.Initialize();

        m_inGameMenuPanel.ResumeButton.onClick.AddListener(CloseInGameMenuPanel);

        m_inGameMenuPanel.SettingsButton.onClick.AddListener(() =>
        {
            m_inGameMenuPanel.Hide();

            // The close callback runs later from inside the settings controller. By then the field
            // is assigned, so the callback can clean it up and clear it, which hands input back to
            // the menu, and then reshow the menu.
            m_settingsController = new SettingsController(UIManager.Instance.CreatePanel<SettingsPanel>(UIManager.Instance.PanelPrefabs.SettingsPanel), () =>
            {
                m_settingsController.CleanUp();
                m_settingsController = null;
                m_inGameMenuPanel.Show();
            });

            m_settingsController.Initialize();
        });

        m_inGameMenuPanel.HelpButton.onClick.AddListener(() =>
        {

            m_inGameMenuPanel.Hide();

            // Same pattern as Settings, using the help panel prefab and a HelpMenuController that
            // closes on MenuClose.
            m_helpMenuController = new HelpMenuController(UIManager.Instance.CreatePanel<Panel>(UIManager.Instance.PanelPrefabs.HelpPanel), () =>
            {
                m_helpMenuController.CleanUp();
                m_helpMenuController = null;
                m_inGameMenuPanel.Show();
            });

            m_helpMenuController.Initialize();
        });

        m_inGameMenuPanel.ExitButton.onClick.AddListener(() =>
        {
            // Only one exit prompt may exist at a time.
            Roost.Debug.Assert(m_yesNoPrompt == null);

            m_yesNoPrompt = UIManager.Instance.CreateWidget<YesNoPrompt>(UIManager.Instance.PanelPrefabs.YesNoPrompt, UIManager.Instance.ModalOverlayTransform);
            Roost.Debug.Assert(m_yesNoPrompt != null);

            m_inGameMenuPanel.Hide();
            m_yesNoPrompt.Description.text = "Are you sure you want to exit this game?";

            // Shared by both prompt buttons: destroys the prompt if it is still present, clears
            // the field so input flows again, and reshows the menu.
            Action closePrompt = () =>
            {
                if (m_yesNoPrompt != null)
                {
                    UnityEngine.Object.Destroy(m_yesNoPrompt.gameObject);
                    m_yesNoPrompt = null;
                }
                m_inGameMenuPanel.Show();
            };

            m_yesNoPrompt.YesButton.onClick.AddListener(() =>
            {
                // The state is aborted first; closePrompt still reshows the menu afterwards.
                ApplicationManager.Instance.AbortStateAndRecover(false);
                closePrompt();
            });

            m_yesNoPrompt.NoButton.onClick.AddListener(() =>
            {
                closePrompt();
            });
        });
    }

    protected override void UpdateController()
    {
        base.UpdateController();

        // While a child screen or the exit prompt is open it gets the input exclusively; Menu is not
        // read here.
        if (m_settingsController != null)
        {
            m_settingsController.Update();
        }
        else if (m_helpMenuController != null)
        {
            m_helpMenuController.Update();
        }
        else if (m_yesNoPrompt == null && ApplicationManager.Instance.PlayerInput.Menu.WasPressed)
        {
            // Menu toggles the panel: opening needs the gate to agree and fires the opened
            // callback before showing, and a visible menu is closed instead.
            if (!m_inGameMenuPanel.IsVisible && m_canOpenInGameMenuPanel())
            {
                m_onInGameMenuPanelOpened();
                m_inGameMenuPanel.Show();
            }
            else if (m_inGameMenuPanel.IsVisible)
            {
                CloseInGameMenuPanel();
            }
        }
        else if (ApplicationManager.Instance.PlayerInput.MenuClose.WasPressed)
        {
            // MenuClose only closes and never opens. It is also read while the exit prompt is up,
            // but the menu is hidden then, so nothing happens.
            if (m_inGameMenuPanel.IsVisible)
            {
                CloseInGameMenuPanel();
            }
        }
    }

    /// <summary>
    /// Hides before invoking the closed callback, so the owner sees the panel already hidden.
    /// </summary>
    private void CloseInGameMenuPanel()
    {
        m_inGameMenuPanel.Hide();
        m_onInGameMenuPanelClosed();
    }

    /// <summary>
    /// Tears down whichever child is still open, then the base panel; each field is nulled, so a
    /// second call skips it.
    /// </summary>
    public override void CleanUp()
    {
        if (m_settingsController != null)
        {
            m_settingsController.CleanUp();
            m_settingsController = null;
        }

        if (m_helpMenuController != null)
        {
            m_helpMenuController.CleanUp();
            m_helpMenuController = null;
        }

        if (m_yesNoPrompt != null)
        {
            UnityEngine.Object.Destroy(m_yesNoPrompt.gameObject);
            m_yesNoPrompt = null;
        }

        base.CleanUp();
    }
}
