using Chiji.Network;
using UnityEngine;

/// <summary>
/// This client's statistics for one battle: the frame rate and the ping to the fight server, sampled once a
/// second from Begin() on, and sent to the fight server by Upload() when the result arrives (average frame rate,
/// average ping, number of ping samples, minutes played).
/// </summary>
public class UserStatData : MonoSingleton<UserStatData>
{
    private const float kSampleInterval = 1.0f;

    private bool running;
    private float beginTime;
    private float sampleTime;
    private int sampleFrames;
    private long fpsSum;
    private int fpsCount;
    private long pingSum;
    private int pingCount;

    public void Begin()
    {
        running = true;
        beginTime = Time.realtimeSinceStartup;
        sampleTime = 0f;
        sampleFrames = 0;
        fpsSum = 0;
        fpsCount = 0;
        pingSum = 0;
        pingCount = 0;
    }

    private void Update()
    {
        if (!running)
        {
            return;
        }
        sampleTime += Time.unscaledDeltaTime;
        ++sampleFrames;
        if (sampleTime < kSampleInterval)
        {
            return;
        }

        fpsSum += Mathf.RoundToInt(sampleFrames / sampleTime);
        ++fpsCount;
        sampleTime = 0f;
        sampleFrames = 0;

        if (CtiBaseNetworkClient<CtiAsyncClient>.hasInstance)
        {
            int ping = CtiBaseNetworkClient<CtiAsyncClient>.instance.ping;
            if (ping > 0)
            {
                pingSum += ping;
                ++pingCount;
            }
        }
    }

    /// <summary>
    /// Sends this battle's statistics, once per Begin().
    /// </summary>
    public void Upload()
    {
        if (!running)
        {
            return;
        }
        running = false;

        int fps = fpsCount > 0 ? (int)(fpsSum / fpsCount) : 0;
        int ping = pingCount > 0 ? (int)(pingSum / pingCount) : 0;
        int minute = (int)((Time.realtimeSinceStartup - beginTime) / 60f);
        Singleton<CtiCommoncmd>.instance.SendFightStat(
            (short)Mathf.Min(fps, short.MaxValue),
            (short)Mathf.Min(ping, short.MaxValue),
            (short)Mathf.Min(pingCount, short.MaxValue),
            (sbyte)Mathf.Min(minute, sbyte.MaxValue));
    }
}
