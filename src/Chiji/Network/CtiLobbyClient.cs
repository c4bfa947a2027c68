/*
 * Logs a player into the lobby in two stages: an HTTP GET returns a protobuf login result naming a
 * lobby node, then the pooled peer connects to that node and sends a lobby login packet. The state
 * field goes from not-logged-in to waiting when a request is sent. It reaches OK only when a
 * player proxy-model event arrives, and falls back on HTTP failure, peer close or the per-frame
 * timeout in Update. Callbacks stored by the login methods report the outcome. Packet handlers for
 * recharge, player query and SDK bind are registered on each connect and removed on disconnect.
 */
using Chiji.Gameplay;
using Chiji.Gameplay.UI;
using Io.Dranonix.ChijiProtocol.Pb;
using Calrorel.Network;
using System;
using UnityEngine;

namespace Chiji.Network
{
    /// <summary>
    /// CtiLobbyClient
    /// </summary>
    public class CtiLobbyClient : CtiBaseNetworkClient<CtiLobbyClient>, INetworkClient
    {
        const string loginURLFormat = "https://{0}/api/login";

        /// <summary>
        /// Receives the server's LobbyStatus when the login result lacks a node address, and
        /// LobbyError for HTTP, transport and disconnect failures.
        /// </summary>
        public delegate void LoginFailureCallback( LobbyStatus status );

        /**
          @Brief
            网络层状态信息
         */
        public enum E_LOBBY_STATE
        {
            /// <summary>
            /// Initial state, and the state every failure path and disconnect returns to; only here
            /// do the login methods send a request.
            /// </summary>
            E_STATE_NOT_LOGIN,
            /// <summary>
            /// Set right after a login request is sent; Update counts the timeout only in this
            /// state.
            /// </summary>
            E_STATE_WAIT_LOGIN,
            /// <summary>
            /// Reached only from the waiting state, in OnPlayerPMReceived; HasLogin tests for it.
            /// </summary>
            E_STATE_LOGIN_OK
        };

        /**
          @Brief
            连接超时时间
         */
        public float timeOut = 5.0f;

        /**
          @Brief
            登陆超时时间
         */
        public float loginTimeout = 30.0f;

        /// <summary>
        /// current lobby state
        /// </summary>
        protected E_LOBBY_STATE m_state = E_LOBBY_STATE.E_STATE_NOT_LOGIN;
        /// <summary>
        /// Replaced by every login call, even one that sends nothing, and cleared in UnInit.
        /// </summary>
        LoginFailureCallback m_onLoginFailed = null;
        VoidCallback m_onLoginSuccess = null;

        /// <summary>
        /// Seconds added by Update while waiting, reset to 0 per request; at 60 fps the default
        /// loginTimeout of 30 is passed after about 1800 frames.
        /// </summary>
        float ticks = 0f;

        /// <summary>
        /// Lobby Information After Login(Get From Http Server)
        /// </summary>
        HostInfo m_lobbyHostInfo = null;

        public CtiLobbyClient()
        {
        }

        public E_LOBBY_STATE state
        {
            get { return m_state; }
        }

        public bool HasLogin
        {
            get { return m_state == E_LOBBY_STATE.E_STATE_LOGIN_OK; }
        }

        public int sessionUid
        {
            // 0 until an HTTP login result with a lobby node address has been received.
            get { return m_lobbyHostInfo != null ? m_lobbyHostInfo.uid : 0; }
        }

        public HostInfo HostInfo
        {
            get { return m_lobbyHostInfo; }
        }

        /// <summary>
        /// The peer is taken from the pool only once. The three time-sync ids marked nonblocking
        /// are the same ids the PingMonitor is built with in OnLobbyConnected.
        /// </summary>
        protected override void Init()
        {
            if ( m_peer == null ) {
                m_peer = CtiPeerPool.createPeer( 0, out m_peerHandle );
                m_peer.AddDelegateOnConnected( OnLobbyConnected );
                m_peer.AddDelegateOnClosed( OnLobbyDisconnected );
                m_peer.AddNonblockMessage((ushort)NetProtocol.E_TIME_SYNC_START);
                m_peer.AddNonblockMessage((ushort)NetProtocol.E_TIME_SYNC);
                m_peer.AddNonblockMessage((ushort)NetProtocol.E_TIME_SYNC_END);
            }

            //注册EVENT_PLAYER_PROXY_MODEL响应时间
            Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[(int)NetProtocol.EVENT_PLAYER_PROXY_MODEL].BubbleEventHandler += OnPlayerPMReceived;
            // Both the proxy-model update and init-model events go to OnPlayerPMReceived, so
            // whichever arrives first completes a pending login; UnInit must remove both.
            Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[(int)NetProtocol.EVENT_PLAYYER_INIT_MODEL].BubbleEventHandler += OnPlayerPMReceived;
        }

