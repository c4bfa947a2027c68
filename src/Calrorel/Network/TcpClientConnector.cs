using BestHTTP.Cookies;
using BestHTTP.WebSocket;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


namespace Calrorel.Network
{
    public class TcpClientConnector<T> : AbstractConnector<T> where T : AbstractSmartObj, IPacket, new()
    {
        public enum EWebSocketMode
        {
            E_MODE_WS = 0,
            E_MODE_WSS,
        }


        protected TcpClientConnector()
        {
        }

        private BestHTTP.WebSocket.WebSocket _websocket;

        protected EWebSocketMode m_websocketMode;
        /// <summary>
        /// Only read when a socket is built, so a change takes effect on the next ConnectInternal
        /// or Reconnect, not on the open socket.
        /// </summary>
        public EWebSocketMode websocketMode
        {
            get
            {
                return m_websocketMode;
            }

            set
            {
                m_websocketMode = value;
            }
        }
        
        /// <summary>
        /// Filled by OnMessageReceived and emptied from the front by ProcessRawPackets, so frames
        /// keep their arrival order.
        /// </summary>
        protected List<DataWrapper> m_rawPacketLlist = new List<DataWrapper>();

        /// <summary>
        /// Sockets detached by CloseSlient that have not yet reported closing; they stay here until
        /// OnWildSocketClosed or OnWildSocketError removes them.
        /// </summary>
        List<BestHTTP.WebSocket.WebSocket> m_wild_sockets = new List<BestHTTP.WebSocket.WebSocket>();

        void OnWildSocketClosed(BestHTTP.WebSocket.WebSocket ws, System.UInt16 code, string message)
        {
            if (m_wild_sockets.Contains(ws))
                m_wild_sockets.Remove(ws);
        }

        void OnWildSocketError(BestHTTP.WebSocket.WebSocket ws, Exception ex)
        {
            if (m_wild_sockets.Contains(ws))
                m_wild_sockets.Remove(ws);
        }

        /// <summary>
        /// Handlers are detached before each Close so those calls cannot fire the removal callbacks
        /// and shrink the list while this loop walks it by index.
        /// </summary>
        public void CleanupWildSockets()
        {
            for (int i = 0; i < m_wild_sockets.Count; i++)
            {
                m_wild_sockets[i].OnClosed -= OnWildSocketClosed;
                m_wild_sockets[i].OnError -= OnWildSocketError;

                m_wild_sockets[i].Close(); //close silently
            }
        }

        #region CLOSE
        /// <summary>
        /// Detaches the connector's own handlers first, so the old socket closing later cannot set
        /// state to closed or raise the closed event over a newer connection.
        /// </summary>
        void CloseSlient()
        {
            if (_websocket != null)
            {
                _websocket.OnClosed -= OnClose;
                _websocket.OnOpen -= OnConnected;
                _websocket.OnError -= OnError;
                _websocket.OnBinary -= OnMessageReceived;

                /*将此socket加入野socket缓冲表
				 * 当此socket返回OnClosed时则知道此socket确实不用了
				 * 需要彻底释放其内存*/
                _websocket.OnClosed += OnWildSocketClosed;
                _websocket.OnError += OnWildSocketError;

                _websocket.Close();

                m_wild_sockets.Add(_websocket);
                _websocket = null;

                Debug.LogWarning("Destroy previous unclosed socket, before starting another connection.");
            }
        }

