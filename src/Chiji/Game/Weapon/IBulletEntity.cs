using UnityEngine;
using io.dranonix.chiji.fbs;

namespace Chiji.Game.Weapon
{
    /// <summary>
    /// A bullet that flies on its own (titan shells, grenades): a weapon keeps one as its prototype and spawns a
    /// flying copy of it per shot, which CtiBulletSystem then ticks until it hits or its life ends.
    /// </summary>
    public interface IBulletEntity
    {
        /// <summary>Uid of the entity that fired the bullet.</summary>
        int ownerUId { get; set; }

        /// <summary>Sets the prototype up from the bullet behaviour of a titan weapon.</summary>
        void Initialize(FirearmBulletBehaviour behaviour);

        /// <summary>Sets the prototype up from the data of a grenade.</summary>
        void Initialize(CtiGrenadeData grenadeData);

        /// <summary>Loads what the bullet shows (model, explosion effect).</summary>
        void Precache();

        /// <summary>A new flying bullet at <paramref name="pos"/> heading along <paramref name="dir"/>.</summary>
        IBulletEntity Spawn(Vector3 pos, Vector3 dir, float range);

        /// <summary>The flight data of the bullet.</summary>
        IBulletEntityData GetData();
    }
}