        /// <summary>
        /// Closes the peer and returns its handle to the pool, drops the login callbacks and
        /// unsubscribes the two events added in Init.
        /// </summary>
        protected override void UnInit()
        {
            if ( m_peer != null ) {
                m_peer.Close();
                CtiPeerPool.releasePeer( m_peerHandle );
            }
            m_onLoginSuccess = null;
            m_onLoginFailed = null;
            Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[(int)NetProtocol.EVENT_PLAYER_PROXY_MODEL].BubbleEventHandler -= OnPlayerPMReceived;
            Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[(int)NetProtocol.EVENT_PLAYYER_INIT_MODEL].BubbleEventHandler -= OnPlayerPMReceived;
        }

        /// <summary>
        /// Login lobby server by http protocol
        /// </summary>
        public void Login( string uuid, string Addr, VoidCallback onLoginSuccessCb = null, LoginFailureCallback onLoginFailedCb = null )
        {
            // Callbacks are replaced before the state check, so a call while a login is pending
            // keeps the first request but sends its outcome to the new callbacks.
            m_onLoginSuccess = onLoginSuccessCb;
            m_onLoginFailed = onLoginFailedCb;

            // When waiting or already logged in, nothing is sent.
            if ( m_state == E_LOBBY_STATE.E_STATE_NOT_LOGIN ) {
                var request = new BestHTTP.HTTPRequest( new System.Uri( string.Format( loginURLFormat, Addr ) ), BestHTTP.HTTPMethods.Get, OnHttpRequestFinished );
                request.DisableCache = true;
                // loginTimeout bounds the whole request and timeOut only its connect phase; 30 and
                // 5 seconds by default.
                request.Timeout = System.TimeSpan.FromSeconds(loginTimeout);
                request.ConnectTimeout = System.TimeSpan.FromSeconds(timeOut);

                // The identity travels in the UUID header, not in the URL.
                request.AddHeader( "UUID", uuid);
                request.Send();

                // Resetting ticks here makes Update's timeout count from this request.
                ticks = 0f;
                m_state = E_LOBBY_STATE.E_STATE_WAIT_LOGIN;
            }
        }

        /// <summary>
        /// Login lobby server by http protocol
        /// </summary>
        public void LoginUrl( string uuid, string url, VoidCallback onLoginSuccessCb = null, LoginFailureCallback onLoginFailedCb = null )
        {
            // Same as Login, but the URL is used exactly as given rather than built from
            // loginURLFormat.
            m_onLoginSuccess = onLoginSuccessCb;
            m_onLoginFailed = onLoginFailedCb;

            if ( m_state == E_LOBBY_STATE.E_STATE_NOT_LOGIN ) {
                var request = new BestHTTP.HTTPRequest( new System.Uri( url ), BestHTTP.HTTPMethods.Get, OnHttpRequestFinished );
                request.DisableCache = true;
                request.Timeout = System.TimeSpan.FromSeconds(loginTimeout);
                request.ConnectTimeout = System.TimeSpan.FromSeconds(timeOut);

                request.AddHeader( "UUID", uuid);
                request.Send();

                ticks = 0f;
                m_state = E_LOBBY_STATE.E_STATE_WAIT_LOGIN;
            }
        }

        /// <summary>
        /// Login lobby server by http protocol
        /// </summary>
        public void LoginSDKUrl( string sdkid,int sdkType, string url, VoidCallback onLoginSuccessCb = null, LoginFailureCallback onLoginFailedCb = null )
        {
            m_onLoginSuccess = onLoginSuccessCb;
            m_onLoginFailed = onLoginFailedCb;

            if ( m_state == E_LOBBY_STATE.E_STATE_NOT_LOGIN ) {
                var request = new BestHTTP.HTTPRequest( new System.Uri( url ), BestHTTP.HTTPMethods.Get, OnHttpRequestFinished );
                request.DisableCache = true;
                request.Timeout = System.TimeSpan.FromSeconds( loginTimeout );
                request.ConnectTimeout = System.TimeSpan.FromSeconds( timeOut );

                // The SDK identity goes in two headers, SDKID and SDKTYPE, the type as its decimal
                // string, instead of UUID.
                request.AddHeader( "SDKID", sdkid );
                request.AddHeader("SDKTYPE",sdkType.ToString());
                request.Send();

                ticks = 0f;
                m_state = E_LOBBY_STATE.E_STATE_WAIT_LOGIN;
            }
        }

