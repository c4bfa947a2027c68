/*
 * Drives reconnection for a lobby client and a battle client as per-frame state machines. A
 * MonoBehaviour singleton builds both in Start, binds the lobby one at once, and ticks them from
 * Update; the battle one ticks only while a fight scene uid is set, and gets connect and close
 * callbacks only after BindAsyncClient. Close callbacks set a disconnected flag and connect
 * callbacks advance the step. Update then calls Reconnect within a timeout and an attempt limit,
 * requests fresh data after connecting, and gives up with a message box that leads back to login
 * or the lobby.
 */
using System;
using UnityEngine;
using Chiji.Game;
using Chiji.Util;
using Calrorel.Util;

namespace Chiji.Network
{
    /// <summary>
    /// Bind registers the same private methods that Unbind removes, so subclasses receive
    /// OnConnectedCallback and OnDisconnectedCallback only between those two calls.
    /// </summary>
    public abstract class CtiAbstractReconnection : IReconnection
    {
        protected INetworkClient m_client;

        public abstract void Update();

        public CtiAbstractReconnection(INetworkClient client)
        {
            m_client = client;
        }

        public virtual void Bind()
        {
            if (m_client != null)
            {
                m_client.AddDelegateOnConnected(internal_onConnected);
                m_client.AddDelegateOnClosed(internal_onClosed);
            }
        }

        public virtual void Unbind()
        {
            if (m_client != null)
            {
                m_client.RemoveDelegateOnConnected(internal_onConnected);
                m_client.RemoveDelegateOnClosed(internal_onClosed);
            }
        }

        private void internal_onConnected()
        {
            OnConnectedCallback();
        }

        private void internal_onClosed()
        {
            OnDisconnectedCallback();
        }

        /// <summary>
        /// Closes the client after a null check and leaves any subclass step unchanged.
        /// </summary>
        public void CloseConnection()
        {
            if (m_client != null)
            {
                m_client.Close();
            }
        }

        /// <summary>
        /// Notify and Reset are empty here; the subclasses override them to show the give-up dialog
        /// and to force the dead state.
        /// </summary>
        public virtual void Notify()
        {
        }

        public virtual void Reset()
        {
        }

        protected virtual void OnConnectedCallback()
        {
        }

        protected virtual void OnDisconnectedCallback()
        {
        }
    }

    /// <summary>
    /// Lobby state machine. It starts in E_DEAD_CONNECTION, so nothing happens until the first
    /// connect moves it to E_NONE. After that, a close sets m_disconnected and Update walks
    /// ESTABLISH, WAIT_FOR_BEING_CONNECTED, SYNC_PLAYER_PM and WAIT_LOGIN back to E_NONE, or ends
    /// in NOTIFY_DEAD_CONNECTION and then DEAD_CONNECTION.
    /// </summary>
    public class CtiLobbyClientReconnection : CtiAbstractReconnection
    {
        private enum EReconnectionStep
        {
            E_NONE,
            E_ESTABLISH_CONNECTION,
            E_WAIT_FOR_BEING_CONNECTED,
            E_SYNC_PLAYER_PM,
            E_WAIT_LOGIN,
            E_NOTIFY_DEAD_CONNECTION,
            E_DEAD_CONNECTION
        }

        private CtiLobbyClientReconnection.EReconnectionStep m_step = CtiLobbyClientReconnection.EReconnectionStep.E_DEAD_CONNECTION;

        /// <summary>
        /// Set by the close callback and cleared by connect; Update reads it only in E_NONE, where
        /// it starts a retry cycle.
        /// </summary>
        private bool m_disconnected = false;

        /// <summary>
        /// Seconds spent in the current waiting step, reset to zero when a wait begins and advanced
        /// by Time.deltaTime.
        /// </summary>
        private float m_ticks;

        /// <summary>
        /// Timed-out connect attempts in the current cycle; a successful connect and Reset both
        /// clear it.
        /// </summary>
        private int m_triedTimes;

        /// <summary>
        /// These initial values are only defaults, because the constructor assigns all three
        /// limits.
        /// </summary>
        private readonly int m_maxReconnectionTimes = 10;

        private readonly float m_reconnectionTimeout = 1f;

