// Stand-in for the game's servers: one account's state, kept in memory, and its PlayerPM.
using System.Collections.Generic;
using Io.Dranonix.ChijiProtocol.Pb;
using PMI = Chiji.cache.proxy_model.ProxyModelIndex;

namespace Chiji.GameServer
{
    public class DailyTaskState
    {
        public int taskRId;
        public int count;
        public int status;          // 0 running, 1 its activity claimed
    }

    public class MailState
    {
        public int uid;
        public int rid;             // mail template
        public int effectTime;      // unix seconds
        public List<Goods> attach = new List<Goods>();
        public bool gained;
    }

    public class Player
    {
        // PlayerGameStatus
        public const int kStatusInit = 0;
        public const int kStatusLobby = 1;
        public const int kStatusMatch = 2;
        public const int kStatusLoading = 3;
        public const int kStatusFight = 4;

        public int uid;
        public string uuid;
        public byte[] token;
        public LobbyConnection connection;

        public bool created;
        public string nickname = string.Empty;
        public int gender;
        public int nation;
        public string phone = string.Empty;
        public int cash1;
        public int cash2;
        public int level = 1;
        public int exp;
        public int equipHat;
        public int equipBackpack;
        public readonly SortedDictionary<int, int> ownedHat = new SortedDictionary<int, int>();
        public readonly SortedDictionary<int, int> ownedBackpack = new SortedDictionary<int, int>();
        public int bestHat;
        public int bestBackpack;
        public int hatLevel;
        public int backpackLevel;
        public readonly SortedDictionary<int, int> chipMap = new SortedDictionary<int, int>();
        public int signRewardFreshTime;
        public int signRewardRecord;
        public int dailyFreshTime;
        public readonly List<int> weeklyRewards = new List<int>();
        public int weeklyActivity;
        public readonly List<int> dailyRewards = new List<int>();
        public int dailyActivity;
        public readonly SortedDictionary<int, DailyTaskState> dailyTasks = new SortedDictionary<int, DailyTaskState>();
        public readonly List<int> agents = new List<int>();
        public int equipAgent;
        public readonly List<int> skills = new List<int>();
        public int equipSkill;
        public int equipPassiveSkill;
        public readonly List<int> rechargeRecord = new List<int>();
        public int monthCardEnd;    // unix seconds; 0 none
        public int mvpRewardCount;
        public int mvpRewardDay;    // the day (unix days) of the last month-card claim
        public int status = kStatusLobby;
        public FightStartDTO redirect;
        public int parachuteBase;
        public int parachute;
        public readonly SortedDictionary<int, int> ownedParachuteBase = new SortedDictionary<int, int>();
        public readonly SortedDictionary<int, int> ownedParachute = new SortedDictionary<int, int>();
        public int weeklyEarnCash2;
        public readonly PlayerTotalStatDTO soloStat = new PlayerTotalStatDTO();
        public readonly PlayerTotalStatDTO team2Stat = new PlayerTotalStatDTO();
        public readonly PlayerTotalStatDTO team4Stat = new PlayerTotalStatDTO();
        public bool hasFreeChest = true;

        // chests
        public int chestShopFreshTime;
        public readonly List<int> chestShop = new List<int>();

        // mail
        public readonly List<MailState> mails = new List<MailState>();

        // friends: uid -> true once accepted; invitations received
        public readonly List<int> friends = new List<int>();
        public readonly List<int> invitations = new List<int>();

        // team
        public Team team;
        public bool ready;

        // match / fight
        public int matchMode;
        public Fight fight;

        public PlayerPortraitDTO Portrait()
        {
            return new PlayerPortraitDTO { Nickname = nickname, Gender = gender, Nation = nation };
        }

        public PlayerTotalStatDTO StatOf(int mode)
        {
            switch ((FightMode)mode)
            {
                case FightMode.Team2: return team2Stat;
                case FightMode.Team4: return team4Stat;
                default: return soloStat;
            }
        }

        public int CashOf(int rid, StaticData data)
        {
            if (rid == data.gameConfig.Cash1RId) return cash1;
            if (rid == data.gameConfig.Cash2RId) return cash2;
            int n;
            return chipMap.TryGetValue(rid, out n) ? n : 0;
        }

        static PmFields DailyTask(DailyTaskState t)
        {
            return new PmFields()
                .Int(PMI.PlayerPM_dailyTasks_taskRId, t.taskRId)
                .Int(PMI.PlayerPM_dailyTasks_count, t.count)
                .Int(PMI.PlayerPM_dailyTasks_status, t.status);
        }

        public PmFields DailyTaskFields(int rid)
        {
            return DailyTask(dailyTasks[rid]);
        }

        public IEnumerable<PmFields> DailyTaskList()
        {
            foreach (DailyTaskState t in dailyTasks.Values)
            {
                yield return DailyTask(t);
            }
        }

