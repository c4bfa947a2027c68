// Stand-in for Unity's UnityEngine.GameObject: active state through the hierarchy, tag, layer, components,
// Find / FindWithTag. Scene objects take part in the player loop (see EngineHost); assets (prefabs loaded by
// Resources) are templates that never run and that Instantiate clones.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal bool m_IsAsset;
        internal bool m_DontDestroyOnLoad;
        internal bool m_PendingDestroy;
        private string m_Tag = "Untagged";
        private int m_Layer;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, false) { }

        public GameObject(string name, params Type[] components) : this(name, false)
        {
            if (components == null) return;
            foreach (var t in components) AddComponent(t);
        }

        internal GameObject(string name, bool asset)
        {
            m_NameValue = name;
            m_IsAsset = asset;
            m_Transform = new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            if (!asset) PlayerLoopCore.AddRoot(m_Transform);
        }

        public Transform transform { get { return m_Transform; } }

        public GameObject gameObject { get { return this; } }

        public bool activeSelf { get { return m_ActiveSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                if (!m_ActiveSelf) return false;
                Transform p = m_Transform.m_Parent;
                return ReferenceEquals(p, null) || p.m_GameObject.activeInHierarchy;
            }
        }

        // Unity's old name for activeSelf/SetActive.
        public bool active
        {
            get { return activeSelf; }
            set { SetActive(value); }
        }

        // True for an object of the running scene (not a prefab template) that is active in its hierarchy.
        internal bool IsLive { get { return !m_IsAsset && !m_Destroyed && activeInHierarchy; } }

        public string tag
        {
            get { return m_Tag; }
            set { m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        }

        public int layer
        {
            get { return m_Layer; }
            // This stub stores any integer, while Unity accepts only layers 0 to 31 and logs an
            // error for any other value.
            set { m_Layer = value; }
        }

        public bool CompareTag(string tag) { return m_Tag == tag; }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed) return;
            bool wasLive = IsLive;
            m_ActiveSelf = value;
            bool isLive = IsLive;
            if (wasLive != isLive) PlayerLoopCore.HierarchyActivationChanged(m_Transform, isLive);
        }

        // ---- components ----

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent: " + componentType + " is not a component type");
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && !(m_Transform is RectTransform))
                    return ReplaceTransform(new RectTransform());
                return m_Transform;
            }
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            }
            // No DisallowMultipleComponent check is made here, so a second component of such a
            // type gets added, while Unity refuses it and returns null.
            Component c = (Component)Activator.CreateInstance(componentType, true);
            AttachComponent(c);
            if (!m_IsAsset) PlayerLoopCore.ComponentAdded(c);
            return c;
        }

        internal void AttachComponent(Component c)
        {
            c.m_GameObject = this;
            m_Components.Add(c);
        }

        internal Transform ReplaceTransform(Transform replacement)
        {
            Transform old = m_Transform;
            replacement.m_GameObject = this;
            replacement.CopyTransformState(old);
            m_Components[0] = replacement;
            m_Transform = replacement;
            PlayerLoopCore.TransformReplaced(old, replacement);
            old.m_Destroyed = true;
            return replacement;
        }

        public T GetComponent<T>()
        {
            foreach (var c in m_Components)
                if (c is T t && !c.m_Destroyed) return t;
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components)
                if (type.IsInstanceOfType(c) && !c.m_Destroyed) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            CollectComponents(list);
            return list.ToArray();
        }

        internal void CollectComponents<T>(List<T> list)
        {
            foreach (var c in m_Components)
                if (c is T t && !c.m_Destroyed) list.Add(t);
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return default(T);
            T found = GetComponent<T>();
            if (found != null) return found;
            foreach (var child in m_Transform.m_Children)
            {
                found = child.m_GameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null) return found;
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            CollectInChildren(list, includeInactive);
            return list.ToArray();
        }

        internal void CollectInChildren<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            CollectComponents(list);
            foreach (var child in m_Transform.m_Children)
                child.m_GameObject.CollectInChildren(list, includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = m_Transform; !ReferenceEquals(t, null); t = t.m_Parent)
            {
                if (!t.m_GameObject.activeInHierarchy) continue;
                T found = t.m_GameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        // Calls the named method (any visibility, no argument or one argument) on every MonoBehaviour of this
        // object; used by the engine's own parts (physics triggers and collisions).
        internal void SendMagic(string methodName, object arg)
        {
            foreach (var c in m_Components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.m_Destroyed && mb.isActiveAndEnabled)
                    ScriptMethods.InvokeByName(mb, methodName, arg);
            }
        }

        // ---- finding ----

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (name.IndexOf('/') >= 0)
            {
                string path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string rootName = slash < 0 ? path : path.Substring(0, slash);
                foreach (var root in PlayerLoopCore.Roots)
                {
                    if (root.m_GameObject.m_NameValue != rootName || !root.m_GameObject.activeInHierarchy) continue;
                    if (slash < 0) return root.m_GameObject;
                    Transform t = root.Find(path.Substring(slash + 1));
                    if (!ReferenceEquals(t, null) && t.m_GameObject.activeInHierarchy) return t.m_GameObject;
                }
                return null;
            }
            foreach (var go in PlayerLoopCore.EnumerateSceneObjects(false))
                if (go.m_NameValue == name) return go;
            return null;
        }

        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }

        /// <summary>
        /// Tags are plain strings in this stub, so a tag that is not defined just matches nothing
        /// and gives null, unlike Unity, which throws a UnityException for a tag missing from the
        /// Tag Manager.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (var go in PlayerLoopCore.EnumerateSceneObjects(false))
                if (go.m_Tag == tag) return go;
            return null;
        }
    }
}
