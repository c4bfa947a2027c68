// Stand-in for the game's servers: what a fight player does beside moving, shooting and handling items, answered in
// the PM fields that the client's own local server (CtiDedicateServer) uses: using a supply (USE_ITEM: after the
// supply's UseTime the hp, then useItem_ACK; moving away or acting breaks it), the hero skill (CAST_SPELL:
// remotePlayers.clientAction CLIENT_ACTION_CAST_SKILL, attachedBuffEffects for the skill's duration,
// FightPlayerPM.skillCooldown), team marks (MARK: FightScenePM.mark to the team), knock-down and first aid while a
// teammate stands (PLAYER_ST_DYING, FIRST_AID: startFirstAid / firstAid_ACK; death when the dying time runs out or no
// teammate stands), and a dead player watching a teammate (E_WATCH_FIGHT).
using System;
using System.Collections.Generic;
using System.Linq;
using Google.FlatBuffers;
using Io.Dranonix.ChijiProtocol.Pb;
using io.dranonix.chiji.fbs;
using io.dranonix.chiji_protocol;
using PMI = Chiji.cache.proxy_model.ProxyModelIndex;

namespace Chiji.GameServer
{
    public partial class FightPlayer
    {
        public int useRid;              // the supply being used, 0 none
        public DateTime useEnd;
        public float useX, useZ;
        public int energy;
        public DateTime skillReady;
        public DateTime buffEnd;
        public readonly List<int> buffs = new List<int>();
        public bool dying;
        public DateTime dyingStart;
        public int knockedBy, knockWeapon;
        public KillByType knockBy;
        public int aidTarget;           // the teammate being revived, 0 none
        public DateTime aidEnd;
        public int watching;            // the teammate a dead player watches
        public FightResultDTO shownResult;  // the result sent at death while the team still fought
    }

    public partial class FightServer
    {
        /// <summary>The commands of this file; false for the others. Any command but standing, crouching, lying,
        /// marking or using breaks the use of a supply, as in the local server.</summary>
        bool Act(Fight f, FightPlayer fp, CMDData c)
        {
            switch (c.CmdType)
            {
                case CMDType.NO_CMD:
                case CMDType.STAND:
                case CMDType.CROUCH:
                case CMDType.GROVEL:
                    return false;
                case CMDType.USE_ITEM:
                    UseItem(f, fp, CMD_USE_ITEM_Data.GetRootAsCMD_USE_ITEM_Data(Sub(c)).Rid);
                    return true;
                case CMDType.MARK:
                    Mark(f, fp, CMD_MARK_Data.GetRootAsCMD_MARK_Data(Sub(c)));
                    return true;
            }
            StopUse(fp, false);
            switch (c.CmdType)
            {
                case CMDType.USE_ITEM_CANCEL:
                    return true;
                case CMDType.CAST_SPELL:
                    CastSkill(f, fp);
                    return true;
                case CMDType.FIRST_AID:
                    FirstAid(f, fp, CMD_FIRST_AID_Data.GetRootAsCMD_FIRST_AID_Data(Sub(c)).Uid);
                    return true;
                case CMDType.FIRST_AID_CANCEL:
                    StopAid(f, fp, false);
                    return true;
            }
            return false;
        }

        /// <summary>Each tick: supplies used up, buffs run out, first aid done, the dying bleed out.</summary>
        void UpdateActions(Fight f)
        {
            DateTime now = DateTime.UtcNow;
            float reach = m_data.fightConfig.ByteBuffer != null ? m_data.fightConfig.ActionTolerntDist : 2.5f;
            foreach (FightPlayer fp in f.players.Where(p => !p.dead && !p.left).ToList())
            {
                if (fp.useRid != 0 && (fp.x - fp.useX) * (fp.x - fp.useX) + (fp.z - fp.useZ) * (fp.z - fp.useZ) >= reach * reach)
                {
                    StopUse(fp, false);
                }
                if (fp.useRid != 0 && now >= fp.useEnd)
                {
                    StopUse(fp, true);
                }
                if (fp.buffs.Count > 0 && now >= fp.buffEnd)
                {
                    PmUpdate u = new PmUpdate(PMI.FightScenePM);
                    foreach (int buff in fp.buffs) u.MapSet(PMI.FightScenePM_remotePlayers_attachedBuffEffects, buff, 0, fp.uid);
                    fp.buffs.Clear();
                    ToAll(f, o => u);
                }
                if (fp.aidTarget != 0 && now >= fp.aidEnd)
                {
                    StopAid(f, fp, true);
                }
            }
            int maxHp = MaxHp();
            float dyingSeconds = m_tables.fight.dyingSeconds;
            foreach (FightPlayer t in f.players.Where(p => p.dying && !p.dead && !p.left).ToList())
            {
                bool teamOut = !f.players.Any(o => o.team == t.team && !o.dead && !o.left && !o.dying);
                int hp = teamOut ? 0 : (int)Math.Ceiling(maxHp * (1 - (now - t.dyingStart).TotalSeconds / dyingSeconds));
                if (hp <= 0)
                {
                    Hit(f, f.Get(t.knockedBy) ?? t, t.uid, t.knockWeapon, t.hp, false, t.knockBy);
                }
                else if (hp < t.hp)
                {
                    SetHp(f, t, hp);
                }
            }
        }

