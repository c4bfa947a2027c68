// Stand-in for the game's servers: the static data the client ships (staticdata/<Root>.flat), read the way the
// client's StaticDataManager reads it (EasyCrypt, sparse unpacking, GetRootAs<Root>).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Google.FlatBuffers;
using io.dranonix.chiji.fbs;
using Chiji.Util;

namespace Chiji.GameServer
{
    public class StaticData
    {
        public readonly string folder;

        public GameConfig gameConfig;
        public FightConfig fightConfig;
        public TextResConfig textRes;

        public readonly Dictionary<int, Agent> agents = new Dictionary<int, Agent>();
        public readonly Dictionary<int, Skill> skills = new Dictionary<int, Skill>();
        public readonly Dictionary<int, ShopItem> shopItems = new Dictionary<int, ShopItem>();
        public readonly Dictionary<int, ShopSkill> shopSkills = new Dictionary<int, ShopSkill>();
        public readonly Dictionary<int, ShopAgent> shopAgents = new Dictionary<int, ShopAgent>();
        public readonly Dictionary<int, ChestShopInfo> chests = new Dictionary<int, ChestShopInfo>();
        public readonly Dictionary<int, CashItem> cashItems = new Dictionary<int, CashItem>();
        public readonly Dictionary<int, HatInfo> hats = new Dictionary<int, HatInfo>();
        public readonly Dictionary<int, BackpackInfo> backpacks = new Dictionary<int, BackpackInfo>();
        public readonly Dictionary<int, HatLevelInfo> hatLevels = new Dictionary<int, HatLevelInfo>();
        public readonly Dictionary<int, BackpackLevelInfo> backpackLevels = new Dictionary<int, BackpackLevelInfo>();
        public readonly Dictionary<int, ParachuteInfo> parachutes = new Dictionary<int, ParachuteInfo>();
        public readonly Dictionary<int, ParachuteBaseInfo> parachuteBases = new Dictionary<int, ParachuteBaseInfo>();
        public readonly List<SignReward> signRewards = new List<SignReward>();
        public readonly List<NewSignReward> newSignRewards = new List<NewSignReward>();
        public readonly Dictionary<int, DailyTask> dailyTasks = new Dictionary<int, DailyTask>();
        public readonly Dictionary<int, DailyTaskReward> dailyTaskRewards = new Dictionary<int, DailyTaskReward>();
        public readonly Dictionary<int, MailTemplate> mailTemplates = new Dictionary<int, MailTemplate>();
        public readonly Dictionary<int, Country> countries = new Dictionary<int, Country>();
        public readonly Dictionary<int, Mvp> mvps = new Dictionary<int, Mvp>();
        public readonly Dictionary<int, RechargeItem> rechargeItems = new Dictionary<int, RechargeItem>();
        public readonly List<PlayerLevelInfo> playerLevels = new List<PlayerLevelInfo>();
        public readonly List<NoticeInfo> notices = new List<NoticeInfo>();
        public readonly Dictionary<int, Firearms> firearms = new Dictionary<int, Firearms>();
        public readonly Dictionary<int, Grenade> grenades = new Dictionary<int, Grenade>();
        public readonly Dictionary<int, Supply> supplies = new Dictionary<int, Supply>();
        public readonly Dictionary<int, Bullet> bullets = new Dictionary<int, Bullet>();
        public readonly Dictionary<int, Equipment> equipments = new Dictionary<int, Equipment>();
        public readonly Dictionary<int, VehicleInfo> vehicles = new Dictionary<int, VehicleInfo>();
        public readonly Dictionary<int, TutorialInfo> tutorials = new Dictionary<int, TutorialInfo>();
        public readonly List<RecommendSpot> recommendSpots = new List<RecommendSpot>();
        public TitanFightConfig titanFightConfig;
        public readonly List<TitanInfo> titans = new List<TitanInfo>();
        public readonly List<TitanFirearm> titanFirearms = new List<TitanFirearm>();

        public StaticData(string folder)
        {
            this.folder = folder;
        }