        private readonly float m_waitLoginTimeout = 10f;

        /// <summary>
        /// Grows while idle and connected outside loading and battle; a connect resets it to zero.
        /// </summary>
        private float m_retryStatusTicks;
        private const float kRetryStatusTimeout = 30f;

        /// <summary>
        /// Uses the shared lobby client instance. The timeouts are seconds, compared against sums
        /// of Time.deltaTime; CtiReconnection passes 10, 30 and 5, which means ten seconds per
        /// attempt, thirty seconds for the player data and five attempts.
        /// </summary>
        public CtiLobbyClientReconnection(float reconnectionTimout, float waitLoginTimeout, int maxReconnectionTimes) : base(CtiBaseNetworkClient<CtiLobbyClient>.instance)
        {
            this.m_reconnectionTimeout = reconnectionTimout;
            this.m_maxReconnectionTimes = maxReconnectionTimes;
            this.m_waitLoginTimeout = waitLoginTimeout;
        }

        /// <summary>
        /// Only two steps move on here: a connect after our Reconnect goes on to the data sync, and
        /// a connect while dead (at first, or after giving up or Reset) returns to idle. Any other
        /// step only has its flag and counter cleared, and the waiting panel is closed in every
        /// case.
        /// </summary>
        protected override void OnConnectedCallback()
        {
            this.m_disconnected = false;
            this.m_triedTimes = 0;
            if (this.m_step == CtiLobbyClientReconnection.EReconnectionStep.E_WAIT_FOR_BEING_CONNECTED)
            {
                this.m_step = CtiLobbyClientReconnection.EReconnectionStep.E_SYNC_PLAYER_PM;
            }
            else if (this.m_step == CtiLobbyClientReconnection.EReconnectionStep.E_DEAD_CONNECTION)
            {
                this.m_step = CtiLobbyClientReconnection.EReconnectionStep.E_NONE;
            }
            WaitingPanel.TryClose(WaitingID.LobbyReconnection);
            this.m_retryStatusTicks = 0;
        }

        protected override void OnDisconnectedCallback()
        {
            this.m_disconnected = true;
        }

