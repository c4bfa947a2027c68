using Chiji.Network;

namespace Chiji.Game.Entity
{
    /// <summary>Something of the battle that is ticked by the client and takes client events.</summary>
    public interface IClientTickable
    {
        /// <summary>Fixed-step update.</summary>
        void Tick(float deltaTime);

        /// <summary>Per-frame update.</summary>
        void FrameTick(float deltaTime);

        /// <summary>Handles a client event; true when it was consumed.</summary>
        bool ProcessEvent(CtiClientEvent e);
    }
}
