using System.Collections.Generic;
using UnityEngine;

namespace Chiji.Sound
{
    /// <summary>
    /// The interface's common sounds (button confirm ...), and the scene's audio listener outside battles
    /// (a battle hears through its own camera).
    /// </summary>
    public class CommonUISound : MonoSingleton<CommonUISound>
    {
        public enum E_AUDIO_CLIP_ID
        {
            E_OK,
        }

        /// <summary>Folder of the interface clips; a clip is named after its E_AUDIO_CLIP_ID member.</summary>
        private const string kClipFolder = "Exporter/UI/Sound/";

        private readonly Dictionary<E_AUDIO_CLIP_ID, AudioClip> m_clips = new Dictionary<E_AUDIO_CLIP_ID, AudioClip>();
        private AudioListener m_listener;

        public void Play(E_AUDIO_CLIP_ID id)
        {
            AudioClip clip;
            if (!m_clips.TryGetValue(id, out clip) || clip == null)
            {
                clip = Resources.Load<AudioClip>(kClipFolder + id.ToString());
                m_clips[id] = clip;
            }
            SoundManager.instance.PlayUISound(clip);
        }

        public void SetAudioListenerEnable(bool enable)
        {
            if (m_listener == null)
            {
                m_listener = gameObject.GetComponent<AudioListener>();
                if (m_listener == null)
                {
                    m_listener = gameObject.AddComponent<AudioListener>();
                }
            }
            m_listener.enabled = enable;
        }
    }
}
