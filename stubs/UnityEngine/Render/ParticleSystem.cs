// Stand-in for Unity's UnityEngine.ParticleSystem: no particles are simulated; the system holds its settings and
// plays from Play until Stop (or until its duration and start lifetime have passed when not looping).
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        private bool m_Playing;
        private float m_StartTime;
        private bool m_Loop = true;
        private float m_Duration = 5f;
        private float m_StartLifetime = 5f;

        public struct MinMaxCurve
        {
            private float m_Constant;

            public MinMaxCurve(float constant) { m_Constant = constant; }

            public float constant { get { return m_Constant; } set { m_Constant = value; } }

            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        // A view on the system's main settings; setting through the copy changes the system, as in Unity.
        public struct MainModule
        {
            private readonly ParticleSystem m_System;

            internal MainModule(ParticleSystem system) { m_System = system; }

            public bool loop { get { return m_System.m_Loop; } set { m_System.m_Loop = value; } }
            /// <summary>
            /// Read-only here. Unity lets duration be set while the system is stopped.
            /// </summary>
            public float duration { get { return m_System.m_Duration; } }
            public MinMaxCurve startLifetime
            {
                get { return new MinMaxCurve(m_System.m_StartLifetime); }
                set { m_System.m_StartLifetime = value.constant; }
            }
        }

        public MainModule main { get { return new MainModule(this); } }

        public float startRotation { get; set; }

        public bool isPlaying
        {
            get { return m_Playing && (m_Loop || Time.time - m_StartTime < m_Duration + m_StartLifetime); }
        }

        public void Play()
        {
            if (!m_Playing) m_StartTime = Time.time;
            m_Playing = true;
        }

        public void Stop() { m_Playing = false; }

        public void Clear() { }
    }
}
