// Part of the Unity engine stand-in (no Unity API): the scene's root objects, the scripts' message calls
// (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy), destruction at the end of
// the frame, and one frame of the player loop. The host drives it through EngineHost.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class PlayerLoopCore
    {
        internal static readonly List<Transform> Roots = new List<Transform>();

        private static readonly List<MonoBehaviour> s_FixedUpdaters = new List<MonoBehaviour>();
        private static readonly List<MonoBehaviour> s_Updaters = new List<MonoBehaviour>();
        private static readonly List<MonoBehaviour> s_LateUpdaters = new List<MonoBehaviour>();
        private static readonly List<MonoBehaviour> s_PendingStart = new List<MonoBehaviour>();
        private static bool s_ListsDirty;

        private struct PendingDestroy
        {
            public Object obj;
            public double time;
        }

        private static readonly List<PendingDestroy> s_DestroyQueue = new List<PendingDestroy>();

        private static double s_FixedAccumulator;
        internal static int FixedStepCount;
        internal static bool InEndOfFrame;
        internal static bool InStep;

        // Unity's upper bound on the game time one frame may cover (for the FixedUpdate catch-up).
        private const float MaximumDeltaTime = 1f / 3f;

        // ---- roots ----

        internal static void AddRoot(Transform t)
        {
            if (!Roots.Contains(t)) Roots.Add(t);
        }

        internal static void RemoveRoot(Transform t) { Roots.Remove(t); }

        internal static void TransformReplaced(Transform old, Transform replacement)
        {
            int i = Roots.IndexOf(old);
            if (i >= 0) Roots[i] = replacement;
        }

        internal static void SetAssetFlag(Transform t, bool asset)
        {
            GameObject go = t.m_GameObject;
            go.m_IsAsset = asset;
            if (!asset)
            {
                foreach (var c in go.m_Components)
                    if (c is MonoBehaviour mb) Register(mb);
            }
            foreach (var child in t.m_Children) SetAssetFlag(child, asset);
        }

        internal static IEnumerable<GameObject> EnumerateSceneObjects(bool includeInactive)
        {
            foreach (var root in Roots.ToArray())
            {
                foreach (var go in Walk(root, includeInactive)) yield return go;
            }
        }

        private static IEnumerable<GameObject> Walk(Transform t, bool includeInactive)
        {
            GameObject go = t.m_GameObject;
            if (go.m_Destroyed || (!includeInactive && !go.m_ActiveSelf)) yield break;
            yield return go;
            foreach (var c in t.m_Children.ToArray())
            {
                foreach (var g in Walk(c, includeInactive)) yield return g;
            }
        }

        internal static IEnumerable<Object> EnumerateActiveSceneComponents()
        {
            foreach (var go in EnumerateSceneObjects(false))
            {
                yield return go;
                foreach (var c in go.m_Components.ToArray())
                {
                    if (c.m_Destroyed) continue;
                    if (c is Behaviour b && !b.m_Enabled) continue;
                    yield return c;
                }
            }
        }

        // ---- components and activation ----

        private static void Register(MonoBehaviour mb)
        {
            if (mb.m_Methods != null) return;
            ScriptMethods m = ScriptMethods.For(mb.GetType());
            mb.m_Methods = m;
            if (m.FixedUpdate != null) s_FixedUpdaters.Add(mb);
            if (m.Update != null) s_Updaters.Add(mb);
            if (m.LateUpdate != null) s_LateUpdaters.Add(mb);
            if (!mb.m_StartQueued)
            {
                mb.m_StartQueued = true;
                s_PendingStart.Add(mb);
            }
        }

        internal static void ComponentAdded(Component c)
        {
            if (!(c is MonoBehaviour mb)) return;
            Register(mb);
            if (c.m_GameObject.IsLive) Wake(mb);
        }

        // Awake (once) then OnEnable when enabled.
        private static void Wake(MonoBehaviour mb)
        {
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                ScriptMethods.Call(mb, mb.m_Methods.Awake);
            }
            if (mb.m_Enabled && !mb.m_Destroyed && mb.m_GameObject.IsLive)
                ScriptMethods.Call(mb, mb.m_Methods.OnEnable);
        }

        internal static void BehaviourEnabledChanged(MonoBehaviour mb, bool enabled)
        {
            if (mb.m_Methods == null) return;
            if (enabled)
            {
                if (!mb.m_Awoken) Wake(mb);
                else ScriptMethods.Call(mb, mb.m_Methods.OnEnable);
            }
            else if (mb.m_Awoken)
            {
                ScriptMethods.Call(mb, mb.m_Methods.OnDisable);
            }
        }

        // Called when the object of t goes live (active in a scene hierarchy) or stops being live.
        internal static void HierarchyActivationChanged(Transform t, bool live)
        {
            if (live) Activate(t);
            else Deactivate(t);
        }

        private static void Activate(Transform t)
        {
            GameObject go = t.m_GameObject;
            if (!go.IsLive) return;
            foreach (var c in go.m_Components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.m_Destroyed && mb.m_Methods != null)
                {
                    Wake(mb);
                    if (!go.IsLive) return;
                }
            }
            foreach (var child in t.m_Children.ToArray())
            {
                if (child.m_GameObject.m_ActiveSelf) Activate(child);
            }
        }

        private static void Deactivate(Transform t)
        {
            GameObject go = t.m_GameObject;
            foreach (var c in go.m_Components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.m_Destroyed && mb.m_Awoken)
                {
                    if (mb.m_Enabled) ScriptMethods.Call(mb, mb.m_Methods.OnDisable);
                    Coroutines.StopAll(mb);
                }
            }
            foreach (var child in t.m_Children.ToArray())
            {
                if (child.m_GameObject.m_ActiveSelf) Deactivate(child);
            }
        }

        // ---- destruction ----

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (obj is GameObject go)
            {
                if (delay <= 0f)
                {
                    if (go.m_PendingDestroy) return;
                    go.m_PendingDestroy = true;
                }
            }
            s_DestroyQueue.Add(new PendingDestroy { obj = obj, time = Time.s_Time + Math.Max(0f, delay) });
        }

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj)) return;
            switch (obj)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform t:
                    Debug.LogError("Destroying the transform component is not permitted; destroy its GameObject instead");
                    break;
                case Component c:
                    DestroyComponent(c);
                    break;
                default:
                    obj.m_Destroyed = true;
                    break;
            }
        }

        private static void DestroyGameObject(GameObject go)
        {
            if (go.m_Dying) return;
            go.m_Dying = true;
            if (go.IsLive) Deactivate(go.m_Transform);
            CallOnDestroy(go.m_Transform);
            Transform t = go.m_Transform;
            if (ReferenceEquals(t.m_Parent, null)) Roots.Remove(t);
            else t.m_Parent.m_Children.Remove(t);
            t.m_Parent = null;
            MarkDestroyed(t);
            s_ListsDirty = true;
        }

        private static void CallOnDestroy(Transform t)
        {
            foreach (var c in t.m_GameObject.m_Components.ToArray())
            {
                if (c is MonoBehaviour mb && mb.m_Awoken && !mb.m_Destroyed)
                {
                    Coroutines.StopAll(mb);
                    ScriptMethods.Call(mb, mb.m_Methods.OnDestroy);
                }
            }
            foreach (var child in t.m_Children.ToArray()) CallOnDestroy(child);
        }

        private static void MarkDestroyed(Transform t)
        {
            GameObject go = t.m_GameObject;
            go.m_Destroyed = true;
            foreach (var c in go.m_Components) c.m_Destroyed = true;
            foreach (var child in t.m_Children) MarkDestroyed(child);
        }

        private static void DestroyComponent(Component c)
        {
            if (c.m_Dying) return;
            c.m_Dying = true;
            GameObject go = c.m_GameObject;
            if (c is MonoBehaviour mb && mb.m_Awoken)
            {
                if (mb.m_Enabled && go.IsLive) ScriptMethods.Call(mb, mb.m_Methods.OnDisable);
                Coroutines.StopAll(mb);
                ScriptMethods.Call(mb, mb.m_Methods.OnDestroy);
            }
            c.m_Destroyed = true;
            if (!ReferenceEquals(go, null)) go.m_Components.Remove(c);
            s_ListsDirty = true;
        }

        private static void ProcessDestroys()
        {
            if (s_DestroyQueue.Count == 0) return;
            var due = new List<Object>();
            for (int i = 0; i < s_DestroyQueue.Count; i++)
            {
                var d = s_DestroyQueue[i];
                if (d.time <= Time.s_Time + 1e-6)
                {
                    due.Add(d.obj);
                    s_DestroyQueue.RemoveAt(i--);
                }
            }
            foreach (var obj in due) DestroyNow(obj);
        }

        private static void CompactLists()
        {
            if (!s_ListsDirty) return;
            s_ListsDirty = false;
            s_FixedUpdaters.RemoveAll(b => b.m_Destroyed);
            s_Updaters.RemoveAll(b => b.m_Destroyed);
            s_LateUpdaters.RemoveAll(b => b.m_Destroyed);
            s_PendingStart.RemoveAll(b => b.m_Destroyed);
        }

        // ---- the frame ----

        private static void EnsureStarted(MonoBehaviour mb)
        {
            if (mb.m_Started) return;
            mb.m_Started = true;
            object result = ScriptMethods.Call(mb, mb.m_Methods.Start);
            if (result is IEnumerator routine && mb.isActiveAndEnabled) mb.StartCoroutine(routine);
        }

        private static void RunStarts()
        {
            if (s_PendingStart.Count == 0) return;
            var snapshot = s_PendingStart.ToArray();
            foreach (var mb in snapshot)
            {
                if (!mb.m_Destroyed && !mb.m_Started && mb.m_Awoken && mb.isActiveAndEnabled) EnsureStarted(mb);
            }
            s_PendingStart.RemoveAll(b => b.m_Started || b.m_Destroyed);
        }

        private static void RunPhase(List<MonoBehaviour> list, Func<ScriptMethods, System.Reflection.MethodInfo> pick)
        {
            if (list.Count == 0) return;
            var snapshot = list.ToArray();
            foreach (var mb in snapshot)
            {
                if (mb.m_Destroyed || !mb.isActiveAndEnabled || !mb.m_Awoken) continue;
                EnsureStarted(mb);
                if (mb.m_Destroyed || !mb.isActiveAndEnabled) continue;
                ScriptMethods.Call(mb, pick(mb.m_Methods));
            }
        }

        internal static void Step(float deltaTime)
        {
            if (InStep) throw new InvalidOperationException("EngineHost.Step called from inside a frame");
            InStep = true;
            try
            {
                Time.Advance(deltaTime);
                Input.BeginFrame();
                SceneManagement.SceneManager.ProcessPendingLoads();
                RunStarts();

                // FixedUpdate at the fixed rate, catching up with the frame's game time.
                float frameDelta = Time.s_DeltaTime;
                // Unity reads this cap from Time.maximumDeltaTime, which scripts can set, but this
                // stub has no such property, so a frame adds at most a third of a second. For
                // example, a 1-second frame with a fixedDeltaTime of 0.02 and an empty accumulator
                // runs 16 fixed steps and carries about 0.0133 into the next frame.
                s_FixedAccumulator += Math.Min(frameDelta, MaximumDeltaTime);
                float fixedDt = Time.fixedDeltaTime;
                while (s_FixedAccumulator >= fixedDt - 1e-6)
                {
                    s_FixedAccumulator -= fixedDt;
                    Time.s_DeltaTime = fixedDt;
                    RunPhase(s_FixedUpdaters, m => m.FixedUpdate);
                    Rigidbody.Simulate(fixedDt);
                    FixedStepCount++;
                    Coroutines.StepFixedUpdate();
                }
                Time.s_DeltaTime = frameDelta;

                RunStarts();
                RunPhase(s_Updaters, m => m.Update);
                Invokes.Step();
                Coroutines.StepFrame();
                RunPhase(s_LateUpdaters, m => m.LateUpdate);

                InEndOfFrame = true;
                Coroutines.StepEndOfFrame();
                InEndOfFrame = false;

                ProcessDestroys();
                CompactLists();
                Input.EndFrame();
            }
            finally
            {
                InEndOfFrame = false;
                InStep = false;
            }
        }

        internal static void Reset()
        {
            foreach (var root in Roots.ToArray()) DestroyNow(root.m_GameObject);
            Roots.Clear();
            s_FixedUpdaters.Clear();
            s_Updaters.Clear();
            s_LateUpdaters.Clear();
            s_PendingStart.Clear();
            s_DestroyQueue.Clear();
            s_ListsDirty = false;
            s_FixedAccumulator = 0;
            FixedStepCount = 0;
            Coroutines.Clear();
            Invokes.Clear();
            Time.Reset();
            Input.Reset();
            SceneManagement.SceneManager.Reset();
            Resources.Reset();
            EngineHost.quitRequested = false;
            EngineHost.openedUrls.Clear();
        }
    }
}
