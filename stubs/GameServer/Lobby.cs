// Stand-in for the game's servers: the lobby. Accounts and their state in memory; every lobby request of the client
// answered from that state and the static data, mostly as proxy-model pushes. All of it runs under one lock (Gate).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Google.Protobuf;
using Io.Dranonix.ChijiProtocol.Pb;
using io.dranonix.chiji.fbs;
using CC = io.dranonix.chiji_protocol.ChijiChannel;
using CH = io.dranonix.common_protocol.Channel;
using PMI = Chiji.cache.proxy_model.ProxyModelIndex;

namespace Chiji.GameServer
{
    public class Team
    {
        public int uid;
        public int leader;
        public readonly List<Player> members = new List<Player>();
    }

    public partial class Lobby
    {
        public readonly object Gate = new object();
        public readonly StaticData data;
        public readonly ServerTables tables;
        public FightServer fightServer;

        readonly Dictionary<string, Player> m_byKey = new Dictionary<string, Player>();
        readonly Dictionary<int, Player> m_byUid = new Dictionary<int, Player>();
        readonly Dictionary<int, Team> m_teams = new Dictionary<int, Team>();
        readonly Random m_random = new Random();
        int m_nextUid = 100001;
        int m_nextTeam = 1;
        int m_nextMail = 1;

        public Lobby(StaticData data, ServerTables tables)
        {
            this.data = data;
            this.tables = tables;
        }

        GameConfig Config { get { return data.gameConfig; } }

