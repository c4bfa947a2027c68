using System;
using System.Collections.Generic;
using System.Linq;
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

        internal static FightPlayerPM Fighter() { return Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightPlayerPM(); }
        static FightScenePM Scene() { return Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM(); }
        internal static CtiAbstractPlayer Host() { return Singleton<CtiPlayerManager>.instance.HostPlayer.playerEntity; }

        /// <summary>Boots the game, logs a new account in, creates its character and clicks the lobby's tutorial box.</summary>
        internal static GameManager EnterTutorial(GameServerHost server)
        {
            TestGame.Fresh();
            Singleton<LoginModel>.DestroyInstance();
            // Guide progress 0 makes the lobby offer the tutorial box that is clicked below.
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
            // The box is kept by the lambda, and the step waits until it is both found and shown.
            Assert.True(GameServerTests.StepUntil(() => (box = UIWindowManager.instance.m_uiRoot.transform.Find("MessageBox")) != null && box.gameObject.activeSelf));
            PointerInput.Click(box.Find("ButtonGroup/0").gameObject);
            // The last argument is the failure message: the state, the load flag and the stage.
            Assert.True(GameServerTests.StepUntil(() => manager.stateMachine.currentState is BattleState
                && MonoSingleton<BattleLoader>.instance.mbFinishLoad && CtiGameplayFramework.g_gameStage == CtiGameplayFramework.EGameStage.E_GAME_STAGE_BATTLE),
                manager.stateMachine.currentState + " loaded " + MonoSingleton<BattleLoader>.instance.mbFinishLoad + " " + CtiGameplayFramework.g_gameStage);
            TestGame.Frames(30);
            return manager;
        }

        /// <summary>Leaves the battle the way the settlement's quit button does (back to the lobby, where the battle
        /// state's exit releases the local game), then logs out: the next test can enter the tutorial again.</summary>
        internal static void LeaveTutorial()
        {
            EventManager.instance.BroadCast(EventID.Settlement_Quit);
            TestGame.Frames(1);
            CtiLobbyClient.instance.Close();
            TestGame.Frames(2);
        }

        /// <summary>A tutorial battle on a stand-in server for one test; disposing leaves it.</summary>
        internal sealed class Tutorial : IDisposable
        {
            /// <summary>
            /// Started before the constructor body. If entering fails the server is disposed here,
            /// because a using block never gets an object whose constructor threw.
            /// </summary>
            readonly GameServerHost server = GameServerTests.StartServer();
            public Tutorial()
            {
                try { EnterTutorial(server); }
                catch { server.Dispose(); throw; }
            }
            public void Dispose()
            {
                LeaveTutorial();
                server.Dispose();
            }
        }

        internal static void Play(int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                TestGame.Frames(1);
                // Each frame lets some real time pass, so the local client's and server's clocks
                // move along with it.
                System.Threading.Thread.Sleep(5);   // the local client and server keep real time
            }
        }

        static RemoteFightPlayerPM Remote(int uid)
        {
            RemoteFightPlayerPM pm;
            // Null once the uid has left the scene, as a dead bot may.
            return Scene().remotePlayers.TryGetValue(uid, out pm) ? pm : null;
        }

        /// <summary>Picks up the first item of this kind lying in the tutorial.</summary>
        internal static void PickUp(int rid)
        {
            foreach (var item in Scene().spawnItems)
            {
                if (item.Value.rid == rid)
                {
                    CtiCommoncmd.instance.PickUpItem(item.Key);
                    Play(5);
                    return;
                }
            }
            // Fails the test when nothing of this kind lies in the scene.
            Assert.Fail("no item " + rid);
        }

        /// <summary>Steps the tutorial's guide on until it has spawned its two target bots: the first in front of the
        /// host, the second further off to the side (their uids go on from game to game).</summary>
        static int[] SpawnBots()
        {
            List<int> bots = new List<int>();
            Func<bool> spawned = () =>
            {
                // Rebuilt on each poll, and sorted so the lower uid, the earlier spawn, comes
                // first.
                bots.Clear();
                foreach (int uid in Scene().remotePlayers.Keys)
                {
                    if (uid != Fighter().uid && Singleton<CtiPlayerManager>.instance.GetPlayer(uid) != null) bots.Add(uid);
                }
                bots.Sort();
                return bots.Count == 2;
            };
            // At most twelve guide steps of 5 frames each. StepUntil then waits on its own.
            for (int i = 0; i < 12 && !spawned(); i++)
            {
                EventManager.instance.BroadCast(EventID.GuideToNext);
                Play(5);
            }
            Assert.True(GameServerTests.StepUntil(spawned));
            return bots.ToArray();
        }

        /// <summary>Turns the view (the camera joystick's input) until the crosshair is on the bot's body.</summary>
        static void AimAt(int uid)
        {
            BattleCamera camera = Singleton<CameraSystem>.instance.battleCamera;
            // Aimed 1.2 m above the bot's feet, at its body.
            Vector3 body = Singleton<CtiPlayerManager>.instance.GetPlayer(uid).playerEntity.cachedTrans.position + new Vector3(0f, 1.2f, 0f);
            // Three passes, because the ray's origin moves as the view turns.
            for (int i = 0; i < 3; i++)
            {
                Ray ray = CameraUtility.GetRay(Host().playerController.cameraAttachRoot, camera.transform.rotation, Host().entityHandler.CameraStateType, ECameraCalcType.Accurate);
                Vector3 want = Quaternion.LookRotation(body - ray.origin).eulerAngles;
                // DeltaAngle gives the shortest signed turn, -180 to 180, so the view never swings
                // the long way round.
                camera.InputCamera(Mathf.DeltaAngle(camera.EulerAngles.y, want.y) / camera.sensitivity, Mathf.DeltaAngle(camera.EulerAngles.x, want.x) / camera.sensitivity);
                Play(2);
            }
        }

        /// <summary>Holds the move joystick in a direction until the condition holds.</summary>
        internal static void Walk(Vector2 direction, Func<bool> until)
        {
            EventManager.instance.BroadCast(EventID.Joystick_Move_DragUpdate, new JoystickContext { isValid = true, direction = direction, rate = 1f });
            // The stick is released before the check, so a failed walk does not keep the host
            // moving.
            bool reached = GameServerTests.StepUntil(until);
            EventManager.instance.BroadCast(EventID.Joystick_Move_DragUpdate, new JoystickContext { isValid = false });
            Assert.True(reached, "host at " + Host().cachedTrans.position);
        }

        static void FireButton(EInputState state)
        {
            // Only an Up counts as valid input, which is what fires or throws.
            EventManager.instance.BroadCast(EventID.Joystick_Shoot_StateChanged, new JoystickContext { state = state, isValid = state == EInputState.Up });
        }

        /// <summary>Holds the fire button with the grenade out, lifts or lowers the view until the throw path's end mark
        /// is where it should be (over: how much too far it lies), then lets go; returns where the mark was.</summary>
        static Vector3 ThrowGrenade(Func<Vector3, float> over)
        {
            BattleCamera camera = Singleton<CameraSystem>.instance.battleCamera;
            FireButton(EInputState.Down);
            Play(1);
            GameObject mark = GameObject.Find("GrenedePath(Clone)").GetComponent<GameObjectInventory>().Get(1);
            for (int i = 0; i < 8; i++)
            {
                // Each pass turns by 0.7 of the error, eight times, so the mark closes in without
                // swinging past.
                camera.InputCamera(0f, over(mark.transform.position) * 0.7f / camera.sensitivity);
                // The Down is sent again on each pass, so the throw stays held.
                FireButton(EInputState.Down);
                Play(1);
            }
            FireButton(EInputState.Up);
            return mark.transform.position;
        }

        [Fact]
        public void Tutorial_HostSpawnsWithTheTutorialsHp_StandingOnTheGround()
        {
            using (new Tutorial())
            {
                TutorialInfo info = Singleton<StaticDataManager>.instance.getTutorialInfo(TutorialId);

                Assert.Equal(info.PlayerInitialHP, Fighter().hp);
                Assert.Equal(info.PlayerInitialHP, Scene().remotePlayers[Fighter().uid].hp);
                Assert.Equal(info.PlayerSpawnPoint.Value.Y, Host().cachedTrans.position.y, 2);
                Assert.Equal(EPlayerState.E_PLAYER_ST_STAND, Host().playerState);
            }
        }

        [Fact]
        public void Tutorial_JoystickForward_MovesTheHostAlongItsViewOnTheGround()
        {
            using (new Tutorial())
            {
                // The host settles for 60 frames before the start point is taken.
                Play(60);
                Vector3 start = Host().cachedTrans.position;

                EventManager.instance.BroadCast(EventID.Joystick_Move_DragUpdate, new JoystickContext { isValid = true, direction = Vector2.up, rate = 1f });
                Play(30);
                EventManager.instance.BroadCast(EventID.Joystick_Move_DragUpdate, new JoystickContext { isValid = false });

                Vector3 moved = Host().cachedTrans.position - start;
                Assert.True(moved.z > 1f, "moved " + moved);
                Assert.Equal(0f, moved.y, 2);
            }
        }

        [Fact]
        public void Tutorial_PickingUpAmmo_PutsItInTheBackpack_AndTakesItOffTheGround_DroppingItPutsItBack()
        {
            using (new Tutorial())
            {
                int uid = 0;
                int count = 0;
                foreach (var item in Scene().spawnItems)
                {
                    // If several ammo piles lie around, the last one enumerated is used.
                    if (item.Value.rid == 11004) { uid = item.Key; count = item.Value.count; }
                }
                Assert.NotEqual(0, uid);

                CtiCommoncmd.instance.PickUpItem(uid);
                Play(5);

                Assert.True(Fighter().backpack.items.ContainsKey(11004));
                Assert.Equal(count, Fighter().backpack.items[11004].count);
                Assert.False(Scene().spawnItems.ContainsKey(uid));

                // dropped twice in part, then the rest: each drop lies on the ground on its own, the last empties the backpack
                CtiCommoncmd.instance.DropItem(11004, 10);
                CtiCommoncmd.instance.DropItem(11004, 10);
                Play(5);
                Assert.Equal(count - 20, Fighter().backpack.items[11004].count);
                // Two separate ground items of 10 each: the drops are not merged.
                Assert.Equal(2, Scene().spawnItems.Values.Count(item => item.rid == 11004 && item.count == 10));
                CtiCommoncmd.instance.DropItem(11004, count - 20);
                Play(5);
                Assert.False(Fighter().backpack.items.ContainsKey(11004));
            }
        }

        // The fire button with the tutorial's rifle: the targets on the crosshair's ray ride on the shot command to the
        // local server, which takes the rifle's damage off the bot that was aimed at, and off no one else.
        [Fact]
        public void Tutorial_ShotAtABot_LowersThatBotsHpByTheRiflesDamage()
        {
            using (new Tutorial())
            {
                // The rifle and its ammo are taken before the bots spawn.
                PickUp(13001);
                PickUp(11004);
                int[] bots = SpawnBots();
                int full = Remote(bots[0]).hp;
                AimAt(bots[0]);

                FireButton(EInputState.Down);
                bool hit = GameServerTests.StepUntil(() => Remote(bots[0]).hp < full);
                FireButton(EInputState.Up);
                Play(5);

                Assert.True(hit, "bot hp " + Remote(bots[0]).hp);
                int damage = Singleton<StaticDataManager>.instance.GetFirearms(13001).Damage;
                // Several shots may land before release, so the loss must be a whole number of
                // hits: 3 hits of 49 is 147.
                Assert.Equal(0, (full - Remote(bots[0]).hp) % damage);
                // The second bot was never aimed at and keeps its full hp.
                Assert.Equal(full, Remote(bots[1]).hp);
            }
        }

        // A frag grenade thrown at the first bot from out of its range: it flies the arc the throw path shows and comes
        // to rest on the ground where it ends (the path's mark is where its 0.3 m ball first touches, a little short),
        // beside the bot; nothing happens until its life time is over, then the bot is hurt (here killed: the inner radius takes the full damage) while the host and the far bot are not.
        [Fact]
        public void Tutorial_Grenade_LandsWhereItsArcEnds_ExplodesAfterItsLifeTime_AndDamagesInRangeOnly()
        {
            using (new Tutorial())
            {
                PickUp(19001);
                int[] bots = SpawnBots();
                int hostHp = Remote(Fighter().uid).hp;   // the scene's, which the grenade takes; the guide bot's shots (step 13 on) take Fighter().hp
                int nearHp = Remote(bots[0]).hp;
                int farHp = Remote(bots[1]).hp;
                Vector3 near = Singleton<CtiPlayerManager>.instance.GetPlayer(bots[0]).playerEntity.cachedTrans.position;
                float radius = Singleton<StaticDataManager>.instance.GetGrenade(19001).ExplodeRadius;
                InputHandler.instance.ChangeWeapon(4);
                // The throw only starts once slot 4 is the one in hand.
                Assert.True(GameServerTests.StepUntil(() => Host().WeaponModule.GetCurrentWeaponSlotIndex() == 4));

                // up to just out of its range, then lift or lower the view until the throw path's end mark is
                // on the ground 1.5 m short of the bot
                AimAt(bots[0]);
                // The host walks until he is within the blast radius plus 4 m of the bot.
                Walk(Vector2.up, () => Vector3.Distance(Host().cachedTrans.position, near) < radius + 4f);
                AimAt(bots[0]);
                // Zero when the mark lies 1.5 m nearer than the bot: with the bot 10 m away, a
                // mark at 8.5 m.
                Vector3 shown = ThrowGrenade(mark => Vector3.Distance(mark, Host().cachedTrans.position) - Vector3.Distance(near, Host().cachedTrans.position) + 1.5f);
                System.Diagnostics.Stopwatch thrown = System.Diagnostics.Stopwatch.StartNew();
                Play(45);
                // The thrown grenade is the only non-kinematic body in the scene.
                Rigidbody grenade = Array.Find(UnityEngine.Object.FindObjectsOfType<Rigidbody>(), b => !b.isKinematic);
                Assert.True(Vector3.Distance(grenade.position, shown) < 2.5f, "at " + grenade.position + ", the mark at " + shown);
                Assert.Equal(near.y, grenade.position.y, 1);
                Assert.Single(Scene().throwGrenades);
                // No one is hurt while the grenade lies waiting.
                Assert.Equal(nearHp, Remote(bots[0]).hp);
                Assert.True(GameServerTests.StepUntil(() => Remote(bots[0]) == null || Remote(bots[0]).playerState == (int)PMState.DEAD));

                float lifeTime = Singleton<StaticDataManager>.instance.GetGrenade(19001).LifeTime;
                // Real time is measured because the local server keeps real time. 50 ms of slack
                // is allowed.
                Assert.True(thrown.ElapsedMilliseconds >= lifeTime * 1000f - 50f, "exploded after " + thrown.ElapsedMilliseconds + " ms");
                Assert.Equal(hostHp, Remote(Fighter().uid).hp);
                Assert.Equal(farHp, Remote(bots[1]).hp);
            }
        }

        // A frag grenade thrown 5.5 m ahead of the host: its outer ring takes its share of the damage off the host, once.
        [Fact]
        public void Tutorial_AGrenadeBesideTheHost_HurtsHimOnce()
        {
            using (new Tutorial())
            {
                PickUp(19001);
                int hostHp = Remote(Fighter().uid).hp;
                InputHandler.instance.ChangeWeapon(4);
                Assert.True(GameServerTests.StepUntil(() => Host().WeaponModule.GetCurrentWeaponSlotIndex() == 4));
                // Zero when the mark lies 5.5 m from the host.
                ThrowGrenade(mark => Vector3.Distance(mark, Host().cachedTrans.position) - 5.5f);
                Play(45);
                Rigidbody grenade = Array.Find(UnityEngine.Object.FindObjectsOfType<Rigidbody>(), b => !b.isKinematic);
                float distance = Vector3.Distance(Host().playerController.footPosition, grenade.position);
                io.dranonix.chiji.fbs.Grenade config = Singleton<StaticDataManager>.instance.GetGrenade(19001);
                // The host must stand past the inner radius and inside the blast, where damage
                // falls off.
                Assert.InRange(distance, config.InnerDamageRadius + 1f, config.ExplodeRadius - 0.5f);
                // For example, with Damage 100, inner 2, radius 8, MaxDecayRatio 0.5 and distance
                // 5: 1 - 3/6 × 0.5 = 0.75, so 75.
                int damage = Mathf.RoundToInt(config.Damage * (1f - (distance - config.InnerDamageRadius) / (config.ExplodeRadius - config.InnerDamageRadius) * config.MaxDecayRatio));

                Assert.True(GameServerTests.StepUntil(() => Remote(Fighter().uid).hp < hostHp));
                Play(5);
                // A 2 hp margin covers the grenade shifting. A second hit would fall outside it.
                Assert.InRange(Remote(Fighter().uid).hp, hostHp - damage - 2, hostHp - damage + 2);
            }
        }
    }
}
