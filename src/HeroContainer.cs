/*
 * Builds and keeps the hero list for the hero screens from static agent data and the player proxy
 * model. InitContainer subscribes to four proxy-model handlers and then runs SetData, SetAgentData
 * and SetSkillData once. SetData rebuilds every HeroInfo, while the other two only refresh
 * equipped flags on existing entries. Changes go out as HeroSelected and HeroSkillSelected
 * broadcasts, which the grids and the skill panel listen to. Sprites are cached by rid across
 * rebuilds, and ClearMQWhileClose must undo every subscription that InitContainer makes.
 */
using System;
using System.Collections.Generic;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using UnityEngine;
using Chiji.Game.Data;
using io.dranonix.chiji.fbs;

public class HeroContainer : TemplateForContainer<HeroContainer,HeroInfo>,IContainerManager
{
    /// <summary>
    /// Lazy caches keyed by rid, filled by GetHeroSprite and GetSkillSprite and emptied in
    /// ClearConitainer.
    /// </summary>
    private Dictionary<int, Sprite> heroSprite = new Dictionary<int, Sprite>();
    private Dictionary<int, Sprite> skillSprite = new Dictionary<int, Sprite>();
    /// <summary>
    /// Running counter that SetData copies into HeroInfo.index; the skill panel's previous and next
    /// buttons rely on index equaling the element's list position.
    /// </summary>
    private int index = 0;
    /// <summary>
    /// When set, the next agent update that finds the equipped hero in the list shows a
    /// confirmation message once and then clears the flag.
    /// </summary>
    public bool IsBuyHeroSet = false;

	public override void InitContainer ()
	{
        elementList = new List<HeroInfo>();
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[20031].BubbleEventHandler +=
            SetData;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[20033].BubbleEventHandler +=
            SetData;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[20034].BubbleEventHandler +=
            SetSkillData;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[20032].BubbleEventHandler +=
            SetAgentData;
        // SetData must run first, because the other two methods do nothing while the list is
        // empty.
        SetData(null);
	    SetAgentData(null);
	    SetSkillData(null);
    
        base.InitContainer();
	}

    /// <summary>
    /// Only the element whose rid equals pm.equipAgent gets isGoOn true: with equipAgent 5, rid 5
    /// is on and all others are off. If no element has that rid, the flags stay as they were, but
    /// HeroSelected is still broadcast.
    /// </summary>
    void SetAgentData(Chiji.Network.ProxyModelUpdateEvent bubbleEvent)
    {
        if (null != elementList && GetAllElementCount() > 0)
        {
            Chiji.cache.proxy_model.PlayerPM pm = ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM();
            HeroInfo bufferInfo = GetElementByRid(pm.equipAgent);
            if (null != bufferInfo)
            {
                for (int i = 0; i < GetAllElementCount(); i++)
                {
                    GetAllElement()[i].isGoOn = pm.equipAgent == GetAllElement()[i].GetRid();
                }
                if (IsBuyHeroSet)
                {
                    MessageBox.Show(19059, 19294, EMsgBtnType.Confirm);
                    IsBuyHeroSet = false;
                }
            }
            EventManager.instance.BroadCast(EventID.HeroSelected, GetAllElement());
        }
    }
    /// <summary>
    /// Recomputes isEquiped on every skill of every hero against pm.equipSkill, then broadcasts the
    /// selected hero's skills. A selected element must therefore exist whenever the list is
    /// non-empty.
    /// </summary>
    void SetSkillData(Chiji.Network.ProxyModelUpdateEvent bubbleEvent)
    {
        if (null != elementList && GetAllElementCount() > 0)
        {
            Chiji.cache.proxy_model.PlayerPM pm = ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM();
                for (int j = 0; j < GetAllElementCount(); j++)
                {
                    for (int i = 0; i < GetAllElement()[j].skills.Count; i++)
                    {
                        GetAllElement()[j].skills[i].isEquiped = GetAllElement()[j].skills[i].GetRid() ==
                                                                pm.equipSkill;
                    }

                }
            EventManager.instance.BroadCast(EventID.HeroSkillSelected, GetSelectedElement().skills);
        }
    }

    /// <summary>
    /// Returns null when the rid has no static skill record, and callers skip that skill. The
    /// sprite goes through the skill sprite cache.
    /// </summary>
    HeroSkillInfo getHeroSkill(int rid)
    {
        Chiji.cache.proxy_model.PlayerPM pm = ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM();
        HeroSkillInfo heroSkill = new HeroSkillInfo();
        heroSkill.SetRid(rid);
        Skill skillData = StaticDataManager.instance.getSkill(rid);
        if (null != skillData.ByteBuffer)
        {
            heroSkill.name = skillData.Title;
            heroSkill.descrip = skillData.Describe;
            heroSkill.cd = skillData.Cd;
            heroSkill.sprite = GetSkillSprite(heroSkill.GetRid());
            heroSkill.isEquiped = pm.equipSkill == heroSkill.GetRid();
            return heroSkill;
        }
        return null;
    }
    
