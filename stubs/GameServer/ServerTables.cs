// Stand-in for the game's servers: the lobby's own tables (ServerTables.json beside the program), the few numbers
// for which the client's static data has no field.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Chiji.GameServer
{
    /// <summary>An amount of a currency or of an item, by its static-data rid (36001 gold, 36002 silver, ...).</summary>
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
        public float itemSpread = 8f;
        public float dyingSeconds = 30f;
        public int revivedHp = 10;
        public List<int> doors = new List<int>();
        public int poisonDamage;
        public List<Goods> airDropItems = new List<Goods>();
        public List<float[]> vehicleSpawns = new List<float[]>();
        public Dictionary<int, int> vehicleSeats = new Dictionary<int, int>();
        public float vehicleGasPerKm;
        public float vehicleHitDamage;
    }

    public class Spot
    {
        public float x;
        public float z;
    }

    public class TitanTable
    {
        public float energyPerSecond = 1f;
        public int fightSeconds = 600;
        public List<Spot> spawnPoints = new List<Spot>();
        public Dictionary<int, int> gunDamage = new Dictionary<int, int>();
        public int playerFirearm;
    }

    public class ServerTables
    {
        public List<Goods> newAccount = new List<Goods>();
        public Dictionary<int, int> chestDropCount = new Dictionary<int, int>();
        public int chestShopFreshSeconds = 86400;
        public Dictionary<int, List<Goods>> mailAttachments = new Dictionary<int, List<Goods>>();
        public List<int> newAccountMails = new List<int>();
        public Dictionary<int, List<Goods>> activityRewards = new Dictionary<int, List<Goods>>();
        public List<int> announcementNotices = new List<int>();
        public List<int> maintainNotices = new List<int>();
        public int marqueeWinNotice;
        public int marqueeChestNotice;
        public List<int> marqueeChests = new List<int>();
        public FightTable fight = new FightTable();
        public TitanTable titan = new TitanTable();
        public int gameStatus;
        public List<int> version = new List<int>();

        public static ServerTables Load(string path)
        {
            JsonSerializerOptions options = new JsonSerializerOptions
            {
                IncludeFields = true,
                ReadCommentHandling = JsonCommentHandling.Skip,
                AllowTrailingCommas = true,
                NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowReadingFromString,
            };
            return JsonSerializer.Deserialize<ServerTables>(File.ReadAllText(path), options);
        }
    }
}
