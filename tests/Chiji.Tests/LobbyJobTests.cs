using System;
using System.Linq;
using Calrorel.Network;
using Chiji.cache.proxy_model;
using Chiji.Game.Data;
using Chiji.GameServer;
using Chiji.Gameplay;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Network;
using Chiji.resources;
using io.dranonix.chiji.fbs;
using io.dranonix.chiji_protocol;
using Io.Dranonix.ChijiProtocol.Pb;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Chiji.Tests
{
    // Lobby jobs as a player does them: the GameManager's start, the stand-in servers in this process, the panels'
    // own widgets clicked by their paths.
    public class LobbyJobTests
    {
        /// <summary>Boots the game and logs the account in: character creation or the lobby.</summary>
        static GameManager Start(GameServerHost server, string key)
        {
            TestGame.Fresh();
            // The login model is dropped as well, so this login starts from a new LoginModel
            // instance.
            Singleton<LoginModel>.DestroyInstance();
            // Guide progress 1 is set before the GameManager starts, as EnterLobby does for a
            // skipped tutorial. The wait below accepts only character creation or the lobby.
            SettingManager.instance.SetEnum(ESettingType.GuideProgress, 1);
            // The wrapper set before the GameManager exists is read here, so it can be put back
            // after the GameManager's start.
            IRakNetWrapper sockets = RakNetNativeHelper.gNativeHelper;
            GameManager manager = new GameObject("GameManager").AddComponent<GameManager>();
            // When none was set before, the one left after the GameManager's start stays.
            RakNetNativeHelper.gNativeHelper = sockets ?? RakNetNativeHelper.gNativeHelper;   // the fight server's, in this one process
            // Three frames let the GameManager's start run before the login is sent.
            TestGame.Frames(3);
            CheckPing.msFastUrl = server.LoginApi;
            LoginModel.instance.ServerUrl = CheckPing.msFastUrl;
            LoginModel.instance.Login(key);
            // Start leaves the state as it finds it. A new key ends in CreateCharaState and a
            // known one in LobbyState; Boot finishes the first case.
            Assert.True(GameServerTests.StepUntil(() => manager.stateMachine.currentState is CreateCharaState || manager.stateMachine.currentState is LobbyState));
            return manager;
        }

        /// <summary>Boots the game and logs the account in (creating its character the first time): the lobby.</summary>
        static GameManager Boot(GameServerHost server, string key)
        {
            GameManager manager = Start(server, key);
            if (manager.stateMachine.currentState is CreateCharaState)
            {
                // The character is made by sending the create request directly, not through the
                // creation panels. The flag test walks those panels instead.
                CreateCharacterParam create = new CreateCharacterParam { Nickname = "Tester", Gender = GenderType.Boy, Nation = 35001, Phone = "test" };
                CtiLobbyClient.instance.Send(Packet.New((ushort)MessageId.CtLoCharecterCreateC, create), true, null);
            }
            // A later Boot with the same key skips the branch above and must reach the lobby on
            // the login alone.
            Assert.True(GameServerTests.StepUntil(() => manager.stateMachine.currentState is LobbyState));
            // Extra frames let the lobby panels be built before a test clicks their paths.
            TestGame.Frames(3);
            return manager;
        }

        /// <summary>
        /// Paths are relative to the UI root. Find gives null when nothing is at the path, which
        /// Shown and the Null asserts rely on.
        /// </summary>
        static Transform Widget(string path)
        {
            return Singleton<UIWindowManager>.instance.m_uiRoot.transform.Find(path);
        }

        static void Click(string path)
        {
            // Waiting until the widget is shown means a click sent while a panel still loads fails
            // with "no" and the path, not with a null reference.
            Assert.True(GameServerTests.StepUntil(() => Shown(path)), "no " + path);
            // The click must be taken by some handler, and three frames let its effects run.
            Assert.True(PointerInput.Click(Widget(path).gameObject), "nothing took the click on " + path);
            TestGame.Frames(3);
        }

        static void Type(string path, string text)
        {
            // Setting text does not raise onEndEdit, so it is invoked by hand with the same text,
            // as a finished edit would raise it.
            InputField field = Widget(path).GetComponent<InputField>();
            field.text = text;
            field.onEndEdit.Invoke(text);
            TestGame.Frames(1);
        }

        static bool Shown(string path)
        {
            Transform widget = Widget(path);
            // activeInHierarchy means a widget under a hidden parent counts as not shown.
            return widget != null && widget.gameObject.activeInHierarchy;
        }

        static string Text(int id)
        {
            // Texts are compared through the localization table by id, so the asserts hold in any
            // language.
            return Singleton<StaticDataManager>.instance.GetLocalizationText(id);
        }

        // A player quits in a running fight and logs in again; the box "return to it?" waits for the answer:
        // Yes returns to the fight, and after another quit, No gives it up and the player is back in the lobby.
        [Fact]
        public void UnfinishedBattle_TheBoxWaits_YesReturns_NoGivesUp()
        {
            using (GameServerHost server = GameServerTests.StartServer())
            {
                // The key is new on each run, so the first Boot creates the character. The later
                // Boots reuse the key and log the same account in.
                string key = "j09-" + Guid.NewGuid().ToString("N");
                GameManager manager = Boot(server, key);
                Assert.True(GameServerTests.StepUntil(() => CtiLobbyClient.instance.ping < 200));   // else the match asks about the delay
                Click("LobbyPanelNews/Mode/ChiJiBtn");
                Click("LobbyPanelNews/Mode/SoloBtn");
                // Both the client's state and the server's player status must reach the fight. The
                // message shows both when the wait runs out.
                Assert.True(GameServerTests.StepUntil(() => manager.stateMachine.currentState is BattleState && GameServerTests.Player().status == (int)PlayerGameStatus.FIGHT),
                    manager.stateMachine.currentState + " " + GameServerTests.Player().status);

                // Answer 0 (Yes) comes first, because after answer 1 (No) the fight is given up
                // and a later login has nothing to return to. The buttons under ButtonGroup are
                // named by these indices.
                foreach (int answer in new[] { 0, 1 })
                {
                    // Logging out mid-fight leaves the fight unfinished, so the next login asks
                    // about it.
                    GameServerTests.LogOut();
                    manager = Boot(server, key);
                    // The box is told apart by its text, id 18015, because the same MessageBox
                    // widget also shows other questions.
                    Assert.True(GameServerTests.StepUntil(() => Shown("MessageBox") && Widget("MessageBox/ContentText").GetComponent<LocalizationText>().Text == Text(18015)));
                    // Thirty frames pass with no answer. The box must still be up and the client
                    // still in the lobby, not moved on by itself.
                    TestGame.Frames(30);
                    Assert.True(Shown("MessageBox"));
                    Assert.IsType<LobbyState>(manager.stateMachine.currentState);

                    Click("MessageBox/ButtonGroup/" + answer);
                    if (answer == 0)
                    {
                        Assert.True(GameServerTests.StepUntil(() => manager.stateMachine.currentState is BattleState && GameServerTests.Player().status == (int)PlayerGameStatus.FIGHT));
                    }
                    else
                    {
                        // Giving up counts as done once the server has the player in the lobby and
                        // the waiting panel is gone.
                        Assert.True(GameServerTests.StepUntil(() => GameServerTests.Player().status == (int)PlayerGameStatus.LOBBY && !Shown("WaitingPanel")));
                        Assert.IsType<LobbyState>(manager.stateMachine.currentState);
                    }
                }
                GameServerTests.LogOut();
            }
        }
        // The country picker of the character creation closes with it; in the lobby the flag button opens one
        // picker, and its OK changes the nation and the top bar's flag.
        [Fact]
        public void ChangeFlag_OnePickerInTheLobby_ChangesTheNation()
        {
            using (GameServerHost server = GameServerTests.StartServer())
            {
                // Start is used, not Boot, so the character is created through the panels,
                // language choice first.
                GameManager manager = Start(server, "j10-" + Guid.NewGuid().ToString("N"));
                Click("LanguageChoosePanel/ConfirmBtn");
                Type("CreateCharaPanel/NameInput", "Flagger");
                Click("CreateCharaPanel/CreateBtn");
                Click("ChooseCountry/FlagList/2");
                Click("ChooseCountry/BtnSelect");
                Assert.True(GameServerTests.StepUntil(() => manager.stateMachine.currentState is LobbyState));
                TestGame.Frames(3);
                // The widget must be null, not just hidden. The creation picker is gone from the
                // UI root once the lobby is reached.
                Assert.Null(Widget("ChooseCountry"));
                int created = GameServerTests.Player().nation;

                Click("LobbyTopPanelNew/ChooseFlagBtn");
                int pickers = 0;
                // Every root child named ChooseCountry is counted, hidden ones too. A leftover
                // creation picker or a second lobby picker both push the count above one.
                foreach (Transform window in Singleton<UIWindowManager>.instance.m_uiRoot.transform) if (window.name == "ChooseCountry") pickers++;
                Assert.Equal(1, pickers);
                Click("ChooseCountry/FlagList/5");
                // The nation is read from the clicked cell. It must differ from the created one,
                // or the change below could not be seen.
                int chosen = Widget("ChooseCountry/FlagList/5").GetComponent<FlagCell>().country.rid;
                Assert.NotEqual(created, chosen);
                // In the lobby the picker confirms with BtnSelectChange, not the creation's
                // BtnSelect.
                Click("ChooseCountry/BtnSelectChange");
                Assert.True(GameServerTests.StepUntil(() => GameServerTests.Player().nation == chosen));
                // The top bar's flag sprite is named by the nation's rid: rid 35005 gives a sprite
                // named "35005".
                Assert.True(GameServerTests.StepUntil(() => Widget("LobbyTopPanelNew/ChooseFlagBtn").GetComponent<Image>().sprite.name == chosen.ToString()));
                // Here only "not shown" is asserted, so the lobby picker may stay under the root,
                // hidden.
                Assert.False(Shown("ChooseCountry"));
                GameServerTests.LogOut();
            }
        }

        // A new account equips the skill of its free hero and the other free hat; the own avatar wears the hat.
        // The month card's hero is not owned without a card.
        [Fact]
        public void Equip_FreeHerosSkillAndHat_TheAvatarWearsTheHat()
        {
            using (GameServerHost server = GameServerTests.StartServer())
            {
                Boot(server, "j14-" + Guid.NewGuid().ToString("N"));
                StaticDataManager data = Singleton<StaticDataManager>.instance;
                Click("LobbyPanelNews/ShopBtn");
                Click("ShopPanel/TypeList/Agent");
                // The first hero cell is hero 20003, shown with its lock, because a new account
                // does not own it.
                Click("ShopPanel/AgentGrid/0");
                Assert.Equal(Text(data.getAgent(20003).Title), Widget("ShopDescPanel/NameText").GetComponent<LocalizationText>().Text);
                Assert.True(Shown("ShopPanel/AgentGrid/0/LockObj"));

                Click("ShopPanel/TypeList/Skill");
                Click("ShopPanel/ItemGrid/1");
                Assert.Equal(Text(data.getSkill(30002).Title), Widget("ShopDescPanel/NameText").GetComponent<LocalizationText>().Text);
                Click("ShopPanel/TypeList/Hat");
                Click("ShopPanel/ItemGrid/1");
                // The equips are checked only after the shop is left, and only on the server's
                // player record.
                Click("ShopPanel/ReturnBtn");
                Assert.True(GameServerTests.StepUntil(() => GameServerTests.Player().equipSkill == 30002 && GameServerTests.Player().equipHat == 39002));
                // The hat model hangs under the shown hero's HatPoint. "(Clone)" is the suffix
                // Unity gives instantiated copies.
                Assert.True(GameServerTests.StepUntil(() => Widget("LobbyPanelNews/playerMain/PlayerOne/Show_20001(Clone)/HatPoint/Hat_39002_A(Clone)") != null));
                GameServerTests.LogOut();
            }
        }

        // The lobby's avatar (PlayerMainDisplay's ModelRotate on the show camera): a finger dragged across it, where
        // the show camera sees it, turns it with the hat it wears; a drag beside it turns nothing.
        [Fact]
        public void LobbyAvatar_ADragAcrossItTurnsIt_ADragBesideItDoesNot()
        {
            using (GameServerHost server = GameServerTests.StartServer())
            {
                Boot(server, "avatar-" + Guid.NewGuid().ToString("N"));
                Transform avatar = Widget("LobbyPanelNews/playerMain/PlayerOne/Show_20001(Clone)");
                // The drag beside the avatar comes first, so a zero angle proves it turned
                // nothing. After the second drag the angle would already be 90.
                TestGame.Swipe(Widget("LobbyPanelNews/playerMain/PlayerRoot").gameObject, new Vector2(27f, 0f));
                Assert.Equal(0f, Quaternion.Angle(Quaternion.identity, avatar.rotation), 2);
                // A drag of 27 across the avatar turns it by 90 degrees. The angles are compared
                // to two decimal places.
                TestGame.Swipe(avatar.gameObject, new Vector2(27f, 0f));
                Assert.Equal(90f, Quaternion.Angle(Quaternion.identity, avatar.rotation), 2);
                // The hat's rotation equals the avatar's, so the hat turned with it.
                Assert.Equal(0f, Quaternion.Angle(avatar.rotation, avatar.Find("HatPoint").GetChild(0).rotation), 2);
                GameServerTests.LogOut();
            }
        }

        // The day's first silver chest: the buy pop shows its contents and "Free", and opening it costs nothing.
        [Fact]
        public void SilverChest_ThePopShowsItsContentsAndFree_OpeningCostsNothing()
        {
            using (GameServerHost server = GameServerTests.StartServer())
            {
                Boot(server, "j15-" + Guid.NewGuid().ToString("N"));
                Click("LobbyPanelNews/SupplyBtn");
                Click("SupplyPanel/chestFrame/0");
                // The click selects the chest, so the container's selected element is the chest
                // the pop was opened for.
                ShopChest chest = TemplateForContainer<ShopChestContainer, ShopChest>.GetInstance().GetSelectedElement();
                Assert.True(chest.isSilverCoin);
                Assert.Equal(chest.items.Count, Widget("SupplyPanel/goldChestBuy/GridItem").childCount);
                // This keeps the count match above from passing with an empty chest.
                Assert.True(chest.items.Count > 0);
                Assert.Equal(Text(18186), Widget("SupplyPanel/goldChestBuy/siliverText").GetComponent<LocalizationText>().Text);

                int silver = GameServerTests.Player().cash2;
                Click("SupplyPanel/goldChestBuy/confirm");
                // hasFreeChest turning false shows the free opening was used.
                Assert.True(GameServerTests.StepUntil(() => !GameServerTests.Player().hasFreeChest));
                // The check is "at least", not "equal", because the chest's contents may add
                // silver.
                Assert.True(GameServerTests.Player().cash2 >= silver);
                GameServerTests.LogOut();
            }
        }

        // The month card panel opens with the card's offer; Buy goes to the store, which never pays.
        [Fact]
        public void MonthCard_OpensWithTheOffer_BuyCreditsNothing()
        {
            using (GameServerHost server = GameServerTests.StartServer())
            {
                Boot(server, "j20-" + Guid.NewGuid().ToString("N"));
                int gold = GameServerTests.Player().cash1;
                Click("LobbyPanelNews/MonthCardBtn");
                Assert.True(Shown("OrderRewardPanel"));
                Assert.True(Shown("OrderRewardPanel/BuyBtn"));
                // Without a card, Renew and Get stay hidden and only Buy is offered.
                Assert.False(Shown("OrderRewardPanel/RenewBtn"));
                Assert.False(Shown("OrderRewardPanel/GetBtn"));

                Click("OrderRewardPanel/BuyBtn");
                // Ten frames give any purchase reply time to arrive before gold and the discount
                // time are checked.
                TestGame.Frames(10);
                Assert.Equal(gold, GameServerTests.Player().cash1);
                Assert.Equal(0, GameServerTests.Player().mvpDiscountRemainTime);
                GameServerTests.LogOut();
            }
        }

        // The client's welcome notice, the server's gift and a plain mail, each titled its own way; the plain mail
        // (no attachments) shows Delete in its detail; deleting it takes it off the list for good.
        [Fact]
        public void PlainMail_DeleteTakesItOffTheList()
        {
            using (GameServerHost server = GameServerTests.StartServer())
            {
                Boot(server, "j22-" + Guid.NewGuid().ToString("N"));
                Click("LobbyTopPanelNew/MailBtn");
                AllEmailModel mails = TemplateForContainer<AllEmailModel, EmailInfo>.GetInstance();
                int plain = -1;
                // The wait lasts until the list holds a mail of type 11, the plain mail, and keeps
                // its index.
                Assert.True(GameServerTests.StepUntil(() => (plain = mails.GetAllElement().FindIndex(m => m.type == 11)) >= 0));
                // The uid is kept because the list's indices no longer match after the delete.
                int uid = mails.GetAllElement()[plain].uid;
                // The three mails must show three distinct localized titles.
                Assert.Equal(3, mails.GetAllElement().Select(m => Text(m.title)).Distinct().Count());

                // List cells are named by their index in the model's list.
                Click("MailPanel/MailList/" + plain);
                Assert.True(Shown("MailPanel/MessageBox1/BtnDelete"));
                Click("MailPanel/MessageBox1/BtnDelete");
                // The delete counts as done once the proxy model's not-gained-reward list drops
                // the uid. The mail list is checked two frames later.
                Assert.True(GameServerTests.StepUntil(() => !Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().MailDataPM().notGainedRewardMails.NotGainRewardMails.Contains(uid)));
                TestGame.Frames(2);
                Assert.DoesNotContain(mails.GetAllElement(), m => m.uid == uid);
                GameServerTests.LogOut();
            }
        }
    }
}
