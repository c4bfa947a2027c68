/*
 * Runs a Duo fight in one process. Duo's constructor copies the server tables with two timings
 * shortened, adds a GameManager, starts GameServerHost and reaches its private fight server and
 * lobby by reflection. It then logs in, creates a character and asks for a fight, and adds a
 * teammate and an enemy straight into the fight's state. Tests drive the client through HUD clicks
 * and CtiCommoncmd, and drive the server through Call under the lobby's lock. They then step
 * frames until the client's proxy models show the outcome. Dispose quits the settlement, closes
 * the lobby link and only then stops the server.
 */
using System;
using System.Collections.Generic;
using System.IO;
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
using UnityEngine.UI;
using Xunit;

namespace Chiji.Tests
{
    // A Duo fight on the stand-in fight server as the program reaches it: login, character creation, the lobby's match
    // request (as MatchBtn sends it), the battle state's loading and the fight link. The client is one of the team; its
    // teammate and an enemy are players of the fight server's own state (the engine is one world: one client a test),
    // whose doings go through the fight server's own methods.
    public class FightActionTests
    {
        /// <summary>
        /// Fighter and Scene read the client's proxy models; Host is the local player's entity.
        /// </summary>
        static FightPlayerPM Fighter() { return Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightPlayerPM(); }
        static FightScenePM Scene() { return Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM(); }
        static CtiAbstractPlayer Host() { return Singleton<CtiPlayerManager>.instance.HostPlayer.playerEntity; }
        /// <summary>
        /// Find returns null for a missing path, so reading gameObject throws; callers that might
        /// race the UI check Find first.
        /// </summary>
        static GameObject Widget(string path) { return UIWindowManager.instance.m_uiRoot.transform.Find(path).gameObject; }

        /// <summary>
        /// Owns one server and one client session per test. fight, me, mate and enemy are valid
        /// only after the constructor returns.
        /// </summary>
        sealed class Duo : IDisposable
        {
            readonly GameServerHost server;
            /// <summary>
            /// fights and lobby come from the host's private fields m_fight and m_lobby; renaming
            /// those fields breaks every test here.
            /// </summary>
            readonly FightServer fights;
            readonly Lobby lobby;
            readonly GameManager manager;
            public Fight fight;
            public FightPlayer me, mate, enemy;

            public Duo()
            {
                // the match's countdown and the dying time shortened for the test
                string tables = Path.Combine(Path.GetTempPath(), "chiji-tests-fight-tables.json");
                // The replacements need the exact text, with one space after each colon; other
                // spacing leaves the table values unchanged.
                File.WriteAllText(tables, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ServerTables.json"))
                    .Replace("\"matchWaitSeconds\": 5", "\"matchWaitSeconds\": 1").Replace("\"dyingSeconds\": 30", "\"dyingSeconds\": 2"));
                // the game sets the RakNet link's helper at its start; the fight server in this process shares it
                TestGame.Fresh();
                SettingManager.instance.SetEnum(ESettingType.GuideProgress, 2);
                manager = new GameObject("GameManager").AddComponent<GameManager>();
                TestGame.Frames(3);
                // The server is built only after the frames above, so the GameManager has started
                // first.
                server = GameServerHost.Start(GameServerHost.DefaultDataFolder, tables, true);
                fights = (FightServer)GameServerTests.Private(server, "m_fight");
                lobby = (Lobby)GameServerTests.Private(server, "m_lobby");
                // The using statement only owns the Duo once the constructor returns, so a failed
                // Enter must dispose the server here.
                try { Enter(); }
                catch { server.Dispose(); throw; }
            }