        void SetHp(Fight f, FightPlayer fp, int hp)
        {
            fp.hp = hp;
            ToAll(f, o => new PmUpdate(PMI.FightScenePM).Int(PMI.FightScenePM_remotePlayers_hp, fp.hp, fp.uid));
            SendPm(fp, new PmUpdate(PMI.FightPlayerPM).Int(PMI.FightPlayerPM_hp, fp.hp));
        }

        #region supplies

        /// <summary>USE_ITEM: a supply of the backpack starts being used; refused (useItem_ACK false) while dying
        /// or when the hp is already at the supply's UseHpLimit.</summary>
        void UseItem(Fight f, FightPlayer fp, int rid)
        {
            Supply s;
            SceneItem bag;
            if (!m_data.supplies.TryGetValue(rid, out s) || !fp.backpack.TryGetValue(rid, out bag) || fp.dying
                || fp.hp >= MaxHp() * s.UseHpLimit)
            {
                Log.Info("fight " + f.uid + ": " + fp.uid + " may not use " + rid + " (hp " + fp.hp + ")");
                SendPm(fp, new PmUpdate(PMI.FightPlayerPM).Bool(PMI.FightPlayerPM_useItem_ACK, false));
                return;
            }
            fp.useRid = rid;
            fp.useEnd = DateTime.UtcNow.AddSeconds(s.UseTime);
            fp.useX = fp.x;
            fp.useZ = fp.z;
            Log.Info("fight " + f.uid + ": " + fp.uid + " uses " + rid);
        }

        /// <summary>The supply in use takes effect (done) or is broken off: hp and energy by the local server's rule
        /// (HpPlus up to UseHpLimit of the max, then at least HpPlusTo of the max), one fewer in the backpack; then
        /// useItem_ACK, which ends the client's progress bar.</summary>
        void StopUse(FightPlayer fp, bool done)
        {
            if (fp.useRid == 0)
            {
                return;
            }
            int rid = fp.useRid;
            fp.useRid = 0;
            if (done)
            {
                Supply s = m_data.supplies[rid];
                int maxHp = MaxHp();
                int hp = fp.hp;
                if (s.HpPlus > 0) hp = Math.Min(hp + s.HpPlus, (int)(maxHp * s.UseHpLimit));
                if (s.HpPlusTo > 0.001f) hp = Math.Max((int)Math.Round(maxHp * s.HpPlusTo, MidpointRounding.AwayFromZero), hp);
                if (s.EnergyPlus > 0)
                {
                    FightConfig fc = m_data.fightConfig;
                    int maxEnergy = fc.ByteBuffer != null && fc.PlayerInitData.HasValue ? fc.PlayerInitData.Value.CMaxEnergy : 100;
                    fp.energy = Math.Min(fp.energy + s.EnergyPlus, maxEnergy);
                    SendPm(fp, new PmUpdate(PMI.FightPlayerPM).Int(PMI.FightPlayerPM_energy, fp.energy));
                }
                TakeFromBackpack(fp, rid, 1);
                if (hp != fp.hp) SetHp(fp.fight, fp, hp);
                Log.Info("fight " + fp.fight.uid + ": " + fp.uid + " used " + rid + ", hp " + fp.hp);
            }
            SendPm(fp, new PmUpdate(PMI.FightPlayerPM).Bool(PMI.FightPlayerPM_useItem_ACK, done));
        }

        #endregion

