/*
 * Base class for persisted settings. It tracks whether the value has unsaved changes, and
 * subclasses supply load, reset and save through three virtual hooks. Change notifications go to
 * registered parameterless callbacks. When a broadcast finds no listener, the missed notification
 * is recorded in IsPiled, which composite settings read from their private parts so they can
 * forward one notification of their own.
 */
using System;
using UnityEngine;
using Chiji;

namespace Chiji.Gameplay.Utilities
{
    public class SettingElement
    {
        private Action m_callback;
        protected ESettingElementType m_elementType;

        public SettingElement()
        {
            
        }

        /// <summary>
        /// 脏
        /// </summary>
        public bool IsDirty {get; protected set;}

        /// <summary>
        /// 堆积
        /// </summary>
        public bool IsPiled {get;set;}

        public ESettingElementType ElementType{
            get{
                return m_elementType;
            }
        }

        /// <summary>
        /// 撤销设置值
        /// </summary>
        public void RevokeValue()
        {
            // Cleared before the hook runs. In the subclasses shown, the hook assigns through the
            // Value setter, which raises the flag again if the reloaded value differs.
            IsDirty = false;
            OnRevokeValue();
        }

        /// <summary>
        /// 重置设置值
        /// </summary>
        public void ResetValue()
        {
            OnResetValue();
        }

        /// <summary>
        /// 保存设置值
        /// </summary>
        public void SaveValue()
        {
            // Only dirty elements reach the hook, so unchanged settings never touch PlayerPrefs.
            // The flag is cleared after the hook returns.
            if(IsDirty){
                OnSaveValue();
                IsDirty = false;
            }
        }

        protected virtual void OnRevokeValue(){}
        protected virtual void OnSaveValue(){}
        protected virtual void OnResetValue(){}

        /// <summary>
        /// 注册侦听
        /// </summary>
        public void RegisterListener(Action callback)
        {
            m_callback += callback;
        }

        /// <summary>
        /// 移除侦听
        /// </summary>
        public void RemoveListener(Action callback)
        {
            m_callback -= callback;
        }

        /// <summary>
        /// 广播
        /// </summary>
        public void BroadCast()
        {
            if (m_callback != null)
            {
                m_callback();
            }
            else
            {
                // Records a change that had no listener. Nothing in this class resets it; callers
                // set it back to false.
                this.IsPiled = true;
            }
        }
    }
}