        /// <summary>
        /// Turns the HTTP outcome into either a peer connect or a failure callback with the state
        /// reset to not-logged-in.
        /// </summary>
        void OnHttpRequestFinished( BestHTTP.HTTPRequest request, BestHTTP.HTTPResponse response )
        {
            switch ( request.State ) {
                // The request finished without any problem.
                case BestHTTP.HTTPRequestStates.Finished:
                    // A finished request with a non-success status is reported as LobbyError.
                    if ( response.IsSuccess ) {
                        LoginResultDTO loginRet = LoginResultDTO.Parser.ParseFrom( response.Data );
                        // A null result leaves the state waiting, so only Update's timeout ends
                        // that login.
                        if ( loginRet != null ) {
                            // A node address with a non-empty IP is required; otherwise the
                            // server's own LobbyStatus is passed to the failure callback.
                            if ( loginRet.LobbyNodeAddress != null && !string.IsNullOrEmpty( loginRet.LobbyNodeAddress.Ip ) ) {
                                m_lobbyHostInfo = new HostInfo();
                                m_lobbyHostInfo.uid = loginRet.Uid;
                                m_lobbyHostInfo.token = loginRet.Token.ToByteArray();
                                m_lobbyHostInfo.ip = loginRet.LobbyNodeAddress.Ip;
                                m_lobbyHostInfo.port = loginRet.LobbyNodeAddress.Port;
                                // The state stays waiting after Connect, so Update's timer keeps
                                // running until a proxy-model event arrives.
                                m_peer.Connect( m_lobbyHostInfo );
                                // The speed request runs only when a fight-node proxy IP was
                                // returned, independent of the lobby connection.
                                if (!string.IsNullOrEmpty(loginRet.FightNodeProxyIP))
                                {
                                    MonoSingleton<NetSpeedCtrl>.instance.RequestSpeed(loginRet.FightNodeProxyIP);
                                }
                            } else {
                                m_state = E_LOBBY_STATE.E_STATE_NOT_LOGIN;
                                if ( m_onLoginFailed != null ) {
                                    m_onLoginFailed( loginRet.LobbyStatus );
                                }
                            }
                        }
                    } else {
                        m_state = E_LOBBY_STATE.E_STATE_NOT_LOGIN;
                        if ( m_onLoginFailed != null ) {
                            m_onLoginFailed( LobbyStatus.LobbyError );
                        }
                    }
                    break;

                // The request finished with an unexpected error. The request's Exception property may contain more info about the error.
                case BestHTTP.HTTPRequestStates.Error:
                // The request aborted, initiated by the user.
                case BestHTTP.HTTPRequestStates.Aborted:
                //Connecting to the server is timed out.
                case BestHTTP.HTTPRequestStates.ConnectionTimedOut:
                // The request didn't finished in the given time.
                case BestHTTP.HTTPRequestStates.TimedOut:
                    // All four transport outcomes are reported the same way, as LobbyError.
                    m_state = E_LOBBY_STATE.E_STATE_NOT_LOGIN;
                    if ( m_onLoginFailed != null ) {
                        m_onLoginFailed( LobbyStatus.LobbyError );
                    }
                    break;
                // Other request states change nothing.
                default:
                    break;
            }
           
        }

        /// <summary>
        /// Empty override; the peer is created in Init from CtiPeerPool instead.
        /// </summary>
        public override void CreatePeer(int index, int handleUid = -1)
        {
        }

        void OnLobbyConnected()
        {
            // validate login state
            LobbyLoginParam dto = new LobbyLoginParam();
            // Sends an LobbyLoginParam with no fields set as the lobby login packet.
            Packet pkt = Packet.New( (ushort)NetProtocol.E_LOBBY_LOGIN, dto );
            m_peer.Send( pkt );
            // create ping monitor
            if ( m_pingMon == null ) {
                // Built at most once per connection, since OnLobbyDisconnected releases it and
                // sets it to null; intervalTime is 1000.
                m_pingMon = new PingMonitor( m_peer
                    , (int)NetProtocol.E_TIME_SYNC_START
                    , (int)NetProtocol.E_TIME_SYNC
                    , (int)NetProtocol.E_TIME_SYNC_END );
               m_pingMon.intervalTime = 1000;
            }
            // Registered on every connect and deregistered in OnLobbyDisconnected, keeping one
            // registration per connection across reconnects.
            m_peer.RegisterDispatcher((int)NetProtocol.E_M_CHARGE_RESULT, OnServerRechargePacket);
            m_peer.RegisterDispatcher((int)NetProtocol.QUERY_PLAYER_BY_UID_ACK, OnServerQueryPacket);
            m_peer.RegisterDispatcher((int)NetProtocol.E_SDK_BIND_SDK_NOTIFICATION, OnServerSDKBindPacket);


        }

