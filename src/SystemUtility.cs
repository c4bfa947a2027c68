using System;
using System.Runtime.InteropServices;
using UnityEngine;

/// <summary>Device and system helpers.</summary>
public static class SystemUtility
{
    /// <summary>The game's web site.</summary>
    public const string officalSite = "https://www.example.com/chiji";

    /// <summary>The game's page in the app store.</summary>
    public const string googleMarket = "market://details?id=com.example.chiji";

    private const string kUniqueIDKey = "SystemUtility.UniqueID";

    private static int s_nativeWidth;
    private static int s_nativeHeight;

    /// <summary>An id of this device for the guest login: made once, then kept in the saved preferences.</summary>
    public static string GetUniqueID()
    {
        string id = PlayerPrefs.GetString(kUniqueIDKey, string.Empty);
        if (string.IsNullOrEmpty(id))
        {
            id = Guid.NewGuid().ToString("N");
            PlayerPrefs.SetString(kUniqueIDKey, id);
            PlayerPrefs.Save();
        }
        return id;
    }

    /// <summary>A description of the device (its operating system).</summary>
    public static string GetDeviceModel()
    {
        return RuntimeInformation.OSDescription;
    }

    /// <summary>A random point at <paramref name="radius"/> around <paramref name="center"/> on the ground plane.</summary>
    public static Vector3 RandomCircle(Vector3 center, float radius)
    {
        float angle = UnityEngine.Random.Range(0f, 360f) * Mathf.Deg2Rad;
        return new Vector3(center.x + radius * Mathf.Cos(angle), center.y, center.z + radius * Mathf.Sin(angle));
    }

    /// <summary>Renders below the screen's own size at lower qualities (High 100%, Middle 85%, Low 70%).</summary>
    public static void SetResolution(EQuality quality)
    {
        if (s_nativeWidth == 0)
        {
            s_nativeWidth = Screen.width;
            s_nativeHeight = Screen.height;
        }
        float scale = quality == EQuality.Low ? 0.7f : (quality == EQuality.Middle ? 0.85f : 1f);
        Screen.SetResolution((int)(s_nativeWidth * scale), (int)(s_nativeHeight * scale), true);
    }
}
