/*
 * Keeps the system status model, cache 1001, whose only read field is 1002, and raises events for
 * it; other field indexes are skipped. blood takes a full push: it stores the status, puts this
 * object into the shared caches map in place of any earlier model, and raises an event keyed 1001
 * that carries the model. update takes changes: for each 1002 entry it stores the new status and
 * raises an event keyed 1002 with the int value, the way and the cursor. Both methods index
 * eventHandlers directly, so listeners for 1001 and 1002 must already be registered, or the lookup
 * throws.
 */
using Chiji.Network;
using Google.Protobuf.Collections;
using Io.Dranonix.CommonProtocol.Pb;
using System.Collections.Generic;

namespace barreleye.cache.proxy_model {
  public class GameSystemPM : ProxyCache {
    private const int cacheId = 1001;
    private Dictionary<int, ProxyModelUpdateListener> eventHandlers;
    private Dictionary<int, ProxyCache> caches;
    private ProxyModelHandler handler;
    public int status;

    public GameSystemPM(ProxyModelHandler pmHandler) {
      this.eventHandlers = pmHandler.eventHandlers;
      this.caches = pmHandler.caches;
      this.handler = pmHandler;
    }

    public void blood(RepeatedField<PMPackDTO.Types.PMDTO> data) {
      for (int i = 0; i < data.Count; i++) {
        PMPackDTO.Types.PMDTO pm = data [i];
        switch (pm.FieldIndex) {
          case 1002:
            status = pm.Value.VInt;
            break;
        }
      }
      if (caches.ContainsKey (cacheId)) {
        caches.Remove (cacheId);
      }
      caches.Add (cacheId, this);
      ProxyModelUpdateEvent pmEvent = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
      pmEvent.updateObj = this;
      pmEvent.eventType = cacheId;
      eventHandlers [pmEvent.eventType].Bubble (pmEvent);
      // The event is taken from a pool and returned right after Bubble, so listeners must not keep
      // a reference to it.
      pmEvent.Release ();
    }

    public void update(RepeatedField<PMUpdatePackDTO.Types.PMUpdateDTO> data) {
      for (int i = 0; i < data.Count; i++) {
      PMUpdatePackDTO.Types.PMUpdateDTO pm = data [i];
        switch (pm.FieldIndex) {
          case 1002: {
              ProxyModelUpdateEvent pmEvent = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>(32, 4);
              status = pm.Value.VInt;
              pmEvent.Value = pm.Value.VInt;
              pmEvent.eventType = pm.FieldIndex;
              pmEvent.updateWay = pm.Way;
              pmEvent.curs = pm.Curs;
              pmEvent.updateObj = status;
              eventHandlers [pmEvent.eventType].Bubble (pmEvent);
              pmEvent.Release ();
              break;
            }
        }
      }
    }
  }
}
