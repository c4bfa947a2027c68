// Stand-in for Unity's UnityEngine.Object: names, instance ids, Unity's "destroyed equals null" comparison,
// Instantiate (clones a hierarchy and its components' fields), Destroy at the end of the frame, DontDestroyOnLoad.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Gives every object an increasing instance id and makes a destroyed object equal to null
    /// through ==, Equals and the bool conversion. Instantiate is handed to Cloner, and Destroy and
    /// DestroyImmediate to PlayerLoopCore.
    /// </summary>
    public class Object
    {
        private static int s_NextInstanceId = 1;

        private string m_Name = string.Empty;
        private int m_InstanceId;
        internal bool m_Destroyed;
        internal bool m_Dying;

        public Object()
        {
            m_InstanceId = s_NextInstanceId++;
        }

        public string name
        {
            get
            {
                if (this is Component c && !ReferenceEquals(c.m_GameObject, null)) return c.m_GameObject.m_NameValue;
                return m_Name;
            }
            set
            {
                if (this is Component c && !ReferenceEquals(c.m_GameObject, null)) c.m_GameObject.m_NameValue = value;
                else m_Name = value ?? string.Empty;
            }
        }

        internal string m_NameValue
        {
            get { return m_Name; }
            set { m_Name = value ?? string.Empty; }
        }

        public int GetInstanceID() { return m_InstanceId; }

        internal void NewInstanceId() { m_InstanceId = s_NextInstanceId++; }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        public override int GetHashCode() { return m_InstanceId; }

        public override bool Equals(object other)
        {
            if (other is Object o) return this == o;
            if (other == null) return IsNull(this);
            return false;
        }

        internal static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_Destroyed; }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNull(x), yNull = IsNull(y);
            if (xNull || yNull) return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) { return !(x == y); }

        public static implicit operator bool(Object exists) { return !IsNull(exists); }

        // ---- Instantiate ----

        public static Object Instantiate(Object original) { return Cloner.Clone(original, null, false, false, default, default); }

        public static Object Instantiate(Object original, Transform parent) { return Cloner.Clone(original, parent, false, false, default, default); }

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return Cloner.Clone(original, parent, instantiateInWorldSpace, false, default, default); }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Cloner.Clone(original, null, false, true, position, rotation); }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return Cloner.Clone(original, parent, false, true, position, rotation); }

        public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Clone(original, null, false, false, default, default); }

        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Cloner.Clone(original, parent, false, false, default, default); }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Cloner.Clone(original, parent, worldPositionStays, false, default, default); }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Cloner.Clone(original, null, false, true, position, rotation); }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Cloner.Clone(original, parent, false, true, position, rotation); }

        // ---- Destroy ----

        // Destroys the object at the end of the current frame (or after t seconds of game time).
        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            PlayerLoopCore.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj)) return;
            PlayerLoopCore.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if (ReferenceEquals(go, null) && target is Component c) go = c.gameObject;
            if (IsNull(go)) return;
            // For a child object this keeps its whole root hierarchy, whereas Unity keeps only
            // root objects and warns for a child.
            go.transform.root.gameObject.m_DontDestroyOnLoad = true;
        }

        // ---- Find ----

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var list = new List<T>();
            foreach (var o in PlayerLoopCore.EnumerateActiveSceneComponents())
                if (o is T t) list.Add(t);
            return list.ToArray();
        }
    }
}
