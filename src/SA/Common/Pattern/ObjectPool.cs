// The battle code reaches ObjectPool both qualified and under no using line.
global using SA.Common.Pattern;

using System.Collections.Generic;
using UnityEngine;


namespace SA.Common.Pattern
{
    /// <summary>
    /// Pool of GameObject copies per prefab: Instantiate reuses a copy put back by Destroy, or makes one;
    /// Reserve makes copies ahead of use. Objects that did not come from the pool are destroyed normally.
    /// </summary>
    public class ObjectPool : MonoSingleton<ObjectPool>
    {
        private readonly Dictionary<GameObject, Stack<GameObject>> m_free = new Dictionary<GameObject, Stack<GameObject>>();
        private readonly Dictionary<GameObject, GameObject> m_prefabOf = new Dictionary<GameObject, GameObject>();

        /// <summary>Makes <paramref name="count"/> hidden copies of <paramref name="prefab"/> for later use.</summary>
        public void Reserve(GameObject prefab, int count)
        {
            if (prefab == null)
            {
                return;
            }
            Stack<GameObject> free = FreeList(prefab);
            for (int i = free.Count; i < count; ++i)
            {
                GameObject go = MakeCopy(prefab, Vector3.zero, Quaternion.identity);
                Park(go);
                free.Push(go);
            }
        }

        public static new GameObject Instantiate(GameObject prefab, Vector3 position, Quaternion rotation)
        {
            return Instantiate(prefab, position, rotation, null);
        }

        public static GameObject Instantiate(GameObject prefab, Vector3 position, Quaternion rotation, Transform parent)
        {
            if (prefab == null)
            {
                return null;
            }
            return instance.Spawn(prefab, position, rotation, parent);
        }

        /// <summary>Puts a pooled copy back (hidden); destroys any other object.</summary>
        public static void Destroy(GameObject obj)
        {
            if (obj == null)
            {
                return;
            }
            if (!HasInstance() || !instance.Despawn(obj))
            {
                UnityEngine.Object.Destroy(obj);
            }
        }

        private GameObject Spawn(GameObject prefab, Vector3 position, Quaternion rotation, Transform parent)
        {
            Stack<GameObject> free = FreeList(prefab);
            GameObject go = null;
            while (free.Count > 0 && go == null)
            {
                go = free.Pop(); // a parked copy may have been destroyed with its scene
            }
            if (go == null)
            {
                go = MakeCopy(prefab, position, rotation);
            }
            else
            {
                go.transform.SetParent(null, false);
                go.transform.position = position;
                go.transform.rotation = rotation;
            }
            if (parent != null)
            {
                go.transform.SetParent(parent, true);
            }
            go.SetActive(true);
            return go;
        }

        private bool Despawn(GameObject obj)
        {
            GameObject prefab;
            if (!m_prefabOf.TryGetValue(obj, out prefab))
            {
                return false;
            }
            Stack<GameObject> free = FreeList(prefab);
            if (!free.Contains(obj))
            {
                Park(obj);
                free.Push(obj);
            }
            return true;
        }

        private GameObject MakeCopy(GameObject prefab, Vector3 position, Quaternion rotation)
        {
            GameObject go = (GameObject)UnityEngine.Object.Instantiate(prefab, position, rotation);
            m_prefabOf[go] = prefab;
            return go;
        }

        private void Park(GameObject go)
        {
            go.SetActive(false);
            go.transform.SetParent(transform, false);
        }

        private Stack<GameObject> FreeList(GameObject prefab)
        {
            Stack<GameObject> free;
            if (!m_free.TryGetValue(prefab, out free))
            {
                free = new Stack<GameObject>();
                m_free.Add(prefab, free);
            }
            return free;
        }
    }
}
