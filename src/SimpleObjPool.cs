using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pool of copies of a template child, kept under this object. Init makes the copies and lets the owner
/// set each one up (the object its callback returns is the one FetchComponent hands out); FetchObj shows
/// a free copy, Release hides it again for reuse.
/// </summary>
public class SimpleObjPool : MonoBehaviour
{
    private GameObject m_template;
    private Func<GameObject, object> m_onInit;
    private readonly Stack<GameObject> m_free = new Stack<GameObject>();
    private readonly Dictionary<GameObject, object> m_initResults = new Dictionary<GameObject, object>();

    /// <summary>Makes <paramref name="capacity"/> copies, each set up by <paramref name="onInit"/> (may be null).</summary>
    public void Init(int capacity, Func<GameObject, object> onInit)
    {
        m_onInit = onInit;
        if (m_template == null)
        {
            if (transform.childCount > 0)
            {
                m_template = transform.GetChild(0).gameObject;
            }
            else
            {
                m_template = new GameObject(name + "Item");
                m_template.transform.SetParent(transform, false);
            }
            m_template.SetActive(false);
        }

        for (int i = m_free.Count; i < capacity; ++i)
        {
            m_free.Push(Create());
        }
    }

    private GameObject Create()
    {
        GameObject go = (GameObject)UnityEngine.Object.Instantiate(m_template, transform);
        go.SetActive(false);
        object result = m_onInit != null ? m_onInit(go) : null;
        m_initResults[go] = result;
        return go;
    }

    /// <summary>A free copy, shown; a new one when all are in use.</summary>
    public GameObject FetchObj()
    {
        if (m_template == null)
        {
            Init(0, m_onInit);
        }
        GameObject go = m_free.Count > 0 ? m_free.Pop() : Create();
        go.SetActive(true);
        return go;
    }

    /// <summary>The set-up object of a free copy (what the Init callback returned), or its component T.</summary>
    public T FetchComponent<T>() where T : Component
    {
        GameObject go = FetchObj();
        object result;
        if (m_initResults.TryGetValue(go, out result) && result is T)
        {
            return (T)result;
        }
        return go.GetComponent<T>();
    }

    /// <summary>Hides a copy and keeps it for the next fetch.</summary>
    public void Release(GameObject go)
    {
        if (go == null || !m_initResults.ContainsKey(go))
        {
            return;
        }
        go.SetActive(false);
        if (!m_free.Contains(go))
        {
            m_free.Push(go);
        }
    }
}
