using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.WebSockets;
using System.Threading;
using Chiji.cache.proxy_model;
using Chiji.Game.Data;
using io.dranonix.chiji.fbs;
using Chiji.GameServer;
using Chiji.Gameplay;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Network;
using Chiji.resources;
using Google.FlatBuffers;
using Google.Protobuf;
using io.dranonix.common_protocol;
using Io.Dranonix.ChijiProtocol.Pb;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using CC = io.dranonix.chiji_protocol.ChijiChannel;

namespace Chiji.Tests
{
    // The lobby's jobs as a player does them: the GameManager on the player loop, the stand-in servers in this process,
    // clicks on the real panels' widgets (by the paths the host Player uses), results read from the panels.
    public class LobbyFlowTests
    {
        /// <summary>
        /// The UI root's children are the open windows.
        /// </summary>
        internal static Transform UIRoot { get { return UIWindowManager.instance.m_uiRoot.transform; } }

        /// <summary>A widget by path, the Player's way: the top window of that name, then widget names.</summary>
        internal static GameObject Find(string path)
        {
            int slash = path.IndexOf('/');
            string first = slash < 0 ? path : path.Substring(0, slash);
            // Searched from the last child down, so when two windows share a name, the one added
            // later wins. Only the first segment is matched against window names; the rest is a
            // Transform.Find below that window.
            for (int i = UIRoot.childCount - 1; i >= 0; i--)
            {
                Transform w = UIRoot.GetChild(i);
                if (w.name != first) continue;
                Transform t = slash < 0 ? w : w.Find(path.Substring(slash + 1));
                return t == null ? null : t.gameObject;
            }
            return null;
        }

        internal static bool Shown(string path)
        {
            GameObject go = Find(path);
            // activeInHierarchy, so a widget under an inactive parent counts as not shown.
            return go != null && go.activeInHierarchy;
        }

        internal static void Click(string path)
        {
            GameObject go = null;
            // Waits up to 15 s for the widget to exist and be active; go is assigned inside the
            // condition.
            Assert.True(GameServerTests.StepUntil(() => (go = Find(path)) != null && go.activeInHierarchy), "no widget " + path);
            Assert.True(PointerInput.Click(go), "nothing took the click on " + path);
            // One frame so the click's handler has run before the caller reads the result.
            TestGame.Frames(1);
        }

        internal static string Text(string path)
        {
            GameObject go = Find(path);
            Assert.True(go != null, "no widget " + path);
            // Throws if the widget has no Text component.
            return go.GetComponent<Text>().text;
        }

        /// <summary>Every text below a widget.</summary>
        internal static List<string> Texts(string path)
        {
            GameObject go = Find(path);
            // Inactive children's texts are included, so a hidden text also counts. A missing
            // widget gives an empty list.
            return go == null ? new List<string>() : go.GetComponentsInChildren<Text>(true).Select(t => t.text).ToList();
        }

        internal static string Localized(int id)
        {
            return Singleton<StaticDataManager>.instance.GetLocalizationText(id);
        }

        internal static PlayerPM Player() { return GameServerTests.Player(); }

        /// <summary>Lets the game run (the servers answer) for some frames.</summary>
        internal static void Run(int frames)
        {
            // A fixed number of the same steps StepUntil takes. Use it where nothing changes to
            // wait for, such as checking that a refusal took nothing.
            for (int i = 0; i < frames; i++)
            {
                TestGame.Frames(1);
                Thread.Sleep(5);
            }
        }

        internal static void Until(Func<bool> done, string what)
        {
            Assert.True(GameServerTests.StepUntil(done), what);
        }

        internal static GameManager Boot()
        {
            TestGame.Fresh();
            Singleton<LoginModel>.DestroyInstance();
            GameManager manager = new GameObject("GameManager").AddComponent<GameManager>();
            TestGame.Frames(3);
            return manager;
        }

        /// <summary>Boots the game and logs the account of this key in (LoginPanel's call), creating its character when
        /// new; the lobby is open. The tutorial box is taken (guide progress 1) unless asked for.</summary>
        internal static GameManager EnterLobby(GameServerHost server, string key, string name, int guideProgress = 1)
        {
            // Set before Boot. With progress 0 the first lobby entry asks about the tutorial.
            SettingManager.instance.SetEnum(ESettingType.GuideProgress, guideProgress);
            return LogInToLobby(Boot(), server, key, name);
        }

        internal static GameManager LogInToLobby(GameManager manager, GameServerHost server, string key, string name)
        {
            CheckPing.msFastUrl = server.LoginApi;
            LoginModel.instance.ServerUrl = CheckPing.msFastUrl;
            LoginModel.instance.Login(key);
            ItemDataManager.instance.Parse();
            // An existing account goes straight to the lobby; a new one stops at character
            // creation.
            Until(() => manager.stateMachine.currentState is CreateCharaState || manager.stateMachine.currentState is LobbyState, "login");
            if (manager.stateMachine.currentState is CreateCharaState)
            {
                CreateCharacterParam create = new CreateCharacterParam { Nickname = name, Gender = GenderType.Boy, Nation = 35001, Phone = "test" };
                CtiLobbyClient.instance.Send(Packet.New((ushort)MessageId.CtLoCharecterCreateC, create), true, null);
            }
            // The lobby panel must be shown, not just the state entered.
            Until(() => manager.stateMachine.currentState is LobbyState && Shown("LobbyPanelNews"), "lobby");
            Run(10);
            return manager;
        }

