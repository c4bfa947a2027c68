namespace Chiji.Game.Entity
{
    /// <summary>What an entity aims at: the targets found along its shoot ray.</summary>
    public interface IEntityTargeting : IClientTickable, ISnapshotable
    {
        IEntity master { get; }

        void UpdateTargets();

        void UpdateTargets(CtiShootRay ray);

        CtiTargetContext[] targets { get; }

        void Clear();
    }
}
