/*
 * Gates Unity console logging behind a static set of enabled channels. EnableChannel adds or
 * removes a channel key, and every output method checks only GLC_Default before writing, so
 * nothing is printed until that channel is enabled. Destroy empties the table, which turns all
 * output off again.
 */
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

public static class GLog
{
    /// <summary>
    /// A channel counts as enabled only while it is a key here; the string sets are created empty
    /// and cleared on removal.
    /// </summary>
    static private Dictionary<GLogChannel,HashSet<string> > channel = new Dictionary<GLogChannel,HashSet<string>>();
    public static void EnableChannel(GLogChannel _channel,bool flag)
    {
        // Enabling a channel that is already on, or disabling one that is off, changes nothing, so
        // an existing set is never replaced.
        if(!IsContainChannel(_channel) && flag)
        {
            HashSet<string> channelList = new HashSet<string>();
            channel.Add(_channel,channelList);
        }
        else if(IsContainChannel(_channel) && !flag)
        {
            HashSet<string> channelList = channel[_channel];
            channelList.Clear();
            channel.Remove(_channel);
        }
    }
    static private bool IsContainChannel(GLogChannel _channel)
    {
        return channel.ContainsKey(_channel);
    }
    static public bool IsDefaultChannel()
    {
        return IsContainChannel(GLogChannel.GLC_Default);
    }
    static public void Red(string str)
    {
        // The color tags are Unity rich text, so the console shows str tinted; str itself is
        // wrapped unchanged.
        if(IsContainChannel(GLogChannel.GLC_Default))
            Debug.LogFormat("<color=red>{0}</color>",str);
    }
    static public void Green(string str)
    {
        if(IsContainChannel(GLogChannel.GLC_Default))
            Debug.LogFormat("<color=green>{0}</color>",str);
    }
    static public void Yellow(string str)
    {
        if(IsContainChannel(GLogChannel.GLC_Default))
            Debug.LogFormat("<color=yellow>{0}</color>",str);
    }
    static public void Cyan(string str)
    {
        if(IsContainChannel(GLogChannel.GLC_Default))
            Debug.LogFormat("<color=cyan>{0}</color>",str);
    }
    static public void White(string str)
    {
        if(IsContainChannel(GLogChannel.GLC_Default))
            Debug.LogFormat("<color=white>{0}</color>",str);
    }
    static public void Blue(string str)
    {
        if(IsContainChannel(GLogChannel.GLC_Default))
            Debug.LogFormat("<color=blue>{0}</color>",str);
    }
    static public void Error(string str)
    {
        // Errors are dropped as well while GLC_Default is off.
        if(IsContainChannel(GLogChannel.GLC_Default))
            Debug.LogError(str);
    }
    static public void Warning(string str)
    {
        if(IsContainChannel(GLogChannel.GLC_Default))
            Debug.LogWarning(str);
    }
    static public void Destroy()
    {
        // After this every channel is disabled until EnableChannel is called again.
        var sets = channel.GetEnumerator();
        while(sets.MoveNext())
        {
            sets.Current.Value.Clear();
        }
        channel.Clear();
    }
}
