/*
 * Turns changes to the host player's backpack, weapons, equipment and weapon attachments into
 * pick-up notices. It keeps local snapshots (item count per rid, rid per equipment slot, rid per
 * weapon slot), seeded by Prepare during Init. Each proxy-model bubble event compares the new
 * state with these snapshots to choose a pick, change or attachment notice. Outgoing pick requests
 * for weapon components are queued in pickCompoList so the matching backpack add can be announced.
 * Every notice is a BattlePickNotifyInfo fetched from SmartReferencePool and handed to AddInfo, or
 * released back to the pool when it is rejected.
 */
using Chiji.cache.proxy_model;
using Chiji;
using Chiji.Game.Data;
using Chiji.Game.Player;
using Chiji.Game.Weapon;
using Chiji.Gameplay.Utilities;
using Chiji.Network;
using System;
using System.Collections.Generic;
public class BattlePickNotifyWidget : NotifyWidget<BattlePickNotifyCell, BattlePickNotifyInfo>
{
  /// <summary>
  /// Last seen backpack count per item rid. ChangeCount diffs new counts against it and overwrites
  /// it.
  /// </summary>
  private Dictionary<int, int> itemCountMap = new Dictionary<int, int>();
  /// <summary>
  /// Rid last seen in each equipment slot, keyed by slot type. ChangeEquip reads the old rid from
  /// here to report a swap.
  /// </summary>
  private Dictionary<int, int> equipMap = new Dictionary<int, int>();
  /// <summary>
  /// Rid last seen in each weapon slot, keyed by slot type. It is used by ChangeWeapon the same way
  /// equipMap is used by ChangeEquip.
  /// </summary>
  private Dictionary<int, int> weaponMap = new Dictionary<int, int>();
  /// <summary>
  /// Rids of weapon components the host has asked to pick. OnItemPicked removes one matching entry
  /// per announced add. Repeated picks of the same rid stack as separate entries.
  /// </summary>
  private List<int> pickCompoList = new List<int>();

  protected override bool Init()
  {
    // Seeding the snapshots first means items already held are not later announced as new picks.
    // For example, a weapon already in a slot makes the next weapon there read as a change from
    // that rid.
    this.Prepare();
    return base.Init();
  }

