/*
 * Wires a bubble button to a bubble list that each click toggles. Init leaves the list hidden.
 * SetBubbleBtnActive(false) hides the button and closes the list with it.
 */
using Chiji.Gameplay.UI;
using UnityEngine;

/// <summary>
/// 组队栏中的聊天入口：气泡按钮展开或收起聊天气泡列表
/// </summary>
public class ChatRoot : UIComponent
{
    private enum EWidget
    {
        BubbleBtn,
        BubbleRoot,
    }

    private GameObject bubbleBtn;
    private BubbleComponent bubbleRoot;

    protected override bool Init()
    {
        GameObjectInventory inventory = GetComponent<GameObjectInventory>();
        bubbleBtn = inventory.Get((int)EWidget.BubbleBtn);
        UIEventListener.Get(bubbleBtn).SetEvent(UIEventType.PointerClick, OnBubbleBtnClicked);
        bubbleRoot = inventory.AddComponent<BubbleComponent>((int)EWidget.BubbleRoot);
        // The list gets the owning window before it is hidden, so it is ready for the first click.
        bubbleRoot.Initialize(m_window);
        bubbleRoot.SetActive(false);
        return base.Init();
    }

    private void OnBubbleBtnClicked(UIEvent e)
    {
        // Flips the list from its current state: a hidden list opens, an open one closes.
        bubbleRoot.SetActive(!bubbleRoot.IsActive);
    }

    /// <summary>
    /// 显示或隐藏气泡按钮（隐藏时一并收起气泡）
    /// </summary>
    public void SetBubbleBtnActive(bool isActive)
    {
        bubbleBtn.SetActive(isActive);
        // Showing the button leaves the list as it was; hiding the button also closes the list, so
        // no list stays open without its button.
        if (!isActive)
        {
            bubbleRoot.SetActive(false);
        }
    }
}
