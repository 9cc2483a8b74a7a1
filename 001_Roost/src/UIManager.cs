/*
 * Holds a persistent singleton UI root with editor-assigned parents for panels, overlays and the
 * loading screen, plus the sound and alert databases. Panels are instantiated under
 * m_panelTransform and tracked in m_currentPanels until DestroyPanel removes and destroys them.
 * Widgets can go under any parent and are not tracked. Sound effects play through SFXHandle, each
 * wrapping a new AudioSource added to this GameObject. PlaySoundEffect releases its handle after
 * the clip plus its delay, while a handle from CreateSFXHandle stays until its holder calls
 * Release.
 */
using UnityEngine;
using Roost;
using Debug = Roost.Debug;
using System.Collections.Generic;
using System.Collections;

[PersistantSingleton]
public class UIManager : Singleton_MonoBehaviour<UIManager> 
{
    // Configuration

    [SerializeField] private PanelDatabase m_panelDatabase;
    [SerializeField] private Transform m_panelTransform;
    [SerializeField] private Transform m_poiTransform;
    [SerializeField] private Transform m_microprogressionPanelTransform;
    [SerializeField] private Transform m_scoreboardOverlayTransform;
    [SerializeField] private Transform m_modalOverlayTransform;
    [SerializeField] private Transform m_loadingScreenTransform;
    [SerializeField] private UISoundsDatabase m_uiSounds;
    [SerializeField] private UIAlertDatabase m_uiAlerts;
    /// <summary>
    /// Controls whether the whole UI is visible; Start sets it from GlobalSettings.ShowUI.
    /// </summary>
    [SerializeField] private CanvasGroup m_canvasGroup;

    // Local state

    private List<Panel> m_currentPanels = new List<Panel>();





    // Properties
    // --------------------------------------------------

    public PanelDatabase PanelPrefabs { get { return m_panelDatabase; } }
    public Transform MicroprogressionPanelTransform { get { return m_microprogressionPanelTransform; } }
    public Transform ScoreboardOverlayTransform { get { return m_scoreboardOverlayTransform; } }
    public Transform ModalOverlayTransform { get { return m_modalOverlayTransform; } }
    public Transform LoadingScreenTransform { get { return m_loadingScreenTransform; } }
    public UISoundsDatabase UISounds { get { return m_uiSounds; } }
    public UIAlertDatabase UIAlerts { get { return m_uiAlerts; } }





    // MonoBehaviour Functions
    // --------------------------------------------------

    private void Awake()
    {
        InitializeSingletonInstance();
    }

    private void Start()
    {
        Debug.Assert(m_canvasGroup != null);
        // Hides the UI by alpha only (1 or 0), so the UI objects stay active.
        m_canvasGroup.alpha = GlobalSettings.ShowUI ? 1f : 0f;
    }





    // Public Functions
    // --------------------------------------------------

    public Canvas GetCanvas()
    {
        // Looks up the Canvas on this same GameObject and returns null if none is attached.
        return GetComponent<Canvas>();
    }

    public Transform GetPOITransform()
    {
        return m_poiTransform;
    }

    public T CreatePanel<T>(T panelPrefab) where T : Panel
    {
        Debug.Assert(m_panelTransform != null);
        Debug.Assert(panelPrefab != null);

        // Clones the prefab's whole GameObject and then reads T back from the clone, because the
        // prefab reference is not the new instance.
        var panelObj = Instantiate(panelPrefab.gameObject);
        // Passing false keeps the prefab's local position, rotation and scale under the new parent
        // instead of preserving its world placement.
        panelObj.transform.SetParent(m_panelTransform, false);

        var panel = panelObj.GetComponent<T>();
        Debug.Assert(panel != null);

        // Tracking the panel here lets DestroyPanel assert that the panel came from this manager.
        m_currentPanels.Add(panel);
        
        return panel;
    }

    public T CreateWidget<T>(T widgetPrefab, Transform parent) where T : Component
    {
        Debug.Assert(parent != null);
        Debug.Assert(widgetPrefab != null);

        var widgetObj = Instantiate(widgetPrefab.gameObject);
        // Widgets are not added to m_currentPanels, and nothing in this class destroys them.
        widgetObj.transform.SetParent(parent, false);

        var widget = widgetObj.GetComponent<T>();
        Debug.Assert(widget != null);

        return widget;
    }

    public void DestroyPanel(Panel panel)
    {
        Debug.Assert(panel != null);
        // Only panels created by CreatePanel pass this check, and a second call for the same panel
        // fails it.
        Debug.Assert(m_currentPanels.Contains(panel));

        m_currentPanels.Remove(panel);
        // Unity defers Destroy to the end of the frame, so the panel object still exists for the
        // rest of this frame.
        Destroy(panel.gameObject);

        Debug.Assert(!m_currentPanels.Contains(panel));
    }