  protected override void RegisterListener()
  {
    // Client-side pick requests; these only feed pickCompoList and never produce a notice
    // themselves.
    EventManager.instance.RegisterListener<int>(EventID.Send_Pick_Item, new Action<int>(this.OnPickItemSend));
    EventManager.instance.RegisterListener<int, int, int>(EventID.Send_Pick_Parcel_Item, new Action<int, int, int>(this.OnPickParcelItemSend));
    // Several handlers are subscribed under two keys each, so both updates go through one code
    // path. Each handler filters to the host player itself.
    ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[23007].BubbleEventHandler += new ProxyModelUpdateListener.ProxyModelEventHandler(this.OnItemPicked);
    ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[23010].BubbleEventHandler += new ProxyModelUpdateListener.ProxyModelEventHandler(this.OnItemCountChanged);
    ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22011].BubbleEventHandler += new ProxyModelUpdateListener.ProxyModelEventHandler(this.OnEquipChanged);
    ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22013].BubbleEventHandler += new ProxyModelUpdateListener.ProxyModelEventHandler(this.OnEquipChanged);
    ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22015].BubbleEventHandler += new ProxyModelUpdateListener.ProxyModelEventHandler(this.OnWeaponChanged);
    ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22018].BubbleEventHandler += new ProxyModelUpdateListener.ProxyModelEventHandler(this.OnWeaponChanged);
    ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22020].BubbleEventHandler += new ProxyModelUpdateListener.ProxyModelEventHandler(this.OnWeaponSlotChanged);
    ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22022].BubbleEventHandler += new ProxyModelUpdateListener.ProxyModelEventHandler(this.OnWeaponSlotChanged);
    ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22135].BubbleEventHandler += new ProxyModelUpdateListener.ProxyModelEventHandler(this.OnAutoPickTrigger);
  }

  protected override void RemoveListener()
  {
    // Fresh delegates over the same method and target compare equal, so these remove the ones
    // added in RegisterListener.
    EventManager.instance.RemoveListener<int>(EventID.Send_Pick_Item, new Action<int>(this.OnPickItemSend));
    EventManager.instance.RemoveListener<int, int, int>(EventID.Send_Pick_Parcel_Item, new Action<int, int, int>(this.OnPickParcelItemSend));
    ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[23007].BubbleEventHandler -= new ProxyModelUpdateListener.ProxyModelEventHandler(this.OnItemPicked);
    ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[23010].BubbleEventHandler -= new ProxyModelUpdateListener.ProxyModelEventHandler(this.OnItemCountChanged);
    ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22011].BubbleEventHandler -= new ProxyModelUpdateListener.ProxyModelEventHandler(this.OnEquipChanged);
    ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22013].BubbleEventHandler -= new ProxyModelUpdateListener.ProxyModelEventHandler(this.OnEquipChanged);
    ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22015].BubbleEventHandler -= new ProxyModelUpdateListener.ProxyModelEventHandler(this.OnWeaponChanged);
    ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22018].BubbleEventHandler -= new ProxyModelUpdateListener.ProxyModelEventHandler(this.OnWeaponChanged);
    ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22020].BubbleEventHandler -= new ProxyModelUpdateListener.ProxyModelEventHandler(this.OnWeaponSlotChanged);
    ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22022].BubbleEventHandler -= new ProxyModelUpdateListener.ProxyModelEventHandler(this.OnWeaponSlotChanged);
    ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22135].BubbleEventHandler -= new ProxyModelUpdateListener.ProxyModelEventHandler(this.OnAutoPickTrigger);
  }

  /// <summary>
  /// Fills the snapshots from the current loadout without emitting notices; the out values are
  /// discarded. Slots whose rid is 0 or less count as empty and are skipped. If the host is missing
  /// from remotePlayers, only the backpack is seeded.
  /// </summary>
  private void Prepare()
  {
    RemoteFightPlayerPM player;
    if (ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.TryGetValue(CtiPlayerManager.instance.HostPlayerID, out player))
    {
      using (Dictionary<int, WeaponPM>.Enumerator enumerator = player.weaponSlot.GetEnumerator())
      {
        while (enumerator.MoveNext())
        {
          WeaponPM weaponPm = enumerator.Current.Value;
          if (weaponPm.rid > 0)
          {
            int srcRid;
            this.ChangeWeapon(weaponPm.slotType, weaponPm.rid, out srcRid);
          }
        }
      }
      using (Dictionary<int, EquipmentPM>.Enumerator enumerator = player.equipmentSlot.GetEnumerator())
      {
        while (enumerator.MoveNext())
        {
          EquipmentPM equipmentPm = enumerator.Current.Value;
          if (equipmentPm.rid > 0)
          {
            int srcRid;
            this.ChangeEquip(equipmentPm.slotType, equipmentPm.rid, out srcRid);
          }
        }
      }
    }
    // The backpack comes from FightPlayerPM rather than the remote player entry, so it is seeded
    // even when the host lookup above fails.
    using (Dictionary<int, ItemPM>.Enumerator enumerator = ProxyModelManager.instance.chijiProxyModelHandler().FightPlayerPM().backpack.items.GetEnumerator())
    {
      while (enumerator.MoveNext())
      {
        ItemPM itemPm = enumerator.Current.Value;
        int deltaCount;
        this.ChangeCount(itemPm.rid, itemPm.count, out deltaCount);
      }
    }
  }

  /// <summary>
  /// Only supply items auto-picked by the host are shown. AdaptPickAuto decides whether the change
  /// is worth a notice; a rejected info goes straight back to the pool.
  /// </summary>
  private void OnAutoPickTrigger(ProxyModelUpdateEvent e)
  {
    Io.Dranonix.ChijiProtocol.Pb.SceneItemAutoPickDTO updateObj = (Io.Dranonix.ChijiProtocol.Pb.SceneItemAutoPickDTO) e.updateObj;
    if (updateObj == null || updateObj.PlayerUId != CtiPlayerManager.instance.HostPlayerID)
      return;
    int toitemId = updateObj.ItemRId;
    ItemDataManager.ItemDataCtx gameData = ItemDataManager.instance.GetItem(toitemId);
    if (gameData == null || gameData.meType != ItemDataManager.E_TYPE.E_SUPPLY)
      return;
    BattlePickNotifyInfo info = SmartReferencePool.instance.Fetch<BattlePickNotifyInfo>(32, 4);
    if (info.AdaptPickAuto(toitemId, updateObj.ValueTo))
      this.AddInfo(info);
    else
      PoolHandleExtension.Release(info);
  }

  /// <summary>
  /// curs[0] is the backpack key. A notice appears only when the count rose or the rid is new. For
  /// example, a snapshot of 5 and a new count of 8 gives delta 3 and a notice, while a new count of
  /// 2 gives delta -3, updates the snapshot silently and shows nothing.
  /// </summary>
  private void OnItemCountChanged(ProxyModelUpdateEvent bubbleevent)
  {
    ItemPM itemPm;
    int deltaCount;
    if (!ProxyModelManager.instance.chijiProxyModelHandler().FightPlayerPM().backpack.items.TryGetValue(bubbleevent.curs[0], out itemPm) || !this.ChangeCount(itemPm.rid, itemPm.count, out deltaCount))
      return;
    BattlePickNotifyInfo info = SmartReferencePool.instance.Fetch<BattlePickNotifyInfo>(32, 4);
    info.AdaptPick(itemPm.rid, deltaCount);
    this.AddInfo(info);
  }

  /// <summary>
  /// Resolves the scene entity to its rid. Only weapon components are queued, because OnItemPicked
  /// suppresses component adds that have no queued request.
  /// </summary>
  private void OnPickItemSend(int uid)
  {
    ItemEntity itemEntity = ItemDataManager.instance.GetItemEntity(uid);
    if (itemEntity == null)
      return;
    ItemDataManager.ItemDataCtx gameData = ItemDataManager.instance.GetItem(itemEntity.miRid);
    if (gameData == null || gameData.meType != ItemDataManager.E_TYPE.E_WEAPON_COMPONENT)
      return;
    this.pickCompoList.Add(itemEntity.miRid);
  }

  /// <summary>
  /// Parcel picks already carry the rid, so no entity lookup is needed.
  /// </summary>
  private void OnPickParcelItemSend(int parcelUid, int uid, int rid)
  {
    ItemDataManager.ItemDataCtx gameData = ItemDataManager.instance.GetItem(rid);
    if (gameData == null || gameData.meType != ItemDataManager.E_TYPE.E_WEAPON_COMPONENT)
      return;
    this.pickCompoList.Add(rid);
  }

  /// <summary>
  /// curs holds the player id, the weapon slot key and the attachment slot key in that order. No
  /// snapshot is kept here, so every host update whose three lookups succeed shows an attachment
  /// notice with the weapon rid and the attachment rid.
  /// </summary>
  private void OnWeaponSlotChanged(ProxyModelUpdateEvent bubbleevent)
  {
    RemoteFightPlayerPM player;
    WeaponPM weaponPm;
    WeaponAccessoriesPM weaponAccessoriesPm;
    if (bubbleevent.curs[0] != CtiPlayerManager.instance.HostPlayerID || !ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.TryGetValue(CtiPlayerManager.instance.HostPlayerID, out player) || (!player.weaponSlot.TryGetValue(bubbleevent.curs[1], out weaponPm) || !weaponPm.slots.TryGetValue(bubbleevent.curs[2], out weaponAccessoriesPm)))
      return;
    BattlePickNotifyInfo info = SmartReferencePool.instance.Fetch<BattlePickNotifyInfo>(32, 4);
    info.AdaptCompo(weaponPm.rid, weaponAccessoriesPm.rid);
    this.AddInfo(info);
  }

  /// <summary>
  /// A weapon with a rid above 0 in the slot yields a change notice (old rid to new rid) when the
  /// slot was already tracked. Otherwise it yields a pick notice of count 1.
  /// </summary>
  private void OnWeaponChanged(ProxyModelUpdateEvent bubbleevent)
  {
    RemoteFightPlayerPM player;
    if (bubbleevent.curs[0] != CtiPlayerManager.instance.HostPlayerID || !ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.TryGetValue(CtiPlayerManager.instance.HostPlayerID, out player))
      return;
    bool flag = false;
    WeaponPM weaponPm;
    if (player.weaponSlot.TryGetValue(bubbleevent.curs[1], out weaponPm))
    {
      if (weaponPm.rid > 0)
      {
        int srcRid;
        BattlePickNotifyInfo info = SmartReferencePool.instance.Fetch<BattlePickNotifyInfo>(32, 4);
        if (this.ChangeWeapon(weaponPm.slotType, weaponPm.rid, out srcRid))
          info.AdaptChange(srcRid, weaponPm.rid);
        else
          info.AdaptPick(weaponPm.rid, 1);
        this.AddInfo(info);
      }
      else
        flag = true;
    }
    else
      flag = true;
    // Reached only when the slot is missing or empty. Dropping it from weaponMap makes the next
    // weapon put there read as a fresh pick rather than a change.
    if (!flag)
      return;
    this.RemoveWeapon(bubbleevent.curs[1]);
  }

  /// <summary>
  /// Same flow as OnWeaponChanged, applied to equipment slots and equipMap.
  /// </summary>
  private void OnEquipChanged(ProxyModelUpdateEvent bubbleevent)
  {
    RemoteFightPlayerPM player;
    if (bubbleevent.curs[0] != CtiPlayerManager.instance.HostPlayerID || !ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.TryGetValue(CtiPlayerManager.instance.HostPlayerID, out player))
      return;
    bool flag = false;
    EquipmentPM equipmentPm;
    if (player.equipmentSlot.TryGetValue(bubbleevent.curs[1], out equipmentPm))
    {
      if (equipmentPm.rid > 0)
      {
        int srcRid;
        BattlePickNotifyInfo info = SmartReferencePool.instance.Fetch<BattlePickNotifyInfo>(32, 4);
        if (this.ChangeEquip(equipmentPm.slotType, equipmentPm.rid, out srcRid))
          info.AdaptChange(srcRid, equipmentPm.rid);
        else
          info.AdaptPick(equipmentPm.rid, 1);
        this.AddInfo(info);
      }
      else
        flag = true;
    }
    else
      flag = true;
    if (!flag)
      return;
    // An emptied or missing slot is forgotten, so the next item in it is announced as a pick.
    this.RemoveEquip(bubbleevent.curs[1]);
  }

  /// <summary>
  /// On Add or Update, non-component items are always announced with their full count. A weapon
  /// component is announced only when a queued pick request for its rid exists, and that request is
  /// consumed.
  /// </summary>
  private void OnItemPicked(ProxyModelUpdateEvent bubbleevent)
  {
    int deltaCount = 0;
    if (bubbleevent.updateWay == Io.Dranonix.CommonProtocol.Pb.PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Add || bubbleevent.updateWay == Io.Dranonix.CommonProtocol.Pb.PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Update)
    {
      ItemPM itemPm;
      if (!ProxyModelManager.instance.chijiProxyModelHandler().FightPlayerPM().backpack.items.TryGetValue(bubbleevent.curs[0], out itemPm))
        return;
      ItemDataManager.ItemDataCtx gameData = ItemDataManager.instance.GetItem(itemPm.rid);
      if (gameData == null)
        return;
      bool flag = gameData.meType != ItemDataManager.E_TYPE.E_WEAPON_COMPONENT;
      if (this.pickCompoList.Contains(itemPm.rid))
      {
        this.pickCompoList.Remove(itemPm.rid);
        flag = true;
      }
      if (!flag)
        return;
      BattlePickNotifyInfo info = SmartReferencePool.instance.Fetch<BattlePickNotifyInfo>(32, 4);
      info.AdaptPick(itemPm.rid, itemPm.count);
      this.AddInfo(info);
      // The snapshot is updated after the notice so a later count event carrying the same count
      // gives delta 0 and no second notice. Its return value is ignored because the notice is
      // already queued.
      this.ChangeCount(itemPm.rid, itemPm.count, out deltaCount);
    }
    else
    {
      if (bubbleevent.updateWay != Io.Dranonix.CommonProtocol.Pb.PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Remove)
        return;
      // On Remove the snapshot drops to 0. If the item comes back, ChangeCount then sees an
      // increase; for example, re-adding 2 gives delta 2.
      this.ChangeCount(bubbleevent.curs[0], 0, out deltaCount);
    }
  }

  /// <summary>
  /// Always stores changeCount and sets deltaCount to changeCount minus the old value, or to
  /// changeCount itself for an unseen rid. It returns true only for an unseen rid or a strict
  /// increase; for example, 3 then 3 gives false with delta 0.
  /// </summary>
  private bool ChangeCount(int rid, int changeCount, out int deltaCount)
  {
    bool flag = false;
    if (this.itemCountMap.ContainsKey(rid))
    {
      if (this.itemCountMap[rid] < changeCount)
        flag = true;
      deltaCount = changeCount - this.itemCountMap[rid];
      this.itemCountMap[rid] = changeCount;
    }
    else
    {
      deltaCount = changeCount;
      this.itemCountMap.Add(rid, changeCount);
      flag = true;
    }
    return flag;
  }

  /// <summary>
  /// Always stores tarRid for the slot. It returns true with the previous rid when the slot was
  /// already tracked. Otherwise it returns false with srcRid 0.
  /// </summary>
  private bool ChangeEquip(int slot, int tarRid, out int srcRid)
  {
    srcRid = 0;
    bool flag = false;
    if (this.equipMap.ContainsKey(slot))
    {
      srcRid = this.equipMap[slot];
      this.equipMap[slot] = tarRid;
      flag = true;
    }
    else
      this.equipMap.Add(slot, tarRid);
    return flag;
  }

  /// <summary>
  /// Dictionary.Remove on an absent slot does nothing, so repeated empty updates are harmless.
  /// </summary>
  private void RemoveEquip(int slot)
  {
    this.equipMap.Remove(slot);
  }

  /// <summary>
  /// Works like ChangeEquip, but on weaponMap.
  /// </summary>
  private bool ChangeWeapon(int slot, int tarRid, out int srcRid)
  {
    srcRid = 0;
    bool flag = false;
    if (this.weaponMap.ContainsKey(slot))
    {
      srcRid = this.weaponMap[slot];
      this.weaponMap[slot] = tarRid;
      flag = true;
    }
    else
      this.weaponMap.Add(slot, tarRid);
    return flag;
  }

  private void RemoveWeapon(int slot)
  {
    this.weaponMap.Remove(slot);
  }
}
