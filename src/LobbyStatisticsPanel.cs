/*
 * Lobby statistics window, built from a prefab, with a tab list switching the content widget and a
 * return button. It starts hidden, and each time it goes from hidden to shown it resets to the
 * first tab, the leaderboard.
 */
using Chiji.Gameplay;
using Chiji.Gameplay.UI;
using UnityEngine;

public class LobbyStatisticsPanel : UIComponent
{
    const string windowPath = "Exporter/UI/Lobby/Prefabs/RankPanel";
    enum Ewidget
    {
        TypeList,
        Content,
        ReturnBtn,
    }
    LobbyStatisticsContentWidget contentWidget;
    SimpleToggleGroup toggleGroup;

    /// <summary>
    /// Loads the prefab window and attaches this component; Init hides the panel, so callers must
    /// show it with SetActive.
    /// </summary>
    public static LobbyStatisticsPanel CreateWindow()
    {
        UIWindow window = Singleton<UIWindowManager>.instance.CreateWindow(windowPath, false);
        LobbyStatisticsPanel panel = window.gameObject.AddComponent<LobbyStatisticsPanel>();
        panel.Initialize(window);
        return panel;
    }

    protected override bool Init()
    {
        GameObjectInventory inventory = GetComponent<GameObjectInventory>();

        contentWidget = inventory.AddComponent<LobbyStatisticsContentWidget>((int) Ewidget.Content);
        contentWidget.Initialize(m_window);

        toggleGroup = inventory.AddComponent<SimpleToggleGroup>((int) Ewidget.TypeList);
        toggleGroup.Initialize(m_window);
        toggleGroup.OnClickCellCallBack = OnClickCell;

        GameObject returnBtn = inventory.Get((int) Ewidget.ReturnBtn);
        UIEventListener.Get(returnBtn).SetEvent(UIEventType.PointerClick, OnReturnBtnClicked);

        SetActive(false);
        return base.Init();
    }

    void OnReturnBtnClicked(UIEvent e)
    {
        // Hands back to the previous panel in the return stack, then hides this one.
        ReturnPanelContainer.GetInstance().Return();
        SetActive(false);
    }

    /// <summary>
    /// Tab index doubles as the content index, so the tab order must match the content widget's
    /// EWidget order.
    /// </summary>
    void OnClickCell(int index)
    {
        contentWidget.Index = index;
        toggleGroup.SetHighlight(index);
    }

    public override void SetActive(bool isActive)
    {
        // The earlier state is read first so the tab reset runs only on a hidden-to-shown change,
        // not on repeated shows.
        bool temp = IsActive;
        base.SetActive(isActive);
        if (!temp && isActive)
        {
            PanelType = PanelType.StaticPanel;
            //打开大厅的信息之前 应当复原榜单
            OnClickCell(0);
        }
        
        base.SetActive(isActive);
    }
}