        public static int Now()
        {
            return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        /// <summary>Unix time of the next local midnight: the daily reset.</summary>
        static int NextMidnight()
        {
            DateTime next = DateTime.Now.Date.AddDays(1);
            return (int)new DateTimeOffset(next).ToUnixTimeSeconds();
        }

        public IEnumerable<Player> Online()
        {
            return m_byUid.Values.Where(p => p.connection != null && p.connection.IsOpen);
        }

        public Player Find(int uid)
        {
            Player p;
            return m_byUid.TryGetValue(uid, out p) ? p : null;
        }

        #region accounts

        /// <summary>The account of a login key, made on the first login; a new token at every login.</summary>
        public Player Login(string key)
        {
            lock (Gate)
            {
                Player p;
                if (!m_byKey.TryGetValue(key, out p))
                {
                    p = NewAccount(key);
                    m_byKey.Add(key, p);
                    m_byUid.Add(p.uid, p);
                }
                p.token = new byte[16];
                RandomNumberGenerator.Fill(p.token);
                return p;
            }
        }

        Player NewAccount(string key)
        {
            Player p = new Player { uid = m_nextUid++, uuid = key };
            foreach (Goods g in tables.newAccount)
            {
                AddCash(p, g.rid, g.count);
            }
            // free agents (no price in either cash) and their skills, the default skill
            foreach (Agent a in data.agents.Values)
            {
                if (a.Cash1 == 0 && a.Cash2 == 0)
                {
                    GiveAgent(p, a.Rid, new PmUpdate(PMI.PlayerPM));
                }
            }
            if (Config.DefaultSkill != 0)
            {
                p.skills.Add(Config.DefaultSkill);
                p.equipSkill = Config.DefaultSkill;
            }
            p.parachute = Config.DefaultParachute;
            p.parachuteBase = Config.DefaultParachuteBase;
            ApplyGenderDefaults(p);
            p.dailyFreshTime = NextMidnight();
            ResetDailyTasks(p);
            p.chestShopFreshTime = Now() + tables.chestShopFreshSeconds;
            p.chestShop.AddRange(data.chests.Keys.OrderBy(r => data.chests[r].Sort));
            foreach (int rid in tables.newAccountMails)
            {
                GiveMail(p, rid);
            }
            return p;
        }

        /// <summary>The default hat, backpack and agent of the character's gender.</summary>
        void ApplyGenderDefaults(Player p)
        {
            bool girl = p.gender == (int)GenderType.Girl;
            p.equipHat = girl && Config.DefaultHat2 != 0 ? Config.DefaultHat2 : Config.DefaultHat;
            p.equipBackpack = girl && Config.DefaultBackpack2 != 0 ? Config.DefaultBackpack2 : Config.DefaultBackpack;
            if (p.bestHat == 0) p.bestHat = p.equipHat;
            if (p.bestBackpack == 0) p.bestBackpack = p.equipBackpack;
            int agent = p.agents.FirstOrDefault(a => data.agents.ContainsKey(a) && data.agents[a].Gender == p.gender);
            if (agent == 0 && p.agents.Count > 0)
            {
                agent = p.agents[0];
            }
            p.equipAgent = agent;
        }

        void ResetDailyTasks(Player p)
        {
            p.dailyTasks.Clear();
            foreach (DailyTask t in data.dailyTasks.Values)
            {
                p.dailyTasks[t.Rid] = new DailyTaskState { taskRId = t.Rid };
            }
            p.dailyActivity = 0;
            p.dailyRewards.Clear();
            p.hasFreeChest = true;
        }

        void GiveMail(Player p, int templateRid)
        {
            MailState m = new MailState { uid = m_nextMail++, rid = templateRid, effectTime = Now() };
            List<Goods> attach;
            if (tables.mailAttachments.TryGetValue(templateRid, out attach))
            {
                m.attach.AddRange(attach);
            }
            p.mails.Add(m);
        }

        public Player Authenticate(int uid, byte[] token)
        {
            lock (Gate)
            {
                Player p = Find(uid);
                if (p == null || p.token == null || !CryptographicOperations.FixedTimeEquals(p.token, token))
                {
                    return null;
                }
                return p;
            }
        }

        public void Connected(LobbyConnection conn)
        {
            lock (Gate)
            {
                Player p = conn.player;
                if (p.connection != null && p.connection != conn)
                {
                    p.connection.Close();
                }
                p.connection = conn;
                Log.Info("lobby: " + p.uid + " connected");
            }
        }

        /// <summary>Closes every lobby socket (the servers stop).</summary>
        public void Stop()
        {
            lock (Gate)
            {
                foreach (Player p in m_byUid.Values)
                {
                    if (p.connection != null)
                    {
                        p.connection.Close();
                    }
                }
            }
        }

        public void Disconnected(LobbyConnection conn)
        {
            lock (Gate)
            {
                Player p = conn.player;
                if (p.connection != conn)
                {
                    return;
                }
                p.connection = null;
                Log.Info("lobby: " + p.uid + " disconnected");
                CancelMatch(p);
                if (p.team != null)
                {
                    LeaveTeam(p);
                }
                NotifyFriendsOfState(p);
            }
        }

        #endregion

        #region dispatch

        public void Receive(LobbyConnection conn, InMessage m)
        {
            lock (Gate)
            {
                Player p = conn.player;
                if (p.connection != conn)
                {
                    return;
                }
                try
                {
                    Handle(p, m);
                }
                catch (Exception e)
                {
                    Log.Warn("lobby: message " + m.channel + " of " + p.uid + ": " + e);
                }
            }
        }

        void Handle(Player p, InMessage m)
        {
            CheckDailyReset(p);
            switch ((CC)m.channel)
            {
                case CC.E_LOBBY_LOGIN: OnLobbyLogin(p); return;
                case CC.E_DEVICE_DATA: OnDeviceData(p, m.Parse(DeviceDataParam.Parser)); return;
                case CC.E_CREATE_CHARACTER: OnCreateCharacter(p, m.Parse(CreateCharacterParam.Parser)); return;
                case CC.E_FETCH_PLAYER_GAME_STATUS: OnFetchStatus(p); return;
                case CC.E_CHANGE_NATION: OnChangeNation(p, m.Parse(ChangeNationParam.Parser)); return;
                case CC.E_FETCH_SHOP_DATA: OnFetchShop(p, m.Parse(FetchShopDataParam.Parser)); return;
                case CC.E_PURCHASE_SHOP_ITEM: OnPurchase(p, m.Parse(PurchaseShopItemParam.Parser)); return;
                case CC.E_AGENT_BUY: OnBuyAgent(p, m.Parse(BuyAgentParam.Parser)); return;
                case CC.E_EQUIP_PARACHUTE: OnEquipParachute(p, m.Parse(EquipParachuteParam.Parser)); return;
                case CC.E_EQUIP_HAT: OnEquipHat(p, m.Parse(EquipHatParam.Parser)); return;
                case CC.E_EQUIP_BACKPACK: OnEquipBackpack(p, m.Parse(EquipBackpackParam.Parser)); return;
                case CC.E_AGENT_SWITCH: OnSwitchAgent(p, m.Parse(SwitchAgentParam.Parser)); return;
                case CC.E_AGENT_SWITCHSKILL: OnSwitchSkill(p, m.Parse(SwitchSkillParam.Parser)); return;
                case CC.E_FETCH_RECHARGE_DATA: OnFetchRecharge(p, m.Parse(FetchRechargeDataParam.Parser)); return;
                case CC.E_CHEST_FETCH: OnChestFetch(p); return;
                case CC.E_CHEST_BUY: OnChestBuy(p, m.Parse(ChestBuyParam.Parser)); return;
                case CC.E_CHEST_DAILYUPDATE: OnChestDailyUpdate(p); return;
                case CC.E_LEVELUP_HAT: OnLevelUp(p, true); return;
                case CC.E_LEVELUP_BACKPACK: OnLevelUp(p, false); return;
                case CC.E_FETCH_REWARD_MAIL_DATA: OnFetchMail(p, m.Parse(FetchRewardMailDataParam.Parser)); return;
                case CC.E_GAIN_REWARD_MAIL: OnGainMail(p, m.Parse(GainRewardMailParam.Parser)); return;
                case CC.E_FETCH_SNS_DATA: p.connection.SendPm(SnsPM(p), PMI.SNSDataPM); return;
                case CC.E_QUERY_PLAYER_BY_UID: OnQueryPlayer(p, m.Parse(QueryPlayerByUIdParam.Parser)); return;
                case CC.E_ADD_INVITATION: OnAddInvitation(p, m.Parse(AddInvitationParam.Parser)); return;
                case CC.E_ADD_FRIEND: OnAddFriend(p, m.Parse(AddFriendParam.Parser)); return;
                case CC.E_REMOVE_INVITATION: OnRemoveInvitation(p, m.Parse(RemoveInvitationParam.Parser)); return;
                case CC.E_REMOVE_FRIEND: OnRemoveFriend(p, m.Parse(RemoveFriendParam.Parser)); return;
                case CC.E_TEAM_INVITATION: OnTeamInvitation(p, m.Parse(TeamInvitationParam.Parser)); return;
                case CC.E_TEAM_INVITATION_RESULT: OnTeamInvitationResult(p, m.Parse(TeamInvitationResultParam.Parser)); return;
                case CC.E_LEAVE_TEAM: if (p.team != null) LeaveTeam(p); return;
                case CC.E_TICK_TEAM_PLAYER: OnTick(p, m.Parse(TickTeamMemberParam.Parser)); return;
                case CC.E_TEAM_READY: SetReady(p, true); return;
                case CC.E_TEAM_READY_CANCEL: SetReady(p, false); return;
                case CC.E_I_WANT_FIGHT: OnWantFight(p, m.Parse(IWantFightParam.Parser)); return;
                case CC.E_CANCEL_MATCH: OnCancelMatch(p); return;
                case CC.E_LEAVE_FIGHT: OnLeaveFight(p); return;
                case CC.E_BACK_TO_LOBBY: OnFetchStatus(p); return;
                case CC.E_GETSIGNREWARD: OnSign(p); return;
                case CC.E_GETDAILYREWARD: OnDailyReward(p, m.Parse(GetDailyRewardParam.Parser)); return;
                case CC.E_GETDAILYTASKACTIVITY: OnTaskActivity(p, m.Parse(GetDailyTaskActivityParam.Parser)); return;
                case CC.E_FETCH_LEADERBOARD_DATA: OnLeaderboard(p, m.Parse(FetchLeaderboardDataParam.Parser)); return;
                case CC.E_MVP_FETCH: OnMvpFetch(p); return;
                case CC.E_MVP_REWARD: OnMvpReward(p); return;
                case CC.E_REPORT: OnReport(p, m.Parse(ReportParam.Parser)); return;
                case CC.E_FETCH_ADV_DATA: p.connection.SendPm(AdvPM(p), PMI.AdvPM); return;
                case CC.E_SDK_BIND: OnSdkBind(p, m.Parse(SDKBindParam.Parser)); return;
                case CC.E_CLIENT_CHECKPOINT: return;
            }
            switch ((CH)m.channel)
            {
                case CH.E_START_SYNC_TIME:
                    p.connection.Send((int)CH.E_SYNC_TIME, new TimeSyncDTO { Ticks = DateTime.UtcNow.Ticks });
                    return;
                case CH.E_SYNC_TIME:
                    TimeSyncDTO echo = m.Parse(TimeSyncDTO.Parser);
                    int ping = (int)Math.Max(1, (DateTime.UtcNow.Ticks - echo.Ticks) / TimeSpan.TicksPerMillisecond);
                    p.connection.Send((int)CH.E_PING_TIME, new TimeSyncAckDTO { Ping = ping });
                    return;
            }
            Log.Warn("lobby: message " + m.channel + " of " + p.uid + " is not served");
        }

        void Push(Player p, PmUpdate u)
        {
            if (p.connection != null)
            {
                p.connection.SendPm(u);
            }
        }

        /// <summary>The platform's GameSystemPM (cache 1001): its status (field 1002) is the ErrorMapping id of a refusal.</summary>
        public void PushSystemStatus(Player p, int errorId)
        {
            Push(p, new PmUpdate(barreleye.cache.proxy_model.ProxyModelHandler.kGameSystemPM).Int(barreleye.cache.proxy_model.ProxyModelHandler.kGameSystemPM_status, errorId));
        }

        #endregion

        #region login, character, status

        void OnLobbyLogin(Player p)
        {
            LobbyConnection c = p.connection;
            int now = Now();
            // every other model first: the client leaves the login on the first PlayerPM and builds the lobby from them
            c.SendPm(new PmFields().Bool(PMI.GameSystemPM_marqueeTrigger, false), PMI.GameSystemPM);
            c.SendPm(ShopPM(p, true), PMI.ShopPM);
            c.SendPm(MailPM(p), PMI.MailDataPM);
            c.SendPm(SnsPM(p), PMI.SNSDataPM);
            c.SendPm(TeamPM(p), PMI.TeamPM);
            c.SendPm(ChestPM(p), PMI.ChestPM);
            c.SendPm(AdvPM(p), PMI.AdvPM);
            c.SendPm(LeaderboardSystemPM(p), PMI.LeaderboardSystemPM);
            c.SendPm(MatchScenePM(p), PMI.MatchScenePM);
            c.SendPm(new PmFields(), PMI.ChatPM);
            c.SendPm(p.PlayerPM(now), PMI.PlayerPM);
            NotifyFriendsOfState(p);
            // the login quest of the day
            Progress(p, DailyTaskType.DailytaskLogin, 1, true);
        }

        void OnDeviceData(Player p, DeviceDataParam d)
        {
            Log.Info("lobby: " + p.uid + " device cpu " + d.Cpu + " mem " + d.Men + " " + d.NetworkType + " " + d.Phone);
        }

        void OnCreateCharacter(Player p, CreateCharacterParam c)
        {
            string name = (c.Nickname ?? string.Empty).Trim();
            bool nameTaken = m_byUid.Values.Any(o => o != p && o.created && string.Equals(o.nickname, name, StringComparison.OrdinalIgnoreCase));
            bool nationOk = data.countries.Count == 0 || data.countries.ContainsKey(c.Nation);
            if (p.created || name.Length == 0 || nameTaken || !nationOk)
            {
                Log.Warn("lobby: " + p.uid + " character refused (name '" + name + "'" + (nameTaken ? " taken" : "") + ", nation " + c.Nation + ")");
                Push(p, new PmUpdate(PMI.PlayerPM).Bool(PMI.PlayerPM_createCharacterTrigger, !p.created));
                return;
            }
            p.created = true;
            p.nickname = name;
            p.gender = (int)c.Gender;
            p.nation = c.Nation;
            p.phone = c.Phone;
            p.bestHat = 0;
            p.bestBackpack = 0;
            ApplyGenderDefaults(p);
            Push(p, new PmUpdate(PMI.PlayerPM)
                .Str(PMI.PlayerPM_nickname, p.nickname)
                .Int(PMI.PlayerPM_gender, p.gender)
                .Int(PMI.PlayerPM_nation, p.nation)
                .Int(PMI.PlayerPM_equipHat, p.equipHat)
                .Int(PMI.PlayerPM_equipBackpack, p.equipBackpack)
                .Int(PMI.PlayerPM_bestHat, p.bestHat)
                .Int(PMI.PlayerPM_bestBackpack, p.bestBackpack)
                .Int(PMI.PlayerPM_equipAgent, p.equipAgent)
                .Bool(PMI.PlayerPM_createCharacterTrigger, false));
            Log.Info("lobby: " + p.uid + " created '" + p.nickname + "'");
        }

        // SDKBindResultDTO.result as the client's CtiLobbyClient reads it
        const int kBindFailed = 2;
        const int kSwitchDone = 5;
        const int kOperationFailed = 7;

        /// <summary>
        /// E_SDK_BIND: the Facebook and Google sign-in services are stand-ins that report "not available", so no
        /// request can carry a token that they issued: a bind or a switch is refused, and with no account ever
        /// bound there is nothing to unbind and no bound account's reward to claim.
        /// </summary>
        void OnSdkBind(Player p, SDKBindParam b)
        {
            SDKBindResultDTO r = new SDKBindResultDTO { Type = b.Type, SdkID = b.SdkID ?? string.Empty };
            switch (b.Op)
            {
                case 0: r.Result = kBindFailed; break;
                case 2: r.Result = kSwitchDone; r.Type = 0; break;   // result 5 with a type other than 1: the switch failed
                default: r.Result = kOperationFailed; break;
            }
            Log.Info("lobby: " + p.uid + " sdk op " + b.Op + " (type " + b.Type + ") refused: no sign-in service");
            p.connection.Send((int)CC.E_SDK_BIND, r);
            Push(p, new PmUpdate(PMI.PlayerPM)
                .Bool(PMI.PlayerPM_facebookBind, false)
                .Bool(PMI.PlayerPM_googleBind, false)
                .Bool(PMI.PlayerPM_sdkReward, false));
        }

        void OnFetchStatus(Player p)
        {
            PmUpdate u = new PmUpdate(PMI.PlayerPM).Int(PMI.PlayerPM_status, p.status);
            if (p.fight != null && p.redirect != null && p.status == Player.kStatusMatch)
            {
                u.Msg(PMI.PlayerPM_redirectFightServer, p.redirect);
            }
            Push(p, u);
        }

        public void SetStatus(Player p, int status)
        {
            if (p.status == status)
            {
                return;
            }
            p.status = status;
            Push(p, new PmUpdate(PMI.PlayerPM).Int(PMI.PlayerPM_status, status));
            NotifyFriendsOfState(p);
        }

        void OnChangeNation(Player p, ChangeNationParam c)
        {
            if (data.countries.Count > 0 && !data.countries.ContainsKey(c.Nation))
            {
                Log.Warn("lobby: " + p.uid + " unknown nation " + c.Nation);
                return;
            }
            p.nation = c.Nation;
            Push(p, new PmUpdate(PMI.PlayerPM).Int(PMI.PlayerPM_nation, p.nation).Str(PMI.PlayerPM_nickname, p.nickname));
        }

        void CheckDailyReset(Player p)
        {
            int now = Now();
            if (now < p.dailyFreshTime)
            {
                return;
            }
            bool newWeek = DateTimeOffset.FromUnixTimeSeconds(p.dailyFreshTime).ToLocalTime().DayOfWeek == DayOfWeek.Monday;
            p.dailyFreshTime = NextMidnight();
            ResetDailyTasks(p);
            if (newWeek)
            {
                p.weeklyActivity = 0;
                p.weeklyRewards.Clear();
                p.weeklyEarnCash2 = 0;
            }
            if (p.connection != null)
            {
                Push(p, new PmUpdate(PMI.PlayerPM)
                    .Int(PMI.PlayerPM_dailyFreshTime, p.dailyFreshTime)
                    .Replace(PMI.PlayerPM_dailyTasks, p.DailyTaskList())
                    .Int(PMI.PlayerPM_dailyActivity, p.dailyActivity)
                    .Ints(PMI.PlayerPM_dailyRewards, p.dailyRewards)
                    .Int(PMI.PlayerPM_weeklyActivity, p.weeklyActivity)
                    .Ints(PMI.PlayerPM_weeklyRewards, p.weeklyRewards)
                    .Int(PMI.PlayerPM_weeklyEarnCash2, p.weeklyEarnCash2)
                    .Bool(PMI.PlayerPM_hasFreeChest, p.hasFreeChest));
                p.connection.SendPm(ChestPM(p), PMI.ChestPM);
            }
        }

        #endregion

        #region cash and goods

        /// <summary>Adds (or with a negative count takes) an amount of a currency; returns the update of its field.</summary>
        void AddCash(Player p, int rid, int count, PmUpdate u = null)
        {
            if (rid == Config.Cash1RId)
            {
                p.cash1 += count;
                if (u != null) u.Int(PMI.PlayerPM_cash1, p.cash1);
            }
            else if (rid == Config.Cash2RId)
            {
                p.cash2 += count;
                if (u != null) u.Int(PMI.PlayerPM_cash2, p.cash2);
            }
            else
            {
                int have;
                p.chipMap.TryGetValue(rid, out have);
                p.chipMap[rid] = have + count;
                if (u != null) u.MapSet(PMI.PlayerPM_chipMap, rid, have + count);
            }
        }

        bool IsCash(int rid)
        {
            return rid == Config.Cash1RId || rid == Config.Cash2RId || rid == Config.Cash3RId || rid == Config.Cash4RId || data.cashItems.ContainsKey(rid);
        }

        /// <summary>Gives goods (a currency or an item of the hat, backpack, parachute, agent or skill tables).</summary>
        void Give(Player p, int rid, int count, PmUpdate u)
        {
            if (IsCash(rid))
            {
                AddCash(p, rid, count, u);
            }
            else if (data.hats.ContainsKey(rid))
            {
                AddOwned(p.ownedHat, rid, count, u, PMI.PlayerPM_ownedHat);
            }
            else if (data.backpacks.ContainsKey(rid))
            {
                AddOwned(p.ownedBackpack, rid, count, u, PMI.PlayerPM_ownedBackpack);
            }
            else if (data.parachutes.ContainsKey(rid))
            {
                AddOwned(p.ownedParachute, rid, count, u, PMI.PlayerPM_playerOwnedParachute);
            }
            else if (data.parachuteBases.ContainsKey(rid))
            {
                AddOwned(p.ownedParachuteBase, rid, count, u, PMI.PlayerPM_playerOwnedParachuteBase);
            }
            else if (data.agents.ContainsKey(rid))
            {
                GiveAgent(p, rid, u);
            }
            else if (data.skills.ContainsKey(rid))
            {
                if (!p.skills.Contains(rid))
                {
                    p.skills.Add(rid);
                    u.Ints(PMI.PlayerPM_skills, p.skills);
                }
            }
            else
            {
                Log.Warn("lobby: goods " + rid + " are in no table");
            }
        }

        static void AddOwned(SortedDictionary<int, int> map, int rid, int count, PmUpdate u, int field)
        {
            int have;
            map.TryGetValue(rid, out have);
            map[rid] = have + count;
            u.MapSet(field, rid, have + count);
        }

        void GiveAgent(Player p, int rid, PmUpdate u)
        {
            if (!p.agents.Contains(rid))
            {
                p.agents.Add(rid);
                u.Ints(PMI.PlayerPM_agents, p.agents);
            }
            Agent a = data.agents[rid];
            bool skillsChanged = false;
            for (int i = 0; i < a.SkillLength; ++i)
            {
                if (!p.skills.Contains(a.Skill(i)))
                {
                    p.skills.Add(a.Skill(i));
                    skillsChanged = true;
                }
            }
            if (skillsChanged)
            {
                u.Ints(PMI.PlayerPM_skills, p.skills);
            }
        }

        GoodsExchangePackDTO GiveAll(Player p, IEnumerable<Goods> goods, PmUpdate u)
        {
            GoodsExchangePackDTO pack = new GoodsExchangePackDTO();
            foreach (Goods g in goods)
            {
                Give(p, g.rid, g.count, u);
                pack.Goods.Add(new GoodsExchangeDTO { Rid = g.rid, Count = g.count });
            }
            return pack;
        }

        /// <summary>Takes a price if the player has it; false (and nothing taken) when the cash is short.</summary>
        bool Pay(Player p, int rid, int count, PmUpdate u)
        {
            if (count < 0 || p.CashOf(rid, data) < count)
            {
                return false;
            }
            if (count > 0)
            {
                AddCash(p, rid, -count, u);
            }
            return true;
        }

        void PushCash(Player p)
        {
            PmUpdate u = new PmUpdate(PMI.PlayerPM).Int(PMI.PlayerPM_cash1, p.cash1).Int(PMI.PlayerPM_cash2, p.cash2);
            foreach (KeyValuePair<int, int> kv in p.chipMap)
            {
                u.MapSet(PMI.PlayerPM_chipMap, kv.Key, kv.Value);
            }
            Push(p, u);
        }

        #endregion
    }
}
