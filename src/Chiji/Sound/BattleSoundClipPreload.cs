using System.Collections.Generic;
using Chiji.Game.Data;
using UnityEngine;

namespace Chiji.Sound
{
    /// <summary>
    /// The battle's sound clips by sound id (the Id of the Sound table), loaded once and kept for the battle,
    /// with the volume and hearing distance that the Sound table gives each id.
    /// </summary>
    public class BattleSoundClipPreload : Singleton<BattleSoundClipPreload>
    {
        /// <summary>Sound ids of the battle's own sounds.</summary>
        public enum E_AUDIO_CLIP_ID
        {
            E_BULLET_HIT = 3,
            E_OPEN_PARACHUTE = 6,
            E_WIND = 8,
            E_EXPLOSION = 9,
            E_HURT_MALE = 10,
            E_HURT_FEMALE = 11,
            E_TITAN_DROP = 17,
            E_TITAN_ENERGE = 18,
            E_TITAN_BATTERY = 19,
            E_MAX,
        }

        /// <summary>Sound ids of the airplane sounds.</summary>
        public enum PreloadSound
        {
            FlyAir = 1,
            Parachute = 2,
        }

        /// <summary>Folder of the sound clips; a clip is named after its sound id.</summary>
        private const string kClipFolder = "Exporter/Common/Sound/";

        private readonly Dictionary<int, AudioClip> m_clips = new Dictionary<int, AudioClip>();

        /// <summary>Loads the clips of the battle's own sounds ahead of use.</summary>
        public void Preload()
        {
            foreach (int id in System.Enum.GetValues(typeof(E_AUDIO_CLIP_ID)))
            {
                if (id < (int)E_AUDIO_CLIP_ID.E_MAX)
                {
                    GetAudioClip(id);
                }
            }
            foreach (int id in System.Enum.GetValues(typeof(PreloadSound)))
            {
                GetAudioClip(id);
            }
        }

        public AudioClip GetAudioClip(int id)
        {
            if (id <= 0)
            {
                return null;
            }
            AudioClip clip;
            if (!m_clips.TryGetValue(id, out clip) || clip == null)
            {
                clip = Resources.Load<AudioClip>(kClipFolder + id);
                m_clips[id] = clip;
            }
            return clip;
        }

        public AudioClip GetAudioClip(E_AUDIO_CLIP_ID id)
        {
            return GetAudioClip((int)id);
        }

        public AudioClip GetAudioClip(SoundID id)
        {
            return GetAudioClip((int)id);
        }

        /// <summary>
        /// The volume and hearing distance of a sound id from the Sound table; both stay as given when the
        /// table has no such id.
        /// </summary>
        public void GetSoundInfo(int id, ref float volume, ref float maxDistance)
        {
            io.dranonix.chiji.fbs.Sound info;
            if (StaticDataManager.instance.getSound(id, out info))
            {
                volume = info.Volume;
                maxDistance = info.MaxDistance;
            }
        }

        /// <summary>The host player's cry when hurt, by the agent's gender.</summary>
        public void PlayHurtSE(bool male)
        {
            int id = (int)(male ? E_AUDIO_CLIP_ID.E_HURT_MALE : E_AUDIO_CLIP_ID.E_HURT_FEMALE);
            float volume = 1.0f;
            float maxDistance = 50.0f;
            GetSoundInfo(id, ref volume, ref maxDistance);
            SoundManager.instance.PlayUISound(GetAudioClip(id), volume);
        }

        public override void UnInit()
        {
            m_clips.Clear();
        }
    }
}
