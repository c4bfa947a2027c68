/*
 * Runs a lobby gate screen that stays hidden until an OpenUpGradeGate event shows it, then lets
 * the player pick a hat or backpack upgrade or go back. Picking an option creates the upgrade
 * window, broadcasts OpenUpGradePanel, then broadcasts UpGradeSelected with 1 for hat or 0 for
 * backpack.
 */
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Network;
using io.dranonix.chiji.fbs;
using UnityEngine;

public class UpGradeGatePanel : UIBase<UpGradeGatePanel>
{
    /// <summary>
    /// Each value is cast to int and used as an index into inventory, so the order here must match
    /// the inventory's slots.
    /// </summary>
    private enum EWidget
    {
        ReturnBtn,
        UpHatPanel,
        UpBackPackPanel,
    }

    UpGradePanel upGradePanel;


    protected override void SetUIObject()
    {
        GameObject returnBtn = inventory.Get((int)EWidget.ReturnBtn);
        UIEventListener.Get(returnBtn).SetEvent(UIEventType.PointerClick, ReturnBtnClick);

        GameObject upHat = inventory.Get((int)EWidget.UpHatPanel);
        UIEventListener.Get(upHat).SetEvent(UIEventType.PointerClick, GotoHat);

        GameObject upBackPack = inventory.Get((int)EWidget.UpBackPackPanel);
        UIEventListener.Get(upBackPack).SetEvent(UIEventType.PointerClick, GotoBackPack);

        SetActive(false);
        base.SetUIObject();
    }

    protected override void RegisterListener()
    {
        Singleton<EventManager>.instance.RegisterListener(EventID.OpenUpGradeGate, OpenPanel);
        base.RegisterListener();
    }

    protected override void RemoveListener()
    {
        Singleton<EventManager>.instance.RemoveListener(EventID.OpenUpGradeGate, OpenPanel);
        base.RemoveListener();
    }

    void OpenPanel()
    {
        // PanelType is set only when the panel opens from hidden, so a repeat event leaves it
        // unchanged.
        if (!this.gameObject.activeSelf)
        {
            this.PanelType = PanelType.UpGradeGate;
        }
        SetActive(true);
    }


    void ReturnBtnClick(UIEvent obj)
    {
        // Return runs only if the panel was visible, but the panel is hidden in every case.
        if (this.gameObject.activeSelf)
        {
            ReturnPanelContainer.GetInstance().Return();
        }
        SetActive(false);
    }

    void GotoHat(UIEvent obj)
    {
        // Each click creates a new window and overwrites this field.
        upGradePanel = UpGradePanel.CreateWindow("Exporter/UI/Lobby/Prefabs/UpgradePanel");
        Singleton<EventManager>.instance.BroadCast(EventID.OpenUpGradePanel);
        Singleton<EventManager>.instance.BroadCast<int>(EventID.UpGradeSelected, 1);
    }

    void GotoBackPack(UIEvent obj)
    {
        upGradePanel = UpGradePanel.CreateWindow("Exporter/UI/Lobby/Prefabs/UpgradePanel");
        Singleton<EventManager>.instance.BroadCast(EventID.OpenUpGradePanel);
        Singleton<EventManager>.instance.BroadCast<int>(EventID.UpGradeSelected, 0);
    }

}
