// Stand-in for Unity's math types AnimationCurve, Keyframe and WrapMode: real math. A curve is a time-sorted list
// of keys evaluated piecewise with cubic Hermite interpolation from the keys' tangents; outside the keys the pre/post
// wrap modes clamp, loop or ping-pong.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode
    {
        Default = 0,
        Once = 1,
        Clamp = 1,
        Loop = 2,
        PingPong = 4,
        ClampForever = 8,
    }

    /// <summary>
    /// Unity's Keyframe also carries in and out weights and a weighted mode; this stub has none, so
    /// every segment is evaluated as an unweighted Hermite curve from the two tangents alone.
    /// </summary>
    public struct Keyframe
    {
        public float time { get; set; }
        public float value { get; set; }
        public float inTangent { get; set; }
        public float outTangent { get; set; }

        public Keyframe(float time, float value) : this(time, value, 0f, 0f)
        {
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    /// <summary>
    /// Unity's AnimationCurve also has MoveKey, RemoveKey, SmoothTangents and the Linear, EaseInOut
    /// and Constant factory methods; this stub has none of them.
    /// </summary>
    [Serializable]
    public class AnimationCurve
    {
        List<Keyframe> m_keys = new List<Keyframe>();

        public AnimationCurve()
        {
        }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public WrapMode preWrapMode { get; set; } = WrapMode.ClampForever;
        public WrapMode postWrapMode { get; set; } = WrapMode.ClampForever;

        public Keyframe[] keys
        {
            get { return m_keys.ToArray(); }
            set
            {
                m_keys = new List<Keyframe>(value ?? new Keyframe[0]);
                m_keys.Sort((a, b) => a.time.CompareTo(b.time));
            }
        }

        public int length { get { return m_keys.Count; } }
        public Keyframe this[int index] { get { return m_keys[index]; } }

        // Inserts the key in time order and returns its index (-1 if a key already has that time).
        public int AddKey(Keyframe key)
        {
            int i = 0;
            while (i < m_keys.Count && m_keys[i].time < key.time)
            {
                i++;
            }
            if (i < m_keys.Count && m_keys[i].time == key.time)
            {
                return -1;
            }
            m_keys.Insert(i, key);
            return i;
        }

        public int AddKey(float time, float value) { return AddKey(new Keyframe(time, value)); }

        public float Evaluate(float time)
        {
            int n = m_keys.Count;
            if (n == 0)
            {
                return 0f;
            }
            Keyframe first = m_keys[0];
            Keyframe last = m_keys[n - 1];
            float span = last.time - first.time;
            if (n == 1 || span <= 0f)
            {
                return first.value;
            }
            if (time < first.time || time > last.time)
            {
                WrapMode mode = time < first.time ? preWrapMode : postWrapMode;
                if (mode == WrapMode.Loop)
                {
                    time = first.time + Mathf.Repeat(time - first.time, span);
                }
                else if (mode == WrapMode.PingPong)
                {
                    time = first.time + Mathf.PingPong(time - first.time, span);
                }
                else
                {
                    return time < first.time ? first.value : last.value;
                }
            }
            int i = 0;
            while (i < n - 2 && time > m_keys[i + 1].time)
            {
                i++;
            }
            return Hermite(m_keys[i], m_keys[i + 1], time);
        }

        static float Hermite(Keyframe k0, Keyframe k1, float time)
        {
            float dt = k1.time - k0.time;
            // An infinite tangent makes a step: the value holds until the next key.
            if (dt <= 0f || float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
            {
                return k0.value;
            }
            float s = (time - k0.time) / dt;
            float s2 = s * s, s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * k0.value + (s3 - 2f * s2 + s) * k0.outTangent * dt
                + (-2f * s3 + 3f * s2) * k1.value + (s3 - s2) * k1.inTangent * dt;
        }
    }
}
