// Stand-in for the game's servers: the lobby's features (shop, equipment, chests, upgrades, mail, friends, team,
// sign-in, daily tasks, leaderboard, month card, ads, report, marquee) and their proxy models.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Google.Protobuf;
using Io.Dranonix.ChijiProtocol.Pb;
using io.dranonix.chiji.fbs;
using PMI = Chiji.cache.proxy_model.ProxyModelIndex;

namespace Chiji.GameServer
{
    public partial class Lobby
    {
        const int kTeamMaxMembers = 4;

        static ByteString Md5(IMessage m)
        {
            return ByteString.CopyFrom(MD5.HashData(m.ToByteArray()));
        }

        #region shop

        /// <summary>The prices of a shop row, from its static row (ShopItem/ShopSkill/ShopAgent.cash): one per currency.</summary>
        List<Goods> PricesOf(int shopRid)
        {
            List<Goods> prices = new List<Goods>();
            Func<int, CashData?> cash = null;
            int n = 0;
            ShopItem si;
            ShopSkill ss;
            ShopAgent sa;
            if (data.shopItems.TryGetValue(shopRid, out si)) { cash = si.Cash; n = si.CashLength; }
            else if (data.shopSkills.TryGetValue(shopRid, out ss)) { cash = ss.Cash; n = ss.CashLength; }
            else if (data.shopAgents.TryGetValue(shopRid, out sa)) { cash = sa.Cash; n = sa.CashLength; }
            for (int i = 0; i < n; ++i)
            {
                CashData? c = cash(i);
                if (c.HasValue && c.Value.Count > 0)
                {
                    prices.Add(new Goods { rid = c.Value.CashType, count = c.Value.Count });
                }
            }
            return prices;
        }

        ShopItemsDTO ShopItems()
        {
            ShopItemsDTO dto = new ShopItemsDTO();
            IEnumerable<int> rids = data.shopItems.Keys.Concat(data.shopSkills.Keys).Concat(data.shopAgents.Keys).OrderBy(r => r);
            foreach (int rid in rids)
            {
                List<Goods> prices = PricesOf(rid);
                bool free = data.shopAgents.ContainsKey(rid) && data.agents.ContainsKey(data.shopAgents[rid].AgentID)
                    && data.agents[data.shopAgents[rid].AgentID].Equal == 0;
                ShopItemDTO item = new ShopItemDTO { Rid = rid, Status = prices.Count > 0 || free ? 0 : 2 };
                foreach (Goods g in prices)
                {
                    item.Cash.Add(new CashDTO { CashType = g.rid, Count = g.count });
                }
                dto.Items.Add(item);
            }
            return dto;
        }

        PmFields ShopPM(Player p, bool withData)
        {
            ShopItemsDTO items = ShopItems();
            RechargeItemsDTO recharge = RechargeItems();
            PmFields f = new PmFields()
                .Msg(PMI.ShopPM_shopDataMD5, new ShopItems_MD5_DTO { Md5 = Md5(items) })
                .Msg(PMI.ShopPM_rechargeDataMD5, new RechargeItems_MD5_DTO { Md5 = Md5(recharge) });
            if (withData)
            {
                f.Msg(PMI.ShopPM_shopData, items).Msg(PMI.ShopPM_rechargeData, recharge);
            }
            return f;
        }

        void OnFetchShop(Player p, FetchShopDataParam f)
        {
            ShopItemsDTO items = ShopItems();
            PmUpdate u = new PmUpdate(PMI.ShopPM).Msg(PMI.ShopPM_shopDataMD5, new ShopItems_MD5_DTO { Md5 = Md5(items) });
            if (f.NeedData)
            {
                u.Msg(PMI.ShopPM_shopData, items);
            }
            Push(p, u);
        }

        RechargeItemsDTO RechargeItems()
        {
            RechargeItemsDTO dto = new RechargeItemsDTO();
            foreach (RechargeItem r in data.rechargeItems.Values.OrderBy(r => r.Rid))
            {
                bool priced = r.GameMoney.HasValue && r.RealMoney > 0f;
                dto.Items.Add(new RechargeItemDTO
                {
                    Rid = r.Rid,
                    Status = priced ? 0 : 2,
                    RealMoney = r.RealMoney,
                    GameMoney = new CashDTO
                    {
                        CashType = priced ? r.GameMoney.Value.CashType : 0,
                        Count = priced ? r.GameMoney.Value.Count : 0,
                    },
                });
            }
            return dto;
        }

        void OnFetchRecharge(Player p, FetchRechargeDataParam f)
        {
            RechargeItemsDTO items = RechargeItems();
            PmUpdate u = new PmUpdate(PMI.ShopPM).Msg(PMI.ShopPM_rechargeDataMD5, new RechargeItems_MD5_DTO { Md5 = Md5(items) });
            if (f.NeedData)
            {
                u.Msg(PMI.ShopPM_rechargeData, items);
            }
            Push(p, u);
        }

        bool Owns(Player p, int shopRid)
        {
            ShopSkill ss;
            if (data.shopSkills.TryGetValue(shopRid, out ss))
            {
                return p.skills.Contains(ss.SkillID);
            }
            ShopAgent sa;
            if (data.shopAgents.TryGetValue(shopRid, out sa))
            {
                return p.agents.Contains(sa.AgentID);
            }
            return false;
        }

        /// <summary>A purchase: the price in the chosen cash taken, the item given; refused when the cash is short.</summary>
        void OnPurchase(Player p, PurchaseShopItemParam b)
        {
            Goods price = PricesOf(b.ShopItemRId).FirstOrDefault(g => g.rid == b.CashRId);
            if (price == null)
            {
                Log.Warn("lobby: " + p.uid + " shop item " + b.ShopItemRId + " has no price in " + b.CashRId);
                PushCash(p);
                return;
            }
            if (Owns(p, b.ShopItemRId))
            {
                Log.Warn("lobby: " + p.uid + " already owns shop item " + b.ShopItemRId);
                PushCash(p);
                return;
            }
            PmUpdate u = new PmUpdate(PMI.PlayerPM);
            if (!Pay(p, price.rid, price.count, u))
            {
                Log.Info("lobby: " + p.uid + " purchase of " + b.ShopItemRId + " refused: " + p.CashOf(price.rid, data) + " < " + price.count);
                PushCash(p);
                return;
            }
            int itemRid = ShopItemTarget(b.ShopItemRId);
            Give(p, itemRid, 1, u);
            Push(p, u);
            Log.Info("lobby: " + p.uid + " bought " + b.ShopItemRId + " (item " + itemRid + ") for " + price.count + " of " + price.rid);
        }