        /// <summary>The stand-in servers, and a new account of this name in the lobby, the sign-in panel closed.</summary>
        internal static GameServerHost OpenLobby(string name)
        {
            GameServerHost server = GameServerTests.StartServer();
            // If the lobby entry fails, the server is disposed before the exception goes on. On
            // success the caller owns it and disposes it.
            try
            {
                EnterLobby(server, name + "-" + Guid.NewGuid().ToString("N"), name);
                CloseSignPanel();
                return server;
            }
            catch
            {
                server.Dispose();
                throw;
            }
        }

        internal static void CloseSignPanel()
        {
            // The sign panel does not always come up, so it is closed only when shown.
            if (Shown("SignPanel/ReturnBtn")) Click("SignPanel/ReturnBtn");
        }

        /// <summary>The engine log while the action runs.</summary>
        internal static string Log(Action action)
        {
            StringWriter log = new StringWriter();
            EngineHost.logWriter = log;
            try { action(); }
            finally { EngineHost.logWriter = null; }
            return log.ToString();
        }

        // The notice shows the announcement of the server list's status with its Confirm button; Refresh, once its
        // countdown has run, fetches it again; Confirm (the client's version is the list's) hides the notice. The
        // client reads GameConfig's login address, so the servers take GameConfig's own ports here.
        [Fact]
        public void Notice_ShowsTheAnnouncement_RefreshFetchesItAgain_ConfirmHidesIt()
        {
            using (GameServerHost server = GameServerHost.Start(GameServerHost.DefaultDataFolder, Path.Combine(AppContext.BaseDirectory, "ServerTables.json"), false))
            {
                Boot();
                string announcement = null;
                // The announcement counts only once it is non-empty and the Confirm button is
                // shown.
                Until(() => (announcement = Text("NoticePanel/Text")).Length > 0 && Shown("NoticePanel/ConfirmBtn"), "announcement");
                Assert.DoesNotContain("Network Error", announcement);

                Run(330);   // the refresh's countdown (10 s of game time)
                // PointerInput.Click runs no frame, so the cleared text is read before the answer
                // can come back.
                Assert.True(PointerInput.Click(Find("NoticePanel/RefreshBtn")));
                Assert.Equal(string.Empty, Text("NoticePanel/Text"));   // cleared until the answer comes
                Until(() => Text("NoticePanel/Text") == announcement, "announcement again");

                Click("NoticePanel/ConfirmBtn");
                Assert.False(Shown("NoticePanel"));
                Assert.Equal(server.LoginApi, CheckPing.msFastUrl);   // the ping found the list's zone
            }
        }

        // A new account's first start asks for the language; its Confirm opens the creation panel, whose name,
        // Create and country choice bring the lobby with that name.
        [Fact]
        public void FirstStart_LanguageChoice_OpensCreation_WhichBringsTheLobby()
        {
            using (GameServerHost server = GameServerTests.StartServer())
            {
                SettingManager.instance.SetEnum(ESettingType.GuideProgress, 1);
                GameManager manager = Boot();
                CheckPing.msFastUrl = server.LoginApi;
                Click("LoginPanel/StartBtn");
                Until(() => Shown("LanguageChoosePanel/ConfirmBtn"), "language choice");
                Assert.False(Shown("CreateCharaPanel"));

                Click("LanguageChoosePanel/ConfirmBtn");
                Assert.True(Shown("CreateCharaPanel/NameInput"));
                InputField name = Find("CreateCharaPanel/NameInput").GetComponent<InputField>();
                name.text = "Lena";
                // Setting InputField.text does not raise onEndEdit, so it is raised by hand as
                // when editing ends.
                name.onEndEdit.Invoke(name.text);
                Click("CreateCharaPanel/CreateBtn");
                Click("ChooseCountry/FlagList/2");
                Click("ChooseCountry/BtnSelect");
                Until(() => manager.stateMachine.currentState is LobbyState, "lobby");
                Until(() => Texts("LobbyTopPanelNew/NameText").Contains("Lena"), "name in the lobby");
                GameServerTests.LogOut();
            }
        }

        // The first lobby entry asks about the tutorial; Cancel asks whether to skip, whose Cancel asks again; skipping
        // leaves the lobby; the lobby's guide button then offers the tutorial, and its Confirm enters the tutorial battle.
        [Fact]
        public void TutorialBox_SkipAsksAgain_AndTheGuideButtonEntersTheTutorial()
        {
            using (GameServerHost server = GameServerTests.StartServer())
            {
                GameManager manager = EnterLobby(server, "tutorial-box-" + Guid.NewGuid().ToString("N"), "Tom", 0);
                // Button 1 is Cancel and button 0 is Confirm. The path is: offer, Cancel, skip
                // question, Cancel, offer again, Cancel, skip question, Confirm, after which the
                // guide progress is 1.
                string offer = Localized(80074), skip = Localized(80075);
                Until(() => Shown("MessageBox") && Text("MessageBox/ContentText") == offer, "the tutorial box");
                Click("MessageBox/ButtonGroup/1");
                Assert.Equal(skip, Text("MessageBox/ContentText"));
                Click("MessageBox/ButtonGroup/1");
                Assert.True(Shown("MessageBox"));
                Assert.Equal(offer, Text("MessageBox/ContentText"));
                Click("MessageBox/ButtonGroup/1");
                Click("MessageBox/ButtonGroup/0");
                Assert.False(Shown("MessageBox"));
                Assert.Equal(1, SettingManager.instance.GetEnum(ESettingType.GuideProgress));
                Assert.IsType<LobbyState>(manager.stateMachine.currentState);

                CloseSignPanel();
                Click("LobbyPanelNews/Guide");
                Click("BeforeGuide/ConfirmBtn");
                // Both the state and the framework's stage must say battle.
                Until(() => manager.stateMachine.currentState is BattleState && CtiGameplayFrameworkStage() == Chiji.Game.CtiGameplayFramework.EGameStage.E_GAME_STAGE_BATTLE, "tutorial battle");
                TutorialBattleTests.LeaveTutorial();
            }
        }

