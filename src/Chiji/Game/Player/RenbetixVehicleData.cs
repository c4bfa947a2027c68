/*
 * Provides an entity data sheet that keeps real state only for run speed and muzzle offset. Every
 * other speed, the camera offset and the character height read as zero, and writes to them are
 * dropped. The ammo count depends only on a mode check.
 */
using UnityEngine;
using io.dranonix.chiji_protocol;

using Chiji.Game.Entity;
using Chiji.Game.Weapon;
using Chiji.Util;

namespace Chiji.Game.Player
{
    public class RenbetixVehicleData : CtiAbstractEntityDataSheet
    {
        /// <summary>
        /// Backing store for baseRunVelocity, starting at 0. Float values go in and come out
        /// through this type's implicit conversions.
        /// </summary>
        CtiCryptValue m_movementSpeed = 0; 
        Vector3 m_muzzleOffset = Vector3.zero;

        public RenbetixVehicleData(IEntity masterEntity)
            : base(masterEntity)
        {
        }

        //==================================================================
        public override float baseWalkVelocity
        {
            // The setter throws the value away, so walk speed always reads 0 whatever a caller
            // writes. Sprint, crouch, grovel, victim, camera offset and height follow the same
            // pattern.
            set {}
            get { return 0; }
        }

        //==================================================================
        public override float baseRunVelocity
        {
            // Run velocity is the only speed this sheet keeps.
            set { m_movementSpeed = value; }
            get { return m_movementSpeed; }
        }

        //==================================================================
        public override float baseSprintVelocity
        {
            set {}
            get { return 0; }
        }

        //==================================================================
        public override float baseCrouchVelocity
        {
            set {}
            get { return 0; }
        }

        //==================================================================
        public override float baseGrovelVelocity
        {
            set {}
            get { return 0; }
        }

        //==================================================================
        public override float baseVictimVelocity
        {
            set {}
            get { return 0; }
        }


        //==================================================================
        public override Vector3 muzzleOffset
        {
            // The muzzle offset is the only vector this sheet stores; it starts at Vector3.zero.
            set { m_muzzleOffset = value; }
            get { return m_muzzleOffset; }
        }

        //==================================================================
        public override Vector3 cameraOffset
        {
            set {}
            get { return new Vector3(0, 0, 0); }
        }

        //==================================================================
        public override float characterHeight
        {
            set {}
            get { return 0; }
        }

        //==================================================================
        public override int GetAmmoCount(BulletType bulletType)
        {
            // bulletType is ignored: the result is 100 when CtiUtility.IsTitanMode() is true and 0
            // otherwise.
            if (CtiUtility.IsTitanMode())
                return 100;
            return 0;
        }
    }

}
