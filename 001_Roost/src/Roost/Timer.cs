using UnityEngine;

namespace Roost
{
    /// <summary>
    /// Countdown in game time (Time.time), started when it is made.
    /// </summary>
    public class Timer
    {
        private readonly float m_startTime;
        private readonly float m_durationSeconds;

        public Timer(float seconds)
        {
            m_startTime = Time.time;
            m_durationSeconds = seconds;
        }

        public bool HasElapsed
        {
            get { return Time.time >= m_startTime + m_durationSeconds; }
        }

        /// <summary>
        /// 0 when started, 1 once elapsed (a zero-length timer is at 1 at once).
        /// </summary>
        public float Progress01
        {
            get { return m_durationSeconds > 0f ? Mathf.Clamp01((Time.time - m_startTime) / m_durationSeconds) : 1f; }
        }

        public float SecondsRemaining
        {
            get { return Mathf.Max(m_startTime + m_durationSeconds - Time.time, 0f); }
        }
    }
}
