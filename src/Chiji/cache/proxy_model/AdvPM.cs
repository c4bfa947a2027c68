/*
 * Keeps the client's copy of four values under cache id 33001 (two ints and two protobuf messages)
 * and tells listeners when they change. blood takes a full packet, overwrites each field it names,
 * registers this object in the shared caches map and raises one event keyed by the cache id that
 * carries the whole object. update takes a change packet and raises one event per recognised
 * field, keyed by that field's index. Both methods use the listener and cache dictionaries taken
 * from the ProxyModelHandler in the constructor.
 */
using Chiji;
using Chiji.Network;
using Google.Protobuf.Collections;
using Io.Dranonix.ChijiProtocol.Pb;
using Io.Dranonix.CommonProtocol.Pb;
using System.Collections.Generic;

namespace Chiji.cache.proxy_model {
  public class AdvPM : ProxyCache {
    /// <summary>
    /// Key for both the caches entry and the whole-object event raised by blood; the field indices
    /// 33002 to 33005 follow it.
    /// </summary>
    private const int cacheId = 33001;
    private Dictionary<int, ProxyModelUpdateListener> eventHandlers;
    private Dictionary<int, ProxyCache> caches;
    private ProxyModelHandler handler;
    public int advDailyCount;
    public int advNextTime;
    public GoodsExchangePackDTO advResultTrigger = new GoodsExchangePackDTO();
    public AdvDataDTO advData = new AdvDataDTO();

    public AdvPM(ProxyModelHandler pmHandler) {
      this.eventHandlers = pmHandler.eventHandlers;
      this.caches = pmHandler.caches;
      this.handler = pmHandler;
    }

    public void blood(RepeatedField<PMPackDTO.Types.PMDTO> data) {
      for (int i = 0; i < data.Count; i++) {
        PMPackDTO.Types.PMDTO pm = data [i];
        // Entries name their field by FieldIndex. Indices with no case are skipped, fields the
        // packet omits keep their earlier values, and a repeated index leaves the last entry's
        // value.
        switch (pm.FieldIndex) {
          case 33002:
            advDailyCount = pm.Value.VInt;
            break;
          case 33003:
            advNextTime = pm.Value.VInt;
            break;
          case 33004:
            // Byte fields are parsed into a new message that replaces the old reference rather
            // than merging into it, so anyone holding the old object still sees the old data.
            advResultTrigger = GoodsExchangePackDTO.Parser.ParseFrom (pm.Value.VBytes);
            break;
          case 33005:
            advData = AdvDataDTO.Parser.ParseFrom (pm.Value.VBytes);
            break;
        }
      }
      // Dictionary.Add throws on an existing key, so any earlier entry is removed first; a second
      // blood call therefore replaces the registration with this instance.
      if (caches.ContainsKey (cacheId)) {
        caches.Remove (cacheId);
      }
      caches.Add (cacheId, this);
      ProxyModelUpdateEvent pmEvent = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
      pmEvent.updateObj = this;
      pmEvent.eventType = cacheId;
      // The dictionary indexer throws KeyNotFoundException if no listener is registered under the
      // cache id.
      eventHandlers [pmEvent.eventType].Bubble (pmEvent);
      // Release is paired with the Fetch above and runs as soon as Bubble returns.
      pmEvent.Release ();
    }

    private GoodsExchangePackDTO advResultTrigger_blood(RepeatedField<PMPackDTO.Types.PMDTO> data) {
      GoodsExchangePackDTO pmObj = new GoodsExchangePackDTO ();
      for (int i = 0; i < data.Count; i++) {
      PMPackDTO.Types.PMDTO pm = data [i];
        switch (pm.FieldIndex) {}
      }
      return pmObj;
    }

    private AdvDataDTO advData_blood(RepeatedField<PMPackDTO.Types.PMDTO> data) {
      AdvDataDTO pmObj = new AdvDataDTO ();
      for (int i = 0; i < data.Count; i++) {
      PMPackDTO.Types.PMDTO pm = data [i];
        switch (pm.FieldIndex) {}
      }
      return pmObj;
    }

    public void update(RepeatedField<PMUpdatePackDTO.Types.PMUpdateDTO> data) {
      for (int i = 0; i < data.Count; i++) {
      PMUpdatePackDTO.Types.PMUpdateDTO pm = data [i];
        // Unlike blood, update leaves caches untouched and raises one event per recognised entry,
        // keyed by the field index, so a listener must exist for each of 33002 to 33005 that
        // arrives.
        switch (pm.FieldIndex) {
          case 33002: {
              ProxyModelUpdateEvent pmEvent = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
              advDailyCount = pm.Value.VInt;
              // Int fields put the new number in both Value and updateObj, and Way and Curs are
              // copied from the entry unchanged.
              pmEvent.Value = pm.Value.VInt;
              pmEvent.eventType = pm.FieldIndex;
              pmEvent.updateWay = pm.Way;
              pmEvent.curs = pm.Curs;
              pmEvent.updateObj = advDailyCount;
              eventHandlers [pmEvent.eventType].Bubble (pmEvent);
              pmEvent.Release ();
              break;
            }
          case 33003: {
              ProxyModelUpdateEvent pmEvent = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
              advNextTime = pm.Value.VInt;
              pmEvent.Value = pm.Value.VInt;
              pmEvent.eventType = pm.FieldIndex;
              pmEvent.updateWay = pm.Way;
              pmEvent.curs = pm.Curs;
              pmEvent.updateObj = advNextTime;
              eventHandlers [pmEvent.eventType].Bubble (pmEvent);
              pmEvent.Release ();
              break;
            }
          case 33004: {
              ProxyModelUpdateEvent pmEvent = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
              // Message fields set no Value; listeners get the freshly parsed object only through
              // updateObj.
              advResultTrigger = GoodsExchangePackDTO.Parser.ParseFrom (pm.Value.VBytes);
              pmEvent.eventType = pm.FieldIndex;
              pmEvent.updateWay = pm.Way;
              pmEvent.curs = pm.Curs;
              pmEvent.updateObj = advResultTrigger;
              eventHandlers [pmEvent.eventType].Bubble (pmEvent);
              pmEvent.Release ();
              break;
            }
          case 33005: {
              ProxyModelUpdateEvent pmEvent = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
              advData = AdvDataDTO.Parser.ParseFrom (pm.Value.VBytes);
              pmEvent.eventType = pm.FieldIndex;
              pmEvent.updateWay = pm.Way;
              pmEvent.curs = pm.Curs;
              pmEvent.updateObj = advData;
              eventHandlers [pmEvent.eventType].Bubble (pmEvent);
              pmEvent.Release ();
              break;
            }
        }
      }
    }
  }
}