        public int MvpRemain(int now)
        {
            return monthCardEnd > now ? monthCardEnd - now : 0;
        }

        /// <summary>The whole PlayerPM.</summary>
        public PmFields PlayerPM(int now)
        {
            PmFields f = new PmFields()
                .Int(PMI.PlayerPM_uid, uid)
                .Str(PMI.PlayerPM_nickname, nickname)
                .Int(PMI.PlayerPM_gender, gender)
                .Int(PMI.PlayerPM_cash1, cash1)
                .Int(PMI.PlayerPM_cash2, cash2)
                .Int(PMI.PlayerPM_equipHat, equipHat)
                .Int(PMI.PlayerPM_equipBackpack, equipBackpack)
                .Map(PMI.PlayerPM_ownedHat, ownedHat)
                .Map(PMI.PlayerPM_ownedBackpack, ownedBackpack)
                .Int(PMI.PlayerPM_bestHat, bestHat)
                .Int(PMI.PlayerPM_bestBackpack, bestBackpack)
                .Int(PMI.PlayerPM_level, level)
                .Int(PMI.PlayerPM_exp, exp)
                .Int(PMI.PlayerPM_hatLevel, hatLevel)
                .Int(PMI.PlayerPM_backpackLevel, backpackLevel)
                .Map(PMI.PlayerPM_chipMap, chipMap)
                .Int(PMI.PlayerPM_signRewardFreshTime, signRewardFreshTime)
                .Int(PMI.PlayerPM_signRewardRecord, signRewardRecord)
                .Bool(PMI.PlayerPM_signGetItemTrigger, false)
                .Int(PMI.PlayerPM_dailyFreshTime, dailyFreshTime)
                .Ints(PMI.PlayerPM_weeklyRewards, weeklyRewards)
                .Int(PMI.PlayerPM_weeklyActivity, weeklyActivity)
                .Ints(PMI.PlayerPM_dailyRewards, dailyRewards)
                .Int(PMI.PlayerPM_dailyActivity, dailyActivity)
                .Elements(PMI.PlayerPM_dailyTasks, DailyTaskList())
                .Bool(PMI.PlayerPM_dailyTaskGetItemTrigger, false)
                .Ints(PMI.PlayerPM_agents, agents)
                .Int(PMI.PlayerPM_equipAgent, equipAgent)
                .Ints(PMI.PlayerPM_skills, skills)
                .Int(PMI.PlayerPM_equipSkill, equipSkill)
                .Int(PMI.PlayerPM_equipPassiveSkill, equipPassiveSkill)
                .Ints(PMI.PlayerPM_rechargeRecord, rechargeRecord)
                .Int(PMI.PlayerPM_mvpDiscountRemainTime, MvpRemain(now))
                .Int(PMI.PlayerPM_mvpRewardCount, mvpRewardCount)
                .Int(PMI.PlayerPM_status, status)
                .Bool(PMI.PlayerPM_createCharacterTrigger, !created)
                .Msg(PMI.PlayerPM_equipParachute, new EquipParachuteDTO { ParachuteBaseRId = parachuteBase, ParachuteRId = parachute })
                .Map(PMI.PlayerPM_playerOwnedParachuteBase, ownedParachuteBase)
                .Map(PMI.PlayerPM_playerOwnedParachute, ownedParachute)
                .Int(PMI.PlayerPM_nation, nation)
                .Int(PMI.PlayerPM_weeklyEarnCash2, weeklyEarnCash2)
                .Bool(PMI.PlayerPM_facebookBind, false)
                .Bool(PMI.PlayerPM_googleBind, false)
                .Int(PMI.PlayerPM_zone, 0)
                .Bool(PMI.PlayerPM_sdkReward, false)
                .Msg(PMI.PlayerPM_soloStat, soloStat)
                .Msg(PMI.PlayerPM_team2Stat, team2Stat)
                .Msg(PMI.PlayerPM_team4Stat, team4Stat)
                .Msg(PMI.PlayerPM_oldStat, Sum())
                .Bool(PMI.PlayerPM_hasFreeChest, hasFreeChest);
            if (redirect != null)
            {
                f.Msg(PMI.PlayerPM_redirectFightServer, redirect);
            }
            return f;
        }

        /// <summary>All modes together.</summary>
        public PlayerTotalStatDTO Sum()
        {
            PlayerTotalStatDTO s = new PlayerTotalStatDTO();
            foreach (PlayerTotalStatDTO x in new[] { soloStat, team2Stat, team4Stat })
            {
                s.FightCount += x.FightCount;
                s.WinCount += x.WinCount;
                s.KillCount += x.KillCount;
                s.Top10Count += x.Top10Count;
                s.DeadCount += x.DeadCount;
            }
            return s;
        }
    }
}
