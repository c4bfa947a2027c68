/*
 * A confirmation dialog that the GuideBefore event shows. Confirming hides it, broadcasts
 * EVT_CONFIRM_ENTER_GUIDE and starts the tutorial game through the gameplay framework. Cancelling
 * hides it and broadcasts EVT_CANCEL_ENTER_GUIDE. Both buttons are found by their EWidget index in
 * the inventory.
 */
using Chiji.Gameplay.Utilities;
using Chiji.Gameplay.UI;
using UnityEngine;

/// <summary>
/// 大厅“新手教程”按钮打开的确认框：确认后进入教程战斗
/// </summary>
public class BeforeGuide : UIBase<BeforeGuide>
{
    private enum EWidget
    {
        ConfirmBtn,
        CancelBtn,
    }

    protected override void SetUIObject()
    {
        // EWidget values are inventory indices, so ConfirmBtn and CancelBtn have to keep the same
        // order as the prefab's inventory entries.
        GameObject confirmBtn = inventory.Get((int)EWidget.ConfirmBtn);
        UIEventListener.Get(confirmBtn).SetEvent(UIEventType.PointerClick, OnConfirmBtnClicked);
        GameObject cancelBtn = inventory.Get((int)EWidget.CancelBtn);
        UIEventListener.Get(cancelBtn).SetEvent(UIEventType.PointerClick, OnCancelBtnClicked);
        SetActive(false);
        base.SetUIObject();
    }

    protected override void RegisterListener()
    {
        EventManager.instance.RegisterListener(EventID.GuideBefore, OnGuideBefore);
        base.RegisterListener();
    }

    protected override void RemoveListener()
    {
        EventManager.instance.RemoveListener(EventID.GuideBefore, OnGuideBefore);
        base.RemoveListener();
    }

    private void OnGuideBefore()
    {
        SetActive(true);
    }

    private void OnConfirmBtnClicked(UIEvent e)
    {
        SetActive(false);
        // The confirm event goes out before EnterGuideGame is called, so its listeners run before
        // the guide game starts.
        EventManager.instance.BroadCast(EventID.EVT_CONFIRM_ENTER_GUIDE);
        Chiji.Game.CtiGameplayFramework.instance.EnterGuideGame();
    }

    private void OnCancelBtnClicked(UIEvent e)
    {
        SetActive(false);
        EventManager.instance.BroadCast(EventID.EVT_CANCEL_ENTER_GUIDE);
    }
}