            void Enter()
            {
                // The login API of the in-process server becomes the fast URL and the login
                // model's server URL.
                CheckPing.msFastUrl = server.LoginApi;
                LoginModel.instance.ServerUrl = CheckPing.msFastUrl;
                // A fresh Guid gives a new account each time, so the flow always passes through
                // character creation.
                LoginModel.instance.Login("fight-" + Guid.NewGuid().ToString("N"));
                ItemDataManager.instance.Parse();
                Assert.True(GameServerTests.StepUntil(() => manager.stateMachine.currentState is CreateCharaState));
                CreateCharacterParam create = new CreateCharacterParam { Nickname = "Fighter", Gender = GenderType.Boy, Nation = 35001, Phone = "test" };
                // Creation goes straight to the lobby link as a packet, without the creation
                // screen's widgets.
                CtiLobbyClient.instance.Send(Packet.New((ushort)MessageId.CtLoCharecterCreateC, create), true, null);
                // Find is checked before Widget so a panel not built yet keeps the wait going
                // instead of throwing.
                Assert.True(GameServerTests.StepUntil(() => manager.stateMachine.currentState is LobbyState
                    && UIWindowManager.instance.m_uiRoot.transform.Find("LobbyPanelNews") != null && Widget("LobbyPanelNews").activeInHierarchy));

                CtiLobbyClient.instance.Send(Packet.New((ushort)IDConstants.CM_IWANT_FIGHT, new IWantFightParam { Mode = FightMode.Team2, ZoneUId = 10 }));
                // A positive FightUId in the server's player record means a fight has been made
                // for this account.
                Assert.True(GameServerTests.StepUntil(() => GameServerTests.Player().redirectFightServer != null && GameServerTests.Player().redirectFightServer.FightUId > 0));
                // Runs under the lobby gate so the fight's player list is not changed while the
                // server uses it.
                Do(() =>
                {
                    fight = ((Dictionary<int, Fight>)GameServerTests.Private(fights, "m_fights"))[GameServerTests.Player().redirectFightServer.FightUId];
                    // Single throws unless the client is the fight's only player at this point.
                    me = fight.players.Single();
                    mate = Join(me.team, "Mate");
                    // Team me.team + 1 differs from the client's team, so this player is an enemy.
                    enemy = Join(me.team + 1, "Foe");
                });
                // The message reports the state, load flag and scene status if the wait times out.
                Assert.True(GameServerTests.StepUntil(() => manager.stateMachine.currentState is BattleState && MonoSingleton<BattleLoader>.instance.mbFinishLoad
                    && Scene().sceneStatus == 2 && CtiPlayerManager.instance.HostPlayer != null && Host() != null),
                    manager.stateMachine.currentState + " loaded " + MonoSingleton<BattleLoader>.instance.mbFinishLoad + " scene " + (Scene() == null ? "none" : "" + Scene().sceneStatus));
                TestGame.Frames(10);
            }

            /// <summary>A player of the fight server's state (no link of its own) in a team, beside the client.</summary>
            FightPlayer Join(int team, string name)
            {
                // For a fight holding only the client, mate gets me.uid + 101 and enemy me.uid +
                // 102, because Add raises the count between calls. Equipment and nation are copied
                // from the client's record.
                Player p = new Player { uid = me.uid + 100 + fight.players.Count, nickname = name, created = true, fight = fight,
                    equipAgent = me.player.equipAgent, equipSkill = me.player.equipSkill, nation = me.player.nation };
                // Starts at the client's hp and x, z position, already marked loaded.
                FightPlayer fp = new FightPlayer { player = p, uid = p.uid, team = team, hp = me.hp, fight = fight, loaded = true, x = me.x, z = me.z };
                // Fills slots 1 to 4 with empty WeaponSlot objects; slot 0 is not set.
                for (int slot = 1; slot <= 4; ++slot) fp.weapons[slot] = new WeaponSlot();
                fight.players.Add(fp);
                return fp;
            }

            /// <summary>
            /// All of the test's reads and writes of fight state go through this lock.
            /// </summary>
            public void Do(Action a) { lock (lobby.Gate) a(); }

            /// <summary>A method of the fight server, under its lock.</summary>
            public object Call(string name, params object[] args)
            {
                // r stays null for a method that returns nothing.
                object r = null;
                Do(() => r = GameServerTests.CallPrivate(fights, name, args));
                return r;
            }

            public void Hit(FightPlayer attacker, FightPlayer target, int damage)
            {
                // Reuses the server's own Hit with KillByType.Weapon, so damage follows the same
                // path as a real shot.
                Call("Hit", fight, attacker, target.uid, 0, damage, false, KillByType.Weapon);
            }

            /// <summary>
            /// The client leaves the settlement and closes its lobby link before the server is
            /// disposed.
            /// </summary>
            public void Dispose()
            {
                EventManager.instance.BroadCast(EventID.Settlement_Quit);
                TestGame.Frames(1);
                CtiLobbyClient.instance.Close();
                TestGame.Frames(2);
                server.Dispose();
            }
        }

