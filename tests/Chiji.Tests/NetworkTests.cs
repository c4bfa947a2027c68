/*
 * Drives the game's network layer in this process, without the GameManager's start, each test from
 * TestGame.Fresh(). The lobby handler built from the TCP-client initializer decodes proxy-model
 * pushes and updates into the player model and raises the field listeners, and once connected to a
 * local WebSocket listener it sends each packet as a NetMessageI envelope. Two RakNet peers on
 * loopback exchange reliable packets, one of them in fragments. Ports come from FreePort, and
 * every test pumps the link by hand between waits.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using Calrorel.Network;
using Chiji.cache.proxy_model;
using Chiji.Network;
using Google.FlatBuffers;
using io.dranonix.common_protocol;
using Io.Dranonix.CommonProtocol.Pb;
using Xunit;
using PMDTO = Io.Dranonix.CommonProtocol.Pb.PMPackDTO.Types.PMDTO;
using PMValueDTO = Io.Dranonix.CommonProtocol.Pb.PMPackDTO.Types.PMValueDTO;

namespace Chiji.Tests
{
    // The lobby link's proxy models and uplink, and the battle link's transport, as the game joins them.
    public class NetworkTests
    {
        /// <summary>
        /// The same handler serves both uses here: packets are fed to it directly through
        /// NotifyPacket, or it connects to a real socket.
        /// </summary>
        static CtiMessageHandler LobbyPeer()
        {
            return new CtiMessageHandler(CtiMHFactory.GetInitializer((int)CtiMHFactory.EInitializerIndex.E_INIT_IDX_TCPCLIENT));
        }

        static int FreePort(SocketType type, ProtocolType protocol)
        {
            using (var socket = new Socket(AddressFamily.InterNetwork, type, protocol))
            {
                // Binding port 0 lets the system pick a free loopback port; disposing the socket
                // releases it for the test to bind right after.
                socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
                return ((IPEndPoint)socket.LocalEndPoint).Port;
            }
        }

        [Fact]
        public void PlayerPush_ThenNicknameUpdate_ChangeThePlayerModel_AndRaiseItsListener()
        {
            TestGame.Fresh();
            CtiMessageHandler lobby = LobbyPeer();
            // An E_PM_DATA push carries a whole model: CacheId picks PlayerPM, and each PMDTO sets
            // one field by its index.
            var push = new PMPackDTO { CacheId = ProxyModelIndex.PlayerPM };
            push.Data.Add(new PMDTO { FieldIndex = ProxyModelIndex.PlayerPM_nickname, Value = new PMValueDTO { VString = "Ann" } });
            push.Data.Add(new PMDTO { FieldIndex = ProxyModelIndex.PlayerPM_cash1, Value = new PMValueDTO { VInt = 100 } });
            lobby.NotifyPacket(Packet.New((ushort)Channel.E_PM_DATA, push));

            var models = ProxyModelManager.instance.chijiProxyModelHandler();
            Assert.Equal("Ann", models.PlayerPM().nickname);

            object heard = null;
            // The listener is added after the push, so only the update can set heard.
            ProxyModelUpdateListener.ProxyModelEventHandler listener = e => heard = e.Value;
            // eventHandlers is keyed by field index, so this listener hears the nickname only.
            models.eventHandlers[ProxyModelIndex.PlayerPM_nickname].BubbleEventHandler += listener;
            // An E_PM_UPDATE changes only the fields it lists: cash1 stays 100 from the push, as
            // checked at the end.
            var update = new PMUpdatePackDTO { CacheId = ProxyModelIndex.PlayerPM };
            update.Data.Add(new PMUpdatePackDTO.Types.PMUpdateDTO { FieldIndex = ProxyModelIndex.PlayerPM_nickname, Value = new PMValueDTO { VString = "Bea" } });
            lobby.NotifyPacket(Packet.New((ushort)Channel.E_PM_UPDATE, update));
            // heard is read after the listener is removed, so the event was raised inside
            // NotifyPacket; removing it leaves the shared handler list as it was.
            models.eventHandlers[ProxyModelIndex.PlayerPM_nickname].BubbleEventHandler -= listener;

            Assert.Equal("Bea", heard);
            Assert.Equal("Bea", models.PlayerPM().nickname);
            Assert.Equal(100, models.PlayerPM().cash1);
        }

        [Fact]
        public void LobbyUplink_SendsEachPacketInTheEnvelopeWithItsChannelId()
        {
            TestGame.Fresh();
            int port = FreePort(SocketType.Stream, ProtocolType.Tcp);
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            var frames = new BlockingCollection<byte[]>();
            // Accepts one WebSocket and queues the bytes of each binary frame until the socket
            // closes.
            Task.Run(async () =>
            {
                WebSocket socket = (await (await listener.GetContextAsync()).AcceptWebSocketAsync(null)).WebSocket;
                var buffer = new byte[65536];
                while (socket.State == WebSocketState.Open)
                {
                    WebSocketReceiveResult got = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    // The receive buffer is reused, so each frame's slice is copied out before the
                    // next receive.
                    if (got.MessageType == WebSocketMessageType.Binary) frames.Add(buffer.AsSpan(0, got.Count).ToArray());
                }
            });

            CtiMessageHandler lobby = LobbyPeer();
            lobby.Connect("127.0.0.1", port, "", "", 7, new byte[] { 1, 2 });
            // Polls up to 200 times, 10 ms apart, stepping one frame each time: about 2 s before
            // the assert fails.
            for (int i = 0; i < 200 && !lobby.IsConnected(); i++) { Thread.Sleep(10); TestGame.Frames(1); }
            Assert.True(lobby.IsConnected());

            lobby.Send(Packet.New(8011, new byte[] { 5, 6, 7 }));
            lobby.Send(Packet.Empty(8012));
            // Each frame is awaited up to 5 s, and the first taken is expected to be the first
            // sent.
            Assert.True(frames.TryTake(out byte[] first, 5000));
            Assert.True(frames.TryTake(out byte[] second, 5000));
            lobby.Close(true);
            listener.Stop();

            // The frame is a FlatBuffers NetMessageI whose Channel holds the packet id and whose
            // data holds the payload as given.
            NetMessageI withData = NetMessageI.GetRootAsNetMessageI(new ByteBuffer(first));
            Assert.Equal(8011, withData.Channel);
            Assert.Equal(new byte[] { 5, 6, 7 }, withData.GetDataArray());
            NetMessageI empty = NetMessageI.GetRootAsNetMessageI(new ByteBuffer(second));
            Assert.Equal(8012, empty.Channel);
            Assert.Equal(0, empty.DataLength);
            Assert.True(second.Length < 64);   // the envelope alone, not the connector's whole send buffer
        }

        [Fact]
        public void RakNetPeers_OnLoopback_DeliverReliablePacketsOnceAndInOrder()
        {
            TestGame.Fresh();
            if (RakNetNativeHelper.gNativeHelper == null) RakNetNativeHelper.gNativeHelper = new RakNetUdpWrapper();   // as the game sets it at start
            int port = FreePort(SocketType.Dgram, ProtocolType.Udp);
            RakNetPeer server = RakNetPeer.Create();
            // The server takes up to 4 connections; the client below starts on port 0 with room
            // for 1.
            Assert.Equal(RakNet.StartupResult.RAKNET_STARTED, server.Startup("127.0.0.1", (ushort)port, 4));
            server.SetMaximumIncomingConnections(4);
            var received = new List<string>();
            // The callback gets the first byte as cmd and the rest as data, so each entry reads
            // cmd, data length and last byte.
            server.evt_OnPacketReceived = (guid, cmd, data, length) => received.Add(cmd + ":" + length + ":" + data[length - 1]);

            RakNetPeer client = RakNetPeer.Create();
            client.Startup(null, 0, 1);
            bool connected = false;
            client.evt_OnConnected = (conn, reason) => connected = true;
            Assert.Equal(RakNet.ConnectionAttemptResult.CONNECTION_ATTEMPT_STARTED, client.Connect("127.0.0.1", (ushort)port));
            // Both peers are pumped with ReceiveCycle2 for up to 300 rounds, about 3 s, until the
            // client reports the connection.
            for (int i = 0; i < 300 && !connected; i++) { Thread.Sleep(10); client.ReceiveCycle2(); server.ReceiveCycle2(); }
            Assert.True(connected);

            var sizes = new[] { 10, 5000, 3 };   // the middle one goes in several fragments
            for (int i = 0; i < sizes.Length; i++)
            {
                byte[] message = new byte[sizes[i]];
                // The first byte, 160, arrives as the cmd; the last byte is the message's index,
                // which shows the order.
                message[0] = 160;
                message[sizes[i] - 1] = (byte)i;
                client.Send(message, message.Length, 0);
            }
            // 50 rounds of pumping, about half a second, give all three time to arrive before both
            // peers are shut down.
            for (int i = 0; i < 50; i++) { Thread.Sleep(10); client.ReceiveCycle2(); server.ReceiveCycle2(); }
            client.Shutdown(); client.Release();
            server.Shutdown(); server.Release();

            // Size 10 gives cmd 160, 9 data bytes ending in 0; size 5000 gives 4999 ending in 1.
            // Exactly three entries in this order show each came once and in sequence.
            Assert.Equal(new[] { "160:9:0", "160:4999:1", "160:2:2" }, received);
        }
    }
}
