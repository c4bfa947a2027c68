// Stand-in for the game's servers: the HTTP side on GameConfig.LoginUrl's host and port: the server list
// (LoginUrl, BackuploginUrl), the announcement (AnnouncementUrl/<language>), /api/ping, /api/login; and the lobby
// WebSocket on the same host at GameConfig.lobbyPort (ws://host:lobbyPort, authenticated by the TOKEN and
// PLATFORM_ID cookies).
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.WebSockets;
using System.Threading.Tasks;
using Google.Protobuf;
using Io.Dranonix.ChijiProtocol.Pb;

namespace Chiji.GameServer
{
    public class HttpFront
    {
        readonly Lobby m_lobby;
        readonly HttpListener m_listener = new HttpListener();
        readonly HttpListener m_lobbyListener = new HttpListener();
        readonly string m_host;
        readonly int m_port;
        readonly int m_lobbyPort;
        readonly string m_listPath;
        readonly string m_backupListPath;
        readonly string m_announcementPath;

        public HttpFront(Lobby lobby, Uri loginUrl, Uri backupUrl, Uri announcementUrl, int lobbyPort)
        {
            m_lobby = lobby;
            m_host = loginUrl.Host;
            m_port = loginUrl.Port;
            m_lobbyPort = lobbyPort;
            m_lobbyListener.Prefixes.Add("http://" + m_host + ":" + m_lobbyPort + "/");
            m_listPath = loginUrl.AbsolutePath.TrimEnd('/');
            m_backupListPath = backupUrl != null ? backupUrl.AbsolutePath.TrimEnd('/') : m_listPath;
            m_announcementPath = announcementUrl != null ? announcementUrl.AbsolutePath.TrimEnd('/') : "/announcement";
            m_listener.Prefixes.Add("http://" + m_host + ":" + m_port + "/");
            foreach (Uri u in new Uri[] { backupUrl, announcementUrl })
            {
                if (u != null && (u.Host != m_host || u.Port != m_port))
                {
                    m_listener.Prefixes.Add("http://" + u.Host + ":" + u.Port + "/");
                }
            }
        }

        public string Host { get { return m_host; } }
        public int Port { get { return m_port; } }
        public int LobbyPort { get { return m_lobbyPort; } }
        public string LoginApi { get { return "http://" + m_host + ":" + m_port + "/api/login"; } }

        public void Start()
        {
            m_listener.Start();
            try
            {
                m_lobbyListener.Start();
            }
            catch (Exception)
            {
                Stop();
                throw;
            }
            Task.Run(() => AcceptLoop(m_listener, Serve));
            Task.Run(() => AcceptLoop(m_lobbyListener, ServeLobby));
        }

        public void Stop()
        {
            foreach (HttpListener l in new[] { m_listener, m_lobbyListener })
            {
                try
                {
                    if (l.IsListening) l.Stop();
                    l.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        static async Task AcceptLoop(HttpListener listener, Func<HttpListenerContext, Task> serve)
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = await listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => serve(ctx));
            }
        }

        /// <summary>The lobby port: WebSocket upgrades only.</summary>
        async Task ServeLobby(HttpListenerContext ctx)
        {
            try
            {
                if (ctx.Request.IsWebSocketRequest)
                {
                    await ServeLobbySocket(ctx).ConfigureAwait(false);
                }
                else
                {
                    Reply(ctx, 400, null);
                }
            }
            catch (Exception e)
            {
                Log.Warn("lobby socket: " + e.Message);
            }
        }

        async Task Serve(HttpListenerContext ctx)
        {
            try
            {
                string path = ctx.Request.Url.AbsolutePath.TrimEnd('/');
                if (path == "/api/login")
                {
                    Reply(ctx, 200, Login(ctx.Request));
                }
                else if (path == "/api/ping")
                {
                    Reply(ctx, 200, System.Text.Encoding.ASCII.GetBytes(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString()));
                }
                else if (path == m_listPath || path == m_backupListPath)
                {
                    Reply(ctx, 200, ServiceList().ToByteArray());
                }
                else if (path.StartsWith(m_announcementPath + "/", StringComparison.Ordinal))
                {
                    int language;
                    if (!int.TryParse(path.Substring(m_announcementPath.Length + 1), out language))
                    {
                        Reply(ctx, 404, null);
                        return;
                    }
                    Reply(ctx, 200, m_lobby.Announcement(language).ToByteArray());
                }
                else
                {
                    Reply(ctx, 404, null);
                }
            }
            catch (Exception e)
            {
                Log.Warn("http: " + ctx.Request.Url + ": " + e);
                try
                {
                    Reply(ctx, 500, null);
                }
                catch (Exception)
                {
                }
            }
        }