        /// <summary>Reads every table the servers use; a missing or damaged file is reported and leaves its table empty.</summary>
        public void Load()
        {
            gameConfig = Root<GameConfig>("GameConfig");
            fightConfig = Root<FightConfig>("FightConfig");
            textRes = Root<TextResConfig>("TextResConfig");

            Rows<AgentList_FBS, Agent>("AgentList_FBS", (l, i) => l.DataList(i), l => l.DataListLength, r => agents[r.Rid] = r);
            Rows<SkillList_FBS, Skill>("SkillList_FBS", (l, i) => l.DataList(i), l => l.DataListLength, r => skills[r.Rid] = r);
            Rows<ShopItemList_FBS, ShopItem>("ShopItemList_FBS", (l, i) => l.DataList(i), l => l.DataListLength, r => shopItems[r.Rid] = r);
            Rows<ShopSkillList_FBS, ShopSkill>("ShopSkillList_FBS", (l, i) => l.DataList(i), l => l.DataListLength, r => shopSkills[r.Rid] = r);
            Rows<ShopAgentList_FBS, ShopAgent>("ShopAgentList_FBS", (l, i) => l.DataList(i), l => l.DataListLength, r => shopAgents[r.Rid] = r);
            Rows<ChestShopInfoList_FBS, ChestShopInfo>("ChestShopInfoList_FBS", (l, i) => l.DataList(i), l => l.DataListLength, r => chests[r.Rid] = r);
            Rows<CashItemList_FBS, CashItem>("CashItemList_FBS", (l, i) => l.DataList(i), l => l.DataListLength, r => cashItems[r.Rid] = r);
            Rows<HatInfoList_FBS, HatInfo>("HatInfoList_FBS", (l, i) => l.DataList(i), l => l.DataListLength, r => hats[r.Rid] = r);
            Rows<BackpackInfoList_FBS, BackpackInfo>("BackpackInfoList_FBS", (l, i) => l.DataList(i), l => l.DataListLength, r => backpacks[r.Rid] = r);
            Rows<HatLevelInfoList_FBS, HatLevelInfo>("HatLevelInfoList_FBS", (l, i) => l.DataList(i), l => l.DataListLength, r => hatLevels[r.Level] = r);
            Rows<BackpackLevelInfoList_FBS, BackpackLevelInfo>("BackpackLevelInfoList_FBS", (l, i) => l.DataList(i), l => l.DataListLength, r => backpackLevels[r.Level] = r);
            Rows<ParachuteInfoList_FBS, ParachuteInfo>("ParachuteInfoList_FBS", (l, i) => l.DataList(i), l => l.DataListLength, r => parachutes[r.Rid] = r);
            Rows<ParachuteBaseInfoList_FBS, ParachuteBaseInfo>("ParachuteBaseInfoList_FBS", (l, i) => l.DataList(i), l => l.DataListLength, r => parachuteBases[r.Rid] = r);
            Rows<SignRewardList_FBS, SignReward>("SignRewardList_FBS", (l, i) => l.DataList(i), l => l.DataListLength, r => signRewards.Add(r));
            Rows<NewSignRewardList_FBS, NewSignReward>("NewSignRewardList_FBS", (l, i) => l.DataList(i), l => l.DataListLength, r => newSignRewards.Add(r));
            Rows<DailyTaskList_FBS, DailyTask>("DailyTaskList_FBS", (l, i) => l.DataList(i), l => l.DataListLength, r => dailyTasks[r.Rid] = r);
            Rows<DailyTaskRewardList_FBS, DailyTaskReward>("DailyTaskRewardList_FBS", (l, i) => l.DataList(i), l => l.DataListLength, r => dailyTaskRewards[r.Rid] = r);
            Rows<MailTemplateList_FBS, MailTemplate>("MailTemplateList_FBS", (l, i) => l.DataList(i), l => l.DataListLength, r => mailTemplates[r.Rid] = r);
            Rows<CountryList_FBS, Country>("CountryList_FBS", (l, i) => l.DataList(i), l => l.DataListLength, r => countries[r.Rid] = r);
            Rows<MvpList_FBS, Mvp>("MvpList_FBS", (l, i) => l.DataList(i), l => l.DataListLength, r => mvps[r.Rid] = r);
            Rows<RechargeItemList_FBS, RechargeItem>("RechargeItemList_FBS", (l, i) => l.DataList(i), l => l.DataListLength, r => rechargeItems[r.Rid] = r);
            Rows<PlayerLevelInfoList_FBS, PlayerLevelInfo>("PlayerLevelInfoList_FBS", (l, i) => l.DataList(i), l => l.DataListLength, r => playerLevels.Add(r));
            Rows<NoticeInfoList_FBS, NoticeInfo>("NoticeInfoList_FBS", (l, i) => l.DataList(i), l => l.DataListLength, r => notices.Add(r));
            Rows<FirearmsList_FBS, Firearms>("FirearmsList_FBS", (l, i) => l.DataList(i), l => l.DataListLength, r => firearms[r.Rid] = r);
            Rows<GrenadeList_FBS, Grenade>("GrenadeList_FBS", (l, i) => l.DataList(i), l => l.DataListLength, r => grenades[r.Rid] = r);
            Rows<SupplyList_FBS, Supply>("SupplyList_FBS", (l, i) => l.DataList(i), l => l.DataListLength, r => supplies[r.Rid] = r);
            Rows<BulletList_FBS, Bullet>("BulletList_FBS", (l, i) => l.DataList(i), l => l.DataListLength, r => bullets[r.Rid] = r);
            Rows<EquipmentList_FBS, Equipment>("EquipmentList_FBS", (l, i) => l.DataList(i), l => l.DataListLength, r => equipments[r.Rid] = r);
            Rows<VehicleInfoList_FBS, VehicleInfo>("VehicleInfoList_FBS", (l, i) => l.DataList(i), l => l.DataListLength, r => vehicles[r.Rid] = r);
            Rows<TutorialInfoList_FBS, TutorialInfo>("TutorialInfoList_FBS", (l, i) => l.DataList(i), l => l.DataListLength, r => tutorials[r.Rid] = r);
            Rows<RecommendSpotList_FBS, RecommendSpot>("RecommendSpotList_FBS", (l, i) => l.DataList(i), l => l.DataListLength, r => recommendSpots.Add(r));
            titanFightConfig = Root<TitanFightConfig>("TitanFightConfig");
            Rows<TitanInfoList_FBS, TitanInfo>("TitanInfoList_FBS", (l, i) => l.DataList(i), l => l.DataListLength, r => titans.Add(r));
            Rows<TitanFirearmList_FBS, TitanFirearm>("TitanFirearmList_FBS", (l, i) => l.DataList(i), l => l.DataListLength, r => titanFirearms.Add(r));

            signRewards.Sort((a, b) => a.Day.CompareTo(b.Day));
            newSignRewards.Sort((a, b) => a.Day.CompareTo(b.Day));
            playerLevels.Sort((a, b) => a.Level.CompareTo(b.Level));
            notices.Sort((a, b) => b.Priority.CompareTo(a.Priority));
        }

