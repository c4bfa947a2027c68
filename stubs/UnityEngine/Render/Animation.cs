// Stand-in for Unity's legacy UnityEngine.Animation, AnimationState and AnimationClip: no curves are evaluated.
// Each clip has a state whose time runs at its speed from Play until it reaches an end of the clip, where the
// state stops and rewinds, as a clip that plays once does in Unity.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public AnimationClip() { }

        // Blank clips last one second.
        public float length { get; set; } = 1f;
    }

    public class AnimationState
    {
        private float m_BaseTime;
        private float m_Clock;
        private float m_Speed = 1f;
        internal bool m_Playing;

        internal AnimationState(AnimationClip clip)
        {
            this.clip = clip;
        }

        public AnimationClip clip { get; private set; }
        public string name { get { return clip.name; } }
        public float length { get { return clip.length; } }

        // Current time in the clip, running while the state plays.
        public float time
        {
            get { Update(); return m_Playing ? Mathf.Clamp(m_BaseTime + (Time.time - m_Clock) * m_Speed, 0f, length) : m_BaseTime; }
            set { Update(); m_BaseTime = value; m_Clock = Time.time; }
        }

        public float speed
        {
            get { return m_Speed; }
            set { float t = time; m_Speed = value; m_BaseTime = t; m_Clock = Time.time; }
        }

        internal bool isPlaying { get { Update(); return m_Playing; } }

        internal void Play()
        {
            float t = time;
            m_Playing = true;
            m_BaseTime = t;
            m_Clock = Time.time;
        }

        internal void Stop()
        {
            m_Playing = false;
            m_BaseTime = 0f;
        }

        // A state that has run past an end of its clip stops and rewinds.
        private void Update()
        {
            if (!m_Playing) return;
            float t = m_BaseTime + (Time.time - m_Clock) * m_Speed;
            if ((m_Speed > 0f && t >= length) || (m_Speed < 0f && t <= 0f)) Stop();
        }
    }

    public class Animation : Behaviour
    {
        private readonly Dictionary<string, AnimationState> m_States = new Dictionary<string, AnimationState>();

        public AnimationClip clip { get; set; } = new AnimationClip();

        // The state of a clip; a clip named in a blank model is a blank clip of that name.
        public AnimationState this[string name]
        {
            get
            {
                AnimationState state;
                if (!m_States.TryGetValue(name, out state))
                {
                    AnimationClip c = clip != null && clip.name == name ? clip : new AnimationClip();
                    c.name = name;
                    state = new AnimationState(c);
                    m_States[name] = state;
                }
                return state;
            }
        }

        public bool isPlaying
        {
            get
            {
                foreach (AnimationState s in m_States.Values) if (s.isPlaying) return true;
                return false;
            }
        }

        public bool IsPlaying(string name)
        {
            AnimationState s;
            return m_States.TryGetValue(name, out s) && s.isPlaying;
        }

        public bool Play()
        {
            if (clip == null) return false;
            return Play(clip.name);
        }

        // Plays the clip from its state's current time, stopping the others.
        public bool Play(string animation)
        {
            AnimationState target = this[animation];
            foreach (AnimationState s in m_States.Values) if (s != target && s.m_Playing) s.Stop();
            target.Play();
            return true;
        }

        public void Stop()
        {
            foreach (AnimationState s in m_States.Values) s.Stop();
        }
    }
}
