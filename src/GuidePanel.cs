/*
 * Paged guide window with two page sets, normal and Titan, opened and closed through global
 * events. CreateWindow loads the prefab window and attaches the panel, and Init wires the three
 * buttons and starts hidden. GuidePanel_Opened picks the page set from its int argument, shows the
 * first page and activates the panel. The return button broadcasts GuidePanel_Closed, whose
 * handler hands control back through the return panel container and hides the panel.
 */
using UnityEngine;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;

public class GuidePanel : UIComponent
{
    private enum EWidget
    {
        ReturnBtn,
        PreBtn,
        NextBtn,
        GuideInventory,
        TitanInventory,
    }

    public enum Type
    {
        Normal,
        Titan,
    }

    private const string windowPath = "Exporter/UI/Lobby/Prefabs/GuidePanel";

    private GameObjectInventory guideInventory;
    private GameObjectInventory titanInventory;

    private Type curType;
    /// <summary>
    /// Current page within the active page set. It persists between button clicks, and opening
    /// resets it to 0.
    /// </summary>
    private int index;

    public static GuidePanel CreateWindow()
    {
        var window = UIWindowManager.instance.CreateWindow(windowPath, false);
        var panel = window.gameObject.AddComponent<GuidePanel>();
        panel.Initialize(window);

        return panel;
    }

    public static bool HasWindow()
    {
        // Looks up the window at the same prefab path that CreateWindow uses.
        var window = UIWindowManager.instance.GetWindow(windowPath, false);
        if (window != null)
        {
            return true;
        }
        return false;
    }

    protected override bool Init()
    {
        GameObjectInventory objects = this.GetComponent<GameObjectInventory>();

        var returnBtn = objects.Get((int)EWidget.ReturnBtn);
        UIEventListener.Get(returnBtn).SetEvent(UIEventType.PointerClick, OnReturnBtnClicked);

        var preBtn = objects.Get((int)EWidget.PreBtn);
        UIEventListener.Get(preBtn).SetEvent(UIEventType.PointerClick, OnPreBtnClicked);

        var nextBtn = objects.Get((int)EWidget.NextBtn);
        UIEventListener.Get(nextBtn).SetEvent(UIEventType.PointerClick, OnNextBtnClicked);

        guideInventory = objects.GetComponent<GameObjectInventory>((int)EWidget.GuideInventory);
        titanInventory = objects.GetComponent<GameObjectInventory>((int)EWidget.TitanInventory);

        SetActive(false);

        return base.Init();
    }

    protected override void RegisterListener()
    {
        EventManager.instance.RegisterListener<int>(EventID.GuidePanel_Opened, OnGuidePanelOpened);
        EventManager.instance.RegisterListener(EventID.GuidePanel_Closed, OnGuidePanelClosed);
    }

    protected override void RemoveListener()
    {
        EventManager.instance.RemoveListener<int>(EventID.GuidePanel_Opened, OnGuidePanelOpened);
        EventManager.instance.RemoveListener(EventID.GuidePanel_Closed, OnGuidePanelClosed);
    }

    private void OnGuidePanelOpened(int type)
    {  
        // PanelType is assigned only when the panel is hidden, so an open event while it is
        // already visible leaves it as is.
        if (gameObject.activeSelf == false)
        {
            PanelType = PanelType.GuidePanel;
        }

        // The int maps to Type by value: 0 is Normal and 1 is Titan. Any other value hides both
        // page sets, and ShowGuide then returns early because there is no inventory.
        curType = (Type)type;
        guideInventory.SetActiveSafely(curType == Type.Normal);
        titanInventory.SetActiveSafely(curType == Type.Titan);

        ShowGuide(0);

        SetActive(true);
    }

    private void OnGuidePanelClosed()
    {
        // Return is called only when the panel is visible, so a close event for an already hidden
        // panel does not hand control back a second time.
        if (gameObject.activeSelf == true)
        {
            ReturnPanelContainer.GetInstance().Return();
        }
        SetActive(false);
    }

    private void OnPreBtnClicked(UIEvent e)
    {
        ChangeGuide(false);
    }

    private void OnNextBtnClicked(UIEvent e)
    {
        ChangeGuide(true);
    }

    private void OnReturnBtnClicked(UIEvent e)
    {
        EventManager.instance.BroadCast(EventID.GuidePanel_Closed);
    }

    private void ChangeGuide(bool isNext)
    {
        // May step to -1 or to Count; ShowGuide wraps it back into range.
        index += isNext ? 1 : -1;
        ShowGuide(index);
    }

    private void ShowGuide(int guideIndex)
    {
        var inventory = GetCurInventory();

        if (inventory == null)
        {
            return;
        }

        // Wraps the index in both directions. With 4 pages, -1 becomes 3 and 4 becomes 0. This
        // holds for any guideIndex from -Count upward.
        index = (guideIndex + inventory.Count) % inventory.Count;

        for (var i = 0; i < inventory.Count; i++)
        {
            // Leaves exactly one page of the current set visible.
            inventory.Get(i).SetActiveSafely(i == index);
        }
    }

    private GameObjectInventory GetCurInventory()
    {
        switch (curType)
        {
            case Type.Normal:
                return guideInventory;
            case Type.Titan:
                return titanInventory;
            default:
                return null;
        }
    }
}