        protected override bool ConnectInternal(HostInfo info)
        {
            CloseSlient();

            if (_websocket == null)
            {
                string ws_head = (m_websocketMode == EWebSocketMode.E_MODE_WS) ? ("ws://") : ("wss://");
                string uri = ws_head + info.ip + ":" + info.port;

                _hostInfo = info;

                string TOKEN_BASE64 = Convert.ToBase64String(info.token);

                _websocket = new BestHTTP.WebSocket.WebSocket(new Uri(uri), info.origin, info.protocol);
                _websocket.InternalRequest.Cookies.Add(new Cookie("TOKEN", WWW.EscapeURL(TOKEN_BASE64)));
                _websocket.InternalRequest.Cookies.Add(new Cookie("PLATFORM_ID", info.uid.ToString()));

                _websocket.OnClosed += OnClose;
                _websocket.OnOpen += OnConnected;
                _websocket.OnBinary += OnMessageReceived;
                _websocket.OnError += OnError;
                _websocket.Open();

                // Connecting lasts until OnConnected sets the connected state, or OnClose sets
                // closed.
                state = EConnectorState.E_CON_ST_CONNECTING;
                return true;
            }
            return false;
        }
        #endregion
        public override void Shutdown()
        {
            Close();
        }

        /// <summary>
        /// Acts only when state is past CONNECTING in enum order. If the socket was open, the
        /// socket's own closed callback is expected to finish the job. Otherwise, or if Close
        /// throws, OnClose is called directly so state and the closed event still update.
        /// </summary>
        public override void Close()
        {
            if (state > EConnectorState.E_CON_ST_CONNECTING)
            {
                bool is_slient_close = false;
                if (_websocket != null)
                {
                    is_slient_close = _websocket.IsOpen;

                    try
                    {
                        _websocket.Close();
                    }
                    catch
                    {
                        is_slient_close = false;
                    }
                }

                state = EConnectorState.E_CON_ST_CLOSING;
                if (is_slient_close == false)
                {
                    OnClose(_websocket, 0, null);
                }
            }
        }

        /// <summary>
        /// Precondition: len must not exceed data.Length. If the array is longer than len, the
        /// first len bytes are copied into a pooled buffer grown to the next power of two, so len
        /// 300 needs 512 bytes. A send exception runs OnClose and returns false. The pooled buffer
        /// is released in every case.
        /// </summary>
        protected override bool Send(byte[] data, int len, Hashtable args)
        {
            byte[] buf = null;
            SharedBuffer shBuffer = null;

            //data不是len长度, 则重新申请buf.
            if (data.Length != len)
            {
                shBuffer = Singleton<SmartReferencePool>.instance.Fetch<SharedBuffer>();

                if (shBuffer.buffer.Length < len)
                    shBuffer.buffer = new byte[Utility.NextPowerOfTwo(len)];

                buf = shBuffer.buffer;

                System.Buffer.BlockCopy(data, 0, buf, 0, len);
            }
            else
            {
                buf = data;
                len = data.Length;
            }

            bool is_success = true;
            try
            {
                _websocket.Send(buf, 0, (System.UInt64)len);
            }
            catch
            {
                OnClose(_websocket, 0, null);
                is_success = false;
            }
            finally
            {
                if(shBuffer != null)
                    shBuffer.Release();
            }

            return is_success;
        }

        protected virtual void OnConnected(BestHTTP.WebSocket.WebSocket ws)
        {
            Debug.LogWarning("WebsocketClientConnector: OnConnected!");

            state = EConnectorState.E_CON_ST_CONNECTED;
            InvokeEvent_OnConnected();
        }

        /// <summary>
        /// Leaves state CLOSED and _websocket null before raising the event, so handlers can call
        /// ConnectInternal or Reconnect straight away.
        /// </summary>
        private void OnClose(BestHTTP.WebSocket.WebSocket ws, System.UInt16 code, string message)
        {
            Debug.LogWarning("WebsocketClientConnector: OnClosed!");
            if(!string.IsNullOrEmpty(message))
                Debug.LogError("WebsocketClientConnector: " + message);

            state = EConnectorState.E_CON_ST_CLOSED;
            if (_websocket != null)
            {
                _websocket.OnClosed -= OnClose;
                _websocket.OnError -= OnError;
                _websocket.OnBinary -= OnMessageReceived;
                _websocket.OnOpen -= OnConnected;

                _websocket = null;
            }

            InvokeEvent_OnClosed();
        }

