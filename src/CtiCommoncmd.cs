/*
 * Turns the local player's battle actions into outgoing commands. Most methods write their
 * arguments into a FlatBuffers table, copy the finished bytes into a pooled shared buffer, and
 * pass them to BuildPacket or BuildPacket4. Those wrap the bytes in an outer CMDData or CMD4Data
 * table tagged with the command type, and Send routes the packet to the local client or the
 * network client depending on isLocal. Aim, scope, movement, posture and rush do not build
 * packets; they submit pooled client events to the local event service. Pickup methods read item
 * data and the host player's proxy model to choose weapon slot, equipment slot and a count the
 * backpack can carry. Init starts the timer that Parachute throttles against.
 */
using Chiji.cache.proxy_model;
using Chiji.Game;
using Chiji.Game.Data;
using Chiji.Game.Player;
using Chiji.Game.Weapon;
using Chiji.Gameplay.Utilities;
using Chiji.Network;
using Chiji.Util;
using Google.FlatBuffers;
using io.dranonix.chiji_protocol;
using Io.Dranonix.ChijiProtocol.Pb;
using Calrorel.Network;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using RakNet;
using Chiji.Game.Entity;

/// <summary>
/// Process-wide command sender reached through Singleton&lt;CtiCommoncmd&gt;.instance; all instance
/// methods share the routing flag, the network option table and the parachute throttle state below.
/// </summary>
public class CtiCommoncmd : Singleton<CtiCommoncmd> {
    /// <summary>
    /// Routing switch read by Send on every call: false sends through the networked async client,
    /// true through the local client, which receives no option table.
    /// </summary>
    private bool m_isLocal = false;
    /// <summary>
    /// Started in Init and read by Parachute to space out parachute commands.
    /// </summary>
    private CtiStopWatch m_parachuteTimer;
    /// <summary>
    /// Elapsed-time reading of the last parachute command actually sent; starting at 0 means the
    /// first send needs the timer to reach 1000 first.
    /// </summary>
    private int m_lastParachuteTime = 0;
    public bool isLocal {
        get {
            return m_isLocal;
        }
        set {
            m_isLocal = value;
        }
    }

    /// <summary>
    /// Option table passed to the network client with every remote send; the local path never sees
    /// it.
    /// </summary>
    Hashtable m_netconf = new Hashtable();

    public override void Init()
    {
        if(null == m_netconf)
        {
            m_netconf = new Hashtable();
            m_netconf.Add("packet_reliability", PacketReliability.UNRELIABLE);
        }

        // Parachute measures against this timer, so Init has to run before the first Parachute
        // call.
        m_parachuteTimer.Start();
        base.Init();
    }

    /// <summary>
    /// Single exit point for fight commands built in this class; every packet goes out with the
    /// second argument true, and only the remote branch passes m_netconf. SendBuy and
    /// BuildRecordPacket do not go through here.
    /// </summary>
    void Send(Packet pkt)
    {
        if (!m_isLocal)
        {
            CtiBaseNetworkClient<CtiAsyncClient>.instance.Send(pkt, true, m_netconf);
        }
        else
        {
            CtiAsyncClientLocal.instance.Send(pkt, true);
        }
    }

    /// <summary>
    /// 使用载具
    /// </summary>
    public void SendUseVehicle( int uid, VehicleUseType useState)
    {
        // Same build sequence as the other payload senders: fetch a pooled builder, create the
        // table, finish it, copy the sized bytes into a shared buffer, wrap with BuildPacket, then
        // release buffer and builder before sending.
        FlatBufferBuilderPool.AutoHandle autoBuilder = FlatBufferBuilderPool.instance.Fetch();
        FlatBufferBuilder builder = autoBuilder.Value;
        // The vehicle use state is narrowed to SByte to fit the table field.
        Offset<CMD_USE_VEHICLE> cmdMoveOffset = CMD_USE_VEHICLE.CreateCMD_USE_VEHICLE(builder, uid, (SByte)useState);
        builder.Finish(cmdMoveOffset.Value);
        var sb = CtiUtility.FetchSharedBuffer(builder.SizedArrayLength);
        builder.SizedByteArray(ref sb.buffer);
        // BuildPacket copies the first SizedArrayLength bytes out of sb, so sb can be released
        // right after this returns.
        Packet pkt = CtiCommoncmd.BuildPacket(CMDType.USE_VEHICLE, sb, builder.SizedArrayLength);
        sb.Release();
        autoBuilder.Release();
        Send(pkt);
    }

    /// <summary>
    /// 发送释放角色技能
    /// </summary>
    public void SendUserSkill()
    {
        // Casting a skill carries no payload; passing null with size 0 makes BuildPacket send the
        // command type alone.
        Packet pkt = CtiCommoncmd.BuildPacket(CMDType.CAST_SPELL, null,  0);
        Send(pkt);
    }

	public void OpenDoor(int uid, DoorStatus doorState)
	{
		// Listeners are told about the door toggle before the packet is built, so the event fires
		// even though no server reply has arrived.
		Singleton<EventManager>.instance.BroadCast(EventID.Send_Toggle_Door, uid, (int)doorState);
		FlatBufferBuilderPool.AutoHandle autoBuilder = FlatBufferBuilderPool.instance.Fetch();
		FlatBufferBuilder builder = autoBuilder.Value;
		Offset<CMD_TOGGLE_DOOR_Data> cmdOffset = CMD_TOGGLE_DOOR_Data.CreateCMD_TOGGLE_DOOR_Data(builder, uid, doorState);
		builder.Finish(cmdOffset.Value);
		var sb = CtiUtility.FetchSharedBuffer(builder.SizedArrayLength);
		builder.SizedByteArray(ref sb.buffer);
		Packet pkt = CtiCommoncmd.BuildPacket(CMDType.TOGGLE_DOOR, sb, builder.SizedArrayLength);
		sb.Release();
		autoBuilder.Release();
		Send(pkt);
	}

	static readonly List<int> uselessWeaponList = new List<int>() { 13010 };

	/// <summary>
	/// Sends an error report as a CMD4 command; BuildPacket4 wraps it, not BuildPacket.
	/// </summary>
	public void Report(Vector2 pos,sbyte type,string str)
    {
        FlatBufferBuilderPool.AutoHandle autoBuilder = FlatBufferBuilderPool.instance.Fetch();
        FlatBufferBuilder builder = autoBuilder.Value;
        // Position components are truncated toward zero, so (12.7, -3.9) is sent as (12, -3). The
        // string is created inside the argument list, so it is written to the builder before the
        // report table starts, as FlatBuffers requires.
        Offset<CMD4_FightErrorReport_Data> cmdMoveOffset = CMD4_FightErrorReport_Data.CreateCMD4_FightErrorReport_Data(builder, (int)pos.x, (int)pos.y, type, builder.CreateString(str));
        builder.Finish(cmdMoveOffset.Value);
        var sb = CtiUtility.FetchSharedBuffer(builder.SizedArrayLength);
        builder.SizedByteArray(ref sb.buffer);
        Packet pkt = CtiCommoncmd.BuildPacket4(CMD4Type.FightErrorReport, sb, builder.SizedArrayLength);
        sb.Release();
        autoBuilder.Release();
        Send(pkt);
    }

