/*
 * Holds the client's copy of four protobuf messages under cache id 25001 (shop data, recharge data
 * and an MD5 message for each) and notifies listeners when any of them changes. Each field is
 * decoded from the byte value of an incoming entry. blood applies a full packet, registers this
 * object in the shared caches map in place of any earlier one, and raises a single event keyed by
 * 25001 whose updateObj is the object itself. update applies a change packet and raises a separate
 * event per field, keyed by indices 25002 to 25005 and carrying the newly parsed message.
 */
using Chiji;
using Chiji.Network;
using Google.Protobuf.Collections;
using Io.Dranonix.ChijiProtocol.Pb;
using Io.Dranonix.CommonProtocol.Pb;
using System.Collections.Generic;

namespace Chiji.cache.proxy_model {
  public class ShopPM : ProxyCache {
    /// <summary>
    /// Used as both the caches key and the event type of the full-load event; the field indices
    /// 25002 to 25005 follow it.
    /// </summary>
    private const int cacheId = 25001;
    private Dictionary<int, ProxyModelUpdateListener> eventHandlers;
    private Dictionary<int, ProxyCache> caches;
    private ProxyModelHandler handler;
    /// <summary>
    /// Each field starts as an empty message, so readers see empty data rather than null before
    /// blood or update has set it.
    /// </summary>
    public ShopItems_MD5_DTO shopDataMD5 = new ShopItems_MD5_DTO();
    public ShopItemsDTO shopData = new ShopItemsDTO();
    public RechargeItems_MD5_DTO rechargeDataMD5 = new RechargeItems_MD5_DTO();
    public RechargeItemsDTO rechargeData = new RechargeItemsDTO();

    public ShopPM(ProxyModelHandler pmHandler) {
      this.eventHandlers = pmHandler.eventHandlers;
      this.caches = pmHandler.caches;
      this.handler = pmHandler;
    }

    public void blood(RepeatedField<PMPackDTO.Types.PMDTO> data) {
      for (int i = 0; i < data.Count; i++) {
        PMPackDTO.Types.PMDTO pm = data [i];
        // Unknown indices are ignored, fields the packet omits keep their previous message, and if
        // an index repeats, the later entry wins.
        switch (pm.FieldIndex) {
          case 25002:
            // ParseFrom builds a new message each time; the field is re-pointed rather than
            // merged, so code holding the old reference keeps the old data.
            shopDataMD5 = ShopItems_MD5_DTO.Parser.ParseFrom (pm.Value.VBytes);
            break;
          case 25003:
            shopData = ShopItemsDTO.Parser.ParseFrom (pm.Value.VBytes);
            break;
          case 25004:
            rechargeDataMD5 = RechargeItems_MD5_DTO.Parser.ParseFrom (pm.Value.VBytes);
            break;
          case 25005:
            rechargeData = RechargeItemsDTO.Parser.ParseFrom (pm.Value.VBytes);
            break;
        }
      }
      // Dictionary.Add throws on a duplicate key, so an earlier registration under 25001 is
      // removed before this instance is added.
      if (caches.ContainsKey (cacheId)) {
        caches.Remove (cacheId);
      }
      caches.Add (cacheId, this);
      ProxyModelUpdateEvent pmEvent = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
      pmEvent.updateObj = this;
      pmEvent.eventType = cacheId;
      // Throws KeyNotFoundException if no listener is registered for the cache id.
      eventHandlers [pmEvent.eventType].Bubble (pmEvent);
      // Release is paired with the Fetch above and runs right after Bubble returns.
      pmEvent.Release ();
    }

    private ShopItems_MD5_DTO shopDataMD5_blood(RepeatedField<PMPackDTO.Types.PMDTO> data) {
      ShopItems_MD5_DTO pmObj = new ShopItems_MD5_DTO ();
      for (int i = 0; i < data.Count; i++) {
      PMPackDTO.Types.PMDTO pm = data [i];
        switch (pm.FieldIndex) {}
      }
      return pmObj;
    }

