// Every spelling of the singleton base (Chiji.resources.Singleton<T>, and plain Singleton<T>
// under the various using lines) reaches this one class.
global using Chiji.resources;

using System;

namespace Chiji.resources
{
    /// <summary>
    /// Lazy singleton for plain classes, the counterpart of MonoSingleton&lt;T&gt;:
    /// the instance is made on first use (or CreateInstance), Init() runs once it exists,
    /// UnInit() runs when it is destroyed.
    /// </summary>
    public class Singleton<T> where T : class
    {
        private static T s_instance;

        public static T instance
        {
            get
            {
                CreateInstance();
                return s_instance;
            }
        }

        public static T GetInstance()
        {
            return instance;
        }

        public static void CreateInstance()
        {
            if (s_instance != null)
            {
                return;
            }

            T obj = (T)Activator.CreateInstance(typeof(T), true);
            // Published before Init so that Init may reach the instance itself.
            s_instance = obj;
            Singleton<T> single = obj as Singleton<T>;
            if (single != null)
            {
                single.Init();
            }
        }

        public static void DestroyInstance()
        {
            T obj = s_instance;
            if (obj == null)
            {
                return;
            }

            Singleton<T> single = obj as Singleton<T>;
            if (single != null)
            {
                single.UnInit();
            }
            s_instance = null;
        }

        public static bool HasInstance()
        {
            return s_instance != null;
        }

        public virtual void Init()
        {
        }

        public virtual void UnInit()
        {
        }
    }
}
