/*
 * Shows the name and description of the cell picked in the pack panel and switches the action
 * buttons (use, pick, drop, three equip targets, unequip) by the cell's kind and the item's type.
 * The selection arrives as a PackPanel_Item_Selected event and is kept in selectedCell, which the
 * click handlers read to build CtiCommoncmd commands. The drop button does not call a handler
 * directly: it raises PackPanel_DropBtn_Clicked, which comes back through the event manager to
 * OnItemDropBtnClicked. RegisterListener and RemoveListener add and remove the same event-manager
 * and proxy-model subscriptions as a pair.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Chiji.Util;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Game.Data;
using Chiji.Game.Weapon;
using Chiji.Game.Player;
using Chiji.Game.Entity;
using Chiji.Network;
using io.dranonix.chiji_protocol;

public class PackDescWidget : UIComponent, IUpdatable {

	/// <summary>
	/// Values index the GameObjectInventory children in declaration order: UseBtn 0, EquipBtn1 1,
	/// EquipBtn2 2, DropBtn 3, UnEquipBtn 4, PickBtn 5, NameText 6, DescText 7, EquipBtn 8, so the
	/// inventory layout must match this order.
	/// </summary>
	private enum EWidget
	{
		UseBtn,
		EquipBtn1,
		EquipBtn2,
		DropBtn,
		UnEquipBtn,
		PickBtn,
		NameText,
		DescText,
        EquipBtn
	}

	private GameObject useBtn;
	private GameObject equipBtn1;
	private GameObject equipBtn2;
	private GameObject dropBtn;
	private GameObject unEquipBtn;
	private GameObject pickBtn;
	/// <summary>
	/// Set only by OnItemSelected; it stays on the last selected cell until another selection event
	/// replaces it.
	/// </summary>
	private PackBaseCell selectedCell;

	private Text descText;
	private Text nameText;

	private bool canUseItem = true;
	private float usingTime = 0f;

    private GameObject equipBtn;

	protected override bool Init ()
	{
		var inven = GetComponent<GameObjectInventory> ();
		useBtn = inven.Get((int)EWidget.UseBtn);
		pickBtn = inven.Get((int)EWidget.PickBtn);
		dropBtn = inven.Get((int)EWidget.DropBtn);
        equipBtn = inven.Get((int)EWidget.EquipBtn);
        equipBtn1 = inven.Get((int)EWidget.EquipBtn1);
		equipBtn2 = inven.Get((int)EWidget.EquipBtn2);
		unEquipBtn = inven.Get((int)EWidget.UnEquipBtn);
		nameText = inven.GetComponent<Text>((int)EWidget.NameText);
		descText = inven.GetComponent<Text>((int)EWidget.DescText);

		UIEventListener.Get (useBtn).SetEvent (UIEventType.PointerClick, OnItemUseBtnClicked);

		UIEventListener.Get (pickBtn).SetEvent (UIEventType.PointerClick, OnItemPickBtnClicked);

		UIEventListener.Get (equipBtn).SetEvent (UIEventType.PointerClick, OnEquipBtnClicked);
		UIEventListener.Get (equipBtn1).SetEvent (UIEventType.PointerClick, OnEquipBtn1Clicked);
		UIEventListener.Get (equipBtn2).SetEvent (UIEventType.PointerClick, OnEquipBtn2Clicked);

		UIEventListener.Get (unEquipBtn).SetEvent (UIEventType.PointerClick, OnUnEquipBtnClicked);

		// Passing an event ID instead of a callback makes the click raise
		// PackPanel_DropBtn_Clicked, which OnItemDropBtnClicked receives through the listener
		// added in RegisterListener.
		UIEventListener.Get (dropBtn).SetEvent (UIEventType.PointerClick, EventID.PackPanel_DropBtn_Clicked);

		return base.Init ();
	}

	protected override void RegisterListener ()
	{
		EventManager.instance.RegisterListener<PackBaseCell> (EventID.PackPanel_Item_Selected, OnItemSelected);
		EventManager.instance.RegisterListener (EventID.PackPanel_DropBtn_Clicked, OnItemDropBtnClicked);

		// OnUseItemAck runs on every bubble event from the proxy handler registered under 23011.
		ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[23011].BubbleEventHandler += OnUseItemAck;
	}

	protected override void RemoveListener ()
	{
		EventManager.instance.RemoveListener<PackBaseCell> (EventID.PackPanel_Item_Selected, OnItemSelected);
		EventManager.instance.RemoveListener (EventID.PackPanel_DropBtn_Clicked, OnItemDropBtnClicked);
		ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[23011].BubbleEventHandler -= OnUseItemAck;
	}

	void OnUseItemAck (ProxyModelUpdateEvent bubbleevent)
	{
		canUseItem = true;
	}

	/// <summary>
	/// A null cell only clears selectedCell and leaves the texts and buttons as they were. Each
	/// type branch sets all seven buttons, so nothing stays visible from the previous selection. A
	/// cell that matches none of the five types keeps the old button states.
	/// </summary>
	private void OnItemSelected (PackBaseCell cell)
	{
		selectedCell = cell;

		if (selectedCell != null) {
			ItemDataManager.ItemDataCtx item = ItemDataManager.instance.GetItem (cell.info.rid) as ItemDataManager.ItemDataCtx;
            nameText.text = item.msName;
			descText.text = item.mData.msDescription;

			// Bag items: Use appears only for supplies, and the equip buttons follow CanEquipTo
			// for the grenade slot and both weapon slots.
			if (selectedCell is PackItemCell) {
				useBtn.SetActiveSafely (item.meType == ItemDataManager.E_TYPE.E_SUPPLY);
				pickBtn.SetActiveSafely (false);
				dropBtn.SetActiveSafely (true);
				equipBtn.SetActiveSafely (CanEquipTo(item, EWeaponSlotType.Grenade));
				equipBtn1.SetActiveSafely (CanEquipTo(item, EWeaponSlotType.HotWeapon1));
				equipBtn2.SetActiveSafely (CanEquipTo(item, EWeaponSlotType.HotWeapon2));
				unEquipBtn.SetActiveSafely (false);
			} else if (selectedCell is PackPickCell) {
				useBtn.SetActiveSafely (false);
				pickBtn.SetActiveSafely (CanPick (item.meType));
				dropBtn.SetActiveSafely (false);
				equipBtn.SetActiveSafely (CanEquipTo(item, EWeaponSlotType.Grenade));
				equipBtn1.SetActiveSafely (CanEquipTo (item, EWeaponSlotType.HotWeapon1));
				equipBtn2.SetActiveSafely (CanEquipTo (item, EWeaponSlotType.HotWeapon2));
				unEquipBtn.SetActiveSafely (false);
			} else if (selectedCell is PackEquipCell) {
				useBtn.SetActiveSafely (false);
				pickBtn.SetActiveSafely (false);
				dropBtn.SetActiveSafely (true);
				equipBtn.SetActiveSafely (false);
				equipBtn1.SetActiveSafely (false);
				equipBtn2.SetActiveSafely (false);
				unEquipBtn.SetActiveSafely (false);
			} else if (selectedCell is PackWeaponCell) {
				useBtn.SetActiveSafely (false);
				pickBtn.SetActiveSafely (false);
				dropBtn.SetActiveSafely (true);
				equipBtn.SetActiveSafely (false);
				equipBtn1.SetActiveSafely (false);
				equipBtn2.SetActiveSafely (false);
				unEquipBtn.SetActiveSafely (false);
			} else if (selectedCell is PackWeaponComponentCell) {
				useBtn.SetActiveSafely (false);
				pickBtn.SetActiveSafely (false);
				dropBtn.SetActiveSafely (true);
				equipBtn.SetActiveSafely (false);
				equipBtn1.SetActiveSafely (false);
				equipBtn2.SetActiveSafely (false);
				unEquipBtn.SetActiveSafely (true);
			}
		}
	}

	private void OnItemUseBtnClicked (UIEvent uiEvent)
	{
		CtiCommoncmd.instance.UseItem(selectedCell.info.rid, -1);
	}

	private void OnItemPickBtnClicked (UIEvent uiEvent)
	{
		if (selectedCell != null) {
			PackPickCellInfo pickCellInfo = selectedCell.info as PackPickCellInfo;

			// A positive packageUid means the item lies inside a parcel, so the parcel pickup
			// sends package uid, item uid, rid, slot 0 and the whole count. Otherwise a loose item
			// is picked up by uid with slot 0.
			if (pickCellInfo.packageUid > 0)
			{
				CtiCommoncmd.instance.PickUpParcel(pickCellInfo.packageUid, pickCellInfo.uid, pickCellInfo.rid, 0, pickCellInfo.count);
			}
			else
			{
				CtiCommoncmd.instance.PickUpItem(pickCellInfo.uid, 0);
			}
		}
	}

	private void OnItemDropBtnClicked (UIEvent uiEvent)
	{
		// A bag item is dropped only when its stack count is exactly 1, and then as a single unit.
		// No return follows, but the casts below give null for an item cell, so nothing else is
		// sent.
		PackItemCell itemCell = selectedCell as PackItemCell;
		if (itemCell != null && itemCell.info.count == 1) {
			CtiCommoncmd.instance.DropItem (selectedCell.info.rid, 1);
		}

		PackWeaponCell weaponCell = selectedCell as PackWeaponCell;
		if (weaponCell != null) {
			CtiCommoncmd.instance.DropWeapon (selectedCell.info.rid, (WeaponSlotType)weaponCell.info.weaponSlot);
			return;
		}

		PackEquipCell equipCell = selectedCell as PackEquipCell;
		if (equipCell != null) {
			CtiCommoncmd.instance.DropEquip (selectedCell.info.rid, (EquipmentType)equipCell.info.equipSlot);
			return;
		}

		PackWeaponComponentCell weaponComponentCell = selectedCell as PackWeaponComponentCell;
		if (weaponComponentCell != null) {
			// The drop path calls UnEquipWeaponComponent with false; the unequip button calls it
			// with true.
			CtiCommoncmd.instance.UnEquipWeaponComponent (false, weaponComponentCell.info.weaponSlot, (sbyte)weaponComponentCell.info.accessoriesType);
		}
	}

	/// <summary>
	/// The grenade button sends slot 4 and the two weapon buttons send 1 and 2. These numbers go
	/// unchanged into the pick and equip commands as their slot argument.
	/// </summary>
	private void OnEquipBtnClicked (UIEvent uiEvent) {
		SendEquip(4);
	}

	private void OnEquipBtn1Clicked (UIEvent uiEvent)
	{
		SendEquip (1);
	}

	private void OnEquipBtn2Clicked (UIEvent uiEvent)
	{
		SendEquip (2);
	}

	private void OnUnEquipBtnClicked (UIEvent uiEvent)
	{
		PackWeaponComponentCell weaponComponentCell = selectedCell as PackWeaponComponentCell;
		// Nothing is sent when accessoriesType, cast to sbyte, is 0.
		if (weaponComponentCell != null && (sbyte)(weaponComponentCell.info.accessoriesType) != 0) {
			CtiCommoncmd.instance.UnEquipWeaponComponent (true, weaponComponentCell.info.weaponSlot, (sbyte)weaponComponentCell.info.accessoriesType);
		}
	}
		
	/// <summary>
	/// Returns false when there is no valid host player. For a weapon component it fetches the
	/// weapon at (int)slot + 1 and returns true only if that weapon's mWeaponComponentData holds a
	/// list under the component's meType containing this exact data object. For example, a
	/// component of type 2 fits when map[2] lists it. Weapons fit either hot-weapon slot, grenades
	/// fit only the Grenade slot, and every other item type returns false.
	/// </summary>
	private bool CanEquipTo (ItemDataManager.ItemDataCtx ctx, EWeaponSlotType slot)
	{
		if (!CtiUtility.IsHostPlayerValid()) return false;
		if (ctx.meType == ItemDataManager.E_TYPE.E_WEAPON_COMPONENT) {
			CtiAbstractWeaponSystem weaponSystem = CtiPlayerManager.instance.HostPlayer.playerEntity.WeaponModule;
			CtiBaseCombatWeapon weapon;
			if (weaponSystem.GetWeapon ((int)slot + 1, out weapon)) {
				CtiWeaponComponentData data = ctx.mData as CtiWeaponComponentData;
				List<CtiWeaponComponentData> dataList;
				if (weapon != null && weapon.WeaponData != null && data != null &&
					weapon.WeaponData.mWeaponComponentData.TryGetValue ((int)data.meType, out dataList)) {
					return dataList != null && dataList.Contains (data);
				}
			}
		} else if (ctx.meType == ItemDataManager.E_TYPE.E_WEAPON) {
			if (slot == EWeaponSlotType.HotWeapon1 || slot == EWeaponSlotType.HotWeapon2) {
				return true;
			}
		} else if (ctx.meType == ItemDataManager.E_TYPE.E_GRENADE) {
			if (slot == EWeaponSlotType.Grenade) {
				return true;
			}
		}

		return false;
	}

	private bool CanPick (ItemDataManager.E_TYPE type)
	{
		// E_WEAPON is not listed, so ground weapons never show the pick button.
		return type == ItemDataManager.E_TYPE.E_SUPPLY ||
			type == ItemDataManager.E_TYPE.E_AMMO ||
			type == ItemDataManager.E_TYPE.E_EQUIPMENT ||
			type == ItemDataManager.E_TYPE.E_GRENADE ||
			type == ItemDataManager.E_TYPE.E_WEAPON_COMPONENT;
	}

	/// <summary>
	/// From a pick cell, weapons and grenades are picked up straight into the slot; a parcel pickup
	/// then sends count 0. Ground components are equipped with the item uid in the second argument,
	/// or with package uid and uid in the third and fourth when the item is in a parcel. From a bag
	/// cell only components are handled, passing itemRid first. Other cell kinds send nothing.
	/// </summary>
	private void SendEquip (int slot)
	{
		int itemRid = selectedCell.info.rid;
		ItemDataManager.ItemDataCtx ctx = ItemDataManager.instance.GetItem (itemRid) as ItemDataManager.ItemDataCtx;

		if (selectedCell is PackPickCell) {
			PackPickCellInfo pickCellInfo = selectedCell.info as PackPickCellInfo;

			// weapon || grenade
			if (ctx.meType == ItemDataManager.E_TYPE.E_WEAPON || ctx.meType == ItemDataManager.E_TYPE.E_GRENADE) {
				if (pickCellInfo.packageUid > 0)
				{
					CtiCommoncmd.instance.PickUpParcel(pickCellInfo.packageUid, pickCellInfo.uid, pickCellInfo.rid, slot, 0);
				}
				else
				{
					CtiCommoncmd.instance.PickUpItem (selectedCell.info.uid, slot);
				}
			} else if (ctx.meType == ItemDataManager.E_TYPE.E_WEAPON_COMPONENT) {
				CtiWeaponComponentData data = ctx.mData as CtiWeaponComponentData;
				if (pickCellInfo.packageUid > 0) {
					CtiCommoncmd.instance.EquipWeaponComponent (0, 0, pickCellInfo.packageUid, pickCellInfo.uid, slot, (sbyte)data.meType);

				} else {
					CtiCommoncmd.instance.EquipWeaponComponent (0, pickCellInfo.uid, 0, 0, slot, (sbyte)data.meType);
				}
			}
		}else if (selectedCell is PackItemCell) {
			if (ctx.meType == ItemDataManager.E_TYPE.E_WEAPON_COMPONENT) {
				CtiWeaponComponentData data = ctx.mData as CtiWeaponComponentData;
				if (data != null) {
					sbyte componentType = (sbyte)data.meType;
					CtiCommoncmd.instance.EquipWeaponComponent (itemRid, 0, 0, 0, slot, (sbyte)componentType);
				}
			}
		}
	}

	#region IUpdatable implementation

	public void UpdateFloat (float deltaTime)
	{
		// Counts usingTime down only while use is blocked, and allows use again once it drops
		// below zero.
		if (!canUseItem) {
			usingTime -= deltaTime;
			if (usingTime < 0f) {
				canUseItem = true;
			}
		}
	}

	#endregion
}