    private ShopItemsDTO shopData_blood(RepeatedField<PMPackDTO.Types.PMDTO> data) {
      ShopItemsDTO pmObj = new ShopItemsDTO ();
      for (int i = 0; i < data.Count; i++) {
      PMPackDTO.Types.PMDTO pm = data [i];
        switch (pm.FieldIndex) {}
      }
      return pmObj;
    }

    private RechargeItems_MD5_DTO rechargeDataMD5_blood(RepeatedField<PMPackDTO.Types.PMDTO> data) {
      RechargeItems_MD5_DTO pmObj = new RechargeItems_MD5_DTO ();
      for (int i = 0; i < data.Count; i++) {
      PMPackDTO.Types.PMDTO pm = data [i];
        switch (pm.FieldIndex) {}
      }
      return pmObj;
    }

    private RechargeItemsDTO rechargeData_blood(RepeatedField<PMPackDTO.Types.PMDTO> data) {
      RechargeItemsDTO pmObj = new RechargeItemsDTO ();
      for (int i = 0; i < data.Count; i++) {
      PMPackDTO.Types.PMDTO pm = data [i];
        switch (pm.FieldIndex) {}
      }
      return pmObj;
    }

    public void update(RepeatedField<PMUpdatePackDTO.Types.PMUpdateDTO> data) {
      for (int i = 0; i < data.Count; i++) {
      PMUpdatePackDTO.Types.PMUpdateDTO pm = data [i];
        // Each recognised entry fetches its own pooled event, so a packet with three changed
        // fields bubbles three events in packet order.
        switch (pm.FieldIndex) {
          case 25002: {
              ProxyModelUpdateEvent pmEvent = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
              // If the bytes fail to parse, ParseFrom throws and shopDataMD5 keeps its earlier
              // message.
              shopDataMD5 = ShopItems_MD5_DTO.Parser.ParseFrom (pm.Value.VBytes);
              // No Value is set for these message fields; the parsed message goes out in
              // updateObj, and the event type equals the field index, so only that field's
              // listener receives it.
              pmEvent.eventType = pm.FieldIndex;
              pmEvent.updateWay = pm.Way;
              pmEvent.curs = pm.Curs;
              pmEvent.updateObj = shopDataMD5;
              // Throws KeyNotFoundException when no listener exists for this field index; fields
              // already handled earlier in the loop stay applied.
              eventHandlers [pmEvent.eventType].Bubble (pmEvent);
              // Returned with Release right after Bubble, matching the Fetch at the top of the
              // case.
              pmEvent.Release ();
              break;
            }
          case 25003: {
              ProxyModelUpdateEvent pmEvent = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
              shopData = ShopItemsDTO.Parser.ParseFrom (pm.Value.VBytes);
              pmEvent.eventType = pm.FieldIndex;
              pmEvent.updateWay = pm.Way;
              pmEvent.curs = pm.Curs;
              pmEvent.updateObj = shopData;
              eventHandlers [pmEvent.eventType].Bubble (pmEvent);
              pmEvent.Release ();
              break;
            }
          case 25004: {
              ProxyModelUpdateEvent pmEvent = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
              rechargeDataMD5 = RechargeItems_MD5_DTO.Parser.ParseFrom (pm.Value.VBytes);
              pmEvent.eventType = pm.FieldIndex;
              pmEvent.updateWay = pm.Way;
              pmEvent.curs = pm.Curs;
              pmEvent.updateObj = rechargeDataMD5;
              eventHandlers [pmEvent.eventType].Bubble (pmEvent);
              pmEvent.Release ();
              break;
            }
          case 25005: {
              ProxyModelUpdateEvent pmEvent = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
              rechargeData = RechargeItemsDTO.Parser.ParseFrom (pm.Value.VBytes);
              pmEvent.eventType = pm.FieldIndex;
              pmEvent.updateWay = pm.Way;
              pmEvent.curs = pm.Curs;
              pmEvent.updateObj = rechargeData;
              eventHandlers [pmEvent.eventType].Bubble (pmEvent);
              pmEvent.Release ();
              break;
            }
        }
      }
    }
  }
}
