/*
 * String setting stored in PlayerPrefs under its key. The constructor loads the saved string or
 * the default, the setter marks the element dirty and broadcasts on change, and SaveValue writes
 * the string back.
 */
using System;
using UnityEngine;
using Chiji;

namespace Chiji.Gameplay.Utilities
{
    public class SettingString : SettingElement
    {
        private string m_defaultValue;
        private string m_curValue;
        private string m_prefKey;

        public SettingString(ESettingType settingType,string defaultValue):this(settingType.ToString(),defaultValue)
        {
            
        }

        public SettingString(string prefKey,string defaultValue)
        {
            m_elementType = ESettingElementType.String;
            m_defaultValue = defaultValue;
            m_prefKey = prefKey;
            m_curValue = GetValueFromPref();
            IsDirty = false;
        }

        /// <summary>
        /// 值
        /// </summary>
        /// <value></value>
        public string Value
        {
            get
            {
                return m_curValue;
            }
            set
            {
                // String != compares contents, not references, so assigning an equal string built
                // elsewhere is ignored.
                if (m_curValue != value)
                {
                    m_curValue = value;
                    IsDirty = true;
                    BroadCast();
                }
            }
        }

        private string GetValueFromPref()
        {
            // Returns m_defaultValue when the key has never been written.
            return PlayerPrefs.GetString(m_prefKey,m_defaultValue);
        }

        protected override void OnRevokeValue()
        {
            // Drops unsaved edits by reloading the last saved string through the setter, which
            // notifies listeners if it differs.
            this.Value = GetValueFromPref();
        }

        protected override void OnResetValue()
        {
            this.Value = m_defaultValue;
        }

        protected override void OnSaveValue()
        {
            PlayerPrefs.SetString(m_prefKey,m_curValue);
        }
    }
}