        [Fact]
        public void ReloadFillsTheMagazineFromTheBackpacksAmmo_AndTheSkillCastsOnceUntilItsCooldownEnds()
        {
            using (Duo duo = new Duo())
            {
                StaticDataManager data = Singleton<StaticDataManager>.instance;
                Firearms pistol = data.GetFirearms(13005);
                // The ammo item's rid is found from the pistol's bullet type.
                int ammoRid = ItemDataManager.instance.mBulletType2Rid[(int)pistol.BulletType];
                // The pistol arrives holding one round, which changes the reload arithmetic below.
                duo.Call("Take", duo.fight, duo.me, new SceneItem { uid = 300001, rid = pistol.Rid, count = 1, ammo = 1 }, 1, 0);
                // Puts 30 rounds in the backpack; the wait below checks that the client counts
                // them.
                duo.Call("AddToBackpack", duo.me, ammoRid, 30);
                CtiPlayerData player = (CtiPlayerData)Host().entityData;
                Assert.True(GameServerTests.StepUntil(() => player.GetAmmoCount((io.dranonix.chiji_protocol.BulletType)pistol.BulletType) == 30));

                CtiCommoncmd.instance.ReloadWeapon();
                // The reload is judged by the slot-1 magazine of the client's own remote-player
                // record.
                Assert.True(GameServerTests.StepUntil(() => Scene().remotePlayers[duo.me.uid].weaponSlot[1].rest_ammo == pistol.AmmoPerMag));
                // A reload draws AmmoPerMag - 1 rounds, as one is loaded already: with a 15-round
                // magazine, 14 leave the backpack and 16 remain.
                Assert.Equal(30 - (pistol.AmmoPerMag - 1), player.GetAmmoCount((io.dranonix.chiji_protocol.BulletType)pistol.BulletType));

                // The skill is the one equipped on the server's player record.
                Skill skill = data.getSkill(duo.me.player.equipSkill);
                int casts = 0;
                Action<int, int> onCast = (uid, id) => casts++;
                EventManager.instance.RegisterListener(EventID.Actor_CastSkill, onCast);
                PointerInput.Click(Widget("BattleMainPanel/BattleRoot/SkillBtn"));
                Assert.True(GameServerTests.StepUntil(() => casts == 1 && Fighter().skillCooldown == skill.Cd));
                // Exactly one stack of the skill's first effect is attached to the caster.
                Assert.Equal(1, Scene().remotePlayers[duo.me.uid].attachedBuffEffects[skill.Data.Value.Effects(0)]);
                // A second cast inside Skill.Cd; after 30 frames the count must still be 1.
                CtiCommoncmd.instance.SendUserSkill();   // during the cooldown
                TestGame.Frames(30);
                EventManager.instance.RemoveListener(EventID.Actor_CastSkill, onCast);
                Assert.Equal(1, casts);
            }
        }

        [Fact]
        public void ASupplyRaisesTheHpAfterItsUseTime_AndIsRefusedAtItsHpLimit()
        {
            using (Duo duo = new Duo())
            {
                const int bandage = 15001;   // hp up to 75 %, usable below 75 %
                // Two bandages, so one remains after a single use.
                duo.Call("AddToBackpack", duo.me, bandage, 2);
                // 40 is below the bandage's limit, so the first use is allowed.
                duo.Call("SetHp", duo.fight, duo.me, 40);
                Assert.True(GameServerTests.StepUntil(() => Fighter().hp == 40 && Fighter().backpack.items.ContainsKey(bandage)));

                Assert.True(CtiCommoncmd.instance.UseItem(bandage));
                // Use starts the progress bar right away; the hp rises only after the use time.
                Assert.True(BattleProgressBar.isStart);
                Assert.True(GameServerTests.StepUntil(() => Fighter().hp == 75 && !BattleProgressBar.isStart));   // useItem_ACK comes after the hp
                // The bandage raises hp from 40 to 75 and spends one of the two.
                Assert.Equal(1, Fighter().backpack.items[bandage].count);

                // At 75 hp the client itself refuses the second bandage, so UseItem returns false.
                Assert.False(CtiCommoncmd.instance.UseItem(bandage));
            }
        }

