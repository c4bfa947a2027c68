/*
 * Holds the client-side copy of three chat payloads, each a protobuf message, and tells listeners
 * when any of them changes. blood takes a full snapshot, a list of entries tagged with a field
 * index. It parses the matching payloads and registers this object in the shared caches dictionary
 * under cacheId. It then raises one event for the whole object. update takes a list of deltas and
 * replaces only the payloads it names. It raises a separate event under each delta's field index,
 * so listeners subscribe per payload rather than per object.
 */
using Io.Dranonix.CommonProtocol.Pb;
using Chiji.cache.pm;
using System.Collections.Generic;
using Chiji.Network;

namespace Chiji.cache.proxy_model
{
    public class ChatPM : ProxyCache
    {
        private ProxyModelHandler handler;
        /// <summary>
        /// Used both as this object's key in the shared caches dictionary and as the event type of
        /// the whole-object notification raised by blood; the per-payload field indexes 31002 to
        /// 31004 are distinct keys.
        /// </summary>
        private const int cacheId = 31001;
        /// <summary>
        /// This dictionary and caches below are the handler's own instances, not copies, so
        /// registrations and listener lookups here are seen by every other proxy model built from
        /// the same handler.
        /// </summary>
        private Dictionary<int, ProxyModelUpdateListener> eventHandlers;
        private Dictionary<int, ProxyCache> caches;
        public Io.Dranonix.ChijiProtocol.Pb.ChatDTO chatLobby = new Io.Dranonix.ChijiProtocol.Pb.ChatDTO();
        
        public Io.Dranonix.ChijiProtocol.Pb.ChatDTO chatFight = new Io.Dranonix.ChijiProtocol.Pb.ChatDTO();
        
        public Io.Dranonix.ChijiProtocol.Pb.ChatHistoryDTO chatHistory = new Io.Dranonix.ChijiProtocol.Pb.ChatHistoryDTO();
        
        public ChatPM(ProxyModelHandler pmHandler)
        {
            eventHandlers = pmHandler.eventHandlers;
            caches = pmHandler.caches;
            this.handler = pmHandler;
        }
        
        /// <summary>
        /// Payloads whose field index is absent from the snapshot keep their current value, which
        /// is the empty message created at construction on a first call; unknown field indexes are
        /// ignored.
        /// </summary>
        public void blood(Google.Protobuf.Collections.RepeatedField<PMPackDTO.Types.PMDTO> data)
        {
            for (var i = 0; i < data.Count; i++)
            {
                var up = data[i];
                switch (up.FieldIndex)
                {
                    case 31002:
                        // Each payload travels as serialized bytes and is parsed into a fresh
                        // message that replaces the old reference, so code still holding the
                        // previous message does not see the change.
                        chatLobby = Io.Dranonix.ChijiProtocol.Pb.ChatDTO.Parser.ParseFrom(up.Value.VBytes);
                        break;
                    case 31003:
                        chatFight = Io.Dranonix.ChijiProtocol.Pb.ChatDTO.Parser.ParseFrom(up.Value.VBytes);
                        break;
                    case 31004:
                        chatHistory = Io.Dranonix.ChijiProtocol.Pb.ChatHistoryDTO.Parser.ParseFrom(up.Value.VBytes);
                        break;
                }
            }
        
            // Dictionary.Add throws on an existing key, so a repeated snapshot first drops the
            // previous registration; the net effect is that cacheId always maps to this instance.
            if (caches.ContainsKey(cacheId))
            {
                caches.Remove(cacheId);
        
            }
            caches.Add(cacheId, this);
            // The event comes from a shared pool and is released straight after Bubble returns, so
            // its fields are filled and dispatched within this one call.
            var _event = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>((byte)32, (ushort)4);
            _event.updateObj = this;
            _event.eventType = cacheId;
            // The Dictionary indexer throws KeyNotFoundException if no listener is registered
            // under cacheId, so one must exist before the first snapshot arrives.
            eventHandlers[_event.eventType].Bubble(_event);
            _event.Release();
        
        }
        
