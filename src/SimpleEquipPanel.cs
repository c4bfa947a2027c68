/*
 * Shows four equipment cells (head, body, leg, foot) for one tracked player id. The
 * Battle_SetHostPlayer event sets the id on the panel and on every cell, and each cell redraws.
 * Equipment change events whose first value matches that id make all cells redraw. A cell finds
 * the remote player, then the slot for its equip type, then the item's level. A known level gives
 * a colored level label and a white icon; otherwise the label is hidden and the icon greyed.
 */
using Chiji.Game.Data;
using Chiji.Game.Weapon;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Network;
using Chiji.cache.proxy_model;
using io.dranonix.chiji_protocol;
using UnityEngine;
using UnityEngine.UI;

public class SimpleEquipPanel : UIComponent
{
	private enum EWidget
	{
		Head,
		Body,
		Under,
		Shoe,
		/// <summary>
		/// Only sizes the cells array; it is not a widget slot.
		/// </summary>
		Count
	}

	private int playerId;

	private SimpleEquipCell[] cells = new SimpleEquipCell[(int)EWidget.Count];
	
	protected override bool Init()
	{
		GameObjectInventory root = GetComponent<GameObjectInventory>();

		// Inventory index i becomes cell i, so the inventory order must match the EWidget order
		// used below.
		for (var i = 0; i < root.Count; i++)
		{
			var cell = root.AddComponent<SimpleEquipCell>(i);
			cell.Initialize(m_window);
			cells[i] = cell;
		}
		cells[(int)EWidget.Head].SetEquipType(EquipmentType.HEAD);
		cells[(int)EWidget.Body].SetEquipType(EquipmentType.BODY);
		cells[(int)EWidget.Under].SetEquipType(EquipmentType.LEG);
		cells[(int)EWidget.Shoe].SetEquipType(EquipmentType.FOOT);

		return base.Init();
	}

	protected override void RegisterListener()
	{
		EventManager.instance.RegisterListener<int>(EventID.Battle_SetHostPlayer, SetPlayer);

		ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22011].BubbleEventHandler += OnEquipmentChange;
		ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22013].BubbleEventHandler += OnEquipmentChange;
	}

	protected override void RemoveListener()
	{
		EventManager.instance.RemoveListener<int>(EventID.Battle_SetHostPlayer, SetPlayer);

		ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22011].BubbleEventHandler -= OnEquipmentChange;
		ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22013].BubbleEventHandler -= OnEquipmentChange;
	}

	private void OnEquipmentChange(ProxyModelUpdateEvent bubbleevent)
	{
		// The first value of the event is the player id that was changed; other players' changes
		// are ignored.
		int id = (int)bubbleevent.curs[0];
		if (id != playerId) return;

		UpdateEquip();
	}

	public void SetPlayer(int playerId)
	{
		this.playerId = playerId;

		for (var i = 0; i < cells.Length; i++)
		{
			cells[i].SetPlayer(playerId);
		}
	}

	private void UpdateEquip()
	{
		for (int i = 0; i < cells.Length; i++)
		{
			cells[i].UpdateCell();
		}
	}
	
	private class SimpleEquipCell : UIComponent
	{
		private enum EWidget
		{
			Icon,
			LevelText,
		}

		/// <summary>
		/// One color per equipment level, indexed by miLv starting at 0; levels from 4 up get no
		/// label.
		/// </summary>
		private static readonly Color[] levelColors = new Color[]
		{
			Color.white,
			new Color(80f/255f, 197f/255f, 31f/255f),
			new Color(253f/255f, 212f/255f, 4f/255f),
			new Color(236f/255f, 145f/255f, 8f/255f),
		};
		
		private Image iconImage;
		private Text levelText;
		private EquipmentType equipType;
		private int playerId;

		protected override bool Init()
		{
			GameObjectInventory root = GetComponent<GameObjectInventory>();
			this.iconImage = root.GetComponent<Image>((int)EWidget.Icon, false);
			this.levelText = root.GetComponent<Text>((int)EWidget.LevelText, false);

			return base.Init();
		}

		public void SetEquipType(EquipmentType type)
		{
			equipType = type;
		}

		public void SetPlayer(int id)
		{
			playerId = id;
			UpdateCell();
		}

		public void UpdateCell()
		{
			bool show = false;
			RemoteFightPlayerPM pm;
			if (ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.TryGetValue(playerId, out pm))
			{
				EquipmentPM eqPm;
				// Slots are keyed by the equip type cast to sbyte.
				if (pm.equipmentSlot.TryGetValue((sbyte)equipType, out eqPm))
				{
					var equipItem = ItemDataManager.instance.GetItem(eqPm.rid);
					if (equipItem != null)
					{
						var equipData = equipItem.mData as CtiEquipmentDataBase;
						// Example: miLv 2 passes the check (2 < 4), so the label shows "2" in
						// levelColors[2].
						if (equipData != null && equipData.miLv < levelColors.Length)
						{
							show = true;
							levelText.text = NumericStringManager.instance.GetNumber(equipData.miLv);
							levelText.color = levelColors[equipData.miLv];
						}
					}

				}
			}

			// Every miss along the lookup chain leaves show false, so the label is hidden and the
			// icon turns grey.
			levelText.gameObject.SetActiveSafely(show);
			iconImage.SetColorSafely(show ? Color.white : Color.grey);
		}
	}
}