        static Chiji.Game.CtiGameplayFramework.EGameStage CtiGameplayFrameworkStage() { return Chiji.Game.CtiGameplayFramework.g_gameStage; }

        // The event panel's sign-in shows the week; another day's cell does nothing, today's cell credits its
        // reward (the reward dialog shows it) once: pressed again after, nothing more comes.
        [Fact]
        public void DailySignIn_TodaysCellCreditsItsRewardOnce_AnotherDaysCellNothing()
        {
            using (GameServerHost server = OpenLobby("Sia"))
            {
                SignRewardInfo first = new SignRewardInfo();
                first.Adapt(StaticDataManager.instance.newSignMap[1]);   // the first week's day 1, as the panel shows it
                int silver = Player().cash2;
                Click("LobbyPanelNews/EventBtn");
                Click("EventPanel/SignBtn");
                // Another day's cell: nothing can be waited for, so a fixed run checks that the
                // silver stays as it was.
                Click("SignPanel/GridRoot/1");
                Run(30);
                Assert.Equal(silver, Player().cash2);

                Click("SignPanel/GridRoot/0");
                Until(() => Player().cash2 != silver, "reward");
                // The exact day-1 count is credited, once.
                Assert.Equal(silver + first.count, Player().cash2);
                Until(() => Shown("GetItemDialog/Grid/0"), "reward dialog");
                Assert.Contains(first.count.ToString(), Texts("GetItemDialog/Grid/0"));

                Click("EventPanel/SignBtn");
                // Today's cell pressed again, then another day's: after 30 frames the silver is
                // still the single reward's.
                Click("SignPanel/GridRoot/0");
                Click("SignPanel/GridRoot/1");
                Run(30);
                Assert.Equal(silver + first.count, Player().cash2);
                Assert.True(Shown("SignPanel/TimeText"));   // the count down to the next day's sign-in
                GameServerTests.LogOut();
            }
        }

        // The profile's bind buttons ask the sign-in stand-ins, which are not available: both stay "Not bound".
        [Fact]
        public void Binding_ReachesTheSignInStandIns_AndTheProfileStaysNotBound()
        {
            using (GameServerHost server = OpenLobby("Ben"))
            {
                // The account was created as a boy, so the profile opens from the male icon.
                Click("LobbyTopPanelNew/NameText/MaleIcon");
                string notBound = Localized(19195);
                Assert.Equal(notBound, Text("LobbyTopPanelNew/PersonRoot/Facebook/BindImage/Info/Text"));
                string log = Log(() =>
                {
                    // The clicks run inside Log, so the sign-in failures are written to the
                    // captured log.
                    Click("LobbyTopPanelNew/PersonRoot/Facebook");
                    Click("LobbyTopPanelNew/PersonRoot/Google");
                    Run(30);
                });
                Assert.Contains("[FacebookCtrl] sign-in failed", log);
                Assert.Contains("[GoogleCtrl] sign-in failed", log);
                Assert.False(Player().facebookBind || Player().googleBind);
                Assert.Equal(notBound, Text("LobbyTopPanelNew/PersonRoot/Facebook/BindImage/Info/Text"));
                Assert.Equal(notBound, Text("LobbyTopPanelNew/PersonRoot/Google/BindImage/Info/Text"));
                GameServerTests.LogOut();
            }
        }

        // The shop's hat tab lists the hats; each cell shows its static price, and selecting it shows its static
        // name in the description.
        [Fact]
        public void Shop_HatTab_CellsShowTheStaticNamesAndPrices()
        {
            using (GameServerHost server = OpenLobby("Sam"))
            {
                StaticDataManager data = Singleton<StaticDataManager>.instance;
                int silver = data.GetGameConfig().Cash2RId;
                Click("LobbyPanelNews/ShopBtn");
                Click("ShopPanel/TypeList/Hat");
                Run(5);
                Transform grid = Find("ShopPanel/ItemGrid").transform;
                int shown = 0;
                for (int i = 0; i < grid.childCount; i++)
                {
                    ShopItemCell cell = grid.GetChild(i).GetComponent<ShopItemCell>();
                    // Inactive cells are pooled and not in the list.
                    if (!cell.gameObject.activeSelf) continue;
                    ShopItem item = data.GetShopItem(cell.info.id);
                    Assert.Equal((int)EShopItemType.Hat, item.ShopItemType);
                    Click("ShopPanel/ItemGrid/" + cell.name);
                    Assert.Equal(Localized(data.getHatInfo(item.ItemID).Title), Text("ShopDescPanel/NameText"));
                    for (int c = 0; c < item.CashLength; c++)
                    {
                        // Owned hats show no price, so prices are compared only for cells not
                        // owned.
                        if (item.Cash(c).Value.CashType == silver && !cell.info.isOwned)
                        {
                            Assert.Equal(item.Cash(c).Value.Count.ToString(), Text("ShopPanel/ItemGrid/" + cell.name + "/MoneyRect/Money1Text"));
                            Assert.Equal(item.Cash(c).Value.Count.ToString(), Text("ShopPanel/PriceRoot/SilverText"));
                        }
                    }
                    shown++;
                }
                // More than one hat must be listed.
                Assert.True(shown > 1, "hats shown: " + shown);
                GameServerTests.LogOut();
            }
        }
    