        int ShopItemTarget(int shopRid)
        {
            ShopItem si;
            if (data.shopItems.TryGetValue(shopRid, out si)) return si.ItemID;
            ShopSkill ss;
            if (data.shopSkills.TryGetValue(shopRid, out ss)) return ss.SkillID;
            ShopAgent sa;
            if (data.shopAgents.TryGetValue(shopRid, out sa)) return sa.AgentID;
            return 0;
        }

        void OnBuyAgent(Player p, BuyAgentParam b)
        {
            Agent a;
            if (!data.agents.TryGetValue(b.AgentRId, out a) || p.agents.Contains(b.AgentRId))
            {
                Log.Warn("lobby: " + p.uid + " cannot buy agent " + b.AgentRId);
                return;
            }
            int count = b.CashRId == Config.Cash1RId ? a.Cash1 : b.CashRId == Config.Cash2RId ? a.Cash2 : 0;
            if (count <= 0)
            {
                Log.Warn("lobby: agent " + b.AgentRId + " is not sold for " + b.CashRId);
                PushCash(p);
                return;
            }
            PmUpdate u = new PmUpdate(PMI.PlayerPM);
            if (!Pay(p, b.CashRId, count, u))
            {
                Log.Info("lobby: " + p.uid + " agent " + b.AgentRId + " refused: cash short");
                PushCash(p);
                return;
            }
            GiveAgent(p, b.AgentRId, u);
            Push(p, u);
        }

        #endregion

        #region equipment

        void OnEquipParachute(Player p, EquipParachuteParam e)
        {
            bool baseOk = e.ParachuteBaseRId == Config.DefaultParachuteBase || p.ownedParachuteBase.ContainsKey(e.ParachuteBaseRId);
            bool patternOk = e.ParachuteRId == Config.DefaultParachute || p.ownedParachute.ContainsKey(e.ParachuteRId);
            if (!baseOk || !patternOk)
            {
                Log.Warn("lobby: " + p.uid + " does not own parachute " + e.ParachuteBaseRId + "/" + e.ParachuteRId);
                return;
            }
            p.parachuteBase = e.ParachuteBaseRId;
            p.parachute = e.ParachuteRId;
            Push(p, new PmUpdate(PMI.PlayerPM).Msg(PMI.PlayerPM_equipParachute, new EquipParachuteDTO { ParachuteBaseRId = p.parachuteBase, ParachuteRId = p.parachute }));
        }

        void OnEquipHat(Player p, EquipHatParam e)
        {
            if (e.HatRId != Config.DefaultHat && e.HatRId != Config.DefaultHat2 && !p.ownedHat.ContainsKey(e.HatRId))
            {
                Log.Warn("lobby: " + p.uid + " does not own hat " + e.HatRId);
                return;
            }
            p.equipHat = e.HatRId;
            PmUpdate u = new PmUpdate(PMI.PlayerPM).Int(PMI.PlayerPM_equipHat, p.equipHat);
            if (p.equipHat > p.bestHat)
            {
                p.bestHat = p.equipHat;
                u.Int(PMI.PlayerPM_bestHat, p.bestHat);
            }
            Push(p, u);
            TeamMemberChanged(p);
        }

        void OnEquipBackpack(Player p, EquipBackpackParam e)
        {
            if (e.BackpackRId != Config.DefaultBackpack && e.BackpackRId != Config.DefaultBackpack2 && !p.ownedBackpack.ContainsKey(e.BackpackRId))
            {
                Log.Warn("lobby: " + p.uid + " does not own backpack " + e.BackpackRId);
                return;
            }
            p.equipBackpack = e.BackpackRId;
            PmUpdate u = new PmUpdate(PMI.PlayerPM).Int(PMI.PlayerPM_equipBackpack, p.equipBackpack);
            if (p.equipBackpack > p.bestBackpack)
            {
                p.bestBackpack = p.equipBackpack;
                u.Int(PMI.PlayerPM_bestBackpack, p.bestBackpack);
            }
            Push(p, u);
            TeamMemberChanged(p);
        }

        void OnSwitchAgent(Player p, SwitchAgentParam s)
        {
            if (!p.agents.Contains(s.AgentRId))
            {
                Log.Warn("lobby: " + p.uid + " does not own agent " + s.AgentRId);
                return;
            }
            p.equipAgent = s.AgentRId;
            Push(p, new PmUpdate(PMI.PlayerPM).Int(PMI.PlayerPM_equipAgent, p.equipAgent));
            TeamMemberChanged(p);
        }

        void OnSwitchSkill(Player p, SwitchSkillParam s)
        {
            if (!p.skills.Contains(s.SkillRId))
            {
                Log.Warn("lobby: " + p.uid + " does not own skill " + s.SkillRId);
                return;
            }
            ShopSkill row = data.shopSkills.Values.FirstOrDefault(x => x.SkillID == s.SkillRId);
            bool passive = row.ByteBuffer != null && row.ShopSkillType == (int)EShopItemType.SkillPassive;
            PmUpdate u = new PmUpdate(PMI.PlayerPM);
            if (passive)
            {
                p.equipPassiveSkill = s.SkillRId;
                u.Int(PMI.PlayerPM_equipPassiveSkill, p.equipPassiveSkill);
            }
            else
            {
                p.equipSkill = s.SkillRId;
                u.Int(PMI.PlayerPM_equipSkill, p.equipSkill);
            }
            Push(p, u);
        }

