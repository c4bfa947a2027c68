namespace Calrorel.Util
{
    /// <summary>
    /// Keeps a network client connected: bound to the client's connect/close events, ticked every frame,
    /// it re-establishes the connection and notifies when it gives up.
    /// </summary>
    public interface IReconnection
    {
        void Bind();
        void Unbind();
        void Update();
        void Notify();
        void Reset();
    }
}
