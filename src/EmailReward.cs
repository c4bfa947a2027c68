/*
 * Keeps a mail's reward grid in step with the selected mail. It listens for MailCellSelected
 * carrying either an EmailCell or an EmailInfo, and the cell form forwards to the info form. That
 * handler shows and refills the grid when the mail has rewards and hides it otherwise. Either way,
 * the mail is recorded as the selected element of the shared AllEmailModel container.
 */
using UnityEngine;
using UnityEngine.UI;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;

public class EmailReward : UIComponent
{

    public UIGridAdapter rewardGridAdapter;

    EmailInfo emailInfo;

	protected override bool Init()
	{
        CreateAllRewards();
		return base.Init();
	}

    void CreateAllRewards()
    {
        // The grid adapter must sit on the same GameObject, and each reward is drawn by an
        // EmailRewardCell.
        rewardGridAdapter = gameObject.GetComponent<UIGridAdapter>();
        rewardGridAdapter.Initialize(m_window, typeof(EmailRewardCell), 0);

    }

    protected override void RegisterListener()
    {
        EventManager.instance.RegisterListener<EmailCell>(EventID.MailCellSelected, OnEmailCellSeleceted);
        EventManager.instance.RegisterListener<EmailInfo>(EventID.MailCellSelected, OnEmailInfoSeleceted);
    }

    protected override void RemoveListener()
    {
        EventManager.instance.RemoveListener<EmailCell>(EventID.MailCellSelected, OnEmailCellSeleceted);
        EventManager.instance.RemoveListener<EmailInfo>(EventID.MailCellSelected, OnEmailInfoSeleceted);
    }



    private void OnEmailCellSeleceted(EmailCell cell)
    {
        OnEmailInfoSeleceted(cell.emailInfo);
    }

    private void OnEmailInfoSeleceted(EmailInfo info)
    {
        emailInfo = info;
        if (emailInfo.reward != null)
        {
            this.gameObject.SetActive(true);
            rewardGridAdapter.Refresh(emailInfo.reward);
        }
        else
        {
            this.gameObject.SetActive(false);
        }
        // This also runs for mails without rewards, so the selection is tracked for every mail.
        TemplateForContainer<AllEmailModel, EmailInfo>.GetInstance().SetSelectedElement(info);
    }
}
