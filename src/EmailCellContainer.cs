/*
 * A grid of EmailCell rows. Each time it is shown, it rebuilds its cells from the full mail list
 * in AllEmailModel before activating.
 */
using Chiji.Gameplay.Utilities;

public class EmailCellContainer : UIGridContainer<EmailInfo, EmailCell>
{
    protected override void SetEventID(EventID id)
    {
        this.id = EventID.MailBox_Closed;
        base.SetEventID(id);
    }

    public override void SetActive(bool isActive)
    {
        if (isActive)
        {
            RefressCell(TemplateForContainer<AllEmailModel, EmailInfo>.GetInstance().GetAllElement());
        }
        base.SetActive(isActive);
    }
}