        /// <summary>The name of the grid's cell whose texts include this one.</summary>
        internal static string CellWith(string grid, string text)
        {
            string found = null;
            // found is assigned inside the condition so its last value is returned.
            Until(() => (found = CellNow(grid, text)) != null, "a cell with " + text + " in " + grid);
            return found;
        }

        /// <summary>The grid's cell showing this text now (cells are rebound when the list changes), or null.</summary>
        internal static string CellNow(string grid, string text)
        {
            GameObject g = Find(grid);
            // A missing grid gives null rather than throwing.
            for (int i = 0; g != null && i < g.transform.childCount; i++)
            {
                Transform c = g.transform.GetChild(i);
                if (c.gameObject.activeSelf && Texts(grid + "/" + c.name).Contains(text)) return c.name;
            }
            return null;
        }

        /// <summary>The goods of each chest opened (ChestPM.getItemTrigger, what the chest's item pop shows).</summary>
        static List<GoodsExchangePackDTO> ChestDrops()
        {
            List<GoodsExchangePackDTO> drops = new List<GoodsExchangePackDTO>();
            // Subscribed before any chest is bought; each opened chest adds one goods pack, and
            // the list keeps growing for the whole test.
            Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[29007].BubbleEventHandler += e => drops.Add((GoodsExchangePackDTO)e.attachData);
            return drops;
        }

        static int[] Currencies()
        {
            GameConfig c = StaticDataManager.instance.GetGameConfig();
            // The order here is the order of the before and after arrays compared below.
            return new[] { c.Cash1RId, c.Cash2RId, c.Cash3RId, c.Cash4RId };
        }

        static int Owned(int rid)
        {
            GameConfig config = StaticDataManager.instance.GetGameConfig();
            // Gold and silver are player fields; other currencies are counted in chipMap, and 0
            // when absent.
            if (rid == config.Cash1RId) return Player().cash1;
            if (rid == config.Cash2RId) return Player().cash2;
            int n;
            return Player().chipMap.TryGetValue(rid, out n) ? n : 0;
        }

        /// <summary>Buys a chest of the supply shop as the player does: the chest's cell, then the pop's confirm.</summary>
        static void BuyChest(string cell)
        {
            Click("SupplyPanel/chestFrame/" + cell);
            Click("SupplyPanel/goldChestBuy/confirm");
        }

        // A supply chest bought with gold takes its price and credits its drop, which the item pop shows;
        // its opening is broadcast and the marquee shows it. The advanced chest costs more gold than is left: refused,
        // nothing taken or given.
        [Fact]
        public void Chest_BoughtAndOpened_CreditsItsDrop_TakesItsPrice_TheMarqueeAnnouncesIt_RefusedWhenCashIsShort()
        {
            using (GameServerHost server = OpenLobby("Cid"))
            {
                List<GoodsExchangePackDTO> drops = ChestDrops();
                ChestShopInfo supply = StaticDataManager.instance.getChestShopInfo(51003);
                int gold = StaticDataManager.instance.GetGameConfig().Cash1RId;
                // The formula below counts this chest's price against gold only.
                Assert.Equal(gold, supply.Cash.Value.CashType);
                Click("LobbyPanelNews/SupplyBtn");
                string cell = CellWith("SupplyPanel/chestFrame", Localized(supply.Title));
                Dictionary<int, int> before = Currencies().ToDictionary(r => r, Owned);

                BuyChest(cell);
                Until(() => drops.Count == 1, "the chest's drop");
                // Single: the drop must hold exactly one goods entry.
                GoodsExchangeDTO drop = drops[0].Goods.Single();
                // A few frames after the drop event so the cash updates have also arrived.
                Run(5);
                foreach (int rid in before.Keys)
                {
                    // Price and drop both apply when the drop is gold itself. For example: 500
                    // gold, a price of 100 and a drop of 20 chips give 400 gold and 20 more chips.
                    int expected = before[rid] - (rid == gold ? supply.Cash.Value.Count : 0) + (rid == drop.Rid ? drop.Count : 0);
                    Assert.Equal(expected, Owned(rid));
                }
                Until(() => Shown("SupplyPanel/ChestItemGet/gridCon/0"), "the item pop");
                Assert.Equal(drop.Count.ToString(), Text("SupplyPanel/ChestItemGet/gridCon/0/NumText"));
                Until(() => Shown("Marquee") && Text("Marquee/Text").Contains("Cid"), "the marquee");

                ChestShopInfo advanced = StaticDataManager.instance.getChestShopInfo(51004);
                // A precondition of the refusal: after the first chest, the gold left is below the
                // advanced chest's price.
                Assert.True(Player().cash1 < advanced.Cash.Value.Count);
                int left = Player().cash1;
                if (Shown("SupplyPanel/ChestItemGet/close")) Click("SupplyPanel/ChestItemGet/close");
                BuyChest(CellWith("SupplyPanel/chestFrame", Localized(advanced.Title)));
                Run(30);
                // No second drop came.
                Assert.Single(drops);
                Assert.Equal(left, Player().cash1);
                GameServerTests.LogOut();
            }
        }

