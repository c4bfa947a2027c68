/*
 * Base class for an entity's stats: health, energy, shield, their maximums and a speed rate as
 * virtual properties, plus abstract movement speeds, offsets and height that each concrete sheet
 * must supply. The stored values live in CtiCryptValue fields, which convert to and from int and
 * float on assignment and read.
 */
using UnityEngine;
namespace Chiji.Game.Entity
{
    public abstract class CtiAbstractEntityDataSheet : IEntityDataSheet
    {
        /// <summary>
        /// Set once by the constructor and exposed read-only through master.
        /// </summary>
        protected IEntity m_master;

        public IEntity master
        {
            get
            {
                return m_master;
            }
        }

        /// <summary>
        /// Each stat getter and setter passes straight through its CtiCryptValue field. No clamping
        /// is applied here; for example, Hp may be set above MaxHp.
        /// </summary>
        public virtual int Hp
        {
            get
            {
                return m_hp;
            }
            set
            {
                m_hp = value;
            }
        }
        public virtual int Ep
        {
            get
            {
                return m_ep;
            }
            set
            {
                m_ep = value;
            }
        }
        public virtual int MaxHp
        {
            get
            {
                return m_maxHp;
            }
            set
            {
                m_maxHp = value;
            }
        }
        public virtual int MaxEp
        {
            get
            {
                return m_maxEp;
            }
            set
            {
                m_maxEp = value;
            }
        }

        public virtual float SpeedRate
        {
            get
            {
                return m_speedRate;
            }
            set
            {
                m_speedRate = value;
            }
        }

        public virtual int Shield
        {
            get
            {
                return m_shield;
            }
            set
            {
                m_shield = value;
            }
        }

        public virtual int MaxShield
        {
            get
            {
                return m_maxShield;
            }
            set
            {
                m_maxShield = value;
            }
        }

        public abstract float baseWalkVelocity { get; set; }
        public abstract float baseRunVelocity { get; set; }
        public abstract float baseSprintVelocity { get; set; }
        public abstract float baseCrouchVelocity { get; set; }
        public abstract float baseGrovelVelocity { get; set; }
        public abstract float baseVictimVelocity { get; set; }

        public abstract UnityEngine.Vector3 muzzleOffset { get; set; }

        public abstract UnityEngine.Vector3 cameraOffset { get; set; }

        public abstract float characterHeight { get; set; }

        /// <summary>
        /// Returns 0 for every bullet type by default; sheets that track ammo override it.
        /// </summary>
        public virtual int GetAmmoCount(io.dranonix.chiji_protocol.BulletType bulletType)
        {
            return 0;
        }

        /// <summary>
        /// Defaults are 100 health and energy with maximums of 100, a speed rate of 1, and no
        /// shield.
        /// </summary>
        protected CtiCryptValue m_hp = 100, m_ep = 100, m_maxEp = 100, m_maxHp = 100, m_speedRate = 1f, m_shield = 0, m_maxShield = 0;
        public CtiAbstractEntityDataSheet(IEntity masterEntity)
        {
            m_master = masterEntity;
        }
    }
}
