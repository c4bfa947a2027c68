using System;
using UnityEngine;
using Calrorel.Network;
using Chiji.Game;
using Chiji.Network;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.cache.proxy_model;
using io.dranonix.chiji_protocol;

namespace Chiji.Gameplay
{
    /// <summary>
    /// The game's start: the one object of the first scene. It sets up what the login needs, runs the state
    /// machine (Login, CreateChara, Lobby, Battle) and makes the state changes that no state makes itself:
    /// Login -> CreateChara when the server flags a missing character, Login/CreateChara -> Lobby once the
    /// player's proxy model has arrived, Lobby -> Battle when the battle server has logged the player in,
    /// Battle -> Lobby when the player leaves the settlement.
    /// The changes asked for by network and UI events take place at the start of the next frame, outside the
    /// event that asked for them.
    /// </summary>
    public class GameManager : MonoSingleton<GameManager>
    {
        public StateMachine stateMachine;

        /// <summary>True until the lobby's top bar has been shown once.</summary>
        public bool isFirstLogin = true;

        /// <summary>The player is leaving the fight: the machine goes back to the lobby, and BattleState.OnExit clears this.</summary>
        public bool leaveFight;

        // The state the next frame enters (null: none).
        private Type nextState;

        protected override void Init()
        {
            RakNetNativeHelper.gNativeHelper = new RakNetUdpWrapper();

            gameObject.AddComponent<CtiReconnection>();
            gameObject.AddComponent<CtiGameplayFramework>();

            stateMachine = new StateMachine(new Type[] {
                EStateType.LoginState,
                EStateType.CreateCharaState,
                EStateType.LobbyState,
                EStateType.BattleState,
            });

            // The windows that stay open through every state.
            MarqueePanel.CreateWindow();
            GetItemDialog.CreateWindow();
            MessageBox.CreateWindow();

            RegisterListener();
        }

        protected override void UnInit()
        {
            RemoveListener();
        }

        private void Start()
        {
            stateMachine.ChangeState(EStateType.LoginState);
        }

        private void Update()
        {
            if (leaveFight && stateMachine.currentState is BattleState)
            {
                stateMachine.ChangeState(EStateType.LobbyState);
            }
            if (nextState != null)
            {
                Type state = nextState;
                nextState = null;
                stateMachine.ChangeState(state);
            }
            stateMachine.Update(Time.deltaTime);
        }

        private void FixedUpdate()
        {
            stateMachine.FixedUpdate(Time.fixedDeltaTime);
        }

        private void RegisterListener()
        {
            ProxyModelHandler pmHandler = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler();
            pmHandler.eventHandlers[ProxyModelIndex.PlayerPM].BubbleEventHandler += OnPlayerPMUpdate;
            pmHandler.eventHandlers[(int)PM.needCreateCharacter].BubbleEventHandler += OnPlayerPMUpdate;
            Singleton<LoginModel>.instance.evt_OnPlayerLogin += OnPlayerLogin;
            Singleton<EventManager>.instance.RegisterListener(EventID.Settlement_Quit, OnSettlementQuit);
        }

        private void RemoveListener()
        {
            ProxyModelHandler pmHandler = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler();
            pmHandler.eventHandlers[ProxyModelIndex.PlayerPM].BubbleEventHandler -= OnPlayerPMUpdate;
            pmHandler.eventHandlers[(int)PM.needCreateCharacter].BubbleEventHandler -= OnPlayerPMUpdate;
            Singleton<LoginModel>.instance.evt_OnPlayerLogin -= OnPlayerLogin;
            Singleton<EventManager>.instance.RemoveListener(EventID.Settlement_Quit, OnSettlementQuit);
        }

        /// <summary>
        /// The player's proxy model arrived, or its "create a character" flag changed: before the lobby, the flag
        /// chooses between character creation and the lobby. A player still in a fight (loading or fighting) enters
        /// the lobby with the reconnection to that fight marked.
        /// </summary>
        private void OnPlayerPMUpdate(ProxyModelUpdateEvent e)
        {
            if (!(stateMachine.currentState is LoginState) && !(stateMachine.currentState is CreateCharaState))
            {
                return;
            }
            PlayerPM playerPM = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().PlayerPM();
            if (playerPM == null)
            {
                return;
            }

            if (playerPM.createCharacterTrigger)
            {
                nextState = EStateType.CreateCharaState;
                return;
            }

            if (playerPM.status == (int)PlayerGameStatus.LOADING || playerPM.status == (int)PlayerGameStatus.FIGHT)
            {
                LobbyPanelNew.MarkReconnection();
            }
            nextState = EStateType.LobbyState;
        }

        /// <summary>The battle server sent the fight scene and the player's fight model: the battle begins, with the
        /// plane's and the parachute's constants taken from the static data's fight configuration.</summary>
        private void OnPlayerLogin()
        {
            if (stateMachine.currentState is LobbyState)
            {
                Chiji.Util.CtiUtility.PrepareStaticData();
                nextState = EStateType.BattleState;
            }
        }

        /// <summary>The player closed the settlement (or stopped watching): back to the lobby.</summary>
        private void OnSettlementQuit()
        {
            if (stateMachine.currentState is BattleState)
            {
                leaveFight = true;
            }
        }
    }
}