        /// <summary>
        /// Handles at most one step per frame, so entering E_ESTABLISH_CONNECTION and the Reconnect
        /// call fall on separate frames.
        /// </summary>
        public override void Update()
        {
            if (this.m_step == CtiLobbyClientReconnection.EReconnectionStep.E_NONE)
            {
                if (this.m_disconnected)
                {
                    this.m_step = CtiLobbyClientReconnection.EReconnectionStep.E_ESTABLISH_CONNECTION;
                }
                else if (CtiGameplayFramework.g_gameStage != CtiGameplayFramework.EGameStage.E_GAME_STAGE_LOADING && CtiGameplayFramework.g_gameStage != CtiGameplayFramework.EGameStage.E_GAME_STAGE_BATTLE )
                {
                    // Runs outside loading and battle and only once player data exists: every
                    // kRetryStatusTimeout seconds an empty 8039 packet is sent. At 60 fps, for
                    // example, the count reaches 30 after about 1800 frames and then restarts at
                    // zero.
                    cache.proxy_model.PlayerPM playerPM = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().PlayerPM();
                    if(playerPM != null)
                    {
                        this.m_retryStatusTicks += Time.deltaTime;
                        if (this.m_retryStatusTicks >= kRetryStatusTimeout)
                        {
                            this.m_retryStatusTicks = 0;
                            Packet p = Packet.Empty(8039);
                            CtiBaseNetworkClient<CtiLobbyClient>.instance.Send(p, true, null);
                        }
                    }
                }
            }
            else if (this.m_step == CtiLobbyClientReconnection.EReconnectionStep.E_ESTABLISH_CONNECTION)
            {
                // Starts a new attempt and its timeout window; the lobby waiting panel opens
                // unless the game is in battle.
                this.m_client.Reconnect();
                this.m_ticks = 0f;
                this.m_step = CtiLobbyClientReconnection.EReconnectionStep.E_WAIT_FOR_BEING_CONNECTED;
                if (CtiGameplayFramework.g_gameStage != CtiGameplayFramework.EGameStage.E_GAME_STAGE_BATTLE) {
                    WaitingPanel.TryOpen(WaitingID.LobbyReconnection);
                }
            }
            else if (this.m_step == CtiLobbyClientReconnection.EReconnectionStep.E_WAIT_FOR_BEING_CONNECTED)
            {
                // An attempt fails after m_reconnectionTimeout seconds without a connect callback.
                // With a limit of 5, timeouts 1 to 4 loop back to ESTABLISH, and the fifth, with
                // m_triedTimes now 5, goes to NOTIFY_DEAD_CONNECTION.
                this.m_ticks += Time.deltaTime;
                if (this.m_ticks >= this.m_reconnectionTimeout)
                {
                    this.m_triedTimes++;
                    WaitingPanel.TryClose(WaitingID.LobbyReconnection);
                    if (this.m_triedTimes < this.m_maxReconnectionTimes)
                    {
                        this.m_step = CtiLobbyClientReconnection.EReconnectionStep.E_ESTABLISH_CONNECTION;
                    }
                    else
                    {
                        this.m_step = CtiLobbyClientReconnection.EReconnectionStep.E_NOTIFY_DEAD_CONNECTION;
                    }
                }
            }
            else if (this.m_step == CtiLobbyClientReconnection.EReconnectionStep.E_SYNC_PLAYER_PM)
            {
                // Subscribes to the 20001 update before sending packet 22, so the handler is in
                // place before the request leaves. OnReceivePlayerPM removes it on success, and
                // the timeout branch removes it on failure.
                Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[20001].BubbleEventHandler += this.OnReceivePlayerPM;
                Packet packet = Packet.Empty(22);
                CtiBaseNetworkClient<CtiLobbyClient>.instance.Send(packet, true, null);
                this.m_step = CtiLobbyClientReconnection.EReconnectionStep.E_WAIT_LOGIN;
                this.m_ticks = 0f;
            }
            else if (this.m_step == CtiLobbyClientReconnection.EReconnectionStep.E_WAIT_LOGIN)
            {
                // If the player data does not come within m_waitLoginTimeout, the handler is
                // removed, the client is closed and the machine gives up without another retry.
                this.m_ticks += Time.deltaTime;
                if (this.m_ticks >= this.m_waitLoginTimeout)
                {
                    Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[20001].BubbleEventHandler -= this.OnReceivePlayerPM;
                    WaitingPanel.TryClose(WaitingID.LobbyReconnection);
                    this.m_client.Close();
                    this.m_step = CtiLobbyClientReconnection.EReconnectionStep.E_NOTIFY_DEAD_CONNECTION;
                }
            }
            else if (this.m_step == CtiLobbyClientReconnection.EReconnectionStep.E_NOTIFY_DEAD_CONNECTION && CtiGameplayFramework.g_gameStage != CtiGameplayFramework.EGameStage.E_GAME_STAGE_BATTLE && CtiGameplayFramework.g_gameStage != CtiGameplayFramework.EGameStage.E_GAME_STAGE_LOADING)
            {
                // Reached only outside battle and loading. Until then the step stays at
                // NOTIFY_DEAD_CONNECTION and the check repeats each frame; the move to DEAD makes
                // Notify run once.
                this.m_step = CtiLobbyClientReconnection.EReconnectionStep.E_DEAD_CONNECTION;
                this.Notify();
            }
        }

        /// <summary>
        /// Does nothing unless the step is WAIT_LOGIN, so an event that arrives after the timeout
        /// changes nothing. A player status of 3 or 4 sets the battle-reconnect flag; the machine
        /// then goes idle, removes its handler and broadcasts Lobby_Reconnected.
        /// </summary>
        private void OnReceivePlayerPM(ProxyModelUpdateEvent e)
        {
            if (this.m_step == CtiLobbyClientReconnection.EReconnectionStep.E_WAIT_LOGIN)
            {
                WaitingPanel.TryClose(WaitingID.LobbyReconnection);
                cache.proxy_model.PlayerPM playerPM = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().PlayerPM();
                CtiUtility.s_is_reconnect_to_battle = ( playerPM.status == 4 || playerPM.status == 3 );
                this.m_step = CtiLobbyClientReconnection.EReconnectionStep.E_NONE;
                Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[20001].BubbleEventHandler -= this.OnReceivePlayerPM;
                Singleton<Gameplay.Utilities.EventManager>.instance.BroadCast(EventID.Lobby_Reconnected);
                
            }
        }

