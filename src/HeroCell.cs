/*
 * A grid cell for one hero that shows its sprite and its equipped and locked markers. A click
 * makes that hero the container's selection and broadcasts HeroSkillSetPanel with true, which
 * opens the skill panel.
 */
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using io.dranonix.chiji.fbs;
using UnityEngine;
using Chiji.Game.Data;
using Chiji.UI;

public class HeroCell : UICellTemp
{
    private enum EWidget
    {
        HeroImg,
        Equiped,
        Locked,

    }

    private HeroInfo info;
    
    private UIImage image;
    private GameObject equiped;
    private GameObject locked;
    

    protected override void SetUIObject()
    {
        image =inventory.GetComponent<UIImage>((int)EWidget.HeroImg);
        equiped = inventory.Get((int) EWidget.Equiped);
        locked = inventory.Get((int) EWidget.Locked);
        base.SetUIObject();
    }

    /// <summary>
    /// obj must be a HeroInfo, because the cast throws for any other type. The info is kept so the
    /// click handler can select it.
    /// </summary>
    public override void SetCell(object obj)
    {
        info = (HeroInfo) obj;
        image.sprite = info.sprite;
        equiped.SetActive(info.isGoOn);
        locked.SetActive(info.isLocked);

        base.SetCell(obj);
    }

    protected override void OnCellClicked(UIEvent e)
    {
        TemplateForContainer<HeroContainer, HeroInfo>.GetInstance().SetSelectedElement(info);
        EventManager.instance.BroadCast<bool>(EventID.HeroSkillSetPanel,true);
     
        base.OnCellClicked(e);
    }
}
