using System;
using Chiji.cache.proxy_model;
using Chiji.Game;
using Chiji.Game.Player;
using Chiji.GameServer;
using Chiji.Gameplay;
using Chiji.Gameplay.Utilities;
using Chiji.Network;
using Chiji.resources;
using Io.Dranonix.ChijiProtocol.Pb;
using UnityEngine;
using Xunit;
using CC = io.dranonix.chiji_protocol.ChijiChannel;
using static Chiji.Tests.LobbyFlowTests;

namespace Chiji.Tests
{
    // Online battles as a player reaches them: the lobby's Solo match on the stand-in servers in this process, the
    // fight over the RakNet link, the loading screen, the plane, the settlement.
    public class BattleFlowTests
    {
        /// <summary>
        /// Looked up on every call, so each wait reads the fight model that is current at that
        /// moment.
        /// </summary>
        static FightScenePM Scene() { return Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM(); }
        static CtiAbstractPlayer Host() { return Singleton<CtiPlayerManager>.instance.HostPlayer.playerEntity; }

        // The game's start (GameManager) puts its RakNet wrapper in place; the fight server in this process, started
        // after it, shares that wrapper (boot first, then the servers).

        internal static GameManager BootForBattle()
        {
            // Written before Boot, so the game already sees this guide progress when it starts;
            // the Duo fixture of FightActionTests uses 2.
            SettingManager.instance.SetEnum(ESettingType.GuideProgress, 1);
            return Boot();
        }

        /// <summary>The Solo button of the lobby's mode panel; the match's countdown runs; the battle state loads.</summary>
        internal static GameManager StartSolo(GameManager manager)
        {
            Until(() => CtiLobbyClient.instance.ping < 200, "the lobby's ping measured");   // else a box asks first
            Click("LobbyPanelNews/Mode/ChiJiBtn");
            Click("LobbyPanelNews/Mode/SoloBtn");
            Until(() => manager.stateMachine.currentState is BattleState, "the battle state");
            return manager;
        }

        /// <summary>Out of the battle as the settlement's Return does, then logged out.</summary>
        internal static void LeaveBattle()
        {
            EventManager.instance.BroadCast(EventID.Settlement_Quit);
            TestGame.Frames(1);
            GameServerTests.LogOut();
        }

        static bool Started()
        {
            // Both are needed: the loader's finished flag and scene status 2 together mark the
            // fight as begun.
            return MonoSingleton<BattleLoader>.instance.mbFinishLoad && Scene().sceneStatus == 2;
        }

        // The loading screen counts the fight's players and those ready (the stand-in's count once this client has
        // loaded), shows 100 %, and hides when the fight starts, handing over to the battle's panel.
        [Fact]
        public void LoadingScreen_CountsPlayersReady_AndHandsOverToTheBattle()
        {
            GameManager manager = BootForBattle();
            using (GameServerHost server = GameServerTests.StartServer())
            {
                // A fresh account name on every run, so no character from an earlier run is found
                // at login.
                StartSolo(LogInToLobby(manager, server, "loading-" + Guid.NewGuid().ToString("N"), "Lou"));
                Until(() => Shown("LoadingPanel"), "the loading screen");
                // In Solo with this client alone, the fight's player count and its ready count
                // both end at 1.
                Until(() => Text("LoadingPanel/MaxCountText") == "1", "the players");
                Until(() => Text("LoadingPanel/CurCountText") == "1", "the players ready");
                // The expected text comes from the game's own percentage formatting of 1f, not
                // from a literal.
                Assert.Equal(NumericStringManager.instance.GetPercentage(1f), Text("LoadingPanel/PercentText"));
                Until(() => !Shown("LoadingPanel") && Shown("BattleMainPanel"), "the battle's panel");
                Assert.True(Started());
                LeaveBattle();
            }
        }
    
