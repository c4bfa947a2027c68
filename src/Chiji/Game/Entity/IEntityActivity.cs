using UnityEngine;
using Chiji.Game.Player;

namespace Chiji.Game.Entity
{
    /// <summary>How an entity moves and acts: motion state, position, life (dying, revive, suicide).</summary>
    public interface IEntityActivity : IClientTickable, ISnapshotable
    {
        /// <summary>Bits indexed by EEntityMotionState.</summary>
        int motionState { get; set; }

        Vector3 currentVelocity { get; }

        /// <summary>Set when the entity comes back into the area of interest: the next snapshot is applied at once.</summary>
        bool initalSnapShot { set; }

        Vector3 entityPosition { get; }

        Vector3 entityForward { get; }

        void SetEntityPosition(Vector3 pos);

        void SetEntityRotation(Quaternion rot);

        void LookAt(Vector3 forward);

        ActionPoint ActionPointer();

        void Suicide();

        void Dying();

        void Revive();

        void Reborn();
    }
}
