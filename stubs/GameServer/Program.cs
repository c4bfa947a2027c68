// Stand-in for the game's servers: the console program. It reads the static data the client ships, binds the HTTP
// side and the lobby WebSocket to GameConfig.LoginUrl's host and port, the fight server to UDP on the same port,
// and serves until Ctrl+C (or the end of standard input with --stdin).
//   GameServer [--data <staticdata folder>] [--tables <ServerTables.json>]
using System;
using System.IO;
using System.Threading;

namespace Chiji.GameServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string dataDir = Path.Combine(AppContext.BaseDirectory, "StreamingAssets", "staticdata");
            string tablesPath = Path.Combine(AppContext.BaseDirectory, "ServerTables.json");
            bool stdin = false;
            for (int i = 0; i < args.Length; ++i)
            {
                if (args[i] == "--data" && i + 1 < args.Length) dataDir = args[++i];
                else if (args[i] == "--tables" && i + 1 < args.Length) tablesPath = args[++i];
                else if (args[i] == "--stdin") stdin = true;
                else
                {
                    Console.Error.WriteLine("usage: GameServer [--data <staticdata folder>] [--tables <ServerTables.json>] [--stdin]");
                    return 2;
                }
            }

            StaticData data = new StaticData(dataDir);
            data.Load();
            if (data.gameConfig.ByteBuffer == null || string.IsNullOrEmpty(data.gameConfig.LoginUrl))
            {
                Console.Error.WriteLine("GameConfig.flat with a LoginUrl is needed (looked in " + dataDir + ")");
                return 1;
            }
            ServerTables tables = ServerTables.Load(tablesPath);
            Uri login = new Uri(data.gameConfig.LoginUrl);
            Uri backup = string.IsNullOrEmpty(data.gameConfig.BackuploginUrl) ? null : new Uri(data.gameConfig.BackuploginUrl);
            Uri announcement = string.IsNullOrEmpty(data.gameConfig.AnnouncementUrl) ? null : new Uri(data.gameConfig.AnnouncementUrl);

            Lobby lobby = new Lobby(data, tables);
            HttpFront http = new HttpFront(lobby, login, backup, announcement);
            FightServer fight = new FightServer(lobby, data, http.Host, http.Port);
            lobby.fightServer = fight;

            http.Start();
            if (!fight.Start())
            {
                Console.Error.WriteLine("the fight server could not bind UDP " + http.Host + ":" + http.Port);
                http.Stop();
                return 1;
            }
            Log.Info("server list " + data.gameConfig.LoginUrl + ", lobby ws://" + http.Host + ":" + http.Port
                + ", fight udp " + http.Host + ":" + http.Port);

            ManualResetEvent quit = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; quit.Set(); };
            if (stdin)
            {
                new Thread(() => { while (Console.In.ReadLine() != null) { } quit.Set(); }) { IsBackground = true }.Start();
            }
            while (!quit.WaitOne(1000))
            {
                lobby.Tick();
            }
            fight.Stop();
            http.Stop();
            return 0;
        }
    }
}