    /// <summary>
    /// Discards all elements and rebuilds them from the static agent map, keeping only agents whose
    /// Equal field is 0, in the map's enumeration order.
    /// </summary>
    void SetData(Chiji.Network.ProxyModelUpdateEvent bubbleEvent)
    {
        ClearAllElement();
        Chiji.cache.proxy_model.PlayerPM pm = ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM();
        var itor = StaticDataManager.instance.getAgentMap().GetEnumerator();
        index = 0;
        while (itor.MoveNext())
        {
            Agent data = itor.Current.Value;
            if (0 == data.Equal)
            {
                HeroInfo info = new HeroInfo();
                info.SetRid(data.Rid);
                info.name = data.Art.Value.Title;
                // Gender 0 maps to true.
                info.gender = data.Gender == 0;
                info.descrip = data.Art.Value.Describe;
                info.isGoOn = pm.equipAgent == info.GetRid();
                // A hero is locked when its rid is absent from the player's owned agents.
                info.isLocked = !pm.agents.Contains(info.GetRid());
                info.GoldNum = data.Cash1;
                info.SiliverNum = data.Cash2;
                info.index = index;
                info.sprite = GetHeroSprite(info.GetRid());
                // An unlocked hero collects the skills of every owned agent's static record plus
                // the player's own skills list. A locked hero lists only the skills on its own
                // agent record.
                if (!info.isLocked)
                {
                    for (int j = 0; j < pm.agents.Count; j++)
                    {
                        Agent agentData = StaticDataManager.instance.getAgent(pm.agents[j]);
                        if (agentData.ByteBuffer != null)
                        {
                            for (int i = 0; i < agentData.SkillLength; i++)
                            {
                                HeroSkillInfo heroSkill = getHeroSkill(agentData.Skill(i));
                                if (null != heroSkill)
                                {
                                    info.skills.Add(heroSkill);
                                }
                            }
                        }
                    }
                    for (int k = 0; k < pm.skills.Count; k++)
                    {
                        HeroSkillInfo heroSkill = getHeroSkill(pm.skills[k]);
                        if (null != heroSkill)
                        {
                            info.skills.Add(heroSkill);
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < data.SkillLength; i++)
                    {
                        HeroSkillInfo heroSkill = getHeroSkill(data.Skill(i));
                        if (null != heroSkill)
                        {
                            info.skills.Add(heroSkill);
                        }
                    }
                }
                // A hero with skills defaults to its first one so the skill panel has something to
                // show. A hero without skills keeps a null selectedSkill.
                if (null == info.selectedSkill && info.skills.Count > 0)
                {
                    info.selectedSkill = info.skills[0];
                }
                AddElement(info);
                // The first added hero becomes the selection when there is none. Otherwise the
                // rebuilt entry with the selected rid replaces the old object, so the selection
                // survives a rebuild. Each SetSelectedElement call broadcasts both events.
                if (null == selectedElement)
                {
                    SetSelectedElement(GetAllElement()[0]);
                }
                else
                {
                    if (info.GetRid() == GetSelectedElement().GetRid())
                    {
                        SetSelectedElement(info);
                    }
                }
                // The counter only advances for kept agents, so indices have no gaps.
                index++;
            }
        }

        EventManager.instance.BroadCast(EventID.HeroSelected, GetAllElement());
    }


    public override void ClearMQWhileClose()
    {
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[20031].BubbleEventHandler -= SetData;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[20033].BubbleEventHandler -= SetData;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[20034].BubbleEventHandler -= SetSkillData;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[20032].BubbleEventHandler -= SetAgentData;
        base.ClearMQWhileClose();
    }


    public override void ClearConitainer()
    {
        heroSprite.Clear();
        skillSprite.Clear();
        base.ClearConitainer();
    }

    /// <summary>
    /// Stores the choice on the selected hero and rebroadcasts its skills so skill cells redraw
    /// their selected markers.
    /// </summary>
    public void SetSelectedSkill(HeroSkillInfo info)
    {
        GetSelectedElement().selectedSkill = info;
        EventManager.instance.BroadCast(EventID.HeroSkillSelected,GetSelectedElement().skills);
    }

    /// <summary>
    /// Returns the first hero whose skill list contains the rid, or null.
    /// </summary>
    public HeroInfo getHeroBuySkillID(int rid)
    {
        for (int i = 0; i < GetAllElementCount(); i++)
        {
            HeroInfo info = GetAllElement()[i];
            for (int j = 0; j < info.skills.Count; j++)
            {
                if(info.skills[j].GetRid() == rid)
                {
                    return info;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Every selection change also notifies the hero grid and the skill grid.
    /// </summary>
    public override void SetSelectedElement(HeroInfo element)
    {
        base.SetSelectedElement(element);
        EventManager.instance.BroadCast(EventID.HeroSelected, GetAllElement());
        EventManager.instance.BroadCast(EventID.HeroSkillSelected, GetSelectedElement().skills);
    }

    /// <summary>
    /// A result is cached after the first successful lookup. A missing agent record or missing Art
    /// returns null and is not cached, so it is looked up again on the next call.
    /// </summary>
    public Sprite GetHeroSprite(int rid)
    {
        if (heroSprite.ContainsKey(rid))
        {
            return heroSprite[rid];
        }
        Agent data = StaticDataManager.instance.getAgent(rid);
        if (null != data.ByteBuffer)
        {
            if (data.Art.HasValue)
            {
                heroSprite.Add(rid, UISpriteUtility.GetSprite(data.Art.Value.Icon));
                return heroSprite[rid];
            }
        }
        return null;
    }

    /// <summary>
    /// Same caching as GetHeroSprite, using the skill record's Icon.
    /// </summary>
    public Sprite GetSkillSprite(int rid)
    {
        if (skillSprite.ContainsKey(rid))
        {
            return skillSprite[rid];
        }
        Skill data = StaticDataManager.instance.getSkill(rid);
        if (null != data.ByteBuffer)
        {
            skillSprite.Add(rid,UISpriteUtility.GetSprite(data.Icon));
            return skillSprite[rid];
        }
        return null;
    }

    protected override int GetComparer(HeroInfo t1, HeroInfo t2)
    {
        return base.GetComparer(t1, t2);
    }

}
