/*
 * Runs the server side of a match inside the client. Packets arriving through Receive are decoded
 * from FlatBuffers payloads and applied directly to the shared proxy models (FightScenePM,
 * FightPlayerPM and the remotePlayers table). Each change is announced by fetching a pooled
 * ProxyModelUpdateEvent, bubbling it to the listener registered for that event type, and releasing
 * it. Tick drives the timed rules: grenade explosions, item use, once-per-second energy and gas
 * damage, and fall damage. E_FETCH_FIGHT_SCENE resets the scene, creates the host's entry with
 * four empty weapon slots and takes in the items queued by PrespawnItems; uid counters and
 * weaponAmmoes are shared by every handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Io.Dranonix.ChijiProtocol.Pb;
using Weapon = Chiji.Game.Weapon;
using Chiji.Game.Player;
using Chiji.Game;
using Google.FlatBuffers;
using Chiji.cache.proxy_model;
using Chiji.Game.Entity;
using Chiji.Util;
using Io.Dranonix.CommonProtocol.Pb;
using io.dranonix.chiji;
using Chiji.Game.Data;
using io.dranonix.chiji_protocol;
using UnityEngine;
using Calrorel.Network;

namespace Chiji.Network
{
    /// <summary>
    /// Acts as the receiving end of the network pipes and holds the match state itself. None of the
    /// handlers writes back to the sender pipe; they change the proxy models and bubble events
    /// instead.
    /// </summary>
    public class CtiDedicateServer : AbstractServerNetworkPipe<Packet>
    {
        #region Singleton pattern
        /// <summary>
        /// Created lazily on the first read of instance, and the stopwatch is started there.
        /// m_timer therefore counts from that first read. An object built through the public
        /// constructor has an unstarted timer.
        /// </summary>
        private static CtiDedicateServer s_instance = null;
        public static CtiDedicateServer instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new CtiDedicateServer();
                    s_instance.m_timer.Start();
                }
                return s_instance;
            }
        }
        #endregion

        /// <summary>
        /// Post-increment: each read hands out the current value and advances the counter. The
        /// first host entry gets 10000 and the next scene fetch gets 10001.
        /// </summary>
        private int playerUidGen { get { return m_playerUidGen++; } }
        /// <summary>
        /// Millisecond clock shared by Tick, which takes its delta through UpdateDelta, and by the
        /// item-use timer, which compares ElapsedTime against m_startUseItemTime.
        /// </summary>
        private CtiStopWatch m_timer;
        /// <summary>
        /// Item-use state. It is set by onRequest_E_CMD2_USE_ITEM and polled by UpdateUseItem each
        /// tick. It is cleared either there when the use completes or by breakUseItem when the use
        /// is cancelled.
        /// </summary>
        private bool m_startUseItem = false;
        /// <summary>
        /// Value of m_timer.ElapsedTime() in milliseconds when the current use began.
        /// </summary>
        private int m_startUseItemTime = 0;
        /// <summary>
        /// Duration of the current use in milliseconds, converted from the supply's mfUseTime in
        /// seconds.
        /// </summary>
        private int m_supplyUseTime = 0;
        /// <summary>
        /// Rid of the supply being used; when the use completes, the backpack entry is looked up
        /// under this key.
        /// </summary>
        private int m_supplyRid = 0;
        /// <summary>
        /// Host foot position at the start of the use. Moving ActionTolerntDist or farther away
        /// from it cancels the use.
        /// </summary>
        private UnityEngine.Vector3 m_itemUsePos = UnityEngine.Vector3.zero;
        /// <summary>
        /// Millisecond accumulators for the once-per-second energy and gas-damage rules. Each one
        /// resets to zero when it reaches 1000.
        /// </summary>
        private int m_energyTickTime = 0;
        private int m_damageAreaTickTime = 0;
        //just for test
        private int m_lastSpawnBotUid = 0;
        /// <summary>
        /// True while the host is between starting to fall and landing. m_fallFromPos holds the
        /// foot position captured when the fall started, and the height lost is measured from it.
        /// </summary>
        private bool m_startFall = false;
        private UnityEngine.Vector3 m_fallFromPos = UnityEngine.Vector3.zero;
        /// <summary>
        /// Loot registered for a non-host player through AddPackItemsForPlayer. When that player
        /// dies, onRequest_SpawnDeadParcel turns each entry into a parcel item.
        /// </summary>
        private class PackItem
        {
            public int rid = 0;
            public int count = 0;
        }

        /// <summary>
        /// Server-side record of a thrown grenade. It holds a countdown from the configured
        /// lifetime and a position kept current by SYNC_GRENADE commands. UpdateGrenades applies
        /// its damage once the countdown ends.
        /// </summary>
        private class Grenade
        {
            /// <summary>
            /// Stored in milliseconds so it compares directly with _timer.ElapsedTime().
            /// </summary>
            private int _lifeTime;
            private CtiStopWatch _timer;
            private int _rid;
            /// <summary>
            /// Stays at Vector3.zero until a SYNC_GRENADE command for this grenade's uid sets it.
            /// Damage distance is measured from this point.
            /// </summary>
            public UnityEngine.Vector3 position;

            public Grenade(int rid)
            {
                _rid = rid;
                io.dranonix.chiji.fbs.Grenade config = Singleton<StaticDataManager>.instance.GetGrenade(_rid);
                // The config lifetime is in seconds; for example, 3.5 becomes 3500 ms.
                _lifeTime = Mathf.RoundToInt(config.LifeTime * 1000f);
                // The countdown starts at construction, which onRequest_E_CMD2_THROW_GRENADE
                // performs as soon as the throw is received.
                _timer.Start();
            }

            /// <summary>
            /// Only reports expiry. Removal from m_grenadeTable is left to UpdateGrenades, which
            /// calls this once per tick for each grenade.
            /// </summary>
            public bool Tick()
            {
                return _timer.ElapsedTime() >= _lifeTime;
            }

            /// <summary>
            /// Full Damage inside InnerDamageRadius, a linear falloff out to ExplodeRadius, and
            /// zero beyond. Example with Damage 100, inner 2, explode 6 and MaxDecayRatio 0.5:
            /// distance 4 gives ratio 0.5 and 100*(1-0.25)=75. Distance 6 gives 50, and distance 7
            /// gives 0.
            /// </summary>
            public int damage(UnityEngine.Vector3 playerPos)
            {
                float distance = Vector3.Distance(playerPos, position);
                io.dranonix.chiji.fbs.Grenade config = Singleton<StaticDataManager>.instance.GetGrenade(_rid);

                int result = 0;
                if (distance <= config.InnerDamageRadius)
                {
                    result = config.Damage;
                }
                else if (distance <= config.ExplodeRadius)
                {
                    // ratio runs from 0 at the inner radius to 1 at the explosion radius.
                    float ratio = (distance - config.InnerDamageRadius) / (config.ExplodeRadius - config.InnerDamageRadius);
                    result = Mathf.RoundToInt(config.Damage * (1f - ratio * config.MaxDecayRatio));
                }

                // The clamp keeps the result non-negative when MaxDecayRatio exceeds 1 and the
                // formula drops below zero near the edge.
                return Mathf.Max(result, 0);
            }
        }

        /// <summary>
        /// Uid of the most recent bot created by the bot GM command, or 0 before any bot exists.
        /// </summary>
        public int lasSpawnBotUid
        {
            get
            {
                return m_lastSpawnBotUid;
            }
        }

        /// <summary>
        /// Each read consumes a uid, starting at 200001. Ground items, parcels, parcel items and
        /// backpack entries all draw from this same sequence, so two reads in one expression give
        /// two different uids.
        /// </summary>
        public int itemUid
        {
            get
            {
                return m_itemUidGen++;
            }
        }

        /// <summary>
        /// Each read consumes a uid, starting at 0. The value keys both throwGrenades and
        /// m_grenadeTable, so a SYNC_GRENADE can find the live grenade.
        /// </summary>
        public int grenadeUid
        {
            get
            {
                return m_grenadeUidGen++;
            }
        }

        /// <summary>
        /// Each read consumes a uid, starting at 90000, for bots created by the bot GM command.
        /// </summary>
        public int botUid
        {
            get
            {
                return m_botUidGen++;
            }
        }

        /// <summary>
        /// Does not start m_timer; only the instance getter does that.
        /// </summary>
        public CtiDedicateServer()
        {
        }

        /// <summary>
        /// Tunables read by the damage and healing rules. g_playerInitalHP is the host's full HP,
        /// the cap for healing and the value restored on revive. The host's death-prevention resets
        /// restore either all of it or a fifth of it, depending on the rule.
        /// </summary>
        public int g_playerInitalHP = 1000;
        public int g_botInitalHP = 1000;
        public float g_botSpawnRadius = 50;
        /// <summary>
        /// When false, the host's HP is reset instead of reaching a dead state. Bots and other
        /// remote players are not covered by this flag.
        /// </summary>
        public bool g_playerCanDie = false;
        /// <summary>
        /// When true, reloading fills the weapon without taking rounds off the backpack stack.
        /// </summary>
        public bool g_unlimitedBullet = false;
        /// <summary>
        /// HP taken once per second while the host stands in the exposed part of the damage area.
        /// </summary>
        public int g_damageFromGasZone = 2;
        /// <summary>
        /// Copied into FightScenePM.fightMode when the scene is fetched.
        /// </summary>
        public Io.Dranonix.ChijiProtocol.Pb.FightMode g_fightMode = Io.Dranonix.ChijiProtocol.Pb.FightMode.LocalTestscene;

        /// <summary>
        /// Pipes that have joined; OnLeave removes them.
        /// </summary>
        private List<AbstractNetworkPipe<Packet>> m_ingamePlayers = new List<AbstractNetworkPipe<Packet>>();
        private int m_playerUidGen = 10000;

        /// <summary>
        /// Maps a weapon item uid to the rounds that travel with that weapon while it lies on the
        /// ground. It is filled by PrespawnItems, onRequest_DropWeapon and the item GM command, and
        /// read then removed by onRequest_PickupWeapon. Add requires that the uid is not present
        /// yet.
        /// </summary>
        private Dictionary<int, int> weaponAmmoes = new Dictionary<int, int>();

        /// <summary>
        /// Items queued before the match starts. E_FETCH_FIGHT_SCENE copies them into spawnItems by
        /// uid and empties the list, so items queued after that fetch wait for the next one.
        /// </summary>
        private List<SpawnItemPM> m_prespawnItems = new List<SpawnItemPM>();
        /// <summary>
        /// Maps a non-host player uid to the loot that goes into their dead parcel; the entry is
        /// removed once the parcel is built.
        /// </summary>
        private Dictionary<int, List<PackItem>> m_playerPackItems = new Dictionary<int, List<PackItem>>();
        /// <summary>
        /// Maps a grenade uid to the live grenade. Entries are added on throw and removed by
        /// UpdateGrenades once they explode.
        /// </summary>
        private Dictionary<int, Grenade> m_grenadeTable = new Dictionary<int, Grenade>();
        /// <summary>
        /// Queues a ground item for the next scene fetch. A weapon also queues a second item: a
        /// stack of its ammo type holding one full clip at the same spot. It also records a full
        /// clip in weaponAmmoes, so picking the weapon up loads it. Example: a weapon with max clip
        /// 30 takes uids N and N+1, with weaponAmmoes[N]=30 and an ammo item N+1 of count 30.
        /// </summary>
        public void PrespawnItems(int rid, int count, UnityEngine.Vector3 pos)
        {
            // The type is read first because only weapons get the extra ammo item and clip record.
            ItemDataManager.E_TYPE type = Singleton<ItemDataManager>.instance.GetItemTypeFromRid(rid);

            SpawnItemPM item = new SpawnItemPM();
            item.rid = rid;
            item.count = count;
            item.uid = itemUid;

            // Pooled builder. It is released at the end, after both items have taken their
            // serialized position.
            var holder = Singleton<FlatBufferBuilderPool>.instance.Fetch();
            FlatBufferBuilder builder = holder.Value;

            var offset = io.dranonix.chiji_protocol.Vec3.CreateVec3(builder, pos.x, pos.y, pos.z);
            // The position is stored as a finished FlatBuffers Vec3 byte array, the form the scene
            // uses for item positions.
            builder.Finish(offset.Value);

            item.pos = builder.SizedByteArray();

            m_prespawnItems.Add(item);

            if (type == ItemDataManager.E_TYPE.E_WEAPON)
            {
                ItemDataManager.ItemDataCtx ctx = Singleton<ItemDataManager>.instance.GetItem(rid);

                Weapon.CtiWeaponData data = ctx.mData as Weapon.CtiWeaponData;

                // mBulletType2Rid maps the weapon's primary ammo type to the rid of the ammo item.
                int ammoRid = Singleton<ItemDataManager>.instance.mBulletType2Rid[(int)data.meAmmo1Type];

                int maxClip = data.GetMaxClip1();

                // Keyed by the weapon's uid, which onRequest_PickupWeapon reads back as rest_ammo.
                weaponAmmoes.Add(item.uid, maxClip);

                item = new SpawnItemPM();
                item.rid = ammoRid;
                item.uid = itemUid;
                item.count = maxClip;
                // Uses the same builder output as the weapon, so the ammo lies at the identical
                // position.
                item.pos = builder.SizedByteArray();

                m_prespawnItems.Add(item);
            }

            holder.Release();
        }
        /// <summary>
        /// Appends loot for a non-host player. Repeated calls with the same rid add separate
        /// entries, and each becomes its own parcel item on death.
        /// </summary>
        public void AddPackItemsForPlayer(int uid, int rid, int count)
        {
            List<PackItem> items = null;
            if (m_playerPackItems.ContainsKey(uid))
            {
                items = m_playerPackItems[uid];
            }
            else
            {
                items = new List<PackItem>();
                m_playerPackItems.Add(uid, items);
            }

            PackItem newItem = new PackItem();
            newItem.rid = rid;
            newItem.count = count;

            items.Add(newItem);
        }

        /// <summary>
        /// Gives a remote player a weapon in slot 1 or 2 only. It acts only when that player is in
        /// remotePlayers and the slot is empty (rid -1); otherwise nothing happens. The weapon
        /// starts unloaded with a fresh item uid, and E_WEAPON_ADD is bubbled with curs [player
        /// uid, slot].
        /// </summary>
        public void AddWeaponForPlayer(int uid, int rid, io.dranonix.chiji_protocol.WeaponSlotType slot)
        {
            if (slot == io.dranonix.chiji_protocol.WeaponSlotType.SLOT1 || slot == io.dranonix.chiji_protocol.WeaponSlotType.SLOT2)
            {
                RemoteFightPlayerPM p = null;
                if (Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.TryGetValue(uid, out p))
                {
                    WeaponPM wPm = null;
                    if (p.weaponSlot.TryGetValue((int)slot, out wPm) && wPm.rid == -1)
                    {
                        wPm.rid = rid;
                        wPm.rest_ammo = 0;
                        wPm.uid = itemUid;
                        wPm.slotType = (sbyte)slot;

                        ProxyModelHandler handler = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler();

                        ProxyModelUpdateListener listener;

                        if (handler.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_WEAPON_ADD, out listener))
                        {
                            // Pooled event: curs is cleared first so entries left by an earlier
                            // user of the same object do not carry over, and the event is released
                            // right after Bubble. Events go out only when a listener is registered
                            // for their type.
                            ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                            evt.curs.Clear();
                            evt.curs.Add(p.uid);
                            evt.curs.Add((int)slot);

                            listener.Bubble(evt);
                            PoolHandleExtension.Release(evt);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Cancels a pending item use: clears m_startUseItem, drops useItem_ACK and bubbles
        /// E_USE_ITEM_CHANGED. It does nothing when no use is pending, which lets Receive and
        /// UpdateUseItem call it without checking first.
        /// </summary>
        public void breakUseItem()
        {
            if (m_startUseItem)
            {
                m_startUseItem = false;

                ProxyModelUpdateListener listener;

                Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightPlayerPM().useItem_ACK = false;

                if (Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_USE_ITEM_CHANGED, out listener))
                {
                    ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                    listener.Bubble(evt);
                    PoolHandleExtension.Release(evt);
                }
            }
        }

        /// <summary>
        /// The pipe is cast to AbstractNetworkPipe&lt;Packet&gt;, so any other pipe type makes the
        /// cast throw.
        /// </summary>
        protected override void OnJoin(IPipe pipe)
        {
            m_ingamePlayers.Add((AbstractNetworkPipe<Packet>)pipe);
        }
        /// <summary>
        /// Any leave also empties weaponAmmoes. Weapons already lying on the ground are then picked
        /// up with no rounds loaded.
        /// </summary>
        protected override void OnLeave(IPipe pipe)
        {
            m_ingamePlayers.Remove((AbstractNetworkPipe<Packet>)pipe);

            weaponAmmoes.Clear();
        }

        private int m_itemUidGen = 200001;
        private int m_botUidGen = 90000;
        private int m_grenadeUidGen = 0;

        /// <summary>
        /// Dispatches by message id, and ids other than the three handled here are ignored. Single
        /// commands arrive under E_C2S_CMD. E_C2S_ENTITY_SYNC carries a batch, and only SHOOT and
        /// THROW_GRENADE in it are acted on here.
        /// </summary>
        public override void Receive(AbstractNetworkPipe<Packet> sender, Packet pkt)
        {
            if (pkt.msgID == (int)MessageID.E_FETCH_FIGHT_SCENE)
            {
                onRequest_E_FETCH_FIGHT_SCENE(sender, pkt);
            }
            else if (pkt.msgID == (int)MessageID.E_C2S_CMD)
            {
                // CmdType selects the handler; each handler decodes its own nested payload from
                // CmdData.
                io.dranonix.chiji_protocol.CMDData data = pkt.Get<io.dranonix.chiji_protocol.CMDData>();

                if (data.CmdType == io.dranonix.chiji_protocol.CMDType.TOGGLE_DOOR)
                {
                    onRequest_E_CMD2_TOGGLE_DOOR(sender, data);
                }
                else if (data.CmdType == io.dranonix.chiji_protocol.CMDType.GM_CMD)
                {
                    onRequest_E_CMD2_GM_CMD(sender, data);
                }
                else if (data.CmdType == io.dranonix.chiji_protocol.CMDType.PICK_ITEM)
                {
                    onRequest_E_CMD2_PICK_ITEM(sender, data);
                }
                else if (data.CmdType == io.dranonix.chiji_protocol.CMDType.PICK_PARCEL)
                {
                    onRequest_E_CMD2_PICK_PARCEL(sender, data);
                }
                else if (data.CmdType == io.dranonix.chiji_protocol.CMDType.CHANGE_WEAPON)
                {
                    onRequest_E_CMD2_CHANGE_WEAPON(sender, data);
                }
                else if (data.CmdType == io.dranonix.chiji_protocol.CMDType.DROP_ITEM)
                {
                    onRequest_E_CMD2_DROP_ITEM(sender, data);
                }
                else if (data.CmdType == io.dranonix.chiji_protocol.CMDType.EQUIPMENT_ACCESSORIES)
                {
                    onRequest_E_CMD2_EQUIPMENT_ACCESSORIES(sender, data);
                }
                else if (data.CmdType == io.dranonix.chiji_protocol.CMDType.UNEQUIPMENT_ACCESSORIES)
                {
                    onRequest_E_CMD2_UNEQUIPMENT_ACCESSORIES(sender, data);
                }
                else if (data.CmdType == io.dranonix.chiji_protocol.CMDType.EQUIP_GRENADE)
                {
                    onRequest_E_CMD2_EQUIP_GRENADE(sender, data);
                }
                else if (data.CmdType == io.dranonix.chiji_protocol.CMDType.SYNC_GRENADE)
                {
                    onRequest_E_CMD2_SYNC_GRENADE(sender, data);
                }
                else if (data.CmdType == io.dranonix.chiji_protocol.CMDType.USE_ITEM)
                {
                    onRequest_E_CMD2_USE_ITEM(sender, data);
                }
                else if (data.CmdType == io.dranonix.chiji_protocol.CMDType.MARK)
                {
                    onRequest_E_CMD2_MARK(sender, data);
                }
                else if (data.CmdType == io.dranonix.chiji_protocol.CMDType.RELOAD_WEAPON)
                {
                    onRequest_E_CMD2_RELOAD_WEAPON(sender, data);
                }

                // Runs after the handler, so any command other than USE_ITEM or MARK cancels a
                // pending item use, including a PICK_ITEM sent during the use. USE_ITEM has to be
                // exempt, or it would cancel the use it just started.
                if (data.CmdType != io.dranonix.chiji_protocol.CMDType.USE_ITEM && data.CmdType != io.dranonix.chiji_protocol.CMDType.MARK)
                {
                    breakUseItem();
                }
            }
            else if (pkt.msgID == (int)MessageID.E_C2S_ENTITY_SYNC)
            {
                io.dranonix.chiji_protocol.CMDMessage data = pkt.Get<io.dranonix.chiji_protocol.CMDMessage>();

                // An empty batch does nothing, and entries whose Cmds(i) has no value are skipped.
                if (data.CmdsLength > 0)
                {
                    for (int i = 0; i < data.CmdsLength; ++i)
                    {
                        if (data.Cmds(i).HasValue)
                        {
                            io.dranonix.chiji_protocol.CMDData cmdData = data.Cmds(i).Value;

                            if (cmdData.CmdType == io.dranonix.chiji_protocol.CMDType.SHOOT)
                            {
                                onRequest_E_CMD1_SHOOT(sender, cmdData);
                            }
                            else if (cmdData.CmdType == io.dranonix.chiji_protocol.CMDType.THROW_GRENADE)
                            {
                                onRequest_E_CMD2_THROW_GRENADE(sender, cmdData);
                            }

                            // Crouch, grovel and no-command entries leave an item use running.
                            // Every other entry in the batch cancels it, whether or not it was
                            // handled above.
                            if (
                                cmdData.CmdType != io.dranonix.chiji_protocol.CMDType.CROUCH &&
                                cmdData.CmdType != io.dranonix.chiji_protocol.CMDType.GROVEL &&
                                cmdData.CmdType != io.dranonix.chiji_protocol.CMDType.NO_CMD)
                            {
                                breakUseItem();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Explodes expired grenades. For each grenade whose lifetime has ended, each player
        /// returned by GetPlayers takes Grenade.damage at its foot position. Its remotePlayers
        /// entry loses HP, and it may die, drop a parcel and, if it is not the host, be removed.
        /// For the host, FightPlayerPM loses the same HP. Expired uids are collected and removed
        /// after the loop.
        /// </summary>
        private void UpdateGrenades()
        {
            var iter = m_grenadeTable.GetEnumerator();
            // The player list is fetched once per call. A null or empty result means grenades
            // still expire but hurt nobody.
            var ctx = Singleton<CtiPlayerManager>.instance.GetPlayers(0xffffffff);

            // Removal is deferred because removing from m_grenadeTable while its enumerator is
            // live would make the next MoveNext throw.
            List<int> removeList = new List<int>();

            // The model handle and scene are fetched once per call; listeners are looked up per
            // event.
            var pmHandle = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler();
            var fsPM = pmHandle.FightScenePM();

            ProxyModelUpdateListener listener;

            while (iter.MoveNext())
            {
                Grenade g = iter.Current.Value;

                if (g.Tick())
                {
                    removeList.Add(iter.Current.Key);

                    if (ctx != null && ctx.Length > 0)
                    {
                        for (int i = 0; i < ctx.Length; ++i)
                        {
                            CtiAbstractPlayer p = ctx[i].playerEntity;

                            if (p != null)
                            {
                                int damageVal = g.damage(p.playerController.footPosition);

                                if (damageVal > 0)
                                {
                                    RemoteFightPlayerPM rpm = null;
                                    if (fsPM.remotePlayers.TryGetValue(p.entityUid, out rpm))
                                    {
                                        // HP floors at zero: 300 HP hit for 75 leaves 225, and hit
                                        // for 400 leaves 0.
                                        rpm.hp = Math.Max(rpm.hp - damageVal, 0);

                                        // With g_playerCanDie false, the host is refilled to full
                                        // HP here. The dead check below therefore fires only for
                                        // other players or when dying is allowed.
                                        if (rpm.hp == 0)
                                        {
                                            if (ctx[i].isHost && !g_playerCanDie)
                                            {
                                                rpm.hp = Mathf.RoundToInt(g_playerInitalHP);
                                            }
                                        }

                                        if (rpm.hp == 0)
                                        {
                                            rpm.playerState = (int)PMState.DEAD;
                                        }

                                        if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_REMOTE_PLAYER_HP, out listener))
                                        {
                                            ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                                            evt.curs.Clear();
                                            evt.curs.Add(rpm.uid);
                                            listener.Bubble(evt);
                                            PoolHandleExtension.Release(evt);
                                        }

                                        if (rpm.playerState == (int)PMState.DEAD)
                                        {
                                            if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_PLAYER_STATE, out listener))
                                            {
                                                ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                                                evt.curs.Clear();
                                                evt.curs.Add(rpm.uid);
                                                evt.updateObj = rpm;
                                                listener.Bubble(evt);
                                                PoolHandleExtension.Release(evt);
                                            }

                                            // The dead parcel is built before the entry leaves
                                            // remotePlayers, because onRequest_SpawnDeadParcel
                                            // looks up a non-host player's weapon slots in that
                                            // table by uid.
                                            onRequest_SpawnDeadParcel(rpm.uid, p.playerController.footPosition);

                                            // Only non-host entries are removed. The host's entry
                                            // stays, so later host lookups by uid still succeed.
                                            if (!ctx[i].isHost)
                                            {
                                                fsPM.remotePlayers.Remove(p.entityUid);
                                                if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_REMOTE_PLAYER_ADD_OR_REMOVE, out listener))
                                                {
                                                    ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                                                    evt.curs.Clear();
                                                    evt.curs.Add(p.entityUid);
                                                    evt.updateWay = PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Remove;
                                                    listener.Bubble(evt);
                                                    PoolHandleExtension.Release(evt);
                                                }
                                            }
                                        }
                                    }

                                    // Host HP is tracked twice, in the remotePlayers entry above
                                    // and in FightPlayerPM here, so both are reduced by the same
                                    // amount.
                                    if (ctx[i].isHost)
                                    {
                                        FightPlayerPM pm = pmHandle.FightPlayerPM();
                                        pm.hp = Math.Max(pm.hp - damageVal, 0);

                                        // The refill restores full HP, matching the remotePlayers
                                        // reset above; gas and fall damage refill to a fifth
                                        // instead.
                                        if (pm.hp == 0 && !g_playerCanDie)
                                        {
                                            pm.hp = Mathf.RoundToInt(g_playerInitalHP);
                                        }

                                        if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_FIGHT_HP, out listener))
                                        {
                                            ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                                            evt.curs.Clear();
                                            evt.curs.Add(pm.uid);
                                            listener.Bubble(evt);
                                            PoolHandleExtension.Release(evt);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Keys are removed only now that enumeration is finished.
            for (int i = 0; i < removeList.Count; ++i)
            {
                m_grenadeTable.Remove(removeList[i]);
            }
        }

        /// <summary>
        /// Gas damage, run once per second from Tick. It returns early when there is no area or
        /// extended area and does nothing in stage 0. Otherwise it checks the host's horizontal
        /// foot position, and when the host is exposed FightPlayerPM loses g_damageFromGasZone HP.
        /// With g_playerCanDie false, a hit down to 0 leaves a fifth of full HP (1000*0.2=200).
        /// With dying allowed, the host's remotePlayers entry is marked dead and a dead parcel
        /// drops at the host's feet.
        /// </summary>
        private void UpdateDamageArea()
        {
            if (CtiGameplayFramework.instance.m_damageArea == null || CtiGameplayFramework.instance.m_damageArea.mAreaEx == null)
            {
                return;
            }

            if (CtiGameplayFramework.instance.m_damageArea.mAreaEx.stage > 0)
            {
                // Tick has already checked that the host and its entity exist.
                CtiAbstractPlayer host = Singleton<CtiPlayerManager>.instance.HostPlayer.playerEntity;

                // The area test is 2D: world x and z become the Vector2's x and y, so height is
                // ignored.
                Vector2 hostPos = new Vector2(host.playerController.footPosition.x,
                                                host.playerController.footPosition.z);

                if (CtiGameplayFramework.instance.m_damageArea.IsExposedInDamageArea(hostPos))
                {
                    var pmHandle = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler();

                    FightPlayerPM pm = pmHandle.FightPlayerPM();

                    ProxyModelUpdateListener listener;

                    pm.hp = Mathf.Max(pm.hp - g_damageFromGasZone, 0);

                    if (pm.hp == 0 && !g_playerCanDie)
                    {
                        pm.hp = Mathf.RoundToInt(g_playerInitalHP * 0.2f);
                    }

                    if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_FIGHT_HP, out listener))
                    {
                        ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                        listener.Bubble(evt);
                        PoolHandleExtension.Release(evt);
                    }

                    if (pm.hp == 0)
                    {
                        // Indexes remotePlayers by FightPlayerPM.uid, which E_FETCH_FIGHT_SCENE
                        // sets to the host entry's uid.
                        pmHandle.FightScenePM().remotePlayers[pm.uid].playerState = (int)PMState.DEAD;

                        if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_PLAYER_STATE, out listener))
                        {
                            ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                            evt.curs.Clear();
                            evt.curs.Add(pm.uid);
                            evt.updateObj = pmHandle.FightScenePM().remotePlayers[pm.uid];
                            listener.Bubble(evt);
                            PoolHandleExtension.Release(evt);
                        }

                        onRequest_SpawnDeadParcel(pm.uid, host.playerController.footPosition);
                    }
                }
            }
        }

        /// <summary>
        /// Fall damage for the host, run every tick. Entering the falling state starts tracking and
        /// records the foot position. Tracking continues through falling and swimming and ends on
        /// the first tick in any other state. A landing at or below c_swim_height does no damage;
        /// otherwise the drop height is compared with the configured fall heights.
        /// </summary>
        private void UpdateFall()
        {
            CtiAbstractPlayer hostPlayer = Singleton<CtiPlayerManager>.instance.HostPlayer.playerEntity;

            if (m_startFall)
            {
                if (hostPlayer.playerState != EPlayerState.E_PLAYER_ST_FALLING &&
                    hostPlayer.playerState != EPlayerState.E_PLAYER_ST_SWIM)
                {
                    m_startFall = false;

                    Vector3 currentFootPos = hostPlayer.playerController.footPosition;

                    // At or below the swim height the landing costs nothing; tracking has already
                    // been reset above, so the next fall starts fresh.
                    if (currentFootPos.y <= CtiUtility.c_swim_height)
                    {
                        return;
                    }
                    
                    float fallHeight = m_fallFromPos.y - currentFootPos.y;

                    if (fallHeight > Singleton<StaticDataManager>.instance.GetFightSceneConfig().FallSafeHeight)
                    {
                        // Damage scales linearly between the two config heights. Example with
                        // FallSafeHeight 5, FallDeadlyHeight 15 and FallMaxDamageRatio 0.8: a drop
                        // of 10 gives ratio 0.5 and 0.5*0.8*1000 = 400 damage. A drop of 20 is
                        // capped at ratio 1, giving 800.
                        float ratio = (fallHeight - Singleton<StaticDataManager>.instance.GetFightSceneConfig().FallSafeHeight) / (Singleton<StaticDataManager>.instance.GetFightSceneConfig().FallDeadlyHeight - Singleton<StaticDataManager>.instance.GetFightSceneConfig().FallSafeHeight);

                        ratio = Mathf.Min(ratio, 1.0f);

                        int fallDamage = Mathf.RoundToInt(ratio * Singleton<StaticDataManager>.instance.GetFightSceneConfig().FallMaxDamageRatio * g_playerInitalHP);

                        if (fallDamage > 0)
                        {
                            FightPlayerPM pm = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightPlayerPM();

                            var pmHandle = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler();

                            ProxyModelUpdateListener listener;

                            pm.hp = Mathf.Max(pm.hp - fallDamage, 0);

                            // Death prevention leaves a fifth of full HP, the same as gas damage.
                            if (pm.hp == 0 && !g_playerCanDie)
                            {
                                pm.hp = Mathf.RoundToInt(g_playerInitalHP * 0.2f);
                            }

                            if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_FIGHT_HP, out listener))
                            {
                                ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                                listener.Bubble(evt);
                                PoolHandleExtension.Release(evt);
                            }

                            if (pm.hp == 0)
                            {
                                pmHandle.FightScenePM().remotePlayers[pm.uid].playerState = (int)PMState.DEAD;

                                if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_PLAYER_STATE, out listener))
                                {
                                    ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                                    evt.curs.Clear();
                                    evt.curs.Add(pm.uid);
                                    evt.updateObj = pmHandle.FightScenePM().remotePlayers[pm.uid];
                                    listener.Bubble(evt);
                                    PoolHandleExtension.Release(evt);
                                }

                                onRequest_SpawnDeadParcel(pm.uid, hostPlayer.playerController.footPosition);
                            }
                        }
                    }
                }
            }
            else
            {
                // Only the first falling tick records the start point; later ticks take the branch
                // above.
                if (hostPlayer.playerState == EPlayerState.E_PLAYER_ST_FALLING)
                {
                    m_startFall = true;
                    m_fallFromPos = hostPlayer.playerController.footPosition;
                }
            }
        }

        /// <summary>
        /// Once-per-second energy rule. With positive energy it first drains
        /// EnergyDecrementPerSecond, not going below 0. Then, for each EnergyPlusData band whose
        /// [min, max] contains the new energy, it heals HpPerSecond, capped at full HP. Bands are
        /// checked against the drained value, and overlapping bands each heal. Example: energy 50,
        /// drain 1, and a band [40,60] healing 5 give energy 49 and HP 990 becoming 995. Energy at
        /// or below 0 skips both steps.
        /// </summary>
        private void UpdateEnergy()
        {
            var pmHandle = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler();
            ProxyModelUpdateListener listener;

            FightPlayerPM pm = pmHandle.FightPlayerPM();

            if (pm.energy > 0)
            {
                int dec = Singleton<StaticDataManager>.instance.GetFightSceneConfig().EnergyConfig.Value.EnergyDecrementPerSecond;

                //energy
                pm.energy = Math.Max(pm.energy - dec, 0);

                if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_FIGHT_ENERGY, out listener))
                {
                    ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                    listener.Bubble(evt);
                    PoolHandleExtension.Release(evt);
                }
             
                //hp
                io.dranonix.chiji.fbs.EnergyConfig energyConfig = Singleton<StaticDataManager>.instance.GetFightSceneConfig().EnergyConfig.Value;

                for (int i = 0; i < energyConfig.EnergyPlusDataLength; ++i)
                {
                    io.dranonix.chiji.fbs.EnergyPlusData ePlusData = energyConfig.EnergyPlusData(i).Value;

                    if (pm.energy >= ePlusData.EnergySectionMin && pm.energy <= ePlusData.EnergySectionMax && pm.hp < g_playerInitalHP)
                    {
                        pm.hp = Mathf.Min(pm.hp + ePlusData.HpPerSecond, g_playerInitalHP);

                        if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_FIGHT_HP, out listener))
                        {
                            ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                            listener.Bubble(evt);
                            PoolHandleExtension.Release(evt);
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Completes or cancels the item use started by onRequest_E_CMD2_USE_ITEM, polled every
        /// tick. Moving away cancels through breakUseItem. Once strictly more than m_supplyUseTime
        /// ms have passed, the supply's effects apply and one unit leaves the backpack.
        /// </summary>
        private void UpdateUseItem()
        {
            if (m_startUseItem) {
                CtiAbstractPlayer host = Singleton<CtiPlayerManager>.instance.HostPlayer.playerEntity;

                Vector3 hostFootPos = host.playerController.footPosition;

                // The distance is full 3D between the current foot position and the one recorded
                // at the start.
                if (Vector3.Distance(hostFootPos, m_itemUsePos) >= Singleton<StaticDataManager>.instance.GetFightSceneConfig().ActionTolerntDist)
                {
                    breakUseItem();
                    return;
                }

                // Example: a use started at 12000 ms with a 6000 ms use time completes on the
                // first tick after 18000 ms.
                if (m_timer.ElapsedTime() - m_startUseItemTime > m_supplyUseTime)
                {
                    m_startUseItem = false;
                    ItemDataManager.ItemDataCtx supplyCtx = Singleton<ItemDataManager>.instance.GetItem(m_supplyRid);

                    Weapon.CtiSupplyData supplyData = supplyCtx.mData as Weapon.CtiSupplyData;

                    FightPlayerPM pm = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightPlayerPM();
                    var pmHandle = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler();
                    ProxyModelUpdateListener listener;

                    if (supplyData.miHpPlus > 0)
                    {
                        // Adds miHpPlus up to mfUseLimit of full HP. Example: HP 500, plus 400 and
                        // limit 0.75 give min(900, 750) = 750.
                        pm.hp = Mathf.Min(pm.hp + supplyData.miHpPlus, (int)(g_playerInitalHP * supplyData.mfUseLimit));
                        if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_FIGHT_HP, out listener))
                        {
                            ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                            listener.Bubble(evt);
                            PoolHandleExtension.Release(evt);
                        }
                    }

                    // mfHpPlusTo raises HP to at least that fraction of full HP and does not lower
                    // it: 0.6 lifts 400 to 600 and leaves 700 alone. The small threshold treats
                    // near-zero floats as unset.
                    if (supplyData.mfHpPlusTo > 0.001f)
                    {
                        int supplyHp = Mathf.RoundToInt(g_playerInitalHP * supplyData.mfHpPlusTo);
                        
                        pm.hp = Mathf.Max(supplyHp, pm.hp);
                        if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_FIGHT_HP, out listener))
                        {
                            ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                            listener.Bubble(evt);
                            PoolHandleExtension.Release(evt);
                        }
                    }

                    if (supplyData.miEnergyPlus > 0)
                    {
                        // Energy is capped at CMaxEnergy from the player init config.
                        pm.energy = Mathf.Min(pm.energy + supplyData.miEnergyPlus, Singleton<StaticDataManager>.instance.GetFightSceneConfig().PlayerInitData.Value.CMaxEnergy);
                        if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_FIGHT_ENERGY, out listener))
                        {
                            ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                            listener.Bubble(evt);
                            PoolHandleExtension.Release(evt);
                        }
                    }

                    FightPlayerPM fpPm = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightPlayerPM();

                    // Scans for the entry keyed by m_supplyRid. If there is none, the effects
                    // above have still applied and nothing is consumed.
                    foreach (var item in fpPm.backpack.items)
                    {
                        if (item.Key == m_supplyRid)
                        {
                            ItemPM iPm = item.Value;
                            iPm.count--;

                            ItemDataManager.E_TYPE type = Singleton<ItemDataManager>.instance.GetItemTypeFromRid(m_supplyRid);
                            // The load drops by one unit of the item type's weight, not going
                            // below zero.
                            fpPm.backpack.currentLoad = Mathf.Max(fpPm.backpack.currentLoad - Singleton<ItemDataManager>.instance.GetItemTypeWeight(type), 0);

                            if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_BACKPACK_WEIGHT, out listener))
                            {
                                ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                                listener.Bubble(evt);
                                PoolHandleExtension.Release(evt);
                            }

                            if (iPm.count > 0)
                            {
                                if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_BACKPACK_UPDATE, out listener))
                                {
                                    ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                                    evt.curs.Clear();
                                    evt.curs.Add(iPm.rid);
                                    listener.Bubble(evt);
                                    PoolHandleExtension.Release(evt);
                                }
                            }
                            else
                            {
                                fpPm.backpack.items.Remove(m_supplyRid);

                                if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_BACKPACK_ADD_OR_REMOVE, out listener))
                                {
                                    ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                                    evt.curs.Clear();
                                    evt.updateWay = PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Remove;
                                    evt.curs.Add(m_supplyRid);
                                    listener.Bubble(evt);
                                    PoolHandleExtension.Release(evt);
                                }
                            }

                            // Leaves the loop right after a possible Remove, since enumerating the
                            // dictionary further after removing from it would throw.
                            break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Per-frame driver that does nothing until the host player and its entity exist. Grenades,
        /// item use and falls update on every call; energy and gas run when their accumulators
        /// reach 1000 ms. The accumulators reset to 0, dropping any overshoot: with 300 ms ticks
        /// they read 300, 600, 900, 1200, fire, and restart at 0.
        /// </summary>
        public void Tick()
        {
            if (Singleton<CtiPlayerManager>.instance.HostPlayer != null &&
                Singleton<CtiPlayerManager>.instance.HostPlayer.playerEntity != null)
            {
                // Milliseconds since the previous update, as returned by CtiStopWatch.UpdateDelta.
                int deltaT = m_timer.UpdateDelta(100);

                UpdateGrenades();
                UpdateUseItem();

                m_energyTickTime += deltaT;

                if (m_energyTickTime >= 1000)
                {
                    m_energyTickTime = 0;

                    UpdateEnergy();
                }

                UpdateFall();

                m_damageAreaTickTime += deltaT;

                if (m_damageAreaTickTime >= 1000)
                {
                    m_damageAreaTickTime = 0;

                    UpdateDamageArea();
                }
            }
        }

        /// <summary>
        /// Builds a fresh single-player scene. It reuses or creates the scene and fight-player
        /// models and registers new ones in pmHandle.caches, then clears the scene collections.
        /// Items queued by PrespawnItems move into spawnItems, and a host remotePlayers entry is
        /// added with a new player uid and four empty weapon slots. FightPlayerPM takes the same
        /// uid, full HP and an empty backpack with max load 200. E_FIGHT_SCENE is bubbled before
        /// E_FIGHT_PLAYER.
        /// </summary>
        private void onRequest_E_FETCH_FIGHT_SCENE(AbstractNetworkPipe<Packet> sender, Packet pkt)
        {
            ProxyModelHandler pmHandle = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler();
            FightScenePM fsPM = pmHandle.FightScenePM();

            if (fsPM == null)
            {
                fsPM = new FightScenePM(pmHandle);
                pmHandle.caches.Add((int)ProxyModelUpdateEvent.ETYPE.E_FIGHT_SCENE, fsPM);
            }

            PlayerPM playerPM = pmHandle.PlayerPM();
            io.dranonix.chiji.fbs.FightConfig conf = Singleton<StaticDataManager>.instance.GetFightSceneConfig();
            var initData = conf.PlayerInitData.Value;

            fsPM.sceneUId = 1;
            fsPM.sceneUUId = "1";
            fsPM.currentFrame = 0;
            fsPM.fightMode = (int)g_fightMode;
            fsPM.remainPlayer = 1;
            fsPM.totalRank = 1;
            fsPM.sceneStatus = 2;

            fsPM.battleConf.TickInterval = 60;
            fsPM.battleConf.InterpoTime = 300;
            fsPM.battleConf.FrameDropThreshold = 40;
            // Speeds, heights and jump impulses are sent as integers in thousandths, truncated by
            // the cast: 3.5 becomes 3500 and 1.2345 becomes 1234.
            fsPM.battleConf.CCrouchSpeed = (int)(initData.CCrouchSpeed * 1000f);
            fsPM.battleConf.CGrovelSpeed = (int)(initData.CGrovelSpeed * 1000f);
            fsPM.battleConf.CRunSpeed = (int)(initData.CRunSpeed * 1000f);
            fsPM.battleConf.CSprintSpeed = (int)(initData.CSprintSpeed * 1000f);
            fsPM.battleConf.CVictimMoveSpeed = (int)(initData.CVictimMoveSpeed * 1000f);
            fsPM.battleConf.CWalkSpeed = (int)(initData.CWalkSpeed * 1000f);
            fsPM.battleConf.CShootCrouchHeight = (int)(initData.ShootCrouchHeight * 1000f);
            fsPM.battleConf.CShootGrovelHeight = (int)(initData.ShootGrovelHeight * 1000f);
            fsPM.battleConf.CShootStandHeight = (int)(initData.ShootStandHeight * 1000f);
            fsPM.battleConf.CSwimBackwardSpeed = (int)(initData.CSwimBackwardSpeed * 1000f);
            fsPM.battleConf.CSwimForwardSpeed = (int)(initData.CSwimForwardSpeed * 1000f);
            fsPM.battleConf.CSwimHorizontalSpeed = (int)(initData.CSwimHorizontalSpeed * 1000f);
            fsPM.battleConf.CSwimHeight = (int)(conf.SwimHeight * 1000f);
            fsPM.battleConf.CJumpImpluse = (int)(conf.ClientJumpImpluse * 1000f);
            fsPM.battleConf.CSprintJumpImpluse = (int)(conf.ClientSprintJumpImpluse * 1000f);
            fsPM.battleConf.CAntiJumpImpluse = (int)(conf.ClientAntiJumpImpluse * 1000f);

            fsPM.allowParachute = false;
            // Everything from a previous fetch is dropped, including remote players such as bots.
            fsPM.aoi.Clear();
            fsPM.remotePlayers.Clear();
            fsPM.spawnItems.Clear();
            fsPM.spawnParcels.Clear();
            fsPM.throwGrenades.Clear();
            fsPM.doors.Clear();
            fsPM.vehicles.Clear();

            // Static flag on CtiAsyncClient, set to false on every fetch.
            CtiAsyncClient.c_client_trusted = false;

            fsPM.safeZoneShrinkStart = false;

            Io.Dranonix.ChijiProtocol.Pb.SafeZoneDTO safeZone = new Io.Dranonix.ChijiProtocol.Pb.SafeZoneDTO();
            safeZone.SafeZoneStep = 0;
            fsPM.safeZone = safeZone;

            Io.Dranonix.ChijiProtocol.Pb.SafeZoneStepDTO safeZoneStep = new Io.Dranonix.ChijiProtocol.Pb.SafeZoneStepDTO();
            safeZoneStep.SafeZoneStep = 0;
            fsPM.safeZoneStep = safeZoneStep;

            // spawnItems was just cleared and itemUid only counts upward, so these Add calls do
            // not collide.
            if (m_prespawnItems.Count > 0)
            {
                for (int i = 0; i < m_prespawnItems.Count; ++i)
                {
                    fsPM.spawnItems.Add(m_prespawnItems[i].uid, m_prespawnItems[i]);
                }
            }

            // Emptied so a later fetch does not add the same uids again.
            m_prespawnItems.Clear();

            RemoteFightPlayerPM hostRpm = new RemoteFightPlayerPM();
            hostRpm.hp = g_playerInitalHP;
            hostRpm.uid = playerUidGen;
            // Uses the first agent of the player profile, so agents must hold at least one entry.
            hostRpm.rid = playerPM.agents[0];
            hostRpm.nickname = "test";
            hostRpm.gameStatus = 4;
            hostRpm.playerState = (int)PMState.ALIVE;
            hostRpm.playerMotionState = 0;
            hostRpm.hatRId = playerPM.equipHat;
            hostRpm.backpackRId = playerPM.equipBackpack;
            hostRpm.nation = 0;

            // Slots 1 to 4 are created with rid -1, the empty marker the handlers check. Later
            // code indexes weaponSlot[1] to weaponSlot[4] directly and relies on all four
            // existing.
            for (int slotIdx = 1; slotIdx <= 4; ++slotIdx)
            {
                WeaponPM wPm = new WeaponPM();
                wPm.rid = -1;
                wPm.slotType = (sbyte)slotIdx;
                wPm.uid = 0;
                hostRpm.weaponSlot.Add(slotIdx, wPm);
            }

            fsPM.remotePlayers.Add(hostRpm.uid, hostRpm);

            FightPlayerPM fpPM = pmHandle.FightPlayerPM();

            if (fpPM == null)
            {
                fpPM = new FightPlayerPM(pmHandle);
                pmHandle.caches.Add((int)ProxyModelUpdateEvent.ETYPE.E_FIGHT_PLAYER, fpPM);
            }

            fpPM.hp = g_playerInitalHP;
            // Chosen from playerPM.gender: 0 gives 20001, and any other value gives 20002.
            fpPM.rid = playerPM.gender == 0 ? 20001 : 20002;
            // Matches the host entry's uid. UpdateDamageArea, UpdateFall and
            // onRequest_SpawnDeadParcel find the host in remotePlayers through FightPlayerPM.uid.
            fpPM.uid = hostRpm.uid;
            fpPM.teamMembers.Clear();
            fpPM.teamMembers.Add(fpPM.uid);
            fpPM.backpack.currentLoad = 0f;
            // The capacity compared against currentLoad by onRequest_AddToBackpack and the
            // re-equip paths.
            fpPM.backpack.maxLoad = 200f;
            fpPM.backpack.items.Clear();

            ProxyModelUpdateListener listener;

            if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_FIGHT_SCENE, out listener))
            {
                ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                evt.updateObj = fsPM;
                listener.Bubble(evt);
                PoolHandleExtension.Release(evt);
            }

            if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_FIGHT_PLAYER, out listener))
            {
                ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                evt.updateObj = fpPM;
                listener.Bubble(evt);
                PoolHandleExtension.Release(evt);
            }
        }

        /// <summary>
        /// Handles one SHOOT entry from a batch. The payload is parsed as CMD_SHOOT_Data; an empty
        /// payload yields no buffer and no targets. One round leaves the host's active weapon if it
        /// is loaded. Each listed target that is known and alive loses the firearm's Damage. Deaths
        /// drop a parcel and remove non-host players. The host then gets E_FIGHT_HP, and any other
        /// target gets an E_HIT.
        /// </summary>
        private void onRequest_E_CMD1_SHOOT(AbstractNetworkPipe<Packet> sender, io.dranonix.chiji_protocol.CMDData data)
        {
            // The payload bytes are copied to the start of a pooled buffer, so GetRootAs can read
            // the nested table from position 0.
            SharedBuffer buffer = data.CmdDataLength > 0 ? CtiUtility.FetchSharedBuffer(data.CmdDataLength) : null;

            if (buffer != null)
            {
                System.Buffer.BlockCopy(data.GetCmdDataBytes().Value.Array, data.GetCmdDataBytes().Value.Offset, buffer.buffer, 0, data.CmdDataLength);
            }

            io.dranonix.chiji_protocol.CMD_SHOOT_Data shootData = buffer == null
                ? default(io.dranonix.chiji_protocol.CMD_SHOOT_Data)
                : io.dranonix.chiji_protocol.CMD_SHOOT_Data.GetRootAsCMD_SHOOT_Data(new ByteBuffer(buffer.buffer));

            RemoteFightPlayerPM host = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().remotePlayers[Singleton<CtiPlayerManager>.instance.HostPlayerID];
            WeaponPM weapon = null;
            CtiAbstractPlayer hostPlayer = Singleton<CtiPlayerManager>.instance.HostPlayer.playerEntity;
            ProxyModelHandler pmHandle = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler();
            ProxyModelUpdateListener listener;

            // Nothing happens when the active slot key is absent, for example activeWeaponSlot 0
            // with slots keyed 1 to 4.
            if (host.weaponSlot.TryGetValue(host.activeWeaponSlot, out weapon))
            {
                if (weapon.rid != -1 && weapon.rest_ammo > 0)
                {
                    weapon.rest_ammo--;

                    if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_WEAPON_AMMO, out listener))
                    {
                        ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                        evt.curs.Clear();
                        evt.curs.Add(host.uid);
                        evt.curs.Add(host.activeWeaponSlot);
                        listener.Bubble(evt);
                        PoolHandleExtension.Release(evt);
                    }
                }

                if (buffer != null && shootData.TargetsLength > 0)
                {
                    // Damage comes from the firearm config for the active weapon's rid.
                    io.dranonix.chiji.fbs.Firearms firearms = Singleton<StaticDataManager>.instance.GetFirearms(weapon.rid);
                    int damage = firearms.Damage;

                    if (damage > 0)
                    {
                        for (int i = 0; i < shootData.TargetsLength; ++i)
                        {
                            RemoteFightPlayerPM target = null;
                            Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.TryGetValue(shootData.Targets(i), out target);

                            // Unknown uids are skipped, and skipping dead targets keeps a death
                            // from being processed twice.
                            if (target == null || target.playerState == (int)PMState.DEAD)
                            {
                                continue;
                            }

                            target.hp = Mathf.Max(target.hp - damage, 0);

                            // Only the host is protected by g_playerCanDie here; it is refilled to
                            // full HP.
                            if (target.hp == 0 && target.uid == host.uid && !g_playerCanDie)
                            {
                                target.hp = Mathf.RoundToInt(g_playerInitalHP);
                            }

                            // The entity lookup supplies the foot position for the dead parcel and
                            // the transforms for the hit data.
                            CtiAbstractPlayer targetPlayer = Singleton<CtiPlayerManager>.instance.GetPlayer(target.uid).playerEntity;

                            if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_REMOTE_PLAYER_HP, out listener))
                            {
                                ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                                evt.curs.Clear();
                                evt.curs.Add(target.uid);
                                listener.Bubble(evt);
                                PoolHandleExtension.Release(evt);
                            }

                            if (target.hp == 0)
                            {
                                target.playerState = (int)PMState.DEAD;

                                if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_PLAYER_STATE, out listener))
                                {
                                    ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                                    evt.curs.Clear();
                                    evt.curs.Add(target.uid);
                                    evt.updateObj = target;
                                    listener.Bubble(evt);
                                    PoolHandleExtension.Release(evt);
                                }

                                // The parcel is built before the remotePlayers removal below,
                                // since onRequest_SpawnDeadParcel reads a non-host player's slots
                                // from that table.
                                onRequest_SpawnDeadParcel(target.uid, targetPlayer.playerController.footPosition);

                                if (target.uid != host.uid)
                                {
                                    Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.Remove(target.uid);

                                    if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_REMOTE_PLAYER_ADD_OR_REMOVE, out listener))
                                    {
                                        ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                                        evt.curs.Clear();
                                        evt.curs.Add(target.uid);
                                        evt.updateWay = PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Remove;
                                        listener.Bubble(evt);
                                        PoolHandleExtension.Release(evt);
                                    }
                                }
                            }

                            // The host's own HP display is driven by E_FIGHT_HP; other targets get
                            // an E_HIT describing the shot instead.
                            if (target.uid == host.uid)
                            {
                                if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_FIGHT_HP, out listener))
                                {
                                    ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                                    evt.curs.Clear();
                                    evt.curs.Add(target.uid);
                                    listener.Bubble(evt);
                                    PoolHandleExtension.Release(evt);
                                }
                            }
                            else if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_HIT, out listener))
                            {
                                ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);

                                Io.Dranonix.ChijiProtocol.Pb.HitDTO hit = new Io.Dranonix.ChijiProtocol.Pb.HitDTO();
                                hit.IsHitHead = false;
                                hit.Target = target.uid;
                                hit.Attack = host.uid;

                                // The length is kept as the ray distance before toTarget is
                                // normalized into the ray direction.
                                Vector3 toTarget = targetPlayer.cachedTrans.position - hostPlayer.cachedTrans.position;
                                float distance = toTarget.magnitude;
                                toTarget.Normalize();

                                // The angle between the two facings, in whole degrees from 0 to
                                // 180.
                                hit.WarnDir = (int)Vector3.Angle(targetPlayer.cachedTrans.forward, hostPlayer.cachedTrans.forward);

                                RaycastHit hitInfo;
                                // The ray runs from the shooter toward the target, limited to the
                                // distance between them and to the enemy layer. HitY is the hit
                                // height above the shooter's feet, or 0.5 when the ray hits
                                // nothing.
                                if (Physics.Raycast(hostPlayer.cachedTrans.position, toTarget, out hitInfo, distance, LayerMask.GetMask("enemy")))
                                {
                                    hit.HitY = hitInfo.point.y - hostPlayer.playerController.footPosition.y;
                                }
                                else
                                {
                                    hit.HitY = 0.5f;
                                }

                                evt.updateObj = hit;
                                listener.Bubble(evt);
                                PoolHandleExtension.Release(evt);
                            }
                        }
                    }
                }
            }

            // The buffer is returned only once shootData is no longer read, since the parsed table
            // points into it.
            if (buffer != null)
            {
                PoolHandleExtension.Release(buffer);
            }
        }

        /// <summary>
        /// Drops something the host carries and places it at the host's feet as a ground item or
        /// parcel. It drops a backpack stack when neither slot field is set, otherwise the given
        /// weapon slot, otherwise the given equipment slot.
        /// </summary>
        private void onRequest_E_CMD2_DROP_ITEM(AbstractNetworkPipe<Packet> sender, io.dranonix.chiji_protocol.CMDData data)
        {
            SharedBuffer buffer = CtiUtility.FetchSharedBuffer(data.CmdDataLength);
            System.Buffer.BlockCopy(data.GetCmdDataBytes().Value.Array, data.GetCmdDataBytes().Value.Offset, buffer.buffer, 0, data.CmdDataLength);
            io.dranonix.chiji_protocol.CMD_DROP_ITEM_Data dropData = io.dranonix.chiji_protocol.CMD_DROP_ITEM_Data.GetRootAsCMD_DROP_ITEM_Data(new ByteBuffer(buffer.buffer));

            RemoteFightPlayerPM host = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().remotePlayers[Singleton<CtiPlayerManager>.instance.HostPlayerID];
            FightPlayerPM fpPM = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightPlayerPM();
            ProxyModelHandler pmHandle = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler();
            ProxyModelUpdateListener listener;

            // Both slot fields unset selects the backpack path; the weapon slot is checked before
            // the equipment slot.
            if (dropData.WeaponSlot == io.dranonix.chiji_protocol.WeaponSlotType.NO_WEAPON_SLOT &&
                dropData.EquipmentSlot == io.dranonix.chiji_protocol.EquipmentType.NO_EQUIPMENT_SLOT)
            {
                ItemPM item = null;
                // Backpack entries are keyed by rid, so dropData.Rid finds the stack directly.
                if (fpPM.backpack.items.TryGetValue(dropData.Rid, out item))
                {
                    ItemDataManager.E_TYPE type = Singleton<ItemDataManager>.instance.GetItemTypeFromRid(item.rid);
                    float weight = 0f;

                    if (type == ItemDataManager.E_TYPE.E_AMMO)
                    {
                        ItemDataManager.ItemDataCtx ammoCtx = Singleton<ItemDataManager>.instance.GetItem(item.rid);
                        Weapon.CtiAmmoData ammoData = ammoCtx.mData as Weapon.CtiAmmoData;
                        weight = ammoData.mfWeight;
                    }
                    else
                    {
                        weight = Singleton<ItemDataManager>.instance.GetItemTypeWeight(type);
                    }

                    // The drop count is clamped to what is held: holding 45 and asking for 60
                    // drops 45.
                    int dropCount = item.count >= dropData.Count ? dropData.Count : item.count;
                    item.count -= dropCount;

                    // Weight per unit is the ammo's own weight for ammo and the item type's weight
                    // otherwise. Example: 45 rounds at 0.5 give 22.5, which Mathf.RoundToInt
                    // rounds to the even value 22.
                    int dropWeight = Mathf.RoundToInt(weight * dropCount);

                    // A stack reaching 0 leaves the backpack with a Remove event; otherwise an
                    // update event is bubbled for the stack.
                    if (item.count <= 0)
                    {
                        fpPM.backpack.items.Remove(item.rid);

                        if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_BACKPACK_ADD_OR_REMOVE, out listener))
                        {
                            ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                            evt.curs.Clear();
                            evt.curs.Add(item.rid);
                            evt.updateWay = PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Remove;
                            listener.Bubble(evt);
                            PoolHandleExtension.Release(evt);
                        }
                    }
                    else if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_BACKPACK_UPDATE, out listener))
                    {
                        ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                        evt.curs.Clear();
                        evt.curs.Add(item.uid);
                        evt.updateObj = fpPM.backpack.items;
                        listener.Bubble(evt);
                        PoolHandleExtension.Release(evt);
                    }

                    // The load falls by the rounded drop weight, not going below zero.
                    fpPM.backpack.currentLoad = Mathf.Max(fpPM.backpack.currentLoad - dropWeight, 0f);

                    if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_BACKPACK_WEIGHT, out listener))
                    {
                        ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                        listener.Bubble(evt);
                        PoolHandleExtension.Release(evt);
                    }

                    // The ground item gets a new uid and the host's foot position.
                    onRequest_SpawnItem(-1, item.rid, dropCount);
                }
            }
            else if (dropData.WeaponSlot != io.dranonix.chiji_protocol.WeaponSlotType.NO_WEAPON_SLOT)
            {
                WeaponPM weapon = null;
                if (host.weaponSlot.TryGetValue((int)dropData.WeaponSlot, out weapon))
                {
                    // Slots other than SLOT4 drop as a parcel carrying their accessories and
                    // stored rounds; SLOT4 drops as a single ground item.
                    if (dropData.WeaponSlot != io.dranonix.chiji_protocol.WeaponSlotType.SLOT4)
                    {
                        onRequest_DropWeapon(weapon);
                    }
                    else
                    {
                        onRequest_SpawnItem(-1, weapon.rid, 1);
                    }

                    // rid -1 marks the slot empty; the WeaponPM object itself stays in place.
                    weapon.rid = -1;

                    if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_WEAPON_UPDATE, out listener))
                    {
                        ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                        evt.curs.Clear();
                        evt.curs.Add(host.uid);
                        evt.curs.Add((int)dropData.WeaponSlot);
                        listener.Bubble(evt);
                        PoolHandleExtension.Release(evt);
                    }

                    // Scans all four slots after clearing this one; the indexing requires slots 1
                    // to 4 to exist.
                    bool hasWeapon = false;
                    for (int slotIdx = 1; slotIdx <= 4; ++slotIdx)
                    {
                        if (host.weaponSlot[slotIdx].rid != -1)
                        {
                            hasWeapon = true;
                            break;
                        }
                    }

                    // The active slot goes to 0, meaning none, when the dropped slot was active or
                    // no weapon remains.
                    if ((sbyte)dropData.WeaponSlot == host.activeWeaponSlot || !hasWeapon)
                    {
                        host.activeWeaponSlot = 0;

                        if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_ACTIVE_WEAPON_SLOT, out listener))
                        {
                            ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                            evt.curs.Clear();
                            evt.curs.Add(host.uid);
                            listener.Bubble(evt);
                            PoolHandleExtension.Release(evt);
                        }
                    }
                }
            }
            else if (dropData.EquipmentSlot != io.dranonix.chiji_protocol.EquipmentType.NO_EQUIPMENT_SLOT)
            {
                EquipmentPM equipment = null;
                if (host.equipmentSlot.TryGetValue((int)dropData.EquipmentSlot, out equipment))
                {
                    // The equipment takes its uid straight from itemUid, and the slot entry is
                    // kept with rid -1.
                    onRequest_SpawnItem(itemUid, equipment.rid, 1);
                    equipment.rid = -1;

                    if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_EQUIPMENT_REMOVE, out listener))
                    {
                        ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                        evt.updateWay = PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Remove;
                        evt.curs.Clear();
                        evt.curs.Add(host.uid);
                        evt.curs.Add((int)dropData.EquipmentSlot);
                        listener.Bubble(evt);
                        PoolHandleExtension.Release(evt);
                    }
                }
            }

            // All branches end here, returning the buffer.
            PoolHandleExtension.Release(buffer);
        }

        /// <summary>
        /// Reloads the host's active weapon from the backpack stack of its ammo type. ReloadMethod
        /// 1 loads one round per command; otherwise the clip is topped up. Example with max clip
        /// 30, 12 loaded and 10 in the backpack: 18 are needed and 10 are loaded, giving 22 in the
        /// weapon and 0 in the stack. The backpack load drops by the rounded weight of the rounds
        /// loaded.
        /// </summary>
        private void onRequest_E_CMD2_RELOAD_WEAPON(AbstractNetworkPipe<Packet> sender, io.dranonix.chiji_protocol.CMDData data)
        {
            ProxyModelHandler pmHandle = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler();
            RemoteFightPlayerPM host = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().remotePlayers[Singleton<CtiPlayerManager>.instance.HostPlayerID];
            WeaponPM weapon = null;

            if (host.weaponSlot.TryGetValue(host.activeWeaponSlot, out weapon) && weapon.rid != -1)
            {
                ItemDataManager.ItemDataCtx weaponCtx = Singleton<ItemDataManager>.instance.GetItem(weapon.rid);
                Weapon.CtiWeaponData weaponData = weaponCtx.mData as Weapon.CtiWeaponData;
                int ammoRid = Singleton<ItemDataManager>.instance.mBulletType2Rid[(int)weaponData.meAmmo1Type];

                FightPlayerPM fpPM = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightPlayerPM();
                ItemPM ammoItem = null;

                // Without a stack of the matching ammo rid, nothing is reloaded.
                if (fpPM.backpack.items.TryGetValue(ammoRid, out ammoItem))
                {
                    int needed = weaponData.ReloadMethod == 1 ? 1 : weaponData.GetMaxClip1() - weapon.rest_ammo;

                    if (needed > 0)
                    {
                        int loaded = ammoItem.count >= needed ? needed : ammoItem.count;
                        weapon.rest_ammo += loaded;

                        // With unlimited bullets the stack count stays as it was.
                        if (!g_unlimitedBullet)
                        {
                            ammoItem.count -= loaded;
                        }

                        ItemDataManager.ItemDataCtx ammoCtx = Singleton<ItemDataManager>.instance.GetItem(ammoRid);
                        Weapon.CtiAmmoData ammoData = ammoCtx.mData as Weapon.CtiAmmoData;

                        // Rounded to whole load units and kept from going below zero.
                        fpPM.backpack.currentLoad = Mathf.Max(fpPM.backpack.currentLoad - Mathf.RoundToInt(loaded * ammoData.mfWeight), 0f);

                        ProxyModelUpdateListener listener;

                        if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_WEAPON_AMMO, out listener))
                        {
                            ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                            evt.curs.Clear();
                            evt.curs.Add(host.uid);
                            evt.curs.Add(host.activeWeaponSlot);
                            listener.Bubble(evt);
                            PoolHandleExtension.Release(evt);
                        }

                        if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_BACKPACK_UPDATE, out listener))
                        {
                            ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                            evt.curs.Clear();
                            evt.curs.Add(ammoRid);
                            evt.updateObj = fpPM.backpack.items;
                            listener.Bubble(evt);
                            PoolHandleExtension.Release(evt);
                        }

                        if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_BACKPACK_WEIGHT, out listener))
                        {
                            ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                            listener.Bubble(evt);
                            PoolHandleExtension.Release(evt);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the host's active slot straight from the payload and bubbles E_ACTIVE_WEAPON_SLOT;
        /// the slot's contents are not examined.
        /// </summary>
        private void onRequest_E_CMD2_CHANGE_WEAPON(AbstractNetworkPipe<Packet> sender, io.dranonix.chiji_protocol.CMDData data)
        {
            SharedBuffer buffer = CtiUtility.FetchSharedBuffer(data.CmdDataLength);
            System.Buffer.BlockCopy(data.GetCmdDataBytes().Value.Array, data.GetCmdDataBytes().Value.Offset, buffer.buffer, 0, data.CmdDataLength);
            io.dranonix.chiji_protocol.CMD_CHANGE_WEAPON_Data changeData = io.dranonix.chiji_protocol.CMD_CHANGE_WEAPON_Data.GetRootAsCMD_CHANGE_WEAPON_Data(new ByteBuffer(buffer.buffer));

            ProxyModelHandler pmHandle = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler();
            RemoteFightPlayerPM host = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().remotePlayers[Singleton<CtiPlayerManager>.instance.HostPlayerID];

            host.activeWeaponSlot = (sbyte)changeData.Slot;

            ProxyModelUpdateListener listener;

            if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_ACTIVE_WEAPON_SLOT, out listener))
            {
                ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                evt.curs.Clear();
                evt.curs.Add(host.uid);
                listener.Bubble(evt);
                PoolHandleExtension.Release(evt);
            }

            PoolHandleExtension.Release(buffer);
        }

        /// <summary>
        /// Door states are kept in a map keyed by door uid. An unseen door is added with the
        /// requested status. A known door at 0 takes the requested status, and any other value goes
        /// back to 0. Example: request 2 on a door at 0 gives 2, and the next toggle gives 0
        /// whatever is requested.
        /// </summary>
        private void onRequest_E_CMD2_TOGGLE_DOOR(AbstractNetworkPipe<Packet> sender, io.dranonix.chiji_protocol.CMDData data)
        {
            FightScenePM fsPM = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM();

            SharedBuffer buffer = CtiUtility.FetchSharedBuffer(data.CmdDataLength);
            System.Buffer.BlockCopy(data.GetCmdDataBytes().Value.Array, data.GetCmdDataBytes().Value.Offset, buffer.buffer, 0, data.CmdDataLength);
            io.dranonix.chiji_protocol.CMD_TOGGLE_DOOR_Data doorData = io.dranonix.chiji_protocol.CMD_TOGGLE_DOOR_Data.GetRootAsCMD_TOGGLE_DOOR_Data(new ByteBuffer(buffer.buffer));

            if (fsPM.doors.ContainsKey(doorData.Uid))
            {
                // The comparison uses the stored value narrowed to sbyte.
                if ((sbyte)fsPM.doors[doorData.Uid] == 0)
                {
                    fsPM.doors[doorData.Uid] = (int)doorData.ToggleStatus;
                }
                else
                {
                    fsPM.doors[doorData.Uid] = 0;
                }
            }
            else
            {
                fsPM.doors.Add(doorData.Uid, (int)doorData.ToggleStatus);
            }

            PoolHandleExtension.Release(buffer);

            ProxyModelUpdateListener listener;
            ProxyModelHandler pmHandle = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler();

            if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_DOOR_UPDATE, out listener))
            {
                ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                evt.curs.Clear();
                evt.curs.Add(doorData.Uid);
                evt.updateWay = PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Update;
                listener.Bubble(evt);
                PoolHandleExtension.Release(evt);
            }
        }

        /// <summary>
        /// GM text is colon separated: the first part names the command and the rest become string
        /// arguments. For example, "item:1001:5" gives cmd "item" and args ["1001", "5"]. With no
        /// colon, args is null.
        /// </summary>
        private void onRequest_E_CMD2_GM_CMD(AbstractNetworkPipe<Packet> sender, io.dranonix.chiji_protocol.CMDData data)
        {
            SharedBuffer buffer = CtiUtility.FetchSharedBuffer(data.CmdDataLength);
            System.Buffer.BlockCopy(data.GetCmdDataBytes().Value.Array, data.GetCmdDataBytes().Value.Offset, buffer.buffer, 0, data.CmdDataLength);
            io.dranonix.chiji_protocol.GM_CMD_Data gmData = io.dranonix.chiji_protocol.GM_CMD_Data.GetRootAsGM_CMD_Data(new ByteBuffer(buffer.buffer));

            string cmdLine = gmData.Cmd;

            // Cmd has already been read into a string, so the buffer can go back to the pool
            // before parsing.
            PoolHandleExtension.Release(buffer);

            string[] parts = cmdLine.Split(':');

            if (parts.Length > 0)
            {
                object[] args = parts.Length - 1 > 0 ? new object[parts.Length - 1] : null;

                for (int i = 1; i < parts.Length; ++i)
                {
                    args[i - 1] = parts[i];
                }

                ParseGMCommand(parts[0], args);
            }
        }

        /// <summary>
        /// Looks the uid up as a ground item first, passing parcel uid -1. It then tries it as a
        /// whole parcel, passing the parcel uid as both the parcel and the item uid. The second
        /// form matches parcels made by onRequest_DropWeapon, whose uid is the weapon's uid.
        /// </summary>
        private void onRequest_E_CMD2_PICK_ITEM(AbstractNetworkPipe<Packet> sender, io.dranonix.chiji_protocol.CMDData data)
        {
            SharedBuffer buffer = CtiUtility.FetchSharedBuffer(data.CmdDataLength);
            System.Buffer.BlockCopy(data.GetCmdDataBytes().Value.Array, data.GetCmdDataBytes().Value.Offset, buffer.buffer, 0, data.CmdDataLength);
            io.dranonix.chiji_protocol.CMD_PICK_ITEM_Data pickData = io.dranonix.chiji_protocol.CMD_PICK_ITEM_Data.GetRootAsCMD_PICK_ITEM_Data(new ByteBuffer(buffer.buffer));

            FightScenePM fsPM = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM();

            if (fsPM.spawnItems.ContainsKey(pickData.SceneItemUId))
            {
                onRequest_PickupItem(-1, pickData.SceneItemUId, fsPM.spawnItems[pickData.SceneItemUId].rid, pickData.WeaponSlot, pickData.EquipmentSlot);
            }
            else if (fsPM.spawnParcels.ContainsKey(pickData.SceneItemUId))
            {
                onRequest_PickupItem(pickData.SceneItemUId, pickData.SceneItemUId, fsPM.spawnParcels[pickData.SceneItemUId].rid, pickData.WeaponSlot, pickData.EquipmentSlot);
            }

            PoolHandleExtension.Release(buffer);
        }

        /// <summary>
        /// Takes one entry out of a parcel by parcel uid and parcel item uid; unknown uids are
        /// ignored.
        /// </summary>
        private void onRequest_E_CMD2_PICK_PARCEL(AbstractNetworkPipe<Packet> sender, io.dranonix.chiji_protocol.CMDData data)
        {
            SharedBuffer buffer = CtiUtility.FetchSharedBuffer(data.CmdDataLength);
            System.Buffer.BlockCopy(data.GetCmdDataBytes().Value.Array, data.GetCmdDataBytes().Value.Offset, buffer.buffer, 0, data.CmdDataLength);
            io.dranonix.chiji_protocol.CMD_PICK_PARCEL_Data pickData = io.dranonix.chiji_protocol.CMD_PICK_PARCEL_Data.GetRootAsCMD_PICK_PARCEL_Data(new ByteBuffer(buffer.buffer));

            FightScenePM fsPM = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM();

            if (fsPM.spawnParcels.ContainsKey(pickData.SceneParcelUId))
            {
                SpawnParcelPM parcel = fsPM.spawnParcels[pickData.SceneParcelUId];

                if (parcel.items.ContainsKey(pickData.ParcelItemUId))
                {
                    onRequest_PickupItem(pickData.SceneParcelUId, pickData.ParcelItemUId, parcel.items[pickData.ParcelItemUId].rid, pickData.WeaponSlot, pickData.EquipmentSlot);
                }
            }

            PoolHandleExtension.Release(buffer);
        }

        /// <summary>
        /// The accessory source is chosen by the first positive field: a backpack rid, then a
        /// ground item uid, then a parcel item, which needs both uids.
        /// </summary>
        private void onRequest_E_CMD2_EQUIPMENT_ACCESSORIES(AbstractNetworkPipe<Packet> sender, io.dranonix.chiji_protocol.CMDData data)
        {
            SharedBuffer buffer = CtiUtility.FetchSharedBuffer(data.CmdDataLength);
            System.Buffer.BlockCopy(data.GetCmdDataBytes().Value.Array, data.GetCmdDataBytes().Value.Offset, buffer.buffer, 0, data.CmdDataLength);
            io.dranonix.chiji_protocol.CMD_EQUIP_ACCESSORIES_Data equipData = io.dranonix.chiji_protocol.CMD_EQUIP_ACCESSORIES_Data.GetRootAsCMD_EQUIP_ACCESSORIES_Data(new ByteBuffer(buffer.buffer));

            if (equipData.BackpackItemRId > 0)
            {
                onRequest_EquipAccessories_From_Backpack(equipData.BackpackItemRId, equipData.WeaponSlot, equipData.FirearmsSlot);
            }
            else if (equipData.SceneSpawnItemUId > 0)
            {
                onRequest_EquipAccessories_From_Ground(equipData.SceneSpawnItemUId, equipData.WeaponSlot, equipData.FirearmsSlot);
            }
            else if (equipData.ParcelItemUId > 0 && equipData.SceneParcelUId > 0)
            {
                onRequest_EquipAccessories_From_Parcel(equipData.SceneParcelUId, equipData.ParcelItemUId, equipData.WeaponSlot, equipData.FirearmsSlot);
            }

            PoolHandleExtension.Release(buffer);
        }

        private void onRequest_E_CMD2_UNEQUIPMENT_ACCESSORIES(AbstractNetworkPipe<Packet> sender, io.dranonix.chiji_protocol.CMDData data)
        {
            SharedBuffer buffer = CtiUtility.FetchSharedBuffer(data.CmdDataLength);
            System.Buffer.BlockCopy(data.GetCmdDataBytes().Value.Array, data.GetCmdDataBytes().Value.Offset, buffer.buffer, 0, data.CmdDataLength);
            io.dranonix.chiji_protocol.CMD_UNEQUIP_ACCESSORIES_Data unequipData = io.dranonix.chiji_protocol.CMD_UNEQUIP_ACCESSORIES_Data.GetRootAsCMD_UNEQUIP_ACCESSORIES_Data(new ByteBuffer(buffer.buffer));

            // IsIntoBackpack is negated into dropIntoGround; a full backpack can still send the
            // accessory to the ground.
            onRequest_UnequipAccessories(unequipData.WeaponSlot, unequipData.FirearmsSlot, !unequipData.IsIntoBackpack);

            PoolHandleExtension.Release(buffer);
        }

        /// <summary>
        /// Refills the grenade slot from the backpack after a throw. The first entry in enumeration
        /// order whose key exceeds 19000 and whose count is positive moves one unit into slot 4. It
        /// returns true when a grenade was equipped, so the caller knows whether to announce an
        /// empty slot itself.
        /// </summary>
        private bool onRequest_PickAndEquipGrenade()
        {
            ProxyModelHandler pmHandle = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler();
            FightPlayerPM fpPM = pmHandle.FightPlayerPM();
            var iter = fpPM.backpack.items.GetEnumerator();
            RemoteFightPlayerPM host = pmHandle.FightScenePM().remotePlayers[Singleton<CtiPlayerManager>.instance.HostPlayerID];
            WeaponPM grenadeSlot = host.weaponSlot[4];
            ProxyModelUpdateListener listener;
            bool equipped = false;

            while (iter.MoveNext())
            {
                if (iter.Current.Key > 19000 && iter.Current.Value.count > 0)
                {
                    grenadeSlot.rid = iter.Current.Key;
                    // One throw is loaded into the slot.
                    grenadeSlot.rest_ammo = 1;
                    grenadeSlot.slotType = 4;
                    equipped = true;

                    if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_WEAPON_UPDATE, out listener))
                    {
                        ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                        evt.curs.Clear();
                        evt.curs.Add(host.uid);
                        evt.curs.Add(4);
                        listener.Bubble(evt);
                        PoolHandleExtension.Release(evt);
                    }

                    ItemDataManager.E_TYPE type = Singleton<ItemDataManager>.instance.GetItemTypeFromRid(iter.Current.Key);
                    int weight = Singleton<ItemDataManager>.instance.GetItemTypeWeight(type);
                    // One unit of the type weight comes off the load.
                    fpPM.backpack.currentLoad = Mathf.Max(fpPM.backpack.currentLoad - weight, 0f);

                    ItemPM item = iter.Current.Value;
                    item.count--;

                    if (item.count <= 0)
                    {
                        fpPM.backpack.items.Remove(item.rid);

                        if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_BACKPACK_ADD_OR_REMOVE, out listener))
                        {
                            ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                            evt.curs.Clear();
                            evt.curs.Add(item.rid);
                            evt.updateWay = PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Remove;
                            listener.Bubble(evt);
                            PoolHandleExtension.Release(evt);
                        }
                    }
                    else if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_BACKPACK_UPDATE, out listener))
                    {
                        ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                        evt.curs.Clear();
                        evt.curs.Add(item.rid);
                        listener.Bubble(evt);
                        PoolHandleExtension.Release(evt);
                    }

                    if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_BACKPACK_WEIGHT, out listener))
                    {
                        ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                        listener.Bubble(evt);
                        PoolHandleExtension.Release(evt);
                    }

                    // Stops after the first match; enumerating further would also throw after the
                    // Remove above.
                    break;
                }
            }

            return equipped;
        }

        /// <summary>
        /// Handles a THROW_GRENADE entry from a batch, and nothing happens unless slot 4 holds a
        /// grenade. The throw is recorded twice under one new grenade uid. A GrenadePM with launch
        /// position and direction goes into throwGrenades, and a Grenade whose countdown starts now
        /// goes into m_grenadeTable. The slot is then emptied and refilled from the backpack when
        /// possible.
        /// </summary>
        private void onRequest_E_CMD2_THROW_GRENADE(AbstractNetworkPipe<Packet> sender, io.dranonix.chiji_protocol.CMDData data)
        {
            SharedBuffer buffer = CtiUtility.FetchSharedBuffer(data.CmdDataLength);
            System.Buffer.BlockCopy(data.GetCmdDataBytes().Value.Array, data.GetCmdDataBytes().Value.Offset, buffer.buffer, 0, data.CmdDataLength);
            io.dranonix.chiji_protocol.CMD_THROW_GRENADE_Data throwData = io.dranonix.chiji_protocol.CMD_THROW_GRENADE_Data.GetRootAsCMD_THROW_GRENADE_Data(new ByteBuffer(buffer.buffer));

            ProxyModelHandler pmHandle = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler();
            RemoteFightPlayerPM host = pmHandle.FightScenePM().remotePlayers[Singleton<CtiPlayerManager>.instance.HostPlayerID];
            WeaponPM grenadeSlot = null;

            if (host.weaponSlot.TryGetValue(4, out grenadeSlot) && grenadeSlot.rid != -1)
            {
                // grenadeUid is read only once, so the scene entry, the table key and the event
                // all share this value.
                GrenadePM grenadePM = new GrenadePM();
                grenadePM.uid = grenadeUid;
                grenadePM.rid = grenadeSlot.rid;
                grenadePM.seq = throwData.Seq;
                grenadePM.ownerUid = host.uid;

                // The grenade's position is filled in by later SYNC_GRENADE commands carrying this
                // uid.
                Grenade grenade = new Grenade(grenadeSlot.rid);
                m_grenadeTable.Add(grenadePM.uid, grenade);

                var holder = Singleton<FlatBufferBuilderPool>.instance.Fetch();
                FlatBufferBuilder builder = holder.Value;
                var offset = io.dranonix.chiji_protocol.Vec3.CreateVec3(builder, throwData.X, throwData.Y, throwData.Z);
                builder.Finish(offset.Value);
                grenadePM.pos = builder.SizedByteArray();
                holder.Release();

                // A second pooled builder serializes the direction, since the first has been
                // finished and released.
                holder = Singleton<FlatBufferBuilderPool>.instance.Fetch();
                builder = holder.Value;
                offset = io.dranonix.chiji_protocol.Vec3.CreateVec3(builder, throwData.FireX, throwData.FireY, throwData.FireZ);
                builder.Finish(offset.Value);
                grenadePM.dir = builder.SizedByteArray();
                holder.Release();

                pmHandle.FightScenePM().throwGrenades.Add(grenadePM.uid, grenadePM);

                ProxyModelUpdateListener listener;

                if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_THROW_GRENADE_ADD_OR_REMOVE, out listener))
                {
                    ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                    evt.updateWay = PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Add;
                    evt.updateObj = pmHandle.FightScenePM().throwGrenades;
                    evt.curs.Clear();
                    evt.curs.Add(grenadePM.uid);
                    listener.Bubble(evt);
                    PoolHandleExtension.Release(evt);
                }

                // The slot is emptied before the refill attempt, which overwrites it when a
                // grenade is found.
                grenadeSlot.rid = -1;
                grenadeSlot.rest_ammo = 0;

                // onRequest_PickAndEquipGrenade bubbles its own update when it equips, so only an
                // empty result needs E_WEAPON_UPDATE here.
                if (!onRequest_PickAndEquipGrenade() && pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_WEAPON_UPDATE, out listener))
                {
                    ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                    evt.curs.Clear();
                    evt.curs.Add(host.uid);
                    evt.curs.Add(4);
                    listener.Bubble(evt);
                    PoolHandleExtension.Release(evt);
                }
            }

            PoolHandleExtension.Release(buffer);
        }

        private void onRequest_E_CMD2_EQUIP_GRENADE(AbstractNetworkPipe<Packet> sender, io.dranonix.chiji_protocol.CMDData data)
        {
            SharedBuffer buffer = CtiUtility.FetchSharedBuffer(data.CmdDataLength);
            System.Buffer.BlockCopy(data.GetCmdDataBytes().Value.Array, data.GetCmdDataBytes().Value.Offset, buffer.buffer, 0, data.CmdDataLength);
            io.dranonix.chiji_protocol.CMD_EQUIP_GRENADE_Data equipData = io.dranonix.chiji_protocol.CMD_EQUIP_GRENADE_Data.GetRootAsCMD_EQUIP_GRENADE_Data(new ByteBuffer(buffer.buffer));

            onRequest_EquipGrenade(equipData.Rid);

            PoolHandleExtension.Release(buffer);
        }

        /// <summary>
        /// Moves a live grenade. Uids of grenades that already exploded and left m_grenadeTable are
        /// ignored.
        /// </summary>
        private void onRequest_E_CMD2_SYNC_GRENADE(AbstractNetworkPipe<Packet> sender, io.dranonix.chiji_protocol.CMDData data)
        {
            SharedBuffer buffer = CtiUtility.FetchSharedBuffer(data.CmdDataLength);
            System.Buffer.BlockCopy(data.GetCmdDataBytes().Value.Array, data.GetCmdDataBytes().Value.Offset, buffer.buffer, 0, data.CmdDataLength);
            io.dranonix.chiji_protocol.CMD_SYNC_GRENADE_Data syncData = io.dranonix.chiji_protocol.CMD_SYNC_GRENADE_Data.GetRootAsCMD_SYNC_GRENADE_Data(new ByteBuffer(buffer.buffer));

            Grenade grenade = null;
            if (m_grenadeTable.TryGetValue(syncData.Uid, out grenade))
            {
                grenade.position = new Vector3(syncData.X, syncData.Y, syncData.Z);
            }

            PoolHandleExtension.Release(buffer);
        }

        /// <summary>
        /// Starts an item use. The supply's mfUseTime seconds become m_supplyUseTime ms (6 gives
        /// 6000), and the start time and host foot position are recorded for UpdateUseItem. A
        /// second USE_ITEM restarts the timer with the new rid.
        /// </summary>
        private void onRequest_E_CMD2_USE_ITEM(AbstractNetworkPipe<Packet> sender, io.dranonix.chiji_protocol.CMDData data)
        {
            SharedBuffer buffer = CtiUtility.FetchSharedBuffer(data.CmdDataLength);
            System.Buffer.BlockCopy(data.GetCmdDataBytes().Value.Array, data.GetCmdDataBytes().Value.Offset, buffer.buffer, 0, data.CmdDataLength);
            io.dranonix.chiji_protocol.CMD_USE_ITEM_Data useData = io.dranonix.chiji_protocol.CMD_USE_ITEM_Data.GetRootAsCMD_USE_ITEM_Data(new ByteBuffer(buffer.buffer));

            ItemDataManager.ItemDataCtx supplyCtx = Singleton<ItemDataManager>.instance.GetItem(useData.Rid);

            // The rid must resolve to supply data, because the as-cast gives null for any other
            // item kind.
            m_supplyUseTime = (int)((supplyCtx.mData as Weapon.CtiSupplyData).mfUseTime * 1000f);
            m_supplyRid = useData.Rid;
            m_startUseItem = true;
            m_startUseItemTime = m_timer.ElapsedTime();
            m_itemUsePos = Singleton<CtiPlayerManager>.instance.HostPlayer.playerEntity.playerController.footPosition;

            Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightPlayerPM().useItem_ACK = true;

            PoolHandleExtension.Release(buffer);
        }

        /// <summary>
        /// Replaces the scene's mark with one placed by the host; MARK is exempt from the item-use
        /// cancel in Receive.
        /// </summary>
        private void onRequest_E_CMD2_MARK(AbstractNetworkPipe<Packet> sender, io.dranonix.chiji_protocol.CMDData data)
        {
            SharedBuffer buffer = CtiUtility.FetchSharedBuffer(data.CmdDataLength);
            System.Buffer.BlockCopy(data.GetCmdDataBytes().Value.Array, data.GetCmdDataBytes().Value.Offset, buffer.buffer, 0, data.CmdDataLength);
            io.dranonix.chiji_protocol.CMD_MARK_Data markData = io.dranonix.chiji_protocol.CMD_MARK_Data.GetRootAsCMD_MARK_Data(new ByteBuffer(buffer.buffer));

            Io.Dranonix.ChijiProtocol.Pb.PlayerMarkDTO mark = new Io.Dranonix.ChijiProtocol.Pb.PlayerMarkDTO();
            mark.Dir = markData.Dir;
            mark.PlayerUId = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightPlayerPM().uid;
            mark.X = markData.X;
            mark.Y = markData.Y;
            mark.MarkType = markData.MarkType;

            PoolHandleExtension.Release(buffer);

            ProxyModelUpdateListener listener;

            // A new mark overwrites the previous one, since the scene holds a single mark.
            Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().mark = mark;

            if (Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_MARK, out listener))
            {
                ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                listener.Bubble(evt);
                PoolHandleExtension.Release(evt);
            }
        }

        /// <summary>
        /// Puts grenade rid into slot 4. A grenade already there goes to the backpack when one unit
        /// of its type weight fits under maxLoad, and onto the ground otherwise. Example: load 195
        /// of 200 with weight 10 reaches 205, so the old grenade is dropped. With rid above 0, one
        /// unit of rid is taken from the backpack if present. E_WEAPON_ADD is bubbled whenever slot
        /// 4 exists and a listener is registered.
        /// </summary>
        private void onRequest_EquipGrenade(int rid)
        {
            ProxyModelHandler pmHandle = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler();
            RemoteFightPlayerPM host = pmHandle.FightScenePM().remotePlayers[Singleton<CtiPlayerManager>.instance.HostPlayerID];
            WeaponPM grenadeSlot = null;
            ProxyModelUpdateListener listener;

            if (host.weaponSlot.TryGetValue(4, out grenadeSlot))
            {
                bool dropToGround = false;
                int dropRid = -1;

                if (grenadeSlot.rid != -1)
                {
                    ItemDataManager.E_TYPE type = Singleton<ItemDataManager>.instance.GetItemTypeFromRid(grenadeSlot.rid);
                    int weight = Singleton<ItemDataManager>.instance.GetItemTypeWeight(type);
                    FightPlayerPM fpPM = pmHandle.FightPlayerPM();

                    if (fpPM.backpack.currentLoad + weight > fpPM.backpack.maxLoad)
                    {
                        dropToGround = true;
                        dropRid = grenadeSlot.rid;
                    }
                    else
                    {
                        onRequest_AddToBackpack(grenadeSlot.rid, 1);
                    }

                    // The slot is cleared before the new rid is set, so a rid of 0 leaves it
                    // empty.
                    grenadeSlot.rid = -1;
                }

                if (dropToGround)
                {
                    onRequest_SpawnItem(-1, dropRid, 1);
                }

                if (rid > 0)
                {
                    grenadeSlot.rid = rid;
                    grenadeSlot.rest_ammo = 1;

                    FightPlayerPM packPM = pmHandle.FightPlayerPM();
                    ItemPM packItem = null;
                    // The slot is filled first; a backpack stack of rid, when present, then loses
                    // one unit.
                    if (packPM.backpack.items.TryGetValue(rid, out packItem))
                    {
                        packItem.count--;
                        ItemDataManager.E_TYPE newType = Singleton<ItemDataManager>.instance.GetItemTypeFromRid(rid);
                        packPM.backpack.currentLoad = Mathf.Max(packPM.backpack.currentLoad - Singleton<ItemDataManager>.instance.GetItemTypeWeight(newType), 0f);

                        if (packItem.count <= 0)
                        {
                            packPM.backpack.items.Remove(rid);

                            if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_BACKPACK_ADD_OR_REMOVE, out listener))
                            {
                                ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                                evt.curs.Clear();
                                evt.curs.Add(rid);
                                evt.updateWay = PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Remove;
                                listener.Bubble(evt);
                                PoolHandleExtension.Release(evt);
                            }
                        }
                        else if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_BACKPACK_UPDATE, out listener))
                        {
                            ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                            evt.curs.Clear();
                            evt.curs.Add(rid);
                            listener.Bubble(evt);
                            PoolHandleExtension.Release(evt);
                        }

                        if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_BACKPACK_WEIGHT, out listener))
                        {
                            ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                            listener.Bubble(evt);
                            PoolHandleExtension.Release(evt);
                        }
                    }
                }

                if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_WEAPON_ADD, out listener))
                {
                    ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                    evt.curs.Clear();
                    evt.curs.Add(host.uid);
                    evt.curs.Add(4);
                    listener.Bubble(evt);
                    PoolHandleExtension.Release(evt);
                }
            }
        }

        /// <summary>
        /// Removes the accessory in firearmsType from the weapon in weaponSlot. It goes to the
        /// backpack unless dropIntoGround is set or one unit of its type weight would exceed
        /// maxLoad; in those cases it spawns at the host's feet. Nothing moves when the weapon or
        /// accessory is absent.
        /// </summary>
        private void onRequest_UnequipAccessories(io.dranonix.chiji_protocol.WeaponSlotType weaponSlot, io.dranonix.chiji_protocol.FirearmsAccessoriesType firearmsType, bool dropIntoGround)
        {
            ProxyModelHandler pmHandle = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler();
            RemoteFightPlayerPM host = pmHandle.FightScenePM().remotePlayers[Singleton<CtiPlayerManager>.instance.HostPlayerID];
            WeaponPM weapon = null;
            ProxyModelUpdateListener listener;
            bool dropToGround = dropIntoGround;
            // Stays 0 when nothing was removed, which skips the placement step.
            int accessoryRid = 0;

            if (host.weaponSlot.TryGetValue((int)weaponSlot, out weapon) && weapon.slots.ContainsKey((int)firearmsType))
            {
                accessoryRid = weapon.slots[(int)firearmsType].rid;
                weapon.slots.Remove((int)firearmsType);

                if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_WEAPON_ACCESSORIES, out listener))
                {
                    ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                    evt.curs.Clear();
                    evt.curs.Add(host.uid);
                    evt.curs.Add((int)weaponSlot);
                    evt.curs.Add((int)firearmsType);
                    listener.Bubble(evt);
                    PoolHandleExtension.Release(evt);
                }
            }

            if (accessoryRid > 0)
            {
                if (!dropToGround)
                {
                    FightPlayerPM fpPM = pmHandle.FightPlayerPM();
                    ItemDataManager.E_TYPE type = Singleton<ItemDataManager>.instance.GetItemTypeFromRid(accessoryRid);
                    int weight = Singleton<ItemDataManager>.instance.GetItemTypeWeight(type);

                    // Over maxLoad, the accessory is redirected to the ground below.
                    if (fpPM.backpack.currentLoad + weight > fpPM.backpack.maxLoad)
                    {
                        dropToGround = true;
                    }
                    else
                    {
                        fpPM.backpack.currentLoad += weight;

                        ItemPM item = null;
                        // An existing stack grows by one; otherwise a new entry with a fresh uid
                        // is added.
                        if (fpPM.backpack.items.TryGetValue(accessoryRid, out item))
                        {
                            item.count++;

                            if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_BACKPACK_UPDATE, out listener))
                            {
                                ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                                evt.curs.Clear();
                                evt.curs.Add(item.rid);
                                listener.Bubble(evt);
                                PoolHandleExtension.Release(evt);
                            }
                        }
                        else
                        {
                            item = new ItemPM();
                            item.rid = accessoryRid;
                            item.count = 1;
                            item.uid = itemUid;
                            fpPM.backpack.items.Add(accessoryRid, item);

                            if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_BACKPACK_ADD_OR_REMOVE, out listener))
                            {
                                ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                                evt.updateWay = PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Add;
                                evt.curs.Clear();
                                evt.curs.Add(accessoryRid);
                                listener.Bubble(evt);
                                PoolHandleExtension.Release(evt);
                            }
                        }

                        if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_BACKPACK_WEIGHT, out listener))
                        {
                            ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                            listener.Bubble(evt);
                            PoolHandleExtension.Release(evt);
                        }
                    }
                }

                if (dropToGround)
                {
                    onRequest_SpawnItem(-1, accessoryRid, 1);
                }
            }
        }

        /// <summary>
        /// Equips an accessory from the backpack. One unit leaves the stack and its type weight
        /// leaves the load, then onRequest_ProcessAddon fits it and handles whatever it displaces.
        /// An absent rid does nothing.
        /// </summary>
        private void onRequest_EquipAccessories_From_Backpack(int rid, io.dranonix.chiji_protocol.WeaponSlotType weaponSlot, io.dranonix.chiji_protocol.FirearmsAccessoriesType firearmsType)
        {
            ProxyModelHandler pmHandle = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler();
            FightPlayerPM fpPM = pmHandle.FightPlayerPM();
            ProxyModelUpdateListener listener;

            if (fpPM.backpack.items.ContainsKey(rid))
            {
                ItemPM item = fpPM.backpack.items[rid];
                item.count = item.count - 1;

                // A stack reaching 0 is removed; otherwise the stack update is bubbled.
                if (item.count <= 0)
                {
                    fpPM.backpack.items.Remove(rid);

                    if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_BACKPACK_ADD_OR_REMOVE, out listener))
                    {
                        ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                        evt.updateWay = PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Remove;
                        evt.curs.Clear();
                        evt.curs.Add(rid);
                        listener.Bubble(evt);
                        PoolHandleExtension.Release(evt);
                    }
                }
                else if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_BACKPACK_UPDATE, out listener))
                {
                    ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                    evt.curs.Clear();
                    evt.curs.Add(rid);
                    listener.Bubble(evt);
                    PoolHandleExtension.Release(evt);
                }

                ItemDataManager.E_TYPE type = Singleton<ItemDataManager>.instance.GetItemTypeFromRid(rid);
                fpPM.backpack.currentLoad = Mathf.Max(fpPM.backpack.currentLoad - Singleton<ItemDataManager>.instance.GetItemTypeWeight(type), 0f);

                if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_BACKPACK_WEIGHT, out listener))
                {
                    ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                    listener.Bubble(evt);
                    PoolHandleExtension.Release(evt);
                }

                onRequest_ProcessAddon(rid, weaponSlot, firearmsType);
            }
        }

        /// <summary>
        /// Equips an accessory from a ground item. One unit leaves the stack, and a stack reaching
        /// 0 is removed with an event. Then onRequest_ProcessAddon fits it.
        /// </summary>
        private void onRequest_EquipAccessories_From_Ground(int uid, io.dranonix.chiji_protocol.WeaponSlotType weaponSlot, io.dranonix.chiji_protocol.FirearmsAccessoriesType firearmsType)
        {
            ProxyModelHandler pmHandle = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler();
            FightScenePM fsPM = pmHandle.FightScenePM();
            ProxyModelUpdateListener listener;

            if (fsPM.spawnItems.ContainsKey(uid))
            {
                SpawnItemPM item = fsPM.spawnItems[uid];
                item.count--;

                if (item.count <= 0)
                {
                    fsPM.spawnItems.Remove(uid);

                    if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_SPAWN_ITEM_ADD_OR_REMOVE, out listener))
                    {
                        ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                        evt.curs.Clear();
                        evt.curs.Add(uid);
                        evt.updateObj = fsPM.spawnItems;
                        evt.updateWay = PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Remove;
                        listener.Bubble(evt);
                        PoolHandleExtension.Release(evt);
                    }
                }

                // item is still held after its removal from spawnItems, so its rid remains
                // readable.
                onRequest_ProcessAddon(item.rid, weaponSlot, firearmsType);
            }
        }

        /// <summary>
        /// Equips an accessory from a parcel. One unit leaves the parcel item, an emptied item
        /// leaves the parcel, and an emptied parcel leaves the scene. Then onRequest_ProcessAddon
        /// fits it.
        /// </summary>
        private void onRequest_EquipAccessories_From_Parcel(int parcelUid, int uid, io.dranonix.chiji_protocol.WeaponSlotType weaponSlot, io.dranonix.chiji_protocol.FirearmsAccessoriesType firearmsType)
        {
            ProxyModelHandler pmHandle = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler();
            FightScenePM fsPM = pmHandle.FightScenePM();
            ProxyModelUpdateListener listener;

            if (fsPM.spawnParcels.ContainsKey(parcelUid))
            {
                SpawnParcelPM parcel = fsPM.spawnParcels[parcelUid];

                if (parcel.items.ContainsKey(uid))
                {
                    ParcelItemPM parcelItem = parcel.items[uid];
                    parcelItem.count--;

                    if (parcelItem.count <= 0)
                    {
                        parcel.items.Remove(uid);
                    }

                    // The parcel leaves the scene once it is empty, with a Remove event.
                    if (parcel.items.Count <= 0)
                    {
                        fsPM.spawnParcels.Remove(parcelUid);

                        if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_SPAWN_PARCEL_ADD_OR_REMOVE, out listener))
                        {
                            ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                            evt.curs.Clear();
                            evt.curs.Add(parcelUid);
                            evt.updateObj = fsPM.spawnParcels;
                            evt.updateWay = PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Remove;
                            listener.Bubble(evt);
                            PoolHandleExtension.Release(evt);
                        }
                    }

                    onRequest_ProcessAddon(parcelItem.rid, weaponSlot, firearmsType);
                }
            }
        }

        /// <summary>
        /// Fits accessory rid into the firearmsType slot of the host weapon in weaponSlot,
        /// replacing any accessory there. The replaced one returns to the backpack when its type
        /// weight fits under maxLoad, and otherwise spawns at the host's feet. When weaponSlot does
        /// not exist, no accessory is fitted and nothing is returned.
        /// </summary>
        private void onRequest_ProcessAddon(int rid, io.dranonix.chiji_protocol.WeaponSlotType weaponSlot, io.dranonix.chiji_protocol.FirearmsAccessoriesType firearmsType)
        {
            ProxyModelHandler pmHandle = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler();
            RemoteFightPlayerPM host = pmHandle.FightScenePM().remotePlayers[Singleton<CtiPlayerManager>.instance.HostPlayerID];
            WeaponPM weapon = null;
            WeaponAccessoriesPM oldAccessory = null;
            ProxyModelUpdateListener listener;

            if (host.weaponSlot.TryGetValue((int)weaponSlot, out weapon))
            {
                // A missing accessory leaves oldAccessory null, so the return step below is
                // skipped.
                if (!weapon.slots.TryGetValue((int)firearmsType, out oldAccessory))
                {
                    oldAccessory = null;
                }
                else
                {
                    weapon.slots.Remove((int)firearmsType);
                }

                WeaponAccessoriesPM accessory = new WeaponAccessoriesPM();
                accessory.rid = rid;
                accessory.slotType = (sbyte)firearmsType;
                // Keyed by firearmsType's value, which is how onRequest_UnequipAccessories looks
                // it up.
                weapon.slots.Add(accessory.slotType, accessory);

                if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_WEAPON_ACCESSORIES, out listener))
                {
                    ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                    evt.curs.Clear();
                    evt.curs.Add(host.uid);
                    evt.curs.Add((int)weaponSlot);
                    evt.curs.Add(accessory.slotType);
                    listener.Bubble(evt);
                    PoolHandleExtension.Release(evt);
                }
            }

            if (oldAccessory != null)
            {
                ItemDataManager.ItemDataCtx oldCtx = Singleton<ItemDataManager>.instance.GetItem(oldAccessory.rid);
                // The weight comes from the item type, through ItemDataCtx.meType.
                int weight = Singleton<ItemDataManager>.instance.GetItemTypeWeight(oldCtx.meType);
                FightPlayerPM fpPM = pmHandle.FightPlayerPM();

                // Over maxLoad, the replaced accessory goes to the ground at the host's feet.
                if (fpPM.backpack.currentLoad + weight > fpPM.backpack.maxLoad)
                {
                    onRequest_SpawnItem(-1, oldAccessory.rid, 1);
                }
                else
                {
                    fpPM.backpack.currentLoad += weight;

                    ItemPM item = null;
                    if (fpPM.backpack.items.TryGetValue(oldAccessory.rid, out item))
                    {
                        item.count++;

                        if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_BACKPACK_UPDATE, out listener))
                        {
                            ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                            evt.curs.Clear();
                            evt.curs.Add(item.rid);
                            listener.Bubble(evt);
                            PoolHandleExtension.Release(evt);
                        }
                    }
                    else
                    {
                        item = new ItemPM();
                        item.rid = oldAccessory.rid;
                        item.count = 1;
                        item.uid = itemUid;
                        fpPM.backpack.items.Add(oldAccessory.rid, item);

                        if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_BACKPACK_ADD_OR_REMOVE, out listener))
                        {
                            ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                            evt.updateWay = PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Add;
                            evt.curs.Clear();
                            evt.curs.Add(oldAccessory.rid);
                            listener.Bubble(evt);
                            PoolHandleExtension.Release(evt);
                        }
                    }

                    if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_BACKPACK_WEIGHT, out listener))
                    {
                        ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                        listener.Bubble(evt);
                        PoolHandleExtension.Release(evt);
                    }
                }
            }
        }

        /// <summary>
        /// Routes a pickup by item type. Grenades go to slot 4 with extras to the backpack, weapons
        /// to weaponSlot, equipment to equipmentType, and everything else to the backpack.
        /// parcelUid -1 marks a ground item.
        /// </summary>
        private void onRequest_PickupItem(int parcelUid, int uid, int rid,
            io.dranonix.chiji_protocol.WeaponSlotType weaponSlot = io.dranonix.chiji_protocol.WeaponSlotType.NO_WEAPON_SLOT,
            io.dranonix.chiji_protocol.EquipmentType equipmentType = io.dranonix.chiji_protocol.EquipmentType.NO_EQUIPMENT_SLOT)
        {
            ItemDataManager.E_TYPE type = Singleton<ItemDataManager>.instance.GetItemTypeFromRid(rid);

            if (type == ItemDataManager.E_TYPE.E_GRENADE)
            {
                onRequest_PickupGrenade(parcelUid, uid, rid);
            }
            else if (type == ItemDataManager.E_TYPE.E_WEAPON)
            {
                onRequest_PickupWeapon(parcelUid, uid, rid, weaponSlot, null);
            }
            else if (type == ItemDataManager.E_TYPE.E_EQUIPMENT)
            {
                onRequest_PickupEquipmenet(parcelUid, uid, rid, equipmentType);
            }
            else
            {
                onRequest_PickToBackpack(parcelUid, uid, rid, 0);
            }
        }

        /// <summary>
        /// Puts weapon rid into slot, dropping any weapon already there. From a parcel whose rid is
        /// neither AirDropPackageRid nor PlayerDeadDropPackageRid, such as one from
        /// onRequest_DropWeapon, every parcel item becomes an accessory. From those two package
        /// kinds, only this one item is taken. Rounds come from weaponAmmoes by the weapon uid. The
        /// source item or parcel is then removed, and the slot becomes active if no slot was.
        /// </summary>
        private void onRequest_PickupWeapon(int parcelUid, int uid, int rid, io.dranonix.chiji_protocol.WeaponSlotType slot, List<ParcelItemPM> slots = null)
        {
            ProxyModelHandler pmHandle = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler();
            RemoteFightPlayerPM host = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().remotePlayers[Singleton<CtiPlayerManager>.instance.HostPlayerID];
            WeaponPM weapon = null;
            FightScenePM fsPM = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM();
            SpawnParcelPM containerParcel = null;

            if (host.weaponSlot.TryGetValue((int)slot, out weapon))
            {
                if (parcelUid > 0)
                {
                    // The indexer requires parcelUid to be in spawnParcels; both command paths
                    // that lead here check this first.
                    SpawnParcelPM parcel = fsPM.spawnParcels[parcelUid];
                    io.dranonix.chiji.fbs.FightConfig conf = Singleton<StaticDataManager>.instance.GetFightSceneConfig();

                    if (parcel.rid != conf.AirDropPackageRid && parcel.rid != conf.PlayerDeadDropPackageRid)
                    {
                        if (parcel.items.Count > 0)
                        {
                            slots = new List<ParcelItemPM>();
                            foreach (var parcelItem in parcel.items)
                            {
                                slots.Add(parcelItem.Value);
                            }
                        }
                    }
                    else
                    {
                        containerParcel = parcel;
                    }
                }

                // The old weapon is dropped before its fields are overwritten, since
                // onRequest_DropWeapon reads its uid, rid, rounds and accessories.
                if (weapon.rid != -1)
                {
                    onRequest_DropWeapon(weapon);
                }

                weapon.rid = rid;
                weapon.uid = uid;

                // TryGetValue writes rest_ammo either way: the stored rounds when found, and 0
                // otherwise. The entry is then removed so the count is used only once.
                if (weaponAmmoes.TryGetValue(uid, out weapon.rest_ammo))
                {
                    weaponAmmoes.Remove(uid);
                }

                // Old accessories are cleared; the dropped weapon has already taken its own into
                // its parcel.
                weapon.slots.Clear();

                if (slots != null && slots.Count > 0)
                {
                    for (int i = 0; i < slots.Count; ++i)
                    {
                        WeaponAccessoriesPM accessory = new WeaponAccessoriesPM();
                        ItemDataManager.ItemDataCtx accessoryCtx = Singleton<ItemDataManager>.instance.GetItem(slots[i].rid);
                        Weapon.CtiWeaponComponentData componentData = accessoryCtx.mData as Weapon.CtiWeaponComponentData;
                        accessory.slotType = (sbyte)componentData.meType;
                        accessory.rid = slots[i].rid;
                        // Keyed by the parcel item's uid, with slotType taken from the component
                        // data's meType.
                        weapon.slots.Add(slots[i].uid, accessory);
                    }
                }

                ProxyModelUpdateListener listener;

                if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_WEAPON_ADD, out listener))
                {
                    ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                    evt.curs.Clear();
                    evt.curs.Add(host.uid);
                    evt.curs.Add((int)slot);
                    listener.Bubble(evt);
                    PoolHandleExtension.Release(evt);
                }

                // 0 means no active weapon, so the first weapon picked up becomes active.
                if (host.activeWeaponSlot == 0)
                {
                    host.activeWeaponSlot = (sbyte)slot;

                    if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_ACTIVE_WEAPON_SLOT, out listener))
                    {
                        ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                        evt.curs.Clear();
                        evt.curs.Add(host.uid);
                        listener.Bubble(evt);
                        PoolHandleExtension.Release(evt);
                    }
                }

                // A package parcel loses only this item, through onRequest_PickupItemFromParcel; a
                // ground weapon loses its spawnItems entry.
                if (containerParcel != null)
                {
                    onRequest_PickupItemFromParcel(parcelUid, uid);
                }
                else if (fsPM.spawnItems.ContainsKey(uid))
                {
                    fsPM.spawnItems.Remove(uid);

                    if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_SPAWN_ITEM_ADD_OR_REMOVE, out listener))
                    {
                        ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                        evt.curs.Clear();
                        evt.curs.Add(uid);
                        evt.updateObj = fsPM.spawnItems;
                        evt.updateWay = PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Remove;
                        listener.Bubble(evt);
                        PoolHandleExtension.Release(evt);
                    }
                }

                // A plain weapon parcel is removed whole once its weapon is taken, since its
                // contents have become the accessories.
                if (containerParcel == null && parcelUid > 0 && fsPM.spawnParcels.ContainsKey(parcelUid))
                {
                    fsPM.spawnParcels.Remove(parcelUid);
                }
            }
        }

        /// <summary>
        /// Moves a weapon's loaded rounds into the backpack as its ammo item and spawns any that do
        /// not fit on the ground at the host's feet. The weapon is left empty, and an unloaded
        /// weapon is left untouched.
        /// </summary>
        private void onRequest_OffAmmo(WeaponPM pm)
        {
            if (pm.rest_ammo > 0)
            {
                ItemDataManager.ItemDataCtx weaponCtx = Singleton<ItemDataManager>.instance.GetItem(pm.rid);
                Weapon.CtiWeaponData weaponData = weaponCtx.mData as Weapon.CtiWeaponData;
                int ammoRid = Singleton<ItemDataManager>.instance.mBulletType2Rid[(int)weaponData.meAmmo1Type];

                int rest = onRequest_AddToBackpack(ammoRid, pm.rest_ammo);
                pm.rest_ammo = 0;

                ProxyModelHandler pmHandle = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler();
                ProxyModelUpdateListener listener;

                if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_WEAPON_AMMO, out listener))
                {
                    RemoteFightPlayerPM host = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().remotePlayers[Singleton<CtiPlayerManager>.instance.HostPlayerID];

                    ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                    evt.curs.Clear();
                    evt.curs.Add(host.uid);
                    evt.curs.Add(pm.slotType);
                    listener.Bubble(evt);
                    PoolHandleExtension.Release(evt);
                }

                // Rounds that did not fit become a ground ammo item.
                if (rest > 0)
                {
                    onRequest_SpawnItem(-1, ammoRid, rest);
                }
            }
        }

        /// <summary>
        /// Turns a weapon's loaded rounds into a parcel item of its ammo rid with a new uid, or
        /// returns null when it holds none.
        /// </summary>
        private ParcelItemPM buildAmmonItem(WeaponPM pm)
        {
            if (pm.rest_ammo > 0)
            {
                ParcelItemPM ammoItem = new ParcelItemPM();
                ItemDataManager.ItemDataCtx weaponCtx = Singleton<ItemDataManager>.instance.GetItem(pm.rid);
                Weapon.CtiWeaponData weaponData = weaponCtx.mData as Weapon.CtiWeaponData;

                ammoItem.rid = Singleton<ItemDataManager>.instance.mBulletType2Rid[(int)weaponData.meAmmo1Type];
                ammoItem.uid = itemUid;
                ammoItem.count = pm.rest_ammo;
                return ammoItem;
            }

            return null;
        }

        /// <summary>
        /// Builds a parcel at pos without adding it to the scene. The parcel is named after the
        /// weapon rid and holds one count-1 item per accessory, each keyed by that accessory's slot
        /// key.
        /// </summary>
        private SpawnParcelPM packWeaponToParcel(WeaponPM pm, UnityEngine.Vector3 pos)
        {
            var iter = pm.slots.GetEnumerator();

            SpawnParcelPM parcel = new SpawnParcelPM();
            parcel.uid = itemUid;
            parcel.rid = pm.rid;

            var holder = Singleton<FlatBufferBuilderPool>.instance.Fetch();
            FlatBufferBuilder builder = holder.Value;
            var offset = io.dranonix.chiji_protocol.Vec3.CreateVec3(builder, pos.x, pos.y, pos.z);
            builder.Finish(offset.Value);
            parcel.pos = builder.SizedByteArray();
            holder.Release();

            while (iter.MoveNext())
            {
                ParcelItemPM parcelItem = new ParcelItemPM();
                parcelItem.uid = iter.Current.Key;
                parcelItem.rid = iter.Current.Value.rid;
                parcelItem.count = 1;
                parcel.items.Add(parcelItem.uid, parcelItem);
            }

            return parcel;
        }

        /// <summary>
        /// Drops a weapon as a parcel at the host's feet. The parcel takes the weapon's uid and rid
        /// and holds its accessories keyed by their slot keys. The weapon's rounds go into
        /// weaponAmmoes under the same uid. Example: uid 200010 with 18 rounds and one accessory
        /// gives parcel 200010 with one item and weaponAmmoes[200010] = 18, which
        /// onRequest_PickupWeapon restores when the parcel is picked up.
        /// </summary>
        private void onRequest_DropWeapon(WeaponPM pm)
        {
            List<ParcelItemPM> accessories = new List<ParcelItemPM>();

            foreach (var slot in pm.slots)
            {
                ParcelItemPM parcelItem = new ParcelItemPM();
                parcelItem.uid = slot.Key;
                parcelItem.rid = slot.Value.rid;
                parcelItem.count = 1;
                accessories.Add(parcelItem);
            }

            // Add needs the uid to be absent; onRequest_PickupWeapon removes the entry when it
            // reads it.
            weaponAmmoes.Add(pm.uid, pm.rest_ammo);
            pm.rest_ammo = 0;

            onRequest_SpawnParcelItem(pm.uid, pm.rid, accessories);
        }

        /// <summary>
        /// Adds a parcel at the host's feet, and uid -1 takes a new uid. When the uid is already in
        /// spawnParcels, nothing is added and no event fires.
        /// </summary>
        private void onRequest_SpawnParcelItem(int uid, int rid, List<ParcelItemPM> items)
        {
            SpawnParcelPM parcel = new SpawnParcelPM();
            parcel.uid = uid != -1 ? uid : itemUid;
            parcel.rid = rid;

            for (int i = 0; i < items.Count; ++i)
            {
                parcel.items.Add(items[i].uid, items[i]);
            }

            FightScenePM fsPM = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM();

            if (!fsPM.spawnParcels.ContainsKey(parcel.uid))
            {
                var holder = Singleton<FlatBufferBuilderPool>.instance.Fetch();
                FlatBufferBuilder builder = holder.Value;

                CtiAbstractPlayer host = Singleton<CtiPlayerManager>.instance.HostPlayer.playerEntity;
                Vector3 footPos = host.playerController.footPosition;

                var offset = io.dranonix.chiji_protocol.Vec3.CreateVec3(builder, footPos.x, footPos.y, footPos.z);
                builder.Finish(offset.Value);
                parcel.pos = builder.SizedByteArray();
                holder.Release();

                fsPM.spawnParcels.Add(parcel.uid, parcel);

                ProxyModelHandler pmHandle = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler();
                ProxyModelUpdateListener listener;

                if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_SPAWN_PARCEL_ADD_OR_REMOVE, out listener))
                {
                    ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                    evt.updateWay = PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Add;
                    evt.curs.Clear();
                    evt.curs.Add(parcel.uid);
                    evt.updateObj = fsPM.spawnParcels;
                    listener.Bubble(evt);
                    PoolHandleExtension.Release(evt);
                }
            }
        }

        /// <summary>
        /// Adds a ground item at the host's feet, and uid -1 takes a new uid. Add requires that the
        /// uid is not yet in spawnItems.
        /// </summary>
        private void onRequest_SpawnItem(int uid, int rid, int count)
        {
            int spawnUid = uid;
            if (uid == -1)
            {
                spawnUid = itemUid;
            }

            FightScenePM fsPM = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM();

            SpawnItemPM item = new SpawnItemPM();
            item.rid = rid;
            item.uid = spawnUid;
            item.count = count;

            var holder = Singleton<FlatBufferBuilderPool>.instance.Fetch();
            FlatBufferBuilder builder = holder.Value;

            CtiAbstractPlayer host = Singleton<CtiPlayerManager>.instance.HostPlayer.playerEntity;
            Vector3 footPos = host.playerController.footPosition;

            var offset = io.dranonix.chiji_protocol.Vec3.CreateVec3(builder, footPos.x, footPos.y, footPos.z);
            builder.Finish(offset.Value);
            item.pos = builder.SizedByteArray();

            fsPM.spawnItems.Add(spawnUid, item);
            holder.Release();

            ProxyModelHandler pmHandle = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler();
            ProxyModelUpdateListener listener;

            if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_SPAWN_ITEM_ADD_OR_REMOVE, out listener))
            {
                ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                evt.updateWay = PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Add;
                evt.curs.Clear();
                evt.curs.Add(item.uid);
                evt.updateObj = fsPM.spawnItems;
                listener.Bubble(evt);
                PoolHandleExtension.Release(evt);
            }
        }

        /// <summary>
        /// Equips rid in equipType. An occupied slot (rid above 0) drops its item at the host's
        /// feet, and a missing slot is created. One unit is then taken from the source: the parcel
        /// item when parcelUid is positive, otherwise the ground stack. E_EQUIPMENT_UPDATE is
        /// bubbled at the end.
        /// </summary>
        private void onRequest_PickupEquipmenet(int parcelUid, int uid, int rid, io.dranonix.chiji_protocol.EquipmentType equipType)
        {
            ProxyModelHandler pmHandle = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler();
            RemoteFightPlayerPM host = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().remotePlayers[Singleton<CtiPlayerManager>.instance.HostPlayerID];
            EquipmentPM equipment = null;
            ProxyModelUpdateListener listener;

            if (host.equipmentSlot.ContainsKey((int)equipType))
            {
                equipment = host.equipmentSlot[(int)equipType];

                if (equipment.rid > 0)
                {
                    onRequest_SpawnItem(-1, equipment.rid, 1);
                }
            }
            else
            {
                equipment = new EquipmentPM();
                host.equipmentSlot.Add((int)equipType, equipment);
            }

            equipment.rid = rid;
            equipment.slotType = (sbyte)equipType;

            FightScenePM fsPM = pmHandle.FightScenePM();

            // A parcel source gives up one unit through onRequest_PickupItemFromParcel. A ground
            // source has its stack decremented and is removed at 0.
            if (parcelUid > 0)
            {
                SpawnParcelPM parcel = fsPM.spawnParcels[parcelUid];

                if (parcel.items.ContainsKey(uid))
                {
                    onRequest_PickupItemFromParcel(parcelUid, uid);

                    if (parcel.items.Count <= 0)
                    {
                        fsPM.spawnParcels.Remove(parcelUid);

                        if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_SPAWN_PARCEL_ADD_OR_REMOVE, out listener))
                        {
                            ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                            evt.curs.Clear();
                            evt.curs.Add(parcelUid);
                            evt.updateObj = fsPM.spawnParcels;
                            evt.updateWay = PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Remove;
                            listener.Bubble(evt);
                            PoolHandleExtension.Release(evt);
                        }
                    }
                }
            }
            else if (fsPM.spawnItems.ContainsKey(uid))
            {
                SpawnItemPM item = fsPM.spawnItems[uid];
                item.count--;

                if (item.count <= 0)
                {
                    fsPM.spawnItems.Remove(uid);

                    if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_SPAWN_ITEM_ADD_OR_REMOVE, out listener))
                    {
                        ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                        evt.curs.Clear();
                        evt.curs.Add(uid);
                        evt.updateObj = fsPM.spawnItems;
                        evt.updateWay = PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Remove;
                        listener.Bubble(evt);
                        PoolHandleExtension.Release(evt);
                    }
                }
                else if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_SPAWN_ITEM_UPDATE, out listener))
                {
                    ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                    listener.Bubble(evt);
                    PoolHandleExtension.Release(evt);
                }
            }

            if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_EQUIPMENT_UPDATE, out listener))
            {
                ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                evt.curs.Clear();
                evt.curs.Add(host.uid);
                evt.curs.Add(equipment.slotType);
                listener.Bubble(evt);
                PoolHandleExtension.Release(evt);
            }
        }

        /// <summary>
        /// Takes one unit out of a parcel item. The item is removed when its count reaches exactly
        /// 0, and the parcel when its last item goes. A parcelUid of 0 or less does nothing, and
        /// both uids must exist, as the indexers require.
        /// </summary>
        private void onRequest_PickupItemFromParcel(int parcelUid, int uid)
        {
            ProxyModelHandler pmHandle = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler();
            ProxyModelUpdateListener listener;
            FightScenePM fsPM = pmHandle.FightScenePM();

            if (parcelUid > 0)
            {
                SpawnParcelPM parcel = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().spawnParcels[parcelUid];
                ParcelItemPM parcelItem = parcel.items[uid];
                parcelItem.count--;

                if (parcelItem.count == 0)
                {
                    parcel.items.Remove(uid);

                    if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_PARCEL_ITEM_REMOVE, out listener))
                    {
                        ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                        listener.Bubble(evt);
                        PoolHandleExtension.Release(evt);
                    }

                    if (parcel.items.Count <= 0)
                    {
                        fsPM.spawnParcels.Remove(parcelUid);

                        if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_SPAWN_PARCEL_ADD_OR_REMOVE, out listener))
                        {
                            ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                            evt.curs.Clear();
                            evt.curs.Add(parcelUid);
                            evt.updateObj = fsPM.spawnParcels;
                            evt.updateWay = PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Remove;
                            listener.Bubble(evt);
                            PoolHandleExtension.Release(evt);
                        }
                    }
                }
                else if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_PARCEL_ITEM_UPDATE, out listener))
                {
                    ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                    listener.Bubble(evt);
                    PoolHandleExtension.Release(evt);
                }
            }
        }

        /// <summary>
        /// When slot 4 is empty, one grenade goes there with a single throw loaded, and consumed =
        /// 1 tells onRequest_PickToBackpack to count that unit as taken. The rest go to the
        /// backpack.
        /// </summary>
        private void onRequest_PickupGrenade(int parcelUid, int uid, int rid)
        {
            ProxyModelHandler pmHandle = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler();
            RemoteFightPlayerPM host = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().remotePlayers[Singleton<CtiPlayerManager>.instance.HostPlayerID];
            int consumed = 0;

            if (host.weaponSlot[4].rid == -1)
            {
                WeaponPM grenadeSlot = host.weaponSlot[4];
                grenadeSlot.rid = rid;
                grenadeSlot.uid = uid;
                grenadeSlot.rest_ammo = 1;
                consumed = 1;

                ProxyModelUpdateListener listener;

                if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_WEAPON_ADD, out listener))
                {
                    ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                    evt.curs.Clear();
                    evt.curs.Add(host.uid);
                    evt.curs.Add(4);
                    listener.Bubble(evt);
                    PoolHandleExtension.Release(evt);
                }
            }

            onRequest_PickToBackpack(parcelUid, uid, rid, consumed);
        }

        /// <summary>
        /// Moves as much of a ground or parcel stack into the backpack as fits. parcelUid 0 or more
        /// selects the parcel path, and a negative value the ground path. consume_count units
        /// already used by the caller are left out of the backpack transfer but counted as taken.
        /// Example: a ground stack of 5 grenades with slot 4 empty gives consumed 1 and available
        /// 4. The backpack fits 3, so rest is 1 and taken is 4, and 1 stays on the ground.
        /// </summary>
        private void onRequest_PickToBackpack(int parcelUid, int uid, int rid, int consume_count = 0)
        {
            ProxyModelHandler pmHandle = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler();
            ProxyModelUpdateListener listener;
            int available = 0;
            FightScenePM fsPM = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM();
            SpawnParcelPM parcel = null;
            ParcelItemPM parcelItem = null;
            SpawnItemPM spawnItem = null;

            if (parcelUid >= 0)
            {
                if (fsPM.spawnParcels.ContainsKey(parcelUid))
                {
                    parcel = fsPM.spawnParcels[parcelUid];

                    if (parcel.items.ContainsKey(uid))
                    {
                        parcelItem = parcel.items[uid];
                        available = parcelItem.count;
                    }
                }
            }
            else if (fsPM.spawnItems.ContainsKey(uid))
            {
                spawnItem = fsPM.spawnItems[uid];
                available = spawnItem.count;
            }

            if (consume_count > 0)
            {
                available = Mathf.Max(available - consume_count, 0);
            }

            int rest = 0;
            if (available > 0)
            {
                rest = onRequest_AddToBackpack(rid, available);
            }

            // Leftover from the backpack stays on the source. When nothing fits, rest equals
            // available and only consume_count counts as taken.
            int taken = available - rest + consume_count;

            if (parcel != null && parcelItem != null)
            {
                parcelItem.count = Mathf.Max(parcelItem.count - taken, 0);

                if (parcelItem.count > 0)
                {
                    if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_PARCEL_ITEM_UPDATE, out listener))
                    {
                        ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                        listener.Bubble(evt);
                        PoolHandleExtension.Release(evt);
                    }
                }
                else
                {
                    parcel.items.Remove(uid);

                    if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_PARCEL_ITEM_REMOVE, out listener))
                    {
                        ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                        listener.Bubble(evt);
                        PoolHandleExtension.Release(evt);
                    }

                    // The parcel leaves the scene once its last item is gone.
                    if (parcel.items.Count <= 0)
                    {
                        fsPM.spawnParcels.Remove(parcelUid);

                        if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_SPAWN_PARCEL_ADD_OR_REMOVE, out listener))
                        {
                            ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                            evt.curs.Clear();
                            evt.curs.Add(parcelUid);
                            evt.updateObj = fsPM.spawnParcels;
                            evt.updateWay = PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Remove;
                            listener.Bubble(evt);
                            PoolHandleExtension.Release(evt);
                        }
                    }
                }
            }

            if (spawnItem != null)
            {
                // The ground stack shrinks by taken, not going below 0, and is removed at 0.
                spawnItem.count = Mathf.Max(spawnItem.count - taken, 0);

                if (spawnItem.count > 0)
                {
                    if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_SPAWN_ITEM_UPDATE, out listener))
                    {
                        ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                        listener.Bubble(evt);
                        PoolHandleExtension.Release(evt);
                    }
                }
                else
                {
                    fsPM.spawnItems.Remove(uid);

                    if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_SPAWN_ITEM_ADD_OR_REMOVE, out listener))
                    {
                        ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                        evt.curs.Clear();
                        evt.curs.Add(uid);
                        evt.updateObj = fsPM.spawnItems;
                        evt.updateWay = PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Remove;
                        listener.Bubble(evt);
                        PoolHandleExtension.Release(evt);
                    }
                }
            }
        }

        /// <summary>
        /// Adds up to count units of rid to the backpack and returns how many did not fit. Per-unit
        /// weight is the ammo's own weight for ammo and the type weight otherwise, and the fit is
        /// floor(free load / weight). Example: max 200, load 180 and weight 0.5 give 40, so a count
        /// of 60 adds 40 and returns 20. An existing stack bubbles E_BACKPACK_UPDATE and a new one
        /// E_BACKPACK_ADD_OR_REMOVE.
        /// </summary>
        private int onRequest_AddToBackpack(int rid, int count)
        {
            FightPlayerPM fpPM = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightPlayerPM();
            ItemDataManager.E_TYPE type = Singleton<ItemDataManager>.instance.GetItemTypeFromRid(rid);
            float weight = Singleton<ItemDataManager>.instance.GetItemTypeWeight(type);

            if (type == ItemDataManager.E_TYPE.E_AMMO)
            {
                ItemDataManager.ItemDataCtx ammoCtx = Singleton<ItemDataManager>.instance.GetItem(rid);
                Weapon.CtiAmmoData ammoData = ammoCtx.mData as Weapon.CtiAmmoData;
                weight = ammoData.mfWeight;
            }

            int fitCount = Mathf.FloorToInt((fpPM.backpack.maxLoad - fpPM.backpack.currentLoad) * 1f / weight);
            int rest = 0;

            if (fitCount < count)
            {
                rest = count - fitCount;
            }
            else
            {
                fitCount = count;
            }

            if (fitCount > 0)
            {
                bool existed = false;
                // The load grows by the unrounded fitCount*weight.
                fpPM.backpack.currentLoad = fpPM.backpack.currentLoad + fitCount * weight;

                if (fpPM.backpack.items.ContainsKey(rid))
                {
                    fpPM.backpack.items[rid].count += fitCount;
                    existed = true;
                }
                else
                {
                    ItemPM item = new ItemPM();
                    item.count = fitCount;
                    item.uid = itemUid;
                    item.rid = rid;
                    fpPM.backpack.items.Add(rid, item);
                }

                ProxyModelUpdateListener listener;
                int eventType = existed ? (int)ProxyModelUpdateEvent.ETYPE.E_BACKPACK_UPDATE : (int)ProxyModelUpdateEvent.ETYPE.E_BACKPACK_ADD_OR_REMOVE;

                if (Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers.TryGetValue(eventType, out listener))
                {
                    ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                    evt.updateWay = PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Add;
                    evt.curs.Clear();
                    evt.updateObj = fpPM.backpack.items;
                    evt.curs.Add(rid);
                    listener.Bubble(evt);
                    PoolHandleExtension.Release(evt);
                }

                if (Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_BACKPACK_WEIGHT, out listener))
                {
                    ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                    listener.Bubble(evt);
                    PoolHandleExtension.Release(evt);
                }
            }

            return rest;
        }

        /// <summary>
        /// Drops a dead player's belongings as one parcel at pos, named by
        /// PlayerDeadDropPackageRid. For the host (uid equal to FightPlayerPM.uid) it takes every
        /// backpack stack. For each occupied slot it takes the rounds (slots 1 to 3), the weapon
        /// under its own uid, and each accessory. The host's slots are then emptied, the active
        /// slot reset and the load zeroed. For another player it takes the registered pack items
        /// and the same weapon contents. The parcel is added only when it holds something.
        /// </summary>
        private void onRequest_SpawnDeadParcel(int uid, UnityEngine.Vector3 pos)
        {
            FightPlayerPM fpPM = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightPlayerPM();
            ProxyModelHandler pmHandle = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler();
            ProxyModelUpdateListener listener;

            SpawnParcelPM parcel = new SpawnParcelPM();
            // A uid is consumed even when the parcel ends up empty and is not added.
            parcel.uid = itemUid;

            var holder = Singleton<FlatBufferBuilderPool>.instance.Fetch();
            FlatBufferBuilder builder = holder.Value;
            var offset = io.dranonix.chiji_protocol.Vec3.CreateVec3(builder, pos.x, pos.y, pos.z);
            builder.Finish(offset.Value);
            parcel.pos = builder.SizedByteArray();
            holder.Release();

            parcel.rid = Singleton<StaticDataManager>.instance.GetFightSceneConfig().PlayerDeadDropPackageRid;

            if (fpPM.uid == uid)
            {
                foreach (var backpackItem in fpPM.backpack.items)
                {
                    ItemPM item = backpackItem.Value;
                    ParcelItemPM parcelItem = new ParcelItemPM();
                    parcelItem.rid = item.rid;
                    parcelItem.uid = itemUid;
                    parcelItem.count = item.count;
                    parcel.items.Add(parcelItem.uid, parcelItem);
                }

                fpPM.backpack.items.Clear();

                RemoteFightPlayerPM host = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().remotePlayers[fpPM.uid];

                for (int slotIdx = 1; slotIdx <= 4; ++slotIdx)
                {
                    if (host.weaponSlot[slotIdx].rid != -1)
                    {
                        // Slot 4 contributes no rounds item.
                        ParcelItemPM parcelItem = slotIdx != 4 ? buildAmmonItem(host.weaponSlot[slotIdx]) : null;

                        if (parcelItem != null)
                        {
                            parcel.items.Add(parcelItem.uid, parcelItem);
                        }

                        parcelItem = new ParcelItemPM();
                        // The weapon keeps its own uid inside the parcel.
                        parcelItem.uid = host.weaponSlot[slotIdx].uid;
                        parcelItem.rid = host.weaponSlot[slotIdx].rid;
                        parcelItem.count = 1;
                        parcel.items.Add(parcelItem.uid, parcelItem);

                        foreach (var accessory in host.weaponSlot[slotIdx].slots)
                        {
                            parcelItem = new ParcelItemPM();
                            parcelItem.uid = itemUid;
                            parcelItem.rid = accessory.Value.rid;
                            parcelItem.count = 1;
                            parcel.items.Add(parcelItem.uid, parcelItem);
                            // Accessories are marked rid -1 but stay in the weapon's slots map.
                            accessory.Value.rid = -1;
                        }

                        host.weaponSlot[slotIdx].rid = -1;

                        if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_WEAPON_UPDATE, out listener))
                        {
                            ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                            evt.curs.Clear();
                            evt.curs.Add(fpPM.uid);
                            evt.curs.Add(slotIdx);
                            listener.Bubble(evt);
                            PoolHandleExtension.Release(evt);
                        }
                    }
                }

                // The host ends with no active weapon.
                host.activeWeaponSlot = 0;

                if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_ACTIVE_WEAPON_SLOT, out listener))
                {
                    ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                    evt.curs.Clear();
                    evt.curs.Add(fpPM.uid);
                    listener.Bubble(evt);
                    PoolHandleExtension.Release(evt);
                }

                // The load is zeroed because all backpack stacks have moved into the parcel.
                fpPM.backpack.currentLoad = 0f;

                if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_BACKPACK_WEIGHT, out listener))
                {
                    ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                    listener.Bubble(evt);
                    PoolHandleExtension.Release(evt);
                }
            }
            else
            {
                // Registered loot is used once; the list is removed after it is copied.
                if (m_playerPackItems.ContainsKey(uid))
                {
                    List<PackItem> packItems = m_playerPackItems[uid];

                    for (int i = 0; i < packItems.Count; ++i)
                    {
                        ParcelItemPM parcelItem = new ParcelItemPM();
                        parcelItem.rid = packItems[i].rid;
                        parcelItem.uid = itemUid;
                        parcelItem.count = packItems[i].count;
                        parcel.items.Add(parcelItem.uid, parcelItem);
                    }

                    m_playerPackItems.Remove(uid);
                }

                // The indexer requires the player to still be in remotePlayers, which is why
                // callers remove non-host players only after this call.
                RemoteFightPlayerPM rpm = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().remotePlayers[uid];

                for (int slotIdx = 1; slotIdx <= 4; ++slotIdx)
                {
                    if (rpm.weaponSlot[slotIdx].rid != -1)
                    {
                        ParcelItemPM parcelItem = slotIdx != 4 ? buildAmmonItem(rpm.weaponSlot[slotIdx]) : null;

                        if (parcelItem != null)
                        {
                            parcel.items.Add(parcelItem.uid, parcelItem);
                        }

                        parcelItem = new ParcelItemPM();
                        parcelItem.uid = rpm.weaponSlot[slotIdx].uid;
                        parcelItem.rid = rpm.weaponSlot[slotIdx].rid;
                        parcelItem.count = 1;
                        parcel.items.Add(parcelItem.uid, parcelItem);

                        foreach (var accessory in rpm.weaponSlot[slotIdx].slots)
                        {
                            parcelItem = new ParcelItemPM();
                            parcelItem.uid = itemUid;
                            parcelItem.rid = accessory.Value.rid;
                            parcelItem.count = 1;
                            parcel.items.Add(parcelItem.uid, parcelItem);
                            accessory.Value.rid = -1;
                        }
                    }
                }
            }

            if (parcel.items.Count > 0)
            {
                Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().spawnParcels.Add(parcel.uid, parcel);

                if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_SPAWN_PARCEL_ADD_OR_REMOVE, out listener))
                {
                    ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                    evt.updateWay = PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Add;
                    evt.curs.Clear();
                    evt.curs.Add(parcel.uid);
                    evt.updateObj = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().spawnParcels;
                    listener.Bubble(evt);
                    PoolHandleExtension.Release(evt);
                }
            }
        }

        /// <summary>
        /// Applies a GM text command with string arguments. Handled names are item, speed, revive,
        /// bot, dm, dm_start and shoot_from, and others are ignored. Parsing in item and speed is
        /// not wrapped, so a bad number throws out of this method. bot and dm catch any exception,
        /// so the steps after the failing one do not run.
        /// </summary>
        private void ParseGMCommand(string cmd, params object[] args)
        {
            ProxyModelHandler pmHandle = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler();
            CtiAbstractPlayer hostPlayer = Singleton<CtiPlayerManager>.instance.HostPlayer.playerEntity;
            FightScenePM fsPM = pmHandle.FightScenePM();
            FightPlayerPM fpPM = pmHandle.FightPlayerPM();
            RemoteFightPlayerPM host = fsPM.remotePlayers[Singleton<CtiPlayerManager>.instance.HostPlayerID];
            ProxyModelUpdateListener listener;

            if (cmd == "item")
            {
                // item: args are rid, an optional count, then optional x, y and z. Any third
                // argument requires all three coordinates. The position defaults to the host's
                // feet.
                int rid = int.Parse(args[0] as string);
                int count = 1;

                if (args.Length > 1)
                {
                    count = int.Parse(args[1] as string);
                }

                Vector3 spawnPos = hostPlayer.playerController.footPosition;

                if (args.Length > 2)
                {
                    spawnPos.x = float.Parse(args[2] as string);
                    spawnPos.y = float.Parse(args[3] as string);
                    spawnPos.z = float.Parse(args[4] as string);
                }

                SpawnItemPM item = new SpawnItemPM();
                item.rid = rid;

                var holder = Singleton<FlatBufferBuilderPool>.instance.Fetch();
                FlatBufferBuilder builder = holder.Value;
                var offset = io.dranonix.chiji_protocol.Vec3.CreateVec3(builder, spawnPos.x, spawnPos.y, spawnPos.z);
                builder.Finish(offset.Value);
                item.pos = builder.SizedByteArray();
                item.uid = itemUid;

                fsPM.spawnItems.Add(item.uid, item);

                ItemDataManager.E_TYPE type = Singleton<ItemDataManager>.instance.GetItemTypeFromRid(rid);
                // A weapon spawns as a single unit; other items use count.
                item.count = 1;

                int ammoRid = -1;
                int maxClip = 0;

                // A weapon also gets a full clip recorded in weaponAmmoes below, which is loaded
                // when it is picked up.
                if (type == ItemDataManager.E_TYPE.E_WEAPON)
                {
                    ItemDataManager.ItemDataCtx weaponCtx = Singleton<ItemDataManager>.instance.GetItem(rid);
                    Weapon.CtiWeaponData weaponData = weaponCtx.mData as Weapon.CtiWeaponData;
                    ammoRid = Singleton<ItemDataManager>.instance.mBulletType2Rid[(int)weaponData.meAmmo1Type];
                    maxClip = weaponData.GetMaxClip1();
                }
                else
                {
                    item.count = count;
                }

                if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_SPAWN_ITEM_ADD_OR_REMOVE, out listener))
                {
                    ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                    evt.updateWay = PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Add;
                    evt.curs.Clear();
                    evt.curs.Add(item.uid);
                    evt.updateObj = fsPM.spawnItems;
                    listener.Bubble(evt);

                    if (ammoRid > 0)
                    {
                        weaponAmmoes.Add(item.uid, maxClip);
                    }

                    PoolHandleExtension.Release(evt);
                }

                holder.Release();
            }
            else if (cmd == "speed")
            {
                // Converts a percentage to a multiplier: 150 gives SpeedRate 1.5.
                int speedPercent = int.Parse(args[0] as string);
                (hostPlayer.entityData as CtiPlayerData).SpeedRate = speedPercent / 100f;
            }
            else if (cmd == "revive")
            {
                // revive: refills both HP records to full and sets the host entry to ALIVE if it
                // was DEAD.
                fpPM.hp = g_playerInitalHP;

                if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_FIGHT_HP, out listener))
                {
                    ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                    evt.curs.Clear();
                    evt.curs.Add(fpPM.uid);
                    listener.Bubble(evt);
                    PoolHandleExtension.Release(evt);
                }

                host.hp = g_playerInitalHP;

                if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_REMOTE_PLAYER_HP, out listener))
                {
                    ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                    evt.curs.Clear();
                    evt.curs.Add(fpPM.uid);
                    listener.Bubble(evt);
                    PoolHandleExtension.Release(evt);
                }

                if (host.playerState == (int)PMState.DEAD)
                {
                    host.playerState = (int)PMState.ALIVE;

                    if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_PLAYER_STATE, out listener))
                    {
                        ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                        evt.curs.Clear();
                        evt.curs.Add(host.uid);
                        evt.updateObj = host;
                        listener.Bubble(evt);
                        PoolHandleExtension.Release(evt);
                    }
                }
            }
            else if (cmd == "bot")
            {
                try
                {
                    // bot: the optional args are x, y and z, then Euler angles in degrees that set
                    // the facing. A zero position means a random spot around the host within
                    // g_botSpawnRadius at the host's height. A forward facing means the bot faces
                    // the host horizontally.
                    float spawnRadius = g_botSpawnRadius;
                    Vector3 botPos = Vector3.zero;
                    Vector3 botDir = Vector3.forward;
                    Vector3 hostPos = hostPlayer.playerController.footPosition;

                    if (args != null && args.Length >= 6)
                    {
                        botPos.x = float.Parse((string)args[0]);
                        botPos.y = float.Parse((string)args[1]);
                        botPos.z = float.Parse((string)args[2]);
                        botDir = Quaternion.Euler(float.Parse((string)args[3]), float.Parse((string)args[4]), float.Parse((string)args[5])) * Vector3.forward;
                    }

                    if (botPos == Vector3.zero)
                    {
                        // The distance from the host lies between 1 and the spawn radius.
                        float distance = UnityEngine.Random.Range(1f, spawnRadius);
                        float angle = UnityEngine.Random.Range(0f, 360f);
                        botPos = new Vector3(distance * Mathf.Cos(angle) + hostPos.x, hostPos.y, distance * Mathf.Sin(angle) + hostPos.z);
                    }

                    if (botDir == Vector3.forward)
                    {
                        botDir = hostPos - botPos;
                        botDir.y = 0f;
                        botDir.Normalize();
                    }

                    RemoteFightPlayerPM bot = new RemoteFightPlayerPM();
                    bot.uid = botUid;
                    // rid is picked at random as 20001 or 20002.
                    bot.rid = UnityEngine.Random.Range(0, 100) > 50 ? 20001 : 20002;
                    bot.playerState = (int)PMState.ALIVE;
                    bot.gameStatus = 4;
                    bot.hp = g_botInitalHP;
                    bot.nickname = "bot";
                    bot.activeWeaponSlot = 0;

                    // Exposed through lasSpawnBotUid.
                    m_lastSpawnBotUid = bot.uid;

                    WeaponPM wPm = null;
                    // The bot gets the same four empty slots as the host, so the weapon and death
                    // code can index them.
                    for (int slotIdx = 1; slotIdx <= 4; ++slotIdx)
                    {
                        wPm = new WeaponPM();
                        wPm.rid = -1;
                        wPm.slotType = (sbyte)slotIdx;
                        bot.weaponSlot.Add(slotIdx, wPm);
                    }

                    fsPM.remotePlayers.Add(bot.uid, bot);

                    // curs carries the bot uid and 1; updateObj carries the facing, then the
                    // position.
                    if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_REMOTE_PLAYER_ADD_OR_REMOVE, out listener))
                    {
                        ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                        evt.updateWay = PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Add;
                        evt.curs.Clear();
                        evt.curs.Add(bot.uid);
                        evt.curs.Add(1);
                        evt.updateObj = new Vector3[] { botDir, botPos };
                        listener.Bubble(evt);
                        PoolHandleExtension.Release(evt);
                    }
                }
                catch
                {
                }
            }
            else if (cmd == "dm")
            {
                // dm: sets up the damage area. With no args a random layout is generated. The
                // inner radius is 100 to 200 and the outer radius 320 to 500. The centre lies 70%
                // of the way between them from the host, so 150 and 400 give 0.7*250+150 = 325.
                // The generated string has five values.
                float safeRadius = 0f;
                float poisonRadius = 0f;

                try
                {
                    string areaArgs = string.Empty;

                    if (args == null || args.Length == 0)
                    {
                        Vector3 hostPos = hostPlayer.playerController.footPosition;
                        float innerRadius = UnityEngine.Random.Range(100f, 200f);
                        float outerRadius = UnityEngine.Random.Range(320f, 500f);
                        float angle = UnityEngine.Random.Range(0f, 360f);
                        float distance = (outerRadius - innerRadius) * 0.7f + innerRadius;
                        float centerX = distance * Mathf.Cos(angle) + hostPos.x;
                        float centerY = distance * Mathf.Sin(angle) + hostPos.z;
                        // string.Format and the float.Parse calls below both use the current
                        // culture, so the generated text parses back the same way.
                        areaArgs = string.Format("{0},{1},{2},{3},{4}", centerX, centerY, innerRadius, outerRadius, 6f);
                    }
                    else
                    {
                        areaArgs = (string)args[0];
                    }

                    Io.Dranonix.ChijiProtocol.Pb.SafeZoneStepDTO stepDTO = new Io.Dranonix.ChijiProtocol.Pb.SafeZoneStepDTO();
                    stepDTO.TickTime = 0f;
                    stepDTO.WaitElapsedTime = 0f;
                    stepDTO.SafeZoneStep = 1;

                    string[] parts = areaArgs.Split(',');

                    // Seven values: safe centre x and y, poison centre x and y, safe radius,
                    // poison radius, and a seventh passed as SetAreaFromLocalDTO's second
                    // argument.
                    if (parts.Length >= 7)
                    {
                        stepDTO.SafeZoneCenterX = float.Parse(parts[0]);
                        stepDTO.SafeZoneCenterY = float.Parse(parts[1]);
                        stepDTO.PoisonZoneCenterX = float.Parse(parts[2]);
                        stepDTO.PoisonZoneCenterY = float.Parse(parts[3]);
                        safeRadius = float.Parse(parts[4]);
                        poisonRadius = float.Parse(parts[5]);

                        CtiGameplayFramework.instance.m_damageArea.SetAreaFromLocalDTO(stepDTO, float.Parse(parts[6]), safeRadius, poisonRadius);
                    }
                    else
                    {
                        // Five values: centre x and y, safe radius, poison radius, and a fifth
                        // passed as SetAreaFromLocalDTO's second argument. The poison centre is
                        // offset from the centre by a random 20% to 80% of the radius gap; a gap
                        // of 250 gives 50 to 200. Fewer than five values throw inside the try
                        // before SetAreaFromLocalDTO is reached.
                        safeRadius = float.Parse(parts[2]);
                        poisonRadius = float.Parse(parts[3]);
                        stepDTO.SafeZoneCenterX = float.Parse(parts[0]);
                        stepDTO.SafeZoneCenterY = float.Parse(parts[1]);

                        float radiusGap = poisonRadius - safeRadius;

                        if (radiusGap > 0f)
                        {
                            float offsetDist = UnityEngine.Random.Range(radiusGap * 0.2f, radiusGap * 0.8f);
                            float offsetAngle = UnityEngine.Random.Range(0f, 360f);
                            stepDTO.PoisonZoneCenterX = offsetDist * Mathf.Cos(offsetAngle) + stepDTO.SafeZoneCenterX;
                            stepDTO.PoisonZoneCenterY = offsetDist * Mathf.Sin(offsetAngle) + stepDTO.SafeZoneCenterY;
                        }

                        CtiGameplayFramework.instance.m_damageArea.SetAreaFromLocalDTO(stepDTO, float.Parse(parts[4]), safeRadius, poisonRadius);
                    }
                }
                catch
                {
                }
            }
            else if (cmd == "dm_start")
            {
                // dm_start: raises the shrink flag for the scene and bubbles
                // E_SAFE_ZONE_SHRINK_START.
                fsPM.safeZoneShrinkStart = true;

                if (Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_SAFE_ZONE_SHRINK_START, out listener))
                {
                    ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                    listener.Bubble(evt);
                    PoolHandleExtension.Release(evt);
                }
            }
            else if (cmd == "shoot_from" && args != null && args.Length >= 2)
            {
                // shoot_from: args are the attacker uid and the damage; fewer than two args fall
                // through with no effect.
                int attackerUid = int.Parse((string)args[0]);
                int damage = int.Parse((string)args[1]);

                CtiPlayerHandle attacker = Singleton<CtiPlayerManager>.instance.GetPlayer(attackerUid);

                if (attacker != null && attacker.playerEntity != null)
                {
                    // Host HP cannot fall below a fifth of full HP here: 500 hit for 400 gives
                    // max(100, 200) = 200.
                    fpPM.hp = Mathf.Max(fpPM.hp - damage, Mathf.RoundToInt(0.2f * g_playerInitalHP));

                    // The attacker's entity is set to the shoot action, put into aim if it is not
                    // already aiming, and turned to face the host.
                    attacker.playerEntity.entityHandler.ClientAction = io.dranonix.chiji_protocol.ClientAction.CLIENT_ACTION_SHOOT;

                    if (!attacker.playerEntity.entityHandler.IsAim)
                    {
                        (attacker.playerEntity.entityActivity as CtiAbstractActivity).SetMotionState(EEntityMotionState.e_EntityMotionSt_Aim, true);
                    }

                    Quaternion lookAtHost = Quaternion.LookRotation((hostPlayer.cachedTrans.position - attacker.playerEntity.cachedTrans.position).normalized);
                    attacker.playerEntity.entityActivity.SetEntityRotation(lookAtHost);

                    if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_FIGHT_HP, out listener))
                    {
                        ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                        listener.Bubble(evt);
                        PoolHandleExtension.Release(evt);
                    }

                    if (pmHandle.eventHandlers.TryGetValue((int)ProxyModelUpdateEvent.ETYPE.E_HIT, out listener))
                    {
                        Io.Dranonix.ChijiProtocol.Pb.HitDTO hit = new Io.Dranonix.ChijiProtocol.Pb.HitDTO();
                        hit.Attack = attackerUid;
                        hit.Target = fpPM.uid;
                        // The weapon rid comes from the attacker's slot 1, so the attacker must
                        // have a remotePlayers entry.
                        hit.WeaponRId = fsPM.remotePlayers[attackerUid].weaponSlot[1].rid;
                        hit.IsHitHead = false;
                        hit.HitX = 0f;
                        hit.HitY = 1f;
                        hit.HitZ = 0f;

                        Vector3 toAttacker = attacker.playerEntity.cachedTrans.position - hostPlayer.cachedTrans.position;
                        // The direction to the attacker is expressed in the host's local space,
                        // and its negated yaw, truncated to whole degrees, becomes WarnDir.
                        hit.WarnDir = (int)(-Quaternion.LookRotation(hostPlayer.cachedTrans.InverseTransformDirection(toAttacker.normalized)).eulerAngles.y);

                        ProxyModelUpdateEvent evt = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
                        evt.updateObj = hit;
                        listener.Bubble(evt);
                        PoolHandleExtension.Release(evt);
                    }
                }
            }
        }
    }
}
