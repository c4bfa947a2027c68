using System;
using Chiji.cache.proxy_model;
using Chiji.Game;
using Chiji.Game.Data;
using Chiji.Game.Player;
using Chiji.Gameplay;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.GameServer;
using Chiji.Network;
using Chiji.resources;
using Io.Dranonix.ChijiProtocol.Pb;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Chiji.Tests
{
    // The fight map's parts in an online fight on the stand-in server, reached as a new player reaches them: login,
    // character creation, the lobby's solo match, then the battle on the chiji_town map.
    public class FightMapTests
    {
        /// <summary>
        /// Looked up on every call rather than kept, and the load wait's message allows Scene() to
        /// be null before the fight's model exists.
        /// </summary>
        static FightPlayerPM Fighter() { return Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightPlayerPM(); }
        static FightScenePM Scene() { return Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM(); }

        static GameObject Widget(string path)
        {
            // Transform.Find gives null for a wrong path, so a missing widget fails here with a
            // NullReferenceException rather than an assertion message.
            return UIWindowManager.instance.m_uiRoot.transform.Find(path).gameObject;
        }

        /// <summary>Boots the game (whose GameManager sets the RakNet link that the fight server then shares), starts the
        /// stand-in servers, logs a new account in, creates its character and clicks the
        /// lobby's solo match (the tutorial skipped): the fight starts with the host in the plane.</summary>
        static GameServerHost EnterFight()
        {
            TestGame.Fresh();
            // Dropped so the login below does not run on a LoginModel that an earlier test left
            // behind.
            Singleton<LoginModel>.DestroyInstance();
            SettingManager.instance.SetEnum(ESettingType.GuideProgress, 1);   // the tutorial was skipped
            GameManager manager = new GameObject("GameManager").AddComponent<GameManager>();
            // A few frames let the new GameManager start and enter its first state before the
            // servers exist.
            TestGame.Frames(3);
            // Started after the GameManager has run, because the fight server shares the RakNet
            // link that the GameManager sets.
            GameServerHost server = GameServerTests.StartServer();
            // The login goes to this process's login API whatever the ping would pick, and
            // ServerUrl is copied from it.
            CheckPing.msFastUrl = server.LoginApi;
            LoginModel.instance.ServerUrl = CheckPing.msFastUrl;
            // A new key on every run makes a new account, so the wait below can count on
            // CreateCharaState. The "N" format gives 32 hex digits with no hyphens.
            LoginModel.instance.Login("fight-" + Guid.NewGuid().ToString("N"));
            ItemDataManager.instance.Parse();
            // StepUntil returns false after 15 s instead of hanging, so each wait fails as an
            // assertion.
            Assert.True(GameServerTests.StepUntil(() => manager.stateMachine.currentState is CreateCharaState));
            CreateCharacterParam create = new CreateCharacterParam { Nickname = "Walker", Gender = GenderType.Boy, Nation = 35001, Phone = "test" };
            // The creation request goes straight onto the lobby socket with the message id
            // CreateCharaPanel sends.
            CtiLobbyClient.instance.Send(Packet.New((ushort)io.dranonix.chiji.fbs.MessageId.CtLoCharecterCreateC, create), true, null);
            Assert.True(GameServerTests.StepUntil(() => manager.stateMachine.currentState is LobbyState));

            Assert.True(GameServerTests.StepUntil(() => CtiLobbyClient.instance.ping < 200));   // else the match asks first
            Assert.True(PointerInput.Click(Widget("LobbyPanelNews/Mode/ChiJiBtn")));
            Assert.True(PointerInput.Click(Widget("LobbyPanelNews/Mode/SoloBtn")));
            // Two waits: the state comes first, and the full load follows many frames later.
            Assert.True(GameServerTests.StepUntil(() => manager.stateMachine.currentState is BattleState));
            // The fight counts as entered only when all four hold: still in BattleState, the
            // loader finished, sceneStatus 2 and the plane present. The message reports -1 as the
            // status while there is no scene model.
            Assert.True(GameServerTests.StepUntil(() => manager.stateMachine.currentState is BattleState
                && MonoSingleton<BattleLoader>.instance.mbFinishLoad && Scene().sceneStatus == 2 && CtiGameplayFramework.instance.m_airplane != null),
                manager.stateMachine.currentState + " loaded " + MonoSingleton<BattleLoader>.instance.mbFinishLoad + " scene " + (Scene() == null ? -1 : Scene().sceneStatus));
            TestGame.Frames(10);
            return server;
        }

        /// <summary>The parachute button's command, pressed until the host is out of the plane (it takes one a second).</summary>
        static bool Jump()
        {
            // The command is sent on every step because only one press a second is taken; the loop
            // ends once the host has spawned, or gives up after 15 s.
            return GameServerTests.StepUntil(() =>
            {
                CtiCommoncmd.instance.Parachute((int)ParachutePacket.EParachuteStatus.OPEN, false);
                return Scene().isHostPlayerSpawned;
            });
        }

        /// <summary>Leaves the way the settlement's quit button does (the battle state's exit closes the fight link), then
        /// logs out.</summary>
        static void LeaveFight()
        {
            TutorialBattleTests.LeaveTutorial();
        }

        // The fight map's door beside the first recommended spot, toggled with the Door button: the server opens
        // it for everyone (FightScenePM.doors), the door's leaf becomes passable, and a second press closes it.
        [Fact]
        public void DoorButton_BesideADoor_OpensItThroughTheServer_AndClosesItAgain()
        {
            using (GameServerHost server = EnterFight())
            {
                // Checked before the jump: the door starts closed (0), and its leaf's collider is
                // solid.
                Assert.Equal(0, Scene().doors[1]);
                BoxCollider leaf = GameObject.Find("Door_1").transform.Find("Leaf").GetComponent<BoxCollider>();
                Assert.False(leaf.isTrigger);

                Assert.True(Jump());
                Transform host = Singleton<CtiPlayerManager>.instance.HostPlayer.playerEntity.cachedTrans;
                // Moved only after Jump has spawned the host. The offset is taken from the leaf
                // itself.
                host.position = leaf.transform.position + new Vector3(-1.5f, -1.1f, 0f);
                Assert.True(GameServerTests.StepUntil(() => host.GetComponent<CtiColliderCollector>().doorList.Count > 0));   // its look-around (every half second) has found the door

                PointerInput.Click(Widget("BattleMainPanel/BattleRoot/DoorBtn"));
                Assert.True(GameServerTests.StepUntil(() => Scene().doors[1] != 0));
                Assert.True(leaf.isTrigger);

                // At about 33 frames a second (the notice test counts 330 frames as 10 s), 40
                // frames are a little over that one second.
                TestGame.Frames(40);   // the button takes one press a second
                PointerInput.Click(Widget("BattleMainPanel/BattleRoot/DoorBtn"));
                Assert.True(GameServerTests.StepUntil(() => Scene().doors[1] == 0));
                // The server's state is checked before the collider, because the collider follows
                // the server's answer.
                Assert.False(leaf.isTrigger);
                LeaveFight();
            }
        }

        // The plane's path across the map puts a recommended spot (RecommendSpotList) within the auto-parachute's
        // rules: the big map's recommended mark is on it, the recommend button turns auto-parachute on with the jump
        // point on the plane's line, and the big button on the HUD cancels it once the big map is closed.
        [Fact]
        public void AutoParachute_RecommendsASpotOfTheList_AndIsCancelled()
        {
            using (GameServerHost server = EnterFight())
            {
                BigMap map = Widget("BattleMainPanel/BigMap").GetComponent<BigMap>();
                RectTransform mark = Widget("BattleMainPanel/BigMap/AirLine/Recommand").GetComponent<RectTransform>();
                bool onSpot = false;
                foreach (io.dranonix.chiji.fbs.RecommendSpot spot in StaticDataManager.instance._recommendSpotList)
                {
                    // Map coordinates are shifted to the map's centre, then scaled to the canvas.
                    // For example, with a land of 1000 by 1000, a spot at (700, 300) is offset by
                    // (200, -200) before scaling.
                    Vector2 ui = (new Vector2(spot.X, spot.Y) - GlobalDefine.SceneLandSize * 0.5f) * map.scale2Canvas;
                    // Any spot of the list passes, within 0.01 canvas units.
                    onSpot |= ((Vector2)mark.localPosition - ui).magnitude < 0.01f;
                }
                Assert.True(onSpot, "recommended mark at " + mark.localPosition);

                PointerInput.Click(Widget("BattleMainPanel/BigMap/AutoParachutePanel/Item_recommend/Btn"));
                TestGame.Frames(2);
                Assert.True(Widget("BattleMainPanel/BigMap/AirLine/JumpPos").activeSelf);
                // Only the text ids are compared, not the localized strings: 16099 with
                // auto-parachute on, 16101 once cancelled.
                Assert.Equal(16099, Widget("BattleMainPanel/AutoParachuteTexts/OpenAutoParaBtn/Text").GetComponent<LocalizationText>().Id);
                PointerInput.Click(Widget("BattleMainPanel/BigMap/ReturnBtn"));
                TestGame.Frames(2);
                Assert.False(map.gameObject.activeSelf);
                // The HUD button can be pressed only after the big map is closed, so it must be
                // active in the hierarchy first.
                Assert.True(Widget("BattleMainPanel/AutoParachuteTexts/OpenAutoParaBtn").activeInHierarchy);

                PointerInput.Click(Widget("BattleMainPanel/AutoParachuteTexts/OpenAutoParaBtn"));
                TestGame.Frames(2);
                Assert.False(Widget("BattleMainPanel/BigMap/AirLine/JumpPos").activeSelf);
                Assert.Equal(16101, Widget("BattleMainPanel/AutoParachuteTexts/OpenAutoParaBtn/Text").GetComponent<LocalizationText>().Id);
                LeaveFight();
            }
        }

        // The safe zone's first step from FightConfig (the HUD's zone timer counts down), the air drop's crate
        // with its items and its map mark, and poison damage to a player who jumps outside the poison circle.
        [Fact]
        public void SafeZone_CountsDown_DropsACrate_AndPoisonsAPlayerOutside()
        {
            using (GameServerHost server = EnterFight())
            {
                Assert.True(GameServerTests.StepUntil(() => Scene().safeZoneStep.SafeZoneStep == 1));
                Text timer = Widget("BattleMainPanel/MiniMap/SafetyInfoRoot/TimeText").GetComponent<Text>();
                string first = timer.text;
                // The timer reads minutes and seconds, and the first step shows a minute count of
                // 01.
                Assert.StartsWith("01:", first);
                Assert.True(GameServerTests.StepUntil(() => timer.text != first));

                // The crate's uid is the key in spawnParcels and also the item entity's id.
                int crate = Scene().airDropEvent.ParcelUId;
                Assert.True(Scene().spawnParcels[crate].items.Count > 0);
                Assert.NotNull(ItemDataManager.instance.GetItemEntity(crate));
                // The crate's mark is an active "0(Clone)" child under the minimap's "10" node.
                Assert.Contains(Widget("BattleMainPanel/MiniMap/10").GetComponentsInChildren<Transform>(), t => t.name.StartsWith("0(Clone)") && t.gameObject.activeSelf);

                // The hp is read before the jump, so the wait below sees any loss after it.
                int hp = Fighter().hp;
                Assert.True(Jump());
                // 50 units past the first zone's poison radius, along x from the poison centre.
                // With a radius of 300 the host stands 350 east of the centre; the centre's Y goes
                // into the world's z.
                float outside = StaticDataManager.instance.GetFightSceneConfig().SafeZone(0).Value.PoisonRadius + 50f;
                Singleton<CtiPlayerManager>.instance.HostPlayer.playerEntity.entityActivity.SetEntityPosition(
                    new Vector3(Scene().safeZoneStep.PoisonZoneCenterX + outside, 0f, Scene().safeZoneStep.PoisonZoneCenterY));
                Assert.True(GameServerTests.StepUntil(() => Fighter().hp < hp));
                LeaveFight();
            }
        }
    }
}
