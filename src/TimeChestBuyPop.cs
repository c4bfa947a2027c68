/*
 * Popup that opens when a ChestBuyTimeChestPop event carries a ChestLink, showing the chest sprite
 * and a localised message. The close and confirm buttons both just hide it.
 */
using UnityEngine;
using Chiji.Gameplay.UI;
using Chiji.UI;
using Chiji.Gameplay.Utilities;

public class TimeChestBuyPop : UIBase<TimeChestBuyPop>
{
    private enum EWidget : int
    {
        close,
        confirm,
        imageIcon,
        confirmtext,
    }

    private UIImage imageChest;
    private LocalizationText textChest;
    
    protected override void SetUIObject()
    {
        GameObject button1 = inventory.Get((int)EWidget.close);
        UIEventListener.Get(button1).SetEvent(UIEventType.PointerClick, ClosePop);

        GameObject button2 = inventory.Get((int)EWidget.confirm);
        UIEventListener.Get(button2).SetEvent(UIEventType.PointerClick, ClickConfirm);

        imageChest = inventory.GetComponent<UIImage>((int)EWidget.imageIcon);
        textChest = inventory.GetComponent<LocalizationText>((int)EWidget.confirmtext);
        // The text is bound to the owning window before any Id is set in OpenPop.
        textChest.Initialize(m_window);
        // The popup starts hidden until the first ChestBuyTimeChestPop event.
        SetActive(false);
        base.SetUIObject();
    }

    private void ClickConfirm(UIEvent obj)
    {
        // Confirm sends no request and only hides the popup, the same as close.
        ClosePop(null);
    }

    protected override void RegisterListener()
    {
        EventManager.instance.RegisterListener<ChestLink>(EventID.ChestBuyTimeChestPop, OpenPop);
        base.RegisterListener();
    }

    protected override void RemoveListener()
    {
        EventManager.instance.RemoveListener<ChestLink>(EventID.ChestBuyTimeChestPop, OpenPop);
        base.RemoveListener();
    }

    private void OpenPop(ChestLink link)
    {
        SetActive(true);
        // With chestDesc 0, Description is used directly as the text id. Otherwise chestID becomes
        // the id, and Description is formatted with the resulting localised string.
        if (link.chestDesc == 0)
        {
            textChest.Id = link.Description;
        }
        else
        {
            textChest.Id = link.chestID;
            textChest.Format(link.Description, textChest.LocalizationStr);
        }
        imageChest.sprite = link.sprite;
    }

    private void ClosePop(UIEvent obj)
    {
        SetActive(false);
    }
}