        [Fact]
        public void AKnockedDownPlayerIsRevivedByHisTeammate_AndTheSecondTimeBleedsOut()
        {
            using (Duo duo = new Duo())
            {
                // In a team fight, 1000 damage knocks the client down into the dying state instead
                // of killing it.
                duo.Hit(duo.enemy, duo.me, 1000);
                Assert.True(GameServerTests.StepUntil(() => Host().playerState == EPlayerState.E_PLAYER_ST_DYING));

                duo.Call("FirstAid", duo.fight, duo.mate, duo.me.uid);
                Assert.True(GameServerTests.StepUntil(() => Fighter().startFirstAid && BattleProgressBar.isStart));
                // Written under the lock, like every other change to server state.
                duo.Do(() => duo.mate.aidEnd = DateTime.UtcNow);   // the FirstAidWaitTime is over
                Assert.True(GameServerTests.StepUntil(() => Host().playerState == EPlayerState.E_PLAYER_ST_STAND && Fighter().firstAid_ACK));
                // The revived player comes back with 10 hp.
                Assert.Equal(10, Fighter().hp);

                // A second knock-down after a revival goes on to death, ending in a result naming
                // the killer.
                duo.Hit(duo.enemy, duo.me, 1000);
                Assert.True(GameServerTests.StepUntil(() => Host().playerState == EPlayerState.E_PLAYER_ST_DYING));
                // the result comes in a message of its own after the dead state, not always in the same frame
                Assert.True(GameServerTests.StepUntil(() => Host().playerState == EPlayerState.E_PLAYER_ST_DEAD && Scene().result.WhoKillYou != 0));
                Assert.Equal(duo.enemy.uid, Scene().result.WhoKillYou);
            }
        }

        [Fact]
        public void MapItemAndAlarmMarks_ComeBackToTheTeam()
        {
            using (Duo duo = new Duo())
            {
                List<string> drawn = new List<string>();
                // Each handler records its event in arrival order; the map entry also records the
                // position.
                Action<int, Vector2> onMap = (uid, at) => drawn.Add("map " + uid + " " + at);
                Action<int, Vector2, int> onAlarm = (uid, at, dir) => drawn.Add("alarm " + uid);
                Action<int, Vector2, int> onItem = (uid, at, item) => drawn.Add("item " + uid + " " + item);
                EventManager.instance.RegisterListener(EventID.BattleMap_ClickableSignal_Draw, onMap);
                EventManager.instance.RegisterListener(EventID.BattleMap_WarnSignal_Draw, onAlarm);
                EventManager.instance.RegisterListener(EventID.BattleMap_ItemSignal_Draw, onItem);

                // Clicking the big map's centre becomes the map mark's normalized (0.5, 0.5).
                PointerInput.Click(Widget("BattleMainPanel/BigMap/0"));   // the big map's image at its centre: world (1500,1500)
                CtiCommoncmd.instance.SendMark(ESignalBtnType.Item, new Vector2(0.2f, 0.3f), 15001);
                CtiCommoncmd.instance.SendMark(ESignalBtnType.Alarm, new Vector2(0.4f, 0.6f), 90);
                // The three marks come back from the server before the listeners are removed.
                Assert.True(GameServerTests.StepUntil(() => drawn.Count == 3));
                EventManager.instance.RemoveListener(EventID.BattleMap_ClickableSignal_Draw, onMap);
                EventManager.instance.RemoveListener(EventID.BattleMap_WarnSignal_Draw, onAlarm);
                EventManager.instance.RemoveListener(EventID.BattleMap_ItemSignal_Draw, onItem);

                int me = duo.me.uid;
                // Expected order: map, item, alarm, the order they were sent, each carrying the
                // client's uid.
                Assert.Equal(new[] { "map " + me + " " + new Vector2(0.5f, 0.5f), "item " + me + " 15001", "alarm " + me }, drawn);
            }
        }

