using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Chiji.cache.proxy_model;
using Chiji.GameServer;
using Chiji.Game.Data;
using Chiji.Network;
using Chiji.resources;
using io.dranonix.chiji.fbs;
using Io.Dranonix.ChijiProtocol.Pb;
using Xunit;
using PMI = Chiji.cache.proxy_model.ProxyModelIndex;

namespace Chiji.Tests
{
    // The stand-in servers in this process (on GameConfig's host, on ports the system finds free), reached through the
    // client's own login, lobby connection and requests, as LoginPanel, CreateCharaPanel and the shop send them.
    public class GameServerTests
    {
        internal static GameServerHost StartServer()
        {
            // With true the servers take ports the system finds free; the notice test passes false
            // to use GameConfig's own ports.
            return GameServerHost.Start(GameServerHost.DefaultDataFolder, Path.Combine(AppContext.BaseDirectory, "ServerTables.json"), true);
        }

        internal static PlayerPM Player()
        {
            return Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().PlayerPM();
        }

        /// <summary>
        /// The condition is tried before any frame, so one already true returns at once. The limit
        /// is 15 s of wall time, not a frame count. The 5 ms sleep gives the servers' threads time
        /// to answer.
        /// </summary>
        internal static bool StepUntil(Func<bool> done)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done())
            {
                if (watch.Elapsed.TotalSeconds > 15) return false;
                TestGame.Frames(1);
                Thread.Sleep(5);
            }
            return true;
        }

        // A private field of a server part, and a call of its private method (the caller holds the lobby's Gate).
        internal static object Private(object o, string field)
        {
            // The lookup covers only the object's own type, so private fields declared on a base
            // type are not found, and a wrong name throws NullReferenceException.
            return o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        internal static object CallPrivate(object o, string name, params object[] args)
        {
            return o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);
        }

        // LoginPanel's path: the login API of the zone the ping picked, LoginModel.Login, the lobby socket, the PlayerPM.
        internal static void LogIn(GameServerHost server)
        {
            TestGame.Fresh();
            Singleton<LoginModel>.DestroyInstance();
            CheckPing.msFastUrl = server.LoginApi;
            LoginModel.instance.ServerUrl = CheckPing.msFastUrl;
            LoginModel.instance.Login("tests-" + Guid.NewGuid().ToString("N"));
            // Waits for the online state, which comes after the lobby socket is up, not just after
            // the HTTP login.
            Assert.True(StepUntil(() => LoginModel.instance.State == LoginModel.ELoginState.E_LOGIN_ST_ONLINE));
        }

        internal static void LogOut()
        {
            CtiLobbyClient.instance.Close();
            // Two frames let the client handle the close before the next test starts.
            TestGame.Frames(2);
        }

        [Fact]
        public void Login_ThenCharacterCreation_ShowsTheGivenNameInThePlayerPM()
        {
            using (GameServerHost server = StartServer())
            {
                LogIn(server);
                Assert.True(Player().createCharacterTrigger);   // a new account has no character yet

                // Nation 35002 differs from the 35001 the other tests send, so the assertion
                // checks the value sent, not a default.
                CreateCharacterParam create = new CreateCharacterParam { Nickname = "Ada", Gender = GenderType.Girl, Nation = 35002, Phone = "test" };
                CtiLobbyClient.instance.Send(Packet.New((ushort)MessageId.CtLoCharecterCreateC, create), true, null);

                Assert.True(StepUntil(() => Player().nickname == "Ada"));
                Assert.False(Player().createCharacterTrigger);
                Assert.Equal(35002, Player().nation);
                LogOut();
            }
        }

        [Fact]
        public void Purchase_TakesTheStaticPrice_AndIsRefusedWhenTheCashIsShort()
        {
            using (GameServerHost server = StartServer())
            {
                LogIn(server);
                StaticDataManager data = Singleton<StaticDataManager>.instance;
                ShopItem parachute = data.GetShopItem(50002);            // 2000 silver
                ShopItem background = data.GetShopItem(50005);           // 2000 silver too
                int silver = data.GetGameConfig().Cash2RId;
                int price = 0;
                // If more than one silver entry exists, the last one wins. With none, price stays
                // 0 and the range check fails, so the price must be positive and affordable.
                for (int i = 0; i < parachute.CashLength; i++) if (parachute.Cash(i).Value.CashType == silver) price = parachute.Cash(i).Value.Count;
                int before = Player().cash2;
                Assert.InRange(price, 1, before);

                CtiCommoncmd.instance.SendBuy(silver, parachute.Rid);
                Assert.True(StepUntil(() => Player().playerOwnedParachute.ContainsKey(parachute.ItemID)));
                Assert.Equal(before - price, Player().cash2);

                // what is left is less than the next price: the server answers with the cash unchanged and no item
                Assert.True(Player().cash2 < price);
                int answers = 0;
                // The refusal is known to have arrived only through the cash2 event it still
                // raises. Subscribing after the first purchase keeps that purchase's event out of
                // the count.
                Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[PMI.PlayerPM_cash2].BubbleEventHandler += e => answers++;
                CtiCommoncmd.instance.SendBuy(silver, background.Rid);
                Assert.True(StepUntil(() => answers > 0));
                Assert.Equal(before - price, Player().cash2);
                Assert.False(Player().playerOwnedParachuteBase.ContainsKey(background.ItemID));
                LogOut();
            }
        }
    }
}