        /// <summary>The stand-in servers with the shipped tables, a new account starting with these goods too.</summary>
        internal static GameServerHost StartServer(int rid, int count)
        {
            string shipped = Path.Combine(AppContext.BaseDirectory, "ServerTables.json");
            string tables = Path.Combine(Path.GetTempPath(), "chiji-tests-tables-" + Guid.NewGuid().ToString("N") + ".json");
            string text = File.ReadAllText(shipped);
            // The shipped file must spell the key exactly as "newAccount": [ with one space. The
            // array must also hold an entry already, since the inserted one ends with a comma. For
            // example, it becomes "newAccount": [ { "rid": 5, "count": 3 }, ...
            int start = text.IndexOf("\"newAccount\": [", StringComparison.Ordinal) + "\"newAccount\": [".Length;
            File.WriteAllText(tables, text.Insert(start, " { \"rid\": " + rid + ", \"count\": " + count + " },"));
            // The temp file is deleted once Start has returned or thrown, so Start must have read
            // it by then.
            try { return GameServerHost.Start(GameServerHost.DefaultDataFolder, tables, true); }
            finally { File.Delete(tables); }
        }

        // The upgrade panel's refine on the backpack tab takes the level's chips and raises the level; the next
        // level's chips are lacking: refused (the box offers the supply shop), nothing taken.
        [Fact]
        public void Refine_RaisesTheLevelAndTakesTheChips_RefusedWithoutChips()
        {
            GameConfig config = StaticDataManager.instance.GetGameConfig();
            BackpackLevelInfo one = StaticDataManager.instance.getBackPackLevelInfo(1);
            // The account starts with exactly level 1's chips, so refining spends them all and the
            // next level lacks them.
            using (GameServerHost server = StartServer(config.Cash4RId, one.Cash.Value.Count))
            {
                EnterLobby(server, "refine-" + Guid.NewGuid().ToString("N"), "Rex");
                CloseSignPanel();
                Assert.Equal(0, Player().backpackLevel);
                Assert.Equal(one.Cash.Value.Count, Owned(config.Cash4RId));
                Click("LobbyPanelNews/UpGradeGate");
                Assert.Equal(one.Cash.Value.Count.ToString(), Text("UpgradePanel/BuyBtn/NumBag"));

                Click("UpgradePanel/BuyBtn");
                Until(() => Player().backpackLevel == 1, "level 1");
                Run(5);
                Assert.Equal(0, Owned(config.Cash4RId));
                Assert.False(Shown("MessageBox"));

                Click("UpgradePanel/BuyBtn");
                // The refusal box shows within the frame Click runs; the fixed run after it checks
                // that nothing was taken.
                Assert.True(Shown("MessageBox"));
                Run(30);
                Assert.Equal(1, Player().backpackLevel);
                Assert.Equal(0, Owned(config.Cash4RId));
                GameServerTests.LogOut();
            }
        }

        // The lobby's rewarded video: the server's ad data is off (AdvDataDTO.Toggle) and the ad stand-in has no
        // video ready, so the button stays hidden (nothing to press, nothing credited).
        [Fact]
        public void RewardedVideo_WithNoVideoReady_StaysHidden()
        {
            using (GameServerHost server = OpenLobby("Vic"))
            {
                Run(30);
                // NotNull first, so a wrong path cannot pass as a hidden button.
                Assert.NotNull(Find("LobbyPanelNews/AdvBtn"));
                Assert.False(Shown("LobbyPanelNews/AdvBtn"));
                GameServerTests.LogOut();
            }
        }

        // The mail with attachments: reading it and receiving credits its goods (the reward box lists them); the
        // panel's receive-all then finds nothing: "Nothing to receive.", nothing credited again.
        [Fact]
        public void MailRewards_AreCreditedOnce()
        {
            using (GameServerHost server = OpenLobby("Mia"))
            {
                int[] before = Currencies().Select(Owned).ToArray();
                Click("LobbyTopPanelNew/MailBtn");
                string mail = null;
                Until(() =>
                {
                    Transform list = Find("MailPanel/MailList").transform;
                    // The loop stops at the first mail whose attachment mark is shown.
                    for (int i = 0; i < list.childCount && mail == null; i++)
                    {
                        if (list.GetChild(i).Find("Attachment").gameObject.activeSelf) mail = list.GetChild(i).name;
                    }
                    return mail != null;
                }, "a mail with attachments");
                Click("MailPanel/MailList/" + mail);
                Click("MailPanel/MessageBox1/BtnConfirm");
                Until(() => !Currencies().Select(Owned).SequenceEqual(before), "the mail's goods");
                Run(5);
                List<string> shown = Texts("MailPanel/MessageBox/ItemList");
                // Each currency's gain, in Currencies' order. Every non-zero gain must appear as a
                // text in the reward box.
                int[] gained = Currencies().Select(Owned).Zip(before, (a, b) => a - b).ToArray();
                Assert.All(gained.Where(g => g != 0), g => Assert.Contains(g.ToString(), shown));
                Click("MailPanel/MessageBox/BtnConfirm");

                int[] after = Currencies().Select(Owned).ToArray();
                Click("MailPanel/BtnReceive");
                Until(() => Shown("MessageBox"), "the box");
                Assert.Equal(Localized(16066), Text("MessageBox/ContentText"));
                Run(30);
                // Receive-all changed no currency.
                Assert.Equal(after, Currencies().Select(Owned).ToArray());
                GameServerTests.LogOut();
            }
        }

