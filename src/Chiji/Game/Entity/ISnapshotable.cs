using Chiji.Network;

namespace Chiji.Game.Entity
{
    /// <summary>A part of an entity whose state goes into, and comes back from, a frame snapshot.</summary>
    public interface ISnapshotable
    {
        void SaveSnapshot(CtiSnapShotData args);

        void LoadSnapshot(CtiSnapShotData args);
    }
}