        /// <summary>The text of a text id in a language (Io.Dranonix.CommonProtocol.Pb.I18NType), else in the first one it has.</summary>
        public string Text(int textId, int language)
        {
            if (textRes.ByteBuffer == null)
            {
                return null;
            }
            for (int i = 0; i < textRes.TextResLength; ++i)
            {
                TextRes? t = textRes.TextRes(i);
                if (!t.HasValue || t.Value.Uid != textId)
                {
                    continue;
                }
                string first = null;
                for (int k = 0; k < t.Value.IntnLength; ++k)
                {
                    IntnText? x = t.Value.Intn(k);
                    if (!x.HasValue)
                    {
                        continue;
                    }
                    if (x.Value.IntnType == language)
                    {
                        return x.Value.Text;
                    }
                    if (first == null)
                    {
                        first = x.Value.Text;
                    }
                }
                return first;
            }
            return null;
        }

        /// <summary>The bytes of staticdata/name.flat unscrambled and unpacked, or null.</summary>
        byte[] ReadFile(string name)
        {
            string path = Path.Combine(folder, name + ".flat");
            if (!File.Exists(path))
            {
                Log.Warn("static data: " + name + ".flat is missing");
                return null;
            }
            byte[] data = File.ReadAllBytes(path);
            SA.Common.FileSystem.EasyCrypt(ref data);
            byte[] res = new byte[Math.Max(64, data.Length * 4)];
            while (true)
            {
                try
                {
                    int n = CtiUtility.SparseArray_Decompress(data, data.Length, ref res);
                    byte[] exact = new byte[n];
                    Buffer.BlockCopy(res, 0, exact, 0, n);
                    return exact;
                }
                catch (InvalidDataException e)
                {
                    if (res.Length > data.Length * 1024)
                    {
                        Log.Warn("static data: " + name + ".flat is damaged (" + e.Message + ")");
                        return null;
                    }
                    res = new byte[res.Length * 4];
                }
            }
        }

        T Root<T>(string name) where T : struct, IFlatbufferObject
        {
            byte[] data = ReadFile(name);
            if (data == null)
            {
                return default(T);
            }
            MethodInfo mi = typeof(T).GetMethod("GetRootAs" + name, new Type[] { typeof(ByteBuffer) });
            return (T)mi.Invoke(null, new object[] { new ByteBuffer(data) });
        }

        void Rows<TList, TRow>(string name, Func<TList, int, TRow?> row, Func<TList, int> count, Action<TRow> add)
            where TList : struct, IFlatbufferObject where TRow : struct
        {
            TList list = Root<TList>(name);
            if (list.ByteBuffer == null)
            {
                return;
            }
            int n = count(list);
            for (int i = 0; i < n; ++i)
            {
                TRow? r = row(list, i);
                if (r.HasValue)
                {
                    add(r.Value);
                }
            }
        }
    }
}