        // A chest bought moves the daily task "buy a supply chest" to done, whose Receive adds its activity;
        // with the login task's, the first activity box opens: its reward is credited once, a second press gives nothing.
        [Fact]
        public void DailyTaskProgressAndReward_ThenAnActivityBoxClaimedOnce()
        {
            using (GameServerHost server = OpenLobby("Tia"))
            {
                // Single throws unless exactly one task has that type.
                DailyTask login = StaticDataManager.instance.dailyTaskMap.Values.Single(t => t.Type == (int)DailyTaskType.DailytaskLogin);
                DailyTask chest = StaticDataManager.instance.dailyTaskMap.Values.Single(t => t.Type == (int)DailyTaskType.DailytaskBuychest);
                Click("LobbyPanelNews/EventBtn");
                string grid = "EventPanel/QuestRoot/GridAdapter";
                string cell = CellWith(grid, Localized(chest.Taskname));
                Assert.Equal("0/" + chest.Number, Text(grid + "/" + cell + "/CountWidget/CountText"));
                Assert.False(Shown(grid + "/" + cell + "/ReceiveBtn"));
                Click("EventPanel/ReturnBtn");

                Click("LobbyPanelNews/SupplyBtn");
                BuyChest("0");
                Run(10);
                Click("SupplyPanel/returnBtn");
                Click("LobbyPanelNews/EventBtn");
                // Looked up again because cells are rebound when the list changes.
                Until(() => (cell = CellNow(grid, Localized(chest.Taskname))) != null
                    && Text(grid + "/" + cell + "/CountWidget/CountText") == chest.Number + "/" + chest.Number, "the task done");
                Click(grid + "/" + CellWith(grid, Localized(chest.Taskname)) + "/ReceiveBtn");
                Until(() => Player().dailyActivity == chest.Active, "the task's activity");
                Click(grid + "/" + CellWith(grid, Localized(login.Taskname)) + "/ReceiveBtn");
                // The activity adds up. For example, 20 for the chest task and 10 for the login
                // task give 30, which the panel's ActiveText also shows.
                Until(() => Player().dailyActivity == chest.Active + login.Active, "the login task's activity");
                Assert.Equal((chest.Active + login.Active).ToString(), Text("EventPanel/QuestRoot/DailyWidget/ActiveText"));

                int[] before = Currencies().Select(Owned).ToArray();
                Click("EventPanel/QuestRoot/DailyWidget/BoxRoot/0/Icon");
                Until(() => !Currencies().Select(Owned).SequenceEqual(before), "the box's reward");
                Until(() => Shown("GetItemDialog/Grid/0"), "the reward dialog");
                int[] after = Currencies().Select(Owned).ToArray();
                Click("GetItemDialog/ConfirmBtn");
                // The same box pressed again: the currencies stay as after the first reward.
                Click("EventPanel/QuestRoot/DailyWidget/BoxRoot/0/Icon");
                Run(30);
                Assert.Equal(after, Currencies().Select(Owned).ToArray());
                GameServerTests.LogOut();
            }
        }

        internal static void Type(string path, string text)
        {
            InputField field = Find(path).GetComponent<InputField>();
            field.text = text;
            // onEndEdit raised by hand, as in the creation test.
            field.onEndEdit.Invoke(field.text);
            TestGame.Frames(1);
        }

        /// <summary>The box's text, then its first button (Confirm / Yes).</summary>
        internal static string AnswerBox()
        {
            Until(() => Shown("MessageBox/ButtonGroup/0"), "a box");
            string text = Text("MessageBox/ContentText");
            Click("MessageBox/ButtonGroup/0");
            return text;
        }

        const string Friends = "LobbyPanelNews/FriendPanel";

        /// <summary>The friend panel on one of its tabs (All, Add, Search, Delete).</summary>
        internal static void FriendTab(string tab)
        {
            if (!Shown(Friends)) Click("LobbyTopPanelNew/FriendBtn");
            if (!Shown(Friends)) Click("LobbyTopPanelNew/FriendBtn");   // the button toggles what it last did
            Click(Friends + "/TitleGroup/" + tab);
            Run(5);
        }

        /// <summary>The names in a friend list (AllOrDelete or Add).</summary>
        internal static List<string> FriendNames(string list, params string[] names)
        {
            List<string> shown = new List<string>();
            // The result is not asserted here: after 15 s the last list read is returned and the
            // caller checks it.
            GameServerTests.StepUntil(() =>
            {
                shown.Clear();
                Transform t = Find(Friends + "/" + list).transform;
                for (int i = 0; i < t.childCount; i++)
                {
                    // Empty texts are dropped so only names remain.
                    if (t.GetChild(i).gameObject.activeSelf) shown.AddRange(Texts(Friends + "/" + list + "/" + t.GetChild(i).name).Where(n => n.Length > 0));
                }
                // With names, all of them must be shown. With none, it waits for an empty list.
                return names.All(shown.Contains) && (names.Length > 0 || shown.Count == 0);
            });
            return shown;
        }

        /// <summary>Closes the friend panel (its up button) and logs out.</summary>
        internal static void LeaveFriends()
        {
            if (Shown(Friends + "/UpBtn")) Click(Friends + "/UpBtn");
            GameServerTests.LogOut();
        }

        internal static int NewAccount(GameServerHost server, string key, string name)
        {
            EnterLobby(server, key, name);
            int uid = Player().uid;
            // Logged out so the next account can log in on the same client.
            GameServerTests.LogOut();
            return uid;
        }

