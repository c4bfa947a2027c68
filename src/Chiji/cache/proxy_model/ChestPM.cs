/*
 * Keeps a client-side copy of a chest shop model that arrives as numbered field records: blood
 * loads a full snapshot and update applies incremental changes. Each record's FieldIndex selects
 * the member it writes. 29002–29007 belong to this model, and 29004/29005 address fields inside
 * one shop item. After a snapshot the instance registers itself in the handler's shared caches
 * under 29001, so it can only be found there once blood has run. Every handled change fetches a
 * pooled ProxyModelUpdateEvent, fills it, bubbles it to the listener keyed by the event type and
 * releases it, in that order.
 */
using System.Collections.Generic;
using Chiji.Network;
using Io.Dranonix.ChijiProtocol.Pb;


namespace Chiji.cache.proxy_model
{
  public class ChestPM: ProxyCache
  {
    /// <summary>
    /// Key under which this model sits in the shared caches map and the event type of the
    /// full-snapshot event; this model's field indices run just above it.
    /// </summary>
    private const int cacheId = 29001;
    /// <summary>
    /// Shop items keyed by rid. In blood the key comes from each item's 29004 record; in update,
    /// single-field edits look items up by Curs[0].
    /// </summary>
    public Dictionary<int, ChestShopItemPM> chestShopItems = new Dictionary<int, ChestShopItemPM>();
    public int chestShopFreshTime;
    public bool getChestTrigger;
    public bool getItemTrigger;

    /// <summary>
    /// Both maps are the handler's own instances, so listeners registered there are the ones every
    /// Bubble call here reaches.
    /// </summary>
    private Dictionary<int, ProxyModelUpdateListener> eventHandlers;
    private Dictionary<int, ProxyCache> caches;
    private ProxyModelHandler handler;

    public ChestPM (ProxyModelHandler pmHandler)
    {
      eventHandlers = pmHandler.eventHandlers;
      caches = pmHandler.caches;
      handler = pmHandler;
    }

    /// <summary>
    /// Applies a full snapshot; records with unknown field indices are ignored. A 29003 record
    /// carries one shop item as nested records, so three items arrive as three 29003 records. Items
    /// are added to whatever the dictionary already holds, and Dictionary.Add throws if a rid
    /// repeats.
    /// </summary>
    public void blood(Google.Protobuf.Collections.RepeatedField<Io.Dranonix.CommonProtocol.Pb.PMPackDTO.Types.PMDTO> data)
    {
      for (var i = 0; i < data.Count; i++)
      {
        var item = data[i];
        switch (item.FieldIndex)
        {
          case 29002:
            chestShopFreshTime = item.Value.VInt; 
          break;
          case 29003:
            var itemchestShopItems = chestShopItems_blood(item.Value.Data);
            chestShopItems.Add(itemchestShopItems.rid, itemchestShopItems);
          break;
          case 29006:
            getChestTrigger = item.Value.VBool; 
          break;
          case 29007:
            getItemTrigger = item.Value.VBool; 
          break;
        }
      }

      // Remove-then-Add replaces any instance already registered under 29001, since Add alone
      // would throw on an existing key.
      if (caches.ContainsKey (cacheId)) {
        caches.Remove (cacheId);
      }
      caches.Add (cacheId, this);

      // One event announces the whole model: eventType is cacheId and updateObj is this instance.
      // A listener must be registered for 29001 or the indexer throws KeyNotFoundException. The
      // event is released as soon as Bubble returns.
      var evt = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>( SmartPoolKey.PROXY_MODEL_UPDATE_EVENT, 4);
      evt.updateObj = this;
      evt.eventType = cacheId;
      eventHandlers[evt.eventType].Bubble (evt);
      evt.Release();
    }