    /// <summary>
    /// 急救
    /// </summary>
    /// <param name="uid"></param>
    public void Aid(int uid)
    {
        // Sends a first-aid request for the given uid; the matching cancel goes through
        // SendCancelBar with EProgressBarType.Aid.
        FlatBufferBuilderPool.AutoHandle autoBuilder = FlatBufferBuilderPool.instance.Fetch();
        FlatBufferBuilder builder = autoBuilder.Value;
        Offset<CMD_FIRST_AID_Data> cmdMoveOffset = CMD_FIRST_AID_Data.CreateCMD_FIRST_AID_Data(builder, uid);
        builder.Finish(cmdMoveOffset.Value);
        var sb = CtiUtility.FetchSharedBuffer(builder.SizedArrayLength);
        builder.SizedByteArray(ref sb.buffer);
        Packet pkt = CtiCommoncmd.BuildPacket(CMDType.FIRST_AID, sb, builder.SizedArrayLength);
        sb.Release();
        autoBuilder.Release();
        Send(pkt);
    }

    /// <summary>
    /// Caps a requested pickup count by remaining backpack capacity, using the item's weight from
    /// its type-specific data. Only ammo, grenades, supplies and weapon components have a weight
    /// here; other types and weightless items give 0.
    /// </summary>
    int GetPickupableCount(int rid, int count)
    {
        var itemData = ItemDataManager.instance.GetItem(rid);
        // Stays 0 when the rid has no item data, which the epsilon check below turns into a count
        // of 0.
        float itemWeight = 0;
        if (itemData != null)
        {
            switch (itemData.meType)
            {
                case ItemDataManager.E_TYPE.E_AMMO:
                    itemWeight = ((itemData.mData) as CtiAmmoData).mfWeight;
                    break;
                case ItemDataManager.E_TYPE.E_GRENADE:
                    itemWeight = ((itemData.mData) as CtiGrenadeData).weight;
                    break;
                case ItemDataManager.E_TYPE.E_SUPPLY:
                    itemWeight = ((itemData.mData) as CtiSupplyData).mfWeight;
                    break;
                case ItemDataManager.E_TYPE.E_WEAPON_COMPONENT:
                    itemWeight = ((itemData.mData) as CtiWeaponComponentData).mfWeight;
                    break;
                default:
                    // Weapons, equipment and any other type return 0 at once, so their pickup
                    // commands carry a count of 0.
                    return 0;
            }
        }

        // Guards the division below; a zero or near-zero weight would otherwise divide by zero.
        if (itemWeight < float.Epsilon)
        {
            return 0;
        }
        float load = ProxyModelManager.instance.chijiProxyModelHandler().FightPlayerPM().backpack.currentLoad;
        float maxLoad = ProxyModelManager.instance.chijiProxyModelHandler().FightPlayerPM().backpack.maxLoad;
        // Free capacity left in the backpack, read from the fight player's proxy model.
        float gotWeight = maxLoad - load;
        // Example: maxLoad 200, currentLoad 170, weight 1.5 gives 30 / 1.5 = 20 units, and a pile
        // of 30 is capped to 20. The int cast truncates toward zero, so 0.9 units of room yields
        // 0.
        return Mathf.Min((int)(gotWeight / itemWeight), count);
    }

    /// <summary>
    /// 瞄准
    /// </summary> 
    public void SendAim(bool flag)
    {
        // Unlike Aim below, this sends nothing on the network; it submits a pooled client event
        // carrying the flag to the local event service.
        CtiClientEvent evt = SmartReferencePool.instance.Fetch<CtiClientEvent>();
        evt.eventID = (int)EClientEventType.EVT_ELAPSED_TIME_CHANGE_AIM;
        evt.Set("flag", flag);
        CtiLocalEventService.SubmitLocalEvent(evt);
    }

    /// <summary>
    /// 瞄准镜
    /// </summary>
    public void SendAimScope(bool flag)
    {
        // Same local-event pattern as SendAim, with the scope event ID.
        CtiClientEvent evt = SmartReferencePool.instance.Fetch<CtiClientEvent>();
        evt.eventID = (int)EClientEventType.EVT_ELAPSED_TIME_CHANGE_AIM_SCOPE;
        evt.Set("flag", flag);
        CtiLocalEventService.SubmitLocalEvent(evt);
    }

    /// <summary>
    /// 光信息查看(物理镜，倍镜等)
    /// </summary>
    public void SendPhyScope(bool flag)
    {
        // Same local-event pattern as SendAim, with the physical-scope event ID.
        CtiClientEvent evt = SmartReferencePool.instance.Fetch<CtiClientEvent>();
        evt.eventID = (int)EClientEventType.EVT_ELAPSED_TIME_CHANGE_PHY_SCOPE;
        evt.Set("flag", flag);
        CtiLocalEventService.SubmitLocalEvent(evt);
    }

    /// <summary>
    /// 我要购买啦
    /// </summary>
    /// <param name="cashRid"></param>
    /// <param name="itemRid"></param>
    public void SendBuy(int cashRid,int itemRid)
    {
        // Opens the shop payment waiting panel before sending, so the UI shows a wait state while
        // the purchase is pending.
        WaitingPanel.TryOpen(WaitingID.WaitShopPay);
        var param = new PurchaseShopItemParam();
        param.ShopItemRId = itemRid;
        param.CashRId = cashRid;
        // Purchases go to the lobby service, not the fight channel: the packet is built from a
        // parameter object and sent through CtiLobbyClient, ignoring isLocal and m_netconf.
        Packet pkt = Packet.New((ushort)ChijiProtocol.Lobby.PurchaseShopItem, param);
        CtiLobbyClient.instance.Send(pkt, true, null);
    }

