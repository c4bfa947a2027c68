/*
 * Opens the recharge screen with the lobby's models fed straight into ProxyModelManager, with no
 * server. A PlayerPM with cash1 of 100 and empty ShopPM and AdvPM come first, then a ShopPM update
 * with a one-item recharge list. Clicking the item asks the store for its product, while cash1 and
 * the panel's Num both stay at 100.
 */
using Chiji.cache.proxy_model;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.IAP;
using Chiji.Network;
using Chiji.resources;
using Google.Protobuf;
using io.dranonix.common_protocol;
using Io.Dranonix.ChijiProtocol.Pb;
using Io.Dranonix.CommonProtocol.Pb;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using PMDTO = Io.Dranonix.CommonProtocol.Pb.PMPackDTO.Types.PMDTO;
using PMValueDTO = Io.Dranonix.CommonProtocol.Pb.PMPackDTO.Types.PMValueDTO;

namespace Chiji.Tests
{
    // The store, as the recharge screen reaches it.
    public class ServicesTests
    {
        [Fact]
        public void RechargeButton_CallsTheStore_AndLeavesTheCashUnchanged()
        {
            TestGame.Fresh();
            var player = new PMPackDTO { CacheId = ProxyModelIndex.PlayerPM };
            player.Data.Add(new PMDTO { FieldIndex = ProxyModelIndex.PlayerPM_cash1, Value = new PMValueDTO { VInt = 100 } });
            // cash1 of 100 is the value the last two asserts expect to find unchanged.
            ProxyModelManager.instance.HandleMessage(Packet.New((ushort)Channel.E_PM_DATA, player));
            foreach (int model in new[] { ProxyModelIndex.ShopPM, ProxyModelIndex.AdvPM })
            {
                ProxyModelManager.instance.HandleMessage(Packet.New((ushort)Channel.E_PM_DATA, new PMPackDTO { CacheId = model }));
            }

            // as the shop opens it
            UIBase<RechargePanel>.CreateWindow("Exporter/UI/Lobby/Prefabs/RechagePanel");
            // The panel asks for its list on this event, as it does when the shop opens it.
            EventManager.instance.BroadCast(EventID.RechargePanel_Opened);
            TestGame.Frames(1);

            // the lobby's answer to the panel's request for the recharge list
            var list = new RechargeItemsDTO();
            // This single item is the one the test expects to be requested as chiji.gold.60.
            list.Items.Add(new RechargeItemDTO { Rid = 31001, RealMoney = 0.99f, GameMoney = new CashDTO { CashType = 36001, Count = 60 } });
            var answer = new PMUpdatePackDTO { CacheId = ProxyModelIndex.ShopPM };
            // Field 25005 of ShopPM carries the list as serialized bytes in an update.
            answer.Data.Add(new PMUpdatePackDTO.Types.PMUpdateDTO { FieldIndex = 25005, Value = new PMValueDTO { VBytes = list.ToByteString() } });
            ProxyModelManager.instance.HandleMessage(Packet.New((ushort)Channel.E_PM_UPDATE, answer));
            TestGame.Frames(1);

            Transform panel = Singleton<UIWindowManager>.instance.GetWindow("Exporter/UI/Lobby/Prefabs/RechagePanel").transform;
            // The count is taken before the click, so the check counts only this click's request.
            int asked = IAPPurchaser.instance.requestedProductIDs.Count;
            // GridContainer/0 is the cell of the list's only item.
            Assert.True(PointerInput.Click(panel.Find("GridContainer/0/Btn").gameObject));
            TestGame.Frames(1);

            Assert.Equal(asked + 1, IAPPurchaser.instance.requestedProductIDs.Count);
            Assert.Equal("chiji.gold.60", IAPPurchaser.instance.requestedProductIDs[asked]);
            Assert.Equal(100, ProxyModelManager.instance.chijiProxyModelHandler().PlayerPM().cash1);
            Assert.Equal("100", panel.Find("Num").GetComponent<UnityEngine.UI.Text>().text);
        }
    }
}
