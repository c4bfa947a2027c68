/*
 * Holds one enum-valued setting as a position in a list of the enum's integer values, with chosen
 * values left out, and keeps that position in PlayerPrefs under a key. The constructor builds the
 * list first, because both the default position and the loaded position index into it. Value,
 * Index, MoveNext and MovePre change the position, mark the element dirty and broadcast.
 * OnSaveValue, OnRevokeValue and OnResetValue write the position, reload it, or go back to the
 * default.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Chiji;

namespace Chiji.Gameplay.Utilities
{
    public class SettingEnum : SettingElement
    {
        /// <summary>
        /// Integer values in the order Enum.GetValues returns them, minus excluded ones; every
        /// index in this class refers to this list.
        /// </summary>
        private List<int> m_valueList = new List<int>();
        private int m_defaultIndex;
        private int m_curIndex;
        private string m_prefKey;

        public SettingEnum(ESettingType settingType,int defaultValue,Type type,int[] exceptValues = null) : 
        this(settingType.ToString(),defaultValue,type,exceptValues)
        {

        }

        public SettingEnum(string prefKey,int defaultValue,Type type,int[] exceptValues = null)
        {
            m_elementType = ESettingElementType.Enum;
            InitValueList(type,ref exceptValues);
            // A default that is not in the list falls back to position 0; for example, list [0,2]
            // with default 2 gives position 1.
            m_defaultIndex = GetIndex(defaultValue);
            m_prefKey = prefKey;
            // The pref holds a list position, not an enum value, and yields the default position
            // when the key is absent.
            m_curIndex = GetValueFromPref();
            // Loading is not a change, so the element starts clean.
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
                return m_valueList[m_curIndex];
            }
            set
            {
                // A value missing from the list maps to position 0, so setting it selects the
                // first entry.
                int index = GetIndex(value);
                if (index != m_curIndex)
                {
                    m_curIndex = index;
                    IsDirty = true;
                    BroadCast();
                }
            }
        }

        /// <summary>
        /// 值列表索引值
        /// </summary>
        /// <value></value>
        public int Index{
            get{
                return m_curIndex;
            }
            set{
                // Clamping makes an out-of-range position pick the first or last entry instead of
                // throwing.
                int index = Mathf.Clamp(value,0,m_valueList.Count - 1);
                if(index != m_curIndex){
                    m_curIndex = index;
                    IsDirty = true;
                    BroadCast();
                }
            }
        }

        private void InitValueList(Type type,ref int[] exceptValues)
        {
            Array values = Enum.GetValues(type);
            for(int i = 0; i < values.Length; ++i){
                // ChangeType turns the boxed enum member into its integer form.
                m_valueList.Add((int)System.Convert.ChangeType(values.GetValue(i), typeof(int)));
            }

            if(null != exceptValues)
            {
                int length = exceptValues.Length;
                for (int i = 0; i < length; ++i)
                {
                    // Remove drops only the first matching entry and ignores values that are not
                    // in the list.
                    m_valueList.Remove(exceptValues[i]);
                }
            }
        }

        /// <summary>
        /// 切换下一个
        /// </summary>
        public void MoveNext()
        {
            // Wraps from the last entry to position 0; unlike the setters, it marks dirty and
            // broadcasts even when the position is unchanged, as with a single entry.
            m_curIndex++;
            if (m_curIndex >= m_valueList.Count)
            {
                m_curIndex = 0;
            }
            IsDirty = true;
            BroadCast();
        }

        public void MovePre()
        {
            m_curIndex--;
            if(m_curIndex < 0){
                m_curIndex = m_valueList.Count - 1;
            }
            IsDirty = true;
            BroadCast();
        }

        /// <summary>
        /// 获取索引
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public int GetIndex(int value)
        {
            int index = m_valueList.IndexOf(value);
            if (index < 0)
            {
                index = 0;
            }
            return index;
        }

        private int GetValueFromPref()
        {
            return PlayerPrefs.GetInt(m_prefKey, m_defaultIndex); ;
        }

        protected override void OnRevokeValue()
        {
            // Turns the saved position back into a value, so the Value setter only broadcasts if
            // it differs from the current one.
            this.Value = m_valueList[GetValueFromPref()];
        }

        protected override void OnResetValue()
        {
            this.Value = m_valueList[m_defaultIndex];
        }

        protected override void OnSaveValue()
        {
            // Stores the position, which is what GetValueFromPref reads back.
            PlayerPrefs.SetInt(m_prefKey,m_curIndex);
        }
    }
}
