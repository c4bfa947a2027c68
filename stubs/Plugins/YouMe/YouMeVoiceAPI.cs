// Stand-in for the YouMe voice chat SDK (YouMe.YouMeVoiceAPI): there is no voice chat here; it keeps the volume
// and the speaker and microphone mute states it is given.
namespace YouMe
{
    public class YouMeVoiceAPI
    {
        private static readonly YouMeVoiceAPI s_Instance = new YouMeVoiceAPI();

        private uint m_Volume = 100;
        private bool m_SpeakerMute;
        private bool m_MicrophoneMute;

        public static YouMeVoiceAPI GetInstance()
        {
            return s_Instance;
        }

        public void SetVolume(uint volume)
        {
            m_Volume = volume;
        }

        public int GetVolume()
        {
            return (int)m_Volume;
        }

        public void SetSpeakerMute(bool mute)
        {
            m_SpeakerMute = mute;
        }

        public void SetMicrophoneMute(bool mute)
        {
            m_MicrophoneMute = mute;
        }
    }
}
