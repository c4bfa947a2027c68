using System.Collections.Generic;
using io.dranonix.chiji.fbs;
using Chiji.Game.Data;
using Chiji.Game.Player;
using Chiji.cache.proxy_model;

/// <summary>
/// The buffs attached to a player (FightScenePM remotePlayers attachedBuffEffects: buff rid -> attached or not)
/// and what they change on the player. An instant buff (BuffWrapInfo.Instant) acts once and is dropped the
/// next frame.
/// </summary>
public class CtiBuffModule : CtiBaseModule
{
    // The buff that scales the weapons' recoil by its BuffSpecial.DataValue (see CtiBaseHotWeapon).
    private const int c_reduceRecoilBuff = 7;

    private List<int> m_buffs = new List<int>();
    private List<int> m_instantBuffs = new List<int>();

    public override void Init(CtiAbstractPlayer entity)
    {
        base.Init(entity);
        m_buffs.Clear();
        m_instantBuffs.Clear();

        RemoteFightPlayerPM remotePlayer = null;
        FightScenePM fightScenePM = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM();
        if (fightScenePM != null && fightScenePM.remotePlayers.TryGetValue(playerId, out remotePlayer))
        {
            UpdateBuffs(remotePlayer.attachedBuffEffects);
        }
    }

    public void UpdateBuffs(Dictionary<int, byte> attachedBuffEffects)
    {
        m_buffs.Clear();
        foreach (var pair in attachedBuffEffects)
        {
            if (pair.Value == 0)
            {
                continue;
            }
            m_buffs.Add(pair.Key);

            BuffWrapInfo info;
            if (Singleton<StaticDataManager>.instance._buffWrapInfoMap.TryGetValue(pair.Key, out info) && info.Instant.ToBool())
            {
                m_instantBuffs.Add(pair.Key);
            }
        }
        ApplyBuffs();
    }

    public void FrameTick(float deltaTime)
    {
        if (m_instantBuffs.Count == 0)
        {
            return;
        }
        for (int i = 0; i < m_instantBuffs.Count; ++i)
        {
            m_buffs.Remove(m_instantBuffs[i]);
        }
        m_instantBuffs.Clear();
        ApplyBuffs();
    }

    private void ApplyBuffs()
    {
        if (entity != null)
        {
            entity.isReduceRecoil = m_buffs.Contains(c_reduceRecoilBuff);
        }
    }

    public override void Release()
    {
        m_buffs.Clear();
        m_instantBuffs.Clear();
        base.Release();
    }
}