    public SFXHandle CreateSFXHandle(SoundEffect soundEffect)
    {
        Debug.Assert(soundEffect != null);
        Debug.Assert(soundEffect.Clip != null);

        // Each call adds a separate AudioSource, so several sounds can overlap; the handle's
        // Release removes it again.
        AudioSource audioSource = this.gameObject.AddComponent<AudioSource>();

        return new SFXHandle(audioSource, soundEffect);
    }

    public void PlaySoundEffect(SoundEffect soundEffect)
    {
        // A null effect or a null clip is logged and ignored here, while CreateSFXHandle only
        // asserts.
        if (soundEffect == null)
        {
            Debug.LogError("Cannot play null SoundEffect!");
            return;
        }

        if (soundEffect.Clip == null)
        {
            Debug.LogError(string.Format("Cannot play SoundEffect {0} with null clip!", soundEffect.name));
            return;
        }

        StartCoroutine(PlayAudioClip_Coroutine(soundEffect));
    }

    private IEnumerator PlayAudioClip_Coroutine(SoundEffect soundEffect)
    {
        var sfxHandle = CreateSFXHandle(soundEffect);
        sfxHandle.Play();

        // Waits for the clip length plus the start delay, for example 1.7 s for a 1.5 s clip with
        // a 0.2 s delay, then removes the AudioSource.
        yield return new WaitForSeconds(sfxHandle.LengthSeconds);
        sfxHandle.Release();
    }




    // SoundEffect References
    [System.Serializable]
    public class UISoundsDatabase
    {
        public SoundEffect AuraGained;
        public SoundEffect AuraActivated;
        public SoundEffect AuraDeactivated;
        public SoundEffect LockActivated;
        public SoundEffect LockDeactivated;
        public SoundEffect ShieldRechargeBegin;
        public SoundEffect ShieldRechargeLoop;
        public SoundEffect ShieldRechargeComplete;
        public SoundEffect ShieldDepleted;
        public SoundEffect ShieldDepletedLoop;
        public SoundEffect MenuOpened;
        public SoundEffect MenuClosed;
        public SoundEffect CursorMove;
        public SoundEffect UpgradeAcquired;
        public SoundEffect Error;
        public SoundEffect LevelUp;
        public SoundEffect MenuSelect;
    }

    // Alert Message References
    [System.Serializable]
    public class UIAlertDatabase
    {
        public AlertMessage NotEnoughSpecial;
        public AlertMessage PlayerDied;
    }



    // Simple helper class for playing sound effects
    public class SFXHandle
    {
        /// <summary>
        /// Each handle wraps one AudioSource and applies this SoundEffect's settings to it on every
        /// Play.
        /// </summary>
        private readonly SoundEffect m_soundEffect;
        private readonly AudioSource m_audioSource;

        public SFXHandle(AudioSource audioSource, SoundEffect soundEffect)
        {
            Debug.Assert(audioSource != null);
            Debug.Assert(soundEffect);

            m_audioSource = audioSource;
            m_soundEffect = soundEffect;
        }

        public bool IsPlaying
        {
            get { return m_audioSource.isPlaying; }
            set
            {
                // Setting true calls Play and setting false calls Stop.
                if (value) 
                    Play();
                else
                    Stop();
            }
        }

        public float LengthSeconds { get { return m_soundEffect.Clip.length + m_soundEffect.DelaySeconds; } }

        public void Play()
        {
            // Settings are reapplied on every Play, so changes to the SoundEffect take effect on
            // the next call.
            m_audioSource.volume = m_soundEffect.Volume;
            m_audioSource.loop = m_soundEffect.Looping;
            m_audioSource.clip = m_soundEffect.Clip;
            m_audioSource.outputAudioMixerGroup = m_soundEffect.MixerGroup;

            // If the source is already playing, Play only updates the settings and does not
            // restart playback.
            if (!m_audioSource.isPlaying)
            {
                // Playback starts after the effect's DelaySeconds, which LengthSeconds also
                // counts.
                m_audioSource.PlayDelayed(m_soundEffect.DelaySeconds);
            }
        }

        public void Stop()
        {
            if (m_audioSource.isPlaying)
                m_audioSource.Stop();
        }

        public void Release()
        {
            // Removes only the AudioSource component, not the GameObject. Later calls on this
            // handle reach a destroyed AudioSource.
            Object.Destroy(m_audioSource);
        }
    }
}
