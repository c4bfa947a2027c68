/*
 * Turns pointer down, drag and up events on registered UI triggers into joystick state and
 * broadcasts it. Each Joystick picks a row of three event IDs by its type and fills one
 * JoystickContext as input arrives. It sends that same object with every broadcast, so listeners
 * see it change between events. A small click-stage machine is advanced by down and up and expired
 * in Update by configurable intervals.
 */
using UnityEngine;
using System.Collections.Generic;
using Chiji.Gameplay.Utilities;
using Chiji.Network;
using Chiji.cache.proxy_model;
namespace Chiji.Gameplay.UI
{
    /// <summary>
    /// Snapshot of one joystick's input. Joystick keeps a single instance and passes it with every
    /// broadcast, so a listener that keeps the reference will see later changes.
    /// </summary>
    public class JoystickContext
    {
        public int triggerId;
        public bool isValid;
        public bool isCanceled;
        public float distance;
        public float rate;
        public float radius;
        public Vector2 direction;
        public Vector2 delta;
        public Vector2 moveVec;
        public Vector2 screenPos;
        public EInputState state;
        public EClickProcess clickProcess;
    }

    public class JoystickDefine
    {
        /// <summary>
        /// One row per EJoystickType, indexed by the enum's int value. Within a row, Joystick uses
        /// index 0 for state changes, 1 for validity changes and 2 for drag updates.
        /// </summary>
        public static readonly EventID[][] s_joystickEventGroups = new EventID[][]
        {
            new EventID[] { EventID.Joystick_Move_StateChanged, EventID.Joystick_Move_ValidChanged, EventID.Joystick_Move_DragUpdate },
            new EventID[] { EventID.Joystick_Camera_StateChanged, EventID.Joystick_Camera_ValidChanged, EventID.Joystick_Camera_DragUpdate },
            new EventID[] { EventID.Joystick_Shoot_StateChanged, EventID.Joystick_Shoot_ValidChanged, EventID.Joystick_Shoot_DragUpdate },
            new EventID[] { EventID.Joystick_Grenede_StateChanged, EventID.Joystick_Grenede_ValidChanged, EventID.Joystick_Grenede_DragUpdate },
            new EventID[] { EventID.Joystick_Eye_StateChanged, EventID.Joystick_Eye_ValidChanged, EventID.Joystick_Eye_DragUpdate },
            new EventID[] { EventID.Joystick_Alarm_StateChanged, EventID.Joystick_Alarm_ValidChanged, EventID.Joystick_Alarm_DragUpdate },
            new EventID[] { EventID.Joystick_Watch_StateChanged, EventID.Joystick_Watch_ValidChanged, EventID.Joystick_Watch_DragUpdate },
            new EventID[] { EventID.Joystick_TitanShoot_StateChanged, EventID.Joystick_TitanShoot_ValidChanged, EventID.Joystick_TitanShoot_DragUpdate },
        };
    }

    public class Joystick : UIComponent
    {
        /// <summary>
        /// Pooled record pairing a trigger object with the id copied into the context. OnRelease
        /// resets both fields.
        /// </summary>
        public class TriggerInfo : AbstractSmartObj
        {
            public GameObject triggerObj;
            public int id;

            public override void OnRelease()
            {
                id = -1;
                triggerObj = null;
            }
        }
        private enum EWidget
        {
            InnerCircle,
            OuterCircle,
        }

        private JoystickContext m_context = new JoystickContext();
        private List<TriggerInfo> m_triggerInfoList = new List<TriggerInfo>();

        private GameObject m_innerCircle;
        private GameObject m_outerCircle;
        private EJoystickType m_joystickType;
        private Vector2 m_downPos;
        private bool m_isStartCheck;
        private float m_clickInterval;
        private float m_doubleClickInterval;
        private float m_clickDragTheshold;
        /// <summary>
        /// Defaults in UI units. Init replaces the outer radius with half the outer circle's width
        /// when that circle exists. A drag past the protect radius marks the input valid.
        /// </summary>
        private float m_innerRadius = 50f;
        private float m_outerRadius = 100f;
        private float m_protectRadius = 5f;
        private float m_curTime;
        private bool alwaysVisible;

