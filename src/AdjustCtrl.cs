using System;
using System.Globalization;
using AdjustSdk;
using UnityEngine;

/// <summary>
/// Attribution events of the game, tracked through the Adjust SDK: plain event tokens, the count of battles
/// started and ended on this device, and a login on the day after the first one.
/// </summary>
public class AdjustCtrl : MonoSingleton<AdjustCtrl>
{
    private const string kBattleStartCountKey = "Adjust_BattleStartCount";
    private const string kBattleEndCountKey = "Adjust_BattleEndCount";
    private const string kFirstLoginDayKey = "Adjust_FirstLoginDay";
    private const string kSecondDayLoginKey = "Adjust_SecondDayLogin";
    private const string kDayFormat = "yyyyMMdd";

    public void TrackEvent(string eventToken)
    {
        if (string.IsNullOrEmpty(eventToken))
        {
            return;
        }
        Adjust.TrackEvent(eventToken);
    }

    /// <summary>
    /// One more battle started on this device: tracked with its number.
    /// </summary>
    public void EventBattleStartCount()
    {
        int count = PlayerPrefs.GetInt(kBattleStartCountKey, 0) + 1;
        PlayerPrefs.SetInt(kBattleStartCountKey, count);
        TrackEvent("BattleStartCount_" + count);
    }

    /// <summary>
    /// One more battle ended on this device: tracked with its number.
    /// </summary>
    public void EventBattleEndCount()
    {
        int count = PlayerPrefs.GetInt(kBattleEndCountKey, 0) + 1;
        PlayerPrefs.SetInt(kBattleEndCountKey, count);
        TrackEvent("BattleEndCount_" + count);
    }

    /// <summary>
    /// Remembers the day of the first login; a login on the following day is tracked, once.
    /// </summary>
    public void SecondDayLogin()
    {
        DateTime today = DateTime.Now.Date;
        string firstDay = PlayerPrefs.GetString(kFirstLoginDayKey, string.Empty);
        DateTime first;
        if (!DateTime.TryParseExact(firstDay, kDayFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out first))
        {
            PlayerPrefs.SetString(kFirstLoginDayKey, today.ToString(kDayFormat, CultureInfo.InvariantCulture));
            return;
        }
        if (today == first.AddDays(1) && PlayerPrefs.GetInt(kSecondDayLoginKey, 0) == 0)
        {
            PlayerPrefs.SetInt(kSecondDayLoginKey, 1);
            TrackEvent("SecondDayLogin");
        }
    }
}
