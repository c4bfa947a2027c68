// Stand-in for the game's servers: the fight server on the RakNet link (the project's RakNetUdpWrapper as its peer,
// UDP on GameConfig.fightPort). Handshake 37/38, FightScenePM and FightPlayerPM for the matched players, loading and
// scene start, the clients' own states (the z_ClientSyncSnapshot in each 9001 CMDMessage) sent back to everyone as
// the frame's z_SyncSnapShot (9002) with the acks (9004), time sync, the items of the fight (FightItems.cs), hits and
// damage from the clients' shots, bullet hits and grenades (at the players' reported positions), and each player's
// FightResultDTO when the fight ends (one player or team left, or a player leaves).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Calrorel.Network;
using Chiji.Network;
using Chiji.Util;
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
    public partial class FightPlayer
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
        public Fight fight;
        public float x, y, z;       // last known position: the spawn point, then the client's own snapshots
        public bool hasSnapshot;
        public bool spawned;        // out of the plane (FightScenePM.isHostPlayerSpawned)
        public z_ServerSnapShot snapshot = new z_ServerSnapShot();
        public int activeSlot;      // WeaponSlotType; 0 none
        public readonly SortedDictionary<int, WeaponSlot> weapons = new SortedDictionary<int, WeaponSlot>();
        public readonly SortedDictionary<int, int> equipment = new SortedDictionary<int, int>();     // EquipmentType -> rid
        public readonly SortedDictionary<int, SceneItem> backpack = new SortedDictionary<int, SceneItem>();
        public DateTime joined = DateTime.UtcNow;
        public DateTime diedAt;
        public readonly List<int> acks = new List<int>();
        public bool resultSent;
        public Titan titan;         // Titan mode (FightTitan.cs)
    }

    public partial class Fight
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
        public int nextItemUid = 200001;
        public long magic;          // the sceneUUId & magicPos mask that the clients' CtiUsercmdGenerator.MagicData applies
        public float planeY, planeX0, planeZ0, planeX1, planeZ1;   // the plane's path, start to end, at its height
        public float planeSeconds;  // the plane's time from start to end (FightConfig.planeTravelTime)
        public float forceJumpDist; // metres before the end where everyone still aboard jumps (cForceParachuteDist)
        public readonly SortedDictionary<int, SceneItem> items = new SortedDictionary<int, SceneItem>();
        public readonly SortedDictionary<int, Parcel> parcels = new SortedDictionary<int, Parcel>();
        public readonly SortedDictionary<int, ThrownGrenade> grenades = new SortedDictionary<int, ThrownGrenade>();

        public FightPlayer Get(int uid)
        {
            return players.FirstOrDefault(p => p.uid == uid);
        }

        public int Teams { get { return players.Select(p => p.team).Distinct().Count(); } }
    }

    public partial class FightServer
    {
        const int kTickMs = 60;
        const int kLoadingTimeoutSeconds = 60;
        const int kNoShowSeconds = 120;
        const int kMagicPos = 0;    // FightScenePM.magicPos: no scrambling of the 9001/9002 payloads

        readonly Lobby m_lobby;
        readonly StaticData m_data;
        readonly ServerTables m_tables;
        readonly string m_host;
        readonly int m_port;
        readonly Dictionary<int, Fight> m_fights = new Dictionary<int, Fight>();
        readonly Dictionary<ulong, FightPlayer> m_byGuid = new Dictionary<ulong, FightPlayer>();
        readonly Random m_random = new Random();
        RakNetPeer m_peer;
        Thread m_thread;
        volatile bool m_running;
        int m_nextFight = 1;

        public FightServer(Lobby lobby, StaticData data, ServerTables tables, string host, int port)
        {
            m_lobby = lobby;
            m_data = data;
            m_tables = tables;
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

        /// <summary>A fight for the matched groups (each group one team): spawn points by the map's recommended spots,
        /// empty hands, and the fight's items laid out.</summary>
        public Fight CreateFight(int mode, List<List<Player>> groups)
        {
            Fight f = new Fight { uid = m_nextFight++, mode = mode, sceneStatus = 1 };
            f.uuid = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() * 1000 + f.uid;
            f.magic = f.uuid & kMagicPos;
            PlanePath(f);
            int maxHp = MaxHp();
            List<RecommendSpot> spots = m_data.recommendSpots;
            for (int t = 0; t < groups.Count; ++t)
            {
                foreach (Player p in groups[t])
                {
                    FightPlayer fp = new FightPlayer { player = p, uid = p.uid, team = t, hp = maxHp, fight = f };
                    for (int slot = (int)WeaponSlotType.SLOT1; slot <= (int)WeaponSlotType.SLOT4; ++slot)
                    {
                        fp.weapons[slot] = new WeaponSlot();
                    }
                    // a team lands together: by its team's spot, a few metres apart
                    int n = f.players.Count(o => o.team == t);
                    float sx = spots.Count > 0 ? spots[t % spots.Count].X : 0f;
                    float sz = spots.Count > 0 ? spots[t % spots.Count].Y : 0f;
                    fp.x = sx + 3f * n;
                    fp.z = sz + 3f * (t / Math.Max(1, spots.Count));
                    f.players.Add(fp);
                }
            }
            if (IsTitan(f)) TitanSetUp(f);
            LayOutItems(f);
            LayOutFightMap(f);
            m_fights.Add(f.uid, f);
            Log.Info("fight " + f.uid + ": plane from " + (int)f.planeX0 + "," + (int)f.planeZ0 + " to " + (int)f.planeX1 + "," + (int)f.planeZ1
                + " in " + (int)f.planeSeconds + " s");
            Log.Info("fight " + f.uid + ": " + (FightMode)mode + " with " + string.Join(",", f.players.Select(p => p.uid)) + ", " + f.items.Count + " items");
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
            return TitanFields(fp, new PmFields()
                .Int(PMI.FightScenePM_remotePlayers_uid, fp.uid)
                .Int(PMI.FightScenePM_remotePlayers_rid, p.equipAgent)
                .Int(PMI.FightScenePM_remotePlayers_gameStatus, Player.kStatusFight)
                .Int(PMI.FightScenePM_remotePlayers_playerState, fp.dead ? (int)PlayerState.PLAYER_ST_DEAD : fp.dying ? (int)PlayerState.PLAYER_ST_DYING : (int)PlayerState.PLAYER_ST_STAND)
                .Int(PMI.FightScenePM_remotePlayers_activeWeaponSlot, fp.activeSlot)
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
                .Int(PMI.FightScenePM_remotePlayers_myTeamIndex, fp.team)
                .Elements(PMI.FightScenePM_remotePlayers_weaponSlot, fp.weapons.Select(kv => WeaponFields(kv.Key, kv.Value)))
                .Elements(PMI.FightScenePM_remotePlayers_equipmentSlot, fp.equipment.Select(kv => EquipmentFields(kv.Key, kv.Value))));
        }

        PmFields FightScenePM(Fight f, FightPlayer me)
        {
            float px, pz;
            PlaneAt(f, out px, out pz);
            float fx, fz;
            ForceJumpPoint(f, out fx, out fz);
            return TitanScene(f, new PmFields()
                .Int(PMI.FightScenePM_sceneUId, f.uid)
                .Str(PMI.FightScenePM_sceneUUId, f.uuid.ToString())
                .Int(PMI.FightScenePM_magicPos, kMagicPos)
                .Int(PMI.FightScenePM_currentFrame, f.frame)
                .Int(PMI.FightScenePM_currentServerTime, f.frame * kTickMs)
                .Int(PMI.FightScenePM_fightMode, f.mode)
                .Msg(PMI.FightScenePM_battleConf, BattleConf())
                .Elements(PMI.FightScenePM_remotePlayers, f.players.Where(p => !p.left).Select(p => RemotePlayer(f, p)))
                .Ints(PMI.FightScenePM_aoi, f.players.Where(p => !p.left).Select(p => p.uid))   // no interest areas: everyone sees everyone
                .Bytes(PMI.FightScenePM_playerSpawnPoint, Vec3Blob(me.x, me.y, me.z))
                .Bytes(PMI.FightScenePM_planeStartPos, Vec3Blob(f.planeX0, f.planeY, f.planeZ0))
                .Bytes(PMI.FightScenePM_planeEndPos, Vec3Blob(f.planeX1, f.planeY, f.planeZ1))
                .Bytes(PMI.FightScenePM_planeCurrentPos, Vec3Blob(px, f.planeY, pz))
                .Bytes(PMI.FightScenePM_forceParachutePos, Vec3Blob(fx, f.planeY, fz))
                .Bool(PMI.FightScenePM_isHostPlayerSpawned, me.spawned)
                .Elements(PMI.FightScenePM_spawnItems, f.items.Values.Select(ItemFields))
                .Elements(PMI.FightScenePM_spawnParcels, f.parcels.Values.Select(ParcelFields))
                .Int(PMI.FightScenePM_sceneStatus, f.sceneStatus)
                .Int(PMI.FightScenePM_loadingEndPlayerCount, f.players.Count(p => p.loaded))
                .Int(PMI.FightScenePM_remainPlayer, f.players.Count(p => !p.dead && !p.left))
                .Int(PMI.FightScenePM_totalRank, f.players.Count)
                .Bool(PMI.FightScenePM_allowParachute, f.sceneStatus == 2));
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
                    .Float(PMI.FightPlayerPM_backpack_currentLoad, Load(fp))
                    .Elements(PMI.FightPlayerPM_backpack_items, fp.backpack.Values.Select(BackpackItemFields)))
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
                    // a player who drops out of a running fight stays in it until he returns or gives it up (E_LEAVE_FIGHT)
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
                    Watch(f, fp, m.Parse(WatchFightParam.Parser));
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
            bool known = p != null && p.token != null && m.token != null && p.token.SequenceEqual(m.token);
            bool ok = known && p.fight != null && !p.fight.over;
            FightPlayer fp = ok ? p.fight.Get(p.uid) : null;
            if (fp == null || fp.left)
            {
                Log.Warn("fight: link " + guid + " refused (uid " + m.sessionUid + ")");
                if (known)
                {
                    // the player's fight has ended (or the player has left it)
                    m_lobby.PushSystemStatus(p, m_data.gameConfig.ErrorMapping.Value.FightIsNotLasted);
                }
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
            Send(fp, (int)CH.E_PM_DATA, FightMapScene(f, FightScenePM(f, fp)).Pack(PMI.FightScenePM));
            Send(fp, (int)CH.E_PM_DATA, FightPlayerPM(f, fp).Pack(PMI.FightPlayerPM));
            m_lobby.SetStatus(fp.player, Player.kStatusFight);
        }

        /// <summary>The clients' scrambling of 9001 and 9002 payloads (CtiUsercmdGenerator.MagicData): its own inverse.</summary>
        static void Magic(long magic, byte[] data, int length)
        {
            int offset = 0;
            for (int i = 0; i < length; ++i)
            {
                long magicByte = magic << offset;
                data[i] ^= (byte)magicByte;
                offset = (offset + 1) % 32;
            }
        }

        /// <summary>9001: the per-tick command bundle: its frame is acknowledged, the sender's own state (position,
        /// rotation, velocity, view, motion) kept for the next snapshot once out of the plane, and its commands applied.</summary>
        void OnCmdMessage(Fight f, FightPlayer fp, byte[] data)
        {
            Magic(f.magic, data, data.Length);
            CMDMessage msg = CMDMessage.GetRootAsCMDMessage(new ByteBuffer(data));
            fp.acks.Add(msg.ClientFrame);
            sbyte[] raw = msg.GetSnapshotArray();
            if (raw != null && raw.Length > 0 && !fp.dead && fp.spawned)
            {
                byte[] bytes = new byte[raw.Length];
                Buffer.BlockCopy(raw, 0, bytes, 0, raw.Length);
                z_ClientSyncSnapshot own = new z_ClientSyncSnapshot();
                int offset = 0;
                own.read(bytes, ref offset);
                fp.snapshot.Uid = fp.uid;
                fp.snapshot.pos = own.pos;
                fp.snapshot.quat = own.quat;
                fp.snapshot.velocity = own.velocity;
                fp.snapshot.param0 = own.view;
                fp.snapshot.param1 = own.playerMotionState;
                UnityEngine.Vector3 at = new compressed_64bit_postion().FromI64ToVector(own.pos);
                fp.x = at.x;
                fp.y = at.y;
                fp.z = at.z;
                fp.hasSnapshot = true;
                DriveVehicles(f, fp, own);
            }
            for (int i = 0; i < msg.CmdsLength; ++i)
            {
                CMDData? c = msg.Cmds(i);
                if (c.HasValue) OnCmd(f, fp, c.Value);
            }
        }

        /// <summary>9002: the frame's snapshot, every player in the fight whose state is known, to each player.</summary>
        void SendSnapshots(Fight f)
        {
            z_SyncSnapShot snap = new z_SyncSnapShot
            {
                ServerFrameNo = f.frame,
                ServerTime = f.frame * kTickMs,
                Snapshots = f.players.Where(p => p.hasSnapshot && !p.left).Select(p => p.snapshot).Concat(VehicleSnapshots(f)).ToArray(),
            };
            byte[] buffer = new byte[snap.size];
            int offset = 0;
            snap.write(buffer, ref offset);
            Magic(f.magic, buffer, buffer.Length);
            foreach (FightPlayer fp in f.players)
            {
                if (fp.fetched && fp.authed && !fp.left)
                {
                    Send(fp, (int)CC.E_CMD1_SYNC, buffer);
                }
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
            if (Act(f, fp, c)) return;
            if (c.CmdType != CMDType.NO_CMD) Log.Info("fight " + f.uid + ": " + fp.uid + " " + c.CmdType);
            if (IsTitan(f) && TitanCmd(f, fp, c)) return;
            switch (c.CmdType)
            {
                case CMDType.SHOOT:
                {
                    WeaponSlot w = Shoot(fp);
                    if (w == null) return;
                    int slot = fp.activeSlot;
                    ToAll(f, o => new PmUpdate(PMI.FightScenePM).Int(PMI.FightScenePM_remotePlayers_weaponSlot_rest_ammo, w.ammo, fp.uid, slot));
                    if (c.CmdDataLength == 0) return; // a shot that hit no one carries no target list
                    CMD_SHOOT_Data_1 shot = CMD_SHOOT_Data_1.GetRootAsCMD_SHOOT_Data_1(Sub(c));
                    for (int i = 0; i < shot.TargetListLength; ++i)
                    {
                        SHOOT_HIT_TARGET_Data t = shot.TargetList(i).Value;
                        Hit(f, fp, t.TargetUId, w.rid, Damage(w.rid, t.HitPart == 0), t.HitPart == 0, KillByType.Weapon);
                    }
                    return;
                }
                case CMDType.BULLET_HIT:
                {
                    CMD_BULLET_HIT_Data hit = CMD_BULLET_HIT_Data.GetRootAsCMD_BULLET_HIT_Data(Sub(c));
                    if (IsTitan(f) && fp.titan.active)
                    {
                        TitanBulletHit(f, fp, hit);
                        return;
                    }
                    WeaponSlot w;
                    if (!fp.weapons.TryGetValue(hit.WeaponSlot != 0 ? hit.WeaponSlot : fp.activeSlot, out w) || !m_data.firearms.ContainsKey(w.rid)) return;
                    for (int i = 0; i < hit.TargetListLength; ++i)
                    {
                        SHOOT_HIT_TARGET_Data t = hit.TargetList(i).Value;
                        Hit(f, fp, t.TargetUId, w.rid, Damage(w.rid, t.HitPart == 0), t.HitPart == 0, KillByType.Weapon);
                    }
                    return;
                }
                case CMDType.THROW_GRENADE:
                    Throw(f, fp, CMD_THROW_GRENADE_Data.GetRootAsCMD_THROW_GRENADE_Data(Sub(c)));
                    return;
                case CMDType.SYNC_GRENADE:
                    SyncGrenade(f, fp, CMD_SYNC_GRENADE_Data.GetRootAsCMD_SYNC_GRENADE_Data(Sub(c)));
                    return;
                case CMDType.EQUIP_GRENADE:
                    EquipGrenade(f, fp, CMD_EQUIP_GRENADE_Data.GetRootAsCMD_EQUIP_GRENADE_Data(Sub(c)).Rid);
                    return;
                case CMDType.RELOAD_WEAPON:
                    Reload(f, fp);
                    return;
                case CMDType.CHANGE_WEAPON:
                    ChangeWeapon(f, fp, CMD_CHANGE_WEAPON_Data.GetRootAsCMD_CHANGE_WEAPON_Data(Sub(c)));
                    return;
                case CMDType.PICK_ITEM:
                    PickItem(f, fp, CMD_PICK_ITEM_Data.GetRootAsCMD_PICK_ITEM_Data(Sub(c)));
                    return;
                case CMDType.PICK_PARCEL:
                    PickParcel(f, fp, CMD_PICK_PARCEL_Data.GetRootAsCMD_PICK_PARCEL_Data(Sub(c)));
                    return;
                case CMDType.DROP_ITEM:
                    DropItem(f, fp, CMD_DROP_ITEM_Data.GetRootAsCMD_DROP_ITEM_Data(Sub(c)));
                    return;
                case CMDType.PARACHUTING:
                    Jump(f, fp, CMD_PARACHUTING_Data.GetRootAsCMD_PARACHUTING_Data(Sub(c)).Method);
                    return;
                default:
                    FightMapCmd(f, fp, c);
                    return;
            }
        }

        /// <summary>A shot of the active firearm: one round out of its magazine; null when there is no firearm or no round.</summary>
        WeaponSlot Shoot(FightPlayer fp)
        {
            WeaponSlot w;
            if (!fp.weapons.TryGetValue(fp.activeSlot, out w) || !m_data.firearms.ContainsKey(w.rid) || w.ammo <= 0)
            {
                return null;
            }
            w.ammo--;
            return w;
        }

        int Damage(int weaponRid, bool head)
        {
            Firearms gun;
            int d = m_data.firearms.TryGetValue(weaponRid, out gun) ? gun.Damage : 0;
            return head ? d * 2 : d;
        }

        void Hit(Fight f, FightPlayer attacker, int targetUid, int weaponRid, int damage, bool head, KillByType by)
        {
            FightPlayer t = f.Get(targetUid);
            if (t == null || t.dead || t.left || damage <= 0 || (t.team == attacker.team && t != attacker))
            {
                return;
            }
            t.hp = Math.Max(0, t.hp - damage);
            Log.Info("fight " + f.uid + ": " + attacker.uid + " hits " + t.uid + (head ? " in the head" : "") + " for " + damage + ", hp " + t.hp);
            HitDTO hit = new HitDTO { Attack = attacker.uid, Target = t.uid, WeaponRId = weaponRid, IsHitHead = head, HitX = t.x, HitY = t.y, HitZ = t.z };
            ToAll(f, o => new PmUpdate(PMI.FightScenePM)
                .Int(PMI.FightScenePM_remotePlayers_hp, t.hp, t.uid)
                .Msg(PMI.FightScenePM_hit, hit));
            SendPm(t, new PmUpdate(PMI.FightPlayerPM).Int(PMI.FightPlayerPM_hp, t.hp));
            if (t.hp > 0 || KnockDown(f, attacker, t, weaponRid, by))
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
                if (IsTitan(f)) TitanKill(f, attacker, m_data.titanFightConfig.KillManScore);
            }
            KillReportDTO kill = new KillReportDTO { Killer = attacker.uid, Deadman = t.uid, KillBy = by, IsHitHead = head, Weapon = weaponRid };
            ToAll(f, o => new PmUpdate(PMI.FightScenePM)
                .Int(PMI.FightScenePM_remotePlayers_playerState, (int)PlayerState.PLAYER_ST_DEAD, t.uid)
                .Int(PMI.FightScenePM_remotePlayers_killCount, attacker.kills, attacker.uid)
                .Msg(PMI.FightScenePM_killReport, kill)
                .Int(PMI.FightScenePM_remainPlayer, f.players.Count(p => !p.dead && !p.left)));
            SendPm(attacker, new PmUpdate(PMI.FightPlayerPM).Int(PMI.FightPlayerPM_killCount, attacker.kills));
            DeadParcel(f, t);
            SendResult(f, t);
            CheckEnd(f);
        }

        #endregion

        #region plane

        /// <summary>The plane crosses the map (AutoParachuteUI.s_map_world_size) from south to north through the
        /// parachuting area's centre (FightConfig.parachutingArgs), over the first team's recommended spot (where its
        /// items lie), at the parachuting height, in the plane's travel time: the recommended spots lie beyond the
        /// auto-parachute's start circle (AutoParachuteUI.s_begin_range).</summary>
        void PlanePath(Fight f)
        {
            FightConfig fc = m_data.fightConfig;
            float left = 500f, top = 500f, width = 2000f, depth = 2000f;
            f.planeY = 500f;
            f.planeSeconds = 120f;
            if (fc.ByteBuffer != null)
            {
                if (fc.ParachutingHeight > 0) f.planeY = fc.ParachutingHeight;
                if (fc.PlaneTravelTime > 0) f.planeSeconds = fc.PlaneTravelTime;
                if (fc.ParachutingArgs.HasValue)
                {
                    ParachuteConf a = fc.ParachutingArgs.Value;
                    left = a.CParachutingAreaLeft;
                    top = a.CParachutingAreaTop;
                    width = a.CParachutingAreaWidth;
                    depth = a.CParachutingAreaHeight;
                    f.forceJumpDist = Math.Max(0f, a.CForceParachuteDist);
                }
            }
            List<RecommendSpot> spots = m_data.recommendSpots;
            float x = spots.Count > 0 ? spots[0].X : left + width / 2;
            f.planeX0 = f.planeX1 = Math.Max(left, Math.Min(left + width, x));
            f.planeZ0 = top + depth / 2 - Chiji.Gameplay.UI.AutoParachuteUI.s_map_world_size / 2;
            f.planeZ1 = top + depth / 2 + Chiji.Gameplay.UI.AutoParachuteUI.s_map_world_size / 2;
        }

        /// <summary>Where the plane is now: it takes off when the fight starts.</summary>
        static void PlaneAt(Fight f, out float x, out float z)
        {
            double t = f.started == default(DateTime) ? 0 : (DateTime.UtcNow - f.started).TotalSeconds / f.planeSeconds;
            float k = (float)Math.Max(0, Math.Min(1, t));
            x = f.planeX0 + (f.planeX1 - f.planeX0) * k;
            z = f.planeZ0 + (f.planeZ1 - f.planeZ0) * k;
        }

        static void ForceJumpPoint(Fight f, out float x, out float z)
        {
            float dx = f.planeX1 - f.planeX0, dz = f.planeZ1 - f.planeZ0;
            float len = (float)Math.Sqrt(dx * dx + dz * dz);
            float k = len > 0 ? Math.Max(0, len - f.forceJumpDist) / len : 1f;
            x = f.planeX0 + dx * k;
            z = f.planeZ0 + dz * k;
        }

        /// <summary>PARACHUTING: a player still aboard jumps where the plane is now (OPEN), or (0, InputHandler.Spawn)
        /// is put on the team's spawn point; the player's spawn point goes to that player.</summary>
        void Jump(Fight f, FightPlayer fp, int method)
        {
            if (fp.spawned)
            {
                return;
            }
            fp.spawned = true;
            if (method == (int)Chiji.Game.ParachutePacket.EParachuteStatus.OPEN)
            {
                PlaneAt(f, out fp.x, out fp.z);
                fp.y = f.planeY;
            }
            SendPm(fp, new PmUpdate(PMI.FightScenePM)
                .Bytes(PMI.FightScenePM_playerSpawnPoint, Vec3Blob(fp.x, fp.y, fp.z))
                .Bool(PMI.FightScenePM_isHostPlayerSpawned, true));
            Log.Info("fight " + f.uid + ": " + fp.uid + " jumps at " + (int)fp.x + "," + (int)fp.y + "," + (int)fp.z);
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
            UpdateGrenades(f);
            UpdateFightMap(f);
            if (f.over)
            {
                return;
            }
            SendSnapshots(f);
            if (IsTitan(f)) TitanTick(f);
            if (f.frame % (10000 / kTickMs) == 0)
            {
                Log.Info("fight " + f.uid + ": " + string.Join("; ", f.players.Where(p => !p.left).Select(p =>
                    p.uid + " at " + (int)p.x + "," + (int)p.y + "," + (int)p.z + " hp " + p.hp
                    + (p.titan != null && p.titan.active ? ", Titan at " + (int)p.titan.x + "," + (int)p.titan.z : ""))));
            }
            UpdateActions(f);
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
                DeadParcel(f, fp);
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
            // a teammate still fights: the result now, amended when the team is out
            bool teamFights = fp.dead && !f.over && f.players.Any(o => o.team == fp.team && !o.dead && !o.left);
            if (teamFights && fp.shownResult != null)
            {
                return;
            }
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
            if (teamFights)
            {
                fp.shownResult = r;
                SendPm(fp, new PmUpdate(PMI.FightScenePM).Msg(PMI.FightScenePM_result, r));
                return;
            }
            fp.resultSent = true;
            if (fp.shownResult != null)
            {
                Amend(f, fp, r);
                return;
            }
            SendPm(fp, IsTitan(f) ? TitanResult(r) : new PmUpdate(PMI.FightScenePM).Msg(PMI.FightScenePM_result, r));
            if (fp.player.fight == f)
            {
                m_lobby.FightEnded(fp.player, r, f.mode, f.players.Count);
            }
            AmendTeam(f, fp);
        }

        #endregion
    }
}
