/*
 * Integer setting persisted in PlayerPrefs under its key, with no range limits. The constructor
 * loads the stored value or the default, and the setter marks the element dirty and broadcasts
 * only when the value differs. SaveValue writes it back with SetInt.
 */
using UnityEngine;
using Chiji;

namespace Chiji.Gameplay.Utilities
{
    public class SettingInt : SettingElement
    {
        private int m_defaultValue;
        private int m_curValue;
        private string m_prefKey;

        public SettingInt(ESettingType settingType,int defaultValue) : 
        this(settingType.ToString(),defaultValue)
        {

        }

        public SettingInt(string prefKey,int defaultValue)
        {
            m_elementType = ESettingElementType.Int;
            m_defaultValue = defaultValue;
            m_prefKey = prefKey;
            m_curValue = GetValueFromPref();
            IsDirty = false;
        }

        /// <summary>
        /// 值
        /// </summary>
        /// <value></value>
        public int Value
        {
            get
            {
                return m_curValue;
            }
            set
            {
                if (m_curValue != value)
                {
                    m_curValue = value;
                    IsDirty = true;
                    BroadCast();
                }
            }
        }

        private int GetValueFromPref()
        {
            // Returns m_defaultValue when the key has never been saved.
            return PlayerPrefs.GetInt(m_prefKey,m_defaultValue);
        }

        protected override void OnRevokeValue()
        {
            this.Value = GetValueFromPref();
        }

        protected override void OnResetValue()
        {
            // Goes through the setter, so it marks dirty and notifies only if the current value is
            // not already the default. Nothing is written until SaveValue.
            this.Value = m_defaultValue;
        }

        protected override void OnSaveValue()
        {
            PlayerPrefs.SetInt(m_prefKey,m_curValue);
        }
    }
}