        #region skill and marks

        /// <summary>CAST_SPELL: the carried skill, once its cooldown (Skill.cd, ms) is over: the cast to everyone,
        /// its effects (Skill.data.effects) attached for Skill.duration, the cooldown to the caster.</summary>
        void CastSkill(Fight f, FightPlayer fp)
        {
            Skill skill;
            if (!m_data.skills.TryGetValue(fp.player.equipSkill, out skill) || fp.dying)
            {
                return;
            }
            DateTime now = DateTime.UtcNow;
            if (now < fp.skillReady)
            {
                Log.Info("fight " + f.uid + ": " + fp.uid + " skill " + skill.Rid + " cooling down for " + (int)(fp.skillReady - now).TotalSeconds + " s");
                return;
            }
            fp.skillReady = now.AddMilliseconds(skill.Cd);
            fp.buffEnd = now.AddMilliseconds(skill.Duration);
            PmUpdate u = new PmUpdate(PMI.FightScenePM)
                .Int(PMI.FightScenePM_remotePlayers_castSkill_RemainTime, (int)skill.Duration, fp.uid)
                .Int(PMI.FightScenePM_remotePlayers_clientAction, (int)ClientAction.CLIENT_ACTION_CAST_SKILL, fp.uid);
            for (int i = 0; skill.Data.HasValue && i < skill.Data.Value.EffectsLength; ++i)
            {
                int buff = skill.Data.Value.Effects(i);
                fp.buffs.Add(buff);
                u.MapSet(PMI.FightScenePM_remotePlayers_attachedBuffEffects, buff, 1, fp.uid);
            }
            ToAll(f, o => u);
            SendPm(fp, new PmUpdate(PMI.FightPlayerPM).Int(PMI.FightPlayerPM_skillCooldown, skill.Cd));
            Log.Info("fight " + f.uid + ": " + fp.uid + " casts skill " + skill.Rid);
        }

        /// <summary>MARK: the mark (map signal, item, alarm ...) to the player's team, as the local server sets it.</summary>
        void Mark(Fight f, FightPlayer fp, CMD_MARK_Data d)
        {
            PlayerMarkDTO mark = new PlayerMarkDTO { PlayerUId = fp.uid, X = d.X, Y = d.Y, Dir = d.Dir, MarkType = d.MarkType };
            foreach (FightPlayer o in f.players.Where(p => p.team == fp.team && p.fetched && !p.left))
            {
                SendPm(o, new PmUpdate(PMI.FightScenePM).Msg(PMI.FightScenePM_mark, mark));
            }
            Log.Info("fight " + f.uid + ": " + fp.uid + " marks " + d.MarkType + " at " + d.X + "," + d.Y + " of the map");
        }

        #endregion

        #region knock-down and first aid

        /// <summary>In the team modes (Team2, Team4), a player at hp 0 while a teammate still stands is knocked down
        /// (PLAYER_ST_DYING) rather than killed: full hp that bleeds away over the dying time. False when the player dies.</summary>
        bool KnockDown(Fight f, FightPlayer attacker, FightPlayer t, int weaponRid, KillByType by)
        {
            if ((f.mode != (int)FightMode.Team2 && f.mode != (int)FightMode.Team4)
                || t.dying || !f.players.Any(o => o.team == t.team && o != t && !o.dead && !o.left && !o.dying))
            {
                return false;
            }
            t.dying = true;
            t.dyingStart = DateTime.UtcNow;
            t.knockedBy = attacker.uid;
            t.knockWeapon = weaponRid;
            t.knockBy = by;
            StopUse(t, false);
            StopAid(f, t, false);
            foreach (FightPlayer aider in f.players.Where(p => p.aidTarget == t.uid).ToList())
            {
                StopAid(f, aider, false);
            }
            ToAll(f, o => new PmUpdate(PMI.FightScenePM).Int(PMI.FightScenePM_remotePlayers_playerState, (int)PlayerState.PLAYER_ST_DYING, t.uid));
            SetHp(f, t, MaxHp());
            Log.Info("fight " + f.uid + ": " + t.uid + " knocked down by " + attacker.uid);
            return true;
        }

