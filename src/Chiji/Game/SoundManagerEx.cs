using Chiji.Sound;
using UnityEngine;

namespace Chiji.Game
{
    /// <summary>
    /// Plays short effect sounds of the battle by sound id (impacts, pick-ups) at a place or on a transform,
    /// with the volume and distance of the Sound table.
    /// </summary>
    public class SoundManagerEx : MonoSingleton<SoundManagerEx>
    {
        public void PlaySoundEfx(int soundId, Transform parent)
        {
            Play(soundId, parent);
        }

        public void PlaySoundEfx(int soundId, Vector3 position)
        {
            AudioComponent sound = Play(soundId, null);
            if (sound != null)
            {
                sound.transform.position = position;
            }
        }

        private AudioComponent Play(int soundId, Transform parent)
        {
            AudioClip clip = BattleSoundClipPreload.instance.GetAudioClip(soundId);
            float volume = 1.0f;
            float maxDistance = 50.0f;
            BattleSoundClipPreload.instance.GetSoundInfo(soundId, ref volume, ref maxDistance);
            AudioComponent sound = SoundManager.instance.PlaySoundEx(clip, volume, false, false, parent != null ? parent : transform);
            if (sound != null)
            {
                sound.Set3DMaxDistance(maxDistance);
            }
            return sound;
        }
    }
}
