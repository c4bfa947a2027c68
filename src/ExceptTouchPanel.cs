/*
 * Keeps one window, created on the first Show, and hands its UIExceptTouchArea the rectangles to
 * exclude and the callback. Each Show replaces both, and Hide clears them and deactivates the
 * window.
 */
using System;
using System.Collections.Generic;
using Chiji.Gameplay.UI;
using UnityEngine;

/// <summary>
/// 点击区域外关闭：全屏透明层，点到 except 列表以外的地方时回调并隐藏
/// </summary>
public static class ExceptTouchPanel
{
    private const string windowPath = "Exporter/UI/Common/Prefabs/ExceptTouchPanel";

    private static UIExceptTouchArea touchArea;

    public static void Show(List<RectTransform> except, Action onOtherTouched)
    {
        if (touchArea == null)
        {
            UIWindow window = Singleton<UIWindowManager>.instance.CreateWindow(windowPath, true);
            touchArea = window.gameObject.AddComponent<UIExceptTouchArea>();
        }
        // Cleared first so rectangles from an earlier Show do not carry over; a null list leaves
        // nothing excluded.
        touchArea.exceptList.Clear();
        if (except != null)
        {
            touchArea.exceptList.AddRange(except);
        }
        touchArea.OnTouched = onOtherTouched;
        touchArea.gameObject.SetActive(true);
    }

    public static void Hide()
    {
        if (touchArea != null)
        {
            touchArea.OnTouched = null;
            touchArea.exceptList.Clear();
            touchArea.gameObject.SetActive(false);
        }
    }
}
