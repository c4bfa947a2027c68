// Stand-in for the game's servers: the console program and its start/stop entry. It reads the static data the
// client ships and binds, on GameConfig.LoginUrl's host: the HTTP side on LoginUrl's port, the lobby WebSocket on
// GameConfig.lobbyPort and the fight server (UDP) on GameConfig.fightPort; it serves until Ctrl+C (or the end of
// standard input with --stdin). With --free-ports the three take ports that the system finds free on that host
// instead (to run beside another copy); the server list's address is then printed.
//   GameServer [--data <staticdata folder>] [--tables <ServerTables.json>] [--free-ports] [--stdin]
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using io.dranonix.chiji.fbs;

namespace Chiji.GameServer
{
    /// <summary>The servers running in this process: started from a static data folder, stopped by Stop.</summary>
    public sealed class GameServerHost : IDisposable
    {
        readonly Lobby m_lobby;
        readonly HttpFront m_http;
        readonly FightServer m_fight;
        readonly Timer m_tick;
        readonly string m_serverList;

        GameServerHost(Lobby lobby, HttpFront http, FightServer fight, string serverList)
        {
            m_lobby = lobby;
            m_http = http;
            m_fight = fight;
            m_serverList = serverList;
            m_tick = new Timer(_ => m_lobby.Tick(), null, 1000, 1000);
        }

        /// <summary>The address of the server list (GameConfig.LoginUrl).</summary>
        public string ServerListUrl { get { return m_serverList; } }

        /// <summary>The login API of the one zone that the server list names.</summary>
        public string LoginApi { get { return m_http.LoginApi; } }

        /// <summary>Folder of the static data beside the program (StreamingAssets/staticdata).</summary>
        public static string DefaultDataFolder { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets", "staticdata"); } }

        /// <summary>
        /// Starts the servers on GameConfig's host and ports, or with freePorts on ports of that host that the system
        /// finds free; throws with the reason when the data lacks an address or a port cannot be bound.
        /// </summary>
        public static GameServerHost Start(string dataDir, string tablesPath, bool freePorts = false)
        {
            StaticData data = new StaticData(dataDir);
            data.Load();
            GameConfigFields(data);
            ServerTables tables = ServerTables.Load(tablesPath);
            Uri login = new Uri(data.gameConfig.LoginUrl);
            Uri backup = string.IsNullOrEmpty(data.gameConfig.BackuploginUrl) ? null : new Uri(data.gameConfig.BackuploginUrl);
            Uri announcement = string.IsNullOrEmpty(data.gameConfig.AnnouncementUrl) ? null : new Uri(data.gameConfig.AnnouncementUrl);
            int lobbyPort = data.gameConfig.LobbyPort;
            int fightPort = data.gameConfig.FightPort;
            if (freePorts)
            {
                IPAddress ip = IPAddress.Parse(login.Host);
                Uri old = login;
                login = new UriBuilder(login) { Port = FreePort(ip, SocketType.Stream, ProtocolType.Tcp) }.Uri;
                backup = SameServer(backup, old, login);
                announcement = SameServer(announcement, old, login);
                do lobbyPort = FreePort(ip, SocketType.Stream, ProtocolType.Tcp); while (lobbyPort == login.Port);   // the system may hand the same port out twice
                fightPort = FreePort(ip, SocketType.Dgram, ProtocolType.Udp);
            }

            Lobby lobby = new Lobby(data, tables);
            HttpFront http = new HttpFront(lobby, login, backup, announcement, lobbyPort);
            FightServer fight = new FightServer(lobby, data, tables, login.Host, fightPort);
            lobby.fightServer = fight;

            http.Start();
            if (!fight.Start())
            {
                http.Stop();
                throw new InvalidOperationException("the fight server could not bind UDP " + login.Host + ":" + data.gameConfig.FightPort);
            }
            Log.Info("server list " + login + ", lobby ws://" + login.Host + ":" + http.LobbyPort
                + ", fight udp " + login.Host + ":" + fight.Port);
            return new GameServerHost(lobby, http, fight, login.ToString());
        }

        /// <summary>A port of the address that the system reports free now.</summary>
        static int FreePort(IPAddress ip, SocketType type, ProtocolType protocol)
        {
            using (Socket s = new Socket(ip.AddressFamily, type, protocol))
            {
                s.Bind(new IPEndPoint(ip, 0));
                return ((IPEndPoint)s.LocalEndPoint).Port;
            }
        }

        /// <summary>An address served by the login server moves with it.</summary>
        static Uri SameServer(Uri u, Uri oldLogin, Uri newLogin)
        {
            if (u == null || u.Host != oldLogin.Host || u.Port != oldLogin.Port)
            {
                return u;
            }
            return new UriBuilder(u) { Port = newLogin.Port }.Uri;
        }

        static void GameConfigFields(StaticData data)
        {
            GameConfig c = data.gameConfig;
            if (c.ByteBuffer == null || string.IsNullOrEmpty(c.LoginUrl))
            {
                throw new InvalidOperationException("GameConfig.flat with a loginUrl is needed (looked in " + data.folder + ")");
            }
            if (c.LobbyPort <= 0 || c.FightPort <= 0)
            {
                throw new InvalidOperationException("GameConfig has no lobbyPort or fightPort");
            }
        }

        public void Stop()
        {
            m_tick.Dispose();
            m_fight.Stop();
            m_http.Stop();
            m_lobby.Stop();
        }

        public void Dispose()
        {
            Stop();
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            string dataDir = GameServerHost.DefaultDataFolder;
            string tablesPath = Path.Combine(AppContext.BaseDirectory, "ServerTables.json");
            bool stdin = false;
            bool freePorts = false;
            for (int i = 0; i < args.Length; ++i)
            {
                if (args[i] == "--data" && i + 1 < args.Length) dataDir = args[++i];
                else if (args[i] == "--tables" && i + 1 < args.Length) tablesPath = args[++i];
                else if (args[i] == "--stdin") stdin = true;
                else if (args[i] == "--free-ports") freePorts = true;
                else
                {
                    Console.Error.WriteLine("usage: GameServer [--data <staticdata folder>] [--tables <ServerTables.json>] [--free-ports] [--stdin]");
                    return 2;
                }
            }

            GameServerHost host;
            try
            {
                host = GameServerHost.Start(dataDir, tablesPath, freePorts);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }

            ManualResetEvent quit = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; quit.Set(); };
            if (stdin)
            {
                new Thread(() => { while (Console.In.ReadLine() != null) { } quit.Set(); }) { IsBackground = true }.Start();
            }
            quit.WaitOne();
            host.Stop();
            return 0;
        }
    }
}
