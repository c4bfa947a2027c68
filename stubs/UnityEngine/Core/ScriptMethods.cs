// Part of the Unity engine stand-in (no Unity API): the per-type cache of a script's message methods
// (Awake, Start, Update ...) that the player loop calls by reflection, and calls by method name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal sealed class ScriptMethods
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static readonly Dictionary<Type, ScriptMethods> s_Cache = new Dictionary<Type, ScriptMethods>();
        private static readonly Dictionary<(Type, string), MethodInfo> s_ByName = new Dictionary<(Type, string), MethodInfo>();

        public MethodInfo Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy;

        public static ScriptMethods For(Type type)
        {
            lock (s_Cache)
            {
                if (!s_Cache.TryGetValue(type, out var m))
                {
                    m = new ScriptMethods
                    {
                        Awake = Find(type, "Awake"),
                        OnEnable = Find(type, "OnEnable"),
                        Start = Find(type, "Start"),
                        FixedUpdate = Find(type, "FixedUpdate"),
                        Update = Find(type, "Update"),
                        LateUpdate = Find(type, "LateUpdate"),
                        OnDisable = Find(type, "OnDisable"),
                        OnDestroy = Find(type, "OnDestroy"),
                    };
                    s_Cache[type] = m;
                }
                return m;
            }
        }

        // The parameterless method of that name declared by the script type or one of its bases (below MonoBehaviour).
        private static MethodInfo Find(Type type, string name)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (var mi in t.GetMethods(Flags))
                {
                    if (mi.Name == name && mi.GetParameters().Length == 0 && !mi.IsGenericMethodDefinition && !mi.IsAbstract)
                        return mi;
                }
            }
            return null;
        }

        private static MethodInfo FindWithArgs(Type type, string name, int argCount)
        {
            var key = (type, name + "/" + argCount);
            lock (s_ByName)
            {
                if (s_ByName.TryGetValue(key, out var found)) return found;
                MethodInfo result = null;
                for (Type t = type; t != null && result == null && t != typeof(object); t = t.BaseType)
                {
                    foreach (var mi in t.GetMethods(Flags))
                    {
                        if (mi.Name == name && mi.GetParameters().Length == argCount && !mi.IsGenericMethodDefinition && !mi.IsAbstract)
                        {
                            result = mi;
                            break;
                        }
                    }
                }
                s_ByName[key] = result;
                return result;
            }
        }

        // Calls a message method; an exception inside is logged, as Unity does, and does not stop the loop.
        public static object Call(MonoBehaviour target, MethodInfo method)
        {
            if (method == null) return null;
            try
            {
                return method.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return null;
        }

        // Calls the named method (no argument, or one argument when arg is given and such an overload exists).
        // Returns false when the script has no such method.
        public static bool InvokeByName(MonoBehaviour target, string name, object arg)
        {
            Type type = target.GetType();
            MethodInfo mi = null;
            object[] args = null;
            if (arg != null)
            {
                mi = FindWithArgs(type, name, 1);
                if (mi != null && !mi.GetParameters()[0].ParameterType.IsInstanceOfType(arg)) mi = null;
                if (mi != null) args = new[] { arg };
            }
            if (mi == null) mi = FindWithArgs(type, name, 0);
            if (mi == null) return false;
            try
            {
                object result = mi.Invoke(target, args);
                if (result is IEnumerator routine && target.m_GameObject != null && target.m_GameObject.activeInHierarchy)
                    target.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            return true;
        }
    }
}