        /// <summary>
        /// Handles at most _packetsProcessPerTick frames per call. With 5 queued and a limit of 3,
        /// items 0 to 2 are processed and removed, and 2 wait for the next Update. A frame the hook
        /// rejects goes out as raw data. Packets whose msgID is in _nonblock_packetList are
        /// notified at once, and the rest are queued. Each wrapper is released after use.
        /// </summary>
        void ProcessRawPackets()
        {
            int max_cnt = Math.Min(m_rawPacketLlist.Count, _packetsProcessPerTick);
            for (int i = 0; i < max_cnt; i++)
            {
                DataWrapper raw_packet = m_rawPacketLlist[i];

                T packet;
                int footLen;

                //此分支会修改raw_packet的data指针
                if(!HookReceivedData(raw_packet, out footLen , out packet))
                {
                    InvokeEvent_OnDataReceived(raw_packet);
                }
                //若是心跳空包则不置入包队列
                else if (_nonblock_packetList.Contains(packet.msgID))
                {
                    this.NotifyPacket(packet);
                }
                else
                {
                    m_receivedPacketList.Add(packet);
                }

                raw_packet.Release();
            }

            if (max_cnt > 0)
                m_rawPacketLlist.RemoveRange(0, max_cnt);
        }

        /// <summary>
        /// The received array is stored without copying, and command is reset to 0 because wrappers
        /// come from a shared pool.
        /// </summary>
        private void OnMessageReceived(BestHTTP.WebSocket.WebSocket ws, byte[] data)
        {
            AddStatisticOfReceivedPacket(data, data.Length);

            DataWrapper raw_packet = Singleton<SmartReferencePool>.instance.Fetch<DataWrapper>();
            raw_packet.command = 0;
            raw_packet.data = data;
            raw_packet.length = data.Length;

            m_rawPacketLlist.Add(raw_packet);
        }

        /// <summary>
        /// If the error comes while state is still CONNECTING, Close does nothing, so this branch
        /// reports the close with the response message, if any.
        /// </summary>
        private void OnError(BestHTTP.WebSocket.WebSocket ws, Exception ex)
        {
            Close();
            if (_websocket != null)
            {
                OnClose(_websocket, 0, ws.InternalRequest.Response != null ? ws.InternalRequest.Response.Message : null);
            }
        }

        /// <summary>
        /// Does nothing beyond dropping the current socket when no earlier ConnectInternal has
        /// stored _hostInfo.
        /// </summary>
        public override void Reconnect()
        {
            CloseSlient();
            if (_hostInfo != null)
            {
                string ws_head = (m_websocketMode == EWebSocketMode.E_MODE_WS) ? ("ws://") : ("wss://");
                string uri = ws_head + _hostInfo.ip + ":" + _hostInfo.port;

                string TOKEN_BASE64 = Convert.ToBase64String(_hostInfo.token);

                _websocket = new BestHTTP.WebSocket.WebSocket(new Uri(uri), _hostInfo.origin, _hostInfo.protocol);
                _websocket.InternalRequest.Cookies.Add(new Cookie("TOKEN", WWW.EscapeURL(TOKEN_BASE64)));
                _websocket.InternalRequest.Cookies.Add(new Cookie("PLATFORM_ID", _hostInfo.uid.ToString()));


                _websocket.OnClosed += OnClose;
                _websocket.OnOpen += OnConnected;
                _websocket.OnBinary += OnMessageReceived;
                _websocket.OnError += OnError;

                _websocket.Open();

                state = EConnectorState.E_CON_ST_CONNECTING;
            }
        }

        /// <summary>
        /// Queued frames are moved into the packet lists before base.Update runs, so a frame can be
        /// handled in the same tick it is drained.
        /// </summary>
        public override void Update()
        {
            ProcessRawPackets();
            base.Update();
        }
    }
}