        /// <summary>
        /// Failure is reported only when the state was not already not-logged-in, so a failure
        /// already reported by the HTTP path is not repeated. A drop after a successful login
        /// reports LobbyError too.
        /// </summary>
        void OnLobbyDisconnected()
        {
            if ( m_state != E_LOBBY_STATE.E_STATE_NOT_LOGIN ) {
                m_state = E_LOBBY_STATE.E_STATE_NOT_LOGIN;
                if ( m_onLoginFailed != null ) {
                    m_onLoginFailed( LobbyStatus.LobbyError );
                }
            }

            if ( m_pingMon != null ) {
                m_pingMon.Release();
                m_pingMon = null;
            }

            m_peer.DeregisterDispatcher((int)NetProtocol.E_M_CHARGE_RESULT, OnServerRechargePacket);
            m_peer.DeregisterDispatcher((int)NetProtocol.QUERY_PLAYER_BY_UID_ACK, OnServerQueryPacket);
            m_peer.DeregisterDispatcher((int)NetProtocol.E_SDK_BIND_SDK_NOTIFICATION, OnServerSDKBindPacket);

        }

        void OnServerQueryPacket(Packet packet)
        {
            // Empty or unparsable packets are ignored.
            if (packet.dataLength <= 0)
                return;

            QueryPlayerByUIdAck dto = packet.GetPbObject<QueryPlayerByUIdAck>();
            if (dto == null)
                return;
            // A uid of -1 shows the message with Return as its confirm handler, which steps the
            // panel container back.
            if (dto.PlayerUId == -1)
            {
                MessageBox.CreateWindow().PanelType = PanelType.MessageBox;
                MessageBox.Show(19059, 18036, EMsgBtnType.Confirm, Return);
                return;
            }
            Friend friend = new Friend();
            friend.nation = dto.Portrait.Nation;
            // A nation of 0 is treated as no match and shows the same message without a handler;
            // otherwise the filled Friend becomes the friend container's search result.
            if (friend.nation != 0)
            {
                friend.SetRid(dto.PlayerUId);
                friend.gender = dto.Portrait.Gender;
                friend.name = dto.Portrait.Nickname;
                friend.country = UISpriteUtility.GetNationSprite(friend.nation);
                TemplateForContainer<FriendContainer, Friend>.GetInstance().SetSearchFriend(friend);
            }
            else
            {
                MessageBox.Show(19059, 18036, EMsgBtnType.Confirm, null);
            }
        }
        void Return()
        {
            ReturnPanelContainer.GetInstance().Return();
        }

        /// <summary>
        /// Only a pending login is completed; events arriving later leave the state unchanged.
        /// </summary>
        void OnPlayerPMReceived( ProxyModelUpdateEvent e )
        {
            if ( m_state == E_LOBBY_STATE.E_STATE_WAIT_LOGIN ) {
                m_state = E_LOBBY_STATE.E_STATE_LOGIN_OK;

                if ( m_onLoginSuccess != null ) {
                    m_onLoginSuccess();
                }
            }
        }

        /// <summary>
        /// Unity calls this every frame.
        /// </summary>
        void Update()
        {
            if ( m_state == E_LOBBY_STATE.E_STATE_WAIT_LOGIN ) {
                ticks += Time.deltaTime;

                // Once past loginTimeout, closing the peer is expected to reach
                // OnLobbyDisconnected through the closed delegate added in Init, which resets the
                // state. While the state stays waiting, Close is called again on each frame.
                if ( ticks > loginTimeout ) {
                    if ( m_peer != null ) {
                        m_peer.Close();
                    } else {
                        // Without a peer, the disconnect path is run directly to reset the state
                        // and report the failure.
                        OnLobbyDisconnected();
                    }
                }
            }
        }

        void OnServerRechargePacket(Packet pkt)
        {
            if (pkt.dataLength <= 0)
                return;
            // The parsed recharge result is not used further.
            RechargeCheckResultDTO dto = pkt.GetPbObject<RechargeCheckResultDTO>();
            if (dto == null)
                return;
        }

