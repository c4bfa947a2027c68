/*
 * Pooled notice payload whose OnRelease restores the defaults; ComparerTo ranks higher priority
 * first, so 5 against 2 returns -1.
 */
using Chiji.Gameplay.UI;

public class NotifyCellInfo : AbstractSmartObj
{
    public int priority = -1;
    public string notifyStr = string.Empty;

    public override void OnRelease()
    {
        priority = -1;
        notifyStr = string.Empty;
    }

    public virtual int ComparerTo(NotifyCellInfo info)
    {
        if(priority > info.priority) { return -1; }
        if(priority < info.priority) { return 1; }
        return 0;
    }
}