        static void Reply(HttpListenerContext ctx, int status, byte[] body)
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/octet-stream";
            ctx.Response.Headers["Cache-Control"] = "no-cache";
            if (body != null && body.Length > 0)
            {
                ctx.Response.ContentLength64 = body.Length;
                ctx.Response.OutputStream.Write(body, 0, body.Length);
            }
            else
            {
                ctx.Response.ContentLength64 = 0;
            }
            ctx.Response.OutputStream.Close();
        }

        /// <summary>The zone list: this server's one zone, with the status and client version of the server's tables.</summary>
        ServiceListDTO ServiceList()
        {
            ServiceListDTO dto = new ServiceListDTO
            {
                GameStatus = (GameServiceStatus)m_lobby.tables.gameStatus,
                GooglePlayAppId = string.Empty,
            };
            dto.Version.Add(m_lobby.tables.version);
            dto.Zones.Add(new GameZoneDTO { ZoneName = m_host + ":" + m_port, LoginAPI = LoginApi });
            return dto;
        }

        /// <summary>/api/login: the account of the UUID header, a fresh token and the lobby's address. A login by SDKID is
        /// refused: the sign-in services are not available, so no account is ever bound to one.</summary>
        byte[] Login(HttpListenerRequest req)
        {
            string uuid = req.Headers["UUID"];
            string key = null;
            if (!string.IsNullOrEmpty(uuid))
            {
                key = "uuid:" + uuid;
            }
            LoginResultDTO dto = new LoginResultDTO();
            if (key == null)
            {
                dto.LobbyStatus = LobbyStatus.LobbyError;
                return dto.ToByteArray();
            }
            Player p = m_lobby.Login(key);
            dto.Uid = p.uid;
            dto.Token = ByteString.CopyFrom(p.token);
            dto.LobbyNodeAddress = new LobbyNodeAddressDTO { Ip = m_host, Port = m_lobbyPort };
            dto.LobbyStatus = LobbyStatus.Success;
            Log.Info("login " + key + " -> uid " + p.uid);
            return dto.ToByteArray();
        }

        static Dictionary<string, string> Cookies(HttpListenerRequest req)
        {
            Dictionary<string, string> r = new Dictionary<string, string>();
            string header = req.Headers["Cookie"];
            if (string.IsNullOrEmpty(header))
            {
                return r;
            }
            foreach (string part in header.Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq > 0)
                {
                    r[part.Substring(0, eq).Trim()] = part.Substring(eq + 1).Trim();
                }
            }
            return r;
        }

        async Task ServeLobbySocket(HttpListenerContext ctx)
        {
            Dictionary<string, string> cookies = Cookies(ctx.Request);
            string tokenText;
            string uidText;
            int uid;
            byte[] token = null;
            if (cookies.TryGetValue("TOKEN", out tokenText) && cookies.TryGetValue("PLATFORM_ID", out uidText) && int.TryParse(uidText, out uid))
            {
                try
                {
                    token = Convert.FromBase64String(WebUtility.UrlDecode(tokenText));
                }
                catch (FormatException)
                {
                    token = null;
                }
            }
            else
            {
                uid = 0;
            }
            Player player = token != null ? m_lobby.Authenticate(uid, token) : null;
            if (player == null)
            {
                Log.Warn("lobby: refused a socket without a valid TOKEN/PLATFORM_ID");
                Reply(ctx, 401, null);
                return;
            }
            HttpListenerWebSocketContext wsctx = await ctx.AcceptWebSocketAsync(null).ConfigureAwait(false);
            LobbyConnection conn = new LobbyConnection(wsctx.WebSocket, player);
            m_lobby.Connected(conn);
            try
            {
                await conn.Run(m_lobby.Receive).ConfigureAwait(false);
            }
            finally
            {
                m_lobby.Disconnected(conn);
            }
        }
    }
}
