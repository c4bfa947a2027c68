// Stand-in for the game's servers: the fight server's Titan mode (FightMode.TITAN). Each player owns a Titan from the
// start (TitanInfoList's row, TitanFirearmList's guns as its weapon modules, FightScenePM.remotePlayers[uid].spawnTitan
// and FightScenePM.vehicles), stands on the team's spawn point of the titan map with TitanFightConfig's initial hp and
// a loaded firearm in slot 1 (ServerTables' titan.playerFirearm; its reload refills it, as there is no pack ammo); the
// Titan energy fills with time up to TitanFightConfig.titanEnergy, from the fight's start and again from the Titan's
// destruction; SUMMON_TITAN brings the Titan where its master stands, whose client then drives it (recentOwnerUId) and
// sends its place in its snapshots; the Titan's guns switch (VEHICLE_WEAPON_CHANGE), fire (VEHICLE_WEAPON_SHOOT) and
// reload (VEHICLE_WEAPON_RELOAD, in TitanFirearm.reloadTime);
// their bullets' hits (BULLET_HIT) take ServerTables' titan.gunDamage off the players hit and off the Titans hit (shield
// first, then hp); a gun with no bullet class (the gatling) sends no hits, so its shot is traced here: from the Titan's
// muzzle (TitanInfo.muzzleOffset) along the shot's direction up to the gun's range, the first other-team Titan or
// player on foot within kShotRadius of that line takes the gun's damage the same way; a destroyed Titan is out
// (spawnTitan.isActive, its master let out at its last place) until its next summon brings it whole. A kill scores
// killManScore, a Titan destroyed killTitanScore; the fight ends when a team's score reaches fightScore, when its time
// runs out (the higher score wins) or when one team is left, with each player's TitanFightResultDTO (FightScenePM.titanResult).
using System;
using System.Collections.Generic;
using System.Linq;
using Chiji.Network;
using Chiji.Util;
using Google.FlatBuffers;
using Io.Dranonix.ChijiProtocol.Pb;
using io.dranonix.chiji.fbs;
using io.dranonix.chiji_protocol;
using PMI = Chiji.cache.proxy_model.ProxyModelIndex;

namespace Chiji.GameServer
{
    public class TitanGun
    {
        public int slot;
        public int uid;
        public TitanFirearm data;
        public int ammo;
        public DateTime reloadDone;     // a reload under way ends then
    }

    /// <summary>A player's Titan and the player's Titan-mode counts.</summary>
    public class Titan
    {
        public int uid;
        public TitanInfo data;
        public int hp;
        public int shield;
        public bool active;
        public float x, y, z;
        public int quat;
        public z_ServerSnapShot snapshot;   // its master's client's last state of it, while summoned (none once destroyed)
        public int activeSlot = -1;     // no gun in hand before the Titan is summoned
        public readonly List<TitanGun> guns = new List<TitanGun>();
        public int energy;
        public DateTime destroyed;      // the energy fills again from then
        public int score;
        public int killTitans;
        public int countdownSent = -1;  // the fight's countdown as last sent to the master
    }

    public partial class FightServer
    {
        const int kTitanUidBase = 700000;
        const float kShotRadius = 2f;   // metres from a traced shot's line within which a Titan or a player is hit

        static bool IsTitan(Fight f)
        {
            return f.mode == (int)FightMode.Titan;
        }

        /// <summary>The Titan-mode part of a new fight: the players' Titans, hp and spawn points (out of no plane).</summary>
        void TitanSetUp(Fight f)
        {
            TitanFightConfig tc = m_data.titanFightConfig;
            List<Spot> spots = m_tables.titan.spawnPoints;
            foreach (FightPlayer fp in f.players)
            {
                if (tc.ByteBuffer != null && tc.PlayerInitData.HasValue) fp.hp = tc.PlayerInitData.Value.CInitHp;
                int n = f.players.Where(o => o.team == fp.team).ToList().IndexOf(fp);
                fp.x = (spots.Count > 0 ? spots[fp.team % spots.Count].x : 0f) + 3f * n;
                fp.z = spots.Count > 0 ? spots[fp.team % spots.Count].z : 0f;
                fp.spawned = true;
                Firearms hand;
                if (m_data.firearms.TryGetValue(m_tables.titan.playerFirearm, out hand))
                {
                    fp.weapons[(int)WeaponSlotType.SLOT1] = new WeaponSlot { uid = f.nextItemUid++, rid = hand.Rid, ammo = hand.AmmoPerMag };
                }
                Titan t = new Titan { uid = kTitanUidBase + f.players.IndexOf(fp) + 1 };
                if (m_data.titans.Count > 0)
                {
                    t.data = m_data.titans[0];
                    t.hp = t.data.Hp;
                    t.shield = t.data.Shield;
                }
                foreach (TitanFirearm gun in m_data.titanFirearms)
                {
                    t.guns.Add(new TitanGun { slot = t.guns.Count, uid = f.nextItemUid++, data = gun, ammo = gun.AmmoPerMag });
                }
                fp.titan = t;
            }
        }