    /// <summary>
    /// 拾取道具
    /// </summary>
    /// <param name="uid"></param>
    public void PickUpItem(int uid, int weaponSlot = 0)
    {
        // A dying host cannot pick up; the player gets the UnableToAct message and nothing is
        // sent.
        if (CtiPlayerManager.instance.HostPlayer.playerEntity.playerState == EPlayerState.E_PLAYER_ST_DYING)
        {
            EventManager.instance.BroadCast(EventID.BattleWrongNotify, StaticDataManager.instance.GetGameConfig().ErrorMapping.Value.UnableToAct);
            return;
        }
        var entity = ItemDataManager.instance.GetItemEntity(uid);
        // Unknown uid: nothing is broadcast or sent.
        if (entity == null) return;
        bool isAutoUse = false;
        // Broadcasts one gain event per item type, for feedback listeners, before the pickup
        // packet is built.
        ItemDataManager.E_TYPE pickType = ItemDataManager.instance.GetItemTypeFromRid(entity.miRid);
        if (pickType == ItemDataManager.E_TYPE.E_AMMO)
        {
            EventManager.instance.BroadCast(EventID.EVT_GAIN_AMMO);
        }
        else if(pickType == ItemDataManager.E_TYPE.E_EQUIPMENT)
        {
            EventManager.instance.BroadCast(EventID.EVT_GAIN_EQUIPS);
        }
        else if (pickType == ItemDataManager.E_TYPE.E_WEAPON)
        {
            EventManager.instance.BroadCast(EventID.EVT_GAIN_WEAPON);
        }
        else if (pickType == ItemDataManager.E_TYPE.E_GRENADE)
        {
            EventManager.instance.BroadCast(EventID.EVT_GAIN_GRENADE);
        }
        else if (pickType == ItemDataManager.E_TYPE.E_WEAPON_COMPONENT)
        {
            EventManager.instance.BroadCast(EventID.EVT_GAIN_COMPONENT);
            // These two component rids raise an extra event after the general component event.
            if (entity.miRid == 14003 || entity.miRid == 14005)
            {
                EventManager.instance.BroadCast(EventID.EVT_GAIN_SCOPE);
            }
        }
        else if (pickType == ItemDataManager.E_TYPE.E_SUPPLY)
        {
            EventManager.instance.BroadCast(EventID.EVT_GAIN_MEDIC);
            // Auto-use is only requested in Titan mode and only for supplies whose data sets
            // mbAutoUse.
            if (CtiUtility.IsTitanMode())
            {
                var exp = ItemDataManager.instance.GetItem(entity.miRid);
                var supplyData = (exp.mData as CtiSupplyData);
                if (supplyData != null && supplyData.mbAutoUse)
                {
                    isAutoUse = true;
                }
            }
        }

        // Announces the pickup locally before the command goes to the server.
        EventManager.instance.BroadCast(EventID.Send_Pick_Item, uid);
        FlatBufferBuilderPool.AutoHandle autoBuilder = FlatBufferBuilderPool.instance.Fetch();
        FlatBufferBuilder builder = autoBuilder.Value;
        // The weapon slot is narrowed through sbyte; the equipment slot is -1 for non-equipment
        // items; the count is capped by GetPickupableCount, so weapons and equipment always send
        // 0.
        Offset<CMD_PICK_ITEM_Data> cmdMoveOffset = CMD_PICK_ITEM_Data.CreateCMD_PICK_ITEM_Data(builder, uid,
                                                                                               (WeaponSlotType)(sbyte)(weaponSlot > 0 ? weaponSlot : GetChangeWeaponSlot(entity.miRid)),
                                                                                               (EquipmentType)((sbyte)GetChangeEquipSlot(entity.miRid)),
                                                                                               GetPickupableCount(entity.miRid, entity.miCount),
                                                                                               isAutoUse
                                                                                                );
        builder.Finish(cmdMoveOffset.Value);
        var sb = CtiUtility.FetchSharedBuffer(builder.SizedArrayLength);
        builder.SizedByteArray(ref sb.buffer);
        Packet pkt = CtiCommoncmd.BuildPacket(CMDType.PICK_ITEM, sb, builder.SizedArrayLength);
        sb.Release();
        autoBuilder.Release();
        Send(pkt);
    }
    /// <summary>
    /// 拾取包裹物品
    /// </summary>
    public void PickUpParcel(int packageUid, int uid, int rid, int weaponSlot, int count)
    {
        // Same dying-state refusal as PickUpItem.
        if (CtiPlayerManager.instance.HostPlayer.playerEntity.playerState == EPlayerState.E_PLAYER_ST_DYING)
        {
            EventManager.instance.BroadCast(EventID.BattleWrongNotify, StaticDataManager.instance.GetGameConfig().ErrorMapping.Value.UnableToAct);
            return;
        }
        // Listeners get parcel uid, entry uid and rid before the packet is built.
        EventManager.instance.BroadCast(EventID.Send_Pick_Parcel_Item, packageUid, uid ,rid);

        FlatBufferBuilderPool.AutoHandle autoBuilder = FlatBufferBuilderPool.instance.Fetch();
        FlatBufferBuilder builder = autoBuilder.Value;
        // Slot and count follow the same rules as PickUpItem: an explicit positive weaponSlot
        // wins, otherwise GetChangeWeaponSlot, and the count is capped by backpack capacity.
        Offset<CMD_PICK_PARCEL_Data> cmdMoveOffset = CMD_PICK_PARCEL_Data.CreateCMD_PICK_PARCEL_Data(builder, packageUid, uid, 
                                                                                                    (WeaponSlotType)(SByte)(weaponSlot > 0 ? weaponSlot : GetChangeWeaponSlot(rid)), 
                                                                                                    (EquipmentType)((SByte)GetChangeEquipSlot(rid)), GetPickupableCount(rid, count));
        builder.Finish(cmdMoveOffset.Value);
        var sb = CtiUtility.FetchSharedBuffer(builder.SizedArrayLength);
        builder.SizedByteArray(ref sb.buffer);
        Packet pkt = CtiCommoncmd.BuildPacket(CMDType.PICK_PARCEL, sb, builder.SizedArrayLength);
        sb.Release();
        autoBuilder.Release();
        Send(pkt);
    }