        void OnLevelUp(Player p, bool hat)
        {
            int next = (hat ? p.hatLevel : p.backpackLevel) + 1;
            CashData? cost = null;
            HatLevelInfo hl;
            BackpackLevelInfo bl;
            if (hat && data.hatLevels.TryGetValue(next, out hl)) cost = hl.Cash;
            if (!hat && data.backpackLevels.TryGetValue(next, out bl)) cost = bl.Cash;
            if (cost == null)
            {
                Log.Warn("lobby: " + p.uid + " " + (hat ? "hat" : "backpack") + " level " + next + " does not exist");
                return;
            }
            PmUpdate u = new PmUpdate(PMI.PlayerPM);
            if (!Pay(p, cost.Value.CashType, cost.Value.Count, u))
            {
                Log.Info("lobby: " + p.uid + " upgrade refused: cash short");
                PushCash(p);
                return;
            }
            if (hat)
            {
                p.hatLevel = next;
                u.Int(PMI.PlayerPM_hatLevel, next);
            }
            else
            {
                p.backpackLevel = next;
                u.Int(PMI.PlayerPM_backpackLevel, next);
            }
            Push(p, u);
        }

        #endregion

        #region chests

        PmFields ChestPM(Player p)
        {
            return new PmFields()
                .Int(PMI.ChestPM_chestShopFreshTime, p.chestShopFreshTime)
                .Elements(PMI.ChestPM_chestShopItems, p.chestShop.Select(rid => ChestItem(p, rid)))
                .Bool(PMI.ChestPM_getChestTrigger, false)
                .Bool(PMI.ChestPM_getItemTrigger, false);
        }

        /// <summary>A chest's price: its static row's cash (ChestShopInfo.cash).</summary>
        Goods ChestPrice(int rid)
        {
            ChestShopInfo chest;
            if (!data.chests.TryGetValue(rid, out chest) || !chest.Cash.HasValue)
            {
                return null;
            }
            return new Goods { rid = chest.Cash.Value.CashType, count = chest.Cash.Value.Count };
        }

        /// <summary>The day's first silver chest is free.</summary>
        bool FreeChest(Player p, Goods price)
        {
            return p.hasFreeChest && price.rid == Config.Cash2RId;
        }

        PmFields ChestItem(Player p, int rid)
        {
            Goods price = ChestPrice(rid);
            return new PmFields()
                .Int(PMI.ChestPM_chestShopItems_rid, rid)
                .Msg(PMI.ChestPM_chestShopItems_data, new ChestShopItemDTO
                {
                    Cash = new CashDTO { CashType = price != null ? price.rid : 0, Count = price == null ? -1 : FreeChest(p, price) ? 0 : price.count },
                });
        }

        void RefreshChestShop(Player p)
        {
            p.chestShop.Clear();
            p.chestShop.AddRange(data.chests.Keys.OrderBy(r => data.chests[r].Sort));
            p.chestShopFreshTime = Now() + tables.chestShopFreshSeconds;
        }

        void OnChestFetch(Player p)
        {
            if (Now() >= p.chestShopFreshTime)
            {
                RefreshChestShop(p);
            }
            p.connection.SendPm(ChestPM(p), PMI.ChestPM);
        }

        void OnChestDailyUpdate(Player p)
        {
            if (Now() >= p.chestShopFreshTime)
            {
                RefreshChestShop(p);
                p.connection.SendPm(ChestPM(p), PMI.ChestPM);
            }
            else
            {
                Push(p, new PmUpdate(PMI.ChestPM).Int(PMI.ChestPM_chestShopFreshTime, p.chestShopFreshTime));
            }
        }

        /// <summary>Buys a chest (the day's free one costs nothing) and opens it: one drop drawn by the chest's weights.</summary>
        void OnChestBuy(Player p, ChestBuyParam b)
        {
            ChestShopInfo chest;
            Goods price;
            if (!data.chests.TryGetValue(b.ShopItemRId, out chest) || (price = ChestPrice(b.ShopItemRId)) == null)
            {
                Log.Warn("lobby: " + p.uid + " unknown chest " + b.ShopItemRId);
                return;
            }
            PmUpdate u = new PmUpdate(PMI.PlayerPM);
            bool free = FreeChest(p, price);
            if (!free && (b.CashRId != price.rid || !Pay(p, price.rid, price.count, u)))
            {
                Log.Info("lobby: " + p.uid + " chest " + b.ShopItemRId + " refused: cash short");
                PushCash(p);
                return;
            }
            if (free)
            {
                p.hasFreeChest = false;
                u.Bool(PMI.PlayerPM_hasFreeChest, false);
                p.connection.SendPm(ChestPM(p), PMI.ChestPM);
            }
            int total = 0;
            for (int i = 0; i < chest.ChestRandomLength; ++i) total += chest.ChestRandom(i).Value.Weight;
            int roll = total > 0 ? m_random.Next(total) : 0;
            int drop = 0;
            for (int i = 0; i < chest.ChestRandomLength; ++i)
            {
                ChestRandom r = chest.ChestRandom(i).Value;
                if (roll < r.Weight)
                {
                    drop = r.ItemID;
                    break;
                }
                roll -= r.Weight;
            }
            GoodsExchangePackDTO got = new GoodsExchangePackDTO();
            if (drop != 0)
            {
                int count;
                if (!tables.chestDropCount.TryGetValue(drop, out count)) count = 1;
                got = GiveAll(p, new[] { new Goods { rid = drop, count = count } }, u);
            }
            Push(p, u);
            Push(p, new PmUpdate(PMI.ChestPM)
                .Trigger(PMI.ChestPM_getChestTrigger, true, new GetChestDTO { ChestId = b.ShopItemRId })
                .Trigger(PMI.ChestPM_getItemTrigger, true, got));
            Progress(p, DailyTaskType.DailytaskBuychest, 1, true);
            if (tables.marqueeChests.Contains(b.ShopItemRId))
            {
                Marquee(tables.marqueeChestNotice, p.nickname);
            }
        }

        #endregion

