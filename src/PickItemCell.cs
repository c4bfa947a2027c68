/*
 * Displays one pickable entry as a list cell, with its name, icon, highlight and one of four
 * type-specific sub-widgets, and turns clicks into pickup or equip requests. Init caches the
 * widgets and registers the click handlers. SetCell must run before any click, because both
 * handlers read the stored PickItemInfo. Clicking the cell picks up a ground or parcel item, or
 * broadcasts the selection of a package. For a weapon component, the click first tries to fit it
 * into an empty matching slot on one of the host player's weapons. The signal button sends an item
 * mark at the host player's scaled position.
 */
using System;
using UnityEngine.UI;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Game.Data;
using Chiji.Game.Entity;
using Chiji.Util;
using UnityEngine;
using Chiji.Game.Weapon;
using Chiji.Game.Player;

public class PickItemCell : UICell
{
    /// <summary>
    /// Each value is cast to int and used as an index into the cell's GameObjectInventory, so the
    /// order here must match the order of that inventory's entries.
    /// </summary>
    enum EWidget
    {
        IconImage,
        NameText,
        Highlight,
        BulletRoot,
        SupplyRoot,
        WeaponRoot,
        EquipRoot,
        SignalBtn,
    }

    /// <summary>
    /// Stays null until SetCell runs, and both click handlers dereference it.
    /// </summary>
    PickItemInfo info;
    Text nameText;
    Image iconImage;
    GameObject highlight;
    BulletWidget bulletWidget;
    SupplyWidget supplyWidget;
    WeaponWidget weaponWidget;
    EquipmentWidget equipmentWidget;

    protected override bool Init()
    {
        GameObjectInventory inv = GetComponent<GameObjectInventory>();
        nameText = inv.GetComponent<Text>((int)EWidget.NameText);
        iconImage = inv.GetComponent<Image>((int)EWidget.IconImage);
        highlight = inv.Get((int)EWidget.Highlight);

        // Each sub-widget is attached to its own root object and given the owning window before
        // SetCell can call SetActive or SetInfo on it.
        bulletWidget = inv.AddComponent<BulletWidget>((int)EWidget.BulletRoot);
        bulletWidget.Initialize(m_window);

        supplyWidget = inv.AddComponent<SupplyWidget>((int)EWidget.SupplyRoot);
        supplyWidget.Initialize(m_window);

        weaponWidget = inv.AddComponent<WeaponWidget>((int)EWidget.WeaponRoot);
        weaponWidget.Initialize(m_window);

        equipmentWidget = inv.AddComponent<EquipmentWidget>((int)EWidget.EquipRoot);
        equipmentWidget.Initialize(m_window);

        // The whole cell is the click target for pickup, and the signal button has its own
        // handler.
        UIEventListener.Get(gameObject).SetEvent(UIEventType.PointerClick, OnItemClick);

        var signalBtn = inv.Get((int)EWidget.SignalBtn);
        UIEventListener.Get(signalBtn).SetEvent(UIEventType.PointerClick, OnSignalBtnClicked);

        return base.Init();
    }

    /// <summary>
    /// Does nothing unless the host player is valid. Otherwise it branches on where the entry comes
    /// from: the ground, a package, or an item inside a package.
    /// </summary>
    void OnItemClick(UIEvent uiEvent)
    {
        if (!CtiUtility.IsHostPlayerValid())
            return;

        switch (info.pickItemType)
        {
            case PickItemInfo.EPickItemType.Item:
                // The || short-circuits, so only weapon components try auto-equip, and they fall
                // back to a plain pickup only when AutoEquipComponent returns false, meaning no
                // weapon slot took them.
                if (info.itemType != ItemDataManager.E_TYPE.E_WEAPON_COMPONENT || !AutoEquipComponent())
                {
                    CtiCommoncmd.instance.PickUpItem(info.uid, 0);
                }
                break;
            // A package is not picked up. Its uid is broadcast so listeners can react to the
            // selection.
            case PickItemInfo.EPickItemType.Package:
                EventManager.instance.BroadCast<int>(EventID.Pick_Package_Selected, info.uid);
                break;
            case PickItemInfo.EPickItemType.PackageItem:
                if (info.itemType != ItemDataManager.E_TYPE.E_WEAPON_COMPONENT || !AutoEquipComponent())
                {
                     // Parcel pickup needs the package's uid as well as the item's own uid and
                     // rid, and it passes the whole count.
                     CtiCommoncmd.instance.PickUpParcel(info.packageUid, info.uid, info.rid, 0, info.count);
                }
                break;
        }
    }

