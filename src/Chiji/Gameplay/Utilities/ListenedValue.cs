/*
 * Holds a value of type T and raises OnValueChanged with the old and new value when an assignment
 * differs from the current value. Equality is tested with a type-specific comparer. A static table
 * supplies comparers for int, bool, float, double, Vector2, Vector3 and Quaternion. Each instance
 * picks its comparer once, through Initialize in either constructor, and falls back to
 * object.Equals for any other T. Float-based types treat values within 0.001 per component as
 * equal, so changes that small raise no event and are not stored.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Chiji.Gameplay.Utilities
{
    public class ListenedValue<T>
    {
        /// <summary>
        /// Keyed by typeof(T), and each delegate's parameter types match its key, which is what
        /// lets Initialize cast the entry to Func&lt;T,T,bool&gt;.
        /// </summary>
        private static Dictionary<Type,Delegate> EqualFuncDic;

        static ListenedValue()
        {
            var dic = new Dictionary<Type,Delegate>();
            dic.Add(typeof(int),new Func<int, int,bool>(EqualInt));
            dic.Add(typeof(bool),new Func<bool, bool,bool>(EqualBool));
            dic.Add(typeof(float),new Func<float, float,bool>(EqualFloat));
            dic.Add(typeof(double),new Func<double, double,bool>(EqualDouble));
            dic.Add(typeof(Vector2),new Func<Vector2,Vector2,bool>(EqualVector2));
            dic.Add(typeof(Vector3),new Func<Vector3, Vector3,bool>(EqualVector3));
            dic.Add(typeof(Quaternion),new Func<Quaternion,Quaternion,bool>(EqualQuaternion));
            EqualFuncDic = dic;
        }

        private T preValue;
        private T curValue;
        private Func<T,T,bool> EqualFunc = EqualDefault;
        /// <summary>
        /// While true, the next assignment fires even if it equals the current value: new
        /// ListenedValue&lt;int&gt;() followed by Value = 0 raises (0, 0), and a second Value = 0
        /// raises nothing.
        /// </summary>
        private bool isFirstValue = true;
        

        public event Action<T/*preValue*/,T/*curValue*/> OnValueChanged;

        public ListenedValue(){
            isFirstValue = true;
            Initialize();
        }

        public ListenedValue(T value){
            curValue = value;
            preValue = value;
            isFirstValue = false;
            Initialize();
        }

        public T Value{
            get{
                return curValue;
            }
            set{
                // The test is against curValue, so for float, assigning 1.0005 when the value is
                // 1.0 is ignored entirely: neither field moves and no event fires.
                if(isFirstValue || !EqualFunc.Invoke(curValue,value)){
                    // preValue is shifted before curValue is overwritten so that both the handlers
                    // and the PreValue getter see the pair from this assignment.
                    preValue = curValue;
                    curValue = value;
                    if(OnValueChanged != null){
                        OnValueChanged(preValue,curValue);
                    }
                    isFirstValue = false;
                }
            }
        }

        public T PreValue{
            get{
                return preValue;
            }
        }

        ~ListenedValue(){
            OnValueChanged = null;
        }

        private void Initialize(){
            Type type = typeof(T);
            // With no table entry, EqualFunc keeps its field initializer, EqualDefault.
            if(EqualFuncDic.ContainsKey(type)){
                EqualFunc = (Func<T,T,bool>)EqualFuncDic[type];
            }
        }

#region Equal Func
        private static bool EqualDefault(T o1, T o2){
            return object.Equals(o1,o2);
        }

        private static bool EqualInt(int i1, int i2){
            return i1 == i2;
        }

        private static bool EqualBool(bool b1, bool b2){
            return b1 == b2;
        }

        private static bool EqualFloat(float f1, float f2){
            // Absolute tolerance: 5.0 and 5.0009 compare equal, while 5.0 and 5.002 do not.
            return Math.Abs(f1 - f2) <= 0.001f;
        }

        private static bool EqualDouble(double d1, double d2){
            return Math.Abs(d1 - d2) <= double.Epsilon;
        }

        private static bool EqualVector2(Vector2 v1, Vector2 v2){
            // The vector and quaternion comparers reuse EqualFloat per component, so every
            // component must be within 0.001 for the values to count as equal.
            return EqualFloat(v1.x,v2.x) && EqualFloat(v1.y,v2.y);
        }

        private static bool EqualVector3(Vector3 v1, Vector3 v2){
            return EqualFloat(v1.x,v2.x) && EqualFloat(v1.y,v2.y) && EqualFloat(v1.z,v2.z);
        }

        private static bool EqualQuaternion(Quaternion q1, Quaternion q2){
            return EqualFloat(q1.x,q2.x) && EqualFloat(q1.y,q2.y) && EqualFloat(q1.z,q2.z) && EqualFloat(q1.w,q2.w);
        }
#endregion
    }
}
