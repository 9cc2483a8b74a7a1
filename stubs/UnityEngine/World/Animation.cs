// Stand-in for Unity's legacy animation system (Animation, AnimationState, AnimationClip, AnimationEvent): nothing is
// posed or drawn, but states keep real time, speed, weight, layer and wrap mode, advance by Time.deltaTime * speed in
// the component's Update, cross-fade and blend their weights, stop at the clip's end (Once) and send each
// AnimationEvent of the clip with gameObject.SendMessage when the playing state's time passes it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class AnimationEvent
    {
        public string functionName { get; set; }
        public float time { get; set; }
        public string stringParameter { get; set; }
        public float floatParameter { get; set; }
        public int intParameter { get; set; }
        public Object objectReferenceParameter { get; set; }
        public SendMessageOptions messageOptions { get; set; } = SendMessageOptions.RequireReceiver;
        public AnimationState animationState { get; internal set; }
    }

    /// <summary>
    /// AnimationClip derives straight from Object here, unlike Unity, where it is a Motion. This
    /// stub also has no legacy flag, so any clip plays, while Unity's Animation component refuses
    /// clips that are not marked as legacy.
    /// </summary>
    public sealed class AnimationClip : Object
    {
        // Every clip made in this process, so that an Animation can find a clip by name (see Animation.GetState).
        static readonly List<WeakReference<AnimationClip>> s_Loaded = new List<WeakReference<AnimationClip>>();

        float m_Length = 1f;
        WrapMode m_WrapMode = WrapMode.Default;
        List<AnimationEvent> m_Events = new List<AnimationEvent>();

        public AnimationClip()
        {
            s_Loaded.Add(new WeakReference<AnimationClip>(this));
        }

        // Read-only in Unity (it comes from the imported curves); settable here so the host can give a blank clip
        // its real length. Blank clips last 1 second.
        public float length { get { return m_Length; } set { m_Length = value; } }
        public WrapMode wrapMode { get { return m_WrapMode; } set { m_WrapMode = value; } }
        public AnimationEvent[] events
        {
            get { return m_Events.ToArray(); }
            set { m_Events = new List<AnimationEvent>(value ?? new AnimationEvent[0]); }
        }

        public void AddEvent(AnimationEvent evt)
        {
            m_Events.Add(evt);
        }

        internal static AnimationClip FindLoaded(string name)
        {
            // The newest first: after EngineHost.Reset the clips of the current run win over stale ones.
            s_Loaded.RemoveAll(w => !w.TryGetTarget(out AnimationClip c) || c == null);
            for (int i = s_Loaded.Count - 1; i >= 0; i--)
            {
                if (s_Loaded[i].TryGetTarget(out AnimationClip c) && c.name == name)
                {
                    return c;
                }
            }
            return null;
        }
    }

    public sealed class AnimationState
    {
        readonly Animation m_Owner;
        readonly List<Transform> m_Mixing = new List<Transform>();
        bool m_Enabled;
        float m_Time;
        float m_TargetWeight;
        float m_FadeRate;           // weight units per second; 0 = no fade running
        bool m_StopWhenFaded;
        bool m_FromHere;            // the next advance also fires events lying exactly at the current time
        internal int m_Generation;  // bumped on stop/restart so that event dispatch notices it

        internal AnimationState(Animation owner, AnimationClip clip, string name)
        {
            m_Owner = owner;
            this.clip = clip;
            this.name = name;
            speed = 1f;
            wrapMode = clip.wrapMode != WrapMode.Default ? clip.wrapMode : owner.wrapMode;
        }

        public AnimationClip clip { get; }
        public string name { get; set; }
        public float speed { get; set; }
        public int layer { get; set; }
        public float weight { get; set; }
        public WrapMode wrapMode { get; set; }
        public float length { get { return clip.length; } }

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (value && !m_Enabled)
                {
                    m_FromHere = true;
                }
                m_Enabled = value;
            }
        }

        public float time
        {
            get { return m_Time; }
            set { m_Time = value; m_FromHere = true; }
        }

        public float normalizedTime
        {
            get { return length > 0f ? m_Time / length : 0f; }
            set { time = value * length; }
        }

        // Kept for the record; nothing is posed here, so it has no further effect.
        public void AddMixingTransform(Transform mix, bool recursive = true)
        {
            m_Mixing.Add(mix);
        }

        internal void Start(float startWeight)
        {
            if (!m_Enabled)
            {
                enabled = true;
                weight = startWeight;
            }
            m_FadeRate = 0f;
            m_StopWhenFaded = false;
        }

        internal void Halt()
        {
            m_Enabled = false;
            m_Time = 0f;
            weight = 0f;
            m_FadeRate = 0f;
            m_StopWhenFaded = false;
            m_Generation++;
        }

        internal void FadeTo(float target, float seconds, bool stopWhenFaded)
        {
            m_TargetWeight = target;
            m_StopWhenFaded = stopWhenFaded;
            if (seconds <= 0f)
            {
                weight = target;
                m_FadeRate = float.PositiveInfinity;
            }
            else
            {
                m_FadeRate = Math.Abs(target - weight) / seconds;
            }
        }

        internal void UpdateWeight(float dt)
        {
            if (m_FadeRate > 0f)
            {
                weight = Mathf.MoveTowards(weight, m_TargetWeight, m_FadeRate * dt);
                if (weight == m_TargetWeight)
                {
                    m_FadeRate = 0f;
                    if (m_StopWhenFaded && weight <= 0f)
                    {
                        Halt();
                    }
                }
            }
        }

        internal void Advance(float dt)
        {
            int generation = m_Generation;
            float prev = m_Time;
            float cur = prev + dt * speed;
            bool inclusive = m_FromHere;
            m_FromHere = false;
            m_Time = cur;

            float len = length;
            bool looping = (wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong) && len > 0f;
            foreach (AnimationEvent e in DueEvents(prev, cur, inclusive, looping, len))
            {
                if (generation != m_Generation || !m_Enabled)
                {
                    return;
                }
                m_Owner.FireEvent(this, e);
            }
            if (generation != m_Generation || !m_Enabled)
            {
                return;
            }
            bool once = wrapMode == WrapMode.Once || wrapMode == WrapMode.Default;
            if (once && (speed >= 0f ? m_Time >= len : m_Time <= 0f))
            {
                Halt();
            }
        }

        IEnumerable<AnimationEvent> DueEvents(float prev, float cur, bool inclusive, bool looping, float len)
        {
            AnimationEvent[] events = clip.events;
            if (events.Length == 0 || prev == cur && !inclusive)
            {
                return new AnimationEvent[0];
            }
            bool forward = cur >= prev;
            float lo = Math.Min(prev, cur), hi = Math.Max(prev, cur);
            var due = new List<KeyValuePair<float, AnimationEvent>>();
            int firstLoop = looping ? Math.Max(0, (int)Math.Floor(lo / len)) : 0;
            int lastLoop = looping ? (int)Math.Floor(hi / len) : 0;
            for (int k = firstLoop; k <= lastLoop; k++)
            {
                foreach (AnimationEvent e in events)
                {
                    float t = k * len + e.time;
                    bool passed = forward
                        ? (t > prev || inclusive && t == prev) && t <= cur
                        : (t < prev || inclusive && t == prev) && t >= cur;
                    if (passed)
                    {
                        due.Add(new KeyValuePair<float, AnimationEvent>(t, e));
                    }
                }
            }
            return (forward ? due.OrderBy(p => p.Key) : due.OrderByDescending(p => p.Key)).Select(p => p.Value).ToList();
        }
    }

    /// <summary>
    /// Unlike Unity's Animation, this stub does not implement IEnumerable, so a foreach over the
    /// component's states does not compile against it.
    /// </summary>
    public sealed class Animation : Behaviour
    {
        AnimationClip m_Animation;
        AnimationClip[] m_Animations = new AnimationClip[0];
        WrapMode m_WrapMode = WrapMode.Default;
        bool m_PlayAutomatically = true;
        [NonSerialized] List<AnimationState> m_States;

        public AnimationClip clip { get { return m_Animation; } set { m_Animation = value; } }
        public bool playAutomatically { get { return m_PlayAutomatically; } set { m_PlayAutomatically = value; } }
        public WrapMode wrapMode { get { return m_WrapMode; } set { m_WrapMode = value; } }

        public AnimationState this[string name] { get { return GetState(name); } }

        public bool isPlaying { get { return States().Any(s => s.enabled); } }

        public bool IsPlaying(string name)
        {
            AnimationState s = GetState(name);
            return s != null && s.enabled;
        }

        public bool Play()
        {
            return m_Animation != null && Play(m_Animation.name);
        }

        // Plays at full weight and stops the other states of its layer; a state already playing is not rewound.
        public bool Play(string animation)
        {
            // Only the StopSameLayer behaviour of Unity's Play exists here, since there is no
            // PlayMode overload, so Unity's StopAll mode cannot be asked for.
            AnimationState state = Require(animation);
            if (state == null)
            {
                return false;
            }
            foreach (AnimationState other in States())
            {
                if (other != state && other.layer == state.layer && other.enabled)
                {
                    other.Halt();
                }
            }
            state.Start(1f);
            state.weight = 1f;
            return true;
        }

        public void CrossFade(string animation, float fadeLength = 0.3f)
        {
            AnimationState state = Require(animation);
            if (state == null)
            {
                return;
            }
            foreach (AnimationState other in States())
            {
                if (other != state && other.layer == state.layer && other.enabled)
                {
                    other.FadeTo(0f, fadeLength, true);
                }
            }
            state.Start(0f);
            state.FadeTo(1f, fadeLength, false);
        }

        // Fades one state's weight without touching the others; fading to 0 stops the state when it gets there.
        public void Blend(string animation, float targetWeight = 1f, float fadeLength = 0.3f)
        {
            AnimationState state = Require(animation);
            if (state == null || !state.enabled && targetWeight <= 0f)
            {
                return;
            }
            state.Start(0f);
            state.FadeTo(targetWeight, fadeLength, targetWeight <= 0f);
        }

        public void Stop()
        {
            foreach (AnimationState s in States())
            {
                s.Halt();
            }
        }

        public void Stop(string name)
        {
            AnimationState s = GetState(name);
            if (s != null)
            {
                s.Halt();
            }
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            m_Animations = m_Animations.Concat(new[] { clip }).ToArray();
            List<AnimationState> states = States();
            states.RemoveAll(s => s.name == newName);
            states.Add(new AnimationState(this, clip, newName));
        }

        public AnimationClip GetClip(string name)
        {
            AnimationState s = GetState(name);
            return s != null ? s.clip : null;
        }

        List<AnimationState> States()
        {
            if (m_States == null)
            {
                m_States = new List<AnimationState>();
                foreach (AnimationClip c in new[] { m_Animation }.Concat(m_Animations))
                {
                    if (c != null && !m_States.Any(s => s.name == c.name))
                    {
                        m_States.Add(new AnimationState(this, c, c.name));
                    }
                }
            }
            return m_States;
        }

        // A state for every clip of this component; a name it lacks gets a state on demand if a clip of that name
        // exists anywhere in the process (the blank placeholder clips are not added to the component by hand).
        AnimationState GetState(string name)
        {
            AnimationState state = States().FirstOrDefault(s => s.name == name);
            if (state == null && name != null)
            {
                AnimationClip found = AnimationClip.FindLoaded(name);
                if (found != null)
                {
                    AddClip(found, name);
                    state = m_States[m_States.Count - 1];
                }
            }
            return state;
        }

        AnimationState Require(string name)
        {
            AnimationState state = GetState(name);
            if (state == null)
            {
                Debug.LogError("The animation state " + name + " could not be played because it couldn't be found!", this);
            }
            return state;
        }

        void Start()
        {
            if (m_PlayAutomatically)
            {
                Play();
            }
        }

        /// <summary>
        /// Unity advances legacy animation in the engine after the Update calls, not through an
        /// Update message on the component. Here it runs in this component's own Update.
        /// </summary>
        void Update()
        {
            float dt = Time.deltaTime;
            foreach (AnimationState s in States().ToArray())
            {
                if (s.enabled)
                {
                    s.Advance(dt);
                }
            }
            foreach (AnimationState s in States().ToArray())
            {
                if (s.enabled)
                {
                    s.UpdateWeight(dt);
                }
            }
        }

        // Unity passes the parameter that the receiving method takes: the event itself, or its float, int, string
        // or object parameter.
        internal void FireEvent(AnimationState state, AnimationEvent e)
        {
            if (string.IsNullOrEmpty(e.functionName))
            {
                return;
            }
            e.animationState = state;
            MethodInfo receiver = FindReceiver(e.functionName);
            ParameterInfo[] parameters = receiver != null ? receiver.GetParameters() : new ParameterInfo[0];
            if (parameters.Length == 0)
            {
                gameObject.SendMessage(e.functionName, e.messageOptions);
                return;
            }
            Type type = parameters[0].ParameterType;
            object arg = type == typeof(AnimationEvent) ? e
                : type == typeof(float) ? e.floatParameter
                : type == typeof(int) ? e.intParameter
                : type == typeof(string) ? e.stringParameter
                : type.IsEnum ? Enum.ToObject(type, e.intParameter)
                : (object)e.objectReferenceParameter;
            gameObject.SendMessage(e.functionName, arg, e.messageOptions);
        }

        MethodInfo FindReceiver(string functionName)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            foreach (Component c in GetComponents<Component>())
            {
                for (Type t = c.GetType(); t != null && t != typeof(Component); t = t.BaseType)
                {
                    MethodInfo m = t.GetMethods(flags).FirstOrDefault(mi => mi.Name == functionName && mi.GetParameters().Length <= 1);
                    if (m != null)
                    {
                        return m;
                    }
                }
            }
            return null;
        }
    }
}
