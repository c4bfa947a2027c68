/*
 * Holds the settings for one timed trigger: a priority that orders ticking, a one-shot or looping
 * mode, a start delay and a recheck interval, plus a condition callback and an action callback.
 */
using UnityEngine;

namespace Chiji.Gameplay
{
    public struct CtiTriggerContext
    {
        public enum ETriggerMode
        {
            E_TM_ONCE,
            E_TM_LOOP
        }

        /// <summary>
        /// The trigger handle in CtiBaseLocalGameplay calls both callbacks with no arguments, and a
        /// null condition makes the handle finish without acting.
        /// </summary>
        public delegate bool triggerConditionCallback(params object[] args);
        public delegate void triggerInvokeCallback(params object[] args);

        public int priority;
        public ETriggerMode mode;

        public int delayStartTime;
        public int triggerInterval;

        public triggerConditionCallback conditionCb;
        public triggerInvokeCallback invokeCb;

        public CtiTriggerContext(int priority, ETriggerMode mode, int delayStartTime, int triggerInterval, triggerConditionCallback conditionCb, triggerInvokeCallback invokeCb)
        {
            this.priority = priority;
            this.mode = mode;
            this.delayStartTime = delayStartTime;
            this.triggerInterval = triggerInterval;
            this.conditionCb = conditionCb;
            this.invokeCb = invokeCb;
        }
    }
}
