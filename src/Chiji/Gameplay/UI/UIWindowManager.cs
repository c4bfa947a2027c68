/*
 * Windows are built from prefab paths under one persistent root, kept in a list, looked up by path
 * and closed in bulk, where immortal windows and any listed paths stay open. Init must run before
 * CreateWindow, since it makes the root and the three cameras. Immortal windows draw through the
 * depth-3 camera and the others through the depth-2 one. Windows destroyed elsewhere compare equal
 * to null, and GetWindow and CloseAllWindow drop them from the list as they pass.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Chiji.Gameplay.UI
{
    /// <summary>
    /// 窗口管理：按预制路径创建、查找、关闭窗口。所有窗口是界面根节点下的兄弟节点；
    /// 常驻窗口（immortal）在切换状态时不关闭
    /// </summary>
    public class UIWindowManager : Singleton<UIWindowManager>
    {
        public GameObject m_uiRoot;
        public Camera m_uiCamera;
        public Camera m_uiBaseCamera;
        public Camera m_uiImmortalCamera;

        private readonly List<UIWindow> m_windows = new List<UIWindow>();

        public override void Init()
        {
            base.Init();
            // The root is kept across scene loads, so the windows under it and the cameras survive
            // state changes.
            m_uiRoot = new GameObject("UIRoot", typeof(RectTransform));
            Object.DontDestroyOnLoad(m_uiRoot);
            m_uiCamera = CreateCamera("UICamera", 2);
            m_uiBaseCamera = CreateCamera("UIBaseCamera", 0);
            m_uiImmortalCamera = CreateCamera("UIImmortalCamera", 3);
        }

        private Camera CreateCamera(string name, float depth)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(m_uiRoot.transform, false);
            Camera cam = go.AddComponent<Camera>();
            cam.depth = depth;
            // Clearing only depth lets each camera draw over the lower-depth ones (base 0, normal
            // 2, immortal 3), so immortal windows end up on top.
            cam.clearFlags = CameraClearFlags.Depth;
            cam.cullingMask = LayerMask.GetMask("UI");
            return cam;
        }

        /// <summary>
        /// 创建窗口：在界面根节点下实例化 path 的预制，挂上 UIWindow 并登记
        /// </summary>
        public UIWindow CreateWindow(string path, bool isImmortal = false)
        {
            GameObject prefab = Resources.Load<GameObject>(path);
            GameObject go;
            if (prefab != null)
            {
                go = Object.Instantiate<GameObject>(prefab, m_uiRoot.transform, false);
            }
            else
            {
                // With no prefab at the path, an empty object is still made and registered, so the
                // caller always gets a window back.
                go = new GameObject(string.Empty, typeof(RectTransform));
                go.transform.SetParent(m_uiRoot.transform, false);
            }
            // The object is named after the last path segment, for example "UI/Lobby/Panel" gives
            // "Panel".
            go.name = WindowName(path);
            if (go.GetComponent<RectTransform>() == null)
            {
                go.AddComponent<RectTransform>();
            }
            if (go.GetComponent<GameObjectInventory>() == null)
            {
                go.AddComponent<GameObjectInventory>();
            }
            UIView.Shape(go);

            UIWindow window = go.GetComponent<UIWindow>();
            if (window == null)
            {
                window = go.AddComponent<UIWindow>();
            }
            window.Setup(path, isImmortal);
            window.SetCamera(isImmortal ? m_uiImmortalCamera : m_uiCamera);
            m_windows.Add(window);
            return window;
        }

        /// <summary>
        /// 按预制路径查找已打开的窗口，没有则返回 null
        /// </summary>
        public UIWindow GetWindow(string path, bool includeInactive = false)
        {
            // The search runs from the newest entry, so when one path has several windows the
            // latest one is returned.
            for (int i = m_windows.Count - 1; i >= 0; i--)
            {
                UIWindow window = m_windows[i];
                if (window == null)
                {
                    m_windows.RemoveAt(i);
                    continue;
                }
                if (window.Path == path)
                {
                    return window;
                }
            }
            return null;
        }

        /// <summary>
        /// 关闭所有非常驻窗口（exceptPaths 中列出的预制路径除外）：先关闭窗口内组件（移除监听），再销毁窗口
        /// </summary>
        public void CloseAllWindow(params string[] exceptPaths)
        {
            // Windows are taken off the list first and closed afterwards, so Close and Destroy
            // never run while m_windows is being walked.
            List<UIWindow> closing = new List<UIWindow>();
            for (int i = m_windows.Count - 1; i >= 0; i--)
            {
                UIWindow window = m_windows[i];
                if (window == null)
                {
                    m_windows.RemoveAt(i);
                }
                else if (!window.IsImmortal && System.Array.IndexOf(exceptPaths, window.Path) < 0)
                {
                    m_windows.RemoveAt(i);
                    closing.Add(window);
                }
            }
            for (int i = 0; i < closing.Count; i++)
            {
                closing[i].Close();
                // Destroy takes effect at the end of the frame, after Close has already removed
                // the listeners.
                Object.Destroy(closing[i].gameObject);
            }
        }

        public void RemoveWindow(UIWindow window)
        {
            // Removing a window that is not in the list does nothing.
            m_windows.Remove(window);
        }

        private static string WindowName(string path)
        {
            int slash = path.LastIndexOf('/');
            // A path without a slash is used whole.
            return slash < 0 ? path : path.Substring(slash + 1);
        }
    }
}
