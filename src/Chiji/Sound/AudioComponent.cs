using UnityEngine;

namespace Chiji.Sound
{
    /// <summary>
    /// One playing sound: an AudioSource on its own object. A sound that does not loop removes its object
    /// when it has played out; Stop removes it at once.
    /// </summary>
    public class AudioComponent : MonoBehaviour
    {
        private AudioSource m_source;

        internal AudioSource source
        {
            get
            {
                if (m_source == null)
                {
                    m_source = gameObject.GetComponent<AudioSource>();
                    if (m_source == null)
                    {
                        m_source = gameObject.AddComponent<AudioSource>();
                    }
                }
                return m_source;
            }
        }

        /// <summary>Starts <paramref name="clip"/>; a 3D sound fades with the distance to the listener.</summary>
        internal void Play(AudioClip clip, float volume, bool loop, bool is2D)
        {
            AudioSource s = source;
            s.playOnAwake = false;
            s.clip = clip;
            s.volume = volume;
            s.loop = loop;
            s.spatialBlend = is2D ? 0f : 1f;
            s.Play();
        }

        internal bool isPlaying
        {
            get { return m_source != null && m_source.isPlaying; }
        }

        /// <summary>Distance beyond which the sound is no longer heard.</summary>
        public void Set3DMaxDistance(float maxDistance)
        {
            source.maxDistance = maxDistance;
        }

        public void Stop()
        {
            if (m_source != null)
            {
                m_source.Stop();
            }
            Destroy(gameObject);
        }

        private void Update()
        {
            if (m_source != null && !m_source.loop && !m_source.isPlaying)
            {
                Destroy(gameObject);
            }
        }
    }
}