        // With two accounts, one at a time: a search of one's own uid or of an unknown uid is refused; a search of
        // the other's uid shows the player, Add sends the request; the other account sees it under Add and accepts;
        // both All lists show the friend; Delete removes it from both.
        [Fact]
        public void Friends_SearchRequestAcceptBothListsDelete_OwnOrUnknownUidRefused()
        {
            using (GameServerHost server = GameServerTests.StartServer())
            {
                string ann = "friend-a-" + Guid.NewGuid().ToString("N"), bea = "friend-b-" + Guid.NewGuid().ToString("N");
                // Bea exists first so her uid can be searched.
                int beaUid = NewAccount(server, bea, "Bea");

                EnterLobby(server, ann, "Ann");
                CloseSignPanel();
                FriendTab("Search");
                Type(Friends + "/Search/InputField", Player().uid.ToString());
                Click(Friends + "/Search/SearchBtn");
                Assert.Equal(Localized(19171), AnswerBox());
                FriendTab("Search");
                // Taken as an unknown uid; the test depends on no account having it.
                Type(Friends + "/Search/InputField", "999999");
                Click(Friends + "/Search/SearchBtn");
                Assert.Equal(Localized(18036), AnswerBox());
                Assert.False(Shown(Friends + "/Search/Contain"));

                FriendTab("Search");
                Type(Friends + "/Search/InputField", beaUid.ToString());
                Click(Friends + "/Search/SearchBtn");
                Until(() => Shown(Friends + "/Search/Contain") && Texts(Friends + "/Search/Friend").Contains("Bea"), "the player found");
                Click(Friends + "/Search/Add");
                Assert.Equal(Localized(18037), AnswerBox());
                Run(10);
                LeaveFriends();

                EnterLobby(server, bea, "Bea");
                CloseSignPanel();
                FriendTab("Add");
                Assert.Contains("Ann", FriendNames("Add", "Ann"));
                // The first row, the only request.
                Click(Friends + "/Add/0/Confirm");
                FriendTab("All");
                Assert.Contains("Ann", FriendNames("AllOrDelete", "Ann"));
                LeaveFriends();

                EnterLobby(server, ann, "Ann");
                CloseSignPanel();
                FriendTab("All");
                Assert.Contains("Bea", FriendNames("AllOrDelete", "Bea"));
                FriendTab("Delete");
                Click(Friends + "/AllOrDelete/0/Delete");
                Assert.Equal(Localized(18039), AnswerBox());
                FriendTab("All");
                Assert.Empty(FriendNames("AllOrDelete"));
                LeaveFriends();

                EnterLobby(server, bea, "Bea");
                CloseSignPanel();
                FriendTab("All");
                Assert.Empty(FriendNames("AllOrDelete"));
                LeaveFriends();
            }
        }

        /// <summary>A second account online beside the one the test drives, at the server level: it logs in at the
        /// stand-in's login API and sends its requests on its own lobby socket (what comes down is read and dropped).</summary>
        internal sealed class OtherAccount : IDisposable
        {
            readonly ClientWebSocket socket = new ClientWebSocket();
            readonly CancellationTokenSource stop = new CancellationTokenSource();
            public readonly int uid;

            public OtherAccount(GameServerHost server, string name)
            {
                using (HttpClient http = new HttpClient())
                {
                    HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, server.LoginApi);
                    request.Headers.Add("UUID", "other-" + Guid.NewGuid().ToString("N"));
                    // The login answers with the uid, the token and the lobby node's address in
                    // one message.
                    LoginResultDTO login = LoginResultDTO.Parser.ParseFrom(http.Send(request).Content.ReadAsByteArrayAsync().Result);
                    uid = login.Uid;
                    // Base64 can hold +, / and =, so the token is URL-encoded before going into
                    // the cookie.
                    socket.Options.SetRequestHeader("Cookie", "TOKEN=" + WebUtility.UrlEncode(Convert.ToBase64String(login.Token.ToByteArray())) + "; PLATFORM_ID=" + uid);
                    socket.ConnectAsync(new Uri("ws://" + login.LobbyNodeAddress.Ip + ":" + login.LobbyNodeAddress.Port + "/"), CancellationToken.None).Wait();
                }
                System.Threading.Tasks.Task.Run(async () =>
                {
                    byte[] buffer = new byte[64 * 1024];
                    // The loop ends when the socket is no longer open or stop is cancelled. The
                    // exception Dispose causes under a pending receive is swallowed.
                    try { while (socket.State == WebSocketState.Open) await socket.ReceiveAsync(new ArraySegment<byte>(buffer), stop.Token); }
                    catch (Exception) { }
                });
                // The lobby login goes before the character creation.
                Send(CC.E_LOBBY_LOGIN, null);
                Send(CC.E_CREATE_CHARACTER, new CreateCharacterParam { Nickname = name, Gender = GenderType.Girl, Nation = 35001, Phone = "test" });
            }

            public void Send(CC channel, IMessage message)
            {
                // A null message sends an empty payload.
                byte[] data = message == null ? new byte[0] : message.ToByteArray();
                FlatBufferBuilder b = new FlatBufferBuilder(64 + data.Length);
                VectorOffset payload = NetMessageI.CreateDataVector(b, data);
                b.Finish(NetMessageI.CreateNetMessageI(b, (short)channel, default(Offset<IdentifyI>), payload).Value);
                // Waited on, so sends never overlap; a ClientWebSocket takes only one send at a
                // time.
                socket.SendAsync(new ArraySegment<byte>(b.SizedByteArray()), WebSocketMessageType.Binary, true, CancellationToken.None).Wait();
            }

            public void Dispose()
            {
                // Cancelled before the socket is disposed, to end the pending receive.
                stop.Cancel();
                socket.Dispose();
            }
        }

        static TeamMateContainer Team() { return TemplateForContainer<TeamMateContainer, TeamPlayer>.GetInstance(); }

        static TeamPM TeamModel() { return Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().TeamPM(); }

