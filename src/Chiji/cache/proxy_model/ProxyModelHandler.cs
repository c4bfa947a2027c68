/*
 * Decodes each packet by its msgID and works out which model it belongs to. A full push then
 * builds that model afresh, while an update goes to the model already held in caches. Models get
 * this handler through their constructor. Listeners in eventHandlers exist for every key before
 * any packet arrives. An update is discarded unless its model is already in caches, so updates
 * only take effect after that model's full push.
 */
using System.Collections.Generic;
using System.Reflection;
using Chiji.Network;
using Io.Dranonix.CommonProtocol.Pb;
using io.dranonix.common_protocol;
using UnityEngine;

namespace Chiji.cache.proxy_model
{
    /// <summary>
    /// The game's proxy models. A full push (PMPackDTO on channel 2) builds a new model of its cache id and
    /// bubbles the cache id; an update (PMUpdatePackDTO on channel 3) changes the live model and bubbles each
    /// changed field index. eventHandlers holds a listener for every ProxyModelIndex key from the start,
    /// so anyone may subscribe before the first push.
    /// </summary>
    public class ProxyModelHandler : IProxyModelHandler
    {
        /// <summary>
        /// Filled once in the constructor. It is keyed by field index or cache id, and its
        /// listeners are never replaced.
        /// </summary>
        public Dictionary<int, ProxyModelUpdateListener> eventHandlers = new Dictionary<int, ProxyModelUpdateListener>();
        /// <summary>
        /// Keyed by cache id. Update and the accessors only read it.
        /// </summary>
        public Dictionary<int, ProxyCache> caches = new Dictionary<int, ProxyCache>();

        public ProxyModelHandler()
        {
            // IsLiteral keeps only const fields, which excludes static readonly ones.
            // GetRawConstantValue then reads each value without needing an instance.
            FieldInfo[] keys = typeof(ProxyModelIndex).GetFields(BindingFlags.Public | BindingFlags.Static);
            for (int i = 0; i < keys.Length; i++)
            {
                if (keys[i].IsLiteral && keys[i].FieldType == typeof(int))
                {
                    int key = (int)keys[i].GetRawConstantValue();
                    // Two constants with the same value share the first listener instead of
                    // throwing on a duplicate Add.
                    if (!eventHandlers.ContainsKey(key))
                    {
                        eventHandlers.Add(key, new ProxyModelUpdateListener());
                    }
                }
            }
        }

        public void handlerUpdateMessage(Packet packet)
        {
            // A null packet, a msgID matching neither channel, and a pack that fails to decode are
            // all ignored without a log.
            if (packet == null)
            {
                return;
            }

            if (packet.msgID == (ushort)Channel.E_PM_DATA)
            {
                PMPackDTO pack = packet.GetPbObject<PMPackDTO>();
                if (pack != null)
                {
                    // When the pack has no fields and no cache id, CacheIdOf gets 0 and returns 0.
                    Blood(CacheIdOf(pack.CacheId, pack.Data.Count > 0 ? pack.Data[0].FieldIndex : 0), pack);
                }
            }
            else if (packet.msgID == (ushort)Channel.E_PM_UPDATE)
            {
                PMUpdatePackDTO pack = packet.GetPbObject<PMUpdatePackDTO>();
                if (pack != null)
                {
                    Update(CacheIdOf(pack.CacheId, pack.Data.Count > 0 ? pack.Data[0].FieldIndex : 0), pack);
                }
            }
        }

        /// <summary>
        /// The pack's cache id; a pack without one belongs to the model whose block holds its first field
        /// (the fields of cache id N*1000+1 are N*1000+2 ...).
        /// </summary>
        static int CacheIdOf(int cacheId, int firstFieldIndex)
        {
            if (cacheId != 0)
            {
                return cacheId;
            }
            // Integer division drops the field's offset inside its block. For example, field 20005
            // gives 20005 / 1000 = 20, then 20 * 1000 + 1 = 20001. Field 999 gives 1, and a field
            // of 0 or below gives 0.
            return firstFieldIndex > 0 ? firstFieldIndex / 1000 * 1000 + 1 : 0;
        }