    void OnSignalBtnClicked(UIEvent e)
    {
        // World x and z are divided by SceneLandSize. For example, a position of (400, y, 200)
        // with a land size of (800, 800) is sent as (0.5, 0.25).
        var playerPos = CtiPlayerManager.instance.HostPlayer.playerEntity.cachedTrans.position;
        CtiCommoncmd.instance.SendMark(ESignalBtnType.Item, new Vector2(playerPos.x / GlobalDefine.SceneLandSize.x, playerPos.z / GlobalDefine.SceneLandSize.y), info.rid);
    }

    /// <summary>
    /// Walks the weapon slots in order and stops at the first weapon that accepts the component. A
    /// weapon that is not a CtiBaseHotWeapon becomes null through the cast, and the overload
    /// rejects it.
    /// </summary>
    bool AutoEquipComponent()
    {
        CtiAbstractWeaponSystem weaponSystem = CtiPlayerManager.instance.HostPlayer.playerEntity.WeaponModule;
        for (int i = 0; i < weaponSystem.WeaponSlotCount; i++)
        {
            CtiBaseCombatWeapon weaponEntity = null;
            if (weaponSystem.GetWeapon(i, out weaponEntity))
            {
                if (AutoEquipComponent(weaponEntity as CtiBaseHotWeapon, i))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Accepts only if the weapon's data lists this exact component under its type key and the
    /// weapon has nothing fitted for that type, whether the key is missing or its value is null. It
    /// never replaces a fitted component.
    /// </summary>
    bool AutoEquipComponent(CtiBaseHotWeapon weaponEntity, int slot)
    {
        CtiWeaponComponentData componentData = info.itemCtx.mData as CtiWeaponComponentData;
        if (weaponEntity == null || componentData == null)
        {
            return false;
        }

        // The type key is meType narrowed to sbyte and then widened to int, which is the same key
        // form UpdateInfo uses for these dictionaries.
        if (!weaponEntity.WeaponData.mWeaponComponentData.ContainsKey((int)(sbyte)componentData.meType) ||
               !weaponEntity.WeaponData.mWeaponComponentData[(int)(sbyte)componentData.meType].Contains(componentData))
        {
            return false;
        }

        CtiWeaponComponentBase curComponent = null;
        if (!weaponEntity.mWeaponComponent.TryGetValue((int)(sbyte)componentData.meType, out curComponent) || curComponent == null)
        {
            if (info.pickItemType == PickItemInfo.EPickItemType.PackageItem)
            {
                // A package item is identified by its packageUid and uid in the third and fourth
                // arguments, while a ground item passes its uid as the second.
                CtiCommoncmd.instance.EquipWeaponComponent(0, 0, info.packageUid, info.uid, slot, (sbyte)componentData.meType);
            }
            else if (info.pickItemType == PickItemInfo.EPickItemType.Item)
            {
                CtiCommoncmd.instance.EquipWeaponComponent(0, info.uid, 0, 0, slot, (sbyte)componentData.meType);
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Throws InvalidCastException unless obj is a PickItemInfo. Only the sub-widget whose type
    /// matches itemType is shown and refreshed, so weapon components and packages show none of
    /// them.
    /// </summary>
    public override void SetCell(object obj)
    {
        info = (PickItemInfo)obj;
        nameText.text = info.nameStr;
        iconImage.sprite = UISpriteUtility.GetItemIconSprite(info.rid);
        // needHighlight is computed by PickItemInfo.UpdateInfo.
        highlight.SetActiveSafely(info.needHighlight);

        bulletWidget.SetActive(info.itemType == ItemDataManager.E_TYPE.E_AMMO);
        supplyWidget.SetActive(info.itemType == ItemDataManager.E_TYPE.E_SUPPLY);
        weaponWidget.SetActive(info.itemType == ItemDataManager.E_TYPE.E_WEAPON);
        equipmentWidget.SetActive(info.itemType == ItemDataManager.E_TYPE.E_EQUIPMENT);

        switch (info.itemType)
        {
            case ItemDataManager.E_TYPE.E_AMMO:
                bulletWidget.SetInfo(info);
                break;
            case ItemDataManager.E_TYPE.E_SUPPLY:
                supplyWidget.SetInfo(info);
                break;
            case ItemDataManager.E_TYPE.E_WEAPON:
                weaponWidget.SetInfo(info);
                break;
            case ItemDataManager.E_TYPE.E_EQUIPMENT:
                equipmentWidget.SetInfo(info);
                break;
        }
    }

    /// <summary>
    /// Shows the ammo count, formatted by NumericStringManager.
    /// </summary>
    class BulletWidget : UIComponent
    {
        enum EWidget
        {
            CountText,
        }

        Text countText;

        protected override bool Init()
        {
            GameObjectInventory inv = GetComponent<GameObjectInventory>();
            countText = inv.GetComponent<Text>((int)EWidget.CountText);
            return base.Init();
        }

        public void SetInfo(PickItemInfo info)
        {
            countText.text = NumericStringManager.instance.GetNumber(info.count);
        }
    }

    class SupplyWidget : UIComponent
    {
        enum EWidget
        {
            CountText,
        }

        Text countText;

        protected override bool Init()
        {
            GameObjectInventory inv = GetComponent<GameObjectInventory>();
            countText = inv.GetComponent<Text>((int)EWidget.CountText);
            return base.Init();
        }

        public void SetInfo(PickItemInfo info)
        {
            countText.text = NumericStringManager.instance.GetNumber(info.count);
        }
    }

    /// <summary>
    /// Treats every entry of its inventory as one component-slot indicator, in inventory order.
    /// </summary>
    class WeaponWidget : UIComponent
    {
        GameObject[] highlights;

        protected override bool Init()
        {
            GameObjectInventory inv = GetComponent<GameObjectInventory>();
            highlights = new GameObject[inv.Count];
            for (int i = 0; i < inv.Count; i++)
            {
                highlights[i] = inv.Get(i);
            }
            return base.Init();
        }

        public void SetInfo(PickItemInfo info)
        {
            for(int i = 0; i < highlights.Length; i++)
            {
                // Lights the first componentCount indicators. With 5 indicators and a
                // componentCount of 2, indices 0 and 1 are on and 2 to 4 are off, and any count
                // above 5 lights them all.
                highlights[i].SetActiveSafely(i < info.componentCount);
            }
        }

    }

    /// <summary>
    /// Compares a ground equipment item with the piece the host player currently wears in the same
    /// slot.
    /// </summary>
    class EquipmentWidget : UIComponent
    {
        enum EWidget
        {
            CurNameText,
            UpRoot,
            DownRoot,
        }

        Text curNameText;
        GameObject upRoot;
        GameObject downRoot;
        protected override bool Init()
        {
            GameObjectInventory inv = GetComponent<GameObjectInventory>();
            curNameText = inv.GetComponent<Text>((int)EWidget.CurNameText);
            upRoot = inv.Get((int)EWidget.UpRoot);
            downRoot = inv.Get((int)EWidget.DownRoot);
            return base.Init();
        }

        public void SetInfo(PickItemInfo info)
        {
            // Null or empty means nothing comparable is worn, and OnRelease resets curNameStr to
            // empty.
            if (string.IsNullOrEmpty(info.curNameStr))
            {
                curNameText.gameObject.SetActiveSafely(false);
            }
            else
            {
                curNameText.gameObject.SetActiveSafely(true);
                curNameText.text = info.curNameStr;
            }

            // The sign of grade picks the arrow. A new level 3 against a worn level 2 gives grade
            // 1 and shows up, a negative grade shows down, and zero hides both.
            upRoot.SetActiveSafely(info.grade > 0);
            downRoot.SetActiveSafely(info.grade < 0);
        }

    }
}
