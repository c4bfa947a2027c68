/*
 * Gives each subclass T one lazily created component shared through a static field. Reading
 * instance creates a GameObject named after T and adds T. Awake registers the first component,
 * calls Init and keeps its object across scene loads. OnDestroy on the registered component calls
 * UnInit, destroys its object and clears the field, so the next read creates a new one.
 */
using UnityEngine;

public class MonoSingleton<T> : MonoBehaviour
    where T : MonoSingleton<T>
{
    private static T _instance;

    public MonoSingleton()
    {
    }

    public static T instance
    {
        get
        {
            CreateInstance(false);
            return _instance;
        }
    }

    public static void CreateInstance(bool bDontDestroy = false)
    {
        if (_instance == null)
        {
            GameObject gameObject = new GameObject(typeof(T).Name);
            _instance = gameObject.AddComponent<T>();
            if (bDontDestroy)
            {
                UnityEngine.Object.DontDestroyOnLoad(gameObject);
            }
        }
    }

    public static void DestroyInstance()
    {
        if (_instance != null)
        {
            // Destroying only the component runs OnDestroy, which also removes its GameObject.
            UnityEngine.Object.Destroy(_instance);
        }
    }

    public static bool HasInstance()
    {
        return null != _instance;
    }

    private void Awake()
    {
        // A later duplicate is not registered and gets no Init.
        if (_instance == null)
        {
            _instance = (this as T);
            _instance.Init();
            UnityEngine.Object.DontDestroyOnLoad(base.gameObject);
        }
    }

    private void OnDestroy()
    {
        if (_instance == this)
        {
            UnInit();
            UnityEngine.Object.Destroy(base.gameObject);
            _instance = ((T)((object)null));
        }
    }

    protected virtual void Init()
    {
    }

    protected virtual void UnInit()
    {
    }
}
