/*
 * Tracks one boolean flag under cache id 30001 and tells listeners about it. blood loads the flag
 * from a full packet, registers this object in the shared caches map and raises one event keyed by
 * 30001. update raises an event keyed by field index 30002 that also carries a MarqueeDTO parsed
 * from the entry's attach bytes.
 */
using Chiji;
using Chiji.Network;
using Google.Protobuf.Collections;
using Io.Dranonix.ChijiProtocol.Pb;
using Io.Dranonix.CommonProtocol.Pb;
using System.Collections.Generic;

namespace Chiji.cache.proxy_model {
  public class GameSystemPM : ProxyCache {
    private const int cacheId = 30001;
    private Dictionary<int, ProxyModelUpdateListener> eventHandlers;
    private Dictionary<int, ProxyCache> caches;
    private ProxyModelHandler handler;
    public bool marqueeTrigger;

    public GameSystemPM(ProxyModelHandler pmHandler) {
      this.eventHandlers = pmHandler.eventHandlers;
      this.caches = pmHandler.caches;
      this.handler = pmHandler;
    }

    public void blood(RepeatedField<PMPackDTO.Types.PMDTO> data) {
      for (int i = 0; i < data.Count; i++) {
        PMPackDTO.Types.PMDTO pm = data [i];
        switch (pm.FieldIndex) {
          case 30002:
            marqueeTrigger = pm.Value.VBool;
            break;
        }
      }
      // Removed before Add because Dictionary.Add throws on a duplicate key, so repeated blood
      // calls leave exactly one entry for 30001.
      if (caches.ContainsKey (cacheId)) {
        caches.Remove (cacheId);
      }
      caches.Add (cacheId, this);
      ProxyModelUpdateEvent pmEvent = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
      pmEvent.updateObj = this;
      pmEvent.eventType = cacheId;
      eventHandlers [pmEvent.eventType].Bubble (pmEvent);
      pmEvent.Release ();
    }

    public void update(RepeatedField<PMUpdatePackDTO.Types.PMUpdateDTO> data) {
      for (int i = 0; i < data.Count; i++) {
      PMUpdatePackDTO.Types.PMUpdateDTO pm = data [i];
        switch (pm.FieldIndex) {
          case 30002: {
              ProxyModelUpdateEvent pmEvent = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
              marqueeTrigger = pm.Value.VBool;
              pmEvent.Value = pm.Value.VBool;
              pmEvent.eventType = pm.FieldIndex;
              pmEvent.updateWay = pm.Way;
              pmEvent.curs = pm.Curs;
              pmEvent.updateObj = marqueeTrigger;
              // Only this field sends extra data: attachData holds the MarqueeDTO decoded from
              // Attach, next to the bool in Value and updateObj.
              pmEvent.attachData = MarqueeDTO.Parser.ParseFrom (pm.Attach);
              // Throws KeyNotFoundException if no listener is registered for 30002.
              eventHandlers [pmEvent.eventType].Bubble (pmEvent);
              pmEvent.Release ();
              break;
            }
        }
      }
    }
  }
}
