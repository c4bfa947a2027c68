/*
 * Runs the mailbox panel: it shows the mail list or an empty notice, and handles the back,
 * delete-all and receive-all buttons. Selecting a row opens a text popup, and rewards open a
 * coin-and-item popup. All mail state lives in the shared AllEmailModel store. After each change
 * the panel broadcasts MailBox_Closed with the full list, and its own Refress listener uses that
 * to choose between the list and the empty notice. The reward popup moves through the store's
 * pending reward mails one mail per confirm, via MailRewardGet.
 */
using System.Collections.Generic;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Network;
using Google.Protobuf;
using Io.Dranonix.ChijiProtocol.Pb;
using UnityEngine;
using UnityEngine.UI;

public class EmailContainer : UIBase<EmailContainer>
{
    private enum EWidget
    {
        BtnBack,
        NoMail,
        MailList,
        BtnDel,
        BtnReceive,

        MessageBox,

        MessageBox1, //没有金钱数的messageBox
    }

    private Text NoMail;
    private EmailCellContainer MailList;

    /// <summary>
    /// Reward popup whose confirm button raises MailRewardGet, which OnMailRewardGet handles.
    /// </summary>
    private EmailMainWithCoins MessageBox;
    private EmailMainWithoutCoins MessageBox1;

    protected override void SetUIObject()
    {
        var btnBack = inventory.Get((int) EWidget.BtnBack);
        NoMail = inventory.GetComponent<Text>((int) EWidget.NoMail);
        MailList = inventory.AddComponent<EmailCellContainer>((int) EWidget.MailList);
        MailList.Initialize(m_window);
        var BtnDel = inventory.Get((int) EWidget.BtnDel);
        var BtnReceive = inventory.Get((int) EWidget.BtnReceive);

        MessageBox = inventory.AddComponent<EmailMainWithCoins>((int) EWidget.MessageBox);
        MessageBox.Initialize(m_window);
        MessageBox1 = inventory.AddComponent<EmailMainWithoutCoins>((int) EWidget.MessageBox1);
        MessageBox1.Initialize(m_window);

        UIEventListener.Get(btnBack).SetEvent(UIEventType.PointerClick, ClosePanel);
        UIEventListener.Get(BtnDel).SetEvent(UIEventType.PointerClick, DeleteAll);
        UIEventListener.Get(BtnReceive).SetEvent(UIEventType.PointerClick, ReceiveAll);

        // This must come after every widget field is assigned, because setUIShow and the SetActive
        // override use them. The panel then starts hidden until MailBox_Opened.
        setUIShow();
        BtnDel.SetActive(false);
        SetActive(false);
        base.SetUIObject();
    }

    private void setUIShow()
    {
        MessageBox.SetActive(false);
        MessageBox1.SetActive(false);
        Refress(TemplateForContainer<AllEmailModel, EmailInfo>.GetInstance().GetAllElement());
    }


    private void Refress(List<EmailInfo> emailList)
    {
        // Registered for MailBox_Closed, so every broadcast of the full list runs this again. A
        // null list throws.
        if (emailList.Count == 0)
        {
            MailList.SetActive(false);
            NoMail.gameObject.SetActive(true);
        }
        else
        {
            MailList.SetActive(true);
            NoMail.gameObject.SetActive(false);
        }
    }

    protected override void RegisterListener()
    {
        EventManager.instance.RegisterListener<EmailCell>(EventID.MailCellSelected,
            OnEmailCellSeleceted);
        EventManager.instance.RegisterListener<EmailMainWithoutCoins>(EventID.MailRewardShow,
            OnMailRewardShow);
        EventManager.instance.RegisterListener<EmailMainWithCoins>(EventID.MailRewardGet, OnMailRewardGet);
        EventManager.instance.RegisterListener<List<EmailInfo>>(EventID.MailBox_Closed, Refress);
        EventManager.instance.RegisterListener(EventID.MailBox_Opened, OpenMailPanel);
    }

    /// <summary>
    /// This must remove exactly the handlers that RegisterListener adds, with the same types and
    /// event ids.
    /// </summary>
    protected override void RemoveListener()
    {
        EventManager.instance.RemoveListener<EmailCell>(EventID.MailCellSelected,
            OnEmailCellSeleceted);
        EventManager.instance.RemoveListener<EmailMainWithoutCoins>(EventID.MailRewardShow,
            OnMailRewardShow);
        EventManager.instance.RemoveListener<EmailMainWithCoins>(EventID.MailRewardGet, OnMailRewardGet);
        EventManager.instance.RemoveListener<List<EmailInfo>>(EventID.MailBox_Closed, Refress);
        EventManager.instance.RemoveListener(EventID.MailBox_Opened, OpenMailPanel);
    }

    private void OpenMailPanel()
    {
        // PanelType is set only when the panel was hidden, so opening it again while visible
        // leaves PanelType unchanged.
        if (!gameObject.activeSelf)
        {
            this.PanelType = PanelType.MailPanel;
        }

        SetActive(true);
    }

    public void OnEmailCellSeleceted(EmailCell cell)
    {
        // Marking the mail read and refreshing the cell switches its closed icon to the open one
        // straight away.
        cell.emailInfo.hasReadIt = true;
        cell.Refress();
        MessageBox1.SetActive(true);
        MessageBox1.Refress(cell);
        // The store's reward-mail list is cleared on every selection, as it is on close,
        // delete-all and reward popup close.
        TemplateForContainer<AllEmailModel, EmailInfo>.GetInstance().ClearAllRewardEmails();
    }


