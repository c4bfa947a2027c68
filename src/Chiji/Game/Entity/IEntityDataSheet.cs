/*
 * Declares an entity's numbers as read-write properties, and an ammo count looked up by the
 * protocol's bullet type. The interface links no current value to its maximum, so Hp against MaxHp
 * or Shield against MaxShield is left to each implementer.
 */
using UnityEngine;

namespace Chiji.Game.Entity
{
    /// <summary>The numbers of an entity: life, energy, shield, speeds, body measures, ammo.</summary>
    public interface IEntityDataSheet
    {
        IEntity master { get; }

        int Hp { get; set; }
        int Ep { get; set; }
        int MaxHp { get; set; }
        int MaxEp { get; set; }
        float SpeedRate { get; set; }
        int Shield { get; set; }
        int MaxShield { get; set; }

        float baseWalkVelocity { get; set; }
        float baseRunVelocity { get; set; }
        float baseSprintVelocity { get; set; }
        float baseCrouchVelocity { get; set; }
        float baseGrovelVelocity { get; set; }
        float baseVictimVelocity { get; set; }

        Vector3 muzzleOffset { get; set; }
        Vector3 cameraOffset { get; set; }
        float characterHeight { get; set; }

        /// <summary>
        /// Takes the bullet type from the protocol namespace directly, so ammo is counted per
        /// protocol bullet kind.
        /// </summary>
        int GetAmmoCount(io.dranonix.chiji_protocol.BulletType bulletType);
    }
}
