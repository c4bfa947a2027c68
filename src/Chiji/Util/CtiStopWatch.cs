using System.Diagnostics;

namespace Chiji.Util
{
    /// <summary>
    /// Millisecond stopwatch on real time, usable as a default-initialised field.
    /// ElapsedTime() = baseTicks (ms counted before) + the time since Start while running.
    /// </summary>
    public struct CtiStopWatch
    {
        /// <summary>Milliseconds already counted before the current run.</summary>
        public long baseTicks;

        private long m_startStamp;
        private long m_lastDeltaStamp;
        private bool m_started;

        public bool isStarted
        {
            get { return m_started; }
        }

        private static long Now()
        {
            return Stopwatch.GetTimestamp();
        }

        private static long StampToMs(long stamps)
        {
            return stamps * 1000L / Stopwatch.Frequency;
        }

        public void Start()
        {
            if (m_started)
            {
                return;
            }
            m_startStamp = Now();
            m_lastDeltaStamp = m_startStamp;
            m_started = true;
        }

        public void Stop()
        {
            if (!m_started)
            {
                return;
            }
            baseTicks += StampToMs(Now() - m_startStamp);
            m_started = false;
        }

        /// <summary>Back to zero, stopped.</summary>
        public void Reset()
        {
            baseTicks = 0;
            m_started = false;
            m_startStamp = 0;
            m_lastDeltaStamp = 0;
        }

        /// <summary>Milliseconds counted so far.</summary>
        public int ElapsedTime()
        {
            long ms = baseTicks;
            if (m_started)
            {
                ms += StampToMs(Now() - m_startStamp);
            }
            return (int)ms;
        }

        /// <summary>
        /// Whole milliseconds since the previous call (or since Start), at most <paramref name="maxDeltaMs"/>;
        /// the part of a millisecond left over counts in the next call. 0 while stopped.
        /// </summary>
        public int UpdateDelta(int maxDeltaMs)
        {
            if (!m_started)
            {
                return 0;
            }
            long now = Now();
            long delta = StampToMs(now - m_lastDeltaStamp);
            if (delta > maxDeltaMs)
            {
                m_lastDeltaStamp = now;
                return maxDeltaMs;
            }
            m_lastDeltaStamp += delta * Stopwatch.Frequency / 1000L;
            return (int)delta;
        }
    }
}
