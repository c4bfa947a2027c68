/*
 * A grid of HeroCell views bound to HeroSelected whatever id is passed; each time it is shown, it
 * redraws from the container's full hero list.
 */
using Chiji.Gameplay.Utilities;
using UnityEngine;

public class HeroFramePanel : UIGridContainer<HeroInfo,HeroCell>
{
    protected override void SetEventID(EventID id)
    {
        this.id = EventID.HeroSelected;
        base.SetEventID(id);
    }

    public override void SetActive(bool isActive)
    {
        if (isActive == true)
        {
            RefressCell(TemplateForContainer<HeroContainer,HeroInfo>.GetInstance().GetAllElement());
        }
        base.SetActive(isActive);
    }
}