    public void OnMailRewardShow(EmailMainWithoutCoins reward)
    {
        MessageBox.SetActive(true);
        // The coin popup shows the store's currently selected mail, not the event payload.
        MessageBox.Refress(TemplateForContainer<AllEmailModel, EmailInfo>.GetInstance()
            .GetSelectedElement());
        MessageBox1.SetActive(false);
    }

    public void OnMailRewardGet(EmailMainWithCoins reward)
    {
        // Holds the reward mails not yet shown, and each confirm shows the first one and removes
        // it. With two pending, two confirms show them in turn and a third closes the popup.
        var emails = TemplateForContainer<AllEmailModel, EmailInfo>.GetInstance()
            .GetAllRewardEmailsNotCreate();
        if (emails.Count > 0)
        {
            EventManager.instance.BroadCast(EventID.MailCellSelected, emails[0]);
            reward.Refress(emails[0]);
            emails.RemoveAt(0);
        }
        else
        {
            MessageBox.SetActive(false);
            if (TemplateForContainer<AllEmailModel, EmailInfo>.GetInstance().HasSelectedElement())
            {
                // Once the queue is empty, the selected mail is deleted from the store and
                // MailRewardShow is raised again.
                TemplateForContainer<AllEmailModel, EmailInfo>.GetInstance()
                    .DeleteElement(TemplateForContainer<AllEmailModel, EmailInfo>.GetInstance()
                        .GetSelectedElement());
                EventManager.instance.BroadCast(EventID.MailRewardShow, this);
            }
        }

        // This runs on both branches, so the list and empty notice reflect any deletion.
        EventManager.instance.BroadCast(EventID.MailBox_Closed,
            TemplateForContainer<AllEmailModel, EmailInfo>.GetInstance().GetAllElement());
    }


    private void ClosePanel(UIEvent e)
    {
        ReturnPanelContainer.GetInstance().Return();
        SetActive(false);
        EventManager.instance.BroadCast(EventID.MailBox_Closed,
            TemplateForContainer<AllEmailModel, EmailInfo>.GetInstance().GetAllElement());
        TemplateForContainer<AllEmailModel, EmailInfo>.GetInstance().ClearAllRewardEmails();
    }

    private void DeleteAll(UIEvent e)
    {
        var emails = TemplateForContainer<AllEmailModel, EmailInfo>.GetInstance().GetDeleteEmails();
        // When there are mails to delete, a confirm-and-cancel box calls
        // OnMsgBoxConfirmBtnClicked. Otherwise a confirm-only notice shows and nothing is deleted.
        if (emails.Count > 0)
        {
            Chiji.Gameplay.UI.MessageBox.Show(19059, 16068, EMsgBtnType.Confirm, OnMsgBoxConfirmBtnClicked,
                EMsgBtnType.Cancel, null);
        }
        else
        {
            Chiji.Gameplay.UI.MessageBox.Show(19059, 16067, EMsgBtnType.Confirm, null);
        }

        TemplateForContainer<AllEmailModel, EmailInfo>.GetInstance().ClearAllRewardEmails();
    }

    private void OnMsgBoxConfirmBtnClicked()
    {
        // Deletion happens only here, after the player confirms, and the broadcast then refreshes
        // the list.
        TemplateForContainer<AllEmailModel, EmailInfo>.GetInstance().DeleteEmailsReal();
        EventManager.instance.BroadCast(EventID.MailBox_Closed,
            TemplateForContainer<AllEmailModel, EmailInfo>.GetInstance().GetAllElement());
    }

    private void ReceiveAll(UIEvent e)
    {
        var emails = TemplateForContainer<AllEmailModel, EmailInfo>.GetInstance().GetAllRewardEmails();
        // Sends one reward request per mail, with uid as RewardToGain. Mails with uid -1 are
        // skipped but still count in the check below.
        for (var i = 0; i < emails.Count; i++)
        {
            if (emails[i].uid != -1)
            {
                var param = new GainRewardMailParam();
                param.RewardToGain = emails[i].uid;
                var packet = Packet.New(8062,
                    (IMessage) param);
                CtiLobbyClient.instance.Send(packet);
            }
        }

        if (emails.Count > 0)
        {
            // The first reward mail is shown now and removed from the not-yet-shown list, so the
            // next confirm in OnMailRewardGet moves on to the second.
            MessageBox.SetActive(true);
            TemplateForContainer<AllEmailModel, EmailInfo>.GetInstance().DeleteRewardEmail();
            EventManager.instance.BroadCast(EventID.MailCellSelected, emails[0]);
            MessageBox.Refress(emails[0]);
            TemplateForContainer<AllEmailModel, EmailInfo>.GetInstance().GetAllRewardEmailsNotCreate().RemoveAt(0);
        }
        else
        {
            // With no reward mails, a notice box appears instead of the popup.
            Chiji.Gameplay.UI.MessageBox.Show(19059, 16066, EMsgBtnType.Confirm, null);
        }
        EventManager.instance.BroadCast(EventID.MailBox_Closed,
            TemplateForContainer<AllEmailModel, EmailInfo>.GetInstance().GetAllElement());
        
    }

    public override void SetActive(bool isActive)
    {
        // Hiding also closes both popups. Showing leaves the popups as they are and only shows the
        // list, which reloads its cells.
        if (!isActive)
        {
            MessageBox.SetActive(isActive);
            MessageBox1.SetActive(isActive);
        }

        MailList.SetActive(isActive);
        base.SetActive(isActive);
    }
}
