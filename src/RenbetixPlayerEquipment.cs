/*
 * Keeps one remote player's character equipment in step with proxy-model updates. Init subscribes
 * OnEquipmentChange to two equipment-update handlers, and Release removes the same two
 * subscriptions. SetCharacter picks the player id and the equipment wrapper on the character. On
 * an update for that player, the event's slot is unequipped, and if the slot's entry holds a
 * positive rid, that item's data is looked up in ItemDataManager and equipped.
 */
using Chiji.Network;
using UnityEngine;

using io.dranonix.chiji_protocol;
using Chiji.cache.proxy_model;
using Chiji.Game.Weapon;
using Chiji.Game.Data;

public class RenbetixPlayerEquipment 
{

    public GameObject mCharacterObj;
    /// <summary>
    /// Null when the character has no wrapper component; Equip and UnEquip then do nothing.
    /// </summary>
    RenbetixCharacterEquipmentWrapper mEquipmentWrapper;
    ProxyModelManager mProxyModelManager;
    int miPlayerID;
    public void Init()
    {
        mProxyModelManager = ProxyModelManager.instance;
        // Both update types share one callback, so Release must run to detach both.
        mProxyModelManager.chijiProxyModelHandler().eventHandlers[ProxyModelType.kFightScenePMRemotePlayerEquipmentUpdate].BubbleEventHandler += OnEquipmentChange;
        mProxyModelManager.chijiProxyModelHandler().eventHandlers[ProxyModelType.kFightScenePMRemotePlayerEquipmentUpdate_NoSkill].BubbleEventHandler += OnEquipmentChange;
    }

    public void Release()
    {
        mProxyModelManager.chijiProxyModelHandler().eventHandlers[ProxyModelType.kFightScenePMRemotePlayerEquipmentUpdate].BubbleEventHandler -= OnEquipmentChange;
        mProxyModelManager.chijiProxyModelHandler().eventHandlers[ProxyModelType.kFightScenePMRemotePlayerEquipmentUpdate_NoSkill].BubbleEventHandler -= OnEquipmentChange;
    }
    public void SetCharacter(GameObject obj, int uid)
    {
        mCharacterObj = obj;
        miPlayerID = uid;
        mEquipmentWrapper = mCharacterObj.GetComponent<RenbetixCharacterEquipmentWrapper>();
    }

    public void Equip(int rid)
    {
        // -1 marks no item, so nothing is looked up or equipped.
        if (rid == -1)
            return;
        CtiEquipmentDataBase equipdata = ItemDataManager.instance.GetItem(rid).mData as CtiEquipmentDataBase;
        Equip(equipdata);
    }
    public void UnEquip(int rid)
    {
        CtiEquipmentDataBase equipdata = ItemDataManager.instance.GetItem(rid).mData as CtiEquipmentDataBase;
        // Unequips by the slot type of the item's data, not by the rid itself.
        UnEquip(equipdata.meEquipmentType);
    }
	public void Equip(Chiji.Game.Weapon.CtiEquipmentDataBase equipdata)
    {
        if (mEquipmentWrapper != null)
            mEquipmentWrapper.Equip(equipdata);
    }

    public void UnEquip(io.dranonix.chiji_protocol.EquipmentType tt)
    {
        if (mEquipmentWrapper != null)
            mEquipmentWrapper.UnEquip(tt);
    }

    void OnEquipmentChange(Chiji.Network.ProxyModelUpdateEvent bubbleevent)
    {
        // curs[0] is read as the player id and curs[1] as the slot index. Events for other players
        // return here.
        if (bubbleevent.curs[0] != miPlayerID)
            return;
        FightScenePM fspm = ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM();
        RemoteFightPlayerPM pm;
        // An unknown player, or a slot missing from equipmentSlot, leaves the equipment unchanged.
        if ( fspm.remotePlayers.TryGetValue( miPlayerID, out pm ) )
        {
            int equipSlot = bubbleevent.curs[1];
			EquipmentPM equipmentPM;
            if (pm.equipmentSlot.TryGetValue(equipSlot, out equipmentPM))
            {
                // Clearing the slot first means an entry with rid 0 or less leaves it empty. For
                // example, slot 3 with rid 1205 unequips slot 3 and then equips 1205.
                UnEquip((EquipmentType)((sbyte)equipSlot));

                if(equipmentPM.rid > 0)
                    Equip(equipmentPM.rid);
            }
        }
    }
}
