using System;
using Chiji.cache.proxy_model;
using Chiji.Game;
using Chiji.Game.Data;
using Chiji.Game.Player;
using Chiji.GameServer;
using Chiji.Gameplay;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Network;
using Chiji.resources;
using io.dranonix.chiji.fbs;
using Io.Dranonix.ChijiProtocol.Pb;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Chiji.Tests
{
    // The tutorial battle as a new player reaches it: login on the stand-in server, character creation, the lobby's
    // "enter the tutorial" box, then the battle that CtiGuideGameplay runs in-process (CtiAsyncClientLocal ->
    // CtiLocalNetworkPipe -> CtiDedicateServer).
    public class TutorialBattleTests
    {
        const int TutorialId = 900001;   // CtiGameplayFramework.EnterGuideGame

        static FightPlayerPM Fighter() { return Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightPlayerPM(); }
        static FightScenePM Scene() { return Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM(); }
        static CtiAbstractPlayer Host() { return Singleton<CtiPlayerManager>.instance.HostPlayer.playerEntity; }

        /// <summary>Boots the game, logs a new account in, creates its character and clicks the lobby's tutorial box.</summary>
        internal static GameManager EnterTutorial(GameServerHost server)
        {
            TestGame.Fresh();
            Singleton<LoginModel>.DestroyInstance();
            SettingManager.instance.SetEnum(ESettingType.GuideProgress, 0);
            GameManager manager = new GameObject("GameManager").AddComponent<GameManager>();
            TestGame.Frames(3);
            CheckPing.msFastUrl = server.LoginApi;
            LoginModel.instance.ServerUrl = CheckPing.msFastUrl;
            LoginModel.instance.Login("tutorial-" + Guid.NewGuid().ToString("N"));
            ItemDataManager.instance.Parse();
            Assert.True(GameServerTests.StepUntil(() => manager.stateMachine.currentState is CreateCharaState));

            CreateCharacterParam create = new CreateCharacterParam { Nickname = "Learner", Gender = GenderType.Boy, Nation = 35001, Phone = "test" };
            CtiLobbyClient.instance.Send(Packet.New((ushort)MessageId.CtLoCharecterCreateC, create), true, null);
            Assert.True(GameServerTests.StepUntil(() => manager.stateMachine.currentState is LobbyState));

            Transform box = null;
            Assert.True(GameServerTests.StepUntil(() => (box = UIWindowManager.instance.m_uiRoot.transform.Find("MessageBox")) != null && box.gameObject.activeSelf));
            PointerInput.Click(box.Find("ButtonGroup/0").gameObject);
            Assert.True(GameServerTests.StepUntil(() => manager.stateMachine.currentState is BattleState
                && MonoSingleton<BattleLoader>.instance.mbFinishLoad && CtiGameplayFramework.g_gameStage == CtiGameplayFramework.EGameStage.E_GAME_STAGE_BATTLE),
                manager.stateMachine.currentState + " loaded " + MonoSingleton<BattleLoader>.instance.mbFinishLoad + " " + CtiGameplayFramework.g_gameStage);
            TestGame.Frames(30);
            return manager;
        }

        static void Play(int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                TestGame.Frames(1);
                System.Threading.Thread.Sleep(5);   // the local client and server keep real time
            }
        }

        // One tutorial per process: a second entry stays in loading (see the report), so the steps share one battle.
        [Fact]
        public void Tutorial_HostSpawnsWithTheTutorialsHp_MovesOnTheJoystick_PicksAmmoIntoTheBackpack_AndQuitsToTheLobby()
        {
            using (GameServerHost server = GameServerTests.StartServer())
            {
                GameManager manager = EnterTutorial(server);
                TutorialInfo info = Singleton<StaticDataManager>.instance.getTutorialInfo(TutorialId);

                // spawn: the tutorial's HP, standing on the ground at the tutorial's spawn point
                Assert.Equal(info.PlayerInitialHP, Fighter().hp);
                Assert.Equal(info.PlayerInitialHP, Scene().remotePlayers[Fighter().uid].hp);
                Assert.Equal(info.PlayerSpawnPoint.Value.Y, Host().cachedTrans.position.y, 2);
                Assert.Equal(EPlayerState.E_PLAYER_ST_STAND, Host().playerState);

                // move: the joystick pushed forward moves the host along its view, on the ground
                Play(60);
                Vector3 start = Host().cachedTrans.position;
                EventManager.instance.BroadCast(EventID.Joystick_Move_DragUpdate, new JoystickContext { isValid = true, direction = Vector2.up, rate = 1f });
                Play(30);
                EventManager.instance.BroadCast(EventID.Joystick_Move_DragUpdate, new JoystickContext { isValid = false });
                Vector3 moved = Host().cachedTrans.position - start;
                Assert.True(moved.z > 1f, "moved " + moved);
                Assert.Equal(0f, moved.y, 2);

                // pick up: the tutorial's ammo goes into the backpack and off the ground
                int uid = 0;
                int count = 0;
                foreach (var item in Scene().spawnItems)
                {
                    if (item.Value.rid == 11004) { uid = item.Key; count = item.Value.count; }
                }
                Assert.NotEqual(0, uid);
                CtiCommoncmd.instance.PickUpItem(uid);
                Play(5);
                Assert.True(Fighter().backpack.items.ContainsKey(11004));
                Assert.Equal(count, Fighter().backpack.items[11004].count);
                Assert.False(Scene().spawnItems.ContainsKey(uid));

                // the settlement's quit: leaveFight is set in battle, the machine returns to the lobby and clears it
                EventManager.instance.BroadCast(EventID.Settlement_Quit);
                Assert.True(manager.leaveFight);
                TestGame.Frames(1);
                Assert.IsType<LobbyState>(manager.stateMachine.currentState);
                Assert.False(manager.leaveFight);
                CtiLobbyClient.instance.Close();
                TestGame.Frames(2);
            }
        }
    }
}
