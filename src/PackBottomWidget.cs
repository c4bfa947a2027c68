/*
 * The pack screen's bottom panel, which shows the selected item's icon with either a description
 * or a drop sub-widget. It tracks the selected cell through PackPanel_Item_Selected and hides when
 * the panel opens or the selection is cleared. The confirm, cancel and drop button events switch
 * it between the description and drop views. Init must create both child widgets before
 * ChangeState runs, because the Desc and Drop states toggle them directly.
 */
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using UnityEngine;
using UnityEngine.UI;

public class PackBottomWidget : UIComponent
{
    private enum EPanelState
    {
        Hide,
        Desc,
        Drop,
    }
    private enum EWidget
    {
        DescRoot,
        DropRoot,
        IconImage,
    }

    private Image iconImage;

    private PackDropWidget dropWidget;
    private PackDescWidget descWidget;
    /// <summary>
    /// Holds the last cell sent by PackPanel_Item_Selected and is null after a clear. Its type
    /// decides whether the drop view can open.
    /// </summary>
    private PackBaseCell selectedCell;

    protected override bool Init()
    {
        GameObjectInventory inv = GetComponent<GameObjectInventory>();
        iconImage = inv.GetComponent<Image>((int) EWidget.IconImage, false);
        dropWidget = inv.AddComponent<PackDropWidget>((int) EWidget.DropRoot);
        dropWidget.Initialize(m_window);
        descWidget = inv.AddComponent<PackDescWidget>((int) EWidget.DescRoot);
        descWidget.Initialize(m_window);
        return base.Init();
    }

    protected override void RegisterListener()
    {
        EventManager.instance.RegisterListener<PackBaseCell>(EventID.PackPanel_Item_Selected, OnItemSelected);
        EventManager.instance.RegisterListener(EventID.PackPanel_Item_SelectClear, OnItemSelectCleared);
        EventManager.instance.RegisterListener(EventID.PackPanel_Opened, OnPackPanelOpened);
        // Handlers are wrapped in System.Action<UIEvent> to select that overload. Removal builds a
        // new delegate over the same method, which is equal to the registered one under delegate
        // equality.
        EventManager.instance.RegisterListener(EventID.PackPanel_ConfirmBtn_Clicked, new System.Action<UIEvent>(OnConfirmBtnClicked));
        EventManager.instance.RegisterListener(EventID.PackPanel_CancelBtn_Clicked, new System.Action<UIEvent>(OnCancelBtnClicked));
        EventManager.instance.RegisterListener(EventID.PackPanel_DropBtn_Clicked, new System.Action<UIEvent>(OnDropBtnClicked));
    }

    protected override void RemoveListener()
    {
        EventManager.instance.RemoveListener<PackBaseCell>(EventID.PackPanel_Item_Selected, OnItemSelected);
        EventManager.instance.RemoveListener(EventID.PackPanel_Item_SelectClear, OnItemSelectCleared);
        EventManager.instance.RemoveListener(EventID.PackPanel_Opened, OnPackPanelOpened);
        EventManager.instance.RemoveListener(EventID.PackPanel_ConfirmBtn_Clicked, new System.Action<UIEvent>(OnConfirmBtnClicked));
        EventManager.instance.RemoveListener(EventID.PackPanel_CancelBtn_Clicked, new System.Action<UIEvent>(OnCancelBtnClicked));
        EventManager.instance.RemoveListener(EventID.PackPanel_DropBtn_Clicked, new System.Action<UIEvent>(OnDropBtnClicked));
    }

    private void OnItemSelectCleared()
    {
        // Turns off the old cell's highlight before the reference is dropped.
        if (selectedCell != null)
        {
            selectedCell.Highlight(false);
        }
        selectedCell = null;
        SetActive(false);
    }

    private void OnPackPanelOpened()
    {
        ChangeState(EPanelState.Hide);
    }

    private void OnConfirmBtnClicked(UIEvent e)
    {
        // Confirm and cancel both return to the description view.
        ChangeState(EPanelState.Desc);
    }

    private void OnCancelBtnClicked(UIEvent e)
    {
        ChangeState(EPanelState.Desc);
    }

    private void OnDropBtnClicked(UIEvent e)
    {
        PackItemCell cell = selectedCell as PackItemCell;
        // The drop view opens only for a PackItemCell holding more than one item. A count of 5
        // opens it, while a count of 1 leaves the current view unchanged.
        if (cell != null && cell.info.count > 1)
        {
            ChangeState(EPanelState.Drop);
        }
    }

    private void OnItemSelected(PackBaseCell cell)
    {
        selectedCell = cell;

        RefreshPanel();
    }

    private void RefreshPanel()
    {
        if (selectedCell != null)
        {
            //设置图片
            iconImage.sprite = selectedCell.Sprite;
            ChangeState(EPanelState.Desc);
        }
        else
        {
            ChangeState(EPanelState.Hide);
        }
    }

    /// <summary>
    /// Hide only deactivates this widget and leaves the children's states as they were. Desc and
    /// Drop show this widget and exactly one child.
    /// </summary>
    private void ChangeState(EPanelState state)
    {
        switch (state)
        {
            case EPanelState.Hide:
                SetActive(false);
                break;
            case EPanelState.Desc:
                SetActive(true);
                descWidget.SetActive(true);
                dropWidget.SetActive(false);
                break;
            case EPanelState.Drop:
                SetActive(true);
                descWidget.SetActive(false);
                dropWidget.SetActive(true);
                break;
            default:
                break;
        }
    }
}