        /// <summary>
        /// Broadcasts the character-creation-panel-closed event, then shows a confirm box whose
        /// button leads to the login state.
        /// </summary>
        public override void Notify()
        {
            Singleton<Gameplay.Utilities.EventManager>.instance.BroadCast(EventID.CreateCharaPanel_Closed);
            Gameplay.UI.MessageBox.Show(19059, 18009, EMsgBtnType.Confirm, OnReturnToLogin);
        }

        /// <summary>
        /// Clears the message box stack before switching the game state machine to login.
        /// </summary>
        private void OnReturnToLogin()
        {
            Gameplay.UI.MessageBox.ClearStack();
            MonoSingleton<Gameplay.GameManager>.instance.stateMachine.ChangeState(EStateType.LoginState);
        }

        /// <summary>
        /// Forces the dead state, so only a later connect callback restarts the machine; a
        /// disconnect flag alone will not, because Update acts on it only in E_NONE.
        /// </summary>
        public override void Reset()
        {
            this.m_client.Close();
            this.m_step = CtiLobbyClientReconnection.EReconnectionStep.E_DEAD_CONNECTION;
            this.m_triedTimes = 0;
            WaitingPanel.TryClose(WaitingID.LobbyReconnection);
        }
    }

    /// <summary>
    /// Same pattern for the battle client. After connecting it fetches the fight scene instead of
    /// syncing player data, and it has no deferred notify step: on giving up it shows a dialog at
    /// once that leads back to the lobby.
    /// </summary>
    public class CtiAsyncClientReconnection : CtiAbstractReconnection
    {
        private enum EReconnectionStep
        {
            E_NONE,
            E_ESTABLISH_CONNECTION,
            E_WAIT_FOR_BEING_CONNECTED,
            E_FETCH_FIGHT_SCENE_DTO,
            E_WAIT_FOR_FETCH_FIGHT_SCENE_DTO,
            E_DEAD_CONNECTION
        }

        private CtiAsyncClientReconnection.EReconnectionStep m_step = CtiAsyncClientReconnection.EReconnectionStep.E_DEAD_CONNECTION;

        private bool m_disconnected = true;

        private float m_ticks;

        private int m_triedTimes;

        private readonly int m_maxReconnectionTimes = 10;

        private readonly float m_reconnectionTimeout = 1f;

        /// <summary>
        /// Seconds to wait for the fight scene data after the fetch request is sent; the
        /// constructor overwrites this value like the other two limits.
        /// </summary>
        private readonly float m_fetchDtoTimeout = 5f;

        public CtiAsyncClientReconnection(float reconnectionTimout, float fetchDTOTimeout, int maxReconnectionTimes) : base(CtiBaseNetworkClient<CtiAsyncClient>.instance)
        {
            this.m_reconnectionTimeout = reconnectionTimout;
            this.m_maxReconnectionTimes = maxReconnectionTimes;
            this.m_fetchDtoTimeout = fetchDTOTimeout;
        }

        /// <summary>
        /// Works like the lobby version, but WAIT_FOR_BEING_CONNECTED moves on to fetching the
        /// fight scene, and the waiting panel is left as it is.
        /// </summary>
        protected override void OnConnectedCallback()
        {
            this.m_disconnected = false;
            this.m_triedTimes = 0;
            if (this.m_step == CtiAsyncClientReconnection.EReconnectionStep.E_WAIT_FOR_BEING_CONNECTED)
            {
                this.m_step = CtiAsyncClientReconnection.EReconnectionStep.E_FETCH_FIGHT_SCENE_DTO;
            }
            else if (this.m_step == CtiAsyncClientReconnection.EReconnectionStep.E_DEAD_CONNECTION)
            {
                this.m_step = CtiAsyncClientReconnection.EReconnectionStep.E_NONE;
            }
        }

        /// <summary>
        /// Besides setting the flag, records an analytics event for each close reported while
        /// bound.
        /// </summary>
        protected override void OnDisconnectedCallback()
        {
            m_disconnected = true;
            Umeng.Analytics.Event("BattleDisconnect");
        }

