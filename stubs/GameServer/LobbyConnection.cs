// Stand-in for the game's servers: one client's lobby WebSocket (binary frames: NetMessageI up, gzip'd NetMessageO down).
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using Google.Protobuf;
using CH = io.dranonix.common_protocol.Channel;

namespace Chiji.GameServer
{
    public class LobbyConnection
    {
        readonly WebSocket m_socket;
        readonly BlockingCollection<byte[]> m_outgoing = new BlockingCollection<byte[]>();
        readonly CancellationTokenSource m_cancel = new CancellationTokenSource();
        public readonly Player player;

        public LobbyConnection(WebSocket socket, Player player)
        {
            m_socket = socket;
            this.player = player;
        }

        public bool IsOpen { get { return m_socket.State == WebSocketState.Open && !m_cancel.IsCancellationRequested; } }

        /// <summary>Queues one message; an empty payload would never reach the client's dispatch, so none is sent.</summary>
        public void Send(int channel, byte[] payload)
        {
            if (payload == null || payload.Length == 0)
            {
                Log.Warn("lobby: empty message " + channel + " for " + player.uid + " not sent");
                return;
            }
            try
            {
                m_outgoing.Add(Wire.LobbyFrame(channel, payload));
            }
            catch (InvalidOperationException)
            {
                // the socket has closed
            }
        }

        public void Send(int channel, IMessage message)
        {
            Send(channel, message.ToByteArray());
        }

        public void SendPm(PmFields fields, int cacheId)
        {
            Send((int)CH.E_PM_DATA, fields.Pack(cacheId));
        }

        public void SendPm(PmUpdate update)
        {
            if (!update.IsEmpty)
            {
                Send((int)CH.E_PM_UPDATE, update.Pack());
            }
        }

        public void Close()
        {
            m_cancel.Cancel();
            m_outgoing.CompleteAdding();
        }

        /// <summary>Runs the socket until it closes: frames in go to onMessage, queued frames go out.</summary>
        public async Task Run(Action<LobbyConnection, InMessage> onMessage)
        {
            Task writer = Task.Run(Writer);
            byte[] chunk = new byte[16 * 1024];
            MemoryStream message = new MemoryStream();
            try
            {
                while (m_socket.State == WebSocketState.Open)
                {
                    WebSocketReceiveResult r = await m_socket.ReceiveAsync(new ArraySegment<byte>(chunk), m_cancel.Token).ConfigureAwait(false);
                    if (r.MessageType == WebSocketMessageType.Close)
                    {
                        break;
                    }
                    message.Write(chunk, 0, r.Count);
                    if (!r.EndOfMessage)
                    {
                        continue;
                    }
                    byte[] frame = message.ToArray();
                    message.SetLength(0);
                    if (r.MessageType != WebSocketMessageType.Binary)
                    {
                        continue;
                    }
                    InMessage m;
                    try
                    {
                        m = Wire.ReadNetMessageI(frame);
                    }
                    catch (Exception e)
                    {
                        Log.Warn("lobby: bad frame from " + player.uid + ": " + e.Message);
                        continue;
                    }
                    onMessage(this, m);
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (WebSocketException)
            {
            }
            finally
            {
                m_outgoing.CompleteAdding();
                m_cancel.Cancel();
                try
                {
                    await writer.ConfigureAwait(false);
                }
                catch (Exception)
                {
                }
                try
                {
                    if (m_socket.State == WebSocketState.Open || m_socket.State == WebSocketState.CloseReceived)
                    {
                        await m_socket.CloseAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None).ConfigureAwait(false);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        async Task Writer()
        {
            try
            {
                foreach (byte[] frame in m_outgoing.GetConsumingEnumerable())
                {
                    if (m_socket.State != WebSocketState.Open)
                    {
                        break;
                    }
                    await m_socket.SendAsync(new ArraySegment<byte>(frame), WebSocketMessageType.Binary, true, CancellationToken.None).ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                Log.Warn("lobby: send to " + player.uid + " failed: " + e.Message);
                m_cancel.Cancel();
            }
        }
    }
}
