/*
 * Float setting stored in PlayerPrefs under its key and held within an inclusive minimum and
 * maximum. Both the value loaded at construction and every assigned value are clamped into that
 * range. The two-argument constructors pass float.MinValue and float.MaxValue, which leaves the
 * value effectively unbounded. A change marks the element dirty and broadcasts to listeners, and
 * SaveValue writes the current value back.
 */
using System;
using UnityEngine;
using Chiji;

namespace Chiji.Gameplay.Utilities
{
    public class SettingFloat : SettingElement
    {
        private float m_defaultValue;
        private float m_curValue;
        private string m_prefKey;

        private float m_maxValue;
        private float m_minValue;

         /// <summary>
        /// 最大值
        /// </summary>
        /// <returns></returns>
        public float MaxValue
        {
            get{
                return m_maxValue;
            }
        }

           /// <summary>
        /// 最小值
        /// </summary>
        /// <returns></returns>
        public float MinValue
        {
            get{
                return m_minValue;
            }
        }

        public SettingFloat(ESettingType settingType,float defaultValue) : 
        this(settingType.ToString(),defaultValue){

        }

        public SettingFloat(ESettingType settingType, float defaultValue, float minValue, float maxValue):
        this(settingType.ToString(),defaultValue,minValue,maxValue)
        {

        }

        public SettingFloat(string prefKey,float defaultValue):
        this(prefKey,defaultValue,float.MinValue,float.MaxValue)
        {
            
        }

        /// <summary>
        /// The limits are assigned before GetValueFromPref runs, because the load clamps with them.
        /// </summary>
        public SettingFloat(string prefKey, float defaultValue, float minValue, float maxValue)
        {
            m_elementType = ESettingElementType.Float;
            m_defaultValue = defaultValue;
            m_minValue = minValue;
            m_maxValue = maxValue;
            m_prefKey = prefKey;
            m_curValue = GetValueFromPref();
            IsDirty = false;
        }

        /// <summary>
        /// 值
        /// </summary>
        /// <value></value>
        public float Value
        {
            get
            {
                return m_curValue;
            }
            set
            {
                // The difference test uses float.Epsilon, so any nonzero difference from the
                // current value passes. The clamp is applied after this test.
                if (Math.Abs(m_curValue - value) > float.Epsilon)
                {
                    // Example with a range of 0 to 0.5: assigning 0.8 stores 0.5, and assigning -1
                    // stores 0.
                    m_curValue = Mathf.Clamp(value,m_minValue,m_maxValue);
                    IsDirty = true;
                    BroadCast();
                }
            }
        }

        private float GetValueFromPref()
        {
            // A stored value outside the range is pulled back in on load, so a saved 12 with a
            // maximum of 10 loads as 10.
            return Mathf.Clamp(PlayerPrefs.GetFloat(m_prefKey,m_defaultValue),m_minValue,m_maxValue);
        }

        protected override void OnRevokeValue()
        {
            this.Value = GetValueFromPref();
        }

        protected override void OnResetValue()
        {
            this.Value = m_defaultValue;
        }

        protected override void OnSaveValue()
        {
            PlayerPrefs.SetFloat(m_prefKey,m_curValue);
        }
    }
}