        #region mail

        RewardMailsDTO RewardMails(Player p)
        {
            RewardMailsDTO dto = new RewardMailsDTO();
            foreach (MailState m in p.mails)
            {
                dto.Mails.Add(MailDto(m));
            }
            return dto;
        }

        MailDTO MailDto(MailState m)
        {
            MailDTO d = new MailDTO { Uid = m.uid, Rid = m.rid, IsTemplate = true, EffectTime = m.effectTime, Attach = new GoodsExchangePackDTO() };
            MailTemplate t;
            if (data.mailTemplates.TryGetValue(m.rid, out t))
            {
                d.Title = data.Text(t.Title, 0) ?? string.Empty;
                d.Content = data.Text(t.Overview, 0) ?? string.Empty;
            }
            foreach (Goods g in m.attach)
            {
                d.Attach.Goods.Add(new GoodsExchangeDTO { Rid = g.rid, Count = g.count });
            }
            return d;
        }

        NotGainRewardMailsDTO NotGained(Player p)
        {
            NotGainRewardMailsDTO dto = new NotGainRewardMailsDTO();
            dto.NotGainRewardMails.AddRange(p.mails.Where(m => !m.gained).Select(m => m.uid));
            return dto;
        }

        PmFields MailElement(MailState m)
        {
            return new PmFields()
                .Int(PMI.MailDataPM_mails_uid, m.uid)
                .Int(PMI.MailDataPM_mails_status, m.gained ? 1 : 0)
                .Msg(PMI.MailDataPM_mails_data, MailDto(m));
        }

        PmFields MailPM(Player p)
        {
            RewardMailsDTO mails = RewardMails(p);
            return new PmFields()
                .Elements(PMI.MailDataPM_mails, p.mails.Select(MailElement))
                .Int(PMI.MailDataPM_unread, p.mails.Count(m => !m.gained))
                .Msg(PMI.MailDataPM_rewardMailDataMD5, new RewardMails_MD5_DTO { Md5 = Md5(mails) })
                .Msg(PMI.MailDataPM_rewardMailData, mails)
                .Msg(PMI.MailDataPM_notGainedRewardMails, NotGained(p));
        }

        void OnFetchMail(Player p, FetchRewardMailDataParam f)
        {
            RewardMailsDTO mails = RewardMails(p);
            PmUpdate u = new PmUpdate(PMI.MailDataPM)
                .Msg(PMI.MailDataPM_rewardMailDataMD5, new RewardMails_MD5_DTO { Md5 = Md5(mails) })
                .Msg(PMI.MailDataPM_notGainedRewardMails, NotGained(p))
                .Int(PMI.MailDataPM_unread, p.mails.Count(m => !m.gained));
            if (f.NeedData)
            {
                u.Msg(PMI.MailDataPM_rewardMailData, mails);
            }
            Push(p, u);
        }

        void OnGainMail(Player p, GainRewardMailParam g)
        {
            MailState m = p.mails.FirstOrDefault(x => x.uid == g.RewardToGain);
            if (m == null || m.gained)
            {
                Log.Warn("lobby: " + p.uid + " mail " + g.RewardToGain + (m == null ? " does not exist" : " already gained"));
                return;
            }
            m.gained = true;
            PmUpdate u = new PmUpdate(PMI.PlayerPM);
            GoodsExchangePackDTO got = GiveAll(p, m.attach, u);
            Push(p, u);
            Push(p, new PmUpdate(PMI.MailDataPM)
                .Int(PMI.MailDataPM_mails_status, 1, m.uid)
                .Int(PMI.MailDataPM_unread, p.mails.Count(x => !x.gained))
                .Msg(PMI.MailDataPM_notGainedRewardMails, NotGained(p))
                .Trigger(PMI.MailDataPM_mailGainTrigger, true, got));
        }

        #endregion

        #region friends

        // the client's Friend.FriendState
        const int kFriendOnline = 0;
        const int kFriendBusy = 1;
        const int kFriendOffline = 2;

        int FriendState(Player o)
        {
            if (o.connection == null || !o.connection.IsOpen) return kFriendOffline;
            if (o.status != Player.kStatusLobby || o.team != null) return kFriendBusy;
            return kFriendOnline;
        }

        PmFields FriendElement(Player o)
        {
            return new PmFields()
                .Int(PMI.SNSDataPM_friends_uid, o.uid)
                .Msg(PMI.SNSDataPM_friends_status, new SNSFriendStatusDTO { Status = FriendState(o) })
                .Msg(PMI.SNSDataPM_friends_data, o.Portrait());
        }

        PmFields InvitationElement(Player o)
        {
            return new PmFields()
                .Int(PMI.SNSDataPM_invitation_uid, o.uid)
                .Msg(PMI.SNSDataPM_invitation_data, o.Portrait());
        }

        PmFields SnsPM(Player p)
        {
            return new PmFields()
                .Elements(PMI.SNSDataPM_friends, p.friends.Select(Find).Where(o => o != null).Select(FriendElement))
                .Elements(PMI.SNSDataPM_invitation, p.invitations.Select(Find).Where(o => o != null).Select(InvitationElement));
        }

        void NotifyFriendsOfState(Player p)
        {
            foreach (int f in p.friends)
            {
                Player o = Find(f);
                if (o != null && o.connection != null)
                {
                    Push(o, new PmUpdate(PMI.SNSDataPM).Msg(PMI.SNSDataPM_friends_status, new SNSFriendStatusDTO { Status = FriendState(p) }, p.uid));
                }
            }
        }

        void OnQueryPlayer(Player p, QueryPlayerByUIdParam q)
        {
            Player o = Find(q.PlayerUId);
            QueryPlayerByUIdAck ack = o != null && o.created
                ? new QueryPlayerByUIdAck { PlayerUId = o.uid, Portrait = o.Portrait() }
                : new QueryPlayerByUIdAck { PlayerUId = -1, Portrait = new PlayerPortraitDTO() };
            p.connection.Send((int)io.dranonix.chiji_protocol.ChijiChannel.E_QUERY_PLAYER_BY_UID, ack);
        }

