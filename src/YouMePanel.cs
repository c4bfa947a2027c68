/*
 * Drives the speaker and microphone buttons for team voice chat through the YouMe voice API.
 * Initialize looks up both button images, keeps each button's own sprite as its normal look and
 * its child Image's sprite as its off look, and registers click handlers. When IsVoiceOpen reports
 * false, both buttons are hidden and setup stops. Otherwise it enters the voice room and starts
 * with speaker and microphone muted.
 */
using Chiji.cache.proxy_model;
using Chiji.Game.Player;
using UnityEngine;
using UnityEngine.UI;
using Chiji.Gameplay.UI;

/// <summary>
/// Youme
/// </summary>
public class YouMePanel : MonoBehaviour
{
    public Image SpeakerImg;
    public Image MicImg;
    public Text DebugText;

    public const int s_enable_count = 3;
    public const float s_click_interval = 1.0f;

    /// <summary>
    /// On/off state is held only by which sprite each button shows. isSpeakerOn and isMicOn compare
    /// against the normal sprites.
    /// </summary>
    private Sprite speakerNormal;
    private Sprite speakerOff;
    private Sprite micNormal;
    private Sprite micOff;

    float lastClick = 0;

    public void Initialize()
    {
        SpeakerImg = gameObject.FindChildComponent<Image>("SpeakerBtn");
        speakerNormal = SpeakerImg.sprite;
        speakerOff = gameObject.FindChildComponent<Image>("SpeakerBtn/Image").sprite;

        MicImg = gameObject.FindChildComponent<Image>("MicBtn");
        micNormal = MicImg.sprite;
        micOff = gameObject.FindChildComponent<Image>("MicBtn/Image").sprite;

        UIEventListener.Get(SpeakerImg.gameObject).SetEvent(UIEventType.PointerClick, OnSpeakerBtnClick);
        UIEventListener.Get(MicImg.gameObject).SetEvent(UIEventType.PointerClick, OnMicBtnClick);
        if (!IsVoiceOpen())
        {
            SpeakerImg.gameObject.SetActiveSafely(false);
            MicImg.gameObject.SetActiveSafely(false);
            return;
        }
        EnterRoom();
        
        closeSpeakerMic();
    }

    /// <summary>
    /// Mutes both channels in the voice API and switches both buttons to their off sprites, so
    /// isSpeakerOn and isMicOn then return false.
    /// </summary>
    void closeSpeakerMic()
    {
        YouMe.YouMeVoiceAPI.GetInstance().SetSpeakerMute(true);
        YouMe.YouMeVoiceAPI.GetInstance().SetMicrophoneMute(true);
        SpeakerImg.sprite = speakerOff;
        MicImg.sprite = micOff;
    }

    private void OnSpeakerBtnClick(UIEvent e)
    {
    }

    private void OnMicBtnClick(UIEvent e)
    {
    }

    public bool IsVoiceOpen()
    {
        return false;
    }

    public bool IsTeamFight()
    {
        var fightScene = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM();
        if(fightScene == null)
        {
            return false;
        }
        // Fight modes 2 and 3 count as team fights. No fight scene means false.
        if (fightScene.fightMode == 2 || fightScene.fightMode == 3)
        {
            return true;
        }
        return false;
    }

    public bool IsOldPlayer()
    {
        return true;
    }

    public bool IsServerOpen()
    {
        var scene = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM();
        if(scene == null)
        {
            return false;
        }
        // Reads the voice switch from the fight scene, and returns false when there is no scene.
        return scene.voiceChatToggle;
    }

    public void EnterRoom()
    {
        if (!IsVoiceOpen())
        {
            Debug.LogError("[YouMe] IsVoiceOpen false cannot Enter Room");
            return;
        }

        var scene = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM();
        var fightPlayer = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightPlayerPM();
        if(fightPlayer == null || scene == null)
        {
            return;
        }
        // The host uid is added once, and the loop skips the host while adding every other
        // teammate's uid as a ulong. For example, host 100 with members [100, 200, 300] gives 600,
        // so roomId is "LBS" + sceneUUId + "600". The sum does not depend on member order.
        ulong sumUid = (ulong)Singleton<CtiPlayerManager>.instance.HostPlayerID;
        for(int i= 0; i < fightPlayer.teamMembers.Count; ++i)
        {
            if(fightPlayer.teamMembers[i] == Singleton<CtiPlayerManager>.instance.HostPlayerID)
            {
                continue;
            }
            sumUid += (ulong)fightPlayer.teamMembers[i];
        }
        string roomId = string.Format("LBS{0}{1}", scene.sceneUUId, sumUid);
    }

    private bool isSpeakerOn()
    {
        if(SpeakerImg.sprite == speakerNormal)
        {
            return true;
        }
        return false;
    }

    private bool isMicOn()
    {
        if (MicImg.sprite == micNormal)
        {
            return true;
        }
        return false;
    }
}
