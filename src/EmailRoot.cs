/*
 * Shows the unread-mail counter on the mailbox entry. SetUIObject initializes the shared
 * AllEmailModel container and fills the counter at once, and after that the counter refreshes on
 * every MailBox_Closed event. Removing the listeners also stops the container's message handling,
 * and Close clears the container's contents.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;

public class EmailRoot : UIBase<EmailRoot> {

    enum EWidget
    {
        redPoint,
        num
    }

    Text num;

    protected override void SetUIObject()
    {
        TemplateForContainer<AllEmailModel, EmailInfo>.GetInstance().InitContainer();
        GameObject redPoint = inventory.Get((int)EWidget.redPoint);
        num = inventory.GetComponent<Text>((int)EWidget.num);

        Refress(TemplateForContainer<AllEmailModel, EmailInfo>.GetInstance().GetAllElement());
        base.SetUIObject();
    }

    protected override void RegisterListener()
    {
        EventManager.instance.RegisterListener<List<EmailInfo>>(EventID.MailBox_Closed, Refress);
    }

    protected override void RemoveListener()
    {
        EventManager.instance.RemoveListener<List<EmailInfo>>(EventID.MailBox_Closed, Refress);
        TemplateForContainer<AllEmailModel, EmailInfo>.GetInstance().ClearMQWhileClose();
    }

    public override void Close()
    {
        base.Close();
        AllEmailModel container = TemplateForContainer<AllEmailModel, EmailInfo>.GetInstance();
        container.ClearConitainer();
    }

    /// <summary>
    /// The event's list is ignored; the count is read again from the container's unread total.
    /// </summary>
    void Refress(List<EmailInfo> emailList)
    {
        num.text = showTotalOfEmails(TemplateForContainer<AllEmailModel, EmailInfo>.GetInstance().GetHasNotRead());
    }

    /// <summary>
    /// Caps the label so it fits: 99 shows as "99", while 100 and above show as "99+".
    /// </summary>
    private string showTotalOfEmails(int num)
    {
        if (num <= 99)
        {
            return num.ToString();
        }
        else
        {
            return "99+";
        }
    }
}
