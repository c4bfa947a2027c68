/*
 * Mirrors one fighting player's state on the client, including a backpack of items keyed by item
 * uid, and notifies listeners of every change. blood applies a full snapshot. Nested snapshot
 * entries are turned into a new BackpackPM by backpack_blood, and each item inside it is built by
 * backpack_items_blood. After that, blood registers this object in the shared caches dictionary
 * and raises one event keyed by cacheId. update applies deltas one field at a time. Each delta
 * raises an event keyed by its field index: scalars are overwritten, the item collection can be
 * added to, removed from or rebuilt, and single item fields are addressed through the delta's
 * cursor.
 */
using Io.Dranonix.CommonProtocol.Pb;
using Chiji.cache.pm;
using System.Collections.Generic;
using Chiji.Network;

namespace Chiji.cache.proxy_model
{
    public class FightPlayerPM : ProxyCache
    {
        private ProxyModelHandler handler;
        public int uid;
        
        public int rid;
        
        /// <summary>
        /// Starts as an empty backpack so update can write load values or items before any snapshot
        /// has replaced it.
        /// </summary>
        public BackpackPM backpack = new BackpackPM();
        
        public bool useItem_ACK = default(bool);
        
        public bool weaponReload_ACK = default(bool);
        
        public int energy = default(int);
        
        public int hp = default(int);
        /// <summary>
        /// Key for this object in the shared caches dictionary and the event type of the
        /// whole-object notification; field deltas use their own indexes, 23002 to 23020.
        /// </summary>
        private const int cacheId = 23001;
        public float moveVelocityPlus = 0.0f;
        
        public bool firstAid_ACK = default(bool);
        
        public bool startFirstAid = default(bool);
        
        public Google.Protobuf.Collections.RepeatedField<int> teamMembers = new Google.Protobuf.Collections.RepeatedField<int>();
        
        public int killCount = default(int);
        
        public int skillCooldown = default(int);
        
        private Dictionary<int, ProxyModelUpdateListener> eventHandlers;
        
        private Dictionary<int, ProxyCache> caches;
        
        /// <summary>
        /// Shares the handler's listener and cache dictionaries by reference, so the handler must
        /// have them created before any proxy model is constructed.
        /// </summary>
        public FightPlayerPM(ProxyModelHandler pmHandler)
        {
            eventHandlers = pmHandler.eventHandlers;
            caches = pmHandler.caches;
            this.handler = pmHandler;
        }
        
        /// <summary>
        /// Applies a full snapshot. Fields missing from it keep their current values, and unknown
        /// field indexes are skipped. The backpack is replaced only when its entry 23004 is
        /// present, and then the replacement is a completely new object.
        /// </summary>
        public void blood(Google.Protobuf.Collections.RepeatedField<PMPackDTO.Types.PMDTO> data)
        {
            for (var i = 0; i < data.Count; i++)
            {
                var up = data[i];
                switch (up.FieldIndex)
                {
                    case 23002:
                        uid = up.Value.VInt;
                        break;
                    case 23003:
                        rid = up.Value.VInt;
                        break;
                    case 23004:
                        // The backpack entry carries no scalar value; its Data holds a nested list
                        // of entries that is decoded with the same field-index scheme.
                        backpack = backpack_blood(up.Value.Data);
                        break;
                    case 23011:
                        useItem_ACK = up.Value.VBool;
                        break;
                    case 23012:
                        weaponReload_ACK = up.Value.VBool;
                        break;
                    case 23013:
                        energy = up.Value.VInt;
                        break;
                    case 23014:
                        hp = up.Value.VInt;
                        break;
                    case 23015:
                        moveVelocityPlus = up.Value.VFloat;
                        break;
                    case 23016:
                        teamMembers = up.Value.VInts;
                        break;
                    case 23017:
                        firstAid_ACK = up.Value.VBool;
                        break;
                    case 23018:
                        startFirstAid = up.Value.VBool;
                        break;
                    case 23019:
                        killCount = up.Value.VInt;
                        break;
                    case 23020:
                        skillCooldown = up.Value.VInt;
                        break;
                }
            }
        
            // Dictionary.Add throws on a duplicate key, so a second snapshot removes the old
            // registration first; cacheId then maps to this instance.
            if (caches.ContainsKey(cacheId))
            {
                caches.Remove(cacheId);
        
            }
            caches.Add(cacheId, this);
            // Pooled event, released right after dispatch; the listener registered under cacheId
            // must exist or the indexer throws KeyNotFoundException.
            var _event = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>((byte)32, (ushort)4);
            _event.updateObj = this;
            _event.eventType = cacheId;
            eventHandlers[_event.eventType].Bubble(_event);
            _event.Release();
        
        }
        
