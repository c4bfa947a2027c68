/*
 * Null-tolerant wrappers for window widgets and event listeners: a null target is skipped instead
 * of called, and Get lets a GameObject reach UIEventListener.Get through extension syntax.
 */
using System;
using Chiji.Gameplay.UI;
using UnityEngine;

/// <summary>
/// 界面组件与事件监听的空值安全扩展
/// </summary>
public static class UIComponentExtension
{
    /// <summary>
    /// 组件存在时初始化
    /// </summary>
    public static void InitializeSafely(this UIComponent component, UIWindow window)
    {
        if (component != null)
        {
            component.Initialize(window);
        }
    }

    /// <summary>
    /// 监听存在时绑定回调
    /// </summary>
    public static void SetEventSafely(this UIEventListener listener, UIEventType type, Action<UIEvent> callback)
    {
        if (listener != null)
        {
            listener.SetEvent(type, callback);
        }
    }

    /// <summary>
    /// 物体上的事件监听（没有则添加）
    /// </summary>
    public static UIEventListener Get(this GameObject go)
    {
        // Only forwards the call; whatever UIEventListener.Get does with the object applies here.
        return UIEventListener.Get(go);
    }
}
