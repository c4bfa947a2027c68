/*
 * Lets UI code bind each pointer event of a GameObject either to a callback or to an EventID that
 * is broadcast. Get finds or adds the listener component, and SetEvent binds one event type at a
 * time. Unity's pointer interfaces all go through Raise, which wraps the event in a pooled
 * UIEvent, delivers it and releases it. UIDragEventListener adds drags through the same path.
 */
using System;
using System.Collections.Generic;
using Chiji.Gameplay.Utilities;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Chiji.Gameplay.UI
{
    /// <summary>
    /// 控件事件监听：每种 UIEventType 绑定一个回调，或一个广播的 EventID
    /// </summary>
    public class UIEventListener : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
    {
        /// <summary>
        /// Together the two maps hold at most one binding per event type, because each SetEvent
        /// overload removes the type from the other map.
        /// </summary>
        private readonly Dictionary<UIEventType, Action<UIEvent>> m_callbacks = new Dictionary<UIEventType, Action<UIEvent>>();
        private readonly Dictionary<UIEventType, EventID> m_eventIds = new Dictionary<UIEventType, EventID>();

        /// <summary>
        /// 取得（没有则添加）物体上的监听
        /// </summary>
        public static UIEventListener Get(GameObject go)
        {
            // A null object yields null, so callers must check the result before calling SetEvent.
            if (go == null)
            {
                return null;
            }
            UIEventListener listener = go.GetComponent<UIEventListener>();
            if (listener == null)
            {
                listener = go.AddComponent<UIEventListener>();
            }
            return listener;
        }

        /// <summary>
        /// 绑定本地回调（替换同类型的旧绑定）
        /// </summary>
        public void SetEvent(UIEventType type, Action<UIEvent> callback)
        {
            // Dropping a broadcast binding first keeps a type from having both kinds of binding,
            // so a null callback leaves the type unbound.
            m_eventIds.Remove(type);
            if (callback == null)
            {
                m_callbacks.Remove(type);
            }
            else
            {
                m_callbacks[type] = callback;
            }
        }

        /// <summary>
        /// 绑定广播：触发时通过 EventManager 广播 eventId
        /// </summary>
        public void SetEvent(UIEventType type, EventID eventId)
        {
            m_callbacks.Remove(type);
            m_eventIds[type] = eventId;
        }

        protected void Raise(UIEventType type, PointerEventData eventData)
        {
            Action<UIEvent> callback;
            EventID eventId;
            bool hasCallback = m_callbacks.TryGetValue(type, out callback);
            bool hasEventId = m_eventIds.TryGetValue(type, out eventId);
            // An unbound event type ends here, before a pooled UIEvent is fetched.
            if (!hasCallback && !hasEventId)
            {
                return;
            }

            UIEvent e = Singleton<SmartReferencePool>.instance.Fetch<UIEvent>();
            // A callback always sees EventID.None here, since a type bound to a callback has no
            // EventID.
            e.m_eventId = hasEventId ? eventId : EventID.None;
            e.m_widget = gameObject;
            e.m_eventData = eventData;
            try
            {
                if (hasCallback)
                {
                    callback(e);
                }
                else
                {
                    EventManager.instance.BroadCast(eventId, e);
                }
            }
            finally
            {
                // The event is released even when the callback or a listener throws, so handlers
                // must not keep the UIEvent after they return.
                e.Release();
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            Raise(UIEventType.PointerClick, eventData);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            Raise(UIEventType.PointerDown, eventData);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            Raise(UIEventType.PointerUp, eventData);
        }
    }

    /// <summary>
    /// 带拖拽的事件监听（摇杆、地图、可拖动控件）
    /// </summary>
    public class UIDragEventListener : UIEventListener, IDragHandler
    {
        public static new UIDragEventListener Get(GameObject go)
        {
            if (go == null)
            {
                return null;
            }
            // GetComponent of the derived type does not return a plain UIEventListener, so an
            // object that already has one gets a second, dragging component.
            UIDragEventListener listener = go.GetComponent<UIDragEventListener>();
            if (listener == null)
            {
                listener = go.AddComponent<UIDragEventListener>();
            }
            return listener;
        }

        public void OnDrag(PointerEventData eventData)
        {
            Raise(UIEventType.Drag, eventData);
        }
    }
}
