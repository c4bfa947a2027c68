/*
 * Saved layout for one UI widget, made of three parts: a position as a SettingVector3, a uniform
 * scale as a SettingFloat defaulting to 1, and an apply flag as a SettingBool defaulting to false.
 * Each part is stored in PlayerPrefs under the key suffixed with "_position", "_scale" or
 * "_apply". Each property setter writes its part, copies the part's dirty state up to the widget,
 * and turns a missed part notification into one broadcast to the widget's listeners. Revoke, reset
 * and save are passed down to the parts, whose own dirty checks decide what is written.
 * SettingManager.SetUI applies Position and Scale only while Apply is true.
 */
using UnityEngine;
using Chiji;

namespace Chiji.Gameplay.Utilities
{
    public class SettingWidget : SettingElement
    {
        private const string positionFormat = "_position";
        private const string scaleFormat = "_scale";
        private const string applyFormat = "_apply";

        private const float defaultScale = 1;
        private const bool defaultApply = false;

        private SettingVector3 m_position;
        private SettingFloat m_scale;
        private SettingBool m_apply;

        public SettingWidget(EBattleUISetWidgetType widgetType):this(widgetType.ToString())
        {
            
        }

        public SettingWidget(ESettingType settingType):
        this(settingType.ToString())
        {

        }

        public SettingWidget(string prefKey)
        {
            m_elementType = ESettingElementType.Float;
            // The position ends up in three float keys; with prefix "JumpBtn", the x component is
            // stored as "JumpBtn_position_x".
            m_position = new SettingVector3(prefKey + positionFormat,Vector3.zero);
            m_scale = new SettingFloat(prefKey + scaleFormat,defaultScale);
            m_apply = new SettingBool(prefKey + applyFormat,defaultApply);
            IsDirty = false;
        }

        /// <summary>
        /// 值
        /// </summary>
        /// <value></value>
        public Vector3 Position
        {
            get
            {
                return m_position.Value;
            }
            set
            {
                m_position.Value = value;
                if (m_position.IsDirty)
                {
                    IsDirty = true;
                }

                // The inner SettingVector3 has no listeners of its own, so any change to its
                // components leaves it piled, and that is forwarded to this widget's listeners
                // here.
                if (m_position.IsPiled)
                {
                    BroadCast();
                    m_position.IsPiled = false;
                }
            }
        }

        public float Scale
        {
            get
            {
                return m_scale.Value;
            }
            set
            {
                m_scale.Value = value;
                if (m_scale.IsDirty)
                {
                    IsDirty = true;
                }

                // Same forwarding as Position, since the scale part has no listeners either.
                if (m_scale.IsPiled)
                {
                    BroadCast();
                    m_scale.IsPiled = false;
                }
            }
        }

        public bool Apply{
            get{
                return m_apply.Value;
            }
            set{
                m_apply.Value = value;
                // The widget becomes dirty whenever the flag part is, so SettingManager.Save will
                // reach OnSaveValue.
                if(m_apply.IsDirty){
                    IsDirty = true;
                }

                if(m_apply.IsPiled){
                    BroadCast();
                    m_apply.IsPiled = false;
                }
            }
        }

        protected override void OnRevokeValue()
        {
            // The base RevokeValue has already cleared the widget's own dirty flag. Each part then
            // reloads its saved value by itself.
            m_apply.RevokeValue();
            m_position.RevokeValue();
            m_scale.RevokeValue();
        }

        protected override void OnResetValue()
        {
            m_apply.ResetValue();
            m_position.ResetValue();
            m_scale.ResetValue();
        }

        protected override void OnSaveValue()
        {
            // Each part saves only if its own flag is set, so an unchanged part is not rewritten.
            m_position.SaveValue();
            m_scale.SaveValue();
            m_apply.SaveValue();
        }
    }
}