        public JoystickContext Context
        {
            get
            {
                return m_context;
            }
        }
        EventID[] m_eventIDs = new EventID[3];
        /// <summary>
        /// Stores the type and visibility before the base Initialize. Init reads the type to choose
        /// its event row and reads the visibility to decide whether the outer circle is hidden or
        /// registered as a trigger.
        /// </summary>
        public void Initialize(UIWindow window, EJoystickType joystickType, bool alwaysVisible = false)
        {
            this.alwaysVisible = alwaysVisible;
            this.m_joystickType = joystickType;
            this.Initialize(window);
        }

        protected override bool Init()
        {
            m_eventIDs = JoystickDefine.s_joystickEventGroups[(int)m_joystickType];
            GameObjectInventory inventory = this.GetComponent<GameObjectInventory>();
            if (inventory == null)
                return false;
            m_innerCircle = inventory.Get((int)EWidget.InnerCircle);
            m_outerCircle = inventory.Get((int)EWidget.OuterCircle);
            if (m_outerCircle != null)
            {
                RectTransform rectTransform = m_outerCircle.transform as RectTransform;
                // A 200-wide outer circle gives a radius of 100. The inner circle is clamped to
                // this radius and rate is measured against it.
                m_outerRadius = rectTransform.rect.width / 2f;
                if (alwaysVisible == false)
                {
                    m_outerCircle.SetActiveSafely(false);
                }
                else
                {
                    RegisterTrigger(m_outerCircle);
                }
            }
            m_context.radius = m_outerRadius;
            m_clickInterval = SettingManager.instance.GetFloat(ESettingType.ClickInterval);
            m_doubleClickInterval = SettingManager.instance.GetFloat(ESettingType.DoubleClickInterval);
            m_clickDragTheshold = SettingManager.instance.GetFloat(ESettingType.ClickDragTheshold);
            return true;
        }

        protected override void RegisterListener()
        {
            SettingManager.instance.RegisterListener(ESettingType.ClickInterval, OnClickIntervalChanged);
            SettingManager.instance.RegisterListener(ESettingType.DoubleClickInterval, OnDoubleClickIntervalChanged);
            SettingManager.instance.RegisterListener(ESettingType.ClickDragTheshold, OnClickDragThesholdChanged);
            EventManager.instance.RegisterListener(EventID.Joystick_Force_Cancel,OnForceCanel);
            EventManager.instance.RegisterListener<int, bool>(EventID.Joystick_Enable,OnJoystickEnable);
        }

        protected override void RemoveListener()
        {
            SettingManager.instance.RemoveListener(ESettingType.ClickInterval, OnClickIntervalChanged);
            SettingManager.instance.RemoveListener(ESettingType.DoubleClickInterval, OnDoubleClickIntervalChanged);
            SettingManager.instance.RemoveListener(ESettingType.ClickDragTheshold, OnClickDragThesholdChanged);
            EventManager.instance.RemoveListener(EventID.Joystick_Force_Cancel,OnForceCanel);
            EventManager.instance.RemoveListener<int, bool>(EventID.Joystick_Enable,OnJoystickEnable);
        }
        /// <summary>
        /// Ends the current press as canceled with no trigger object. TryUp ignores this unless a
        /// press is in progress.
        /// </summary>
        void OnForceCanel()
        {
            TryUp(null, true);
        }
        void OnJoystickEnable(int id,bool isEnable)
        {
            // Reacts only when the broadcast id equals this joystick's type as an int. The enabled
            // flag also gates every pointer handler.
            if (id == (int)m_joystickType)
            {
                enabled = isEnable;
                SetActive(isEnable);
            }
        }
        void OnClickIntervalChanged()
        {
            m_clickInterval = SettingManager.instance.GetFloat(ESettingType.ClickInterval);
        }

