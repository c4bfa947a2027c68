/*
 * Shows one mail's detail panel and acts on it: title, body, optional coin count, reward list and
 * link button. SetUIObject fetches the widgets by EWidget index and binds the four click handlers.
 * Refress must run before any click, since every handler reads the info field it stores. Claiming
 * and deleting both send a GAIN_REWARD_MAIL packet for the mail's uid unless uid is -1. Deleting
 * also removes the mail from the shared AllEmailModel container and broadcasts MailBox_Closed with
 * the remaining mails, which is the event EmailRoot listens to for its unread counter.
 */
using UnityEngine;
using UnityEngine.UI;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Network;
using Io.Dranonix.ChijiProtocol.Pb;

public class EmailMainWithoutCoins : UIBase<EmailMainWithoutCoins> {

    /// <summary>
    /// Enum positions are the indexes into the inventory, so their order must match the order of
    /// the objects stored there.
    /// </summary>
    enum EWidget
    {
        top,
        Content,
        coin,
        ItemList,
        BtnConfirm,
        BtnLink,
        BtnDelete,
        Close,
        CoinImg,
		LinkText
    }

    LocalizationText top;
    LocalizationText Content;
    Text coin;
    EmailReward ItemList;
    GameObject BtnConfirm;
    GameObject BtnLink;
    GameObject CoinImg;
    GameObject BtnDelete;
    LocalizationText LinkText;

    /// <summary>
    /// The reward list gets an EmailReward added at runtime rather than fetched, and each localized
    /// text is initialized with this window before it is used.
    /// </summary>
    protected override void SetUIObject()
    {
        top = inventory.GetComponent<LocalizationText>((int)EWidget.top);
        top.Initialize(m_window);
        Content = inventory.GetComponent<LocalizationText>((int)EWidget.Content);
        Content.Initialize(m_window);
        ItemList = inventory.AddComponent<EmailReward>((int)EWidget.ItemList);
        ItemList.Initialize(m_window);
        coin = inventory.GetComponent<Text>((int)EWidget.coin);
        BtnConfirm = inventory.Get((int)EWidget.BtnConfirm);
        GameObject BtnClose = inventory.Get((int)EWidget.Close);
        BtnDelete = inventory.Get((int)EWidget.BtnDelete);
        BtnLink = inventory.Get((int)EWidget.BtnLink);
        CoinImg = inventory.Get((int)EWidget.CoinImg);
		LinkText = inventory.GetComponent<LocalizationText>((int)EWidget.LinkText);

        UIEventListener.Get(BtnConfirm).SetEvent(UIEventType.PointerClick, RecieveReward);
        UIEventListener.Get(BtnClose).SetEvent(UIEventType.PointerClick, ClosePanel);
        UIEventListener.Get(BtnDelete).SetEvent(UIEventType.PointerClick, DeleteEmail);
        UIEventListener.Get(BtnLink).SetEvent(UIEventType.PointerClick, LinkToURL);

        base.SetUIObject();
    }

    /// <summary>
    /// The mail currently shown; Refress sets it and every click handler reads it.
    /// </summary>
    EmailInfo info;
    public void Refress(EmailCell cell)
    {
        info = cell.emailInfo;
        // The coin icon starts hidden on every refresh, and only a reward mail with a positive
        // coin count turns it back on; the coin text itself is not cleared.
        CoinImg.SetActive(false);

        // The link button appears only when the mail carries button data, which keeps LinkToURL
        // from being reachable for a mail with a null button.
        if (info.button != null)
        {
            BtnLink.SetActive(true);
            LinkText.Id = info.button.rid;
        }
        else
        {
            BtnLink.SetActive(false);
        }

        // The type picks the buttons: type 11 shows only Delete, type 12 shows Confirm and the
        // reward list, and any other type hides Confirm, Delete and the list.
        switch (cell.emailInfo.type)
        {
            case 11://11：无奖励
                BtnConfirm.SetActive(false);
                ItemList.SetActive(false);
                BtnDelete.SetActive(true);
                break;
            case 12://12:有奖励
                BtnDelete.SetActive(false);
                BtnConfirm.SetActive(true);
                if (info.coinNum > 0)
                {
                    CoinImg.SetActive(true);
                    coin.text = info.coinNum.ToString();
                }
                ItemList.SetActive(true);
                break;
            default:
                BtnConfirm.SetActive(false);
                ItemList.SetActive(false);
                BtnDelete.SetActive(false);
                break;
        }

        // Template mails store localization ids for the title and body; other mails carry literal
        // strings that are set directly.
        if (info.isTemplate)
        {
            top.Id = info.title;
            Content.Id = info.desc;
        }
        else
        {
            top.SetString(info.titleStr);
            Content.SetString(info.descStr);
        }
    }

    private void RecieveReward(UIEvent e)
    {
        // The show event is broadcast before the uid check, so it fires even for a mail with uid
        // -1 that sends no packet.
        Singleton<EventManager>.instance.BroadCast<EmailMainWithoutCoins>(EventID.MailRewardShow, this);
        if (info.uid != -1)
        {
            GainRewardMailParam gainRewardMailParam = new GainRewardMailParam();
            gainRewardMailParam.RewardToGain = info.uid;
            Packet packet = Packet.New(Io.Dranonix.ChijiProtocol.Pb._PbType.GAIN_REWARD_MAIL, gainRewardMailParam);
            CtiLobbyClient.instance.Send(packet);
        }
    }

    private void ClosePanel(UIEvent e)
    {
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// A null or empty URL is ignored; otherwise the platform opens the address.
    /// </summary>
    private void LinkToURL(UIEvent e)
    {
        if (!string.IsNullOrEmpty(info.button.url))
        {
            Application.OpenURL(info.button.url);
        }
    }

    /// <summary>
    /// The local copy is removed first, so the MailBox_Closed broadcast below carries the list
    /// without this mail. The server request uses the same GAIN_REWARD_MAIL packet that claiming
    /// uses.
    /// </summary>
    private void DeleteEmail(UIEvent e)
    {
        TemplateForContainer<AllEmailModel, EmailInfo>.GetInstance().DeleteElement(info);
        if (info.uid != -1)
        {
            GainRewardMailParam gainRewardMailParam = new GainRewardMailParam();
            gainRewardMailParam.RewardToGain = info.uid;
            Packet packet = Packet.New(Io.Dranonix.ChijiProtocol.Pb._PbType.GAIN_REWARD_MAIL, gainRewardMailParam);
            CtiLobbyClient.instance.Send(packet);
        }
        EventManager.GetInstance().BroadCast(EventID.MailBox_Closed, TemplateForContainer<AllEmailModel, EmailInfo>.GetInstance().GetAllElement());
        this.gameObject.SetActive(false);
    }
}
