/*
 * Automatically picks up nearby ground items and parcel contents for the host player each frame.
 * It takes equipment that beats what is worn, and takes supplies only in titan mode. Update walks
 * the items gathered by the sibling CtiColliderCollector and skips any whose rid is cooling down
 * in itemTimerMap or whose pick key is cooling down in pickUidTimerMap. It hands the rest to
 * TryPick, which routes by item type to AutoPickEquip or AutoPickSupply. Those send the pick
 * command, and the timers they arm stop the same item being requested again every frame. Awake
 * fetches pooled timer maps and subscribes to events, and OnDestroy releases and unsubscribes
 * them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Chiji;
using Chiji.Cache;
using Chiji.Util;
using Chiji.Network;
using Chiji.Game.Data;
using Chiji.Game.Weapon;
using Chiji.Game.Player;
using Chiji.Gameplay.Utilities;

public class AutoPick : MonoBehaviour
{
    private static readonly List<int> uselessWeaponList = new List<int>() { 13005, 13010 };
    /// <summary>
    /// Per-rid exclusions, with one list picked by whether the host currently has a titan; TryPick
    /// refuses any rid in the chosen list before looking at its type.
    /// </summary>
    private List<int>[] pickExceptLists = new List<int>[]
    {
        new List<int>() {
            15008,
        },
        new List<int>() {
            
        },
    };
    private const int MaxTitanEnergyWrongId = 100010;
    private const bool DoorLimitAutoRemove = true;
    private const float DoorLimitTime = 10f;
    /// <summary>
    /// Cooldown per static rid, so after one item of a rid is taken or spawned, others with that
    /// rid are skipped for 30 seconds.
    /// </summary>
    private const float ItemLimitTime = 30f;
    /// <summary>
    /// Short cooldown keyed by parcel uid plus item uid, so a pick request is not resent while the
    /// server answers.
    /// </summary>
    private const float PickLimitTime = 1f;
    private CtiColliderCollector colliderCollector;
    private TimerMap doorTimerMap;
    private TimerMap itemTimerMap;
    private TimerMap pickUidTimerMap;
    private int curCheckTime;
    private int maxTitanEnergy;

    void Awake()
    {
        // Read once here; AutoPickSupply compares the host's titanEnergy against it.
        this.maxTitanEnergy = StaticDataManager.instance.GetTitanFightConfig().TitanEnergy;
        this.colliderCollector = GetComponent<CtiColliderCollector>();
        this.doorTimerMap = SmartReferencePool.instance.Fetch<TimerMap>(32, 4);
        this.itemTimerMap = SmartReferencePool.instance.Fetch<TimerMap>(32, 4);
        this.pickUidTimerMap = SmartReferencePool.instance.Fetch<TimerMap>(32, 4);
        this.itemTimerMap.AutoRemove = true;
        this.doorTimerMap.AutoRemove = true;
        this.pickUidTimerMap.AutoRemove = true;
        EventManager.instance.RegisterListener<int, int>(EventID.Send_Toggle_Door, OnSendToggleDoor);
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22055].BubbleEventHandler += new ProxyModelUpdateListener.ProxyModelEventHandler(OnItemSpawmed);
    }
    
    void OnDestroy()
    {
        this.doorTimerMap.Release();
        this.itemTimerMap.Release();
        this.pickUidTimerMap.Release();
        EventManager.instance.RemoveListener<int, int>(EventID.Send_Toggle_Door, OnSendToggleDoor);
        // Removing a newly built delegate works because C# delegates compare equal by target and
        // method, so the handler added in Awake is detached.
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22055].BubbleEventHandler -= new ProxyModelUpdateListener.ProxyModelEventHandler(OnItemSpawmed);
        
    }
    
    private void OnItemSpawmed(ProxyModelUpdateEvent bubbleevent)
    {
        // Only UPDATE events are handled. The spawned item's rid goes on cooldown so Update leaves
        // it alone for a while, except supplies flagged mbAutoUse, which return early and stay
        // pickable.
        if (bubbleevent.updateWay == UPDATE_WAY.UPDATE) // 外理宝箱内的物品, 不用处理
        {
            Chiji.cache.proxy_model.SpawnItemPM itemPM;
            if (ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().spawnItems.TryGetValue(bubbleevent.curs[0], out itemPM))
            {
                ItemDataManager.ItemDataCtx ctx = ItemDataManager.instance.GetItem(itemPM.rid);
                if (ctx != null)
                {
                    // supply needs mAutoUse is false
                    if (ctx.meType == ItemDataManager.E_TYPE.E_SUPPLY && (ctx.mData as CtiSupplyData).mbAutoUse)
                        return;

                    this.itemTimerMap.Start(itemPM.rid, ItemLimitTime);
                }
            }
        }
    }

    private void OnSendToggleDoor(int id, int state)
    {
        // Each door id gets its own cooldown of DoorLimitTime seconds whenever a toggle is sent.
        this.doorTimerMap.Start(id, DoorLimitTime);
    } 

    void Update() 
    {
        // Nothing is picked or timed while there is no valid host player, so cooldowns pause too.
        if (!CtiUtility.IsHostPlayerValid())
            return;

        this.pickUidTimerMap.Update(Time.deltaTime);
        this.itemTimerMap.Update(Time.deltaTime);

        for (int i = 0; i < this.colliderCollector.itemList.Count; ++i)
        {
            bool pick = false;
            ItemSpawnWrapper item = this.colliderCollector.itemList[i];     // 前台点的唯一ID
            int rid = item.GetEntity().miRid;      // rid和动画播放无关, 和itemdata.xml等静态表有关

            int pickUid = item.uid;                // 拾取的物品服务器uid
            ItemDataManager.ItemDataCtx itemCtx = ItemDataManager.instance.GetItem(rid);
            
            // For a parcel, its contents are looked up by the parcel uid and tried one by one
            // until a pick succeeds; each content item is checked against its own rid cooldown.
            if (itemCtx.meType == ItemDataManager.E_TYPE.E_PACKAGE)
            {
                Chiji.cache.proxy_model.SpawnParcelPM parcel;
                if (ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().spawnParcels.TryGetValue(item.uid, out parcel))
                {
                    foreach (var v in parcel.items)
                    {
                        if (!this.itemTimerMap.IsActive(v.Value.rid))
                        {
                            // The key is parcel uid plus content uid, the same sum TryPick stores,
                            // so parcel 500 holding item 7 is tested as 507.
                            if (!this.pickUidTimerMap.IsActive(item.uid + v.Value.uid))
                            {
                                if (TryPick(v.Value.uid, v.Value.rid, item.uid))
                                {
                                    pick = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            else if (!this.itemTimerMap.IsActive(rid))
            {
                // Loose items use a parcel uid of 0, so their pick key is just the item uid.
                if (!this.pickUidTimerMap.IsActive(pickUid))
                {
                    if (TryPick(pickUid, rid, 0))
                    {
                        pick = true;
                        break;
                    }
                }
            }
        }
    }

    private bool TryPick(int uid, int rid, int parcelUid)
    {
        // A non-null host titan selects the second form of exclusion lookup through
        // CommonExtension.ToInt.
        bool wolongOrTitan = CtiUtility.GetHostTitan() != null;
        if (this.pickExceptLists[CommonExtension.ToInt(wolongOrTitan)].Contains(rid))
            return false;

        bool success = false;
        ItemDataManager.ItemDataCtx itemCtx = ItemDataManager.instance.GetItem(rid);
        if (itemCtx != null)
        {
            switch (itemCtx.meType)
            {
                case ItemDataManager.E_TYPE.E_EQUIPMENT:
                    success = AutoPickEquip(uid, itemCtx, parcelUid);
                    break;
                case ItemDataManager.E_TYPE.E_SUPPLY:
                    success = AutoPickSupply(uid, itemCtx, parcelUid);
                    break;
            }
        }

        if (success)
        {
            // Stored as parcelUid + uid to mirror Update: a loose item 7 gives key 7, and item 7
            // in parcel 500 gives 507.
            this.pickUidTimerMap.Start(parcelUid + uid, PickLimitTime);
        }

        return false;
    }

    private bool AutoPickEquip(int itemUid, ItemDataManager.ItemDataCtx itemCtx, int parcelUid)
    {
        Chiji.cache.proxy_model.RemoteFightPlayerPM player;
        if (ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.TryGetValue(CtiPlayerManager.instance.HostPlayerID, out player))
        {
            Chiji.cache.proxy_model.EquipmentPM remoteEquipment;
            var myEquip = itemCtx.mData as CtiEquipmentDataBase;
            if (myEquip == null)
                return false;

            bool pick = false;
            // The slot is matched by the new item's equipment type. An empty slot, or one holding
            // rid 0 or less, falls to the else branch and is picked. A worn piece is replaced only
            // by a strictly higher level, so worn level 2 against ground level 3 picks, and equal
            // levels do not.
            if (player.equipmentSlot.TryGetValue((int)myEquip.meEquipmentType, out remoteEquipment) && remoteEquipment.rid > 0)
            {
                ItemDataManager.ItemDataCtx remoteItemCtx = ItemDataManager.instance.GetItem(remoteEquipment.rid);
                if (remoteItemCtx == null)
                    return false;

                CtiEquipmentDataBase remoteEquip = remoteItemCtx.mData as CtiEquipmentDataBase;
                if (remoteEquip == null)
                    return false;

                if (remoteEquip.miLv < myEquip.miLv)
                    pick = true;
            }
            else // cannot find remote equipment
            {
                pick = true;
            }

            if (pick)
            {
                // The rid goes on cooldown before the command is sent, so other copies of this rid
                // are skipped for ItemLimitTime.
                this.itemTimerMap.Start(itemCtx.mRId, ItemLimitTime);
                // A positive parcelUid means the item sits in a parcel and is requested with
                // parcel uid, item uid and rid; otherwise the loose item is picked by its uid
                // alone.
                if (parcelUid > 0)
                    CtiCommoncmd.instance.PickUpParcel(parcelUid, itemUid, itemCtx.mRId, 0, int.MaxValue);
                else
                    CtiCommoncmd.instance.PickUpItem(itemUid);

                return true;
            }
        }

        return false;
    }

    private bool AutoPickSupply(int itemUid, ItemDataManager.ItemDataCtx itemCtx, int parcelUid)
    {
        // Outside titan mode no supply is picked.
        if (CtiUtility.IsTitanMode())
        {            
            Chiji.cache.proxy_model.RemoteFightPlayerPM player;
            if (ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.TryGetValue(CtiPlayerManager.instance.HostPlayerID, out player))
            {
                // Rid 15007 is refused once the host's titanEnergy reaches the configured maximum,
                // and the wrong-text id is broadcast instead; if the host player entry is missing,
                // this check is skipped and the pick goes ahead.
                if (itemCtx.mRId == 15007 && player.titanEnergy >= maxTitanEnergy)
                {
                    EventManager.instance.BroadCast(EventID.BattleWrongTextNotify, MaxTitanEnergyWrongId);
                    return false;
                }
            }

            if (parcelUid > 0)
                CtiCommoncmd.instance.PickUpParcel(parcelUid, itemUid, itemCtx.mRId, 0, int.MaxValue);
            else
                CtiCommoncmd.instance.PickUpItem(itemUid);
            
            return true;
        }

        return false;
    }

}
