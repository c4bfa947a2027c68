namespace Chiji.Network
{
    /// <summary>
    /// Base of every proxy model (PlayerPM, FightScenePM, ...): the client's mirror of one server-side model,
    /// filled by its blood() from a full push and changed field by field by its update().
    /// A proxy model handler keeps the live ones in its caches, by cache id.
    /// </summary>
    public abstract class ProxyCache
    {
    }

    /// <summary>
    /// Receives the proxy-model pushes (channel 2: full data, channel 3: updates) and applies those of its models.
    /// </summary>
    public interface IProxyModelHandler
    {
        void handlerUpdateMessage(Packet packet);
    }
}
