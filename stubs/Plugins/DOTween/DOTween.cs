// Stand-in for DOTween's DG.Tweening (Demigiant): DOTween.To, Transform.DOMove, Graphic.DOColor/DOFade, loops,
// ease, completion callback, kill, pause, restart. Tweens run on the player loop through a hidden driver object.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
    public delegate void TweenCallback();

    public enum Ease
    {
        Linear,
        InSine,
        InOutSine,
        OutCubic,
    }

    /// <summary>
    /// Only Yoyo exists in this stub; DOTween also has Restart, its default, and Incremental.
    /// </summary>
    public enum LoopType
    {
        /// <summary>Each loop plays back the other way.</summary>
        Yoyo,
    }

    /// <summary>A running value change from a start value (read when the tween first updates) to an end value.</summary>
    public abstract class Tween
    {
        internal float duration;
        internal float elapsed;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Yoyo;
        /// <summary>
        /// The default ease in this stub is OutCubic; DOTween's default is OutQuad, which this
        /// stub's Ease enum does not include.
        /// </summary>
        internal Ease ease = Ease.OutCubic;
        internal TweenCallback onComplete;
        internal bool playing = true;
        internal bool active = true;
        internal bool started;

        internal abstract void Capture();
        internal abstract void Apply(float t);

        public void Kill(bool complete = false)
        {
            if (!active) return;
            if (complete)
            {
                if (!started) { Capture(); started = true; }
                Apply(1f);
                active = false;
                if (onComplete != null) onComplete();
            }
            active = false;
        }

        public void Pause()
        {
            playing = false;
        }

        /// <summary>
        /// includeDelay and changeDelayTo are ignored because this stub has no delays; in DOTween
        /// they decide whether the restart replays the delay and can set a new delay.
        /// </summary>
        public void Restart(bool includeDelay = true, float changeDelayTo = -1f)
        {
            if (started) Apply(0f);
            elapsed = 0f;
            playing = true;
            if (!active)
            {
                active = true;
                TweenDriver.Add(this);
            }
        }

        public bool IsPlaying()
        {
            return active && playing;
        }

        // Advances the tween; false once it has finished or was killed.
        internal bool Step(float dt)
        {
            if (!active) return false;
            if (!playing) return true;
            if (!started) { Capture(); started = true; }
            elapsed += dt;
            float total = loops < 0 ? float.MaxValue : duration * loops;
            if (duration <= 0f || elapsed >= total)
            {
                int lastLoop = loops < 0 ? 0 : loops - 1;
                Apply(loopType == LoopType.Yoyo && lastLoop % 2 == 1 ? 0f : 1f);
                active = false;
                if (onComplete != null) onComplete();
                return false;
            }
            int loop = (int)(elapsed / duration);
            float t = (elapsed - loop * duration) / duration;
            if (loopType == LoopType.Yoyo && loop % 2 == 1) t = 1f - t;
            Apply(Evaluate(ease, t));
            return true;
        }

        static float Evaluate(Ease e, float t)
        {
            switch (e)
            {
                case Ease.InSine: return 1f - Mathf.Cos(t * Mathf.PI * 0.5f);
                case Ease.InOutSine: return -(Mathf.Cos(Mathf.PI * t) - 1f) * 0.5f;
                case Ease.OutCubic: { float u = 1f - t; return 1f - u * u * u; }
                default: return t;
            }
        }
    }

    public abstract class Tweener : Tween
    {
    }

    internal sealed class Tweener<T> : Tweener
    {
        readonly DOGetter<T> m_getter;
        readonly DOSetter<T> m_setter;
        readonly T m_end;
        readonly Func<T, T, float, T> m_lerp;
        T m_start;

        internal Tweener(DOGetter<T> getter, DOSetter<T> setter, T end, float duration, Func<T, T, float, T> lerp)
        {
            m_getter = getter;
            m_setter = setter;
            m_end = end;
            m_lerp = lerp;
            this.duration = duration;
        }

        internal override void Capture() { m_start = m_getter(); }

        internal override void Apply(float t) { m_setter(m_lerp(m_start, m_end, t)); }
    }

    // The hidden object whose Update advances every live tween.
    internal sealed class TweenDriver : MonoBehaviour
    {
        static TweenDriver s_driver;
        static readonly List<Tween> s_tweens = new List<Tween>();

        internal static void Add(Tween t)
        {
            if (s_driver == null)
            {
                GameObject go = new GameObject("[DOTween]");
                DontDestroyOnLoad(go);
                s_driver = go.AddComponent<TweenDriver>();
            }
            if (!s_tweens.Contains(t)) s_tweens.Add(t);
        }

        void Update()
        {
            Tween[] now = s_tweens.ToArray();
            foreach (Tween t in now)
            {
                bool alive;
                try { alive = t.Step(Time.deltaTime); }
                catch (Exception e) { Debug.LogException(e); alive = false; }
                if (!alive) s_tweens.Remove(t);
            }
        }
    }

    public static class DOTween
    {
        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return Start(new Tweener<float>(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t));
        }

        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return Start(new Tweener<Vector3>(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t));
        }

        internal static Tweener Start(Tweener t)
        {
            TweenDriver.Add(t);
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.Start(new Tweener<Vector3>(() => target.position, v => { if (target != null) target.position = v; },
                endValue, duration, (a, b, t) => a + (b - a) * t));
        }

        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
        {
            return DOTween.Start(new Tweener<Color>(() => target.color, c => { if (target != null) target.color = c; },
                endValue, duration, Color.Lerp));
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return DOTween.Start(new Tweener<float>(() => target.color.a,
                a => { if (target != null) { Color c = target.color; c.a = a; target.color = c; } },
                endValue, duration, (a, b, t) => a + (b - a) * t));
        }
    }

    public static class TweenSettingsExtensions
    {
        /// <summary>Plays the tween loops times (-1: for ever).</summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.loops = loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
    }
}
