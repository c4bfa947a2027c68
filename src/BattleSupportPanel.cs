/*
 * A help panel for battles that stays hidden until the BattleSupportPanel_Opened event shows it,
 * and hides again when its return button is clicked. CreateWindow builds the window from the
 * prefab at windowPath, adds this component to it and hands it the window. Init wires the button
 * and starts the panel hidden.
 */
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using UnityEngine;

/// <summary>
/// 战斗中的帮助界面：加载界面和战斗设置栏的帮助按钮打开（BattleSupportPanel_Opened），返回按钮关闭
/// </summary>
public class BattleSupportPanel : UIComponent
{
    private const string windowPath = "Exporter/UI/Battle/Prefab/BattleSupportPanel";

    private enum EWidget
    {
        ReturnBtn,
    }

    public static BattleSupportPanel CreateWindow()
    {
        UIWindow window = UIWindowManager.instance.CreateWindow(windowPath, false);
        BattleSupportPanel panel = window.gameObject.AddComponent<BattleSupportPanel>();
        panel.Initialize(window);
        return panel;
    }

    protected override bool Init()
    {
        GameObjectInventory inventory = GetComponent<GameObjectInventory>();
        // The EWidget value is used as the index into the prefab's GameObjectInventory, so the
        // enum order has to match the order of objects in that inventory.
        GameObject returnBtn = inventory.Get((int)EWidget.ReturnBtn);
        UIEventListener.Get(returnBtn).SetEvent(UIEventType.PointerClick, OnReturnBtnClicked);
        // The panel starts hidden. Only the open event makes it visible.
        SetActive(false);
        return base.Init();
    }

    protected override void RegisterListener()
    {
        EventManager.instance.RegisterListener(EventID.BattleSupportPanel_Opened, OnOpened);
    }

    protected override void RemoveListener()
    {
        EventManager.instance.RemoveListener(EventID.BattleSupportPanel_Opened, OnOpened);
    }

    private void OnOpened()
    {
        SetActive(true);
    }

    private void OnReturnBtnClicked(UIEvent e)
    {
        SetActive(false);
    }
}