        /// <summary>
        /// Maps each bind result code to a message text id; code 4 switches the account instead.
        /// </summary>
        void OnServerSDKBindPacket(Packet pkt)
        {
            if (pkt.dataLength <= 0)
                return;
            SDKBindResultDTO dto = pkt.GetPbObject<SDKBindResultDTO>();
            if (dto == null)
                return;

            if (dto.Result == 0)
            {
                MessageBox.Show(19059, 19202, EMsgBtnType.Confirm, null);

            }
            else if (dto.Result == 1)
            {
                MessageBox.Show(19059, 19203, EMsgBtnType.Confirm, null);

            }
            else if (dto.Result == 2)
            {
                MessageBox.Show(19059, 19204, EMsgBtnType.Confirm, null);

            }
            else if (dto.Result == 3)
            {
                MessageBox.Show(19059, 19205, EMsgBtnType.Confirm, null);

            }
            else if (dto.Result == 4)
            {
                // The new SDK type and id are stored in LoginState before returning to the login
                // state.
                LoginState.SdkType = (E_SDK_TYPE)dto.Type;
                LoginState.SdkID = dto.SdkID;
                OnSwitchAccountOK();
                //切换账号
            }
            else if (dto.Result == 5)
            { 
                // Result 5 picks its text by Type: 1 gives one text, any other value the other.
                if(dto.Type == 1)
                    MessageBox.Show(19059, 19214, EMsgBtnType.Confirm, null);
                else
                    MessageBox.Show(19059, 19215, EMsgBtnType.Confirm, null);
            }
            else if(dto.Result ==7)
            {
                // Results 7 and 8 show the same text.
                MessageBox.Show(19059, 19225, EMsgBtnType.Confirm, null);
            }else if(dto.Result ==8)
            {
                MessageBox.Show(19059, 19225, EMsgBtnType.Confirm, null);
            }
            else if (dto.Result == 6)
            {
                MessageBox.Show(19059, 19224, EMsgBtnType.Confirm, null);
            }
            else
            {
                // Any code not listed, including negative ones, shows a generic text.
                MessageBox.Show(19059, 18009, EMsgBtnType.Confirm, null);
            }
        }

        /// <summary>
        /// 切换账号以后刷新ui
        /// </summary>
        void OnSwitchAccountOK()
        {
            //切换账号回到登录界面
            LoginState.AutoLogin = true;
            // AutoLogin is set first. Then the shared lobby connection is closed through the
            // singleton, and the game state machine moves to the login state.
            CtiLobbyClient.instance.Close();
            GameManager.instance.stateMachine.ChangeState(EStateType.LoginState);
        }

        /// <summary>
        /// Makes SendUserData send at most once per client instance; it is never reset.
        /// </summary>
        bool bFirstSendUserData;
        /// <summary>
        /// 发送客户端数据
        /// </summary>
        public void SendUserData()
        {
            if (!bFirstSendUserData)
            {
                bFirstSendUserData = true;
                DeviceDataParam dto = new DeviceDataParam();
                // Unity reports processor frequency in MHz and system memory in MB.
                dto.Cpu = SystemInfo.processorFrequency;
                dto.Men = SystemInfo.systemMemorySize;
                // NetworkType is set only for carrier or local-network reachability; when
                // unreachable it keeps its default.
                if (Application.internetReachability== NetworkReachability.ReachableViaCarrierDataNetwork)
                    dto.NetworkType = NetworkType._4G;
                else if (Application.internetReachability== NetworkReachability.ReachableViaLocalAreaNetwork)
                    dto.NetworkType = NetworkType.Wifi;
                // The Phone field carries the graphics device name.
                dto.Phone = SystemInfo.graphicsDeviceName;
                Packet pkt = Packet.New((ushort)NetProtocol.E_EQUIPMENT, dto);
                m_peer.Send(pkt);
            }
        }

        #region interface INetworkClient

        /// <summary>
        /// The explicit INetworkClient members forward to the class's same-named members, so
        /// callers holding the interface get the same behavior.
        /// </summary>
        bool INetworkClient.Connect( string ip, ushort port )
        {
            return Connect( ip, port );
        }

        bool INetworkClient.Connect( HostInfo hostInfo )
        {
            return Connect( hostInfo );
        }

        void INetworkClient.Reconnect()
        {
            Reconnect();
        }

        bool INetworkClient.IsConnected()
        {
            return IsConnected();
        }

        void INetworkClient.Close()
        {
            Close();
        }

        void INetworkClient.AddDelegateOnConnected( VoidCallback cb )
        {
            AddDelegateOnConnected( cb );
        }

        void INetworkClient.AddDelegateOnClosed( VoidCallback cb )
        {
            AddDelegateOnClosed( cb );
        }

        void INetworkClient.RemoveDelegateOnConnected( VoidCallback cb )
        {
            RemoveDelegateOnConnected( cb );
        }

        void INetworkClient.RemoveDelegateOnClosed( VoidCallback cb )
        {
            RemoveDelegateOnClosed( cb );
        }

        #endregion
    }//end. class CtiLobbyClient
}