        /// <summary>RemoteFightPlayerPM's Titan-mode fields.</summary>
        PmFields TitanFields(FightPlayer fp, PmFields r)
        {
            Titan t = fp.titan;
            if (t == null)
            {
                return r;
            }
            return r
                .Int(PMI.FightScenePM_remotePlayers_titanEnergy, t.energy)
                .Int(PMI.FightScenePM_remotePlayers_score, t.score)
                .Int(PMI.FightScenePM_remotePlayers_killTitanCount, t.killTitans)
                .Child(PMI.FightScenePM_remotePlayers_spawnTitan, new PmFields()
                    .Int(PMI.FightScenePM_remotePlayers_spawnTitan_uid, t.uid)
                    .Int(PMI.FightScenePM_remotePlayers_spawnTitan_rid, t.data.Rid)
                    .Int(PMI.FightScenePM_remotePlayers_spawnTitan_hp, t.hp)
                    .Int(PMI.FightScenePM_remotePlayers_spawnTitan_shield, t.shield)
                    .Ints(PMI.FightScenePM_remotePlayers_spawnTitan_weaponModules, t.guns.Select(g => g.data.Rid))
                    .Bytes(PMI.FightScenePM_remotePlayers_spawnTitan_pos, Vec3Blob(t.x, t.y, t.z))
                    .Int(PMI.FightScenePM_remotePlayers_spawnTitan_quat, t.quat)
                    .Bool(PMI.FightScenePM_remotePlayers_spawnTitan_isActive, t.active));
        }

        /// <summary>FightScenePM's Titan-mode fields: the Titans as vehicles, the fight's countdown.</summary>
        PmFields TitanScene(Fight f, PmFields s)
        {
            if (!IsTitan(f))
            {
                return s;
            }
            return s
                .Elements(PMI.FightScenePM_vehicles, f.players.Where(p => !p.left).Select(TitanVehicle))
                .Int(PMI.FightScenePM_fightCountdown, Countdown(f));
        }

        PmFields TitanVehicle(FightPlayer fp)
        {
            Titan t = fp.titan;
            return new PmFields()
                .Int(PMI.FightScenePM_vehicles_uid, t.uid)
                .Int(PMI.FightScenePM_vehicles_rid, t.data.Rid)
                .Int(PMI.FightScenePM_vehicles_hp, t.hp)
                .Int(PMI.FightScenePM_vehicles_shield, t.shield)
                .Int(PMI.FightScenePM_vehicles_driverUId, t.active ? fp.uid : 0)
                .Int(PMI.FightScenePM_vehicles_recentOwnerUId, fp.uid)
                .Bytes(PMI.FightScenePM_vehicles_pos, Vec3Blob(t.x, t.y, t.z))
                .Int(PMI.FightScenePM_vehicles_dir, t.quat)
                .Elements(PMI.FightScenePM_vehicles_weaponSlot, t.guns.Select(g => new PmFields()
                    .Int(PMI.FightScenePM_vehicles_weaponSlot_slotIndex, g.slot)
                    .Int(PMI.FightScenePM_vehicles_weaponSlot_rid, g.data.Rid)
                    .Int(PMI.FightScenePM_vehicles_weaponSlot_uid, g.uid)
                    .Int(PMI.FightScenePM_vehicles_weaponSlot_curAmmo, g.ammo)))
                .Int(PMI.FightScenePM_vehicles_activeWeapon, t.activeSlot);
        }

        /// <summary>Seconds left of the fight (its whole time before it starts).</summary>
        int Countdown(Fight f)
        {
            double gone = f.started == default(DateTime) ? 0 : (DateTime.UtcNow - f.started).TotalSeconds;
            return Math.Max(0, (int)Math.Ceiling(m_tables.titan.fightSeconds - gone));
        }