        /// <summary>
        /// Builds a new backpack rather than patching the current one, so items of the previous
        /// backpack do not carry over. Each 23007 entry is one item; if two items in one snapshot
        /// share a uid, Dictionary.Add throws ArgumentException and the rest of the snapshot is
        /// abandoned.
        /// </summary>
        private BackpackPM backpack_blood(Google.Protobuf.Collections.RepeatedField<PMPackDTO.Types.PMDTO> data)
         {
             var pm = new BackpackPM();
             for (var i = 0; i < data.Count; i++)
             {
                 var up = data[i];
                 switch (up.FieldIndex)
                 {
                     case 23005:
                         pm.maxLoad = up.Value.VFloat;
                         break;
                     case 23006:
                         pm.currentLoad = up.Value.VFloat;
                         break;
                     case 23007:
                         var itemsItem = backpack_items_blood(up.Value.Data);
                         pm.items.Add(itemsItem.uid, itemsItem);
                         break;
                 }
             }
             return pm;
         }
         
        /// <summary>
        /// Fields absent from an item's nested entries stay at ItemPM's defaults, so an item
        /// without 23008 is keyed under whatever uid ItemPM starts with.
        /// </summary>
        private ItemPM backpack_items_blood(Google.Protobuf.Collections.RepeatedField<PMPackDTO.Types.PMDTO> data)
         {
             var pm = new ItemPM();
             for (var i = 0; i < data.Count; i++)
             {
                 var up = data[i];
                 switch (up.FieldIndex)
                 {
                     case 23008:
                         pm.uid = up.Value.VInt;
                         break;
                     case 23009:
                         pm.rid = up.Value.VInt;
                         break;
                     case 23010:
                         pm.count = up.Value.VInt;
                         break;
                 }
             }
             return pm;
         }
        