        void OnDoubleClickIntervalChanged()
        {
            m_doubleClickInterval = SettingManager.instance.GetFloat(ESettingType.DoubleClickInterval);
        }

        void OnClickDragThesholdChanged()
        {
            m_clickDragTheshold = SettingManager.instance.GetFloat(ESettingType.ClickDragTheshold);
        }

        /// <summary>
        /// Hooks the three pointer events on the object and records the id that will be copied into
        /// the context. Calling this again for the same object reuses its entry and overwrites the
        /// id.
        /// </summary>
        public void RegisterTrigger(GameObject trigger,int id = -1)
        {
            UIDragEventListener triggerLis = UIDragEventListener.Get(trigger);
            triggerLis.SetEvent(UIEventType.PointerDown, OnJoystickDown);
            triggerLis.SetEvent(UIEventType.PointerUp, OnJoystickUp);
            triggerLis.SetEvent(UIEventType.Drag, OnJoystickDrag);
            var triggerInfo = GetTriggerInfo(trigger);
            triggerInfo.id = id;
        }

        // 以上为初始化相关

        void OnJoystickDown(UIEvent e)
        {
            if (enabled == false) return;
            TriggerInfo tgInfo = GetTriggerInfo(e.m_widget);
            if (m_outerCircle != null && alwaysVisible == false)
            {
                m_outerCircle.SetActiveSafely(true);
            }
            // When always visible, the press origin is the outer circle's screen-space center, so
            // drags are measured from the fixed pad. Otherwise the origin is the touch point, and
            // the pad is moved under it after converting that point into the parent's local space
            // with the UI camera.
            if (alwaysVisible == true)
                m_downPos = RectTransformUtility.WorldToScreenPoint(UIWindowManager.instance.m_uiCamera, m_outerCircle.transform.position);
            else
            {
                m_downPos = e.m_eventData.position;
                if (m_outerCircle != null)
                {
                    Vector2 pos;
                    RectTransformUtility.ScreenPointToLocalPointInRectangle(m_outerCircle.transform.parent as RectTransform, m_downPos, UIWindowManager.instance.m_uiCamera, out pos);
                    m_outerCircle.transform.localPosition = pos;
                }
            }
            // 设置参数，广播事件
            m_context.triggerId = tgInfo.id;
            m_context.state = EInputState.Down;
            m_curTime = 0;
            // Each press advances the click stage by one enum step. Resetting the timer lets
            // Update measure the press against the click interval.
            m_context.clickProcess++;
            m_context.rate = 0f;
            m_context.isCanceled = false;
            m_context.moveVec = Vector2.zero;
            m_context.screenPos = e.m_eventData.position;
            EventManager.instance.BroadCast(m_eventIDs[0], m_context);
        }

        void OnJoystickUp(UIEvent e)
        {
            m_context.screenPos = e.m_eventData.position;
            TryUp(e.m_widget);
        }
        /// <summary>
        /// Serves both a real pointer up and a forced cancel. The state check makes repeated calls
        /// do nothing until the next press.
        /// </summary>
        public void TryUp(GameObject go, bool canceled = false)
        {
            if (enabled == false) return;
            if (m_context.state != EInputState.Down)
                return;
            TriggerInfo tgInfo = GetTriggerInfo(go);
            if (m_outerCircle != null && alwaysVisible == false)
            {
                m_outerCircle.SetActiveSafely(false);
            }
            if (m_innerCircle)
            {
                m_innerCircle.transform.localPosition = Vector2.zero;
            }
            // 设置参数，广播事件
            m_context.state = EInputState.Up;
            m_context.triggerId = tgInfo.id;
            // A release advances the click stage only while a click sequence is alive. A drag past
            // the threshold or a timeout in Update may already have set it to None.
            if (m_context.clickProcess != EClickProcess.None)
            {
                m_context.clickProcess++;
                m_curTime = 0f;
            }
            if (canceled)
                m_context.isCanceled = true;
            // The validity event is sent before the state event, and isValid is cleared only after
            // both. Listeners therefore still see whether the press had become valid.
            EventManager.instance.BroadCast(m_eventIDs[1], m_context);
            EventManager.instance.BroadCast(m_eventIDs[0], m_context);
            m_context.isValid = false;
            //连续两次点击就清零
            if (m_context.clickProcess == EClickProcess.SecondClickUp)
                m_context.clickProcess = EClickProcess.None;
            m_context.moveVec = Vector2.zero;
            m_context.delta = Vector2.zero;
            m_context.rate = 0f;
        }

