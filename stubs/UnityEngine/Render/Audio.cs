// Stand-in for Unity's UnityEngine.AudioClip, AudioSource and AudioListener: nothing is heard; a source holds its
// settings and reports playing from Play until its clip's length has passed (or until Stop, when it loops).
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public AudioClip() { }

        // Blank clips last one second.
        public float length { get; set; } = 1f;
    }

    public class AudioSource : Behaviour
    {
        private bool m_Playing;
        private float m_StartTime;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public float spatialBlend { get; set; }
        public float maxDistance { get; set; } = 500f;
        public bool playOnAwake { get; set; } = true;

        public bool isPlaying
        {
            get
            {
                if (!m_Playing) return false;
                if (loop || clip == null) return clip != null;
                float p = Mathf.Abs(pitch) > 0f ? Mathf.Abs(pitch) : 1f;
                return (Time.time - m_StartTime) * p < clip.length;
            }
        }

        public void Play()
        {
            m_Playing = true;
            m_StartTime = Time.time;
        }

        public void Stop()
        {
            m_Playing = false;
        }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }
}