    /// <summary>
    /// 拾取道具时候，需要替换的武器槽
    /// </summary>
    /// <param name="rid"></param>
    /// <returns></returns>
    public static int GetChangeWeaponSlot(int rid)
    {
        if (!CtiUtility.IsHostPlayerValid())
        {
            return 0;
        }
        Chiji.cache.proxy_model.RemoteFightPlayerPM playerPM;
        // The host's slot contents come from the remote-player proxy model keyed by the host
        // player ID.
        if (!ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.TryGetValue(CtiPlayerManager.instance.HostPlayerID, out playerPM))
        {
            return 0;
        }

        // GetItem result is dereferenced directly, so the rid must have item data.
        var itemType = ItemDataManager.instance.GetItem(rid).meType;
        if (itemType == ItemDataManager.E_TYPE.E_WEAPON)
        {
            //武器
            Chiji.cache.proxy_model.WeaponPM wPM;
            // Both hot-weapon slots are converted to protocol slot values before they are used as
            // keys into weaponSlot.
            var slot1 = (SByte)AdaptUtility.AdaptWeaponSlotType(EWeaponSlotType.HotWeapon1);
            var slot2 = (SByte)AdaptUtility.AdaptWeaponSlotType(EWeaponSlotType.HotWeapon2);
            //副枪
            if (!playerPM.weaponSlot.TryGetValue(slot1, out wPM) || wPM.rid <= 0)
            {
                return slot1;
            }        
            //主枪
            if (!playerPM.weaponSlot.TryGetValue(slot2, out wPM) || wPM.rid <= 0)
            {
                return slot2;
            }         
            // With both hot slots filled, the new weapon targets whichever slot is active.
            // Example: if both hold weapons and the active slot is HotWeapon2's value, that slot
            // is returned.
            return playerPM.activeWeaponSlot;
        }
        else if (itemType == ItemDataManager.E_TYPE.E_GRENADE)
        {
            // Grenades only target the grenade slot when it is empty; when it is occupied, control
            // falls through to return 0.
            var slot = (SByte)AdaptUtility.AdaptWeaponSlotType(EWeaponSlotType.Grenade);
            Chiji.cache.proxy_model.WeaponPM wPM;
            if (!playerPM.weaponSlot.TryGetValue(slot, out wPM) || wPM.rid <= 0)
            {
                return slot;
            }
        }
        return 0;
    }

    /// <summary>
    /// Yields the equipment type as a small signed value for equipment items, and -1 for every
    /// other type or when the data is not CtiEquipmentDataBase; callers cast the result to
    /// EquipmentType.
    /// </summary>
    static int GetChangeEquipSlot(int rid)
    {
        var exp = ItemDataManager.instance.GetItem(rid);
        if(exp.meType == ItemDataManager.E_TYPE.E_EQUIPMENT)
        {
            var eData = (exp.mData as CtiEquipmentDataBase);
            if(eData != null)
            {
                return (sbyte)eData.meEquipmentType;
            }
        }
        return -1;
    }

    /// <summary>
    /// 玩家移动
    /// </summary>
    /// <param name="dir"></param>
    public void SendMove(Vector2 dir)
    {
        //匍匐射击的时候不让移动
        if (CtiUtility.IsHostPlayerValid() && CtiPlayerManager.instance.HostPlayer.playerEntity.entityHandler.GrovelShooting)
        {
            dir = Vector2.zero;
        }
        // Movement is submitted as a local client event carrying the direction; no packet is built
        // here.
        CtiClientEvent evt = SmartReferencePool.instance.Fetch<CtiClientEvent>();
        evt.eventID = (int)EClientEventType.EVT_ELAPSED_TIME_CMD_MOVE;
        evt.Set("dir", dir);
        CtiLocalEventService.SubmitLocalEvent(evt);
    }

    /// <summary>
    /// 发送目标移动状态
    /// </summary>
    /// <param name="state"></param>
    public void SendMoveState(EEntityMoveState state)
    {      
        // The pooled event is fetched before the switch; only walk, run and sprint assign an event
        // ID here.
        CtiClientEvent evt = SmartReferencePool.instance.Fetch<CtiClientEvent>();
        switch (state)
        {
            case EEntityMoveState.e_EntityMoveSt_Walk:
                evt.eventID = (int)EClientEventType.EVT_ELAPSED_TIME_CMD_MOVE_WALK;
                break;
            case EEntityMoveState.e_EntityMoveSt_Run:
                evt.eventID = (int)EClientEventType.EVT_ELAPSED_TIME_CMD_MOVE_RUN;
                break;
            case EEntityMoveState.e_EntityMoveSt_Sprint:
                evt.eventID = (int)EClientEventType.EVT_ELAPSED_TIME_CMD_MOVE_SPRINT;
                break;
        }
        CtiLocalEventService.SubmitLocalEvent(evt);
    }

    /// <summary>
    /// 使用补给品
    /// </summary>
    /// <param name="rid"></param>
    public bool UseItem(int rid,int entityUid = -1)
    {
        // Refused while any progress bar is running, so a second use cannot start over a running
        // one.
        if(BattleProgressBar.isStart)
        {
            return false;
        }
        var item = ItemDataManager.instance.GetItem(rid);
        // Only supply items can be used; any other type returns false without feedback.
        if (item.meType != ItemDataManager.E_TYPE.E_SUPPLY)
        {
            return false;
        }
        var supplyData = (item.mData as CtiSupplyData);
        if (supplyData == null)
        {
            return false;
        }

        // Broadcast before the dying and HP checks below, so this event fires even when the use is
        // then refused.
        EventManager.instance.BroadCast(EventID.EVT_USE_MEDIC);

        CtiPlayerHandle handle = CtiPlayerManager.instance.HostPlayer;
        if (handle != null && handle.playerEntity != null)
        {
            // Player data may not be CtiPlayerData; then the HP check is skipped and the use goes
            // ahead.
            CtiPlayerData pData = handle.playerEntity.entityData as CtiPlayerData;
            if (handle.playerEntity.playerState == EPlayerState.E_PLAYER_ST_DYING)
            {
                EventManager.instance.BroadCast(EventID.BattleWrongNotify, StaticDataManager.instance.GetGameConfig().ErrorMapping.Value.UnableToAct);
                return false;
            }
            //生命值上升阈值
            if (pData != null && (pData.Hp * 1f / pData.MaxHp) >= supplyData.mfUseLimit)
            {
                EventManager.instance.BroadCast(EventID.BattleWrongNotify, StaticDataManager.instance.GetGameConfig().ErrorMapping.Value.LifeIsTooHigh);
                return false;
            }
        }

        //播放进度条
        if (Mathf.Abs(supplyData.mfUseTime) > 0.001f)
        {
            EventManager.instance.BroadCast(EventID.BattleMainPanel_SupplyUse_Forecast, supplyData.miHpPlus, supplyData.mfHpPlusTo, supplyData.mfUseLimit);
            EventManager.instance.BroadCast(EventID.BattleProgressBar_StartProgress, (int)(EProgressBarType.UseItem), rid, supplyData.mfUseTime);
        }

        FlatBufferBuilderPool.AutoHandle autoBuilder = FlatBufferBuilderPool.instance.Fetch();
        FlatBufferBuilder builder = autoBuilder.Value;
        // entityUid defaults to -1 when the caller passes none.
        var offset = CMD_USE_ITEM_Data.CreateCMD_USE_ITEM_Data(builder, rid, entityUid);
        builder.Finish(offset.Value);
        var sb = CtiUtility.FetchSharedBuffer(builder.SizedArrayLength);
        builder.SizedByteArray(ref sb.buffer);
        Packet pkt = CtiCommoncmd.BuildPacket(CMDType.USE_ITEM, sb, builder.SizedArrayLength);
        sb.Release();
        autoBuilder.Release();
        Send(pkt);
        // True only means the request was sent; the server's answer arrives elsewhere.
        return true;
    }

