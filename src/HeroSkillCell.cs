/*
 * A grid cell for one skill of the selected hero, showing its sprite, its equipped marker and
 * whether it is that hero's selected skill. A click selects the skill through the container, which
 * rebroadcasts the skill list so every cell redraws.
 */
using Chiji.Game.Data;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using io.dranonix.chiji.fbs;
using UnityEngine;
using UnityEngine.UI;
using Chiji.UI;

public class HeroSkillCell : UICellTemp
{
    private enum EWidget
    {
        HeroImg,
        Selected,
        Equiped
        
    }

    private HeroSkillInfo info;
    
    private UIImage image;
    private GameObject equiped;
    private GameObject selected;

    protected override void SetUIObject()
    {
        image =inventory.GetComponent<UIImage>((int)EWidget.HeroImg);
        equiped = inventory.Get((int) EWidget.Equiped);
        selected = inventory.Get((int) EWidget.Selected);
        base.SetUIObject();
    }

    public override void SetCell(object obj)
    {
        HeroInfo owner = TemplateForContainer<HeroContainer, HeroInfo>.GetInstance().GetSelectedElement();
        info = (HeroSkillInfo) obj;
        image.sprite = info.sprite;
        equiped.SetActive(info.isEquiped);
        // Compares by rid with the selected hero's selectedSkill, so the container's selection and
        // its skill must be set before cells are filled.
        selected.SetActive((owner.selectedSkill.GetRid() == info.GetRid()));

        base.SetCell(obj);
    }

    protected override void OnCellClicked(UIEvent e)
    {
        TemplateForContainer<HeroContainer, HeroInfo>.GetInstance().SetSelectedSkill(info);
        base.OnCellClicked(e);
    }
}