        /// <summary>
        /// Applies deltas in order, so a later delta in the same list sees the effect of an earlier
        /// one. For example, a 23004 backpack rebuild followed by a 23010 count change patches the
        /// new backpack. Each case raises its own event; a missing listener for a field index
        /// throws and stops the remaining deltas.
        /// </summary>
        public void update(Google.Protobuf.Collections.RepeatedField<PMUpdatePackDTO.Types.PMUpdateDTO> data)
        {
            for (var i = 0; i < data.Count; i++)
            {
                var up = data[i];
                switch (up.FieldIndex)
                {
                    case 23002:
                {
                    var _event = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>((byte)32, (ushort)4);
                    uid = up.Value.VInt;
                    // Scalar cases put the raw wire value in Value and the just-stored field in
                    // updateObj, so listeners can read either one.
                    _event.Value = up.Value.VInt;
                    _event.eventType = up.FieldIndex;
                    _event.updateWay = up.Way;
                    _event.curs = up.Curs;
                    _event.updateObj = uid;
                    eventHandlers[_event.eventType].Bubble(_event);
                    ((ISmartObj)_event).Release();
                }
                                  break;
                    case 23003:
                {
                    var _event = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>((byte)32, (ushort)4);
                    rid = up.Value.VInt;
                    _event.Value = up.Value.VInt;
                    _event.eventType = up.FieldIndex;
                    _event.updateWay = up.Way;
                    _event.curs = up.Curs;
                    _event.updateObj = rid;
                    eventHandlers[_event.eventType].Bubble(_event);
                    ((ISmartObj)_event).Release();
                }
                                  break;
                    case 23004:
                {
                    var _event = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>((byte)32, (ushort)4);
                    // Replaces the whole backpack from nested data, firing only the 23004 event;
                    // listeners on 23005 to 23010 are not notified of the item or load values it
                    // brings in.
                    backpack = backpack_blood(up.Value.Data);
                    _event.eventType = up.FieldIndex;
                    _event.updateWay = up.Way;
                    _event.curs = up.Curs;
                    _event.updateObj = backpack;
                    eventHandlers[_event.eventType].Bubble(_event);
                    ((ISmartObj)_event).Release();
                }
                                  break;
                    case 23005:
                {
                    var _event = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>((byte)32, (ushort)4);
                    // Load values are written into the existing backpack in place, and the event
                    // hands over the backpack itself rather than just the number.
                    backpack.maxLoad = up.Value.VFloat;
                    _event.Value = up.Value.VFloat;
                    _event.eventType = up.FieldIndex;
                    _event.updateWay = up.Way;
                    _event.curs = up.Curs;
                    _event.updateObj = backpack;
                    eventHandlers[_event.eventType].Bubble(_event);
                    ((ISmartObj)_event).Release();
                }
                                  break;
                    case 23006:
                {
                    var _event = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>((byte)32, (ushort)4);
                    backpack.currentLoad = up.Value.VFloat;
                    _event.Value = up.Value.VFloat;
                    _event.eventType = up.FieldIndex;
                    _event.updateWay = up.Way;
                    _event.curs = up.Curs;
                    _event.updateObj = backpack;
                    eventHandlers[_event.eventType].Bubble(_event);
                    ((ISmartObj)_event).Release();
                }
                                  break;
                    case 23007:
                {
                    var _event = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>((byte)32, (ushort)4);
                    // Add behaves as an upsert: an item whose uid is already present is removed
                    // first, so Dictionary.Add does not throw and the new item replaces the old
                    // one.
                    if (up.Way == PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Add)
                    {
                        var itemsItem = backpack_items_blood(up.Value.Data);
                        if (backpack.items.ContainsKey(itemsItem.uid))
                        {
                            backpack.items.Remove(itemsItem.uid);
                        
                        }
                        backpack.items.Add(itemsItem.uid, itemsItem);
                    }
                    else if (up.Way == PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Remove)
                    {
                        // The key is the last cursor element. For example, Curs [4, 12] removes
                        // the item with uid 12; Dictionary.Remove on an absent key returns false
                        // and does nothing.
                        backpack.items.Remove(up.Curs[up.Curs.Count - 1]);
                    }
                    else if (up.Way == PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Update)
                    {
                        // Update rebuilds the whole collection: it clears every item, then decodes
                        // each Data2 entry's nested Data as one item. A uid repeated within Data2
                        // makes Add throw after the clear, leaving the backpack partly filled.
                        backpack.items.Clear();
                        for (var j = 0; j < up.Value.Data2.Count; j++)
                        {
                            var itemsItem = backpack_items_blood(up.Value.Data2[j].Data);
                            backpack.items.Add(itemsItem.uid, itemsItem);
                        }
                    }
                    _event.eventType = up.FieldIndex;
                    _event.updateWay = up.Way;
                    _event.curs = up.Curs;
                    _event.updateObj = backpack;
                    eventHandlers[_event.eventType].Bubble(_event);
                    ((ISmartObj)_event).Release();
                }
                                  break;
                    case 23008:
                {
                    var _event = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>((byte)32, (ushort)4);
                    // Item field deltas address the item through the first cursor element as its
                    // dictionary key. An empty Curs makes the indexer throw, and an unknown key
                    // skips the write.
                    if (backpack.items.ContainsKey(up.Curs[0])) {
                        backpack.items[up.Curs[0]].uid = up.Value.VInt;
                    }
                    _event.Value = up.Value.VInt;
                    _event.eventType = up.FieldIndex;
                    _event.updateWay = up.Way;
                    _event.curs = up.Curs;
                    // When the item is absent, this code leaves updateObj unassigned, so listeners
                    // on item fields should check it before use.
                    if (backpack.items.ContainsKey(up.Curs[0])) {
                        _event.updateObj = backpack.items[up.Curs[0]];
                    }
                    eventHandlers[_event.eventType].Bubble(_event);
                    ((ISmartObj)_event).Release();
                }
                                  break;
                    case 23009:
                {
                    var _event = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>((byte)32, (ushort)4);
                    // Same cursor rule as 23008: Curs [7] writes rid into the item stored under
                    // key 7, if present.
                    if (backpack.items.ContainsKey(up.Curs[0])) {
                        backpack.items[up.Curs[0]].rid = up.Value.VInt;
                    }
                    _event.Value = up.Value.VInt;
                    _event.eventType = up.FieldIndex;
                    _event.updateWay = up.Way;
                    _event.curs = up.Curs;
                    if (backpack.items.ContainsKey(up.Curs[0])) {
                        _event.updateObj = backpack.items[up.Curs[0]];
                    }
                    eventHandlers[_event.eventType].Bubble(_event);
                    ((ISmartObj)_event).Release();
                }
                                  break;
                    case 23010:
                {
                    var _event = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>((byte)32, (ushort)4);
                    // Same cursor rule again, here for the item's count.
                    if (backpack.items.ContainsKey(up.Curs[0])) {
                        backpack.items[up.Curs[0]].count = up.Value.VInt;
                    }
                    _event.Value = up.Value.VInt;
                    _event.eventType = up.FieldIndex;
                    _event.updateWay = up.Way;
                    _event.curs = up.Curs;
                    if (backpack.items.ContainsKey(up.Curs[0])) {
                        _event.updateObj = backpack.items[up.Curs[0]];
                    }
                    eventHandlers[_event.eventType].Bubble(_event);
                    ((ISmartObj)_event).Release();
                }
                                  break;
                    case 23011:
                {
                    var _event = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>((byte)32, (ushort)4);
                    // Boolean acknowledgement flags follow the scalar pattern: the field is
                    // overwritten, and the value goes out both as Value and as updateObj.
                    useItem_ACK = up.Value.VBool;
                    _event.Value = up.Value.VBool;
                    _event.eventType = up.FieldIndex;
                    _event.updateWay = up.Way;
                    _event.curs = up.Curs;
                    _event.updateObj = useItem_ACK;
                    eventHandlers[_event.eventType].Bubble(_event);
                    ((ISmartObj)_event).Release();
                }
                                  break;
                    case 23012:
                {
                    var _event = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>((byte)32, (ushort)4);
                    weaponReload_ACK = up.Value.VBool;
                    _event.Value = up.Value.VBool;
                    _event.eventType = up.FieldIndex;
                    _event.updateWay = up.Way;
                    _event.curs = up.Curs;
                    _event.updateObj = weaponReload_ACK;
                    eventHandlers[_event.eventType].Bubble(_event);
                    ((ISmartObj)_event).Release();
                }
                                  break;
                    case 23013:
                {
                    var _event = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>((byte)32, (ushort)4);
                    energy = up.Value.VInt;
                    _event.Value = up.Value.VInt;
                    _event.eventType = up.FieldIndex;
                    _event.updateWay = up.Way;
                    _event.curs = up.Curs;
                    _event.updateObj = energy;
                    eventHandlers[_event.eventType].Bubble(_event);
                    ((ISmartObj)_event).Release();
                }
                                  break;
                    case 23014:
                {
                    var _event = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>((byte)32, (ushort)4);
                    hp = up.Value.VInt;
                    _event.Value = up.Value.VInt;
                    _event.eventType = up.FieldIndex;
                    _event.updateWay = up.Way;
                    _event.curs = up.Curs;
                    _event.updateObj = hp;
                    eventHandlers[_event.eventType].Bubble(_event);
                    ((ISmartObj)_event).Release();
                }
                                  break;
                    case 23015:
                {
                    var _event = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>((byte)32, (ushort)4);
                    moveVelocityPlus = up.Value.VFloat;
                    _event.Value = up.Value.VFloat;
                    _event.eventType = up.FieldIndex;
                    _event.updateWay = up.Way;
                    _event.curs = up.Curs;
                    _event.updateObj = moveVelocityPlus;
                    eventHandlers[_event.eventType].Bubble(_event);
                    ((ISmartObj)_event).Release();
                }
                                  break;
                    case 23016:
                {
                    var _event = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>((byte)32, (ushort)4);
                    // The list field is assigned as a whole, and only updateObj carries it; Value
                    // is not set for this case.
                    teamMembers = up.Value.VInts;
                    _event.eventType = up.FieldIndex;
                    _event.updateWay = up.Way;
                    _event.curs = up.Curs;
                    _event.updateObj = teamMembers;
                    eventHandlers[_event.eventType].Bubble(_event);
                    ((ISmartObj)_event).Release();
                }
                                  break;
                    case 23017:
                {
                    var _event = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>((byte)32, (ushort)4);
                    firstAid_ACK = up.Value.VBool;
                    _event.Value = up.Value.VBool;
                    _event.eventType = up.FieldIndex;
                    _event.updateWay = up.Way;
                    _event.curs = up.Curs;
                    _event.updateObj = firstAid_ACK;
                    eventHandlers[_event.eventType].Bubble(_event);
                    ((ISmartObj)_event).Release();
                }
                                  break;
                    case 23018:
                {
                    var _event = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>((byte)32, (ushort)4);
                    startFirstAid = up.Value.VBool;
                    _event.Value = up.Value.VBool;
                    _event.eventType = up.FieldIndex;
                    _event.updateWay = up.Way;
                    _event.curs = up.Curs;
                    _event.updateObj = startFirstAid;
                    eventHandlers[_event.eventType].Bubble(_event);
                    ((ISmartObj)_event).Release();
                }
                                  break;
                    case 23019:
                {
                    var _event = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>((byte)32, (ushort)4);
                    killCount = up.Value.VInt;
                    _event.Value = up.Value.VInt;
                    _event.eventType = up.FieldIndex;
                    _event.updateWay = up.Way;
                    _event.curs = up.Curs;
                    _event.updateObj = killCount;
                    eventHandlers[_event.eventType].Bubble(_event);
                    ((ISmartObj)_event).Release();
                }
                                  break;
                    case 23020:
                {
                    var _event = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>((byte)32, (ushort)4);
                    // Last handled field index; deltas with any other index fall through the
                    // switch without changing state or raising an event.
                    skillCooldown = up.Value.VInt;
                    _event.Value = up.Value.VInt;
                    _event.eventType = up.FieldIndex;
                    _event.updateWay = up.Way;
                    _event.curs = up.Curs;
                    _event.updateObj = skillCooldown;
                    eventHandlers[_event.eventType].Bubble(_event);
                    ((ISmartObj)_event).Release();
                }
                                  break;
                }
            }
        }
        
        
    }
}