        void OnJoystickDrag(UIEvent e)
        {
            if (enabled == false) return;
            if (m_context.state != EInputState.Down)
                return;
            TriggerInfo tgInfo = GetTriggerInfo(e.m_widget);
            // The offset is taken from the press origin. With an outer radius of 100 and a drag
            // 150 units to the right, distance is 150, direction is (1,0), moveVec stays (150,0)
            // and the inner circle sits at (100,0). Rate is 1.5, since rate is not clamped.
            Vector2 pos = e.m_eventData.position - m_downPos;
            m_context.moveVec = pos;
            m_context.triggerId = tgInfo.id;
            m_context.distance = pos.magnitude;
            m_context.direction = pos / m_context.distance;
            if (m_context.distance > m_outerRadius)
            {
                pos = m_context.direction * m_outerRadius;
            }
            m_context.rate = m_context.distance / m_outerRadius;
            // 设置参数，广播事件
            m_context.delta = e.m_eventData.delta;
            m_context.screenPos = e.m_eventData.position;
            // Becomes valid once per press, on the first drag beyond the protect radius, so the
            // validity event fires once.
            if (m_context.distance > m_protectRadius && !m_context.isValid)
            {
                m_context.isValid = true;
                EventManager.instance.BroadCast(m_eventIDs[1], m_context);
            }
            if (m_innerCircle != null)
            {
                m_innerCircle.transform.localPosition = pos;
            }
            if (m_context.distance > m_clickDragTheshold)
            {
                //移动超过这个值就清零多点操作
                m_context.clickProcess = EClickProcess.None;
            }
            EventManager.instance.BroadCast(m_eventIDs[2], m_context);
        }

        // 以下为内部接口
        TriggerInfo GetTriggerInfo(GameObject trigger)
        {

            for (int i = 0; i < m_triggerInfoList.Count; ++i)
            {
                if (m_triggerInfoList[i].triggerObj == trigger)
                    return m_triggerInfoList[i];
            }
            TriggerInfo info = SmartReferencePool.instance.Fetch<TriggerInfo>(32, 4);
            info.triggerObj = trigger;
            m_triggerInfoList.Add(info);
            return info;
        }

        /// <summary>
        /// Returns each entry to the pool before the base close.
        /// </summary>
        public override void Close()
        {
            for (int i = 0; i < m_triggerInfoList.Count; ++i)
            {
                m_triggerInfoList[i].Release();
            }
            base.Close();
        }

        /// <summary>
        /// Expires a click sequence. While down, a stage lasts the click interval, and after the
        /// first up it lasts the double-click interval. Any other non-None stage uses zero and is
        /// cleared on the next frame. For example, with a double-click interval of 0.3, a second
        /// press must come within 0.3 seconds of the first release, because the timer restarts on
        /// up.
        /// </summary>
        void Update()
        {
            m_curTime += Time.deltaTime;
            float curInterval = 0;
            switch (m_context.clickProcess)
            {
                case EClickProcess.FirstClickDown:
                case EClickProcess.SecondClickDown:
                    curInterval = m_clickInterval;
                    break;
                case EClickProcess.FirstClickUp:
                    curInterval = m_doubleClickInterval;
                    break;
            }
            if (m_context.clickProcess != EClickProcess.None && m_curTime >= curInterval)
            {
                m_context.clickProcess = EClickProcess.None;
                m_curTime = 0;
            }
        }
    }
}
