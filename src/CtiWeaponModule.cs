/*
 * Keeps one player's local weapon slots in step with the server-side fight proxy model.
 * Proxy-model update events and game events feed into UpdateWeapon, which mounts, swaps or drops
 * the entity for one slot and then reconciles the current weapon through WeaponSwitchCheck. The
 * local current index is published through curWeaponSlot, whose change handler drives the
 * animator. For the host player only, the module sends switch and equip commands to the server,
 * and it may auto-equip backpack accessories. RegisterListener runs at initialization and
 * RemoveListener at release, and both touch the same set of handlers.
 */
using System.Collections.Generic;
using Chiji.cache.proxy_model;
using Chiji.Game.Data;
using Chiji.Game.Entity;
using Chiji.Game.Player;
using Chiji.Game.Weapon;
using Chiji.Gameplay.Utilities;
using Chiji.Network;
using Chiji.Util;
using io.dranonix.chiji_protocol;
using ItemDataManager = Chiji.Game.Data.ItemDataManager;

public class CtiWeaponModule : CtiAbstractWeaponSystem
{
    /// <summary>
    /// Component types already requested in the current AutoEquipComponent pass. The list is
    /// cleared at the start of each call.
    /// </summary>
    private List<int> autoEquipCompoList = new List<int>();
    /// <summary>
    /// Setting Value is how the module publishes a new current slot. RegisterListener subscribes
    /// OnWeaponIndexChanged to it.
    /// </summary>
    ListenedValue<int> curWeaponSlot = new ListenedValue<int>(0);

    public CtiWeaponModule(IEntity owner) : base(owner)
    {
    }

    /// <summary>
    /// The owner's uid. Handlers compare it with the player id in each event's curs[0], and with
    /// the host id to limit host-only behaviour.
    /// </summary>
    public int playerId
    {
        get { return this.ownerUid; }
    }

    /// <summary>
    /// Listeners are registered before any slot is filled. A fake grenade launcher is picked up by
    /// the owner and mounted in slot 4, the slot the grenade checks elsewhere read.
    /// </summary>
    protected override void OnInitialize()
    {
        RegisterListener();
        var GrenadeLauncher = new CtiFakeGrenadeLauncher();
        GrenadeLauncher.PickUp(master as CtiAbstractPlayer);
        MountWeapon(4, GrenadeLauncher);
    }

