using System.Collections.Generic;
using UnityEngine;

namespace Chiji.Sound
{
    /// <summary>
    /// Plays the game's sounds: 3D sounds placed on a transform of the world (PlaySoundEx) and 2D interface
    /// sounds (PlayUISound, which returns a handle to reach the sound again).
    /// </summary>
    public class SoundManager : MonoSingleton<SoundManager>
    {
        private readonly Dictionary<int, AudioComponent> m_uiSounds = new Dictionary<int, AudioComponent>();
        private int m_nextUISoundID = 1;

        /// <summary>
        /// Plays <paramref name="clip"/> at <paramref name="parent"/>, following it (or at the manager when parent
        /// is null); a 2D sound is heard the same everywhere. Returns the playing sound, or null without a clip.
        /// </summary>
        public AudioComponent PlaySoundEx(AudioClip clip, float volume, bool loop, bool is2D, Transform parent)
        {
            if (clip == null)
            {
                return null;
            }
            GameObject go = new GameObject("Sound_" + clip.name);
            go.transform.SetParent(parent != null ? parent : transform, false);
            AudioComponent sound = go.AddComponent<AudioComponent>();
            sound.Play(clip, volume, loop, is2D);
            return sound;
        }

        /// <summary>Plays an interface (2D) sound; returns its handle for GetUISoundAudio, 0 without a clip.</summary>
        public int PlayUISound(AudioClip clip, float volume = 1.0f, bool loop = false)
        {
            AudioComponent sound = PlaySoundEx(clip, volume, loop, true, transform);
            if (sound == null)
            {
                return 0;
            }
            int id = m_nextUISoundID++;
            m_uiSounds[id] = sound;
            return id;
        }

        /// <summary>The interface sound of a handle while it still plays, else null.</summary>
        public AudioComponent GetUISoundAudio(int id)
        {
            AudioComponent sound;
            if (m_uiSounds.TryGetValue(id, out sound))
            {
                if (sound != null)
                {
                    return sound;
                }
                m_uiSounds.Remove(id);
            }
            return null;
        }
    }
}