        // In the plane (the player is not in the world yet) the jump button drops the player from the plane's
        // height; the parachute brings the player down to stand on the fight map's ground.
        [Fact]
        public void Parachute_JumpFromThePlane_AndLand()
        {
            GameManager manager = BootForBattle();
            using (GameServerHost server = GameServerTests.StartServer())
            {
                StartSolo(LogInToLobby(manager, server, "jump-" + Guid.NewGuid().ToString("N"), "Jay"));
                Until(Started, "the fight");
                Assert.False(Scene().isHostPlayerSpawned);
                Until(() => Shown("BattleMainPanel/AirRoot/ParrachuteBtn/Btn"), "the jump button");
                // The wait is measured in real time rather than frames: 1200 ms clears the
                // one-second limit with some margin.
                System.Diagnostics.Stopwatch flown = System.Diagnostics.Stopwatch.StartNew();
                while (flown.ElapsedMilliseconds < 1200) Run(1);   // the jump command goes at most once a second
                Click("BattleMainPanel/AirRoot/ParrachuteBtn/Btn");
                Until(() => Scene().isHostPlayerSpawned, "out of the plane");
                Until(() => Host().playerState == EPlayerState.E_PLAYER_ST_PARACHUTING || Host().playerState == EPlayerState.E_PLAYER_ST_FALLING, "falling");
                float jumpedAt = Host().cachedTrans.position.y;
                System.Diagnostics.Stopwatch fall = System.Diagnostics.Stopwatch.StartNew();
                while (Host().playerState != EPlayerState.E_PLAYER_ST_STAND && fall.Elapsed.TotalSeconds < 60) TestGame.Frames(30);
                Assert.True(EPlayerState.E_PLAYER_ST_STAND == Host().playerState, "landed? " + Host().playerState + " after " + fall.Elapsed);
                // The landing must sit more than 100 units below the jump height, which rules out
                // stepping off at ground level.
                Assert.True(jumpedAt - Host().cachedTrans.position.y > 100f, "from " + jumpedAt + " to " + Host().cachedTrans.position.y + " in " + fall.Elapsed);
                LeaveBattle();
            }
        }

        // A Solo fight of two; the other player leaves once this one has loaded, which ends the fight: the
        // settlement shows rank 1 of 2, no kills and the fight's silver; Return brings the lobby with that silver credited.
        [Fact]
        public void Settlement_ShowsRankKillsAndReward_AndReturnBringsTheLobbyWithTheCashCredited()
        {
            GameManager manager = BootForBattle();
            using (GameServerHost server = GameServerTests.StartServer())
            using (OtherAccount oda = new OtherAccount(server, "Oda"))
            {
                LogInToLobby(manager, server, "settle-" + Guid.NewGuid().ToString("N"), "Sol");
                // The silver held before the fight is the base that the credited reward is checked
                // against.
                int silver = Player().cash2;
                // Sent before StartSolo, so the other account is already asking for a Solo fight
                // when this client's request arrives, and the loading screen counts 2.
                oda.Send(CC.E_I_WANT_FIGHT, new IWantFightParam { Mode = FightMode.Solo, ZoneUId = 10 });
                StartSolo(manager);
                // The other account leaves only after this client has loaded and while it has not,
                // so the fight ends by that leave.
                Until(() => Text("LoadingPanel/MaxCountText") == "2" && Text("LoadingPanel/CurCountText") == "1", "loaded, the other not");
                oda.Send(CC.E_LEAVE_FIGHT, null);

                Until(() => Shown("SettlementPanel/ReturnBtn"), "the settlement");
                FightResultDTO result = Scene().result;
                Assert.Equal(1, result.Rank);
                Assert.Equal(0, result.KillCount);
                Assert.True(result.Cash2 > 0);
                Assert.Equal("1", Text("SettlementPanel/CurRankText"));
                Assert.Equal("2", Text("SettlementPanel/MaxRankText"));
                Assert.Equal("0", Text("SettlementPanel/KillNumText"));
                Assert.Contains(result.Cash2.ToString(), Text("SettlementPanel/SilverCountText"));

                Click("SettlementPanel/ReturnBtn");
                Until(() => manager.stateMachine.currentState is LobbyState && Shown("LobbyTopPanelNew/MoneyContain"), "the lobby");
                // This is a wait rather than an assert, because the lobby can show before the
                // credited silver reaches the player.
                Until(() => Player().cash2 == silver + result.Cash2, "the silver credited");
                Assert.Equal((silver + result.Cash2).ToString(), Text("LobbyTopPanelNew/MoneyContain/Money1Text"));
                GameServerTests.LogOut();
            }
        }
}
}