    /// <summary>
    /// Builds one shop item from its nested records. 29004 sets rid, and 29005 parses the protobuf
    /// bytes into a ChestShopItemDTO; other indices are skipped.
    /// </summary>
    ChestShopItemPM chestShopItems_blood(Google.Protobuf.Collections.RepeatedField<Io.Dranonix.CommonProtocol.Pb.PMPackDTO.Types.PMDTO> data)
    {
      var dto = new ChestShopItemPM();
      
      for (var i = 0; i < data.Count; i++)
      {
        var item = data[i];
        switch (item.FieldIndex)
        {
          case 29004:
            dto.rid = item.Value.VInt;
          break;
          case 29005:
            dto.data = global::Io.Dranonix.ChijiProtocol.Pb.ChestShopItemDTO.Parser.ParseFrom(item.Value.VBytes);
          break;
        }
    }
      return dto;
    }
    global::Io.Dranonix.ChijiProtocol.Pb.ChestShopItemDTO chestShopItems_data_blood(Google.Protobuf.Collections.RepeatedField<Io.Dranonix.CommonProtocol.Pb.PMPackDTO.Types.PMDTO> data)
    {
      var dto = new global::Io.Dranonix.ChijiProtocol.Pb.ChestShopItemDTO();
      
      for (var i = 0; i < data.Count; i++)
      {
        var item = data[i];
        switch (item.FieldIndex)
        {
        }
    }
      return dto;
    }
    /// <summary>
    /// Applies change records in order and raises one pooled event per handled record. A record
    /// with an unknown FieldIndex is skipped without an event.
    /// </summary>
    public void update(Google.Protobuf.Collections.RepeatedField<Io.Dranonix.CommonProtocol.Pb.PMUpdatePackDTO.Types.PMUpdateDTO> data) {
      for (var _i = 0; _i < data.Count; _i++)
      {
        var _item = data[_i];
        switch (_item.FieldIndex)
        {
          case 29002:
            var _evt0 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(SmartPoolKey.PROXY_MODEL_UPDATE_EVENT, 4);
            chestShopFreshTime = _item.Value.VInt;
            _evt0.Value = _item.Value.VInt; _evt0.eventType = _item.FieldIndex; _evt0.updateWay = _item.Way; _evt0.curs = _item.Curs;
            _evt0.updateObj = chestShopFreshTime;
            eventHandlers[_evt0.eventType].Bubble (_evt0);
            _evt0.Release();
          break;
          case 29003:
            var _evt1 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(SmartPoolKey.PROXY_MODEL_UPDATE_EVENT, 4);
            // Way decides how the collection changes. Add inserts the item or replaces it by rid,
            // Remove deletes the key at the end of Curs (Curs = [5] drops key 5), and Update
            // clears the dictionary and rebuilds it from every entry in Data2. Any other Way
            // leaves the items unchanged but still raises the event.
            if(_item.Way == global::Io.Dranonix.CommonProtocol.Pb.PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Add){
              var itemchestShopItems = chestShopItems_blood(_item.Value.Data);
              if (chestShopItems.ContainsKey(itemchestShopItems.rid)) {
                chestShopItems.Remove(itemchestShopItems.rid);
              }
              chestShopItems.Add(itemchestShopItems.rid, itemchestShopItems);
            }else if(_item.Way == global::Io.Dranonix.CommonProtocol.Pb.PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Remove){
              chestShopItems.Remove(_item.Curs[_item.Curs.Count-1]);
            }else if(_item.Way == global::Io.Dranonix.CommonProtocol.Pb.PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Update){
              chestShopItems.Clear();
              for (var this_subcounter = 0; this_subcounter < _item.Value.Data2.Count; this_subcounter++)
              {
                var this_subdata = _item.Value.Data2[this_subcounter];
              var itemchestShopItems = chestShopItems_blood(this_subdata.Data);
              chestShopItems.Add(itemchestShopItems.rid, itemchestShopItems);
              }
            }
            // The event carries the whole dictionary rather than the changed item, plus Way and
            // Curs so listeners can tell what changed.
            _evt1.eventType = _item.FieldIndex; _evt1.updateWay = _item.Way; _evt1.curs = _item.Curs;
            _evt1.updateObj = chestShopItems;
            eventHandlers[_evt1.eventType].Bubble (_evt1);
            _evt1.Release();
          break;
          case 29004:
            var _evt2 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(SmartPoolKey.PROXY_MODEL_UPDATE_EVENT, 4);
            // Single-field edits inside one item use Curs[0] as the dictionary key. With Curs =
            // [5] and VInt 9, chestShopItems[5].rid becomes 9 while the entry stays under key 5.
            // If no item has that key, nothing changes and the event still bubbles without
            // updateObj being set here.
            if (chestShopItems.ContainsKey (_item.Curs[0])){
              chestShopItems[_item.Curs[0]].rid = _item.Value.VInt;
            }
            _evt2.Value = _item.Value.VInt; _evt2.eventType = _item.FieldIndex; _evt2.updateWay = _item.Way; _evt2.curs = _item.Curs;
            if (chestShopItems.ContainsKey (_item.Curs[0])){
              _evt2.updateObj = chestShopItems[_item.Curs[0]];
            }
            eventHandlers[_evt2.eventType].Bubble (_evt2);
            _evt2.Release();
          break;
          case 29005:
            var _evt3 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(SmartPoolKey.PROXY_MODEL_UPDATE_EVENT, 4);
            // Replaces the item's whole ChestShopItemDTO with one parsed from the record bytes.
            // Value is not assigned on this event, so listeners read the new data through
            // updateObj.
            if (chestShopItems.ContainsKey (_item.Curs[0])){
              chestShopItems[_item.Curs[0]].data = global::Io.Dranonix.ChijiProtocol.Pb.ChestShopItemDTO.Parser.ParseFrom(_item.Value.VBytes);
            }
            _evt3.eventType = _item.FieldIndex; _evt3.updateWay = _item.Way; _evt3.curs = _item.Curs;
            if (chestShopItems.ContainsKey (_item.Curs[0])){
              _evt3.updateObj = chestShopItems[_item.Curs[0]];
            }
            eventHandlers[_evt3.eventType].Bubble (_evt3);
            _evt3.Release();
          break;
          case 29006:
            var _evt4 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(SmartPoolKey.PROXY_MODEL_UPDATE_EVENT, 4);
            getChestTrigger = _item.Value.VBool;
            _evt4.Value = _item.Value.VBool; _evt4.eventType = _item.FieldIndex; _evt4.updateWay = _item.Way; _evt4.curs = _item.Curs;
            _evt4.updateObj = getChestTrigger;
            // Only the trigger records parse Attach: 29006 as GetChestDTO and 29007 as
            // GoodsExchangePackDTO, handed to listeners as attachData; blood does not read Attach.
            _evt4.attachData =  global::Io.Dranonix.ChijiProtocol.Pb.GetChestDTO.Parser.ParseFrom(_item.Attach);
            eventHandlers[_evt4.eventType].Bubble (_evt4);
            _evt4.Release();
          break;
          case 29007:
            var _evt5 = Chiji.resources.Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(SmartPoolKey.PROXY_MODEL_UPDATE_EVENT, 4);
            getItemTrigger = _item.Value.VBool;
            _evt5.Value = _item.Value.VBool; _evt5.eventType = _item.FieldIndex; _evt5.updateWay = _item.Way; _evt5.curs = _item.Curs;
            _evt5.updateObj = getItemTrigger;
            _evt5.attachData =  global::Io.Dranonix.ChijiProtocol.Pb.GoodsExchangePackDTO.Parser.ParseFrom(_item.Attach);
            eventHandlers[_evt5.eventType].Bubble (_evt5);
            _evt5.Release();
          break;
        }
      }
    }
  }
}
