/*
 * Holds the components of one window so they can be ticked, relocalized and shut down together.
 * Setup must run first: it stores the path and the immortal flag and subscribes to language
 * changes, which refresh every registered LocalizationWidget. AddChildComponent records each
 * component once and also keeps the IUpdatable ones in a second list, which Update drives every
 * frame. Close runs when called directly or from OnDestroy; it unsubscribes, empties the lists and
 * closes the components.
 */
using System.Collections.Generic;
using Chiji.Gameplay.Utilities;
using UnityEngine;

namespace Chiji.Gameplay.UI
{
    /// <summary>
    /// 窗口：挂在窗口根节点上，记录窗口内所有已初始化的组件，
    /// 每帧驱动其中的 IUpdatable 控件，语言切换时刷新本地化文本，关闭时关闭所有组件
    /// </summary>
    public class UIWindow : MonoBehaviour
    {
        private string m_path;
        private bool m_isImmortal;
        private Camera m_camera;
        private bool m_isClosed;

        private readonly List<UIComponent> m_components = new List<UIComponent>();
        private readonly List<IUpdatable> m_updatables = new List<IUpdatable>();
        private readonly List<LocalizationWidget> m_localizationWidgets = new List<LocalizationWidget>();

        public string Path { get { return m_path; } }
        public bool IsImmortal { get { return m_isImmortal; } }

        public void Setup(string path, bool isImmortal)
        {
            m_path = path;
            m_isImmortal = isImmortal;
            SettingManager.instance.RegisterListener(ESettingType.Language, OnLanguageChanged);
        }

        public void AddChildComponent(UIComponent component)
        {
            // A component added twice is kept only once, so it is ticked and closed only once.
            if (component == null || m_components.Contains(component))
            {
                return;
            }
            m_components.Add(component);
            IUpdatable updatable = component as IUpdatable;
            if (updatable != null)
            {
                m_updatables.Add(updatable);
            }
        }

        public void AddLocalizationWidget(LocalizationWidget widget)
        {
            if (widget != null && !m_localizationWidgets.Contains(widget))
            {
                m_localizationWidgets.Add(widget);
            }
        }

        /// <summary>
        /// 选择绘制本窗口的界面相机（普通、3D 模型背后、常驻）
        /// </summary>
        public void SetCamera(Camera cam)
        {
            m_camera = cam;
        }

        private void Update()
        {
            float deltaTime = Time.deltaTime;
            for (int i = 0; i < m_updatables.Count; i++)
            {
                // Every entry is a UIComponent, and Unity's == makes a destroyed one compare equal
                // to null, which is how stale entries are found.
                UIComponent component = m_updatables[i] as UIComponent;
                if (component == null)
                {
                    // 已销毁的组件
                    m_updatables.RemoveAt(i);
                    // Steps back so that the element RemoveAt moved into slot i is not skipped.
                    i--;
                    continue;
                }
                // Disabled or inactive components stay in the list but are not ticked.
                if (component.isActiveAndEnabled)
                {
                    m_updatables[i].UpdateFloat(deltaTime);
                }
            }
        }

        private void OnLanguageChanged()
        {
            for (int i = 0; i < m_localizationWidgets.Count; i++)
            {
                if (m_localizationWidgets[i] != null)
                {
                    m_localizationWidgets[i].Refresh();
                }
            }
        }

        /// <summary>
        /// 关闭窗口内所有组件（移除它们的监听）
        /// </summary>
        public void Close()
        {
            // This guard makes a second call do nothing, such as the call from OnDestroy after an
            // explicit Close.
            if (m_isClosed)
            {
                return;
            }
            m_isClosed = true;
            SettingManager.instance.RemoveListener(ESettingType.Language, OnLanguageChanged);

            List<UIComponent> components = new List<UIComponent>(m_components);
            m_components.Clear();
            m_updatables.Clear();
            m_localizationWidgets.Clear();
            // Runs over a copy in reverse order of adding, so a component whose Close calls back
            // into this window cannot change the loop.
            for (int i = components.Count - 1; i >= 0; i--)
            {
                if (components[i] != null)
                {
                    components[i].Close();
                }
            }
        }

        private void OnDestroy()
        {
            Close();
            if (UIWindowManager.HasInstance())
            {
                UIWindowManager.instance.RemoveWindow(this);
            }
        }
    }
}