    /// <summary>
    /// Reconciles the local current weapon with the server's activeWeaponSlot. A local index that
    /// differs from the server's, or that is 0 or 3, makes the server slot the target. Slots 0 and
    /// 3 count as having no weapon, and so does a failed local switch or a weapon whose rid is in
    /// uselessWeaponList. If the local index already matches, the weapon in it is checked the same
    /// way. With no usable weapon and only for the host, the code asks the server to switch.
    /// </summary>
    void WeaponSwitchCheck()
    {
        RemoteFightPlayerPM mPlayerPM = null;
        if (ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.TryGetValue(playerId, out mPlayerPM))
        {
            bool bSwitch = false;
            int activeSlot = mPlayerPM.activeWeaponSlot;
            CtiBaseCombatWeapon baseWeapon = null;
            var isNullWeapon = false;
            // Example: local index 2 with server slot 2 takes the else branch and only checks the
            // weapon in slot 2; local index 2 with server slot 1 tries ChangeWeapon(1).
            if (m_currentWeaponIndex != activeSlot || m_currentWeaponIndex == 0 || m_currentWeaponIndex == 3)
            {
                if (activeSlot == 0 || activeSlot == 3)
                {
                    isNullWeapon = true;
                }
                else
                {
                    if (ChangeWeapon(activeSlot))
                    {
                        GetWeapon(activeSlot, out baseWeapon);
                        if (uselessWeaponList.Contains(baseWeapon.Rid))
                        {
                            isNullWeapon = true;
                        }
                    }
                    else
                    {
                        isNullWeapon = true;
                    }
                }
            }
            else
            {
                if (GetWeapon(m_currentWeaponIndex, out baseWeapon))
                {
                    if (uselessWeaponList.Contains(baseWeapon.Rid))
                    {
                        isNullWeapon = true;
                    }
                }
                else
                {
                    isNullWeapon = true;
                }
            }

            if (isNullWeapon)
            {
                if (playerId == CtiPlayerManager.instance.HostPlayerID)
                {
                    // Collects the slots holding weapons from uselessWeaponList, so the first
                    // attempt skips them.
                    List<int> empSlots = new List<int>();
                    for (var i = 0; i < WeaponSlotCount; ++i)
                    {
                        if (GetWeapon(i, out baseWeapon))
                        {
                            if (uselessWeaponList.Contains(baseWeapon.Rid))
                            {
                                empSlots.Add(i);
                            }
                        }
                    }
                    // Fallback order: a weapon outside the useless slots, then any weapon at all,
                    // and finally a local switch to the server slot published through
                    // curWeaponSlot.
                    if (!ChangeAnEnabledWeapon(empSlots))
                    {
                        if (!ChangeAnEnabledWeapon())
                        {
                            if (ChangeWeapon(activeSlot))
                            {
                                curWeaponSlot.Value = m_currentWeaponIndex;
                            }
                        }
                    }
                }
            }
            else
            {
                curWeaponSlot.Value = m_currentWeaponIndex;
            }

            CtiBaseCombatWeapon grenadeWeapon;
            if (GetWeapon(4, out grenadeWeapon) && grenadeWeapon.GetClip1() > 0)
            {
                // In battle, weapon slot will be reset duplicately, so filling grenade anim value manually.
                EventManager.instance.BroadCast(EventID.BattleWeapon_OnGrenadeChanged);
            }
        }
    }

    /// <summary>
    /// Registered for Weapon_Init. InitWeapons suppresses the per-slot switch check, so it runs
    /// once here after every slot is rebuilt.
    /// </summary>
    void ResetAndInitWeapons()
    {
        InitWeapons();
        WeaponSwitchCheck();
    }

