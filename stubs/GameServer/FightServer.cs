// Stand-in for the game's servers: the fight server on the RakNet link (the project's RakNetUdpWrapper as its peer,
// UDP on the lobby's port number). Handshake 37/38, FightScenePM and FightPlayerPM for the matched players, loading
// and scene start, snapshot acks, time sync, hits and damage from the clients' shots, bullet hits and grenades, and
// each player's FightResultDTO when the fight ends (one player or team left, or the players leave).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Calrorel.Network;
using Google.FlatBuffers;
using Google.Protobuf;
using Io.Dranonix.ChijiProtocol.Pb;
using io.dranonix.chiji.fbs;
using io.dranonix.chiji_protocol;
using CC = io.dranonix.chiji_protocol.ChijiChannel;
using CH = io.dranonix.common_protocol.Channel;
using PMI = Chiji.cache.proxy_model.ProxyModelIndex;

namespace Chiji.GameServer
{
    public class FightPlayer
    {
        public Player player;
        public int uid;
        public int team;            // index of the team (group) in the fight
        public ulong guid;
        public bool authed;
        public bool fetched;
        public bool loaded;
        public bool left;
        public int hp;
        public int kills;
        public bool dead;
        public int rank;
        public int whoKilled;
        public int killWeapon;
        public bool killHead;
        public KillByType killBy;
        public int weaponRid;       // slot 1's firearm
        public int ammo;
        public float x, y, z;       // last known position (spawn, then the client's grenade/throw reports)
        public DateTime joined = DateTime.UtcNow;
        public DateTime diedAt;
        public readonly List<int> acks = new List<int>();
        public bool resultSent;
    }

    public class Fight
    {
        public int uid;
        public long uuid;
        public int mode;
        public int sceneStatus;     // SceneState: 0 init, 1 loading, 2 start
        public DateTime created = DateTime.UtcNow;
        public DateTime started;
        public int frame;
        public bool over;
        public readonly List<FightPlayer> players = new List<FightPlayer>();
        public int grenadeSeq;

        public FightPlayer Get(int uid)
        {
            return players.FirstOrDefault(p => p.uid == uid);
        }

        public int Teams { get { return players.Select(p => p.team).Distinct().Count(); } }
    }

    public class FightServer
    {
        const int kTickMs = 60;
        const int kLoadingTimeoutSeconds = 60;
        const int kNoShowSeconds = 120;

        readonly Lobby m_lobby;
        readonly StaticData m_data;
        readonly string m_host;
        readonly int m_port;
        readonly Dictionary<int, Fight> m_fights = new Dictionary<int, Fight>();
        readonly Dictionary<ulong, FightPlayer> m_byGuid = new Dictionary<ulong, FightPlayer>();
        readonly Random m_random = new Random();
        RakNetPeer m_peer;
        Thread m_thread;
        volatile bool m_running;
        int m_nextFight = 1;

        public FightServer(Lobby lobby, StaticData data, string host, int port)
        {
            m_lobby = lobby;
            m_data = data;
            m_host = host;
            m_port = port;
        }

        public string Host { get { return m_host; } }
        public int Port { get { return m_port; } }

        public bool Start()
        {
            if (RakNetNativeHelper.gNativeHelper == null)
            {
                RakNetNativeHelper.gNativeHelper = new RakNetUdpWrapper();
            }
            m_peer = RakNetPeer.Create();
            if (m_peer == null)
            {
                return false;
            }
            RakNet.StartupResult r = m_peer.Startup(m_host, (ushort)m_port, 256);
            if (r != RakNet.StartupResult.RAKNET_STARTED)
            {
                Log.Warn("fight: UDP " + m_host + ":" + m_port + " not started: " + r);
                return false;
            }
            m_peer.SetMaximumIncomingConnections(256);
            m_peer.evt_OnConnected = (c, reason) => Log.Info("fight: link " + c.guid + " connected");
            m_peer.evt_OnClosed = OnClosed;
            m_peer.evt_OnPacketReceived = OnPacket;
            m_running = true;
            m_thread = new Thread(Loop) { IsBackground = true, Name = "fight" };
            m_thread.Start();
            return true;
        }

