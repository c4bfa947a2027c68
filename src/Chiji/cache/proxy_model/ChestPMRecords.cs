using Io.Dranonix.ChijiProtocol.Pb;

namespace Chiji.cache.proxy_model
{
    /// <summary>
    /// Proxy-model record: one item of ChestPM.chestShopItems, keyed by rid.
    /// </summary>
    public class ChestShopItemPM
    {
        public int rid;
        public ChestShopItemDTO data;
    }
}
