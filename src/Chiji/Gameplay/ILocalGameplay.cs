using Chiji.Network;

namespace Chiji.Gameplay
{
    /// <summary>A battle played in-process against the local dedicated server (tutorial, test scene).</summary>
    public interface ILocalGameplay
    {
        /// <summary>Game time in ms, without time scale.</summary>
        int gameTime { get; }

        /// <summary>Game time in ms.</summary>
        int realGameTime { get; }

        /// <summary>
        /// Starts the local battle described by ctx; LeaveGame ends it.
        /// </summary>
        void EnterGame(CtiLocalGameplayContext ctx);

        void LeaveGame();

        /// <summary>Pumps the local client and server; called every fixed update.</summary>
        void Update();

        /// <summary>
        /// Takes a client event raised while the local battle runs.
        /// </summary>
        void ProcessClientEvent(CtiClientEvent e);
    }
}
