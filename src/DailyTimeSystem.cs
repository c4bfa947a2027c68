using System;

/// <summary>
/// The daily reset clock of the lobby: daily quests and rewards are renewed at PlayerPM.dailyFreshTime, a Unix time
/// in seconds that the lobby pushes (and moves on to the next day at each reset).
/// </summary>
public class DailyTimeSystem : Singleton<DailyTimeSystem>
{
    /// <summary>Seconds left until the next daily reset (zero or less once it has passed).</summary>
    public float LeftTime
    {
        get
        {
            DateTime epoch = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            long freshTime = ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM().dailyFreshTime;
            DateTime resetAt = epoch.Add(TimeSpan.FromSeconds((double)freshTime));
            return (float)resetAt.Subtract(DateTime.Now).TotalSeconds;
        }
    }
}
