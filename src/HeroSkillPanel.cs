/*
 * Detail panel for the selected hero's selected skill, opened by the HeroSkillSetPanel event that
 * a hero cell click sends. On every HeroSelected or HeroSkillSelected broadcast it rereads the
 * container's selection. It then fills the name, description, cooldown and title and rebroadcasts
 * the hero as HeroSelectedUpdate. Previous and next walk the container list by index, and the
 * equip button sends the selected skill's rid in a packet.
 */
using System.Collections.Generic;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Google.Protobuf;
using io.dranonix.chiji.fbs;
using Io.Dranonix.ChijiProtocol.Pb;
using UnityEngine;
using UnityEngine.UI;
using Network = Chiji.Network;

public class HeroSkillPanel : UIBase<HeroSkillPanel>
{

    enum EWidget
    {
        SkillContain,
        NameText,
        descripText,
        PrewBtn,
        NextBtn,
        EquipedSkillBtn,
        EquiperdSkillText,
        CDText,
        TitleText,

    }

    private LocalizationText nameText;
    private LocalizationText descripText;
    private HeroInfo selectHero;
    private GameObject EquipSkillBtn;
    private GameObject EquipedSkillText;
    private Text CDtext;
    private LocalizationText titleText;

    protected override void SetUIObject()
    {
        // The skill grid is added on the SkillContain slot and initialised with this window.
        HeroSkillContainPanel containPanel = inventory.AddComponent<HeroSkillContainPanel>((int) EWidget.SkillContain);
        containPanel.Initialize(m_window);
        nameText = inventory.GetComponent<LocalizationText>((int) EWidget.NameText);
        nameText.Initialize(m_window);
        descripText = inventory.GetComponent<LocalizationText>((int) EWidget.descripText);
        descripText.Initialize(m_window);
        GameObject prewBtn = inventory.Get((int) EWidget.PrewBtn);
        UIEventListener.Get(prewBtn).SetEvent(UIEventType.PointerClick, ClickPrew);
        GameObject nextBtn = inventory.Get((int) EWidget.NextBtn);
        UIEventListener.Get(nextBtn).SetEvent(UIEventType.PointerClick, ClickNext);
        EquipSkillBtn = inventory.Get((int) EWidget.EquipedSkillBtn);
        UIEventListener.Get(EquipSkillBtn).SetEvent(UIEventType.PointerClick, ClickEquipSkill);
        EquipedSkillText = inventory.Get((int) EWidget.EquiperdSkillText);
        CDtext = inventory.GetComponent<Text>((int) EWidget.CDText);
        titleText = inventory.GetComponent<LocalizationText>((int) EWidget.TitleText);
        titleText.Initialize(m_window);
        // Starts hidden until a HeroSkillSetPanel event shows it.
        SetActive(false);
        base.SetUIObject();
    }

    /// <summary>
    /// Steps back with wraparound: with 5 heroes and index 0, (0 - 1 + 5) % 5 gives 4. It relies on
    /// each hero's index equaling its list position.
    /// </summary>
    void ClickPrew(UIEvent obj)
    {
        if (null != selectHero)
        {
            HeroContainer instance = TemplateForContainer<HeroContainer, HeroInfo>.GetInstance();
            var count = instance.GetAllElementCount();
            var index = (selectHero.index - 1 + count) % count;
            instance.SetSelectedElement(instance.GetAllElement()[index]);          
        }
    }
    
    /// <summary>
    /// Steps forward with wraparound: with 5 heroes and index 4, (4 + 1) % 5 gives 0.
    /// </summary>
    void ClickNext(UIEvent obj)
    {
        if (null != selectHero)
        {
            HeroContainer instance = TemplateForContainer<HeroContainer, HeroInfo>.GetInstance();
            var count = instance.GetAllElementCount();
            var index = (selectHero.index + 1  ) % count;
            instance.SetSelectedElement(instance.GetAllElement()[index]);          
        }
    }