        public override void Update()
        {
            // A retry starts only while loading or in battle and before the game has ended; a
            // disconnect at other times waits in E_NONE until both hold.
            if ( this.m_step == CtiAsyncClientReconnection.EReconnectionStep.E_NONE)
            {
                if (CtiGameplayFramework.g_gameStage == CtiGameplayFramework.EGameStage.E_GAME_STAGE_BATTLE ||
                   CtiGameplayFramework.g_gameStage == CtiGameplayFramework.EGameStage.E_GAME_STAGE_LOADING)
                {
                    if (!CtiGameplayFramework.instance.isGameEnd && this.m_disconnected)
                    {
                        this.m_step = CtiAsyncClientReconnection.EReconnectionStep.E_ESTABLISH_CONNECTION;
                    }
                }
            }
            else if (this.m_step == CtiAsyncClientReconnection.EReconnectionStep.E_ESTABLISH_CONNECTION)
            {
                // Every attempt opens the battle waiting panel, whatever the stage.
                this.m_client.Reconnect();

                this.m_ticks = 0f;
                this.m_step = CtiAsyncClientReconnection.EReconnectionStep.E_WAIT_FOR_BEING_CONNECTED;
                WaitingPanel.TryOpen(WaitingID.BattleReconnection);
            }
            else if (this.m_step == CtiAsyncClientReconnection.EReconnectionStep.E_WAIT_FOR_BEING_CONNECTED)
            {
                // Counts retries like the lobby version, but the last timeout shows the dialog
                // here at once instead of waiting for an allowed stage.
                this.m_ticks += Time.deltaTime;
                if (this.m_ticks >= this.m_reconnectionTimeout)
                {
                    this.m_triedTimes++;
                    WaitingPanel.TryClose(WaitingID.BattleReconnection);
                    if (this.m_triedTimes < this.m_maxReconnectionTimes)
                    {
                        this.m_step = CtiAsyncClientReconnection.EReconnectionStep.E_ESTABLISH_CONNECTION;
                    }
                    else
                    {
                        this.m_step = CtiAsyncClientReconnection.EReconnectionStep.E_DEAD_CONNECTION;
                        this.Notify();
                    }
                }
            }
            else if (this.m_step == CtiAsyncClientReconnection.EReconnectionStep.E_FETCH_FIGHT_SCENE_DTO)
            {
                // Listens for both the fight scene data and a system status update.
                // OnReceiveFightSceneData removes both subscriptions, and so does
                // OnReceiveGameSystemStatus when the status is FightIsNotLasted.
                Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22001].BubbleEventHandler += this.OnReceiveFightSceneData;
                Singleton<ProxyModelManager>.instance.barreleyeProxyModelHandler().eventHandlers[1002].BubbleEventHandler += OnReceiveGameSystemStatus;

                Io.Dranonix.ChijiProtocol.Pb.FetchFightSceneParam msg = new Io.Dranonix.ChijiProtocol.Pb.FetchFightSceneParam();
                // The scene uid is cast to int for the message; CtiReconnection ticks this machine
                // only while that uid is above zero.
                msg.SceneUId = (int)CtiUtility.s_cur_fight_scene_uid;
                Packet packet = Packet.New(8002, msg);
                CtiBaseNetworkClient<CtiAsyncClient>.instance.Send(packet, true, null);
                this.m_step = CtiAsyncClientReconnection.EReconnectionStep.E_WAIT_FOR_FETCH_FIGHT_SCENE_DTO;
                this.m_ticks = 0f;
            }
            else if (this.m_step == CtiAsyncClientReconnection.EReconnectionStep.E_WAIT_FOR_FETCH_FIGHT_SCENE_DTO)
            {
                // On timeout, both subscriptions are removed and the client is closed before the
                // connection is declared dead.
                this.m_ticks += Time.deltaTime;
                if (this.m_ticks >= this.m_fetchDtoTimeout)
                {
                    Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22001].BubbleEventHandler -= this.OnReceiveFightSceneData;
                    Singleton<ProxyModelManager>.instance.barreleyeProxyModelHandler().eventHandlers[1002].BubbleEventHandler -= OnReceiveGameSystemStatus;
                    WaitingPanel.TryClose(WaitingID.BattleReconnection);
                    //fetch fight scene dto timeout
                    this.m_client.Close();
                    this.m_step = CtiAsyncClientReconnection.EReconnectionStep.E_DEAD_CONNECTION;
                    this.Notify();
                }
            }
        }

        public override void Notify()
        {
            Gameplay.UI.MessageBox.Show(19059, 18009, EMsgBtnType.Confirm, OnReturnToLobby);
        }

        private void OnReturnToLobby()
        {
            MonoSingleton<Gameplay.GameManager>.instance.stateMachine.ChangeState(EStateType.LobbyState);
        }

        /// <summary>
        /// On success the machine goes idle and drops both handlers. A pooled client event 106 is
        /// then processed by the framework and released right after, and the reconnect broadcasts
        /// follow; EVT_LOADING_RECONNECT_SUCCESS goes out only when the stage is loading.
        /// </summary>
        private void OnReceiveFightSceneData(ProxyModelUpdateEvent e)
        {
            if (this.m_step == CtiAsyncClientReconnection.EReconnectionStep.E_WAIT_FOR_FETCH_FIGHT_SCENE_DTO)
            {
                WaitingPanel.TryClose(WaitingID.BattleReconnection);
                this.m_step = CtiAsyncClientReconnection.EReconnectionStep.E_NONE;
                Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22001].BubbleEventHandler -= OnReceiveFightSceneData;
                Singleton<ProxyModelManager>.instance.barreleyeProxyModelHandler().eventHandlers[1002].BubbleEventHandler -= OnReceiveGameSystemStatus;
                CtiClientEvent clientEvent = Singleton<SmartReferencePool>.instance.Fetch<CtiClientEvent>(32, 4);
                clientEvent.eventID = 106;
                CtiGameplayFramework.instance.ProcessEvent(clientEvent);
                PoolHandleExtension.Release(clientEvent);
                Singleton<Chiji.Gameplay.Utilities.EventManager>.instance.BroadCast(EventID.EVT_RECONNECTED);
                if( CtiGameplayFramework.g_gameStage == CtiGameplayFramework.EGameStage.E_GAME_STAGE_LOADING)
                {
                    Singleton<Chiji.Gameplay.Utilities.EventManager>.instance.BroadCast(EventID.EVT_LOADING_RECONNECT_SUCCESS);
                }
				Singleton<Chiji.Gameplay.Utilities.EventManager>.instance.BroadCast(EventID.Battle_Reconnected);
            }
        }

        /// <summary>
        /// A status equal to the configured FightIsNotLasted code ends the wait at once: the client
        /// is closed, the machine goes dead and unsubscribes, and that error's text is shown with a
        /// return-to-lobby button. With no errorInfo entry no dialog appears, and any other status
        /// leaves the wait running.
        /// </summary>
        void OnReceiveGameSystemStatus(ProxyModelUpdateEvent e)
        {
            if (m_step == CtiAsyncClientReconnection.EReconnectionStep.E_WAIT_FOR_FETCH_FIGHT_SCENE_DTO)
            {
                int status = Singleton<ProxyModelManager>.instance.barreleyeProxyModelHandler().GameSystemPM().status;
                if (status == Singleton<Chiji.Game.Data.StaticDataManager>.instance.GetGameConfig().ErrorMapping.Value.FightIsNotLasted)
                {
                    WaitingPanel.TryClose(WaitingID.BattleReconnection);
                    m_client.Close();
                    m_step = CtiAsyncClientReconnection.EReconnectionStep.E_DEAD_CONNECTION;
                    Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[22001].BubbleEventHandler -= OnReceiveFightSceneData;
                    Singleton<ProxyModelManager>.instance.barreleyeProxyModelHandler().eventHandlers[1002].BubbleEventHandler -= OnReceiveGameSystemStatus;
                    io.dranonix.chiji.fbs.ErrorInfo errorInfo;
                    if (Singleton<Chiji.Game.Data.StaticDataManager>.instance.errorInfoMap.TryGetValue(status, out errorInfo))
                    {
                        Gameplay.UI.MessageBox.Show(19059, errorInfo.TextId, EMsgBtnType.Confirm, OnReturnToLobby);
                    }
                }
            }
        }

        /// <summary>
        /// Closes the client and forces the dead state, so only a later connect callback moves the
        /// machine back to idle.
        /// </summary>
        public override void Reset()
        {
            this.m_client.Close();
            this.m_step = CtiAsyncClientReconnection.EReconnectionStep.E_DEAD_CONNECTION;
            this.m_triedTimes = 0;
            WaitingPanel.TryClose(WaitingID.BattleReconnection);
        }
    }

    /// <summary>
    /// Per-process host for both machines. A second instance's Awake destroys only that component,
    /// not its GameObject.
    /// </summary>
    public class CtiReconnection : MonoBehaviour
    {
        private static CtiReconnection s_instance = null;

        public static CtiReconnection instance
        {
            get
            {
                return CtiReconnection.s_instance;
            }
        }

        private void Awake()
        {
            if (CtiReconnection.s_instance == null)
            {
                CtiReconnection.s_instance = this;
                UnityEngine.Object.DontDestroyOnLoad(this.gameObject);
            }
            else
            {
                UnityEngine.Object.Destroy(this);
            }
        }

        private IReconnection m_lobbyReconnection;

        private IReconnection m_battleReconnection;

        private bool m_inited = false;

        /// <summary>
        /// Both machines get 10 seconds per attempt, 30 seconds for the follow-up data and 5
        /// attempts. Only the lobby machine is bound here; the battle machine receives callbacks
        /// only after BindAsyncClient.
        /// </summary>
        private void Init()
        {
            this.m_lobbyReconnection = new Chiji.Network.CtiLobbyClientReconnection(10f, 30f, 5);
            this.m_lobbyReconnection.Bind();
            this.m_battleReconnection = new Chiji.Network.CtiAsyncClientReconnection(10f, 30f, 5);
        }

        public void BindAsyncClient()
        {
            this.m_battleReconnection.Bind();
        }

        public void UnbindAsyncClient()
        {
            this.m_battleReconnection.Unbind();
        }

        /// <summary>
        /// Init runs once from Start. BindAsyncClient and UnbindAsyncClient have no null check and
        /// so depend on it having run.
        /// </summary>
        private void Start()
        {
            if (!this.m_inited)
            {
                this.m_inited = true;
                this.Init();
            }
        }

        private void Update()
        {
            if (this.m_lobbyReconnection != null)
            {
                this.m_lobbyReconnection.Update();
            }
            // The battle machine ticks only while a fight scene uid is set, so its timers and
            // steps stay frozen at other times.
            if (CtiUtility.s_cur_fight_scene_uid > 0 && this.m_battleReconnection != null)
            {
                this.m_battleReconnection.Update();
            }
        }

        public void ResetAsyncClient()
        {
            if (this.m_battleReconnection != null)
            {
                this.m_battleReconnection.Reset();
            }
        }

        /// <summary>
        /// Forces both machines dead; OnDestroy calls this too.
        /// </summary>
        public void Reset()
        {
            if (this.m_lobbyReconnection != null)
            {
                this.m_lobbyReconnection.Reset();
            }
            if (this.m_battleReconnection != null)
            {
                this.m_battleReconnection.Reset();
            }
        }

        private void OnDestroy()
        {
            this.Reset();
        }

        private Chiji.Util.CtiStopWatch m_timer;

        /// <summary>
        /// Times the pause with the stopwatch. On resume, if ElapsedTime is above 5*60*1000 =
        /// 300000, both machines are reset and the lobby dialog is shown at once, even though Reset
        /// has left the lobby machine in DEAD.
        /// </summary>
        private void OnApplicationPause(bool pause)
        {
            if (pause)
            {
                this.m_timer.Start();
            }
            else
            {
                int num = this.m_timer.ElapsedTime();
                this.m_timer.Stop();
                if (num > 5 * 60 * 1000)
                {
                    if (this.m_battleReconnection != null)
                    {
                        this.m_battleReconnection.Reset();
                    }
                    if (this.m_lobbyReconnection != null)
                    {
                        this.m_lobbyReconnection.Reset();
                        this.m_lobbyReconnection.Notify();
                    }
                }
            }
        }
    }
}