        private Io.Dranonix.ChijiProtocol.Pb.ChatDTO chatLobby_blood(Google.Protobuf.Collections.RepeatedField<PMPackDTO.Types.PMDTO> data)
         {
             var pm = new Io.Dranonix.ChijiProtocol.Pb.ChatDTO();
             for (var i = 0; i < data.Count; i++)
             {
                 var up = data[i];
                 switch (up.FieldIndex)
                 {
                 }
             }
             return pm;
         }
         
        private Io.Dranonix.ChijiProtocol.Pb.ChatDTO chatFight_blood(Google.Protobuf.Collections.RepeatedField<PMPackDTO.Types.PMDTO> data)
         {
             var pm = new Io.Dranonix.ChijiProtocol.Pb.ChatDTO();
             for (var i = 0; i < data.Count; i++)
             {
                 var up = data[i];
                 switch (up.FieldIndex)
                 {
                 }
             }
             return pm;
         }
         
        private Io.Dranonix.ChijiProtocol.Pb.ChatHistoryDTO chatHistory_blood(Google.Protobuf.Collections.RepeatedField<PMPackDTO.Types.PMDTO> data)
         {
             var pm = new Io.Dranonix.ChijiProtocol.Pb.ChatHistoryDTO();
             for (var i = 0; i < data.Count; i++)
             {
                 var up = data[i];
                 switch (up.FieldIndex)
                 {
                 }
             }
             return pm;
         }
        
        /// <summary>
        /// Each delta replaces a whole payload rather than patching fields inside it. The event
        /// carries the field index as its type together with the delta's Way and Curs, so listeners
        /// can tell which payload changed and how.
        /// </summary>
        public void update(Google.Protobuf.Collections.RepeatedField<PMUpdatePackDTO.Types.PMUpdateDTO> data)
        {
            for (var i = 0; i < data.Count; i++)
            {
                var up = data[i];
                switch (up.FieldIndex)
                {
                    case 31002:
                {
                    var _event = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>((byte)32, (ushort)4);
                    chatLobby = Io.Dranonix.ChijiProtocol.Pb.ChatDTO.Parser.ParseFrom(up.Value.VBytes);
                    _event.eventType = up.FieldIndex;
                    _event.updateWay = up.Way;
                    _event.curs = up.Curs;
                    _event.updateObj = chatLobby;
                    // The listener is looked up by field index, for example 31003 for the fight
                    // payload; a missing entry makes the indexer throw and ends processing of the
                    // remaining deltas.
                    eventHandlers[_event.eventType].Bubble(_event);
                    ((ISmartObj)_event).Release();
                }
                                  break;
                    case 31003:
                {
                    var _event = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>((byte)32, (ushort)4);
                    chatFight = Io.Dranonix.ChijiProtocol.Pb.ChatDTO.Parser.ParseFrom(up.Value.VBytes);
                    _event.eventType = up.FieldIndex;
                    _event.updateWay = up.Way;
                    _event.curs = up.Curs;
                    _event.updateObj = chatFight;
                    eventHandlers[_event.eventType].Bubble(_event);
                    ((ISmartObj)_event).Release();
                }
                                  break;
                    case 31004:
                {
                    var _event = Singleton<SmartReferencePool>.instance.Fetch<ProxyModelUpdateEvent>((byte)32, (ushort)4);
                    chatHistory = Io.Dranonix.ChijiProtocol.Pb.ChatHistoryDTO.Parser.ParseFrom(up.Value.VBytes);
                    _event.eventType = up.FieldIndex;
                    _event.updateWay = up.Way;
                    _event.curs = up.Curs;
                    _event.updateObj = chatHistory;
                    eventHandlers[_event.eventType].Bubble(_event);
                    ((ISmartObj)_event).Release();
                }
                                  break;
                }
            }
        }
        
        
    }
}
