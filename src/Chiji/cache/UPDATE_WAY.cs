using Io.Dranonix.CommonProtocol.Pb;

namespace Chiji.Cache
{
    /// <summary>How a proxy-model collection changed (ProxyModelUpdateEvent.updateWay), in the words the battle code compares with.</summary>
    public static class UPDATE_WAY
    {
        /// <summary>The whole collection was replaced.</summary>
        public const PMUpdatePackDTO.Types.CollectionUpdateWayENUM UPDATE = PMUpdatePackDTO.Types.CollectionUpdateWayENUM.Update;
    }
}
