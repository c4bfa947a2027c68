/*
 * Mirrors a player's equipment slots from the fight scene data onto the equipment wrapper on its
 * character model. Init needs the entity handler's ActorModel to exist, because it reads the
 * wrapper from there before refreshing every slot. Refreshes also run on Equipment_Init and on
 * local or remote equipment updates, which are filtered to this entity's uid. Each refresh
 * unequips the slot, then equips the stored item id if it is positive. Release removes the
 * listeners.
 */
using UnityEngine;
using Chiji.Game.Weapon;

using io.dranonix.chiji_protocol;
using Chiji.Game.Player;
using Chiji.Gameplay.Utilities;
using Chiji.Network;
using Chiji.cache.proxy_model;


public class CtiEquipmentModule : CtiBaseModule { // 目前主要是为了护甲和背包的功能实现的。
    private RenbetixCharacterEquipmentWrapper mEquipmentWrapper;

    public override void Init(CtiAbstractPlayer entity) //初始化
    {
        base.Init(entity);
        RegisterListener();

        mEquipmentWrapper = entity.entityHandler.ActorModel.GetComponent<RenbetixCharacterEquipmentWrapper>();
        mEquipmentWrapper.InitEquipment();

        InitEquipmenets();

    }

    private void InitEquipmenets() {
        // Walks slot values from 0 to just below E_EquipmentSlot_Max, converting each to an
        // EquipmentType before refreshing it.
        for (int i = 0; i < (int)EEquipSlotType.E_EquipmentSlot_Max; ++i) {
            UpdateEquip(AdaptUtility.AdaptEquipSlotType((EEquipSlotType)i));
        }
    }

    public void RegisterListener() { //注册事件
        // Both the local and the remote update events feed the same handler, which ignores events
        // for other uids.
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[(int)FightScenePMEvent.remotePlayer_equipment_update].BubbleEventHandler += OnEquipmentChange;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[(int)FightScenePMEvent.localPlayer_equipment_update].BubbleEventHandler += OnEquipmentChange;

        EventManager.instance.RegisterListener(EventID.Equipment_Init, InitEquipmenets);
    }

    public void RemoveListener() { // 移除监听
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[(int)FightScenePMEvent.remotePlayer_equipment_update].BubbleEventHandler -= OnEquipmentChange;
        ProxyModelManager.instance.chijiProxyModelHandler().eventHandlers[(int)FightScenePMEvent.localPlayer_equipment_update].BubbleEventHandler -= OnEquipmentChange;

        EventManager.instance.RemoveListener(EventID.Equipment_Init, InitEquipmenets);
    }

    public void Equip(int rid) {  //装备装备
        // An id of -1 means nothing to equip.
        if (rid == -1) {
            return;
        }
        CtiEquipmentDataBase data = Singleton<Chiji.Game.Data.ItemDataManager>.instance.GetItem(rid).mData as CtiEquipmentDataBase;
        Equip(data);
    }

    public void UnEquip(int rid) { //卸下装备
        CtiEquipmentDataBase data = Singleton<Chiji.Game.Data.ItemDataManager>.instance.GetItem(rid).mData as CtiEquipmentDataBase;
        UnEquip(data.meEquipmentType);
    }

    public void Equip(CtiEquipmentDataBase equipdata) //装备
    {
        if (mEquipmentWrapper != null) {
            mEquipmentWrapper.Equip(equipdata);
        }
    } 

    public void UnEquip(EquipmentType tt) //卸下；
    {
        if (mEquipmentWrapper != null) {
            mEquipmentWrapper.UnEquip(tt);
        }
    } 

    void OnEquipmentChange(ProxyModelUpdateEvent bubbleevent) { // bubbleevent: 外部改变
        // curs[0] carries the player's uid and curs[1] the slot type, which is narrowed through
        // sbyte before becoming an EquipmentType.
        if (bubbleevent.curs[0] == entity.entityUid) {
            int itemType = bubbleevent.curs[1];  // 装备类型
            UpdateEquip((EquipmentType)(sbyte)itemType);        
        }
    }

    void UpdateEquip(EquipmentType equipSlotType) { //装备更新
        RemoteFightPlayerPM mate;
        EquipmentPM equipment;
        // Nothing happens when the player or the slot is missing from the data. A slot whose rid
        // is 0 or less is left empty after the unequip.
        if (ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.TryGetValue(entity.entityUid, out mate)
            && mate.equipmentSlot.TryGetValue((int)equipSlotType, out equipment)) { // 先判断是否有这个装备类型
            UnEquip(equipSlotType);
            if (equipment.rid > 0) {
                Equip(equipment.rid);
            }
        }
    }

    public override void Release() { //释放
        RemoveListener();
        base.Release();
    }
}