        void Blood(int cacheId, PMPackDTO pack)
        {
            // Each push constructs a new model object with this handler passed in. A cache id that
            // matches no case drops the pack silently.
            switch (cacheId)
            {
                case ProxyModelIndex.PlayerPM: new PlayerPM(this).blood(pack.Data); break;
                case ProxyModelIndex.FightScenePM: new FightScenePM(this).blood(pack.Data); break;
                case ProxyModelIndex.FightPlayerPM: new FightPlayerPM(this).blood(pack.Data); break;
                case ProxyModelIndex.MatchScenePM: new MatchScenePM(this).blood(pack.Data); break;
                case ProxyModelIndex.ShopPM: new ShopPM(this).blood(pack.Data); break;
                case ProxyModelIndex.MailDataPM: new MailDataPM(this).blood(pack.Data); break;
                case ProxyModelIndex.SNSDataPM: new SNSDataPM(this).blood(pack.Data); break;
                case ProxyModelIndex.TeamPM: new TeamPM(this).blood(pack.Data); break;
                case ProxyModelIndex.ChestPM: new ChestPM(this).blood(pack.Data); break;
                case ProxyModelIndex.GameSystemPM: new GameSystemPM(this).blood(pack.Data); break;
                case ProxyModelIndex.ChatPM: new ChatPM(this).blood(pack.Data); break;
                case ProxyModelIndex.LeaderboardSystemPM: new LeaderboardSystemPM(this).blood(pack.Data); break;
                case ProxyModelIndex.AdvPM: new AdvPM(this).blood(pack.Data); break;
            }
        }

        void Update(int cacheId, PMUpdatePackDTO pack)
        {
            ProxyCache cache;
            // A missing entry or a null entry both drop the update.
            if (!caches.TryGetValue(cacheId, out cache) || cache == null)
            {
                // Only ids above 20000 log a warning. Updates for lower ids are dropped silently.
                if (cacheId > 20000)
                {
                    Debug.LogWarning("ProxyModelHandler: update for a model not received yet: " + cacheId);
                }
                return;
            }

            switch (cacheId)
            {
                // The cast assumes the entry stored under each id has that id's model type. An
                // entry of another type throws InvalidCastException.
                case ProxyModelIndex.PlayerPM: ((PlayerPM)cache).update(pack.Data); break;
                case ProxyModelIndex.FightScenePM: ((FightScenePM)cache).update(pack.Data); break;
                case ProxyModelIndex.FightPlayerPM: ((FightPlayerPM)cache).update(pack.Data); break;
                case ProxyModelIndex.MatchScenePM: ((MatchScenePM)cache).update(pack.Data); break;
                case ProxyModelIndex.ShopPM: ((ShopPM)cache).update(pack.Data); break;
                case ProxyModelIndex.MailDataPM: ((MailDataPM)cache).update(pack.Data); break;
                case ProxyModelIndex.SNSDataPM: ((SNSDataPM)cache).update(pack.Data); break;
                case ProxyModelIndex.TeamPM: ((TeamPM)cache).update(pack.Data); break;
                case ProxyModelIndex.ChestPM: ((ChestPM)cache).update(pack.Data); break;
                case ProxyModelIndex.GameSystemPM: ((GameSystemPM)cache).update(pack.Data); break;
                case ProxyModelIndex.ChatPM: ((ChatPM)cache).update(pack.Data); break;
                case ProxyModelIndex.LeaderboardSystemPM: ((LeaderboardSystemPM)cache).update(pack.Data); break;
                case ProxyModelIndex.AdvPM: ((AdvPM)cache).update(pack.Data); break;
            }
        }

        T Get<T>(int cacheId) where T : ProxyCache
        {
            ProxyCache cache;
            // This returns null both when the id is absent and when the stored model is not a T.
            return caches.TryGetValue(cacheId, out cache) ? cache as T : null;
        }

        /// <summary>
        /// Each accessor returns null until its model is present in caches.
        /// </summary>
        public PlayerPM PlayerPM() { return Get<PlayerPM>(ProxyModelIndex.PlayerPM); }
        public FightScenePM FightScenePM() { return Get<FightScenePM>(ProxyModelIndex.FightScenePM); }
        public FightPlayerPM FightPlayerPM() { return Get<FightPlayerPM>(ProxyModelIndex.FightPlayerPM); }
        public MatchScenePM MatchScenePM() { return Get<MatchScenePM>(ProxyModelIndex.MatchScenePM); }
        public ShopPM ShopPM() { return Get<ShopPM>(ProxyModelIndex.ShopPM); }
        public MailDataPM MailDataPM() { return Get<MailDataPM>(ProxyModelIndex.MailDataPM); }
        public SNSDataPM SNSDataPM() { return Get<SNSDataPM>(ProxyModelIndex.SNSDataPM); }
        public TeamPM TeamPM() { return Get<TeamPM>(ProxyModelIndex.TeamPM); }
        public ChestPM ChestPM() { return Get<ChestPM>(ProxyModelIndex.ChestPM); }
        public LeaderboardSystemPM LeaderboardSystemPM() { return Get<LeaderboardSystemPM>(ProxyModelIndex.LeaderboardSystemPM); }
        public AdvPM AdvPM() { return Get<AdvPM>(ProxyModelIndex.AdvPM); }
    }
}
