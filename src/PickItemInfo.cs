/*
 * Holds the pooled view data for one pickable entry. One of the three Adapt overloads fills it
 * from a ground ItemEntity, a spawn wrapper or a parcel item model. Each overload looks up the
 * item's config by rid, sets pickItemType, and calls UpdateInfo. UpdateInfo derives the display
 * name, the highlight flag, the fitted-component count and the equipment grade from the host
 * player's current weapons and gear. OnRelease resets the fields before the object is reused.
 */
using System.Collections.Generic;
using Chiji.cache.proxy_model;
using Chiji.Game.Data;
using Chiji.Game.Entity;
using Chiji.Game.Player;
using Chiji.Game.Weapon;
using Chiji.Util;

public class PickItemInfo : AbstractSmartObj
{
    public enum EPickItemType
    {
        Package,
        Item,
        PackageItem,
    }

    /// <summary>
    /// uid names the instance sent with pickup and equip commands, and rid is the config id used
    /// for lookup and icons.
    /// </summary>
    public int uid;
    public int rid;
    public int count;
    public int componentCount;
    public int packageUid;
    public bool needHighlight;
    public string nameStr;
    public string curNameStr;
    public int grade;
    public EPickItemType pickItemType;
    public ItemDataManager.ItemDataCtx itemCtx;
    public ItemEntity itemEntity;
    public ItemDataManager.E_TYPE itemType;

    /// <summary>
    /// Receives the weapon's component list through TryGetValue in UpdateInfo. It is dropped on
    /// release.
    /// </summary>
    private List<CtiWeaponComponentData> cachedComponentList;

    /// <summary>
    /// count resets to 1, not 0. needHighlight is only ever set to true in UpdateInfo, so this
    /// reset is the only thing that clears it. nameStr, pickItemType and itemType are left as they
    /// are.
    /// </summary>
    public override void OnRelease()
    {
        rid = -1;
        uid = -1;
        count = 1;
        needHighlight = false;
        curNameStr = string.Empty;
        grade = 0;
        packageUid = 0;
        componentCount = 0;
        itemEntity = null;
        cachedComponentList = null;
        itemCtx = null;
    }

    /// <summary>
    /// A package-type config becomes Package, and every other type becomes Item. If no config
    /// exists for the rid, it returns false, but uid, rid and count stay assigned.
    /// </summary>
    public bool Adapt(ItemEntity itemEntity)
    {
        this.itemEntity = itemEntity;
        this.uid = itemEntity.Uid;
        this.rid = itemEntity.miRid;
        this.count = itemEntity.miCount;
        itemCtx = ItemDataManager.instance.GetItem(itemEntity.miRid);
        if (itemCtx != null)
        {
            pickItemType = itemCtx.meType == ItemDataManager.E_TYPE.E_PACKAGE ? EPickItemType.Package : EPickItemType.Item;
            UpdateInfo();
            return true;
        }
        return false;
    }

    /// <summary>
    /// If the wrapper yields no entity, itemEntity is overwritten with null and the call returns
    /// false.
    /// </summary>
    public bool Adapt(ItemSpawnWrapper wrapper)
    {
        this.itemEntity = wrapper.GetEntity();
        if (this.itemEntity != null)
        {
            return Adapt(this.itemEntity);
        }
        return false;
    }

