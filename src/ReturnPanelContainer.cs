/*
 * Keeps one lazily created stack of open panels. AddComonReturn pushes a panel, and Return pops
 * the top unless it is the main panel. Each operation first drops destroyed panels, which compare
 * equal to null.
 */
using System.Collections.Generic;
using Chiji.Gameplay.UI;

/// <summary>
/// 返回栈：打开的面板设置 PanelType 时入栈，返回（返回按钮、安卓返回键）时出栈，主面板留在栈底
/// </summary>
public class ReturnPanelContainer
{
    private static ReturnPanelContainer instance;

    private readonly Stack<UIComponent> stack = new Stack<UIComponent>();

    public static ReturnPanelContainer GetInstance()
    {
        if (instance == null)
        {
            instance = new ReturnPanelContainer();
        }
        return instance;
    }

    public void AddComonReturn(UIComponent component)
    {
        if (component == null)
        {
            return;
        }
        // Purging this panel first moves an already stacked panel to the top instead of stacking
        // it twice.
        Purge(component);
        stack.Push(component);
    }

    /// <summary>
    /// 顶部面板返回（由面板自己隐藏）
    /// </summary>
    public void Return()
    {
        Purge(null);
        if (stack.Count > 0 && stack.Peek().PanelType != PanelType.MainPanel)
        {
            stack.Pop();
        }
    }

    public Stack<UIComponent> GetUIComponentStack()
    {
        Purge(null);
        return stack;
    }

    // 去掉已销毁的面板以及 except
    private void Purge(UIComponent except)
    {
        UIComponent[] items = stack.ToArray();
        stack.Clear();
        // ToArray lists the top first, so walking it from the end restores the old order. For
        // example, A, B, C (C on top) with except B rebuilds as A, C.
        for (int i = items.Length - 1; i >= 0; i--)
        {
            if (items[i] != null && items[i] != except)
            {
                stack.Push(items[i]);
            }
        }
    }
}
