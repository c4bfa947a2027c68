// Part of the Unity engine stand-in (no Unity API): what Object.Instantiate does. A GameObject is cloned with
// its whole hierarchy (names, tags, layers, active states, transforms, components); a component's fields are
// copied as Unity's serialization copies them: for the game's scripts the public and [SerializeField] fields of
// serializable types ([Serializable] classes copied deeply, arrays and lists copied), for the engine's own
// components their value fields, strings, object references, arrays and lists. A reference to an object or
// component inside the cloned hierarchy points to its clone. Other fields keep what the new component's
// constructor gave them. Any other asset (material, texture ...) is copied field by field.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        private const int MaxDepth = 10;
        private static readonly object Skip = new object();
        private static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        public static Object Clone(Object original, Transform parent, bool instantiateInWorldSpace, bool setPose, Vector3 position, Quaternion rotation)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject go)
                return CloneGameObject(go, parent, instantiateInWorldSpace, setPose, position, rotation, null);
            if (original is Component c)
            {
                var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
                CloneGameObject(c.m_GameObject, parent, instantiateInWorldSpace, setPose, position, rotation, map);
                return map.TryGetValue(c, out var clone) ? clone : null;
            }
            return CloneAsset(original);
        }

        // ---- assets ----

        private static Object CloneAsset(Object original)
        {
            var copy = (Object)RuntimeHelpers.GetUninitializedObject(original.GetType());
            for (Type t = original.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(copy, CopyCollection(f.GetValue(original)));
            }
            copy.NewInstanceId();
            copy.m_Destroyed = false;
            copy.m_Dying = false;
            copy.m_NameValue = original.m_NameValue + "(Clone)";
            return copy;
        }

        private static object CopyCollection(object value)
        {
            if (value == null) return null;
            if (value is Array a) return a.Clone();
            Type t = value.GetType();
            if (t.IsGenericType)
            {
                Type def = t.GetGenericTypeDefinition();
                if (def == typeof(List<>) || def == typeof(Dictionary<,>) || def == typeof(HashSet<>))
                    return Activator.CreateInstance(t, value);
            }
            return value;
        }

        // ---- game objects ----

        private static GameObject CloneGameObject(GameObject source, Transform parent, bool worldStays, bool setPose,
            Vector3 position, Quaternion rotation, Dictionary<Object, Object> map)
        {
            if (map == null) map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<KeyValuePair<Component, Component>>();
            GameObject root = CopyHierarchy(source.m_Transform, null, map, pairs);
            root.m_NameValue = source.m_NameValue + "(Clone)";

            foreach (var p in pairs) CopyFields(p.Key, p.Value, map);

            Transform rt = root.m_Transform;
            bool asset = !ReferenceEquals(parent, null) && parent.m_GameObject.m_IsAsset;
            if (!ReferenceEquals(parent, null))
            {
                rt.m_Parent = parent;
                parent.m_Children.Add(rt);
                if (worldStays)
                {
                    rt.rotation = source.m_Transform.rotation;
                    rt.position = source.m_Transform.position;
                }
            }
            if (setPose)
            {
                rt.rotation = rotation;
                rt.position = position;
            }
            if (!asset)
            {
                if (ReferenceEquals(parent, null)) PlayerLoopCore.AddRoot(rt);
                PlayerLoopCore.SetAssetFlag(rt, false);
                if (root.IsLive) PlayerLoopCore.HierarchyActivationChanged(rt, true);
            }
            return root;
        }

        // Creates the clone of t's object and its children (as templates, outside the scene, for now).
        private static GameObject CopyHierarchy(Transform t, Transform cloneParent, Dictionary<Object, Object> map,
            List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject src = t.m_GameObject;
            var go = new GameObject(src.m_NameValue, true);
            go.m_ActiveSelf = src.m_ActiveSelf;
            go.tag = src.tag;
            go.layer = src.layer;
            if (t is RectTransform)
            {
                var rect = new RectTransform();
                rect.m_GameObject = go;
                go.m_Components[0] = rect;
                go.m_Transform = rect;
            }
            Transform ct = go.m_Transform;
            ct.CopyLocalValues(t);
            if (!ReferenceEquals(cloneParent, null))
            {
                ct.m_Parent = cloneParent;
                cloneParent.m_Children.Add(ct);
            }
            map[src] = go;
            map[t] = ct;

            foreach (var c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                Component copy;
                try
                {
                    copy = (Component)Activator.CreateInstance(c.GetType(), true);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    continue;
                }
                go.AttachComponent(copy);
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (var child in t.m_Children)
            {
                if (!child.m_GameObject.m_Destroyed) CopyHierarchy(child, ct, map, pairs);
            }
            return go;
        }

        // ---- fields ----

        private static bool IsEngineBase(Type t)
        {
            return t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component) || t == typeof(Object) || t == typeof(object);
        }

        private static bool IsEngineType(Type t) { return t.Assembly == typeof(Object).Assembly; }

        private static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            for (Type t = src.GetType(); t != null && !IsEngineBase(t); t = t.BaseType)
            {
                foreach (var f in FieldsOf(t))
                {
                    object v = CloneValue(f.GetValue(src), IsEngineType(t), map, 0);
                    if (!ReferenceEquals(v, Skip)) f.SetValue(dst, v);
                }
            }
            if (src is Behaviour b) ((Behaviour)dst).m_Enabled = b.m_Enabled;
        }

        // The fields of t (declared by t itself) that a clone copies.
        private static FieldInfo[] FieldsOf(Type t)
        {
            lock (s_Fields)
            {
                if (s_Fields.TryGetValue(t, out var cached)) return cached;
                bool engine = IsEngineType(t);
                var list = new List<FieldInfo>();
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
#pragma warning disable SYSLIB0050 // [NonSerialized] is how the game marks a field Unity must not copy.
                    if (f.IsLiteral || (f.Attributes & FieldAttributes.NotSerialized) != 0) continue;
#pragma warning restore SYSLIB0050
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (!engine)
                    {
                        bool visible = (f.IsPublic && !f.IsInitOnly) || f.IsDefined(typeof(SerializeField), false);
                        if (!visible || !IsSerializable(f.FieldType, 0)) continue;
                    }
                    list.Add(f);
                }
                cached = list.ToArray();
                s_Fields[t] = cached;
                return cached;
            }
        }

        private static bool IsListType(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

        // Whether Unity's serialization would keep a field of that type.
        private static bool IsSerializable(Type t, int depth)
        {
            if (depth > 1) return false;
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType(), depth + 1);
            if (IsListType(t)) return IsSerializable(t.GetGenericArguments()[0], depth + 1);
            // Any non-generic struct counts as serializable here. Unity keeps a custom struct only
            // when it carries [Serializable], apart from its own types such as Vector3.
            if (t.IsValueType) return !t.IsGenericType;
            if (t.IsAbstract || t.IsInterface || t.IsGenericType) return false;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        // The clone of a field's value, or Skip to leave the field as constructed.
        private static object CloneValue(object value, bool engine, Dictionary<Object, Object> map, int depth)
        {
            // A null field of a [Serializable] class stays null in the clone. Unity's
            // serialization fills such a field with a new instance.
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out var m) ? m : o;
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string || value is decimal) return value;
            if (depth > MaxDepth) return Skip;
            if (t.IsValueType) return CloneStruct(value, t, engine, map, depth);
            if (value is Array array)
            {
                if (array.Rank != 1) return engine ? array.Clone() : Skip;
                Type et = t.GetElementType();
                Array copy = Array.CreateInstance(et, array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    object v = CloneValue(array.GetValue(i), engine, map, depth + 1);
                    copy.SetValue(ReferenceEquals(v, Skip) ? (engine ? array.GetValue(i) : null) : v, i);
                }
                return copy;
            }
            if (IsListType(t))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (var item in (IList)value)
                {
                    object v = CloneValue(item, engine, map, depth + 1);
                    list.Add(ReferenceEquals(v, Skip) ? (engine ? item : null) : v);
                }
                return list;
            }
            // The copy is built from the value's runtime type. Without SerializeReference, Unity
            // rebuilds the field as its declared type, so a subclass's extra fields are lost there
            // but kept here.
            if (engine || t.IsAbstract || !t.IsDefined(typeof(SerializableAttribute), false)) return Skip;
            // A [Serializable] class of the game: a new instance with its serialized fields copied.
            object instance;
            try
            {
                instance = Activator.CreateInstance(t, true);
            }
            catch (MissingMethodException)
            {
                instance = RuntimeHelpers.GetUninitializedObject(t);
            }
            for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
            {
                foreach (var f in FieldsOf(bt))
                {
                    object v = CloneValue(f.GetValue(value), false, map, depth + 1);
                    if (!ReferenceEquals(v, Skip)) f.SetValue(instance, v);
                }
            }
            return instance;
        }

        private static readonly Dictionary<Type, FieldInfo[]> s_StructRefFields = new Dictionary<Type, FieldInfo[]>();

        // The fields of a struct that may hold references (the others are copied with the struct).
        private static FieldInfo[] StructRefFields(Type t)
        {
            lock (s_StructRefFields)
            {
                if (s_StructRefFields.TryGetValue(t, out var cached)) return cached;
                var list = new List<FieldInfo>();
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    Type ft = f.FieldType;
                    if (ft.IsPrimitive || ft.IsEnum || ft == typeof(string) || ft == typeof(decimal)) continue;
                    if (ft.IsValueType && StructRefFields(ft).Length == 0) continue;
                    list.Add(f);
                }
                cached = list.ToArray();
                s_StructRefFields[t] = cached;
                return cached;
            }
        }

        /// <summary>
        /// Every field of a struct is kept, including private fields that lack [SerializeField].
        /// Unity's copy keeps only a struct's serialized fields and leaves the rest at their
        /// defaults.
        /// </summary>
        private static object CloneStruct(object boxed, Type t, bool engine, Dictionary<Object, Object> map, int depth)
        {
            // The boxed value is already a copy; only the references inside need the clone's objects.
            foreach (var f in StructRefFields(t))
            {
                object v = f.GetValue(boxed);
                if (v == null) continue;
                object c = CloneValue(v, engine, map, depth + 1);
                if (!ReferenceEquals(c, Skip) && !ReferenceEquals(c, v)) f.SetValue(boxed, c);
            }
            return boxed;
        }
    }
}