        /// <summary>Each tick: the energy that filled, the guns whose reload is done, the countdown; the fight's end.</summary>
        void TitanTick(Fight f)
        {
            int max = m_data.titanFightConfig.ByteBuffer != null ? m_data.titanFightConfig.TitanEnergy : 0;
            DateTime now = DateTime.UtcNow;
            foreach (FightPlayer fp in f.players.Where(p => !p.left))
            {
                Titan t = fp.titan;
                DateTime from = t.destroyed > f.started ? t.destroyed : f.started;
                int energy = t.active ? 0 : Math.Min(max, (int)((now - from).TotalSeconds * m_tables.titan.energyPerSecond));
                if (energy != t.energy)
                {
                    t.energy = energy;
                    ToAll(f, o => new PmUpdate(PMI.FightScenePM).Int(PMI.FightScenePM_remotePlayers_titanEnergy, t.energy, fp.uid));
                }
                foreach (TitanGun g in t.guns.Where(g => g.reloadDone != default(DateTime) && now >= g.reloadDone))
                {
                    g.reloadDone = default(DateTime);
                    g.ammo = g.data.AmmoPerMag;
                    ToAll(f, o => new PmUpdate(PMI.FightScenePM).Int(PMI.FightScenePM_vehicles_weaponSlot_curAmmo, g.ammo, t.uid, g.slot));
                }
            }
            int left = Countdown(f);
            foreach (FightPlayer fp in f.players.Where(p => p.fetched && !p.left && p.titan.countdownSent != left))
            {
                fp.titan.countdownSent = left;
                SendPm(fp, new PmUpdate(PMI.FightScenePM).Int(PMI.FightScenePM_fightCountdown, left));
            }
            if (left == 0)
            {
                TitanEnd(f);
            }
        }

