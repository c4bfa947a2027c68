using Admob;
using UnityEngine;

/// <summary>
/// Rewarded video ads through the AdMob SDK; the reward itself is granted by the server.
/// </summary>
public class AdmobCtrl : MonoSingleton<AdmobCtrl>
{
    public void LoadRewardVideo()
    {
        RewardVideoAd.Load();
    }

    public bool IsRewardVideoReady()
    {
        return RewardVideoAd.isLoaded;
    }

    public void PlayRewardVideo()
    {
        if (!IsRewardVideoReady())
        {
            Debug.LogWarning("[AdmobCtrl] no reward video is ready");
            return;
        }
        RewardVideoAd.Show();
    }
}