    /// <summary>
    /// The entry is always PackageItem, whatever its config type. itemEntity is looked up by uid
    /// and may be null, and UpdateInfo only reads it for weapons.
    /// </summary>
    public bool Adapt(ParcelItemPM itemPM, int packageUid)
    {
        uid = itemPM.uid;
        rid = itemPM.rid;
        count = itemPM.count;
        this.packageUid = packageUid;
        itemCtx = ItemDataManager.instance.GetItem(rid);
        itemEntity = ItemDataManager.instance.GetItemEntity(itemPM.uid);
        if (itemCtx != null)
        {
            pickItemType = EPickItemType.PackageItem;
            UpdateInfo();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns before touching anything if the host player is not valid. grade is zeroed on each
    /// call, but needHighlight is not, so a true value persists until OnRelease.
    /// </summary>
    public void UpdateInfo()
    {
        if (!CtiUtility.IsHostPlayerValid()) return;
        grade = 0;
        nameStr = itemCtx.msName;
        itemType = itemCtx.meType;
        CtiAbstractWeaponSystem weaponSystem = CtiPlayerManager.instance.HostPlayer.playerEntity.WeaponModule;
        switch (itemCtx.meType)
        {
            // Highlights ammo when any slot holds a hot weapon whose primary ammo type equals this
            // ammo's type.
            case ItemDataManager.E_TYPE.E_AMMO:
                CtiAmmoData ammoData = itemCtx.mData as CtiAmmoData;
                for (int i = 0; i < weaponSystem.WeaponSlotCount; i++)
                {
                    CtiBaseCombatWeapon weaponEntity = null;
                    if (weaponSystem.GetWeapon(i, out weaponEntity))
                    {
                        if((weaponEntity as CtiBaseHotWeapon) == null)
                        {
                            continue;
                        }
                        if ((weaponEntity as CtiBaseHotWeapon).m_iPrimaryAmmoType == (sbyte)ammoData.meAmmoType)
                        {
                            needHighlight = true;
                            break;
                        }
                    }
                }
                break;
            // Highlights a component when some hot weapon lists it for its type and that weapon's
            // slot is empty or holds a component with a different rid. A weapon already fitted
            // with the same rid does not trigger it.
            case ItemDataManager.E_TYPE.E_WEAPON_COMPONENT:
                CtiWeaponComponentData componentData = itemCtx.mData as CtiWeaponComponentData;
                for (int i = 0; i < weaponSystem.WeaponSlotCount; i++)
                {
                    CtiBaseCombatWeapon weaponEntity = null;
                    if (weaponSystem.GetWeapon(i, out weaponEntity))
                    {
                        CtiBaseHotWeapon hotWeapon = weaponEntity as CtiBaseHotWeapon;
                        if (hotWeapon == null)
                            continue;
                        if (hotWeapon.WeaponData.mWeaponComponentData.TryGetValue((int)(sbyte)componentData.meType, out cachedComponentList) &&
                               cachedComponentList.Contains(componentData))
                        {
                            if(!hotWeapon.mWeaponComponent.ContainsKey((int)(sbyte)componentData.meType) ||
                                hotWeapon.mWeaponComponent[(int)(sbyte)componentData.meType] == null ||
                                hotWeapon.mWeaponComponent[(int)(sbyte)componentData.meType].miRid != itemCtx.mRId)
                            {
                                needHighlight = true;
                                break;
                            }
                        }
                    }
                }
                break;

            // Counts the non-null entries in the weapon's component map. For example, three keys
            // with one null value gives 2. If the entity is not a hot weapon, componentCount keeps
            // its previous value.
            case ItemDataManager.E_TYPE.E_WEAPON:
                CtiBaseHotWeapon hotWeaponEntity = itemEntity as CtiBaseHotWeapon;
                if (hotWeaponEntity != null)
                {
                    componentCount = 0;
                    using (var it = hotWeaponEntity.mWeaponComponent.GetEnumerator())
                    {
                        while (it.MoveNext())
                        {
                            if (it.Current.Value != null)
                            {
                                componentCount++;
                            }
                        }
                    }
                }
                break;
            // Finds the host player's model by HostPlayerID and the worn piece by equipment type.
            // grade is the new level minus the worn level, so a new level 3 against a worn level 1
            // gives 2. If nothing is found, grade stays 0 and curNameStr is unchanged.
            case ItemDataManager.E_TYPE.E_EQUIPMENT:
                CtiEquipmentDataBase itemData = itemCtx.mData as CtiEquipmentDataBase;
                RemoteFightPlayerPM playerPm;
                EquipmentPM pm;
                if(ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.TryGetValue(CtiPlayerManager.instance.HostPlayerID, out playerPm) &&
                    playerPm.equipmentSlot.TryGetValue((int)(sbyte)itemData.meEquipmentType, out pm))
                {
                    int itemRid = pm.rid;
                    var curCtx = ItemDataManager.instance.GetItem(itemRid);
                    if (curCtx != null)
                    {
                        int newLv = (itemCtx.mData as CtiEquipmentDataBase).miLv;
                        int oldLv = (curCtx.mData as CtiEquipmentDataBase).miLv;
                        grade = newLv - oldLv;
                        curNameStr = curCtx.msName;
                    }
                }
                break;
        }
    }
}
