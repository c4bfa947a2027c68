/*
 * Reward popup listing a mail's coins and items, with Refress taking the mail to show. Confirm
 * raises MailRewardGet with this popup, so EmailContainer can show the next pending reward mail or
 * close the popup. The close button hides the popup and clears the store's reward list.
 */
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using UnityEngine;
using UnityEngine.UI;

public class EmailMainWithCoins : UIBase<EmailMainWithCoins>
{
    private EmailReward ItemList;
    private GameObject coinImg;
    private Text coin;

    public EmailInfo emailInfo;

    private enum EWidget
    {
        ItemList,
        coinImg,
        coin,
        BtnConfirm,
        Close,
    }

    protected override void SetUIObject()
    {
        ItemList = inventory.AddComponent<EmailReward>((int) EWidget.ItemList);
        ItemList.Initialize(m_window);
        coinImg = inventory.Get((int) EWidget.coinImg);
        coin = inventory.GetComponent<Text>((int) EWidget.coin);
        var BtnConfirm = inventory.Get((int) EWidget.BtnConfirm);
        var Close = inventory.Get((int) EWidget.Close);

        UIEventListener.Get(BtnConfirm).SetEvent(UIEventType.PointerClick, RecieveReward);
        UIEventListener.Get(Close).SetEvent(UIEventType.PointerClick, ClosePanel);
        base.SetUIObject();
    }

    public void Refress(EmailInfo info)
    {
        emailInfo = info;
        // The coin icon and count show only for a positive coin amount. Otherwise only the icon
        // object is hidden, and the count text is left as it was.
        if (emailInfo.coinNum > 0)
        {
            coinImg.SetActive(true);
            coin.text = emailInfo.coinNum.ToString();
        }
        else
        {
            coinImg.SetActive(false);
        }

        ItemList.rewardGridAdapter.Refresh(info.reward);
    }

    private void RecieveReward(UIEvent e)
    {
        EventManager.instance.BroadCast(EventID.MailRewardGet, this);
    }

    private void ClosePanel(UIEvent e)
    {
        gameObject.SetActive(false);
        TemplateForContainer<AllEmailModel, EmailInfo>.GetInstance().ClearAllRewardEmails();
    }
}