        public void Stop()
        {
            m_running = false;
            if (m_thread != null) m_thread.Join(1000);
            if (m_peer != null) m_peer.Shutdown();
        }

        void Loop()
        {
            DateTime nextTick = DateTime.UtcNow;
            while (m_running)
            {
                try
                {
                    while (m_peer.ReceivePacket())
                    {
                    }
                    if (DateTime.UtcNow >= nextTick)
                    {
                        nextTick = DateTime.UtcNow.AddMilliseconds(kTickMs);
                        lock (m_lobby.Gate)
                        {
                            foreach (Fight f in m_fights.Values.ToList())
                            {
                                Tick(f);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Warn("fight: " + e);
                }
                Thread.Sleep(2);
            }
        }

        #region sending

        void Send(FightPlayer fp, int channel, byte[] payload)
        {
            if (fp.left || !fp.authed)
            {
                return;
            }
            byte[] frame = Wire.FightFrame(channel, payload);
            m_peer.Send(frame, frame.Length, fp.guid);
        }

        void Send(FightPlayer fp, int channel, IMessage m)
        {
            Send(fp, channel, m.ToByteArray());
        }

        void SendPm(FightPlayer fp, PmUpdate u)
        {
            if (!u.IsEmpty) Send(fp, (int)CH.E_PM_UPDATE, u.Pack());
        }

        void ToAll(Fight f, Func<FightPlayer, PmUpdate> make)
        {
            foreach (FightPlayer fp in f.players)
            {
                if (fp.fetched && !fp.left) SendPm(fp, make(fp));
            }
        }

        static byte[] Vec3Blob(float x, float y, float z)
        {
            FlatBufferBuilder b = new FlatBufferBuilder(32);
            b.Finish(io.dranonix.chiji_protocol.Vec3.CreateVec3(b, x, y, z).Value);
            return b.SizedByteArray();
        }

        #endregion

        #region fights

        /// <summary>A fight for the matched groups (each group one team), with spawn points around the map's centre.</summary>
        public Fight CreateFight(int mode, List<List<Player>> groups)
        {
            Fight f = new Fight { uid = m_nextFight++, mode = mode, sceneStatus = 1 };
            f.uuid = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() * 1000 + f.uid;
            int maxHp = MaxHp();
            Firearms? gun = m_data.firearms.Values.OrderBy(g => g.Rid).Cast<Firearms?>().FirstOrDefault();
            for (int t = 0; t < groups.Count; ++t)
            {
                foreach (Player p in groups[t])
                {
                    FightPlayer fp = new FightPlayer { player = p, uid = p.uid, team = t, hp = maxHp };
                    if (gun.HasValue)
                    {
                        fp.weaponRid = gun.Value.Rid;
                        fp.ammo = gun.Value.AmmoPerMag;
                    }
                    double angle = 2 * Math.PI * f.players.Count / Math.Max(1, groups.Sum(g => g.Count));
                    fp.x = (float)(Math.Cos(angle) * 50);
                    fp.z = (float)(Math.Sin(angle) * 50);
                    f.players.Add(fp);
                }
            }
            m_fights.Add(f.uid, f);
            Log.Info("fight " + f.uid + ": " + (FightMode)mode + " with " + string.Join(",", f.players.Select(p => p.uid)));
            return f;
        }

        int MaxHp()
        {
            FightConfig fc = m_data.fightConfig;
            if (fc.ByteBuffer != null && fc.PlayerInitData.HasValue && fc.PlayerInitData.Value.CMaxHp > 0)
            {
                return fc.PlayerInitData.Value.CMaxHp;
            }
            return 100;
        }

        BattleConfDTO BattleConf()
        {
            BattleConfDTO c = new BattleConfDTO { TickInterval = kTickMs, InterpoTime = 300, FrameDropThreshold = 40, TrustedByClient = true };
            FightConfig fc = m_data.fightConfig;
            if (fc.ByteBuffer != null && fc.PlayerInitData.HasValue)
            {
                PlayerInitialData d = fc.PlayerInitData.Value;
                c.CWalkSpeed = (int)(d.CWalkSpeed * 1000);
                c.CRunSpeed = (int)(d.CRunSpeed * 1000);
                c.CSprintSpeed = (int)(d.CSprintSpeed * 1000);
                c.CCrouchSpeed = (int)(d.CCrouchSpeed * 1000);
                c.CGrovelSpeed = (int)(d.CGrovelSpeed * 1000);
                c.CVictimMoveSpeed = (int)(d.CVictimMoveSpeed * 1000);
                c.CShootStandHeight = (int)(d.ShootStandHeight * 1000);
                c.CShootCrouchHeight = (int)(d.ShootCrouchHeight * 1000);
                c.CShootGrovelHeight = (int)(d.ShootGrovelHeight * 1000);
                c.CSwimForwardSpeed = (int)(d.CSwimForwardSpeed * 1000);
                c.CSwimBackwardSpeed = (int)(d.CSwimBackwardSpeed * 1000);
                c.CSwimHorizontalSpeed = (int)(d.CSwimHorizontalSpeed * 1000);
            }
            if (fc.ByteBuffer != null)
            {
                c.CSwimHeight = (int)(fc.SwimHeight * 1000);
                c.CJumpImpluse = (int)(fc.ClientJumpImpluse * 1000);
                c.CSprintJumpImpluse = (int)(fc.ClientSprintJumpImpluse * 1000);
                c.CAntiJumpImpluse = (int)(fc.ClientAntiJumpImpluse * 1000);
            }
            return c;
        }

        PmFields RemotePlayer(Fight f, FightPlayer fp)
        {
            Player p = fp.player;
            PmFields weapon = new PmFields()
                .Int(PMI.FightScenePM_remotePlayers_weaponSlot_slotType, (int)WeaponSlotType.SLOT1)
                .Int(PMI.FightScenePM_remotePlayers_weaponSlot_uid, fp.uid * 10 + 1)
                .Int(PMI.FightScenePM_remotePlayers_weaponSlot_rid, fp.weaponRid)
                .Int(PMI.FightScenePM_remotePlayers_weaponSlot_rest_ammo, fp.ammo);
            PmFields f2 = new PmFields()
                .Int(PMI.FightScenePM_remotePlayers_uid, fp.uid)
                .Int(PMI.FightScenePM_remotePlayers_rid, p.equipAgent)
                .Int(PMI.FightScenePM_remotePlayers_playerState, fp.dead ? (int)PlayerState.PLAYER_ST_DEAD : (int)PlayerState.PLAYER_ST_STAND)
                .Int(PMI.FightScenePM_remotePlayers_activeWeaponSlot, fp.weaponRid != 0 ? (int)WeaponSlotType.SLOT1 : 0)
                .Str(PMI.FightScenePM_remotePlayers_nickname, p.nickname)
                .Int(PMI.FightScenePM_remotePlayers_hp, fp.hp)
                .Int(PMI.FightScenePM_remotePlayers_nation, p.nation)
                .Int(PMI.FightScenePM_remotePlayers_hatRId, p.equipHat)
                .Int(PMI.FightScenePM_remotePlayers_backpackRId, p.equipBackpack)
                .Int(PMI.FightScenePM_remotePlayers_parachuteRId, p.parachute)
                .Int(PMI.FightScenePM_remotePlayers_parachuteBaseRId, p.parachuteBase)
                .Int(PMI.FightScenePM_remotePlayers_killCount, fp.kills)
                .Int(PMI.FightScenePM_remotePlayers_carriedSkillRId, p.equipSkill)
                .Bytes(PMI.FightScenePM_remotePlayers_pos, Vec3Blob(fp.x, fp.y, fp.z))
                .Int(PMI.FightScenePM_remotePlayers_myTeamIndex, fp.team);
            if (fp.weaponRid != 0)
            {
                f2.Elements(PMI.FightScenePM_remotePlayers_weaponSlot, new[] { weapon });
            }
            return f2;
        }

        PmFields FightScenePM(Fight f, FightPlayer me)
        {
            float height = m_data.fightConfig.ByteBuffer != null ? m_data.fightConfig.ParachutingHeight : 500f;
            return new PmFields()
                .Int(PMI.FightScenePM_sceneUId, f.uid)
                .Str(PMI.FightScenePM_sceneUUId, f.uuid.ToString())
                .Int(PMI.FightScenePM_magicPos, 0)
                .Int(PMI.FightScenePM_currentFrame, f.frame)
                .Int(PMI.FightScenePM_currentServerTime, f.frame * kTickMs)
                .Int(PMI.FightScenePM_fightMode, f.mode)
                .Msg(PMI.FightScenePM_battleConf, BattleConf())
                .Elements(PMI.FightScenePM_remotePlayers, f.players.Where(p => !p.left).Select(p => RemotePlayer(f, p)))
                .Bytes(PMI.FightScenePM_playerSpawnPoint, Vec3Blob(me.x, me.y, me.z))
                .Bytes(PMI.FightScenePM_planeStartPos, Vec3Blob(-1000f, height, -1000f))
                .Bytes(PMI.FightScenePM_planeEndPos, Vec3Blob(1000f, height, 1000f))
                .Int(PMI.FightScenePM_sceneStatus, f.sceneStatus)
                .Int(PMI.FightScenePM_loadingEndPlayerCount, f.players.Count(p => p.loaded))
                .Int(PMI.FightScenePM_remainPlayer, f.players.Count(p => !p.dead && !p.left))
                .Int(PMI.FightScenePM_totalRank, f.players.Count)
                .Bool(PMI.FightScenePM_allowParachute, f.sceneStatus == 2);
        }

        PmFields FightPlayerPM(Fight f, FightPlayer fp)
        {
            int maxLoad = 0;
            BackpackInfo bp;
            if (m_data.backpacks.TryGetValue(fp.player.equipBackpack, out bp)) maxLoad = bp.SpaceAdd;
            return new PmFields()
                .Int(PMI.FightPlayerPM_uid, fp.uid)
                .Int(PMI.FightPlayerPM_rid, fp.player.equipAgent)
                .Child(PMI.FightPlayerPM_backpack, new PmFields()
                    .Float(PMI.FightPlayerPM_backpack_maxLoad, maxLoad)
                    .Float(PMI.FightPlayerPM_backpack_currentLoad, 0f))
                .Int(PMI.FightPlayerPM_hp, fp.hp)
                .Int(PMI.FightPlayerPM_energy, 0)
                .Ints(PMI.FightPlayerPM_teamMembers, f.players.Where(o => o.team == fp.team).Select(o => o.uid))
                .Int(PMI.FightPlayerPM_killCount, fp.kills);
        }

        #endregion

        #region receiving

        void OnClosed(RakNetPeer.Connection c, int reason)
        {
            lock (m_lobby.Gate)
            {
                FightPlayer fp;
                if (m_byGuid.TryGetValue(c.guid, out fp))
                {
                    m_byGuid.Remove(c.guid);
                    Log.Info("fight: " + fp.uid + " link closed");
                    Fight f = fp.player.fight;
                    if (f != null && !f.over && f.sceneStatus == 2)
                    {
                        // a player who drops out of a running fight has left it
                        PlayerLeaves(f, fp);
                    }
                    fp.authed = false;
                }
            }
        }

        void OnPacket(ulong guid, int cmd, byte[] data, int length)
        {
            if (cmd != Wire.kFightUplink)
            {
                return;
            }
            InMessage m;
            try
            {
                m = Wire.ReadFightUplink(data, 0, length);
            }
            catch (Exception e)
            {
                Log.Warn("fight: bad message from link " + guid + ": " + e.Message);
                return;
            }
            lock (m_lobby.Gate)
            {
                try
                {
                    Handle(guid, m);
                }
                catch (Exception e)
                {
                    Log.Warn("fight: message " + m.channel + ": " + e);
                }
            }
        }

        void Handle(ulong guid, InMessage m)
        {
            FightPlayer fp;
            if (m.channel == (int)CH.E_RAKNET_HANDSHAKE_REQ)
            {
                Handshake(guid, m);
                return;
            }
            if (!m_byGuid.TryGetValue(guid, out fp))
            {
                return;
            }
            Fight f = fp.player.fight;
            if (f == null)
            {
                return;
            }
            switch ((CC)m.channel)
            {
                case CC.E_MATCH_CONFIRM:
                case CC.E_FETCH_FIGHT_SCENE:
                    FetchScene(f, fp);
                    return;
                case CC.E_LOADING_END:
                    fp.loaded = true;
                    ToAll(f, o => new PmUpdate(PMI.FightScenePM).Int(PMI.FightScenePM_loadingEndPlayerCount, f.players.Count(p => p.loaded)));
                    return;
                case CC.E_IS_GAME_STARTED:
                    SendPm(fp, new PmUpdate(PMI.FightScenePM).Int(PMI.FightScenePM_sceneStatus, f.sceneStatus));
                    return;
                case CC.E_CMD1:
                    OnCmdMessage(f, fp, m.data);
                    return;
                case CC.E_CMD2:
                    OnCmd(f, fp, CMDData.GetRootAsCMDData(new ByteBuffer(m.data)));
                    return;
                case CC.E_CMD3:
                case CC.E_CMD4:
                    return;
                case CC.E_WATCH_FIGHT:
                    return;
            }
            switch ((CH)m.channel)
            {
                case CH.E_RAKNET_START_SYNC_TIME:
                    Send(fp, (int)CH.E_RAKNET_SYNC_TIME, new TimeSyncDTO { Ticks = DateTime.UtcNow.Ticks });
                    return;
                case CH.E_RAKNET_SYNC_TIME:
                    TimeSyncDTO echo = m.Parse(TimeSyncDTO.Parser);
                    int ping = (int)Math.Max(1, (DateTime.UtcNow.Ticks - echo.Ticks) / TimeSpan.TicksPerMillisecond);
                    Send(fp, (int)CH.E_RAKNET_PING_TIME, new TimeSyncAckDTO { Ping = ping });
                    return;
            }
        }

        /// <summary>37: the link belongs to the lobby account whose uid and token it carries, matched into a fight.</summary>
        void Handshake(ulong guid, InMessage m)
        {
            Player p = m_lobby.Find(m.sessionUid);
            bool ok = p != null && p.token != null && m.token != null && p.token.SequenceEqual(m.token) && p.fight != null && !p.fight.over;
            if (!ok)
            {
                Log.Warn("fight: link " + guid + " refused (uid " + m.sessionUid + ")");
                return;
            }
            FightPlayer fp = p.fight.Get(p.uid);
            if (fp == null || fp.left)
            {
                return;
            }
            if (fp.guid != 0 && fp.guid != guid)
            {
                m_byGuid.Remove(fp.guid);
            }
            fp.guid = guid;
            fp.authed = true;
            m_byGuid[guid] = fp;
            byte[] frame = Wire.FightFrame((int)CH.E_RAKNET_HANDSHAKE_ACK, new byte[] { 1 });
            m_peer.Send(frame, frame.Length, guid);
            Log.Info("fight " + p.fight.uid + ": " + p.uid + " on link " + guid);
        }

        /// <summary>8002 (or 8035): the fight's scene and the player's own model; the player is in the fight now.</summary>
        void FetchScene(Fight f, FightPlayer fp)
        {
            fp.fetched = true;
            Send(fp, (int)CH.E_PM_DATA, FightScenePM(f, fp).Pack(PMI.FightScenePM));
            Send(fp, (int)CH.E_PM_DATA, FightPlayerPM(f, fp).Pack(PMI.FightPlayerPM));
            m_lobby.SetStatus(fp.player, Player.kStatusFight);
        }

        /// <summary>9001: the per-tick command bundle; its frame is acknowledged and its commands applied.</summary>
        void OnCmdMessage(Fight f, FightPlayer fp, byte[] data)
        {
            CMDMessage msg = CMDMessage.GetRootAsCMDMessage(new ByteBuffer(data));
            fp.acks.Add(msg.ClientFrame);
            for (int i = 0; i < msg.CmdsLength; ++i)
            {
                CMDData? c = msg.Cmds(i);
                if (c.HasValue) OnCmd(f, fp, c.Value);
            }
        }

        static ByteBuffer Sub(CMDData c)
        {
            sbyte[] s = c.GetCmdDataArray();
            byte[] b = new byte[s == null ? 0 : s.Length];
            if (s != null) Buffer.BlockCopy(s, 0, b, 0, s.Length);
            return new ByteBuffer(b);
        }

        void OnCmd(Fight f, FightPlayer fp, CMDData c)
        {
            if (f.sceneStatus != 2 || fp.dead || f.over)
            {
                return;
            }
            switch (c.CmdType)
            {
                case CMDType.SHOOT:
                {
                    if (fp.weaponRid == 0) return;
                    if (fp.ammo > 0) fp.ammo--;
                    CMD_SHOOT_Data_1 shot = CMD_SHOOT_Data_1.GetRootAsCMD_SHOOT_Data_1(Sub(c));
                    for (int i = 0; i < shot.TargetListLength; ++i)
                    {
                        SHOOT_HIT_TARGET_Data t = shot.TargetList(i).Value;
                        Hit(f, fp, t.TargetUId, fp.weaponRid, Damage(fp.weaponRid, t.HitPart == 0), t.HitPart == 0, KillByType.Weapon);
                    }
                    return;
                }
                case CMDType.BULLET_HIT:
                {
                    if (fp.weaponRid == 0) return;
                    CMD_BULLET_HIT_Data hit = CMD_BULLET_HIT_Data.GetRootAsCMD_BULLET_HIT_Data(Sub(c));
                    for (int i = 0; i < hit.TargetListLength; ++i)
                    {
                        SHOOT_HIT_TARGET_Data t = hit.TargetList(i).Value;
                        Hit(f, fp, t.TargetUId, fp.weaponRid, Damage(fp.weaponRid, t.HitPart == 0), t.HitPart == 0, KillByType.Weapon);
                    }
                    return;
                }
                case CMDType.THROW_GRENADE:
                {
                    CMD_THROW_GRENADE_Data g = CMD_THROW_GRENADE_Data.GetRootAsCMD_THROW_GRENADE_Data(Sub(c));
                    Explode(f, fp, g.X, g.Y, g.Z);
                    return;
                }
                case CMDType.RELOAD_WEAPON:
                {
                    Firearms gun;
                    if (m_data.firearms.TryGetValue(fp.weaponRid, out gun))
                    {
                        fp.ammo = gun.AmmoPerMag;
                        ToAll(f, o => new PmUpdate(PMI.FightScenePM).Int(PMI.FightScenePM_remotePlayers_weaponSlot_rest_ammo, fp.ammo, fp.uid, (int)WeaponSlotType.SLOT1));
                    }
                    return;
                }
            }
        }

        int Damage(int weaponRid, bool head)
        {
            Firearms gun;
            int d = m_data.firearms.TryGetValue(weaponRid, out gun) ? gun.Damage : 0;
            return head ? d * 2 : d;
        }

        /// <summary>A grenade explodes where the thrower's command says: damage falls off with the distance to the players.</summary>
        void Explode(Fight f, FightPlayer thrower, float x, float y, float z)
        {
            Grenade? g = m_data.grenades.Values.Where(r => r.GrenadeType == 11).Cast<Grenade?>().FirstOrDefault();
            if (!g.HasValue)
            {
                return;
            }
            int uid = ++f.grenadeSeq;
            ToAll(f, o => new PmUpdate(PMI.FightScenePM).Add(PMI.FightScenePM_grenadesExplosionPoints, new PmFields()
                .Int(PMI.FightScenePM_grenadesExplosionPoints_uid, uid)
                .Int(PMI.FightScenePM_grenadesExplosionPoints_rid, g.Value.Rid)
                .Bytes(PMI.FightScenePM_grenadesExplosionPoints_pos, Vec3Blob(x, y, z))));
            foreach (FightPlayer t in f.players.Where(p => !p.dead && !p.left).ToList())
            {
                float dx = t.x - x, dy = t.y - y, dz = t.z - z;
                float dist = (float)Math.Sqrt(dx * dx + dy * dy + dz * dz);
                if (dist > g.Value.ExplodeRadius)
                {
                    continue;
                }
                float ratio = dist <= g.Value.InnerDamageRadius ? 1f
                    : 1f - (1f - g.Value.MaxDecayRatio) * (dist - g.Value.InnerDamageRadius) / Math.Max(0.001f, g.Value.ExplodeRadius - g.Value.InnerDamageRadius);
                Hit(f, thrower, t.uid, g.Value.Rid, (int)(g.Value.Damage * ratio), false, KillByType.Explosion);
            }
        }

        void Hit(Fight f, FightPlayer attacker, int targetUid, int weaponRid, int damage, bool head, KillByType by)
        {
            FightPlayer t = f.Get(targetUid);
            if (t == null || t.dead || t.left || damage <= 0 || (t.team == attacker.team && t != attacker))
            {
                return;
            }
            t.hp = Math.Max(0, t.hp - damage);
            HitDTO hit = new HitDTO { Attack = attacker.uid, Target = t.uid, WeaponRId = weaponRid, IsHitHead = head, HitX = t.x, HitY = t.y, HitZ = t.z };
            ToAll(f, o => new PmUpdate(PMI.FightScenePM)
                .Int(PMI.FightScenePM_remotePlayers_hp, t.hp, t.uid)
                .Msg(PMI.FightScenePM_hit, hit));
            SendPm(t, new PmUpdate(PMI.FightPlayerPM).Int(PMI.FightPlayerPM_hp, t.hp));
            if (t.hp > 0)
            {
                return;
            }
            t.dead = true;
            t.diedAt = DateTime.UtcNow;
            t.whoKilled = attacker.uid;
            t.killWeapon = weaponRid;
            t.killHead = head;
            t.killBy = by;
            t.rank = f.players.Count(p => !p.dead && !p.left) + 1;
            if (attacker != t)
            {
                attacker.kills++;
            }
            KillReportDTO kill = new KillReportDTO { Killer = attacker.uid, Deadman = t.uid, KillBy = by, IsHitHead = head, Weapon = weaponRid };
            ToAll(f, o => new PmUpdate(PMI.FightScenePM)
                .Int(PMI.FightScenePM_remotePlayers_playerState, (int)PlayerState.PLAYER_ST_DEAD, t.uid)
                .Int(PMI.FightScenePM_remotePlayers_killCount, attacker.kills, attacker.uid)
                .Msg(PMI.FightScenePM_killReport, kill)
                .Int(PMI.FightScenePM_remainPlayer, f.players.Count(p => !p.dead && !p.left)));
            SendPm(attacker, new PmUpdate(PMI.FightPlayerPM).Int(PMI.FightPlayerPM_killCount, attacker.kills));
            SendResult(f, t);
            CheckEnd(f);
        }

        #endregion

        #region flow

        void Tick(Fight f)
        {
            if (f.over)
            {
                return;
            }
            f.frame++;
            if (f.sceneStatus != 2)
            {
                bool allLoaded = f.players.All(p => p.loaded || p.left);
                bool timeout = (DateTime.UtcNow - f.created).TotalSeconds > kLoadingTimeoutSeconds && f.players.Any(p => p.loaded);
                if (allLoaded || timeout)
                {
                    f.sceneStatus = 2;
                    f.started = DateTime.UtcNow;
                    ToAll(f, o => new PmUpdate(PMI.FightScenePM)
                        .Int(PMI.FightScenePM_currentFrame, f.frame)
                        .Int(PMI.FightScenePM_currentServerTime, f.frame * kTickMs)
                        .Bool(PMI.FightScenePM_allowParachute, true)
                        .Int(PMI.FightScenePM_sceneStatus, 2));
                    Log.Info("fight " + f.uid + ": started");
                }
                else if ((DateTime.UtcNow - f.created).TotalSeconds > kNoShowSeconds)
                {
                    foreach (FightPlayer fp in f.players.Where(p => !p.left).ToList())
                    {
                        PlayerLeaves(f, fp);
                    }
                }
                return;
            }
            foreach (FightPlayer fp in f.players)
            {
                if (fp.acks.Count > 0 && fp.authed && !fp.left)
                {
                    FlatBufferBuilder b = new FlatBufferBuilder(64);
                    VectorOffset v = SnapshotAck.CreateFrameNumbersVector(b, fp.acks.ToArray());
                    b.Finish(SnapshotAck.CreateSnapshotAck(b, v).Value);
                    Send(fp, (int)CC.E_SNAPSHOT_ACK, b.SizedByteArray());
                    fp.acks.Clear();
                }
            }
        }

        /// <summary>A player leaves (gives up, drops out): ranked as if dead now.</summary>
        public void Leave(Fight f, int uid)
        {
            FightPlayer fp = f.Get(uid);
            if (fp != null && !fp.left)
            {
                PlayerLeaves(f, fp);
            }
        }

        void PlayerLeaves(Fight f, FightPlayer fp)
        {
            if (!fp.dead)
            {
                fp.dead = true;
                fp.diedAt = DateTime.UtcNow;
                fp.rank = f.players.Count(p => !p.dead && !p.left) + 1;
                ToAll(f, o => new PmUpdate(PMI.FightScenePM)
                    .Remove(PMI.FightScenePM_remotePlayers, fp.uid)
                    .Int(PMI.FightScenePM_remainPlayer, f.players.Count(p => !p.dead && !p.left)));
            }
            SendResult(f, fp);
            fp.left = true;
            CheckEnd(f);
        }

        void CheckEnd(Fight f)
        {
            if (f.over)
            {
                return;
            }
            List<FightPlayer> alive = f.players.Where(p => !p.dead && !p.left).ToList();
            if (alive.Select(p => p.team).Distinct().Count() > 1)
            {
                return;
            }
            f.over = true;
            foreach (FightPlayer fp in alive)
            {
                fp.rank = 1;
            }
            // the winning team ranks first, its dead members with it
            int winner = alive.Count > 0 ? alive[0].team : -1;
            foreach (FightPlayer fp in f.players)
            {
                if (fp.team == winner) fp.rank = 1;
                SendResult(f, fp);
            }
            m_fights.Remove(f.uid);
            Log.Info("fight " + f.uid + ": over");
        }

        /// <summary>The player's FightResultDTO (FightScenePM.result) and the lobby's status, stats and cash.</summary>
        void SendResult(Fight f, FightPlayer fp)
        {
            if (fp.resultSent)
            {
                return;
            }
            if (fp.dead && !f.over && f.players.Any(o => o.team == fp.team && !o.dead && !o.left))
            {
                // a teammate still fights: the result waits for the team
                return;
            }
            fp.resultSent = true;
            bool weeklyMax;
            int cash2 = m_lobby.Cash2For(fp.player, fp.rank, fp.kills, out weeklyMax);
            DateTime end = fp.dead ? fp.diedAt : DateTime.UtcNow;
            FightResultDTO r = new FightResultDTO
            {
                Rank = fp.rank == 0 ? 1 : fp.rank,
                KillCount = fp.kills,
                SurvivalTime = f.started == default(DateTime) ? 0 : (int)Math.Max(0, (end - f.started).TotalSeconds),
                Cash2 = cash2,
                IsCash2WeeklyMax = weeklyMax,
                WhoKillYou = fp.whoKilled,
                KillBy = fp.killBy,
                WeaponRId = fp.killWeapon,
                IsHitHead = fp.killHead,
                SceneUUId = f.uuid,
            };
            SendPm(fp, new PmUpdate(PMI.FightScenePM).Msg(PMI.FightScenePM_result, r));
            if (fp.player.fight == f)
            {
                m_lobby.FightEnded(fp.player, r, f.mode, f.players.Count);
            }
        }

        #endregion
    }
}