        /// <summary>A friend request: it lands in the target's invitations.</summary>
        void OnAddInvitation(Player p, AddInvitationParam a)
        {
            Player o = Find(a.PlayerUId);
            if (o == null || o == p || !o.created || p.friends.Contains(o.uid) || o.invitations.Contains(p.uid))
            {
                Log.Warn("lobby: " + p.uid + " friend request to " + a.PlayerUId + " not possible");
                return;
            }
            if (p.invitations.Contains(o.uid))
            {
                // both asked: they are friends
                MakeFriends(p, o);
                return;
            }
            o.invitations.Add(p.uid);
            Push(o, new PmUpdate(PMI.SNSDataPM).Add(PMI.SNSDataPM_invitation, InvitationElement(p)));
        }

        void MakeFriends(Player p, Player o)
        {
            if (p.invitations.Remove(o.uid))
            {
                Push(p, new PmUpdate(PMI.SNSDataPM).Remove(PMI.SNSDataPM_invitation, o.uid));
            }
            if (o.invitations.Remove(p.uid))
            {
                Push(o, new PmUpdate(PMI.SNSDataPM).Remove(PMI.SNSDataPM_invitation, p.uid));
            }
            if (!p.friends.Contains(o.uid)) p.friends.Add(o.uid);
            if (!o.friends.Contains(p.uid)) o.friends.Add(p.uid);
            Push(p, new PmUpdate(PMI.SNSDataPM).Add(PMI.SNSDataPM_friends, FriendElement(o)));
            Push(o, new PmUpdate(PMI.SNSDataPM).Add(PMI.SNSDataPM_friends, FriendElement(p)));
        }

        /// <summary>Accepting a friend request.</summary>
        void OnAddFriend(Player p, AddFriendParam a)
        {
            Player o = Find(a.PlayerUId);
            if (o == null || !p.invitations.Contains(a.PlayerUId))
            {
                Log.Warn("lobby: " + p.uid + " has no friend request of " + a.PlayerUId);
                return;
            }
            MakeFriends(p, o);
        }

        void OnRemoveInvitation(Player p, RemoveInvitationParam r)
        {
            if (p.invitations.Remove(r.PlayerUId))
            {
                Push(p, new PmUpdate(PMI.SNSDataPM).Remove(PMI.SNSDataPM_invitation, r.PlayerUId));
            }
        }

        void OnRemoveFriend(Player p, RemoveFriendParam r)
        {
            Player o = Find(r.PlayerUId);
            if (p.friends.Remove(r.PlayerUId))
            {
                Push(p, new PmUpdate(PMI.SNSDataPM).Remove(PMI.SNSDataPM_friends, r.PlayerUId));
            }
            if (o != null && o.friends.Remove(p.uid))
            {
                Push(o, new PmUpdate(PMI.SNSDataPM).Remove(PMI.SNSDataPM_friends, p.uid));
            }
        }

        #endregion

        #region team

        PmFields MemberElement(Player m)
        {
            return new PmFields()
                .Int(PMI.TeamPM_member_uid, m.uid)
                .Msg(PMI.TeamPM_member_data, new TeamMemberDTO { Portrait = m.Portrait() })
                .Bool(PMI.TeamPM_member_isReady, m.ready)
                .Int(PMI.TeamPM_member_equipHat, m.equipHat)
                .Int(PMI.TeamPM_member_equipBackpack, m.equipBackpack)
                .Int(PMI.TeamPM_member_equipAgent, m.equipAgent);
        }

        PmFields TeamPM(Player p)
        {
            PmFields f = new PmFields()
                .Bool(PMI.TeamPM_teamInvitationTrigger, false)
                .Bool(PMI.TeamPM_teamInvitationResultTrigger, false);
            if (p.team == null)
            {
                return f.Int(PMI.TeamPM_uid, 0).Int(PMI.TeamPM_leader, 0);
            }
            return f.Int(PMI.TeamPM_uid, p.team.uid)
                .Int(PMI.TeamPM_leader, p.team.leader)
                .Elements(PMI.TeamPM_member, p.team.members.Select(MemberElement));
        }

        void SendTeam(Player p)
        {
            if (p.connection != null)
            {
                p.connection.SendPm(TeamPM(p), PMI.TeamPM);
            }
        }

        void TeamMemberChanged(Player p)
        {
            if (p.team == null)
            {
                // alone: the own avatar is drawn from the team model too (TeamMateContainer)
                SendTeam(p);
                return;
            }
            foreach (Player m in p.team.members)
            {
                Push(m, new PmUpdate(PMI.TeamPM).Add(PMI.TeamPM_member, MemberElement(p)));
            }
        }

        void OnTeamInvitation(Player p, TeamInvitationParam t)
        {
            Player o = Find(t.WhoYouWantToInvite);
            if (o == null || o == p || o.connection == null || o.status != Player.kStatusLobby || p.status != Player.kStatusLobby
                || (p.team != null && (p.team.members.Count >= kTeamMaxMembers || p.team.members.Contains(o))))
            {
                Log.Warn("lobby: " + p.uid + " cannot invite " + t.WhoYouWantToInvite);
                Push(p, new PmUpdate(PMI.TeamPM).Trigger(PMI.TeamPM_teamInvitationResultTrigger, true,
                    new TeamInvitationResultDTO { WhoYouWantToInvite = t.WhoYouWantToInvite, Answer = false }));
                return;
            }
            if (p.team == null)
            {
                Team team = new Team { uid = m_nextTeam++, leader = p.uid };
                team.members.Add(p);
                m_teams.Add(team.uid, team);
                p.team = team;
                p.ready = false;
                SendTeam(p);
                NotifyFriendsOfState(p);
            }
            Push(o, new PmUpdate(PMI.TeamPM).Trigger(PMI.TeamPM_teamInvitationTrigger, true,
                new TeamInvitationDTO { WhoInviteYou = p.uid, TeamUId = p.team.uid, Portrait = p.Portrait() }));
        }

