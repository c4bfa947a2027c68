/*
 * A grid of HeroSkillCell views bound to HeroSkillSelected; when shown it redraws from the skills
 * of the hero currently selected in the container.
 */
using Chiji.Gameplay.Utilities;
using UnityEngine;

public class HeroSkillContainPanel : UIGridContainer<HeroSkillInfo,HeroSkillCell>
{
    protected override void SetEventID(EventID id)
    {
        this.id = EventID.HeroSkillSelected;
        base.SetEventID(id);
    }

    public override void SetActive(bool isActive)
    {
        if (isActive == true)
        {
            RefressCell(TemplateForContainer<HeroContainer,HeroInfo>.GetInstance().GetSelectedElement().skills);
        }
        base.SetActive(isActive);
    }
}
