/*
 * Builds the battle backpack window and its child widgets: weapons, equipment, bottom bar, top
 * bar, item list, pick list and the host's HP. The panel starts hidden and is shown only by the
 * PackPanel_Opened event. The return button and the area around it broadcast PackPanel_Closed, and
 * the panel's own handler for that event hides it, so every subscriber sees the same close.
 */
using Chiji.Gameplay.UI;
using Chiji.Game.Player;
using Chiji.Gameplay.Utilities;
using UnityEngine;

public class PackPanel : UIComponent
{
    private const string windowPath = "Exporter/UI/Battle/Prefab/PackPanel.prefab";
    private enum EWidget
    {
        ItemListRoot = 0,
        WeaponRoot = 1,
        EquipmentRoot = 2,
        TopRoot = 3,
        BottomRoot = 4,
        PickListRoot = 5,
        ReturnBtn = 6,
        HpWidget = 7,
        ReturnArea = 8,
    }

    private PackBottomWidget bottomWidget;

    /// <summary>
    /// Creates the window from the prefab path, attaches a PackPanel to it and initializes the
    /// panel with that window.
    /// </summary>
    public static PackPanel CreateWindow()
    {
        UIWindow window = UIWindowManager.instance.CreateWindow(windowPath, false);
        PackPanel panel = window.gameObject.AddComponent<PackPanel>();
        panel.Initialize(window);
        return panel;
    }

    /// <summary>
    /// Each child widget is added at its EWidget slot and initialized with the same window. The HP
    /// widget is bound to the host player's id.
    /// </summary>
    protected override bool Init()
    {
        GameObjectInventory inventory = GetComponent<GameObjectInventory>();
        PackWeaponWidget packWeaponWidget = inventory.AddComponent<PackWeaponWidget>((int)EWidget.WeaponRoot);
        packWeaponWidget.Initialize(m_window);
        PackEquipmentWidget packEquipmentWidget = inventory.AddComponent<PackEquipmentWidget>((int)EWidget.EquipmentRoot);
        packEquipmentWidget.Initialize(m_window);
        bottomWidget = inventory.AddComponent<PackBottomWidget>((int)EWidget.BottomRoot);
        bottomWidget.Initialize(m_window);

        PackTopWidget packTopWidget = inventory.AddComponent<PackTopWidget>((int)EWidget.TopRoot);
        packTopWidget.Initialize(m_window);
        PackItemListWidget packItemListWidget = inventory.AddComponent<PackItemListWidget>((int)EWidget.ItemListRoot);
        packItemListWidget.Initialize(m_window);

        PackPickListWidget packPickListWidget = inventory.AddComponent<PackPickListWidget>((int)EWidget.PickListRoot);
        packPickListWidget.Initialize(m_window);

        BattleHostHpWidget hpWidget = inventory.AddComponent<BattleHostHpWidget>((int)EWidget.HpWidget);
        hpWidget.Initialize(m_window);
        hpWidget.SetPlayer(CtiPlayerManager.instance.HostPlayerID);

        GameObject returnBtn = inventory.Get((int)EWidget.ReturnBtn);
        GameObject returnArea = inventory.Get((int)EWidget.ReturnArea);
        UIEventListener.Get(returnBtn).SetEvent(UIEventType.PointerClick, OnReturnBtnClicked);
        UIEventListener.Get(returnArea).SetEvent(UIEventType.PointerClick, OnReturnBtnClicked);

        SetActive(false);
        return base.Init();
    }

    protected override void RegisterListener()
    {
        EventManager.instance.RegisterListener(EventID.PackPanel_Opened, OnPackPanelOpened);
        EventManager.instance.RegisterListener(EventID.PackPanel_Closed, OnPackPanelClosed);
    }

    protected override void RemoveListener()
    {
        EventManager.instance.RemoveListener(EventID.PackPanel_Opened, OnPackPanelOpened);
        EventManager.instance.RemoveListener(EventID.PackPanel_Closed, OnPackPanelClosed);
    }

    /// <summary>
    /// Does not hide the panel directly. Closing goes through the event, so OnPackPanelClosed and
    /// any other subscribers run.
    /// </summary>
    private void OnReturnBtnClicked(UIEvent obj)
    {
        EventManager.instance.BroadCast(EventID.PackPanel_Closed);
    }

    private void OnPackPanelOpened()
    {
        SetActive(true);
    }

    /// <summary>
    /// Hides the bottom widget first and the panel last, so the selection-clear broadcast goes out
    /// while the panel is still active.
    /// </summary>
    private void OnPackPanelClosed()
    {
        bottomWidget.SetActive(false);
        //close all selections when closing
        EventManager.instance.BroadCast(EventID.PackPanel_Item_SelectClear);
        SetActive(false);
    }
}
