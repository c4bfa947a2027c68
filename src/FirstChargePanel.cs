/*
 * Shows a first-recharge offer panel. On FirstRechargePanelOpen with a skill id, it fills the
 * title, description and icon from that skill's static data and shows itself. The recharge button
 * opens the recharge window, broadcasts RechargePanel_Opened and hides the panel; the close button
 * only hides it. The panel is hidden as soon as its widgets are bound.
 */
using Chiji.Game.Data;
using io.dranonix.chiji.fbs;
using Chiji.UI;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using UnityEngine;

public class FirstChargePanel : UIBase<FirstChargePanel>
{
    private enum EWidget
    {
        Image = 0,
        TiTleText = 1,
        DescText = 2,
        RechargeBtn = 3,
        CloseBtn = 4,
    }

    private UIImage image;
    private LocalizationText title;
    private LocalizationText desc;

    /// <summary>
    /// Looks up each widget by its EWidget index. Both text widgets are initialized with the owning
    /// window before OpenPanel assigns any Id to them.
    /// </summary>
    protected override void SetUIObject()
    {
        image = inventory.GetComponent<UIImage>((int)EWidget.Image, false);
        title = inventory.GetComponent<LocalizationText>((int)EWidget.TiTleText, false);
        title.Initialize(m_window);
        desc = inventory.GetComponent<LocalizationText>((int)EWidget.DescText, false);
        desc.Initialize(m_window);
        GameObject recharge = inventory.Get((int)EWidget.RechargeBtn);
        UIEventListener.Get(recharge).SetEvent(UIEventType.PointerClick, RechargeBtn);
        GameObject colse = inventory.Get((int)EWidget.CloseBtn);
        UIEventListener.Get(colse).SetEvent(UIEventType.PointerClick, ClosePanel);
        SetActive(false);
        base.SetUIObject();
    }

    void ClosePanel(UIEvent obj)
    {
        SetActive(false);
    }

    void RechargeBtn(UIEvent obj)
    {
        UIBase<RechargePanel>.CreateWindow("Exporter/UI/Lobby/Prefabs/RechagePanel");
        EventManager.instance.BroadCast(EventID.RechargePanel_Opened);
        SetActive(false);
    }

    protected override void RegisterListener()
    {
        EventManager.instance.RegisterListener<int>(EventID.FirstRechargePanelOpen, OpenPanel);
        base.RegisterListener();
    }

    protected override void RemoveListener()
    {
        EventManager.instance.RemoveListener<int>(EventID.FirstRechargePanelOpen, OpenPanel);
        base.RemoveListener();
    }

    /// <summary>
    /// obj is a skill id, and when the looked-up skill has no backing buffer nothing is shown. The
    /// description is the skill's own text, then a newline, then localization entry 19340, whose
    /// literal backslash-n sequences are turned into real line breaks.
    /// </summary>
    void OpenPanel(int obj)
    {
        Skill skill = StaticDataManager.instance.getSkill(obj);
        if (skill.ByteBuffer != null)
        {
            title.Id = skill.Title;
            desc.Id = skill.Describe;
            desc.SetString(desc.LocalizationStr + "\n" + StaticDataManager.instance.GetLocalizationText(19340).Replace("\\n", "\n"));
            image.sprite = UISpriteUtility.GetSprite(skill.Icon);
            SetActive(true);
        }
    }
}