        // By the finger: a tap in the unfolded quick supply list keeps it, a tap beside it (on the mini map)
        // folds it; the big map that tap opens pans with the finger within its edges, its marks' and zone's roots with
        // it, and its zoom slider enlarges it three times and brings it back to the size it opened at.
        [Fact]
        public void ATapBesideTheQuickSupplyListFoldsIt_TheBigMapPansWithinItsEdgesAndZooms()
        {
            using (Duo duo = new Duo())
            {
                PointerInput.Click(Widget("BattleMainPanel/BattleRoot/SupplyWidget/OpenBtn"));
                PointerInput.Click(Widget("BattleMainPanel/BattleRoot/SupplyWidget/GridAdapter"));
                // The tap inside the list left it open, so its close button still shows.
                Assert.True(Widget("BattleMainPanel/BattleRoot/SupplyWidget/CloseBtn").activeSelf);
                PointerInput.Click(Widget("BattleMainPanel/MiniMap/0"));
                TestGame.Frames(2);
                Assert.False(Widget("BattleMainPanel/BattleRoot/SupplyWidget/CloseBtn").activeSelf);
                Assert.True(Widget("BattleMainPanel/BattleRoot/SupplyWidget/OpenBtn").activeSelf);

                RectTransform map = Widget("BattleMainPanel/BigMap/0").GetComponent<RectTransform>();
                // Half of widget 8's rect size sets how far the map may pan before the clamp.
                Vector2 halfMask = Widget("BattleMainPanel/BigMap/8").GetComponent<RectTransform>().rect.size / 2f;
                TestGame.Swipe(Widget("BattleMainPanel/BigMap/0"), new Vector2(-200f, 0f));
                // Roots 1 and 9 must follow the map's position exactly.
                Assert.Equal(new Vector2(-700f, -500f), map.anchoredPosition);
                Assert.Equal(map.anchoredPosition, Widget("BattleMainPanel/BigMap/1").GetComponent<RectTransform>().anchoredPosition);
                Assert.Equal(map.anchoredPosition, Widget("BattleMainPanel/BigMap/9").GetComponent<RectTransform>().anchoredPosition);
                TestGame.Swipe(Widget("BattleMainPanel/BigMap/0"), new Vector2(-2000f, 2000f));
                // A swipe far past the edge stops at x = -1000 + half the mask width, y = -half
                // the mask height.
                Assert.Equal(new Vector2(-1000f + halfMask.x, -halfMask.y), map.anchoredPosition);

                Slider zoom = Widget("BattleMainPanel/BigMap/ScaleSlider").GetComponent<Slider>();
                Assert.Equal(1f, zoom.value);
                TestGame.Swipe(Widget("BattleMainPanel/BigMap/ScaleSlider"), new Vector2(2000f, 0f));
                // A swipe far past the slider's end gives its top value 3, and the map scale
                // follows.
                Assert.Equal(3f, zoom.value);
                Assert.Equal(Vector3.one * 3f, map.localScale);
                TestGame.Swipe(Widget("BattleMainPanel/BigMap/ScaleSlider"), new Vector2(-2000f, 0f));
                // The opposite swipe returns the scale to 1, the size the map opened at.
                Assert.Equal(Vector3.one, map.localScale);
            }
        }

        [Fact]
        public void ADeadPlayerHasHisResultAndWatchesHisTeammate_ThenTheAmendAtTheTeamsEnd()
        {
            using (Duo duo = new Duo())
            {
                // The first hit knocks the client down and the second kills it, while its teammate
                // still fights.
                duo.Hit(duo.enemy, duo.me, 1000);   // knocked down
                duo.Hit(duo.enemy, duo.me, 1000);   // dead
                Assert.True(GameServerTests.StepUntil(() => UIWindowManager.instance.m_uiRoot.transform.Find("SettlementPanel/WatchBtn") != null
                    && Widget("SettlementPanel/WatchBtn").activeInHierarchy));
                // Out first among three players, so the result gives rank 3.
                Assert.Equal(3, Scene().result.Rank);

                PointerInput.Click(Widget("SettlementPanel/WatchBtn"));
                // watching lives in server state, so it is read under the lock.
                Assert.True(GameServerTests.StepUntil(() => { int w = 0; duo.Do(() => w = duo.me.watching); return w == duo.mate.uid; }));

                duo.Hit(duo.enemy, duo.mate, 1000);   // the team is out
                // Once the last team member is down, the amended result gives the team rank 2 of
                // two teams.
                Assert.True(GameServerTests.StepUntil(() => Scene().resultAmend != null && Scene().resultAmend.EndRank == 2));
            }
        }
    }
}