    /// <summary>
    /// 丢道具
    /// CMDType.DROP_ITEM
    /// </summary>
    /// <param name="rid"></param>
    /// <param name="count"></param>
    public void DropItem(int rid, int count)
    {
        // Plain item drop: count as given, with no weapon or equipment slot.
        Drop(rid, count);
    }

    public void DropWeapon(int rid, WeaponSlotType weaponSlot)
    {
        // Weapons drop by slot with a count of 0.
        Drop(rid, 0, weaponSlot);
    }

    public void DropEquip(int rid, EquipmentType equipSlot)
    {
        // Equipment drops by equipment slot with a count of 0 and no weapon slot.
        Drop(rid, 0, WeaponSlotType.NO_WEAPON_SLOT, equipSlot);
    }

    /// <summary>
    /// All three drop variants end here with one DROP_ITEM table; the defaults mean "no slot".
    /// </summary>
    public void Drop(int rid ,int count ,
                    WeaponSlotType weaponSlot = WeaponSlotType.NO_WEAPON_SLOT, 
                    EquipmentType equipSlot = EquipmentType.NO_EQUIPMENT_SLOT
                    )
    {
        FlatBufferBuilderPool.AutoHandle autoBuilder = FlatBufferBuilderPool.instance.Fetch();
        FlatBufferBuilder builder = autoBuilder.Value;
        Offset<CMD_DROP_ITEM_Data> cmdMoveOffset = CMD_DROP_ITEM_Data.CreateCMD_DROP_ITEM_Data(builder, rid, count, weaponSlot, equipSlot);
        builder.Finish(cmdMoveOffset.Value);
        var sb = CtiUtility.FetchSharedBuffer(builder.SizedArrayLength);
        builder.SizedByteArray(ref sb.buffer);
        Packet pkt = CtiCommoncmd.BuildPacket(CMDType.DROP_ITEM, sb, builder.SizedArrayLength);
        sb.Release();
        autoBuilder.Release();
        Send(pkt);
    }

    /// <summary>
    /// 请求同步投掷物轨迹
    /// </summary>
    /// <param name="uid"></param>
    /// <param name="pos"></param>
    public void SyncGrenade(int uid, Vector3 pos)
    {
        // Sends a grenade's uid and world position as three floats for trajectory sync.
        FlatBufferBuilderPool.AutoHandle autoBuilder = FlatBufferBuilderPool.instance.Fetch();
        FlatBufferBuilder builder = autoBuilder.Value;
        Offset<CMD_SYNC_GRENADE_Data> cmdMoveOffset = CMD_SYNC_GRENADE_Data.CreateCMD_SYNC_GRENADE_Data(builder, uid, pos.x, pos.y, pos.z);
        builder.Finish(cmdMoveOffset.Value);
        var sb = CtiUtility.FetchSharedBuffer(builder.SizedArrayLength);
        builder.SizedByteArray(ref sb.buffer);
        Packet pkt = CtiCommoncmd.BuildPacket(CMDType.SYNC_GRENADE, sb, builder.SizedArrayLength);
        sb.Release();
        autoBuilder.Release();
        Send(pkt);
    }


    /// <summary>
    /// 配件模块：装配
    /// </summary>
    /// <param name="rid"></param>
    /// <param name="uid"></param>
    /// <param name="sceneParcelUId"></param>
    /// <param name="parcelItemUId"></param>
    /// <param name="slot"></param>
    /// <param name="type"></param>
    public void EquipWeaponComponent(int rid, int uid, int sceneParcelUId, int parcelItemUId, int slot, int type)
    {
        // Same two rids as in PickUpItem; equipping them raises the extra event before the general
        // component event.
        if (rid == 14003 || rid == 14005)
        {
            EventManager.instance.BroadCast(EventID.EVT_EQUIP_SCOPE);
        }
        EventManager.instance.BroadCast(EventID.EVT_EQUIP_COMPONENT);
        FlatBufferBuilderPool.AutoHandle autoBuilder = FlatBufferBuilderPool.instance.Fetch();
        FlatBufferBuilder builder = autoBuilder.Value;
        // Slot and accessory type are narrowed through SByte, so ints outside -128..127 wrap; 130
        // becomes -126.
        Offset<CMD_EQUIP_ACCESSORIES_Data> cmdMoveOffset = CMD_EQUIP_ACCESSORIES_Data.CreateCMD_EQUIP_ACCESSORIES_Data(builder, rid, uid, sceneParcelUId, parcelItemUId, (WeaponSlotType)(SByte)(slot), (FirearmsAccessoriesType)(SByte)(type));
        builder.Finish(cmdMoveOffset.Value);
        var sb = CtiUtility.FetchSharedBuffer(builder.SizedArrayLength);
        builder.SizedByteArray(ref sb.buffer);
        Packet pkt = CtiCommoncmd.BuildPacket(CMDType.EQUIPMENT_ACCESSORIES, sb, builder.SizedArrayLength);
        sb.Release();
        autoBuilder.Release();
        Send(pkt);
    }
    /// <summary>
    /// 配件模块：拆卸
    /// </summary>
    /// <param name="isIntoPack"></param>
    /// <param name="slot"></param>
    /// <param name="type"></param>
    public void UnEquipWeaponComponent(bool isIntoPack, int slot, int type)
    {
        FlatBufferBuilderPool.AutoHandle autoBuilder = FlatBufferBuilderPool.instance.Fetch();
        FlatBufferBuilder builder = autoBuilder.Value;
        // isIntoPack is sent as given with the slot and accessory type, narrowed through SByte
        // like the equip command.
        Offset<CMD_UNEQUIP_ACCESSORIES_Data> cmdMoveOffset = CMD_UNEQUIP_ACCESSORIES_Data.CreateCMD_UNEQUIP_ACCESSORIES_Data(builder, isIntoPack, (WeaponSlotType)(SByte)(slot), (FirearmsAccessoriesType)(SByte)(type));
        builder.Finish(cmdMoveOffset.Value);
        var sb = CtiUtility.FetchSharedBuffer(builder.SizedArrayLength);
        builder.SizedByteArray(ref sb.buffer);
        Packet pkt = CtiCommoncmd.BuildPacket(CMDType.UNEQUIPMENT_ACCESSORIES, sb, builder.SizedArrayLength);
        sb.Release();
        autoBuilder.Release();
        Send(pkt);
    }