        void OnTeamInvitationResult(Player p, TeamInvitationResultParam r)
        {
            Player inviter = Find(r.WhoInviteYou);
            Team team;
            bool ok = r.Answer && inviter != null && m_teams.TryGetValue(r.TeamUId, out team) && team.members.Contains(inviter)
                && team.members.Count < kTeamMaxMembers && !team.members.Contains(p) && p.status == Player.kStatusLobby;
            if (inviter != null)
            {
                Push(inviter, new PmUpdate(PMI.TeamPM).Trigger(PMI.TeamPM_teamInvitationResultTrigger, true,
                    new TeamInvitationResultDTO { WhoYouWantToInvite = p.uid, Answer = ok }));
            }
            if (!ok)
            {
                return;
            }
            team = m_teams[r.TeamUId];
            if (p.team != null)
            {
                LeaveTeam(p);
            }
            p.team = team;
            p.ready = false;
            foreach (Player m in team.members)
            {
                Push(m, new PmUpdate(PMI.TeamPM).Add(PMI.TeamPM_member, MemberElement(p)));
            }
            team.members.Add(p);
            SendTeam(p);
            NotifyFriendsOfState(p);
        }

        void LeaveTeam(Player p)
        {
            Team team = p.team;
            CancelMatch(p);
            team.members.Remove(p);
            p.team = null;
            p.ready = false;
            SendTeam(p);
            if (team.members.Count <= 1)
            {
                // a team of one is no team
                foreach (Player m in team.members.ToList())
                {
                    m.team = null;
                    m.ready = false;
                    SendTeam(m);
                    NotifyFriendsOfState(m);
                }
                m_teams.Remove(team.uid);
            }
            else
            {
                PmUpdate u = new PmUpdate(PMI.TeamPM).Remove(PMI.TeamPM_member, p.uid);
                if (team.leader == p.uid)
                {
                    team.leader = team.members[0].uid;
                    u.Int(PMI.TeamPM_leader, team.leader);
                }
                foreach (Player m in team.members)
                {
                    Push(m, u);
                }
            }
            NotifyFriendsOfState(p);
        }

        void OnTick(Player p, TickTeamMemberParam t)
        {
            Player o = Find(t.WhoToTick);
            if (p.team == null || p.team.leader != p.uid || o == null || o == p || o.team != p.team)
            {
                Log.Warn("lobby: " + p.uid + " cannot remove " + t.WhoToTick + " from a team");
                return;
            }
            LeaveTeam(o);
        }

        void SetReady(Player p, bool ready)
        {
            if (p.team == null)
            {
                return;
            }
            p.ready = ready;
            foreach (Player m in p.team.members)
            {
                Push(m, new PmUpdate(PMI.TeamPM).Bool(PMI.TeamPM_member_isReady, ready, p.uid));
            }
        }

        #endregion

        #region sign-in, daily tasks

        /// <summary>
        /// Sign-in: the first week follows NewSignReward (record 0..7), later weeks SignReward (record 10 + day);
        /// one per day, the next possible at the next midnight.
        /// </summary>
        void OnSign(Player p)
        {
            int now = Now();
            if (now < p.signRewardFreshTime)
            {
                Log.Warn("lobby: " + p.uid + " has signed in today");
                return;
            }
            int day;
            List<Goods> goods = new List<Goods>();
            if (p.signRewardRecord < 7)
            {
                day = p.signRewardRecord + 1;
                NewSignReward r = data.newSignRewards.FirstOrDefault(x => x.Day == day);
                for (int i = 0; r.ByteBuffer != null && i < r.ChestDropLength; ++i)
                {
                    goods.Add(new Goods { rid = r.ChestDrop(i).Value.DropID, count = r.ChestDrop(i).Value.Count });
                }
                p.signRewardRecord = day;
            }
            else
            {
                day = p.signRewardRecord >= 10 && p.signRewardRecord < 17 ? p.signRewardRecord - 10 + 1 : 1;
                SignReward r = data.signRewards.FirstOrDefault(x => x.Day == day);
                for (int i = 0; r.ByteBuffer != null && i < r.ChestDropLength; ++i)
                {
                    goods.Add(new Goods { rid = r.ChestDrop(i).Value.DropID, count = r.ChestDrop(i).Value.Count });
                }
                p.signRewardRecord = 10 + day;
            }
            p.signRewardFreshTime = NextMidnight();
            PmUpdate u = new PmUpdate(PMI.PlayerPM);
            GoodsExchangePackDTO got = GiveAll(p, goods, u);
            u.Int(PMI.PlayerPM_signRewardRecord, p.signRewardRecord)
             .Int(PMI.PlayerPM_signRewardFreshTime, p.signRewardFreshTime)
             .Trigger(PMI.PlayerPM_signGetItemTrigger, true, got);
            Push(p, u);
        }

        /// <summary>Counts progress on the day's tasks of a kind.</summary>
        public void Progress(Player p, DailyTaskType type, int amount, bool push)
        {
            PmUpdate u = new PmUpdate(PMI.PlayerPM);
            foreach (DailyTaskState t in p.dailyTasks.Values)
            {
                DailyTask row;
                if (!data.dailyTasks.TryGetValue(t.taskRId, out row) || row.Type != (int)type || t.count >= row.Number)
                {
                    continue;
                }
                t.count = Math.Min(row.Number, t.count + amount);
                u.Int(PMI.PlayerPM_dailyTasks_count, t.count, t.taskRId);
            }
            if (push)
            {
                Push(p, u);
            }
        }

        void OnTaskActivity(Player p, GetDailyTaskActivityParam g)
        {
            DailyTaskState t;
            DailyTask row;
            if (!p.dailyTasks.TryGetValue(g.TaskRId, out t) || !data.dailyTasks.TryGetValue(g.TaskRId, out row) || t.status != 0 || t.count < row.Number)
            {
                Log.Warn("lobby: " + p.uid + " task " + g.TaskRId + " is not done or already claimed");
                return;
            }
            t.status = 1;
            p.dailyActivity += row.Active;
            p.weeklyActivity += row.Active;
            PmUpdate u = new PmUpdate(PMI.PlayerPM)
                .Int(PMI.PlayerPM_dailyTasks_status, t.status, t.taskRId)
                .Int(PMI.PlayerPM_dailyActivity, p.dailyActivity)
                .Int(PMI.PlayerPM_weeklyActivity, p.weeklyActivity);
            AddExp(p, row.Exp, u);
            Push(p, u);
        }

