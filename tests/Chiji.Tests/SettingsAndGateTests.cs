using System;
using System.IO;
using System.Linq;
using Chiji.Game;
using Chiji.Game.Data;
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
    // The login gate, the match modes, the leaderboard, the graphics quality, the battle HUD layout and the refusal
    // notices, each through the panels and requests a player's session goes through, against the stand-in servers.
    public class SettingsAndGateTests
    {
        /// <summary>A copy of the server's tables with one value changed.</summary>
        static string Tables(string from, string to)
        {
            string text = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ServerTables.json"));
            // A value that is not found fails the test here, rather than letting it run against
            // unchanged tables.
            Assert.Contains(from, text);
            // Each call writes a new temp file, so no two tests share a changed copy.
            string path = Path.Combine(Path.GetTempPath(), "chiji-tests-tables-" + Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(path, text.Replace(from, to));
            return path;
        }

        static Transform Widget(string path)
        {
            return UIWindowManager.instance.m_uiRoot.transform.Find(path);
        }

        static void Click(string path)
        {
            // Unlike the lobby tests' Click, this one does not wait for the widget to show, and it
            // runs one frame only.
            Assert.True(PointerInput.Click(Widget(path).gameObject), path);
            TestGame.Frames(1);
        }

        static bool BoxShows(string text)
        {
            Transform box = Widget("MessageBox");
            // activeSelf and the plain Text component are used here, so the box counts as shown
            // whenever it is active itself.
            return box != null && box.gameObject.activeSelf && box.Find("ContentText").GetComponent<Text>().text == text;
        }

        /// <summary>Boots the game, logs a new account in and creates its character; the tutorial was skipped before.</summary>
        static GameManager EnterLobby(GameServerHost server)
        {
            TestGame.Fresh();
            // Guide progress 1 is set before the GameManager starts and stands for the skipped
            // tutorial.
            SettingManager.instance.SetEnum(ESettingType.GuideProgress, 1);
            GameManager manager = new GameObject("GameManager").AddComponent<GameManager>();
            TestGame.Frames(3);
            CheckPing.msFastUrl = server.LoginApi;
            LoginModel.instance.ServerUrl = CheckPing.msFastUrl;
            LoginModel.instance.Login("settings-" + Guid.NewGuid().ToString("N"));
            ItemDataManager.instance.Parse();
            // Each call logs a new key in, so the login always stops at character creation.
            Assert.True(GameServerTests.StepUntil(() => manager.stateMachine.currentState is CreateCharaState));
            CreateCharacterParam create = new CreateCharacterParam { Nickname = "Setter", Gender = GenderType.Girl, Nation = 35001, Phone = "test" };
            CtiLobbyClient.instance.Send(Packet.New((ushort)MessageId.CtLoCharecterCreateC, create), true, null);
            // The lobby state alone is not enough: the mode button must exist before tests click
            // it.
            Assert.True(GameServerTests.StepUntil(() => manager.stateMachine.currentState is LobbyState && Widget("LobbyPanelNews/Mode/ChiJiBtn") != null));
            Assert.True(GameServerTests.StepUntil(() => CtiLobbyClient.instance.ping < 200));   // no "network delay is high" box
            return manager;
        }

        // The server list carries the status and the client version of the server's own tables; NoticePanel
        // (which asks GameConfig.LoginUrl, so the server takes GameConfig's ports) keeps the way in closed and shows the
        // maintenance text while the servers are maintained, and asks for an update when the server wants a newer client.
        [Fact]
        public void ServerList_FromTheServerTables_ClosesTheGate_ForMaintenanceAndForAnOlderClient()
        {
            // gameStatus 1 in the tables comes back as GameServiceStatus.Maintain.
            using (GameServerHost server = GameServerHost.Start(GameServerHost.DefaultDataFolder, Tables("\"gameStatus\": 0", "\"gameStatus\": 1")))
            {
                TestGame.Fresh();
                ServiceListDTO list = null;
                // The listener is registered before the panel is made, so the first list it
                // receives is caught.
                EventManager.instance.RegisterListener<ServiceListDTO>(EventID.NoticePanel_ServerList_Updated, dto => list = dto);
                NoticePanel panel = NoticePanel.CreateWindow();
                Assert.True(GameServerTests.StepUntil(() => list != null));
                Assert.Equal(GameServiceStatus.Maintain, list.GameStatus);
                Assert.False(panel.confirmBtn.activeSelf);
                // the list and the announcement are asked at once, and the text follows the status known when the
                // announcement comes; Refresh, free after its 10 s countdown, asks both again with the status known
                TestGame.Frames(310);
                // After the countdown, Refresh asks again with Maintain already known, so the text
                // becomes the maintenance text 50173.
                Click("NoticePanel/RefreshBtn");
                Assert.True(GameServerTests.StepUntil(() => Widget("NoticePanel/Text").GetComponent<Text>().text == StaticDataManager.instance.GetLocalizationText(50173)));
            }
            // Version 1.0.1 on the server against the client's 1.0.0 means the server wants a
            // newer client.
            using (GameServerHost server = GameServerHost.Start(GameServerHost.DefaultDataFolder, Tables("\"version\": [ 1, 0, 0 ]", "\"version\": [ 1, 0, 1 ]")))
            {
                TestGame.Fresh();
                NoticePanel panel = NoticePanel.CreateWindow();
                // The status is open in these tables, so confirm shows. Clicking it brings up the
                // update box, text 30004.
                Assert.True(GameServerTests.StepUntil(() => panel.confirmBtn.activeSelf));
                PointerInput.Click(panel.confirmBtn);
                TestGame.Frames(2);
                Assert.True(BoxShows(StaticDataManager.instance.GetLocalizationText(30004)));
            }
        }

        // A player may start the squad mode (MatchRootPanel forbids no mode to a player alone); the server
        // queues the Team4 match.
        [Fact]
        public void QuadraButton_NotForbidden_StartsASquadMatch()
        {
            using (GameServerHost server = GameServerTests.StartServer())
            {
                EnterLobby(server);
                Click("LobbyPanelNews/Mode/ChiJiBtn");
                // Forbid is hidden, so the squad mode is allowed to a player alone.
                Assert.False(Widget("LobbyPanelNews/Mode/QuadraBtn/Forbid").gameObject.activeSelf);

                Click("LobbyPanelNews/Mode/QuadraBtn");
                Assert.True(GameServerTests.StepUntil(() => GameServerTests.Player().status == (int)io.dranonix.chiji_protocol.PlayerGameStatus.MATCH));
                // The mode queued must be Team4 in the match scene model.
                Assert.Equal((int)FightMode.Team4, Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().MatchScenePM().fightMode);
                GameServerTests.LogOut();
            }
        }

        // After one fight (a solo match given up) the rank page opens, no tab pressed, on the kill board of the
        // section of one to a hundred fights (loaded: the host's row), the win board of that section holds the player, and
        // the kill tab pressed again shows the kill board it holds.
        [Fact]
        public void Leaderboard_AfterOneFight_OpensOnTheFirstSection_WhichHoldsThePlayer()
        {
            using (GameServerHost server = GameServerHost.Start(GameServerHost.DefaultDataFolder, Tables("\"matchWaitSeconds\": 5", "\"matchWaitSeconds\": 1"), true))   // the match starts a second after
            {
                // This logs in without a GameManager. The character and the fight are asked for by
                // sending the requests directly.
                GameServerTests.LogIn(server);
                CreateCharacterParam create = new CreateCharacterParam { Nickname = "Ranked", Gender = GenderType.Boy, Nation = 35001, Phone = "test" };
                CtiLobbyClient.instance.Send(Packet.New((ushort)MessageId.CtLoCharecterCreateC, create), true, null);
                CtiLobbyClient.instance.Send(Packet.New((ushort)IDConstants.CM_IWANT_FIGHT, new IWantFightParam { Mode = FightMode.Solo, ZoneUId = 10 }), true, null);
                // A fight id above 0 shows the server has redirected the player to a fight.
                Assert.True(GameServerTests.StepUntil(() => GameServerTests.Player().redirectFightServer.FightUId > 0));
                CtiLobbyClient.instance.Send(Packet.Empty((ushort)LobbyOp.ReconnectGiveup), true, null);
                // A given-up fight still counts, so the solo statistics must show one fight.
                Assert.True(GameServerTests.StepUntil(() => GameServerTests.Player().soloStat.FightCount == 1));

                LobbyStatisticsPanel.CreateWindow().SetActive(true);      // as the lobby's statistics button opens it
                Assert.True(GameServerTests.StepUntil(() => Widget("RankPanel/Content/Rank").gameObject.activeInHierarchy
                    && Widget("RankPanel/Content/Rank/HostCell/NameText").GetComponent<Text>().text == "Ranked"));
                Assert.True(Widget("RankPanel/Content/Rank/RankFieldGrid/5/Highlight").gameObject.activeSelf);          // Field6 = Section1
                Click("RankPanel/Content/Rank/RankTypeGrid/1");                                                     // wins
                Assert.True(GameServerTests.StepUntil(() => Widget("RankPanel/Content/Rank/Grid/0/NameText") != null
                    && Widget("RankPanel/Content/Rank/Grid/0/NameText").GetComponent<Text>().text == "Ranked"));
                Click("RankPanel/Content/Rank/RankTypeGrid/0");                                                     // back to kills: its own board
                // The count text's id 70078 marks the kill board, so after the wins tab the kill
                // tab shows its own board again.
                Assert.True(GameServerTests.StepUntil(() => Widget("RankPanel/Content/Rank/Title/CountText").GetComponent<LocalizationText>().Id == 70078));
                GameServerTests.LogOut();
            }
        }

        // The saved quality is applied when a battle scene loads (here the tutorial's): low quality renders at
        // 70 % and lowers the texture and level-of-detail settings.
        [Fact]
        public void SavedQuality_IsApplied_WhenTheBattleSceneLoads()
        {
            using (GameServerHost server = GameServerTests.StartServer())
            {
                // The width is read before low quality is applied, because the resolution is
                // scaled from it.
                int width = Screen.width;
                SettingManager.instance.SetEnum(ESettingType.Quality, (int)EQuality.Low);
                try
                {
                    TutorialBattleTests.EnterTutorial(server);
                    Assert.Equal(1, QualitySettings.masterTextureLimit);
                    Assert.Equal(0.7f, QualitySettings.lodBias);
                    // Low renders at 70 % of the width, truncated: 1000 gives 700, and 1001 also
                    // gives 700.
                    Assert.Equal((int)(width * 0.7f), Screen.width);
                }
                finally
                {
                    // High quality and its resolution are restored in finally, so later tests run
                    // at full size even when an assert fails.
                    TutorialBattleTests.LeaveTutorial();
                    SettingManager.instance.SetEnum(ESettingType.Quality, (int)EQuality.High);
                    SystemUtility.SetResolution(EQuality.High);
                }
            }
        }

        // A layout saved in the HUD editor (the widget's SettingWidget, then the editor's apply event) is where
        // the battle panel's widget stands (here in the tutorial battle, which applies it on the editor's event only).
        [Fact]
        public void SavedHudLayout_PlacesTheBattleWidget()
        {
            // The setting is taken outside the server's using, so the finally below resets the
            // saved layout even when the server fails to start.
            SettingWidget jump = (SettingWidget)SettingManager.instance.GetElement(ESettingType.JumpBtn);
            try
            {
                using (GameServerHost server = GameServerTests.StartServer())
                {
                    TutorialBattleTests.EnterTutorial(server);
                    try
                    {
                        // The order matters: position and Apply are set and saved, then the event
                        // is raised. The tutorial battle moves the widget only on that event.
                        jump.Position = new Vector3(120f, 60f, 0f);
                        jump.Apply = true;
                        jump.SaveValue();
                        EventManager.instance.BroadCast(EventID.BattleUISetPanel_ApplyChange);
                        Assert.Equal(new Vector3(120f, 60f, 0f), Widget("BattleMainPanel/BattleRoot/JumpBtn").localPosition);
                    }
                    finally
                    {
                        TutorialBattleTests.LeaveTutorial();
                    }
                }
            }
            finally
            {
                // The saved layout outlasts the test, so it is reset to no position and not
                // applied.
                jump.Apply = false;
                jump.Position = Vector3.zero;
                jump.SaveValue();
            }
        }

        // In a fight, a heal asked for at full hp is refused with its red notice.
        [Fact]
        public void RefusedHeal_ShowsItsNotice_InTheFight()
        {
            using (GameServerHost server = GameServerTests.StartServer())
            {
                TutorialBattleTests.EnterTutorial(server);
                try
                {
                    // UseItem returns false for the refused heal, and its notice still appears in
                    // the top panel.
                    Assert.False(CtiCommoncmd.instance.UseItem(15001));      // a bandage at full hp is refused
                    string tooHigh = StaticDataManager.instance.GetLocalizationText(19402);
                    // Inactive texts are included in the search.
                    Assert.True(GameServerTests.StepUntil(() => Widget("BattleTopPanel").GetComponentsInChildren<Text>(true).Any(t => t.text == tooHigh)));
                }
                finally
                {
                    TutorialBattleTests.LeaveTutorial();
                }
            }
        }
    }
}