    /// <summary>
    /// 滑翔模式
    /// </summary>
    /// <param name="method"></param>
    public void Parachute(int method, bool force = false)
    {
        // Returns quietly when the builder pool singleton does not exist, so nothing below touches
        // a missing pool.
        if (!FlatBufferBuilderPool.HasInstance()) return;
        var curTimer = m_parachuteTimer.ElapsedTime();
        // Throttle: sends at most once per 1000 units of the timer's elapsed time. A call inside
        // the window is dropped even with force set, and the first send needs the timer to reach
        // 1000 because the last time starts at 0.
        if (curTimer - m_lastParachuteTime >= 1000)
        {
            // Stamped before sending, so the window opens from this accepted call.
            m_lastParachuteTime = curTimer;
            FlatBufferBuilderPool.AutoHandle autoBuilder = FlatBufferBuilderPool.instance.Fetch();
            FlatBufferBuilder builder = autoBuilder.Value;
            Offset<CMD_PARACHUTING_Data> cmdMoveOffset = CMD_PARACHUTING_Data.CreateCMD_PARACHUTING_Data(builder, (sbyte)method);
            builder.Finish(cmdMoveOffset.Value);
            var sb = CtiUtility.FetchSharedBuffer(builder.SizedArrayLength);
            builder.SizedByteArray(ref sb.buffer);
            Packet pkt = CtiCommoncmd.BuildPacket(CMDType.PARACHUTING, sb, builder.SizedArrayLength);
            sb.Release();
            autoBuilder.Release();
            Send(pkt);
            // Forced calls leave the statistic flag alone; only non-forced sends record that the
            // parachute button was pushed.
            if (!force)
            {
                CtiStatisticUtil.instance.hasPushedParachuteButton = true;
            }

        }
    }

    /// <summary>
    /// 极速切换
    /// </summary>
    /// <param name="flag"></param>
    public void SendRush(bool flag)
    {
        // Rush is a local client event; the swoop event is broadcast only when the flag turns on.
        CtiClientEvent evt = SmartReferencePool.instance.Fetch<CtiClientEvent>();
        evt.eventID = (int)EClientEventType.EVT_ELAPSED_TIME_CHANGE_PARACHUTING;
        evt.Set("flag", flag);
        CtiLocalEventService.SubmitLocalEvent(evt);
        if (flag)
        {
            EventManager.instance.BroadCast(EventID.EVT_PARACHUTE_SWOOP);
        }


    }

    public void ChangeWeapon(int index)
    {
        FlatBufferBuilderPool.AutoHandle autoBuilder = FlatBufferBuilderPool.instance.Fetch();
        FlatBufferBuilder builder = autoBuilder.Value;
        Packet pkt = null;
        SharedBuffer sb = null;
        // The index is narrowed through sbyte and sent as the target weapon slot.
        Offset<CMD_CHANGE_WEAPON_Data> cmdOffset = CMD_CHANGE_WEAPON_Data.CreateCMD_CHANGE_WEAPON_Data(builder, (WeaponSlotType)(sbyte)(index));
        builder.Finish(cmdOffset.Value);
        sb = CtiUtility.FetchSharedBuffer(builder.SizedArrayLength);
        builder.SizedByteArray(ref sb.buffer);
        pkt = CtiCommoncmd.BuildPacket(CMDType.CHANGE_WEAPON, sb, builder.SizedArrayLength);
        // sb and pkt are always set on the lines above, so both checks pass on this path.
        if (sb != null)
        {
            sb.Release();
        }
        autoBuilder.Release();
        if (pkt != null)
        {
            Send(pkt);
        }
    }

    /// <summary>
    /// 切换载具武器
    /// </summary>
    /// <param name="index"></param>
    public void ChangeVehicleWeapon(int index)
    {
        FlatBufferBuilderPool.AutoHandle autoBuilder = FlatBufferBuilderPool.instance.Fetch();
        FlatBufferBuilder builder = autoBuilder.Value;
        Packet pkt = null;
        SharedBuffer sb = null;
        // Vehicle weapon index is sent as a single sbyte.
        Offset<CMD_VEHICLE_ChangeWeapon> cmdOffset = CMD_VEHICLE_ChangeWeapon.CreateCMD_VEHICLE_ChangeWeapon(builder, (sbyte)index);
        builder.Finish(cmdOffset.Value);
        sb = CtiUtility.FetchSharedBuffer(builder.SizedArrayLength);
        builder.SizedByteArray(ref sb.buffer);
        pkt = CtiCommoncmd.BuildPacket(CMDType.VEHICLE_WEAPON_CHANGE, sb, builder.SizedArrayLength);
        if (sb != null)
        {
            sb.Release();
        }
        autoBuilder.Release();
        if (pkt != null)
        {
            Send(pkt);
        }
    }

    /// <summary>
    /// 后摇上膛
    /// </summary>
    public void ReloadWeapon()
    {
        // Reload feedback event fires before the payload-less reload command is sent.
        EventManager.instance.BroadCast(EventID.EVT_RELOAD);
        Packet pkt = CtiCommoncmd.BuildPacket(CMDType.RELOAD_WEAPON, null, 0);
        Send(pkt);
    }

    /// <summary>
    /// 上载具子弹
    /// </summary>
    /// <param name="slotIndex"></param>
    public void ReloadVehicleWeapon(int slotIndex)
    {
        FlatBufferBuilderPool.AutoHandle autoBuilder = FlatBufferBuilderPool.instance.Fetch();
        FlatBufferBuilder builder = autoBuilder.Value;
        // The vehicle slot index is narrowed to sbyte for the table field.
        var offset = CMD_VEHICLE_Reload.CreateCMD_VEHICLE_Reload(builder, (sbyte)slotIndex);
        builder.Finish(offset.Value);
        var sb = CtiUtility.FetchSharedBuffer(builder.SizedArrayLength);
        builder.SizedByteArray(ref sb.buffer);
        var pkt = CtiCommoncmd.BuildPacket(CMDType.VEHICLE_WEAPON_RELOAD, sb, builder.SizedArrayLength);
        // Release order of builder and buffer does not matter here, because BuildPacket has
        // already copied the bytes.
        autoBuilder.Release();
        sb.Release();
        Send(pkt);
    }

