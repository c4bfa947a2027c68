/*
 * Keeps four equipment cells matched to the host player's equipment slots in the fight-scene proxy
 * model. Init attaches a cell and a pooled info to inventory children 0–3 and fills each from the
 * current state. After that, proxy events 22011 and 22013 refresh only the slot they name, and
 * updates for other players are ignored. Close releases every pooled info and clears the array
 * slots.
 */
using UnityEngine;
using Chiji.cache.proxy_model;
using Chiji.Game.Player;
using Chiji.Network;
using Chiji.Gameplay.UI;
using io.dranonix.chiji_protocol;

public class PackEquipmentWidget : UIComponent
{
    private enum EWidget
    {
        EquipmentStart,
        /// <summary>
        /// EquipmentEnd is 3, so the range covers four slots, matching the arrays of size 4.
        /// </summary>
        EquipmentEnd = EquipmentStart + 3,
    }

    private PackEquipCellInfo[] infos = new PackEquipCellInfo[4];
	private PackEquipCell[] cells = new PackEquipCell[4];
	
	protected override bool Init()
    {
    	GameObjectInventory inven = GetComponent<GameObjectInventory>();
		for (int i=0; i<4; i++) {
			PackEquipCell cell = inven.Get (i).AddComponent<PackEquipCell>();
			cell.Initialize(m_window);
			infos[i] = SmartReferencePool.instance.Fetch<PackEquipCellInfo>(32, 4);
			cell.SetEquipCell(infos[i]);
			cells[i] = cell;
			RefreshEquip((EEquipSlotType)i);
		}
    	
    	return base.Init();
    }
    
    protected override void RegisterListener()
    {
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22011].BubbleEventHandler += EquipSlotUpdate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22013].BubbleEventHandler += EquipSlotUpdate;
    }

    protected override void RemoveListener()
    {
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22011].BubbleEventHandler -= EquipSlotUpdate;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[22013].BubbleEventHandler -= EquipSlotUpdate;
    }

    #region 事件
    private void EquipSlotUpdate(ProxyModelUpdateEvent bubbleevent)
    {
    	// curs[0] carries the player ID and curs[1] the equipment type as an sbyte, which is
    	// converted to the slot type that indexes the arrays.
    	if (bubbleevent.curs[0] != CtiPlayerManager.instance.HostPlayerID) return;
        EEquipSlotType type = AdaptUtility.AdaptEquipSlotType ((EquipmentType)(sbyte)bubbleevent.curs[1]);
    	RefreshEquip(type);
    }
    #endregion

    public void RefreshEquip (EEquipSlotType slotType) {
        FightScenePM pm = ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM();
        if (pm != null) {
            RemoteFightPlayerPM player;
            if (pm.remotePlayers.TryGetValue (CtiPlayerManager.instance.HostPlayerID, out player)) {
                var equipments = player.equipmentSlot;
                EquipmentPM equipment;
                // The slot type is converted back to the key of the player's equipmentSlot map. A
                // missing scene model, player or equipment leaves the cell unchanged.
                if (equipments.TryGetValue ((int)AdaptUtility.AdaptEquipSlotType(slotType), out equipment)) {
                    int value = (int)slotType;
                    infos[value].Adapt(equipment);
					cells[value].SetEquipCell(infos[value]);
                }
            }
        }
    }
	
    public override void Close()
    {
        for (int i = 0; i < infos.Length; i++ ) {
            infos[i].Release();
            infos[i] = null;
        }
    	base.Close();
    }
}
