using UnityEngine;

namespace Chiji.Game.Entity
{
    /// <summary>The points of an entity where weapons and other objects are hung (hands, back, waist, seats).</summary>
    public interface IEntityAttachPoint
    {
        IEntity master { get; }

        Transform GetAttachPoint(int index);
    }
}
