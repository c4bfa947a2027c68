/*
 * Casts the skill a player carries, at most once per cool-down; GetSkillID reads its id from the
 * player's remote entry in the fight scene. getSkill loads Skill rows from the static data on
 * first use and caches them by id, and UseSkill sends the cast and starts the cool-down that
 * FrameTick counts down.
 */
global using CitSkillModule = CtiSkillModule;

using System.Collections.Generic;
using io.dranonix.chiji.fbs;
using Chiji.Game.Data;
using Chiji.Game.Player;
using Chiji.cache.proxy_model;

/// <summary>
/// The skill a player carries into the battle (FightScenePM remotePlayers carriedSkillRId): its data from the
/// Skill table, and casting it (CAST_SPELL), at most once per cool-down.
/// </summary>
public class CtiSkillModule : CtiBaseModule
{
    private Dictionary<int, CtiSkillBase> m_skills = new Dictionary<int, CtiSkillBase>();
    private float m_cdLeftTime;

    public override void Init(CtiAbstractPlayer entity)
    {
        base.Init(entity);
        m_skills.Clear();
        m_cdLeftTime = 0.0f;
    }

    public int GetSkillID()
    {
        RemoteFightPlayerPM remotePlayer = null;
        FightScenePM fightScenePM = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM();
        if (fightScenePM != null && fightScenePM.remotePlayers.TryGetValue(playerId, out remotePlayer))
        {
            return remotePlayer.carriedSkillRId;
        }
        // Returns 0 when there is no fight scene or no entry for this player.
        return 0;
    }

    public CtiSkillBase getSkill(int skillId)
    {
        CtiSkillBase skill = null;
        if (!m_skills.TryGetValue(skillId, out skill))
        {
            Skill info = Singleton<StaticDataManager>.instance.getSkill(skillId);
            // Rows without a buffer or Data are not cached, so null comes back and the next call
            // looks the row up again.
            if (info.ByteBuffer != null && info.Data.HasValue)
            {
                skill = new CtiSkillBase(info);
                m_skills.Add(skillId, skill);
            }
        }
        return skill;
    }

    public void UseSkill(int skillId)
    {
        if (m_cdLeftTime > 0.0f)
        {
            return;
        }
        CtiSkillBase skill = getSkill(skillId);
        if (skill == null)
        {
            return;
        }
        CtiCommoncmd.instance.SendUserSkill();
        // Cd is in milliseconds: 1500 gives 1.5 seconds.
        m_cdLeftTime = skill.Data.Cd / 1000f;
    }

    public void FrameTick(float deltaTime)
    {
        if (m_cdLeftTime > 0.0f)
        {
            m_cdLeftTime -= deltaTime;
        }
    }
}
