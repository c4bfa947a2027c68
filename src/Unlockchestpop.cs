/*
 * A chest-unlock confirmation popup that starts hidden and opens when a ChestUnlockPop event
 * delivers a ListChest. It shows the unlock cost in one of two currency displays and, on confirm,
 * checks the player's balance. OpenPop stores the chest in listChest for ClickConfirm to read, so
 * confirm only works after an open.
 */
using UnityEngine;
using Chiji.UI;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Network;
using Chiji.Util;
using io.dranonix.chiji.fbs;
using UnityEngine.UI;
using Chiji.Game.Data;
using Io.Dranonix.ChijiProtocol.Pb;

public class UnlockChestPop : UIBase<UnlockChestPop>
{
    /// <summary>
    /// Each member's integer value is passed to inventory as an index, so reordering members
    /// changes which widget is fetched.
    /// </summary>
    private enum EWidget : int
    {
        close,
        freelevel,
        confirmtext,
        confirm,
        cancel,
        siliver,
        siliverText,
        gold,
        goldText
    }

    private LocalizationText freeText;
    private LocalizationText confirmText;
    private GameObject siliverObj;
    private Text siliverNum;
    
    private GameObject goldObj;
    private Text goldNum;

    /// <summary>
    /// Set by OpenPop and null until the first open; the popup starts hidden so nothing reads it
    /// before then.
    /// </summary>
    private ListChest listChest;

    protected override void SetUIObject()
    {
        GameObject button1 = inventory.Get((int)EWidget.close);
        UIEventListener.Get(button1).SetEvent(UIEventType.PointerClick, ClosePop);

        freeText = inventory.GetComponent<LocalizationText>((int)EWidget.freelevel);
        freeText.Initialize(m_window);

        confirmText = inventory.GetComponent<LocalizationText>((int)EWidget.confirmtext);
        confirmText.Initialize(m_window);

        siliverObj = inventory.Get((int)EWidget.siliver);
        siliverNum = inventory.GetComponent<Text>((int)EWidget.siliverText);

        goldObj = inventory.Get((int)EWidget.gold);
        goldNum = inventory.GetComponent<Text>((int)EWidget.goldText);

        GameObject button2 = inventory.Get((int)EWidget.confirm);
        UIEventListener.Get(button2).SetEvent(UIEventType.PointerClick, ClickConfirm);

        GameObject button3 = inventory.Get((int)EWidget.cancel);
        UIEventListener.Get(button3).SetEvent(UIEventType.PointerClick, ClickCancel);

        // The popup stays hidden until OpenPop runs, so the confirm button cannot be clicked while
        // listChest is unset.
        SetActive(false);
        base.SetUIObject();
    }

    private void ClickCancel(UIEvent obj)
    {
        ClosePop(null);
    }

    /// <summary>
    /// Yes-callback of the insufficient-funds box: it opens the recharge window and then broadcasts
    /// two events announcing it.
    /// </summary>
    private void OnMsgBoxTransConfirmClicked() {
        UIBase<RechargePanel>.CreateWindow ("Exporter/UI/Lobby/Prefabs/RechagePanel");
        EventManager.instance.BroadCast (EventID.RechargePanel_Opened);
        EventManager.instance.BroadCast (EventID.EVT_PAY_FROM_NOTIFICATION_OF_INSUFFIENT_FUND);
    }

    private void ClickConfirm(UIEvent obj)
    {
        
        // isSiliverCoin picks the balance: cash2 when true, cash1 otherwise. The comparison is
        // strict, so a cost of 50 against a balance of 50 passes.
        if (listChest.isSiliverCoin)
        {
            if (Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().PlayerPM().cash2 < listChest.UnLockCost) {

                Chiji.Gameplay.UI.MessageBox.Show(18021, 19182);
                return;
            }
        }
        else
        {
            if (Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().PlayerPM().cash1 < listChest.UnLockCost)
            {
                // Only this branch offers a Yes button leading to the recharge panel; the other
                // branch shows a plain message.
                Chiji.Gameplay.UI.MessageBox.Show(18021, 18043,EMsgBtnType.Yes,OnMsgBoxTransConfirmClicked, EMsgBtnType.No, null);
                return;
            }
        }
        // Reached only when the selected balance covers the cost.
        ClosePop(null);
    }

    protected override void RegisterListener()
    {
        EventManager.instance.RegisterListener<ListChest>(EventID.ChestUnlockPop, OpenPop);
        base.RegisterListener();
    }

    protected override void RemoveListener()
    {
        // Uses the same event and handler as RegisterListener, so OpenPop stops receiving chest
        // events.
        EventManager.instance.RemoveListener<ListChest>(EventID.ChestUnlockPop, OpenPop);
        base.RemoveListener();
    }

    private void OpenPop(ListChest chest)
    {
        SetActive(true);

        listChest = chest;

        // Id is assigned before LocalizationStr is read, and that text is appended after the
        // chest's level description.
        freeText.Id = 18185;
        freeText.SetString(chest.levelDescrip + freeText.LocalizationStr);

        siliverObj.SetActive(chest.isSiliverCoin);
        goldObj.SetActive(!chest.isSiliverCoin);

        // Both labels get the cost, but only the one matching isSiliverCoin is visible.
        siliverNum.text = chest.UnLockCost.ToString();
        goldNum.text = chest.UnLockCost.ToString();

        confirmText.Format(19193,chest.UnLockCost);
    }

    private void ClosePop(UIEvent obj)
    {
        SetActive(false);
    }
}
