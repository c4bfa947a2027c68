/*
 * Runs the lobby login flow and the network packet type it depends on. LoginModel moves from
 * offline to logining to online, starting either a UUID login or an SDK login through the lobby
 * client and reacting to its success and failure callbacks. It raises evt_OnPlayerLogin only after
 * both proxy model updates 22001 and 23001 have arrived, in either order. ProxyModelPlugin
 * forwards message ids 2 and 3 to ProxyModelManager. Packet carries a message id, session uid and
 * a pooled payload buffer; it can be built from protobuf messages or raw bytes and decoded into
 * FlatBuffers or protobuf objects, with the reflection lookups for each type cached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Google.Protobuf;
using Google.FlatBuffers;
using Calrorel.Network;
using Chiji.Network;
using Chiji.Gameplay.UI;
using UnityEngine;
using UnityEngine.Networking;
using Chiji.Util;
using io.dranonix.game_protocol;
using io.dranonix.common_protocol;
using Chiji.cache.proxy_model;
using Io.Dranonix.ChijiProtocol.Pb;

namespace Chiji.Network
{
    public class LoginModel : Singleton<LoginModel>
    {
        /// <summary>
        /// Stays zero until a successful connect copies the uid from the player proxy model.
        /// </summary>
        private Int32 m_hostplayerID;
        public string ServerAddress = "127.0.0.1:14102";
        /// <summary>
        /// Passed to both LoginUrl and LoginSDKUrl, so it has to be set before Login or LoginSDK is
        /// called.
        /// </summary>
        public string ServerUrl;
        public String UserName;
        /// <summary>
        /// Raised from the proxy model handlers once both updates have arrived, not from the
        /// connect callbacks.
        /// </summary>
        public VoidCallback evt_OnPlayerLogin;
        /// <summary>
        /// Only the offline state lets a login start, so calls made while a login is pending or
        /// already online are ignored. Failure and disconnect reset the state to offline.
        /// </summary>
        ELoginState m_State = ELoginState.E_LOGIN_ST_OFFLINE;

        /// <summary>
        /// These two latches record which of the two proxy model updates has arrived since the last
        /// time the event fired. They are cleared together when the pair completes.
        /// </summary>
        bool mbFightScenePM = false;
        bool mbFightPlayerPM = false;

        public LoginModel()
        {
        }

        public Int32 HostPlayerID
        {
            get
            {
                return m_hostplayerID;
            }
        }

        public ELoginState State
        {
            get
            {
                return m_State;
            }

        }

        /// <summary>
        /// Subscribes to the two proxy model event ids that together signal a completed login.
        /// UnInit removes the same two handlers, so the pair must stay matched or a handler stays
        /// attached after UnInit.
        /// </summary>
        public override void Init()
        {
            var proxyMdlMgr = Singleton<ProxyModelManager>.instance;
            proxyMdlMgr.chijiProxyModelHandler().eventHandlers[22001].BubbleEventHandler += this.OnReceiveFightScenePM;
            proxyMdlMgr.chijiProxyModelHandler().eventHandlers[23001].BubbleEventHandler += this.OnReceiveFightPlayerPM;
        }

        public override void UnInit()
        {
            var proxyMdlMgr = Singleton<ProxyModelManager>.instance;
            proxyMdlMgr.chijiProxyModelHandler().eventHandlers[22001].BubbleEventHandler -= this.OnReceiveFightScenePM;
            proxyMdlMgr.chijiProxyModelHandler().eventHandlers[23001].BubbleEventHandler -= this.OnReceiveFightPlayerPM;
        }

        /// <summary>
        /// Acts as an order-independent join. If 23001 arrives first it sets mbFightPlayerPM; when
        /// 22001 then arrives it sees that flag, clears both flags and fires the event once. A
        /// repeated 22001 before any 23001 only sets its flag again and fires nothing.
        /// </summary>
        void OnReceiveFightScenePM(ProxyModelUpdateEvent e)
        {
            mbFightScenePM = true;
            if (mbFightPlayerPM)
            {
                mbFightPlayerPM = mbFightScenePM = false;

                if(evt_OnPlayerLogin != null)
                    evt_OnPlayerLogin();
            }


        }

        void OnReceiveFightPlayerPM(ProxyModelUpdateEvent e)
        {
            mbFightPlayerPM = true;
            if (mbFightScenePM)
            {
                mbFightPlayerPM = mbFightScenePM = false;

                if (evt_OnPlayerLogin != null)
                    evt_OnPlayerLogin();
            }
        }

        /// <summary>
        /// The device's unique ID is used unless a non-empty uuid is passed, so an empty string and
        /// the default both fall back to the device ID. The waiting panel stays open until a
        /// success or failure callback closes it.
        /// </summary>
        public void Login(string uuid = "")
        {
            if (m_State == ELoginState.E_LOGIN_ST_OFFLINE)
            {
                Debug.LogWarning("UUID Login");
                m_State = ELoginState.E_LOGIN_ST_LOGINING;

                string UID = SystemUtility.GetUniqueID();
                if(!string.IsNullOrEmpty(uuid))
                {
                    UID = uuid;
                }

                CtiBaseNetworkClient<CtiLobbyClient>.instance.LoginUrl(UID,ServerUrl, OnServerConnected,OnLoginFailure);
                WaitingPanel.TryOpen(WaitingID.Login);
            }
        }

        /// <summary>
        /// The SDK id and type come from LoginState rather than from parameters. On success they
        /// are saved to prefs so they are available to later runs.
        /// </summary>
        public void LoginSDK()
        {
            if (m_State == ELoginState.E_LOGIN_ST_OFFLINE)
            {
                Debug.LogWarning("SDK Login");
                m_State = ELoginState.E_LOGIN_ST_LOGINING;

                CtiBaseNetworkClient<CtiLobbyClient>.instance.LoginSDKUrl(LoginState.SdkID, (int)LoginState.SdkType, ServerUrl, OnServerSDKConnected, OnLoginSDKFailure);
                WaitingPanel.TryOpen(WaitingID.Login);
            }
        }

        /// <summary>
        /// A message box is shown only when there is no player proxy model yet or its status is
        /// zero. The maintenance box quits the application on confirm. In every case the state
        /// returns to offline, so Login can be tried again.
        /// </summary>
        void OnLoginFailure(LobbyStatus status)
        {
            var ppm = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().PlayerPM();
            if (ppm == null || ppm.status == 0)
            {
                if (status == LobbyStatus.LobbyIpUnsupported)
                    MessageBox.Show(19059, 19065, EMsgBtnType.Confirm);
                else if (status == LobbyStatus.LobbyMaintance)
                    MessageBox.Show(30001, 30002, EMsgBtnType.Confirm, OnMsgBoxConfirm_LobbyMaintance);
                else
                    MessageBox.Show(19059, 18011, EMsgBtnType.Confirm);
            }
            m_State = ELoginState.E_LOGIN_ST_OFFLINE;
            WaitingPanel.TryClose(WaitingID.Login);
        }

        /// <summary>
        /// Reads the uid from PlayerPM, so the player proxy model is expected to be populated by
        /// the time this callback runs. User data is sent only after the state is online.
        /// </summary>
        void OnServerConnected()
        {
            m_hostplayerID = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().PlayerPM().uid;
            m_State = ELoginState.E_LOGIN_ST_ONLINE;
            WaitingPanel.TryClose(WaitingID.Login);

            CtiBaseNetworkClient<CtiLobbyClient>.instance.SendUserData();
        }

        /// <summary>
        /// Stores the SDK type and id before marking the player online; the rest matches the UUID
        /// success path.
        /// </summary>
        void OnServerSDKConnected()
        {
            CtiUtility.SaveSDKPref(LoginState.SdkType,LoginState.SdkID);
            m_hostplayerID = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().PlayerPM().uid;
            m_State = ELoginState.E_LOGIN_ST_ONLINE;
            WaitingPanel.TryClose(WaitingID.Login);

            CtiBaseNetworkClient<CtiLobbyClient>.instance.SendUserData();
        }

        /// <summary>
        /// Same message logic as OnLoginFailure, except that on a generic failure the "SDK_Login"
        /// pref is deleted before the error box is shown.
        /// </summary>
        void OnLoginSDKFailure(LobbyStatus status)
        {
            var ppm = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().PlayerPM();
            if (ppm == null || ppm.status == 0)
            {
                if (status == LobbyStatus.LobbyIpUnsupported)
                    MessageBox.Show(19059, 19065, EMsgBtnType.Confirm);
                else if (status == LobbyStatus.LobbyMaintance)
                    MessageBox.Show(30001, 30002, EMsgBtnType.Confirm, OnMsgBoxConfirm_LobbyMaintance);
                else
                {
                    PlayerPrefs.DeleteKey("SDK_Login");
                    Chiji.Gameplay.UI.MessageBox.Show(19059, 18011, EMsgBtnType.Confirm);
                }
            }
            m_State = ELoginState.E_LOGIN_ST_OFFLINE;
            WaitingPanel.TryClose(WaitingID.Login);
        }

        /// <summary>
        /// Returns to offline and closes the waiting panel, so a new login can be started.
        /// </summary>
        void OnServerDisconnected()
        {
            Debug.LogError("LoginModel:OnServerDisconnected");
            m_State = ELoginState.E_LOGIN_ST_OFFLINE;
            WaitingPanel.TryClose(WaitingID.Login);
        }

        /// <summary>
        /// Confirm handler for the maintenance message box; it closes the application.
        /// </summary>
        void OnMsgBoxConfirm_LobbyMaintance()
        {
            Application.Quit();
        }

        public enum ELoginState
        {
            E_LOGIN_ST_OFFLINE,
            E_LOGIN_ST_LOGINING,
            E_LOGIN_ST_ONLINE
        }
    }
    /// <summary>
    /// Claims message ids 2 and 3 by handing them to ProxyModelManager.HandleMessage and returning
    /// true. Any other id returns false to report that the packet was not handled here.
    /// </summary>
    public class ProxyModelPlugin : MessagePluginBase<Packet>
    {
        public ProxyModelPlugin() { }

        public override bool Process(Packet packet, object userdata = null)
        {
            switch (packet.msgID)
            {
                case 2:
                    {
                        var proxyModelManager = Singleton<ProxyModelManager>.instance;
                        proxyModelManager.HandleMessage(packet);
                        return true;
                    }
                case 3:
                    {
                        var proxyModelManager = Singleton<ProxyModelManager>.instance;
                        proxyModelManager.HandleMessage(packet);
                        return true;
                    }
                default:
                    return false;
            }
        }
    }
    ///////////////////////////////////////////////////////////////////////////
    public class Packet : 
        AbstractSmartObj,
        IPacket
    {
        /// <summary>
        /// messageSeq returns the current value and then increments it: the first read gives 0, the
        /// next gives 1, and so on.
        /// </summary>
        static private int s_messageSeqNo = 0;

        static public int messageSeq
        {
            get
            {
                return s_messageSeqNo++;
            }
        }
        ///////////////////////////////////////////////////////////////////////
        private SharedBuffer m_data;
        /// <summary>
        /// Exact-length copy of the payload, built lazily by sizedData and kept across OnRelease
        /// for reuse.
        /// </summary>
        public byte[] m_sizedData = null;
        private int m_dataLength = 0;
        /// <summary>
        /// Set when the payload changes or the packet is released, so the next sizedData read
        /// rebuilds the copy.
        /// </summary>
        private bool m_needbuildSizedData = true;

        ///////////////////////////////////////////////////////////////////////

        public Packet()
        {
        }

        public UInt16 msgID
        {
            get;
            set;
        }

        public UInt32 sessionUid
        {
            get;
            set;
        }

        public byte[] data
        {
            get
            {
                return m_data != null ? m_data.buffer : null;
            }
        }

        /// <summary>
        /// Copies the first m_dataLength bytes of the shared buffer into an array of exactly that
        /// length, for example 12 bytes into a 12-byte array. An existing array is reused when its
        /// length already matches. The copy is built once until the flag is reset, and the result
        /// is null for an empty packet.
        /// </summary>
        public byte[] sizedData
        {
            get
            {
                if (m_needbuildSizedData)
                {
                    m_needbuildSizedData = false;
                    if (m_dataLength > 0)
                    {
                        if (m_sizedData == null || m_sizedData.Length != m_dataLength)
                        {
                            m_sizedData = new byte[m_dataLength];
                        }

                        Buffer.BlockCopy(m_data.buffer, 0, m_sizedData, 0, m_dataLength);
                    }
                }

                return m_dataLength > 0 ? m_sizedData : null;
            }
        }

        public int dataLength
        {
            get
            {
                return m_dataLength;
            }
        }

        public object userdata
        {
            get;
            set;
        }

        /// <summary>
        /// Returns the shared buffer and clears the length, userdata and dirty flag so the pooled
        /// packet can be reused.
        /// </summary>
        public override void OnRelease()
        {
            if (m_data != null)
            {
                m_data.Release();
                m_data = null;
            }

            m_dataLength = 0;
            userdata = null;
            m_needbuildSizedData = true;
        }

        /// <summary>
        /// Serializes the message into a temporary shared buffer, and the byte overload then copies
        /// it into the packet's own buffer. That copy is why the temporary buffer can be released
        /// right afterwards. A message of size zero yields an Empty packet.
        /// </summary>
        public static Packet New(UInt16 id, IMessage data)
        {
            var dataSize = data.CalculateSize();

            Packet newPacket = null;
            if (dataSize > 0)
            {
                var buf = Chiji.Util.CtiUtility.FetchSharedBuffer(dataSize);
                using (Google.Protobuf.CodedOutputStream cos = new Google.Protobuf.CodedOutputStream(buf.buffer))
                {
                    data.WriteTo(cos);
                }
                
                newPacket = Packet.New(id, buf.buffer, 0, dataSize);

                buf.Release();
            }
            else
            {
                newPacket = Packet.Empty(id);
            }

            return newPacket;
        }

        /// <summary>
        /// Takes a pooled packet and stamps it with the lobby client's current session uid. The
        /// length is dataLength when positive, otherwise the whole array. For example, a 100-byte
        /// array with offset 10 and dataLength 20 copies bytes 10 through 29. If data is null, the
        /// fetched buffer is released and the length is reset to zero.
        /// </summary>
        public static Packet New(UInt16 id, byte[] data, int offset = 0, int dataLength = -1)
        {
            var p = Singleton<SmartReferencePool>.instance.Fetch<Packet>();

            p.sessionUid = (UInt32)CtiLobbyClient.instance.sessionUid;
            p.msgID = id;
            p.m_dataLength = dataLength > 0 ? dataLength : (data != null ? data.Length : 0);

            if (p.m_dataLength > 0)
            {
                SharedBuffer sb = CtiUtility.FetchSharedBuffer(p.m_dataLength);
                if (data != null)
                {
                    Buffer.BlockCopy(data, offset, sb.buffer, 0, p.m_dataLength);
                    p.m_data = sb;
                }
                else
                {
                    sb.Release();
                    p.m_dataLength = 0;
                }
            }

            return p;
        }

        /// <summary>
        /// The cast picks the byte[] overload; the result has a null payload and zero length.
        /// </summary>
        static public Packet Empty(UInt16 id)
        {
            return Packet.New(id, (byte[])null);
        }

        /// <summary>
        /// Copies the payload into a fresh buffer. The session uid is taken from the lobby client
        /// at call time rather than from this packet, and userdata is not copied.
        /// </summary>
        public Packet Clone()
        {
            Packet p = Packet.New(msgID, m_data != null ? m_data.buffer : null, 0, m_dataLength);

            return p;
        }
        ///////////////////////////////////////////////////////////////////////
        private class FlatBufferObjInfo
        {
            /// <summary>
            /// Inspects the generated "__p" field. A Table type is built through its static
            /// GetRootAs plus type name method, taking a ByteBuffer. A Struct type is built through
            /// its instance __init(int, ByteBuffer) method. For any other type m_construct stays
            /// null and Invoke returns null.
            /// </summary>
            public FlatBufferObjInfo(System.Type classT)
            {
                m_classT = classT;

                /*检查FlatBuffer类型
                *BaseFlatBufferObject是一张表，也是一系列对应的属性值
                *另外一种是Struct 多个简单类型的共同结构体
                */
                var pField = classT.GetField("__p", BindingFlags.NonPublic | BindingFlags.Instance);
                if (pField.FieldType == typeof(FlatBuffers.Table))
                {
                    m_construct = classT.GetMethod("GetRootAs" + classT.Name, new System.Type[] { typeof(FlatBuffers.ByteBuffer) });
                }
                else if (pField.FieldType == typeof(FlatBuffers.Struct))
                {
                    m_construct = classT.GetMethod("__init", new System.Type[] { typeof(int), typeof(FlatBuffers.ByteBuffer) });
                    m_isStruct = true;
                }
            }

            /// <summary>
            /// For a struct, the root offset is read as an int at position 0 and passed to __init
            /// on a new instance. For a table, the buffer goes straight to the static root method.
            /// </summary>
            public System.Object Invoke(byte[] data)//数据
            {
                if (m_construct != null)
                {
                    FlatBuffers.ByteBuffer bb = new FlatBuffers.ByteBuffer(data);
                    if (m_isStruct)
                    {
                        var offset = bb.GetInt(0);

                        var obj = System.Activator.CreateInstance(m_classT);
                        m_construct.Invoke(obj, new object[] { offset, bb });
                        return obj;
                    }
                    else
                    {
                        return m_construct.Invoke(null, new object[] { bb });
                    }
                }

                return null;
            }

            private System.Reflection.MethodInfo m_construct;
            private System.Type m_classT;
            private bool m_isStruct = false;
        }

        /// <summary>
        /// Shared by all packets, so each FlatBuffers type is reflected only once.
        /// </summary>
        static private Dictionary<System.Type, FlatBufferObjInfo> s_cachedObjs = new Dictionary<System.Type, FlatBufferObjInfo>();

        /// <summary>
        /// Passes the whole shared buffer rather than the sized copy, and returns default for an
        /// empty packet.
        /// </summary>
        public T Get<T>() where T : IFlatbufferObject, new()//获取 返回 Buffer类数据
        {
            if (m_dataLength > 0)
            {
                var t = typeof(T);
                FlatBufferObjInfo info = null;
                if (s_cachedObjs.ContainsKey(t))
                {
                    info = s_cachedObjs[t];
                }
                else
                {
                    info = new FlatBufferObjInfo(t);
                    s_cachedObjs.Add(t, info);
                }

                return (T)info.Invoke(m_data.buffer);
            }

            return default(T);
        }

        /// <summary>
        /// Parsers are found through the static Parser property and cached per type. A type without
        /// that property is not cached and is looked up again on each call.
        /// </summary>
        static private Dictionary<System.Type, MessageParser> s_cachedPbParsers = new Dictionary<System.Type, MessageParser>();

        public T GetPbObject<T>() where T : IMessage<T>, new()//PbObject类数据
        {
            if (m_dataLength > 0)
            {
                var t = typeof(T);
                MessageParser parser = null;
                if (s_cachedPbParsers.ContainsKey(t))
                {
                    parser = s_cachedPbParsers[t];
                }
                else
                {
                    var parserProp = t.GetProperty("Parser");
                    
                    if (parserProp != null)
                    {
                        parser = parserProp.GetValue(null, null) as MessageParser;
                        s_cachedPbParsers.Add(t, parser);
                    }
                }

                if (parser != null)
                {
                    T result = default(T);

                    // The read-only stream is limited to m_dataLength bytes, so any extra space in
                    // the shared buffer is not parsed.
                    using (MemoryStream ms = new MemoryStream(m_data.buffer, 0, m_dataLength, false))
                    {
                        result = (T)(System.Object)parser.ParseFrom(ms);
                    }

                    return result;
                }
            }
            return default(T);
        }

        /// <summary>
        /// Builds a SyncTimeDTO FlatBuffer holding the time and finishes it. The builder's output
        /// is copied into a shared buffer, and Packet.New copies it again. Only after that copy can
        /// the builder handle and the temporary buffer be released.
        /// </summary>
        public static Packet CreateE_SYNC_TIME_SyncTimeDTO(long time)//创建需要的 返回打包好的数据
        {
            var _fqr__autohandle = FlatBufferBuilderPool.instance.Fetch();//获取前置 资源池
            var _fqr__fbb = _fqr__autohandle.Value;

            SyncTimeDTO.StartSyncTimeDTO(_fqr__fbb);
            SyncTimeDTO.AddTime(_fqr__fbb, time);
            var _fqr__offsetobj = SyncTimeDTO.EndSyncTimeDTO(_fqr__fbb);
            _fqr__fbb.Finish(_fqr__offsetobj.Value);

            var fqr__data = CtiUtility.FetchSharedBuffer(_fqr__fbb.SizedArrayLength);//数据填入器
            _fqr__fbb.SizedByteArray(ref fqr__data.buffer, 0);

            var fqr__packet = Packet.New((ushort)E_MESSAGES.E_SYNC_TIME, fqr__data.buffer, 0, _fqr__fbb.SizedArrayLength);//打包

            _fqr__autohandle.Release();//释放 资源池
            fqr__data.Release();//释放 数据填入器

            return fqr__packet;
        }
    }
}
