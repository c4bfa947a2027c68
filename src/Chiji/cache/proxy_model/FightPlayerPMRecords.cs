using System.Collections.Generic;

namespace Chiji.cache.proxy_model
{
    /// <summary>
    /// Proxy-model record: one backpack item, keyed by uid.
    /// </summary>
    public class ItemPM
    {
        public int uid;
        public int rid;
        public int count;
    }
}

namespace Chiji.cache.pm
{
    using Chiji.cache.proxy_model;

    /// <summary>
    /// Proxy-model record: the host player's backpack (FightPlayerPM.backpack).
    /// </summary>
    public class BackpackPM
    {
        public float maxLoad;
        public float currentLoad;
        public Dictionary<int, ItemPM> items = new Dictionary<int, ItemPM>();
    }
}
