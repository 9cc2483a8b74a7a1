// Stand-in for Unity's audio (AudioSource, AudioClip, and UnityEngine.Audio's AudioMixer, AudioMixerGroup,
// AudioMixerSnapshot): nothing is heard, but a playing source keeps its playback time, which advances in real time
// (unscaled) and ends at the clip's length unless it loops; mixer parameters are stored values.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();

        internal AudioMixerSnapshot m_CurrentSnapshot;

        public bool SetFloat(string name, float value)
        {
            m_Floats[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            return m_Floats.TryGetValue(name, out value);
        }
    }

    public class AudioMixerGroup : Object
    {
    }

    public class AudioMixerSnapshot : Object
    {
        public AudioMixer audioMixer { get; set; }

        // Becomes its mixer's current snapshot (the blend over timeToReach is not modelled).
        public void TransitionTo(float timeToReach)
        {
            if (audioMixer != null)
            {
                audioMixer.m_CurrentSnapshot = this;
            }
        }
    }
}

namespace UnityEngine
{
    public class AudioClip : Object
    {
        float m_Length = 1f;

        // Read-only in Unity; settable here so the host can give a blank clip (1 second) its real length.
        public float length { get { return m_Length; } set { m_Length = value; } }
    }

    public class AudioSource : Behaviour
    {
        AudioClip m_Clip;
        AudioMixerGroup m_OutputAudioMixerGroup;
        float m_Volume = 1f;
        bool m_Loop;
        bool m_PlayOnAwake = true;
        [NonSerialized] bool m_Playing;
        [NonSerialized] float m_Delay;
        [NonSerialized] float m_Time;

        public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
        public AudioMixerGroup outputAudioMixerGroup { get { return m_OutputAudioMixerGroup; } set { m_OutputAudioMixerGroup = value; } }
        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }
        public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }
        // True from Play (or PlayDelayed, delay included) until the clip ends or Stop.
        public bool isPlaying { get { return m_Playing; } }

        public void Play()
        {
            PlayDelayed(0f);
        }

        public void PlayDelayed(float delay)
        {
            if (m_Clip == null)
            {
                return;
            }
            m_Playing = true;
            m_Delay = Math.Max(0f, delay);
            m_Time = 0f;
        }

        public void Stop()
        {
            m_Playing = false;
            m_Time = 0f;
        }

        void OnEnable()
        {
            if (m_PlayOnAwake)
            {
                Play();
            }
        }

        // A disabled source stops, as in Unity.
        void OnDisable()
        {
            Stop();
        }

        void Update()
        {
            if (!m_Playing)
            {
                return;
            }
            if (m_Clip == null)
            {
                Stop();
                return;
            }
            float dt = Time.unscaledDeltaTime;
            float wait = Math.Min(m_Delay, dt);
            m_Delay -= wait;
            m_Time += dt - wait;
            float length = m_Clip.length;
            if (m_Time >= length)
            {
                if (m_Loop && length > 0f)
                {
                    m_Time %= length;
                }
                else
                {
                    Stop();
                }
            }
        }
    }
}
