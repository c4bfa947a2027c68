/*
 * Vector3 setting stored as three SettingFloat parts under the key suffixed with "_x", "_y" and
 * "_z". The parts have no listeners, so a change to a part sets its IsPiled flag. The Value setter
 * gathers those flags into one broadcast to this element's listeners and then clears them. Load,
 * reset and save are passed to each part, and each part applies its own dirty check.
 */
using UnityEngine;
using Chiji;

namespace Chiji.Gameplay.Utilities
{
    public class SettingVector3 : SettingElement
    {
        private const string xFormat = "_x";
        private const string yFormat = "_y";
        private const string zFormat = "_z";

        private SettingFloat m_x;
        private SettingFloat m_y;
        private SettingFloat m_z;

        public SettingVector3(ESettingType settingType,Vector3 defaultValue) : 
        this(settingType.ToString(),defaultValue){
            
        }

        public SettingVector3(string prefKey,Vector3 defaultValue){
            m_elementType = ESettingElementType.Float;
            // The two-argument SettingFloat constructor leaves each component unbounded.
            m_x = new SettingFloat(prefKey + xFormat,defaultValue.x);
            m_y = new SettingFloat(prefKey + yFormat,defaultValue.y);
            m_z = new SettingFloat(prefKey + zFormat,defaultValue.z);
            IsDirty = false;
        }

        /// <summary>
        /// 值
        /// </summary>
        /// <value></value>
        public Vector3 Value
        {
            get
            {
                return new Vector3(m_x.Value,m_y.Value,m_z.Value);
            }
            set
            {
                m_x.Value = value.x;
                m_y.Value = value.y;
                m_z.Value = value.z;

                // The flag is only raised here. It is cleared by the base SaveValue after
                // OnSaveValue runs, or by RevokeValue.
                if(m_x.IsDirty || m_y.IsDirty || m_z.IsDirty){
                    IsDirty = true;
                }

                // An assignment that changes all three components therefore produces one
                // notification rather than three.
                if(m_x.IsPiled || m_y.IsPiled || m_z.IsPiled)
                {
                    BroadCast();
                    m_x.IsPiled = false;
                    m_y.IsPiled = false;
                    m_z.IsPiled = false;
                }
            }
        }

        protected override void OnRevokeValue()
        {
            m_x.RevokeValue();
            m_y.RevokeValue();
            m_z.RevokeValue();
        }

        protected override void OnResetValue()
        {
            m_x.ResetValue();
            m_y.ResetValue();
            m_z.ResetValue();
        }

        protected override void OnSaveValue()
        {
            m_x.SaveValue();
            m_y.SaveValue();
            m_z.SaveValue();
        }
    }
}