    /// <summary>
    /// Each proxy event handler subscription here has a matching unsubscription in RemoveListener;
    /// any handler added here must be removed there as well. The accessory and slot handlers are
    /// each bound to more than one proxy event id.
    /// </summary>
    void RegisterListener()
    {
        curWeaponSlot.OnValueChanged += OnWeaponIndexChanged;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22014].BubbleEventHandler +=
            OnActiveWeaponUpdate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22015].BubbleEventHandler +=
            OnWeaponSlotUpdate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22018].BubbleEventHandler +=
            OnWeaponSlotUpdate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22022].BubbleEventHandler +=
            OnEquipWeaponAccessory;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22020].BubbleEventHandler +=
            OnEquipWeaponAccessory;

        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22019].BubbleEventHandler +=
            OnWeaponSlotUpdate;
        EventManager.instance.RegisterListener(EventID.Battle_Start, OnBattleStart);
        EventManager.instance.RegisterListener(EventID.Weapon_Init, ResetAndInitWeapons);
        EventManager.instance.RegisterListener(EventID.Battle_PreUnload, OnBattleWeaponPrecache);
    }

    void RemoveListener()
    {
        curWeaponSlot.OnValueChanged -= OnWeaponIndexChanged;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22014].BubbleEventHandler -=
            OnActiveWeaponUpdate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22015].BubbleEventHandler -=
            OnWeaponSlotUpdate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22018].BubbleEventHandler -=
            OnWeaponSlotUpdate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22022].BubbleEventHandler -=
            OnEquipWeaponAccessory;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22020].BubbleEventHandler -=
            OnEquipWeaponAccessory;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22019].BubbleEventHandler -=
            OnWeaponSlotUpdate;
        EventManager.instance.RemoveListener(EventID.Battle_Start, OnBattleStart);
        EventManager.instance.RemoveListener(EventID.Weapon_Init, ResetAndInitWeapons);
        EventManager.instance.RemoveListener(EventID.Battle_PreUnload, OnBattleWeaponPrecache);
    }

    /// <summary>
    /// In Titan mode a switch to slot 1 is requested from the server. In the newbie guide the slots
    /// are rebuilt and slot 1 is switched locally, and the server's active slot is then applied
    /// only if that switch succeeds.
    /// </summary>
    void OnBattleStart()
    {
        if (CtiUtility.IsTitanMode())
        {
            CtiCommoncmd.instance.ChangeWeapon(1);
        }
        else if (CtiUtility.IsNewbieGuid())
        {
            InitWeapons();
            if (ChangeWeapon(1))
            {
                UpdateWeaponIndex();
            }
        }
    }

    /// <summary>
    /// Bound to Battle_PreUnload. The slots are rebuilt from the proxy model before the server's
    /// active slot is applied.
    /// </summary>
    void OnBattleWeaponPrecache()
    {
        InitWeapons();
        UpdateWeaponIndex();
    }

    /// <summary>
    /// Skips slots 0 and 3 and passes bInit so that UpdateWeapon does not run WeaponSwitchCheck for
    /// each slot.
    /// </summary>
    public void InitWeapons()
    {
        for (var i = 0; i < WeaponSlotCount; ++i)
        {
            if (i == 0 || i == 3)
            {
                continue;
            }
            UpdateWeapon((WeaponSlotType) i, true);
        }
    }

    /// <summary>
    /// Feeds the animator the outgoing and incoming weapon animation values and speeds. An empty
    /// slot gives animation value 0 and speed 1. The swap is triggered only after all four values
    /// are set, and nothing happens while the owner has no entityHandler.
    /// </summary>
    void OnWeaponIndexChanged(int pre, int cur)
    {
        if (master.entityHandler != null)
        {
            CtiBaseCombatWeapon w1 = null, w2 = null;
            GetWeapon(pre, out w1);
            GetWeapon(cur, out w2);
            master.entityHandler.AnimatorHandler.CurWeaponSlotValue = w1 != null ? GetWeaponAnimValue(w1.GetWeaponType()) : 0;
            master.entityHandler.AnimatorHandler.NextWeaponSlotValue = w2 != null ? GetWeaponAnimValue(w2.GetWeaponType()) : 0;
            master.entityHandler.AnimatorHandler.UnEquipSpeed = w1 != null ? w1.GetUnEquipSpeed() : 1;
            master.entityHandler.AnimatorHandler.EquipSpeed = w2 != null ? w2.GetUnEquipSpeed() : 1;
            master.entityHandler.AnimatorHandler.ChangeWeapon();

            EventManager.instance.BroadCast(EventID.Actor_CurWeapon_Changed, playerId);
        }
    }

    /// <summary>
    /// Maps weapon type to an animator slot value. For example, types 11 to 13 give 1, types 14 and
    /// 15 give 2, type 16 gives 6, and any other type gives 0.
    /// </summary>
    public static int GetWeaponAnimValue(int weaponType)
    {
        switch (weaponType)
        {
            case 11:
            case 12:
            case 13:
                return 1;
            case 14:
            case 15:
                return 2;
            case 16:
                return 6;
            default:
                return 0;
        }
    }

    /// <summary>
    /// curs[0] carries the player id, so updates for other players are ignored.
    /// </summary>
    void OnActiveWeaponUpdate(ProxyModelUpdateEvent bubbleevent)
    {
        if ((int)bubbleevent.curs[0] != playerId)
        {
            return;
        }
        UpdateWeaponIndex();
    }

    /// <summary>
    /// curs[1] carries the changed weapon slot. After the slot is rebuilt, the host also tries to
    /// auto-equip backpack accessories on a hot weapon in that slot.
    /// </summary>
    void OnWeaponSlotUpdate(ProxyModelUpdateEvent bubbleevent)
    {
        if ((int) bubbleevent.curs[0] != playerId)
        {
            return;
        }

        WeaponSlotType slotType = (WeaponSlotType) bubbleevent.curs[1];
        UpdateWeapon(slotType);

        if (playerId == CtiPlayerManager.instance.HostPlayerID)
        {
            CtiBaseCombatWeapon weapon = null;
            if (GetWeapon((int) slotType, out weapon) &&
                weapon is CtiBaseHotWeapon)
            {
                AutoEquipComponent(playerId, (int) slotType, weapon as CtiBaseHotWeapon);
            }
        }
    }

    /// <summary>
    /// Walks the backpack and requests, at most once per component type, an equip of a weapon
    /// component for each type this weapon accepts whose slot on the entity is empty. For example,
    /// with two compatible scopes in the backpack and no scope on the weapon, only the first scope
    /// is requested.
    /// </summary>
    void AutoEquipComponent(int playerId, int weaponSlot, CtiBaseHotWeapon weaponEntity)
    {
        autoEquipCompoList.Clear();
        if (weaponEntity == null)
        {
            return;
        }
        RemoteFightPlayerPM mPlayerPM;
        if (!ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.TryGetValue(playerId, out mPlayerPM))
        {
            return;
        }
        WeaponPM weapon;
        if (!mPlayerPM.weaponSlot.TryGetValue(weaponSlot, out weapon) ||
            weapon.rid <= 0)
        {
            return;
        }
        var weaponItem = ItemDataManager.instance.GetItem(weapon.rid);
        if (weaponItem == null)
        {
            return;
        }
        var weaponData = weaponItem.mData as CtiWeaponData;
        if (weaponData == null)
        {
            return;
        }

        foreach (var kvp in ProxyModelManager.instance.chijiProxyModelHandler().FightPlayerPM().backpack.items)
        {
            int gid = kvp.Value.rid;

            var itemData = ItemDataManager.instance.GetItem(gid);
            if (itemData != null &&
                itemData.meType == ItemDataManager.E_TYPE.E_WEAPON_COMPONENT)
            {
                CtiWeaponComponentData compData = itemData.mData as CtiWeaponComponentData;
                if (compData != null)
                {
                    if (autoEquipCompoList.Contains((int) compData.meType))
                    {
                        continue;
                    }

                    // A component is skipped unless the weapon data lists its type and that exact
                    // data entry among the allowed components.
                    if (!weaponEntity.WeaponData.mWeaponComponentData.ContainsKey((int) compData.meType) ||
                        !weaponEntity.WeaponData.mWeaponComponentData[(int) compData.meType].Contains(compData))
                    {
                        continue;
                    }
                    
                    CtiWeaponComponentBase oldComp;
                    if (!weaponEntity.mWeaponComponent.TryGetValue((int) compData.meType, out oldComp) ||
                        oldComp == null)
                    {
                        CtiCommoncmd.instance.EquipWeaponComponent(gid, 0, 0, 0, weaponSlot, (sbyte) compData.meType);
                        autoEquipCompoList.Add((int) compData.meType);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds every slot except 0 and 3 without bInit, so each UpdateWeapon call also runs
    /// WeaponSwitchCheck.
    /// </summary>
    public override void Refresh()
    {
        for (var i = 0; i < WeaponSlotCount; ++i)
        {
            if (i == 0 || i == 3)
            {
                continue;
            }
            UpdateWeapon((WeaponSlotType) i);
        }
    }

    /// <summary>
    /// curs[1] selects the weapon slot in the proxy model, and curs[2] the accessory slot used by
    /// OnEquipWeaponAccessoryInternal.
    /// </summary>
    void OnEquipWeaponAccessory(ProxyModelUpdateEvent bubbleevent)
    {
        if ((int) bubbleevent.curs[0] != playerId)
        {
            return;
        }
        RemoteFightPlayerPM mPlayerPM;
        if (!ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.TryGetValue(playerId, out mPlayerPM))
        {
            return;
        }
        WeaponPM weapon;
        if (!mPlayerPM.weaponSlot.TryGetValue((int) bubbleevent.curs[1], out weapon))
        {
            return;
        }

        OnEquipWeaponAccessoryInternal(bubbleevent, weapon);
    }

    void OnRestAmmoUpdate(ProxyModelUpdateEvent bubbleevent)
    {
        if ((int) bubbleevent.curs[0] != playerId || playerId != CtiPlayerManager.instance.HostPlayerID)
        {
            return;
        }
    }

    /// <summary>
    /// An accessory slot that is now empty in the proxy model gives rid -1: the component of type
    /// curs[2] is detached and recycled. Otherwise the component type comes from the new item's
    /// data, and any old component of that type is detached and recycled before one is taken from
    /// the rid pool and attached.
    /// </summary>
    void OnEquipWeaponAccessoryInternal(ProxyModelUpdateEvent bubbleevent, WeaponPM pm)
    {
        int uid = pm.uid;
        ItemEntity entity = ItemDataManager.instance.GetItemEntity(uid);
        CtiBaseHotWeapon weaponEnt = entity as CtiBaseHotWeapon;
        WeaponAccessoriesPM wapm;
        pm.slots.TryGetValue((int) bubbleevent.curs[2], out wapm);
        int newItemRid = wapm == null ? -1 : wapm.rid;
        if (newItemRid == -1)
        {
            FirearmsAccessoriesType wpa_type = (FirearmsAccessoriesType) bubbleevent.curs[2];
            CtiWeaponComponentBase weaponComp = weaponEnt.UnAttachComponent(wpa_type);
            ItemDataManager.instance.RecycleRid(weaponComp);
        }
        else
        {
            var compData = ItemDataManager.instance.GetItem(newItemRid).mData as CtiWeaponComponentData;
            FirearmsAccessoriesType wpa_type = compData.meType;
            CtiWeaponComponentBase oldComp = weaponEnt.UnAttachComponent(wpa_type);
            if (oldComp != null)
            {
                ItemDataManager.instance.RecycleRid(oldComp);
            }

            CtiWeaponComponentBase weaponComp = ItemDataManager.instance.GetFromRecycleRid(newItemRid) as CtiWeaponComponentBase;
            if (weaponComp != null)
            {
                weaponEnt.AttachComponent(weaponComp);
            }
        }

        if (playerId == CtiPlayerManager.instance.HostPlayerID)
        {
            EventManager.instance.BroadCast(EventID.HostActor_WeaponComponent_Update);
        }
    }

    /// <summary>
    /// Applies the server's active slot locally and publishes it only if ChangeWeapon succeeds.
    /// </summary>
    void UpdateWeaponIndex()
    {
        RemoteFightPlayerPM mPlayerPM;
        if (ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.TryGetValue(playerId, out mPlayerPM))
        {
            if (ChangeWeapon(mPlayerPM.activeWeaponSlot))
            {
                curWeaponSlot.Value = m_currentWeaponIndex;
            }
        }
    }

    /// <summary>
    /// Searches forward, wrapping around, for the next slot holding a weapon, and falls back to the
    /// start slot itself. Example with 5 slots and start 2: it checks 3, 4, 0, 1, then 2, and
    /// returns -1 if none of them holds a weapon or there are no slots.
    /// </summary>
    int GetChangableWeaponIndex(int startSlotIndex)
    {
        if (m_weaponSlots.Length > 0)
        {
            int searchIndex = (startSlotIndex + 1) % m_weaponSlots.Length;
            while (searchIndex != startSlotIndex)
            {
                EntityWeaponSlot slot = SafeGetWeaponSlot(searchIndex);
                if (slot != null &&
                    !slot.IsEmpty() &&
                    slot.AnyWeaponRef != null)
                {
                    return searchIndex;
                }
                searchIndex = (searchIndex + 1) % m_weaponSlots.Length;
            }

            if (m_weaponSlots[startSlotIndex] != null)
            {
                if (!m_weaponSlots[startSlotIndex].IsEmpty() &&
                    m_weaponSlots[startSlotIndex].AnyWeaponRef != null)
                {
                    return startSlotIndex;
                }
            }
        }

        return -1;
    }

    /// <summary>
    /// The weapon is unmounted before the player check, so it leaves the slot even when the player
    /// is invalid and it is not dropped. Otherwise it is dropped at the player's feet.
    /// </summary>
    void DropWeapon(int index)
    {
        CtiBaseCombatWeapon weapon = UnmountWeapon(index);
        var player = CtiPlayerManager.instance.GetPlayer(playerId);
        if (!CtiUtility.IsPlayerValid(player))
        {
            return;
        }
        if (weapon != null)
        {
            weapon.Drop(player.playerEntity.playerController.footPosition);

            // activeIdx > 0 excludes both -1 (nothing found) and slot 0 from the pick
            // notification.
            int activeIdx = GetChangableWeaponIndex(index);
            if (index != activeIdx && activeIdx > 0)
            {
                EventManager.instance.BroadCast(EventID.Actor_OtherWeapon_Pick, playerId, activeIdx);
            }

            if (playerId == CtiPlayerManager.instance.HostPlayerID)
            {
                EventManager.instance.BroadCast(EventID.PackPanel_Item_SelectClear);
            }
        }
    }

    /// <summary>
    /// Reconciles the entity's attachments with the proxy model over the five component slot types,
    /// mapped through AdaptUtility. Fixed components are left alone. A component whose rid differs
    /// from the model is detached and recycled, a missing one is taken from the rid pool, and a
    /// slot that is empty in the model loses its component.
    /// </summary>
    void AttachSlots(CtiBaseHotWeapon weapon, WeaponPM pm)
    {
        if (weapon == null)
        {
            return;
        }

        for (var i = 0; i < 5; ++i)
        {
            int slot = (int) AdaptUtility.AdaptWeaponComponentSlotType((EWeaponComponentSlotType) i);
            if (weapon.WeaponData.mFixedComponentData.ContainsKey(slot))
            {
                continue;
            }

            WeaponAccessoriesPM wpm;
            pm.slots.TryGetValue(slot, out wpm);

            CtiWeaponComponentBase comp;
            weapon.mWeaponComponent.TryGetValue(slot, out comp);

            if (wpm != null && wpm.rid > 0)
            {
                bool isNewComponent = true;
                if (comp != null)
                {
                    if (wpm.rid != comp.miRid)
                    {
                        // detach old comp if not match model data
                        comp.UnAttach();
                        ItemDataManager.instance.RecycleRid(comp);
                        weapon.mWeaponComponent.Remove(slot);
                    }
                    else
                    {
                        isNewComponent = false;
                    }
                }

                if (isNewComponent)
                {
                    comp = ItemDataManager.instance.GetFromRecycleRid(wpm.rid) as CtiWeaponComponentBase;
                    if (comp != null)
                    {
                        weapon.AttachComponent(comp);
                    }
                }
            }
            else if (comp != null)
            {
                // detach old comp if not equip new comp
                comp.UnAttach();
                ItemDataManager.instance.RecycleRid(comp);
                weapon.mWeaponComponent.Remove(slot);
            }
        }
    }

    /// <summary>
    /// An item that is not a combat weapon is attached as a pickable object and always reports
    /// success. A combat weapon reports the slot's Mount result. An index with no slot returns
    /// false.
    /// </summary>
    protected bool MountWeapon(int slotIndex, ItemEntity weaponInstance)
    {
        EntityWeaponSlot weaponset = SafeGetWeaponSlot(slotIndex);
        if (weaponset != null)
        {
            var weapon = weaponInstance as CtiBaseCombatWeapon;
            if (weapon == null)
            {
                weaponset.AttachPickableObject(weaponInstance);
                return true;
            }
            else
            {
                return weaponset.Mount(weapon);
            }
        }
        return false;
    }

    /// <summary>
    /// Rebuilds one slot from the proxy model. A negative rid drops the weapon. Otherwise the
    /// entity is found live by uid, then in the uid recycle pool, then in the rid pool; slot 4 uses
    /// only the rid pool. Paths that fail to mount recycle the entity and return early, which skips
    /// WeaponSwitchCheck and the host update broadcast at the end.
    /// </summary>
    void UpdateWeapon(WeaponSlotType weaponSlotType, bool bInit = false)
    {
        RemoteFightPlayerPM mPlayerPM;
        if (ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.TryGetValue(playerId, out mPlayerPM))
        {
            int weaponSlot = (int)weaponSlotType;
            WeaponPM pm = null;
            if (!mPlayerPM.weaponSlot.TryGetValue(weaponSlot, out pm))
            {
                return;
            }

            // A slot whose proxy type is NO_WEAPON_SLOT is left untouched, but the switch check
            // and host broadcast below still run.
            if (pm.slotType != (int)WeaponSlotType.NO_WEAPON_SLOT)
            {
                if (pm.rid < 0)
                {
                    DropWeapon(weaponSlot);
                    // When the host loses its current weapon, a switch is requested and the method
                    // returns before WeaponSwitchCheck.
                    if (weaponSlot == m_currentWeaponIndex && 
                        playerId == CtiPlayerManager.instance.HostPlayerID)
                    {
                        ChangeAnEnabledWeapon(new List<int>(weaponSlot));
                        EventManager.instance.BroadCast(EventID.HostActor_Weapon_Update);
                        return;
                    }
                }
                else
                {
                    ItemEntity weapon = null;
                    if (weaponSlot != 4)
                    {
                        weapon = ItemDataManager.instance.GetItemEntity(pm.uid);
                        if (weapon == null)
                        {
                            weapon = ItemDataManager.instance.GetFromRecycleUid(pm.uid, UnityEngine.Vector3.zero);
                            if (weapon == null && pm.rid > 0)
                            {
                                weapon = ItemDataManager.instance.GetFromRecycleRid(pm.rid, pm.uid, 1, UnityEngine.Vector3.zero);
                            }
                        }
                    }
                    else if (pm.rid > 0)
                    {
                        weapon = ItemDataManager.instance.GetFromRecycleRid(pm.rid);
                    }
                    
                    if (IsSlotAvaiable(weaponSlot))
                    {
                        // A hot weapon mounts regardless of ammo. Any other item needs rest_ammo
                        // above zero, so a slot reported with 0 remaining is recycled instead of
                        // mounted.
                        bool haveAmmo = weapon is CtiBaseHotWeapon || pm.rest_ammo > 0;
                        if (haveAmmo &&
                            MountWeapon(weaponSlot, weapon))
                        {
                            // Accessories are attached before PickUp and Holster.
                            if (weapon is CtiBaseHotWeapon)
                            {
                                AttachSlots(weapon as CtiBaseHotWeapon, pm);
                            }
                            weapon.PickUp(master as CtiAbstractPlayer);
                            Holster(weaponSlot);

                            if (weaponSlot == 4)
                            {
                                // In battle, weapon slot will be reset duplicately, so filling grenade anim value manually.
                                EventManager.instance.BroadCast(EventID.BattleWeapon_OnGrenadeChanged);
                            }

                            if (weaponSlot == m_currentWeaponIndex)
                            {
                                EventManager.instance.BroadCast(EventID.Actor_CurWeapon_Pick, playerId);
                            }
                            else
                            {
                                EventManager.instance.BroadCast(EventID.Actor_OtherWeapon_Pick, playerId);
                            }
                        }
                        else
                        {
                            // clear created dynamic weapon object from cache
                            if (weaponSlot == 4)
                            {
                                // Slot 4 entities come from the rid pool and go back there; the
                                // others go back to the uid pool.
                                ItemDataManager.instance.RecycleRid(weapon);
                            }
                            else
                            {
                                ItemDataManager.instance.RecycleUid(weapon);
                            }
                            return;
                        }
                    }
                    else
                    {
                        // With the slot occupied, the weapon is replaced only when the current
                        // weapon's uid differs from the model's. The animator is then updated
                        // directly for the new weapon.
                        CtiBaseCombatWeapon assembleWeapon = GetCurrentWeapon();
                        if (assembleWeapon != null && assembleWeapon.Uid != pm.uid)
                        {
                            DropWeapon(weaponSlot);

                            if (MountWeapon(weaponSlot, weapon))
                            {
                                weapon.PickUp(master as CtiAbstractPlayer);

                                EntityWeaponSlot slot = SafeGetWeaponSlot(weaponSlot);
                                if (weaponSlot == m_currentWeaponIndex)
                                {
                                    EventManager.instance.BroadCast(EventID.Actor_CurWeapon_Pick, playerId);
                                }
                                else
                                {
                                    EventManager.instance.BroadCast(EventID.Actor_OtherWeapon_Pick, playerId);
                                }
                                master.entityHandler.AnimatorHandler.NextWeaponSlotValue =
                                    GetWeaponAnimValue(GetWeaponType(weaponSlot));
                                master.entityHandler.AnimatorHandler.EquipSpeed =
                                    slot.AnyWeaponRef.GetUnEquipSpeed();
                                master.entityHandler.AnimatorHandler.UpdateWeapon();
                            }
                        }
                        else
                        {
                            if (weaponSlot == 4)
                            {
                                ItemDataManager.instance.RecycleRid(weapon);
                            }
                            else
                            {
                                ItemDataManager.instance.RecycleUid(weapon);
                            }
                            return;
                        }
                    }
                }
            }
        }
        
        // During InitWeapons the check is deferred to the caller, such as ResetAndInitWeapons.
        if (!bInit)
        {
            WeaponSwitchCheck();
        }

        if (playerId == CtiPlayerManager.instance.HostPlayerID)
        {
            EventManager.instance.BroadCast(EventID.HostActor_Weapon_Update);
        }
    }

    /// <summary>
    /// Weapons with these rids are treated as not usable by WeaponSwitchCheck.
    /// </summary>
    private static readonly List<int> uselessWeaponList = new List<int>()
    {
        13010,
    };

    /// <summary>
    /// Requests a server switch to the first slot that holds a weapon and is not in slotFilter.
    /// Slot 4 qualifies only while its clip holds at least one round. The switch is only requested
    /// here, and local state follows when the proxy model updates.
    /// </summary>
    bool ChangeAnEnabledWeapon(List<int> slotFilter)
    {
        CtiBaseCombatWeapon weapon = null;
        for (var i = 0; i < WeaponSlotCount; ++i)
        {
            if (slotFilter.Contains(i))
            {
                continue;
            }
            if (GetWeapon(i, out weapon))
            {
                if (i == 4)
                {
                    if (weapon.GetClip1() > 0)
                    {
                        CtiCommoncmd.instance.ChangeWeapon(i);
                        return true;
                    }
                }
                else
                {
                    CtiCommoncmd.instance.ChangeWeapon(i);
                    return true;
                }
            }
        }

        return false;
    }

    bool ChangeAnEnabledWeapon()
    {
        return ChangeAnEnabledWeapon(new List<int>());
    }

    /// <summary>
    /// Unhooks every listener before the base release.
    /// </summary>
    public override void Release()
    {
        RemoveListener();
        base.Release();
    }
}