        public void AddExp(Player p, int exp, PmUpdate u)
        {
            p.exp += exp;
            while (true)
            {
                PlayerLevelInfo next = data.playerLevels.FirstOrDefault(l => l.Level == p.level + 1);
                PlayerLevelInfo cur = data.playerLevels.FirstOrDefault(l => l.Level == p.level);
                int need = cur.ByteBuffer != null ? cur.Exp : 0;
                if (next.ByteBuffer == null || need <= 0 || p.exp < need)
                {
                    break;
                }
                p.exp -= need;
                p.level++;
            }
            u.Int(PMI.PlayerPM_level, p.level).Int(PMI.PlayerPM_exp, p.exp);
        }

        /// <summary>An activity reward: daily (rid below 100) or weekly, once the activity reaches its threshold.</summary>
        void OnDailyReward(Player p, GetDailyRewardParam g)
        {
            DailyTaskReward row;
            if (!data.dailyTaskRewards.TryGetValue(g.RewardRId, out row))
            {
                Log.Warn("lobby: reward " + g.RewardRId + " does not exist");
                return;
            }
            bool weekly = g.RewardRId >= 100;
            List<int> got = weekly ? p.weeklyRewards : p.dailyRewards;
            int activity = weekly ? p.weeklyActivity : p.dailyActivity;
            if (got.Contains(g.RewardRId) || activity < row.Active)
            {
                Log.Warn("lobby: " + p.uid + " reward " + g.RewardRId + " not reached or already taken");
                return;
            }
            got.Add(g.RewardRId);
            List<Goods> goods;
            tables.activityRewards.TryGetValue(g.RewardRId, out goods);
            PmUpdate u = new PmUpdate(PMI.PlayerPM);
            GoodsExchangePackDTO pack = GiveAll(p, goods ?? new List<Goods>(), u);
            u.Ints(weekly ? PMI.PlayerPM_weeklyRewards : PMI.PlayerPM_dailyRewards, got)
             .Trigger(PMI.PlayerPM_dailyTaskGetItemTrigger, true, pack);
            Push(p, u);
        }

        #endregion

        #region leaderboard

        static readonly LeaderboardType[] s_boards =
        {
            LeaderboardType.SoloWin, LeaderboardType.SoloKill, LeaderboardType.Team2Win,
            LeaderboardType.Team2Kill, LeaderboardType.Team4Win, LeaderboardType.Team4Kill,
        };

        static PlayerTotalStatDTO StatFor(Player p, LeaderboardType type)
        {
            switch (type)
            {
                case LeaderboardType.Team2Win:
                case LeaderboardType.Team2Kill: return p.team2Stat;
                case LeaderboardType.Team4Win:
                case LeaderboardType.Team4Kill: return p.team4Stat;
                default: return p.soloStat;
            }
        }

        static bool IsWinBoard(LeaderboardType type)
        {
            return type == LeaderboardType.SoloWin || type == LeaderboardType.Team2Win || type == LeaderboardType.Team4Win;
        }

        /// <summary>Every created account that qualifies, best first (wins or kills, then the other).</summary>
        List<Player> Ranking(LeaderboardType type)
        {
            bool win = IsWinBoard(type);
            return m_byUid.Values
                .Where(p => p.created && (win ? StatFor(p, type).WinCount >= Math.Max(1, Config.LeaderboardMinWinCount)
                                              : StatFor(p, type).KillCount >= Math.Max(1, Config.LeaderboardMinKillCount)))
                .OrderByDescending(p => win ? StatFor(p, type).WinCount : StatFor(p, type).KillCount)
                .ThenByDescending(p => win ? StatFor(p, type).KillCount : StatFor(p, type).WinCount)
                .ThenBy(p => p.uid)
                .ToList();
        }

        int MyRank(Player p, LeaderboardType type)
        {
            int i = Ranking(type).IndexOf(p);
            return i < 0 ? 0 : i + 1;
        }

        /// <summary>The board of a section: the qualifying players whose fight count lies in the section (more than
        /// its min, at most its max), as the client places its own player (RankFieldInfo.IsInField).</summary>
        LeaderboardDTO Board(LeaderboardType type, LeaderboardSectionType section)
        {
            int min = 0;
            int max = int.MaxValue;
            for (int i = 0; i < Config.LeaderboardSectionsLength; ++i)
            {
                LeaderboardSection s = Config.LeaderboardSections(i).Value;
                if (s.Level == (int)section)
                {
                    min = s.Min;
                    max = s.Max;
                }
            }
            LeaderboardDTO dto = new LeaderboardDTO();
            List<Player> ranking = Ranking(type).Where(o => StatFor(o, type).FightCount > min && StatFor(o, type).FightCount <= max).ToList();
            for (int i = 0; i < ranking.Count; ++i)
            {
                Player o = ranking[i];
                PlayerTotalStatDTO s = StatFor(o, type);
                RankDTO r = new RankDTO { PlayerUId = o.uid, Portrait = o.Portrait() };
                r.Data[(int)EPlayerTotalStat.KILLED_PLAYERS] = s.KillCount;
                r.Data[(int)EPlayerTotalStat.KILL_DEATH_RATIO] = s.DeadCount > 0 ? (float)s.KillCount / s.DeadCount : s.KillCount;
                r.Data[(int)EPlayerTotalStat.VICTORIES] = s.WinCount;
                r.Data[(int)EPlayerTotalStat.WIN_RATE] = s.FightCount > 0 ? (float)s.WinCount / s.FightCount : 0f;
                dto.Ranks.Add(r);
            }
            return dto;
        }

