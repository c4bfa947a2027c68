using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Chiji.cache.proxy_model;
using Chiji.Game;
using Chiji.Game.Data;
using Chiji.Game.Entity;
using Chiji.Game.Player;
using Chiji.GameServer;
using Chiji.Gameplay;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Network;
using Chiji.resources;
using Chiji.Util;
using Google.FlatBuffers;
using io.dranonix.chiji.fbs;
using io.dranonix.chiji_protocol;
using Io.Dranonix.ChijiProtocol.Pb;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Chiji.Tests
{
    // A Titan match as a player plays it from the lobby's Titan button against the stand-in fight server: the
    // match loads with a gun in hand, the Titan energy fills, the Titan comes, its guns switch, fire and reload, the
    // scoreboard and the notices show; the other team's player (the fight server's own state, whose doings go through
    // its own methods) hits the host on foot and his Titan with the gatling, destroys the Titan with his cannon (its
    // energy fills again from 0) and reloads his own gun on foot, and when the fight's time is up the Titan settlement,
    // lost on the scores, leads back to the lobby.
    public class TitanTests
    {
        static FightScenePM Scene() { return Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM(); }
        static Transform Ui(string path) { return UIWindowManager.instance.m_uiRoot.transform.Find(path); }

        /// <summary>The server's tables with a short match wait, a quick energy and a short fight.</summary>
        static string ShortTables()
        {
            // Starts from the tables shipped with the tests. Only these three values change: a 1 s
            // match wait, 100 energy a second and a 14 s fight.
            ServerTables tables = ServerTables.Load(Path.Combine(AppContext.BaseDirectory, "ServerTables.json"));
            tables.fight.matchWaitSeconds = 1;
            tables.titan.energyPerSecond = 100;
            tables.titan.fightSeconds = 14;
            // Each run writes its own file, so runs never share one.
            string path = Path.Combine(Path.GetTempPath(), "chiji-titan-tables-" + Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(path, JsonSerializer.Serialize(tables, new JsonSerializerOptions { IncludeFields = true }));
            return path;
        }

        [Fact]
        public void TitanMatch_SummonsTheTitan_SwitchesAndReloadsItsGuns_AndItsSettlementReturnsToTheLobby()
        {
            // the game first: it puts in the RakNet link that the fight server then shares
            TestGame.Fresh();
            SettingManager.instance.SetEnum(ESettingType.GuideProgress, 2);
            GameManager manager = new GameObject("GameManager").AddComponent<GameManager>();
            TestGame.Frames(3);
            string tables = ShortTables();
            using (GameServerHost server = GameServerHost.Start(GameServerHost.DefaultDataFolder, tables, true))
            {
                // The file is removed right after Start, so the server must have read it by then.
                File.Delete(tables);
                CheckPing.msFastUrl = server.LoginApi;
                LoginModel.instance.ServerUrl = CheckPing.msFastUrl;
                LoginModel.instance.Login("titan-" + Guid.NewGuid().ToString("N"));
                Assert.True(GameServerTests.StepUntil(() => manager.stateMachine.currentState is CreateCharaState));
                CreateCharacterParam create = new CreateCharacterParam { Nickname = "Pilot", Gender = GenderType.Boy, Nation = 35001, Phone = "test" };
                CtiLobbyClient.instance.Send(Packet.New((ushort)MessageId.CtLoCharecterCreateC, create), true, null);
                Assert.True(GameServerTests.StepUntil(() => manager.stateMachine.currentState is LobbyState && Ui("LobbyPanelNews/Mode/TitanBtn") != null));
                Assert.True(GameServerTests.StepUntil(() => CtiLobbyClient.instance.ping < 200));   // no "network delay is high" box

                // the lobby's Titan button: the match loads
                Assert.True(PointerInput.Click(Ui("LobbyPanelNews/Mode/TitanBtn").gameObject));
                // Waits until the lobby has sent the player to a fight with a positive id.
                Assert.True(GameServerTests.StepUntil(() => GameServerTests.Player().redirectFightServer != null && GameServerTests.Player().redirectFightServer.FightUId > 0));
                FightServer fights = (FightServer)GameServerTests.Private(server, "m_fight");
                object gate = ((Lobby)GameServerTests.Private(server, "m_lobby")).Gate;
                FightPlayer me, foe;
                // The server's fight state is only touched under the lobby's gate, as the server's
                // own threads touch it.
                lock (gate)
                {
                    Fight fight = ((Dictionary<int, Fight>)GameServerTests.Private(fights, "m_fights"))[GameServerTests.Player().redirectFightServer.FightUId];
                    // Single also proves the host is the only player so far.
                    me = fight.players.Single();
                    // The foe's uid is the host's plus one, on team 1, already loaded. He borrows
                    // the host's agent.
                    foe = new FightPlayer { uid = me.uid + 1, team = 1, fight = fight, loaded = true };
                    foe.player = new Player { uid = foe.uid, nickname = "Foe", created = true, fight = fight, equipAgent = me.player.equipAgent };
                    fight.players.Add(foe);
                    // His Titan is set up, then put where he stands and made active, so the
                    // gatling shots start from it.
                    GameServerTests.CallPrivate(fights, "TitanSetUp", fight);
                    foe.titan.x = foe.x;
                    foe.titan.z = foe.z;
                    foe.titan.active = true;
                }
                // the foe's gatling (no bullet class: the server traces the shot) fired from his Titan's muzzle at a point
                Vector3 Muzzle(Titan t) { var m = t.data.MuzzleOffset.Value; return new Vector3(t.x + m.X, t.y + m.Y, t.z + m.Z); }
                void Gatling(Vector3 at)
                {
                    FlatBufferBuilder shot = new FlatBufferBuilder(32);
                    // The direction from the foe's muzzle to the target, packed as an int
                    // quaternion.
                    shot.Finish(CMD_VEHICLE_Shoot.CreateCMD_VEHICLE_Shoot(shot, 0, new compressed_quaternion().QuaternionToI32(Quaternion.LookRotation(at - Muzzle(foe.titan)))).Value);
                    FlatBufferBuilder cmd = new FlatBufferBuilder(64);
                    // The shot's bytes ride as an sbyte vector inside a VEHICLE_WEAPON_SHOOT
                    // command. The CLR allows the byte[] to sbyte[] cast through Array.
                    cmd.Finish(CMDData.CreateCMDData(cmd, CMDType.VEHICLE_WEAPON_SHOOT, CMDData.CreateCmdDataVector(cmd, (sbyte[])(Array)shot.SizedByteArray())).Value);
                    lock (gate) GameServerTests.CallPrivate(fights, "TitanCmd", foe.fight, foe, CMDData.GetRootAsCMDData(new ByteBuffer(cmd.SizedByteArray())));
                }
                // The scene is only read once the battle state, the loader and the gameplay stage
                // all agree.
                Assert.True(GameServerTests.StepUntil(() => manager.stateMachine.currentState is BattleState && MonoSingleton<BattleLoader>.instance.mbFinishLoad
                    && CtiGameplayFramework.g_gameStage == CtiGameplayFramework.EGameStage.E_GAME_STAGE_BATTLE));
                int host = CtiPlayerManager.instance.HostPlayerID;
                int titan = Scene().remotePlayers[host].spawnTitan.uid;
                Assert.Equal(21001, Scene().remotePlayers[host].spawnTitan.rid);
                Transform root = Ui("BattleMainPanel_Titan/MonitorRoot/TitanRoot");
                // The Titan match's score target.
                Assert.Equal("500", root.Find("BattleInfo/LeftWidget/MaxText").GetComponent<Text>().text);   // the scoreboard
                Assert.True(Scene().fightCountdown > 0);
                // Formatted the same way the HUD formats it, so the strings compare exactly.
                Assert.Equal(NumericStringManager.instance.GetTime(Scene().fightCountdown), root.Find("BattleInfo/TimeWidget/Time").GetComponent<Text>().text);

                // on foot the host holds the fight's firearm, its clip shown as its reserve; a gatling hit takes 25 of his
                // hp, and his hp bar (out of FightConfig's cMaxHp) shows it
                Assert.True(GameServerTests.StepUntil(() => Ui("BattleMainPanel_Titan/BattleRoot/WeaponsRoot/CurCell").gameObject.activeSelf));
                // The firearm's 30-round clip, as the static data test also reads it.
                Assert.Equal("30", Ui("BattleMainPanel_Titan/BattleRoot/WeaponsRoot/CurCell/MaxAmmo").GetComponent<Text>().text);
                Gatling(new Vector3(me.x, me.y + 1f, me.z));
                // One 25 hit against a bar at 0.75 means 75 of 100 left, with cMaxHp at 100.
                Assert.True(GameServerTests.StepUntil(() => Ui("BattleMainPanel_Titan/MonitorRoot/HpWidget/HpBarImage").GetComponent<Image>().fillAmount == 0.75f));

                // the energy fills: the Titan button lights up, with the "ready" notice
                Assert.True(GameServerTests.StepUntil(() => root.Find("TitanBtn/ActiveObj").gameObject.activeSelf));
                // At 100 energy a second the bar fills within a few seconds and stops at
                // TitanEnergy.
                Assert.Equal(StaticDataManager.instance.GetTitanFightConfig().TitanEnergy, Scene().remotePlayers[host].titanEnergy);
                Assert.Equal("The Titan is ready", Ui("BattleTopPanel/TitanSceneNotify/0(Clone)").GetComponent<Text>().text);

                // summoned, the host rides it with its first gun in hand
                Assert.True(PointerInput.Click(root.Find("TitanBtn/Btn").gameObject));
                // The UI root only shows again once the summoning is over.
                Assert.True(GameServerTests.StepUntil(() => Scene().remotePlayers[host].spawnTitan.isActive && CtiUtility.GetHostTitan() != null
                    && UIWindowManager.instance.m_uiRoot.activeSelf));   // the summoning's scene is over
                CtiAbstractWeaponSystem guns = CtiPlayerManager.instance.GetPlayer(titan).playerEntity.WeaponModule;
                Assert.Equal(0, Scene().vehicles[titan].activeWeapon);

                // the move stick walks the Titan along the view; the server takes its place from the snapshots
                Transform body = CtiPlayerManager.instance.GetPlayer(titan).playerEntity.cachedTrans;
                Vector3 from = body.position;
                GameObject stick = Ui("BattleMainPanel_Titan/JoystickRoot/MoveTouchArea").gameObject;
                // The stick is held up 100 px for 30 frames, a second of game time, and must carry
                // the Titan over 3 m.
                PointerInput.Drag(stick, new Vector2(0f, 100f));
                TestGame.Frames(30);
                PointerInput.Up();
                Assert.True(Vector3.Distance(from, body.position) > 3f);
                // The server's x and z must come within 0.1 in total of where the client shows the
                // Titan.
                Assert.True(GameServerTests.StepUntil(() => { lock (gate) return Mathf.Abs(me.titan.x - body.position.x) + Mathf.Abs(me.titan.z - body.position.z) < 0.1f; }));

                // the other gun (the cannon): one shot, then a reload fills its magazine again
                Assert.True(PointerInput.Click(root.Find("Weapons/OtherCell").gameObject));
                // Slot 1 must hold the cannon, rid 18002, on the client's weapon module too.
                Assert.True(GameServerTests.StepUntil(() => Scene().vehicles[titan].activeWeapon == 1 && guns.GetCurrentWeapon().Rid == 18002));
                GameObject trigger = Ui("BattleMainPanel_Titan/JoystickRoot/TitanShootJoystick/OuterCircle").gameObject;
                PointerInput.Down(trigger);
                // The trigger is held only until one round has gone, 5 down to 4.
                Assert.True(GameServerTests.StepUntil(() => Scene().vehicles[titan].weaponSlot[1].curAmmo == 4));
                PointerInput.Up();
                Assert.Equal("4", root.Find("Weapons/OtherCell/CurAmmo").GetComponent<Text>().text);
                Assert.True(PointerInput.Click(root.Find("ReloadBtn/Btn").gameObject));
                // The reload restores 5, the cannon's full magazine.
                Assert.True(GameServerTests.StepUntil(() => Scene().vehicles[titan].weaponSlot[1].curAmmo == 5));

                // the foe's gatling (25 a hit) on the Titan's shield
                Gatling(Muzzle(me.titan));
                // 500 - 25 = 475, so the shield started full at 500.
                Assert.True(GameServerTests.StepUntil(() => Scene().vehicles[titan].shield == 475));

                // the foe's cannon (250 a hit): the shield first, then the hp, on the HUD; destroyed, it scores for his team
                FlatBufferBuilder b = new FlatBufferBuilder(64);
                // One target: the host's Titan.
                VectorOffset targets = CMD_BULLET_HIT_Data.CreateTargetListVector(b, new[] { SHOOT_HIT_TARGET_Data.CreateSHOOT_HIT_TARGET_Data(b, titan, 0, 2) });
                b.Finish(CMD_BULLET_HIT_Data.CreateCMD_BULLET_HIT_Data(b, targets, 1, 0, 0).Value);
                CMD_BULLET_HIT_Data hit = CMD_BULLET_HIT_Data.GetRootAsCMD_BULLET_HIT_Data(new ByteBuffer(b.SizedByteArray()));
                lock (gate) GameServerTests.CallPrivate(fights, "TitanBulletHit", foe.fight, foe, hit);
                // The cannon's 250 comes off the shield first: 475 - 250 = 225.
                Assert.True(GameServerTests.StepUntil(() => Scene().vehicles[titan].shield == 225));
                // 225 / 500 = 0.45 on the shield bar.
                Assert.Equal(0.45f, root.Find("HpWidget/EpBarImage").GetComponent<Image>().fillAmount);
                // Nine more hits, enough to destroy it as the checks below show.
                for (int i = 0; i < 9; ++i) lock (gate) GameServerTests.CallPrivate(fights, "TitanBulletHit", foe.fight, foe, hit);
                lock (gate)
                {
                    // A tick after the destruction: the host's energy starts over, so it stays at
                    // most half of TitanEnergy.
                    GameServerTests.CallPrivate(fights, "TitanTick", foe.fight);
                    Assert.InRange(me.titan.energy, 0, StaticDataManager.instance.GetTitanFightConfig().TitanEnergy / 2);   // from 0 again
                    foe.activeSlot = 1;
                    foe.weapons[1].ammo = 10;
                    GameServerTests.CallPrivate(fights, "Reload", foe.fight, foe);   // on foot, with no pack ammo
                    // 10 rounds up to the full clip of 30.
                    Assert.Equal(30, foe.weapons[1].ammo);
                }
                // Destroying the Titan is worth 50 to the foe.
                Assert.True(GameServerTests.StepUntil(() => !Scene().remotePlayers[host].spawnTitan.isActive && Scene().remotePlayers[foe.uid].score == 50));
                Assert.Equal(0, Scene().vehicles[titan].hp);
                Assert.False(((CtiAbstractActivity)CtiPlayerManager.instance.HostPlayer.entityActivity).IsSteer);   // out of it, to be hit
                Transform board = Ui("BattleInfoPanel");
                Assert.Equal("Pilot", board.Find("LeftTeam/MemberRoot/0/NameText").GetComponent<Text>().text);
                Assert.Equal("Foe", board.Find("RightTeam/MemberRoot/0/NameText").GetComponent<Text>().text);
                Assert.Equal("50", board.Find("RightTeam/ScoreText").GetComponent<Text>().text);
                Assert.Equal("1", board.Find("RightTeam/MemberRoot/0/DestroyCountText").GetComponent<Text>().text);

                // the fight's time runs out: the Titan settlement, and back to the lobby
                Assert.True(GameServerTests.StepUntil(() => Ui("TitanSettlementPanel") != null));
                Assert.Equal(Scene().titanResult.SceneUUId.ToString(), Scene().sceneUUId);
                // The foe's 50 against the host's 0 decides the defeat.
                Assert.False(Scene().titanResult.IsWin);
                Assert.Equal("Defeat", Ui("TitanSettlementPanel/LeftCell/ResultText").GetComponent<Text>().text);
                Assert.Equal("Victory", Ui("TitanSettlementPanel/RightCell/ResultText").GetComponent<Text>().text);
                Assert.True(PointerInput.Click(Ui("TitanSettlementPanel/ReturnBtn").gameObject));
                Assert.True(GameServerTests.StepUntil(() => manager.stateMachine.currentState is LobbyState));
                // The lobby link is closed and given frames to wind down before the server is
                // disposed.
                CtiLobbyClient.instance.Close();
                TestGame.Frames(2);
            }
        }
    }
}
