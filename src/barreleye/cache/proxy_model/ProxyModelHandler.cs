using System.Collections.Generic;
using Chiji.Network;
using Io.Dranonix.CommonProtocol.Pb;
using io.dranonix.common_protocol;

namespace barreleye.cache.proxy_model
{
    /// <summary>
    /// The platform's own proxy models, pushed on the same channels as the game's:
    /// GameSystemPM (cache 1001) carries the system status (field 1002, an ErrorMapping id).
    /// Packs of other cache ids are the game handler's and are left alone here.
    /// </summary>
    public class ProxyModelHandler : IProxyModelHandler
    {
        public const int kGameSystemPM = 1001;
        public const int kGameSystemPM_status = 1002;

        public Dictionary<int, ProxyModelUpdateListener> eventHandlers = new Dictionary<int, ProxyModelUpdateListener>();
        public Dictionary<int, ProxyCache> caches = new Dictionary<int, ProxyCache>();

        public ProxyModelHandler()
        {
            eventHandlers.Add(kGameSystemPM, new ProxyModelUpdateListener());
            eventHandlers.Add(kGameSystemPM_status, new ProxyModelUpdateListener());
        }

        public void handlerUpdateMessage(Packet packet)
        {
            if (packet == null)
            {
                return;
            }

            if (packet.msgID == (ushort)Channel.E_PM_DATA)
            {
                PMPackDTO pack = packet.GetPbObject<PMPackDTO>();
                if (pack != null && CacheIdOf(pack.CacheId, pack.Data.Count > 0 ? pack.Data[0].FieldIndex : 0) == kGameSystemPM)
                {
                    new GameSystemPM(this).blood(pack.Data);
                }
            }
            else if (packet.msgID == (ushort)Channel.E_PM_UPDATE)
            {
                PMUpdatePackDTO pack = packet.GetPbObject<PMUpdatePackDTO>();
                if (pack != null && CacheIdOf(pack.CacheId, pack.Data.Count > 0 ? pack.Data[0].FieldIndex : 0) == kGameSystemPM)
                {
                    GameSystemPM pm = GameSystemPM();
                    if (pm == null)
                    {
                        // the status may change before any full push: start from an empty model
                        pm = new GameSystemPM(this);
                        pm.blood(new Google.Protobuf.Collections.RepeatedField<PMPackDTO.Types.PMDTO>());
                    }
                    pm.update(pack.Data);
                }
            }
        }

        static int CacheIdOf(int cacheId, int firstFieldIndex)
        {
            if (cacheId != 0)
            {
                return cacheId;
            }
            return firstFieldIndex > 0 ? firstFieldIndex / 1000 * 1000 + 1 : 0;
        }

        public GameSystemPM GameSystemPM()
        {
            ProxyCache cache;
            return caches.TryGetValue(kGameSystemPM, out cache) ? cache as GameSystemPM : null;
        }
    }
}