        PmFields LeaderboardSystemPM(Player p)
        {
            return new PmFields()
                .Int(PMI.LeaderboardSystemPM_mySoloWinRank, MyRank(p, LeaderboardType.SoloWin))
                .Int(PMI.LeaderboardSystemPM_mySoloKillRank, MyRank(p, LeaderboardType.SoloKill))
                .Int(PMI.LeaderboardSystemPM_myTeam2WinRank, MyRank(p, LeaderboardType.Team2Win))
                .Int(PMI.LeaderboardSystemPM_myTeam2KillRank, MyRank(p, LeaderboardType.Team2Kill))
                .Int(PMI.LeaderboardSystemPM_myTeam4WinRank, MyRank(p, LeaderboardType.Team4Win))
                .Int(PMI.LeaderboardSystemPM_myTeam4KillRank, MyRank(p, LeaderboardType.Team4Kill));
        }

        void OnLeaderboard(Player p, FetchLeaderboardDataParam f)
        {
            LeaderboardDTO board = Board(f.LeaderboardType, f.SectionType);
            int key = (int)f.LeaderboardType * 10 + (int)f.SectionType;
            Leaderboard_MD5_DTO md5 = new Leaderboard_MD5_DTO { Md5 = Md5(board) };
            PmUpdate u = new PmUpdate(PMI.LeaderboardSystemPM);
            // The rank page listens to the board's field updates (data, then md5), keyed by the board. The element is
            // added only with its data: an md5-only answer updates the md5 alone and leaves the board the client holds.
            if (f.NeedData)
            {
                PmFields element = new PmFields()
                    .Int(PMI.LeaderboardSystemPM_leaderboards_uid, key)
                    .Msg(PMI.LeaderboardSystemPM_leaderboards_leaderboardMD5, md5)
                    .Msg(PMI.LeaderboardSystemPM_leaderboards_leaderboardData, board);
                u.Add(PMI.LeaderboardSystemPM_leaderboards, element).Msg(PMI.LeaderboardSystemPM_leaderboards_leaderboardData, board, key);
            }
            u.Msg(PMI.LeaderboardSystemPM_leaderboards_leaderboardMD5, md5, key);
            foreach (LeaderboardType t in s_boards)
            {
                u.Int(PMI.LeaderboardSystemPM_mySoloWinRank + Array.IndexOf(s_boards, t), MyRank(p, t));
            }
            Push(p, u);
        }

        #endregion

        #region month card, ads, report, marquee, announcement

        Mvp? MonthCard()
        {
            foreach (Mvp m in data.mvps.Values.OrderBy(m => m.Rid))
            {
                return m;
            }
            return null;
        }

        void OnMvpFetch(Player p)
        {
            Push(p, new PmUpdate(PMI.PlayerPM)
                .Int(PMI.PlayerPM_mvpDiscountRemainTime, p.MvpRemain(Now()))
                .Int(PMI.PlayerPM_mvpRewardCount, p.mvpRewardCount));
        }

        /// <summary>The month card's daily gold: only with a running card (bought through the store), once a day.</summary>
        void OnMvpReward(Player p)
        {
            int now = Now();
            int today = (int)(DateTimeOffset.Now.ToUnixTimeSeconds() / 86400);
            Mvp? card = MonthCard();
            if (p.MvpRemain(now) <= 0 || p.mvpRewardDay == today || card == null)
            {
                Log.Info("lobby: " + p.uid + " month card reward refused (no running card or taken today)");
                OnMvpFetch(p);
                return;
            }
            p.mvpRewardDay = today;
            p.mvpRewardCount++;
            PmUpdate u = new PmUpdate(PMI.PlayerPM);
            AddCash(p, Config.Cash1RId, card.Value.GoldDay, u);
            u.Int(PMI.PlayerPM_mvpRewardCount, p.mvpRewardCount);
            Push(p, u);
        }

        PmFields AdvPM(Player p)
        {
            // the ads SDK is a stand-in that reports "not available": no ads, no ad rewards
            return new PmFields()
                .Int(PMI.AdvPM_advDailyCount, 0)
                .Int(PMI.AdvPM_advNextTime, 0)
                .Msg(PMI.AdvPM_advData, new AdvDataDTO { Count = 0, DailyLimit = 0, Toggle = false });
        }

        void OnReport(Player p, ReportParam r)
        {
            Log.Info("lobby: report by " + p.uid + " of " + r.BeReportedUId + " in fight " + r.FightUId + "/" + r.FightUUId + " type " + r.ReportType);
        }

        /// <summary>A marquee to every connected player: a NoticeInfo template filled with the params.</summary>
        public void Marquee(int noticeRid, params string[] args)
        {
            NoticeInfo n;
            if (!data.notices.Any(x => x.Rid == noticeRid))
            {
                return;
            }
            n = data.notices.First(x => x.Rid == noticeRid);
            MarqueeDTO m = new MarqueeDTO
            {
                Rid = noticeRid,
                Priority = n.Priority,
                IsTemplate = true,
                PopupType = (int)MarqueePopupType.Both,
                PopupCount = 1,
            };
            m.Params.AddRange(args);
            foreach (Player o in Online())
            {
                Push(o, new PmUpdate(PMI.GameSystemPM).Trigger(PMI.GameSystemPM_marqueeTrigger, true, m));
            }
        }

        /// <summary>The announcement in a language: the texts of the lobby's announcement and maintenance notices.</summary>
        public AnnouncementDTO Announcement(int language)
        {
            return new AnnouncementDTO { Login = NoticeText(tables.announcementNotices, language), Maintain = NoticeText(tables.maintainNotices, language) };
        }

        string NoticeText(List<int> notices, int language)
        {
            List<string> lines = new List<string>();
            foreach (NoticeInfo n in data.notices.Where(x => notices.Contains(x.Rid)))
            {
                string t = data.Text(n.Text, language);
                if (!string.IsNullOrEmpty(t))
                {
                    lines.Add(t);
                }
            }
            return string.Join("\n", lines);
        }

        #endregion
    }
}
