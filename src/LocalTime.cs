/*
 * Counts down to an end moment and formats the remaining time as hours, minutes and seconds. The
 * end is set either from an epoch timestamp in seconds or as a number of seconds from now. Every
 * read compares it with DateTime.Now.
 */
using System;
using UnityEngine;

public class LocalTime {
	public LocalTime (){}

	private DateTime nowDataTime;//当前时间
	private DateTime endDataTime;//结束时间点

	//获得当前时间
	private DateTime GetLocalTimeNow(){
		return nowDataTime = DateTime.Now;
	}


	//获得距离结束时间的剩余时间 返回 string类型装
	public string GetRemainTimeFormat(){
		if (!IsTimeEnd ()) {
			TimeSpan ts = GetRemainTime ();
			// Whole days are dropped: 1 day 2 h 3 m 4 s prints as 2:03:04, while the WithDays
			// variant prints 26:03:04.
			return string.Format("{0}:{1:D2}:{2:D2}",ts.Hours,ts.Minutes,ts.Seconds);
		}
		return string.Empty;
	}

	public string GetRemainTimeFormatWithDays(){
		if (!IsTimeEnd ()) {
			TimeSpan ts = GetRemainTime ();
			return string.Format("{0:D2}:{1:D2}:{2:D2}",ts.Days*24+ts.Hours,ts.Minutes,ts.Seconds);
		}
		return string.Empty;
	}
    //输入一个包含时间的时间戳  输入结束时间
    public void SetEndTime(int timeStamp)
    {
        // The epoch is converted to local time first, so the end time is local, like the
        // DateTime.Now it is compared with.
        DateTime dateTimeStart = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
        TimeSpan ts = TimeSpan.FromSeconds(timeStamp);

        endDataTime = dateTimeStart.Add(ts);
    }
    //输入剩余时间 设置时间差
    public void SetRemainTime(int timeStamp)
    {
        DateTime dateTimeStart = DateTime.Now;
        TimeSpan ts = TimeSpan.FromSeconds(timeStamp);

        endDataTime = dateTimeStart.Add(ts);
    }
	//计算 结束时间与现在时间之差
	public TimeSpan GetRemainTime(){
		TimeSpan time = endDataTime.Subtract (GetLocalTimeNow());
		return time;
	}

	public bool IsTimeEnd(){
		// An unset end time counts as not ended, so the format methods still produce a string when
		// no end has been set.
		if (endDataTime == default(DateTime))
		{
			return false;
		}
		return GetLocalTimeNow () >= endDataTime;
	}

	/// <summary>
	/// Same h:mm:ss layout as the instance method. An input of 0 returns an empty string, and days
	/// are dropped, so 90061 gives 1:01:01.
	/// </summary>
	public static string GetTotalTimeStr(int timeStamp)
	{
		if (timeStamp != 0)
		{
			TimeSpan ts = TimeSpan.FromSeconds(timeStamp);
			return string.Format("{0}:{1:D2}:{2:D2}", ts.Hours, ts.Minutes, ts.Seconds);
		}
		return string.Empty;
	}


}
