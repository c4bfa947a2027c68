/*
 * Boolean setting persisted in PlayerPrefs as an integer under its key. The constructor loads the
 * stored value, or the default when the key is absent. The Value setter marks the element dirty
 * and notifies listeners only on an actual change, and saving writes the converted int back.
 */
using UnityEngine;
using Chiji;

namespace Chiji.Gameplay.Utilities
{
    public class SettingBool : SettingElement
    {
        private bool m_defaultValue;
        private bool m_curValue;
        private string m_prefKey;

        /// <summary>
        /// The enum member's name becomes the PlayerPrefs key.
        /// </summary>
        public SettingBool(ESettingType settingType,bool defaultValue):this(settingType.ToString(),defaultValue)
        {
            
        }

        public SettingBool(string prefKey,bool defaultValue)
        {
            m_elementType = ESettingElementType.Bool;
            m_defaultValue = defaultValue;
            m_prefKey = prefKey;
            m_curValue = GetValueFromPref();
            IsDirty = false;
        }

        /// <summary>
        /// 值
        /// </summary>
        /// <value></value>
        public bool Value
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

        private bool GetValueFromPref()
        {
            // ToInt and ToBool convert between bool and the stored int, and the default is
            // converted the same way, so an absent key yields m_defaultValue.
            return PlayerPrefs.GetInt(m_prefKey,m_defaultValue.ToInt()).ToBool();
        }

        protected override void OnRevokeValue()
        {
            // Routed through the setter, so listeners hear about the restored value when it
            // differs from the current one.
            this.Value = GetValueFromPref();
        }

        protected override void OnResetValue()
        {
            this.Value = m_defaultValue;
        }

        protected override void OnSaveValue()
        {
            PlayerPrefs.SetInt(m_prefKey,m_curValue.ToInt());
        }
    }
}