    public void SendCancelBar(EProgressBarType barType)
    {
        // Bar types other than UseItem and Aid keep CMDType.UNKNOWN, and that type is still sent.
        CMDType cmdType = CMDType.UNKNOWN;
        switch (barType)
        {
            case EProgressBarType.UseItem: cmdType = CMDType.USE_ITEM_CANCEL; break;
            case EProgressBarType.Aid: cmdType = CMDType.FIRST_AID_CANCEL; break;
        }
        Packet pkt = CtiCommoncmd.BuildPacket(cmdType, null, 0);
        Send(pkt);
    }

    public void SendMark(ESignalBtnType btnType, Vector2 pos, int param = 0)
    {
        FlatBufferBuilderPool.AutoHandle autoBuilder = FlatBufferBuilderPool.instance.Fetch();
        FlatBufferBuilder builder = autoBuilder.Value;
        // Map marks carry the 2D position, an optional extra parameter defaulting to 0, and the
        // button type as an int.
        var offset = CMD_MARK_Data.CreateCMD_MARK_Data(builder, pos.x, pos.y, param, (int)btnType);
        builder.Finish(offset.Value);
        var sb = CtiUtility.FetchSharedBuffer(builder.SizedArrayLength);
        builder.SizedByteArray(ref sb.buffer);
        var pkt = CtiCommoncmd.BuildPacket(CMDType.MARK, sb, builder.SizedArrayLength);
        autoBuilder.Release();
        sb.Release();
        Send(pkt);
    }

    public void SendStand()
    {
        // Posture changes are ignored while there is no valid host player or no
        // CtiAbstractActivity to read the position from.
        if(!CtiUtility.IsHostPlayerValid())
        {
            return;
        }
        CtiPlayerHandle handle = CtiPlayerManager.instance.HostPlayer;
        CtiAbstractActivity hostActivity = handle.playerEntity.entityActivity as CtiAbstractActivity;
        if(hostActivity == null)
        {
            return;
        }
        Vector3 position = hostActivity.entityPosition;
        // When the check reports a collision at the host's position, no stand event is submitted.
        bool collision = CtiUtility.CheckCharacterControllerStuck(position, 1, 0.85f);  // 站立的collisionMask
        if(!collision)
        {
            CtiClientEvent evt = SmartReferencePool.instance.Fetch<CtiClientEvent>();
            evt.eventID = (int)EClientEventType.EVT_ELAPSED_TIME_CMD_MOVE_STAND;
            CtiLocalEventService.SubmitLocalEvent(evt);
        }
        else
        {
            // Already standing means the blocked stand is silent; otherwise the player sees
            // UnableToAct.
            if(!hostActivity.IsStand)
                EventManager.instance.BroadCast<int>(EventID.BattleWrongNotify, StaticDataManager.instance.GetGameConfig().ErrorMapping.Value.UnableToAct);
        }
    }

    public void SendCrouch()
    {
        if (!CtiUtility.IsHostPlayerValid())
        {
            return;
        }
        CtiPlayerHandle handle = CtiPlayerManager.instance.HostPlayer;
        CtiAbstractActivity hostActivity = handle.playerEntity.entityActivity as CtiAbstractActivity;
        if(hostActivity == null)
        {
            return;
        }
        Vector3 position = hostActivity.entityPosition;
        // Same test as SendStand but with 2 as the second argument; a collision blocks the squat
        // event.
        bool collision = CtiUtility.CheckCharacterControllerStuck(position, 2, 0.85f);
        if (!collision)
        {
            CtiClientEvent evt = SmartReferencePool.instance.Fetch<CtiClientEvent>();
            evt.eventID = (int)EClientEventType.EVT_ELAPSED_TIME_CMD_MOVE_SQUAT;
            CtiLocalEventService.SubmitLocalEvent(evt);
        }
        else
        {
            // A blocked crouch only warns the player when the host is not already crouching.
            if(!hostActivity.IsCrouch)
                EventManager.instance.BroadCast<int>(EventID.BattleWrongNotify, StaticDataManager.instance.GetGameConfig().ErrorMapping.Value.UnableToAct);
        }
    }
    public void SendGrovel()
    {
        if (!CtiUtility.IsHostPlayerValid())
        {
            return;
        }
        // Prone is decided by CheckLocalPlayerGrovable; when it fails the player is warned
        // whatever the current posture.
        if (CtiUtility.CheckLocalPlayerGrovable())
        {
            CtiClientEvent evt = SmartReferencePool.instance.Fetch<CtiClientEvent>();
            evt.eventID = (int)EClientEventType.EVT_ELAPSED_TIME_CMD_MOVE_GROVEL;
            CtiLocalEventService.SubmitLocalEvent(evt);
        }
        else
        {
            EventManager.instance.BroadCast<int>(EventID.BattleWrongNotify, StaticDataManager.instance.GetGameConfig().ErrorMapping.Value.UnableToAct);
        }
    }

    /// <summary>
    /// Unlike BuildPacket, the log table is not wrapped in CMDData; its bytes go straight into a
    /// packet with the CMD3Log protocol ID. The packet is returned for the caller to send.
    /// </summary>
    public static Packet BuildRecordPacket(int recT)
    {
        FlatBufferBuilderPool.AutoHandle autoBuilder = FlatBufferBuilderPool.instance.Fetch();
        FlatBufferBuilder builder = autoBuilder.Value;
        Offset<CMD3LogData> cmdMoveOffset = CMD3LogData.CreateCMD3LogData(builder, recT);
        builder.Finish(cmdMoveOffset.Value);
        var sb = CtiUtility.FetchSharedBuffer(builder.SizedArrayLength);
        builder.SizedByteArray(ref sb.buffer);
        Packet pkt = Packet.New((ushort)(ChijiProtocol.Fight.CMD3Log), sb.buffer, 0, builder.SizedArrayLength);
        sb.Release();
        autoBuilder.Release();
        return pkt;
    }
    /// <summary>
    /// Client frame-rate and ping statistics go out as a CMD4 command through BuildPacket4.
    /// </summary>
    public void SendFightStat(short fps,short ping,short pingcount, sbyte minute)
    {
        FlatBufferBuilderPool.AutoHandle autoBuilder = FlatBufferBuilderPool.instance.Fetch();
        FlatBufferBuilder builder = autoBuilder.Value;
        Offset<CMD4_ClientFightStat_Data> cmdMoveOffset = CMD4_ClientFightStat_Data.CreateCMD4_ClientFightStat_Data(builder, fps, ping, pingcount, minute);
        builder.Finish(cmdMoveOffset.Value);
        var sb = CtiUtility.FetchSharedBuffer(builder.SizedArrayLength);
        builder.SizedByteArray(ref sb.buffer);
        Packet pkt = CtiCommoncmd.BuildPacket4(CMD4Type.ClientFightStat, sb, builder.SizedArrayLength);
        sb.Release();
        autoBuilder.Release();
        Send(pkt);
    }

