// Stand-in for the game's servers: the lobby's own tables (ServerTables.json beside the program).
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Chiji.GameServer
{
    public class Goods
    {
        public int rid;
        public int count;
    }

    public class FightTable
    {
        public int cash2PerKill;
        public List<int> cash2ForRank = new List<int>();
        public int cash2Participation;
        public int expPerFight;
        public int matchWaitSeconds = 5;
        public int matchMaxPlayers = 100;
    }

    public class ServerTables
    {
        public List<Goods> newAccount = new List<Goods>();
        public Dictionary<int, List<Goods>> shopPrices = new Dictionary<int, List<Goods>>();
        public Dictionary<int, Goods> chestPrices = new Dictionary<int, Goods>();
        public Dictionary<int, int> chestDropCount = new Dictionary<int, int>();
        public int chestShopFreshSeconds = 86400;
        public Dictionary<int, int> rechargeGold = new Dictionary<int, int>();
        public Dictionary<int, float> rechargeMoney = new Dictionary<int, float>();
        public Dictionary<int, List<Goods>> mailAttachments = new Dictionary<int, List<Goods>>();
        public Dictionary<int, List<Goods>> activityRewards = new Dictionary<int, List<Goods>>();
        public int monthCardDailyGold;
        public FightTable fight = new FightTable();

        public static ServerTables Load(string path)
        {
            JsonSerializerOptions options = new JsonSerializerOptions
            {
                IncludeFields = true,
                ReadCommentHandling = JsonCommentHandling.Skip,
                AllowTrailingCommas = true,
            };
            return JsonSerializer.Deserialize<ServerTables>(File.ReadAllText(path), options);
        }
    }
}
