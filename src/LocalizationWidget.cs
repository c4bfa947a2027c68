using Chiji.Gameplay.UI;
using UnityEngine;

/// <summary>
/// 本地化控件基类：窗口初始化时登记，切换语言时由窗口刷新
/// </summary>
public class LocalizationWidget : MonoBehaviour
{
    /// <summary>
    /// 为 true 时窗口初始化不处理此控件（由所属组件自己管理）
    /// </summary>
    public bool skip;

    protected UIWindow m_window;

    public virtual void Initialize(UIWindow window)
    {
        m_window = window;
        Refresh();
    }

    /// <summary>
    /// 按当前语言重新取文本
    /// </summary>
    public virtual void Refresh()
    {
    }
}
