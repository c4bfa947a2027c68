/*
 * A single row in the mail list, bound to one EmailInfo. It shows read or unread state, an
 * attachment marker, a title clipped to 15 characters and a relative age. SetCell stores the data
 * and calls Refress. A click on the row broadcasts the cell so the mail panel can open it.
 */
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using UnityEngine;

public class EmailCell : UICellTemp
{
    /// <summary>
    /// SetCell sets this and Refress reads it. EmailContainer also marks the mail read through this
    /// field.
    /// </summary>
    public EmailInfo emailInfo;

    private GameObject open;
    private LocalizationText title;
    private GameObject Attachment;
    private LocalizationText timeText;
    private GameObject close;

    /// <summary>
    /// Each member's integer value is the inventory slot passed to Get and GetComponent, so
    /// reordering the members changes which widget each field receives.
    /// </summary>
    private enum EWidget
    {
        Open,
        Title,
        Attachment,
        Time,
        Close,
    }

    protected override void SetUIObject()
    {
        open = inventory.Get((int)EWidget.Open);
        title = inventory.GetComponent<LocalizationText>((int)EWidget.Title);
        title.Initialize(m_window);
        Attachment = inventory.Get((int)EWidget.Attachment);
        timeText = inventory.GetComponent<LocalizationText>((int)EWidget.Time);
        timeText.Initialize(m_window);
        UIEventListener.Get(this.gameObject).SetEvent(UIEventType.PointerClick, OnClicked);

        close = inventory.Get((int)EWidget.Close);

        base.SetUIObject();
    }


    public void Refress()
    {
        if (emailInfo.hasReadIt)
        {
            open.SetActive(true);
            close.SetActive(false);
        }
        else
        {
            open.SetActive(false);
            close.SetActive(true);
        }

        if (emailInfo.type == 11 || emailInfo.type == -1) //没有附件 或者已经领取奖励了
        {
            Attachment.SetActive(false);
        }
        else
        {
            Attachment.SetActive(true);
        }
        if (emailInfo.isTemplate) //是否为模板
        {
            // Template mails carry a localization id in title, and other mails carry ready text in
            // titleStr.
            showDescribe(emailInfo.title, 15);
        }
        else
        {
            showDescribe(emailInfo.titleStr, 15);
        }

        showTimeDescribe(emailInfo.time);
    }

    private void OnClicked(UIEvent e)
    {
        EventManager.instance.BroadCast<EmailCell>(EventID.MailCellSelected, this);
        EventManager.instance.BroadCast(EventID.EVT_OPEN_MAIL);
    }

    public override void SetCell(object obj)
    {
        // The cast throws if obj is not an EmailInfo. emailInfo must be set before Refress, which
        // reads it.
        emailInfo = (EmailInfo)obj;
        Refress();
        base.SetCell(obj);
    }

    private void showDescribe(int desc, int max)
    {
        title.Id = desc;
        // A text of max characters or more keeps its first max characters plus "...". With max 15,
        // a 20-character title becomes 15 characters and an ellipsis, and a title of exactly 15
        // characters also gets the ellipsis.
        if (title.LocalizationStr.Length >= max)
        {
            title.SetString(title.LocalizationStr.Substring(0, max) + "...");
        }
    }

    private void showDescribe(string desc, int max)
    {
        title.SetString(desc);
        if (title.LocalizationStr.Length >= max)
        {
            title.SetString(title.LocalizationStr.Substring(0, max) + "...");
        }
    }

    private void showTimeDescribe(int minutes)
    {
        // int.MaxValue is treated as no time, so the label is blanked.
        if (minutes == int.MaxValue)
        {
            timeText.Text = string.Empty;
            return;
        }
        if (minutes <= 1)
        {
            timeText.Id = 16059;
            return;
        }
        if (minutes < 60)
        {
            timeText.Format(16060, Mathf.FloorToInt(minutes));
            return;
        }
        // Whole hours, rounded down: 150 minutes gives 2. Whole days under a week work the same
        // way: 3000 minutes is about 2.08 days and gives 2.
        if (minutes < 60 * 24)
        {
            timeText.Format(16061, Mathf.FloorToInt(minutes / 60f));
            return;
        }
        if (minutes < 60 * 24 * 7)
        {
            timeText.Format(16062, Mathf.FloorToInt(minutes / (60f * 24.0f)));
            return;
        }
        timeText.Id = 16090;
    }
}