        // The friend's invite from the All list reaches the other account, whose answer makes
        // the team; a match with the member not ready is refused; Leave (confirmed) ends the team. The other account's
        // invitation shows the invite box, Join joins its team; Ready marks the player ready; the leader's kick leaves
        // the player alone again.
        [Fact]
        public void Team_InviteAnswerReadyKickLeave_AndAMatchWithAMemberNotReadyIsRefused()
        {
            using (GameServerHost server = GameServerTests.StartServer())
            using (OtherAccount oda = new OtherAccount(server, "Oda"))
            {
                EnterLobby(server, "team-" + Guid.NewGuid().ToString("N"), "Ann");
                CloseSignPanel();
                int ann = Player().uid;
                // Oda's friend request, which Ann accepts under Add.
                oda.Send(CC.E_ADD_INVITATION, new AddInvitationParam { PlayerUId = ann });
                FriendTab("Add");
                FriendNames("Add", "Oda");
                Click(Friends + "/Add/0/Confirm");
                FriendTab("All");
                FriendNames("AllOrDelete", "Oda");

                Click(Friends + "/AllOrDelete/0/Invite");
                Until(() => TeamModel().uid != 0 && TeamModel().leader == ann, "the team made by the invite");
                // The answer must carry the uid of the team the invite made.
                oda.Send(CC.E_TEAM_INVITATION_RESULT, new TeamInvitationResultParam { TeamUId = TeamModel().uid, WhoInviteYou = ann, Answer = true });
                Until(() => Team().IsDoubleTeam(), "the friend in the team");
                Assert.True(Team().IsPlayerLeader());

                if (Shown(Friends + "/UpBtn")) Click(Friends + "/UpBtn");
                Click("LobbyPanelNews/Mode/ChiJiBtn");
                Click("LobbyPanelNews/Mode/DoubleBtn");
                // Oda was never marked ready, so the match is refused and the status stays LOBBY.
                Assert.Equal(Localized(18033), AnswerBox());
                Run(10);
                Assert.Equal((int)io.dranonix.chiji_protocol.PlayerGameStatus.LOBBY, Player().status);

                Click("LeaveTheTeam/TeamRoot/LeaderLeave");
                Assert.Equal(Localized(18032), AnswerBox());
                Until(() => Team().IsSoloTeam(), "alone after leaving");

                oda.Send(CC.E_TEAM_INVITATION, new TeamInvitationParam { WhoYouWantToInvite = ann });
                Until(() => Shown("InvitateMatePanel/JoinBtn"), "the invitation");
                // The name may sit inside a longer text, so both the split words and the whole
                // texts are searched.
                Assert.Contains("Oda", Texts("InvitateMatePanel").SelectMany(t => t.Split(' ')).Concat(Texts("InvitateMatePanel")));
                Click("InvitateMatePanel/JoinBtn");
                Until(() => Team().IsDoubleTeam() && !Team().IsPlayerLeader(), "in the other's team");
                Until(() => Shown("LeaveTheTeam/TeamRoot/Ready"), "the ready button");
                Assert.Equal(Localized(19144), Text("LeaveTheTeam/TeamRoot/Ready/ReadyText"));

                Click("LeaveTheTeam/TeamRoot/Ready");
                Until(() => Team().GetPlayer().isReady, "ready");
                Until(() => Text("LeaveTheTeam/TeamRoot/Ready/ReadyText") == Localized(19184), "the ready text");

                // Oda leads this team, so the kick comes from Oda's socket.
                oda.Send(CC.E_TICK_TEAM_PLAYER, new TickTeamMemberParam { WhoToTick = ann });
                Until(() => Team().IsSoloTeam(), "alone after the kick");
                Until(() => !Shown("LeaveTheTeam/TeamRoot/Ready"), "the ready button hidden");
                GameServerTests.LogOut();
            }
        }

        // The Solo button starts the match (the match widget shows it counting), Cancel takes the player out
        // of it; started again, the match's countdown ends in the fight and the battle state. (A team whose member is
        // not ready is refused in the team test.)
        [Fact]
        public void SoloMatch_StartsAndCancels_ThenRunsToTheBattle()
        {
            // The game is booted before the servers start, in the same order as the fight tests.
            GameManager manager = BattleFlowTests.BootForBattle();
            using (GameServerHost server = GameServerTests.StartServer())
            {
                LogInToLobby(manager, server, "match-" + Guid.NewGuid().ToString("N"), "Max");
                // Below 200 ms the match starts without asking first.
                Until(() => CtiLobbyClient.instance.ping < 200, "the lobby's ping measured");
                Click("LobbyPanelNews/Mode/ChiJiBtn");
                Click("LobbyPanelNews/Mode/SoloBtn");
                Until(() => Shown("LobbyTopPanelNew/MatchRoot/CancelBtn"), "the match widget");
                Assert.True(Shown("LobbyTopPanelNew/MatchRoot/Solo"));
                Assert.Equal((int)io.dranonix.chiji_protocol.PlayerGameStatus.MATCH, Player().status);

                Click("LobbyTopPanelNew/MatchRoot/CancelBtn");
                // Cancelled means both the status back to LOBBY and the match widget hidden; the
                // frames after it check that no battle starts anyway.
                Until(() => Player().status == (int)io.dranonix.chiji_protocol.PlayerGameStatus.LOBBY && !Shown("LobbyTopPanelNew/MatchRoot"), "the match cancelled");
                Run(30);
                Assert.IsType<LobbyState>(manager.stateMachine.currentState);

                Click("LobbyPanelNews/Mode/SoloBtn");
                Until(() => manager.stateMachine.currentState is BattleState, "the battle state");
                Assert.True(Shown("LoadingPanel"));
                BattleFlowTests.LeaveBattle();
            }
        }
}
}