        /// <summary>FIRST_AID: a teammate standing by a dying player starts reviving him (FirstAidWaitTime).</summary>
        void FirstAid(Fight f, FightPlayer fp, int uid)
        {
            FightPlayer t = f.Get(uid);
            if (t == null || !t.dying || t.dead || t.team != fp.team || fp.dying || fp.aidTarget != 0 || !Near(fp, t.x, t.y, t.z))
            {
                SendPm(fp, new PmUpdate(PMI.FightPlayerPM).Bool(PMI.FightPlayerPM_firstAid_ACK, false));
                return;
            }
            fp.aidTarget = t.uid;
            fp.aidEnd = DateTime.UtcNow.AddSeconds(m_data.fightConfig.ByteBuffer != null ? m_data.fightConfig.FirstAidWaitTime : 10f);
            ToAll(f, o => new PmUpdate(PMI.FightScenePM).Int(PMI.FightScenePM_remotePlayers_clientAction, (int)ClientAction.CLIENT_ACTION_USE, fp.uid));
            SendPm(t, new PmUpdate(PMI.FightPlayerPM).Bool(PMI.FightPlayerPM_startFirstAid, true));
            Log.Info("fight " + f.uid + ": " + fp.uid + " revives " + t.uid);
        }

        /// <summary>First aid done (the teammate stands again with the revived hp) or broken off; firstAid_ACK ends both bars.</summary>
        void StopAid(Fight f, FightPlayer fp, bool done)
        {
            if (fp.aidTarget == 0)
            {
                return;
            }
            FightPlayer t = f.Get(fp.aidTarget);
            fp.aidTarget = 0;
            done = done && t.dying && !t.dead && !t.left && Near(fp, t.x, t.y, t.z);
            if (done)
            {
                t.dying = false;
                ToAll(f, o => new PmUpdate(PMI.FightScenePM).Int(PMI.FightScenePM_remotePlayers_playerState, (int)PlayerState.PLAYER_ST_STAND, t.uid));
                SetHp(f, t, m_tables.fight.revivedHp);
                Log.Info("fight " + f.uid + ": " + t.uid + " revived by " + fp.uid);
            }
            ToAll(f, o => new PmUpdate(PMI.FightScenePM).Int(PMI.FightScenePM_remotePlayers_clientAction, (int)ClientAction.CLIENT_ACTION_FINISH_USE, fp.uid));
            SendPm(fp, new PmUpdate(PMI.FightPlayerPM).Bool(PMI.FightPlayerPM_firstAid_ACK, done));
            SendPm(t, new PmUpdate(PMI.FightPlayerPM).Bool(PMI.FightPlayerPM_firstAid_ACK, done));
        }

        #endregion

        #region watching and the team's result

        /// <summary>E_WATCH_FIGHT: a dead player watches a teammate who still fights; he sees what that teammate sees.</summary>
        void Watch(Fight f, FightPlayer fp, WatchFightParam w)
        {
            FightPlayer t = f.Get(w.PlayerUId);
            if (!fp.dead || t == null || t.team != fp.team || t.dead || t.left)
            {
                return;
            }
            fp.watching = t.uid;
            SendPm(fp, new PmUpdate(PMI.FightScenePM).Ints(PMI.FightScenePM_aoi, f.players.Where(p => !p.left).Select(p => p.uid)));
            Log.Info("fight " + f.uid + ": " + fp.uid + " watches " + t.uid);
        }

        /// <summary>The team is out or the fight over: the teammates whose result came at their death get its
        /// amend, at the team's rank.</summary>
        void AmendTeam(Fight f, FightPlayer fp)
        {
            foreach (FightPlayer o in f.players.Where(p => p.team == fp.team && p.shownResult != null && !p.resultSent).ToList())
            {
                o.rank = fp.rank;
                SendResult(f, o);
            }
        }

        /// <summary>The amend of the result a player had at his death (resultAmend: the team's rank and the cash
        /// that rank adds), and the lobby's status, stats and cash by the team's rank.</summary>
        void Amend(Fight f, FightPlayer fp, FightResultDTO r)
        {
            FightAmendResultDTO amend = new FightAmendResultDTO { SceneUUId = f.uuid, AmendCash2 = r.Cash2 - fp.shownResult.Cash2, EndRank = r.Rank };
            SendPm(fp, new PmUpdate(PMI.FightScenePM).Msg(PMI.FightScenePM_resultAmend, amend));
            if (fp.player.fight == f)
            {
                m_lobby.FightEnded(fp.player, r, f.mode, f.players.Count);
            }
        }

        #endregion
    }
}