        /// <summary>The Titan-mode commands: true when handled.</summary>
        bool TitanCmd(Fight f, FightPlayer fp, CMDData c)
        {
            Titan t = fp.titan;
            switch (c.CmdType)
            {
                case CMDType.SUMMON_TITAN:
                {
                    int max = m_data.titanFightConfig.TitanEnergy;
                    if (t.active || t.energy < max) return true;
                    CMD_SUMMON_TITAN_Data d = CMD_SUMMON_TITAN_Data.GetRootAsCMD_SUMMON_TITAN_Data(Sub(c));
                    UnityEngine.Vector3 at = new compressed_64bit_postion().FromI64ToVector(d.Pos);
                    t.x = at.x;
                    t.y = at.y;
                    t.z = at.z;
                    t.quat = d.Quat;
                    t.hp = t.data.Hp;
                    t.shield = t.data.Shield;
                    t.active = true;
                    t.energy = 0;
                    t.activeSlot = 0;
                    ToAll(f, o => TitanHealth(fp)
                        .Int(PMI.FightScenePM_remotePlayers_titanEnergy, 0, fp.uid)
                        .Int(PMI.FightScenePM_vehicles_driverUId, fp.uid, t.uid)
                        .Int(PMI.FightScenePM_vehicles_recentOwnerUId, fp.uid, t.uid)
                        .Bytes(PMI.FightScenePM_vehicles_pos, Vec3Blob(t.x, t.y, t.z), t.uid)
                        .Int(PMI.FightScenePM_vehicles_dir, t.quat, t.uid)
                        .Int(PMI.FightScenePM_vehicles_activeWeapon, t.activeSlot, t.uid)
                        .Bytes(PMI.FightScenePM_remotePlayers_spawnTitan_pos, Vec3Blob(t.x, t.y, t.z), fp.uid)
                        .Int(PMI.FightScenePM_remotePlayers_spawnTitan_quat, t.quat, fp.uid)
                        .Bool(PMI.FightScenePM_remotePlayers_spawnTitan_isActive, true, fp.uid));
                    Log.Info("fight " + f.uid + ": " + fp.uid + " summons Titan " + t.uid + " at " + (int)t.x + "," + (int)t.y + "," + (int)t.z);
                    return true;
                }
                case CMDType.VEHICLE_WEAPON_CHANGE:
                {
                    int slot = CMD_VEHICLE_ChangeWeapon.GetRootAsCMD_VEHICLE_ChangeWeapon(Sub(c)).Slot;
                    if (!t.active || slot < 0 || slot >= t.guns.Count) return true;
                    t.activeSlot = slot;
                    ToAll(f, o => new PmUpdate(PMI.FightScenePM).Int(PMI.FightScenePM_vehicles_activeWeapon, slot, t.uid));
                    return true;
                }
                case CMDType.VEHICLE_WEAPON_SHOOT:
                {
                    CMD_VEHICLE_Shoot d = CMD_VEHICLE_Shoot.GetRootAsCMD_VEHICLE_Shoot(Sub(c));
                    if (!t.active || d.Slot < 0 || d.Slot >= t.guns.Count || t.guns[d.Slot].ammo <= 0) return true;
                    TitanGun g = t.guns[d.Slot];
                    g.ammo--;
                    ToAll(f, o => new PmUpdate(PMI.FightScenePM)
                        .Int(PMI.FightScenePM_vehicles_weaponSlot_curAmmo, g.ammo, t.uid, g.slot)
                        .Int(PMI.FightScenePM_vehicles_weaponSlot_shootNotify, d.Dir, t.uid, g.slot));
                    if (!g.data.BulletBeh.HasValue || string.IsNullOrEmpty(g.data.BulletBeh.Value.BehClass)) TitanShot(f, fp, g, d.Dir);
                    return true;
                }
                case CMDType.VEHICLE_WEAPON_RELOAD:
                {
                    int slot = CMD_VEHICLE_Reload.GetRootAsCMD_VEHICLE_Reload(Sub(c)).Slot;
                    if (!t.active || slot < 0 || slot >= t.guns.Count) return true;
                    TitanGun g = t.guns[slot];
                    if (g.reloadDone == default(DateTime) && g.ammo < g.data.AmmoPerMag)
                    {
                        g.reloadDone = DateTime.UtcNow.AddSeconds(g.data.ReloadTime);
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>BULLET_HIT of a Titan's gun: the gun's damage to each player and each Titan hit.</summary>
        void TitanBulletHit(Fight f, FightPlayer fp, CMD_BULLET_HIT_Data hit)
        {
            if (hit.WeaponSlot < 0 || hit.WeaponSlot >= fp.titan.guns.Count) return;
            int rid = fp.titan.guns[hit.WeaponSlot].data.Rid;
            int damage;
            m_tables.titan.gunDamage.TryGetValue(rid, out damage);
            for (int i = 0; i < hit.TargetListLength; ++i)
            {
                int uid = hit.TargetList(i).Value.TargetUId;
                FightPlayer owner = f.players.FirstOrDefault(p => p.titan.uid == uid);
                if (owner != null) HitTitan(f, fp, owner, rid, damage);
                else Hit(f, fp, uid, rid, damage, false, KillByType.Weapon);
            }
        }

        /// <summary>A traced shot (a gun with no bullet class): from the Titan's muzzle (its place and
        /// TitanInfo.muzzleOffset, the client's fire point) along the shot's direction (a compressed_quaternion, as the
        /// client sends it) up to the gun's range, the gun's damage to the first other-team Titan (at its muzzle) or
        /// player on foot (at his body's middle, 1 m up) within kShotRadius of the line.</summary>
        void TitanShot(Fight f, FightPlayer fp, TitanGun g, int dir)
        {
            Titan t = fp.titan;
            io.dranonix.chiji.fbs.Vec3? m = t.data.MuzzleOffset;
            UnityEngine.Vector3 muzzle = m.HasValue ? new UnityEngine.Vector3(m.Value.X, m.Value.Y, m.Value.Z) : UnityEngine.Vector3.zero;
            UnityEngine.Vector3 from = new UnityEngine.Vector3(t.x, t.y, t.z) + muzzle;
            UnityEngine.Vector3 along = new compressed_quaternion().FromI32ToQuaternion(dir) * UnityEngine.Vector3.forward;
            FightPlayer first = null;
            float nearest = g.data.Range;
            foreach (FightPlayer o in f.players.Where(p => p.team != fp.team && !p.left && (p.titan.active || !p.dead)))
            {
                UnityEngine.Vector3 at = o.titan.active ? new UnityEngine.Vector3(o.titan.x, o.titan.y, o.titan.z) + muzzle : new UnityEngine.Vector3(o.x, o.y + 1f, o.z);
                float s = UnityEngine.Vector3.Dot(at - from, along);
                if (s >= 0 && s <= nearest && (at - from - along * s).magnitude <= kShotRadius)
                {
                    first = o;
                    nearest = s;
                }
            }
            int damage;
            m_tables.titan.gunDamage.TryGetValue(g.data.Rid, out damage);
            if (first != null && first.titan.active) HitTitan(f, fp, first, g.data.Rid, damage);
            else if (first != null) Hit(f, fp, first.uid, g.data.Rid, damage, false, KillByType.Weapon);
        }

        /// <summary>A hit on a Titan: its shield takes the damage first, then its hp; at hp 0 it is destroyed.</summary>
        void HitTitan(Fight f, FightPlayer attacker, FightPlayer owner, int rid, int damage)
        {
            Titan t = owner.titan;
            if (!t.active || damage <= 0 || owner.team == attacker.team)
            {
                return;
            }
            int onShield = Math.Min(t.shield, damage);
            t.shield -= onShield;
            t.hp = Math.Max(0, t.hp - (damage - onShield));
            Log.Info("fight " + f.uid + ": " + attacker.uid + " hits Titan " + t.uid + " for " + damage + ", shield " + t.shield + ", hp " + t.hp);
            HitDTO hit = new HitDTO { Attack = attacker.uid, Target = t.uid, WeaponRId = rid, HitX = t.x, HitY = t.y, HitZ = t.z };
            ToAll(f, o => TitanHealth(owner).Msg(PMI.FightScenePM_hit, hit));
            if (t.hp > 0)
            {
                return;
            }
            t.active = false;
            t.destroyed = DateTime.UtcNow;
            t.snapshot = null;
            attacker.titan.killTitans++;
            ToAll(f, o => new PmUpdate(PMI.FightScenePM)
                .Int(PMI.FightScenePM_vehicles_driverUId, 0, t.uid)
                .Bytes(PMI.FightScenePM_remotePlayers_spawnTitan_pos, Vec3Blob(t.x, t.y, t.z), owner.uid)
                .Int(PMI.FightScenePM_remotePlayers_spawnTitan_quat, t.quat, owner.uid)
                .Bool(PMI.FightScenePM_remotePlayers_spawnTitan_isActive, false, owner.uid)
                .Int(PMI.FightScenePM_remotePlayers_killTitanCount, attacker.titan.killTitans, attacker.uid));
            Log.Info("fight " + f.uid + ": " + attacker.uid + " destroys Titan " + t.uid);
            TitanKill(f, attacker, m_data.titanFightConfig.KillTitanScore);
        }

        /// <summary>A Titan's hp and shield, on its vehicle and on its master's spawnTitan.</summary>
        static PmUpdate TitanHealth(FightPlayer owner)
        {
            Titan t = owner.titan;
            return new PmUpdate(PMI.FightScenePM)
                .Int(PMI.FightScenePM_vehicles_hp, t.hp, t.uid)
                .Int(PMI.FightScenePM_vehicles_shield, t.shield, t.uid)
                .Int(PMI.FightScenePM_remotePlayers_spawnTitan_hp, t.hp, owner.uid)
                .Int(PMI.FightScenePM_remotePlayers_spawnTitan_shield, t.shield, owner.uid);
        }

        /// <summary>A kill in Titan mode (a player or a Titan): the killer's score; the team that reaches the fight's
        /// score wins.</summary>
        void TitanKill(Fight f, FightPlayer killer, int points)
        {
            killer.titan.score += points;
            ToAll(f, o => new PmUpdate(PMI.FightScenePM).Int(PMI.FightScenePM_remotePlayers_score, killer.titan.score, killer.uid));
            if (TeamScore(f, killer.team) >= m_data.titanFightConfig.FightScore)
            {
                TitanEnd(f);
            }
        }

        int TeamScore(Fight f, int team)
        {
            return f.players.Where(p => p.team == team).Sum(p => p.titan.score);
        }

        /// <summary>The fight's end by score or time: the team with the highest score wins (none on a tie).</summary>
        void TitanEnd(Fight f)
        {
            if (f.over)
            {
                return;
            }
            f.over = true;
            int best = f.players.Max(p => TeamScore(f, p.team));
            List<int> top = f.players.Select(p => p.team).Distinct().Where(team => TeamScore(f, team) == best).ToList();
            foreach (FightPlayer fp in f.players)
            {
                fp.rank = top.Count == 1 && top[0] == fp.team ? 1 : 2;
                SendResult(f, fp);
            }
            m_fights.Remove(f.uid);
            Log.Info("fight " + f.uid + ": over, team score " + best);
        }

        /// <summary>FightScenePM.titanResult in place of FightScenePM.result: won with the first rank.</summary>
        PmUpdate TitanResult(FightResultDTO r)
        {
            TitanFightResultDTO t = new TitanFightResultDTO
            {
                IsWin = r.Rank == 1,
                Phase1Cash2 = r.Cash2,
                EndCash2 = r.Cash2,
                IsCash2WeeklyMax = r.IsCash2WeeklyMax,
                SceneUUId = r.SceneUUId,
            };
            return new PmUpdate(PMI.FightScenePM).Msg(PMI.FightScenePM_titanResult, t);
        }
    }
}