    /// <summary>
    /// Sends a SwitchSkillParam carrying the selected skill's rid as packet 8060 through the lobby
    /// client; the panel's own state is not changed here.
    /// </summary>
    void ClickEquipSkill(UIEvent obj)
    {
        SwitchSkillParam critParam = new SwitchSkillParam();
        critParam.SkillRId = selectHero.selectedSkill.GetRid();
        Network.Packet packet = Network.Packet.New((ushort) 8060, critParam);
        Network.CtiBaseNetworkClient<Network.CtiLobbyClient>.instance.Send(packet);
    }

    /// <summary>
    /// These registrations must stay in step with RemoveListener.
    /// </summary>
    protected override void RegisterListener()
    {
        EventManager.instance.RegisterListener<bool>(EventID.HeroSkillSetPanel,HeroSkillSetPanel);
        EventManager.instance.RegisterListener<List<HeroInfo>>(EventID.HeroSelected, RefressHero);
        EventManager.instance.RegisterListener<List<HeroSkillInfo>>(EventID.HeroSkillSelected,RefressSkill);
        base.RegisterListener();
    }

    protected override void RemoveListener()
    {
        EventManager.instance.RemoveListener<bool>(EventID.HeroSkillSetPanel, HeroSkillSetPanel);
        EventManager.instance.RemoveListener<List<HeroInfo>>(EventID.HeroSelected, RefressHero);
        EventManager.instance.RemoveListener<List<HeroSkillInfo>>(EventID.HeroSkillSelected,RefressSkill);
        base.RemoveListener();
    }

    void HeroSkillSetPanel(bool obj)
    {
        SetActive(obj);
    }

    void RefressSkill(List<HeroSkillInfo> obj)
    {
        RefressUI();
        
    }

    /// <summary>
    /// The hero is reread from the container instead of the event data, so hero and skill events
    /// lead to the same redraw.
    /// </summary>
    void RefressUI()
    {
        selectHero = TemplateForContainer<HeroContainer, HeroInfo>.GetInstance().GetSelectedElement();
        if (null != selectHero)
        {
            if (null != selectHero.selectedSkill)
            {
                nameText.Id = selectHero.selectedSkill.name;
                descripText.Id = selectHero.selectedSkill.descrip;
                // cd is divided by 1000 in integer arithmetic, so a cd of 2500 shows as "CD:2S".
                CDtext.text = "CD:" + selectHero.selectedSkill.cd / 1000 + "S";
                // Locked heroes get neither the equip button nor the equipped label, and they show
                // a different title text id.
                if (!selectHero.isLocked)
                {
                    EquipedSkillText.SetActive(selectHero.selectedSkill.isEquiped);
                    EquipSkillBtn.SetActive(!selectHero.selectedSkill.isEquiped);
                    titleText.Id = 19320;
                }
                else
                {
                    EquipedSkillText.SetActive(false);
                    EquipSkillBtn.SetActive(false);
                    titleText.Id = 19319;
                }
            }
            else
            {
                // With no selected skill, all texts are cleared and both equip controls are
                // hidden.
                nameText.Id =0;
                descripText.Id = 0;
                CDtext.text = string.Empty;
                titleText.Id = 0;
                EquipedSkillText.SetActive(false);
                EquipSkillBtn.SetActive(false);
            }
            // Sent for any selected hero, with or without a selected skill.
            EventManager.instance.BroadCast(EventID.HeroSelectedUpdate,selectHero);
        }       
    }
    
    void RefressHero(List<HeroInfo> obj)
    {
        RefressUI();
    }

    void OpenPanel()
    {
        SetActive(true);
    }
    

    public override void SetActive(bool isActive)
    {
        // Refreshes before showing so the panel never opens with stale content.
        if (isActive)
        {
            RefressHero(null);
        }
        base.SetActive(isActive);
    }
}