    /// <summary>
    /// 打开瞄准镜
    /// </summary>
    /// <param name="isOpen"></param>
    public void OpenScope(bool isOpen)
    {
        FlatBufferBuilderPool.AutoHandle autoBuilder = FlatBufferBuilderPool.instance.Fetch();
        FlatBufferBuilder builder = autoBuilder.Value;
        // Sends the scope open/close state to the server, unlike SendAimScope, which stays local.
        Offset<CMD_SCOPE_TRIGGER_Data> cmdMoveOffset = CMD_SCOPE_TRIGGER_Data.CreateCMD_SCOPE_TRIGGER_Data(builder, isOpen);
        builder.Finish(cmdMoveOffset.Value);
        var sb = CtiUtility.FetchSharedBuffer(builder.SizedArrayLength);
        builder.SizedByteArray(ref sb.buffer);
        Packet pkt = CtiCommoncmd.BuildPacket(CMDType.SCOPE_TRIGGER, sb, builder.SizedArrayLength);
        sb.Release();
        autoBuilder.Release();
        Send(pkt);
    }
    /// <summary>
    /// 瞄准
    /// </summary>
    /// <param name="isAim"></param>
    public void Aim(bool isAim)
    {
        FlatBufferBuilderPool.AutoHandle autoBuilder = FlatBufferBuilderPool.instance.Fetch();
        FlatBufferBuilder builder = autoBuilder.Value;
        // Network counterpart of SendAim: the aim flag goes to the server as an AIM command.
        Offset<CMD_AIM_Data> cmdMoveOffset = CMD_AIM_Data.CreateCMD_AIM_Data(builder, isAim);
        builder.Finish(cmdMoveOffset.Value);
        var sb = CtiUtility.FetchSharedBuffer(builder.SizedArrayLength);
        builder.SizedByteArray(ref sb.buffer);
        Packet pkt = CtiCommoncmd.BuildPacket(CMDType.AIM, sb, builder.SizedArrayLength);
        sb.Release();
        autoBuilder.Release();
        Send(pkt);
    }

    /// <summary>
    /// 封包
    /// </summary>
    /// <param name="cmdType"></param>
    /// <param name="sb"></param>
    /// <param name="size"></param>
    /// <returns></returns>
	public static Packet BuildPacket(CMDType cmdType, SharedBuffer sb, int size)
    {
        VectorOffset dataVec = new VectorOffset();
        // Runs while the caller still holds its own builder and shared buffer; this method takes
        // and releases its own.
        FlatBufferBuilderPool.AutoHandle autoBuilder = FlatBufferBuilderPool.instance.Fetch();
        FlatBufferBuilder builder = autoBuilder.Value;
        if(sb != null)
        {
            // Only the first size bytes are copied, so a shared buffer larger than the payload
            // adds nothing. Each byte is reinterpreted as signed: 200 becomes -56.
            sbyte[] sbs = new sbyte[size];
            for (int i = 0; i < size; i++)
            {
                sbs[i] = (sbyte)(sb.buffer[i]);
            }
            dataVec = CMDData.CreateCmdDataVector(builder, sbs);
        }
        var offset = CMDData.CreateCMDData(builder, cmdType, dataVec);
        builder.Finish(offset.Value);
        // The outer table gets its own shared buffer, released only after Packet.New has been
        // handed its bytes.
        var sbk = CtiUtility.FetchSharedBuffer(builder.SizedArrayLength);
        builder.SizedByteArray(ref sbk.buffer);

        Packet pkt = Packet.New((ushort)(ChijiProtocol.Fight.CMD), sbk.buffer, 0, builder.SizedArrayLength);
        sbk.Release();
        autoBuilder.Release();
        return pkt;
    }

    /// <summary>
    /// Same wrapping as BuildPacket for the CMD4 family: CMD4Data with the type narrowed to sbyte,
    /// sent under the Fight.CMD4 protocol ID.
    /// </summary>
    public static Packet BuildPacket4(CMD4Type cmdType, SharedBuffer sb, int size)
    {
        VectorOffset dataVec = new VectorOffset();
        FlatBufferBuilderPool.AutoHandle autoBuilder = FlatBufferBuilderPool.instance.Fetch();
        FlatBufferBuilder builder = autoBuilder.Value;
        if (sb != null)
        {
            sbyte[] sbs = new sbyte[size];
            for (int i = 0; i < size; i++)
            {
                sbs[i] = (sbyte)(sb.buffer[i]);
            }
            dataVec = CMD4Data.CreateCmdDataVector(builder, sbs);
        }
        var offset = CMD4Data.CreateCMD4Data(builder, (sbyte)cmdType, dataVec);
        builder.Finish(offset.Value);
        var sbk = CtiUtility.FetchSharedBuffer(builder.SizedArrayLength);
        builder.SizedByteArray(ref sbk.buffer);

        Packet pkt = Packet.New((ushort)(ChijiProtocol.Fight.CMD4), sbk.buffer, 0, builder.SizedArrayLength);
        sbk.Release();
        autoBuilder.Release();
        return pkt;
    }

    //发送魔神复活//
    public void Reborn()
    {
        // Reborn carries no payload; only the REBORN command type is sent.
        Packet pkt = CtiCommoncmd.BuildPacket(CMDType.REBORN, null, 0);
        Send(pkt);
    }

    /// <summary>
    /// 召唤魔神
    /// </summary>
    /// <param name="pos"></param>
    /// <param name="quat"></param>
    public void SummonTitan(Vector3 pos ,Quaternion quat)
    {
        FlatBufferBuilderPool.AutoHandle autoBuilder = FlatBufferBuilderPool.instance.Fetch();
        FlatBufferBuilder builder = autoBuilder.Value;
        // Position and rotation are packed into a 64-bit and a 32-bit integer with CtiUtility's
        // shared compressors before they are written, so the table holds no floats.
        long compressPos = CtiUtility.c_pos_compressor.VectorToI64(pos);
        int compressQuat = CtiUtility.c_quat_compressor.QuaternionToI32(quat);
        Offset<CMD_SUMMON_TITAN_Data> cmdMoveOffset = CMD_SUMMON_TITAN_Data.CreateCMD_SUMMON_TITAN_Data(builder, compressPos, compressQuat);
        builder.Finish(cmdMoveOffset.Value);
        var sb = CtiUtility.FetchSharedBuffer(builder.SizedArrayLength);
        builder.SizedByteArray(ref sb.buffer);
        Packet pkt = CtiCommoncmd.BuildPacket(CMDType.SUMMON_TITAN, sb, builder.SizedArrayLength);
        sb.Release();
        autoBuilder.Release();
        Send(pkt);
    }
}
