/*
 * A single weapon holder on an entity that accepts either any weapon or only one firearm type. It
 * forwards deploy, holster, shoot, reload and pickup attachment to the mounted weapon. Mount and
 * Unmount move the one weapon reference in and out; while the slot is empty, each forwarding call
 * does nothing or returns false or null.
 */
using Chiji.Game.Weapon;
namespace Chiji.Game.Entity
{
    public class EntityWeaponSlot
    {
        public enum ESlotType
        {
            e_Slot_AnyWeapon,
            e_Slot_Specified_Weapon
        }

        public delegate EntityWeaponSlot CustomCreator(ESlotType slotT, int firearmType);

        /// <summary>
        /// Bundles a slot type, a firearm type and an optional factory matching CustomCreator.
        /// </summary>
        public struct Initializer
        {
            public ESlotType slotT;
            public int firearmType;
            public CustomCreator creator;
        }

        private ESlotType m_type;
        private int m_firearmType;
        private CtiBaseCombatWeapon m_anyWeaponRef;

        /// <summary>
        /// A firearmType of -1 marks a slot not tied to one type; the type only matters for
        /// e_Slot_Specified_Weapon.
        /// </summary>
        public EntityWeaponSlot(ESlotType type, int firearmType = -1/*any*/)//type <-> firearmType
        {
            m_type = type;
            m_firearmType = firearmType;
        }

        public CtiBaseCombatWeapon AnyWeaponRef
        {
            get
            {
                return m_anyWeaponRef;
            }
        }

        /// <summary>
        /// Fails on a null weapon or an occupied slot. A specified slot also needs a matching type:
        /// a slot set to type 3 refuses a type 2 weapon, while an any-weapon slot takes both.
        /// </summary>
        public virtual bool Mount(CtiBaseCombatWeapon anyWeaponRef)
        {
            if (anyWeaponRef != null && m_anyWeaponRef == null)
            {
                if (m_type == ESlotType.e_Slot_Specified_Weapon && anyWeaponRef.GetWeaponType() == m_firearmType)
                {
                    m_anyWeaponRef = anyWeaponRef;
                    return true;
                }
                else if (m_type == ESlotType.e_Slot_AnyWeapon )
                {
                    m_anyWeaponRef = anyWeaponRef;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Hands back the mounted weapon and clears the slot; returns null when the slot is already
        /// empty.
        /// </summary>
        public virtual CtiBaseCombatWeapon Unmount()
        {
            if (m_anyWeaponRef != null)
            {
                CtiBaseCombatWeapon tmpWeapon = m_anyWeaponRef;
                m_anyWeaponRef = null;
                return tmpWeapon;
            }
            return null;
        }

        public bool IsWeapon(CtiBaseCombatWeapon weapon)
        {
            return weapon != null && weapon == m_anyWeaponRef;
        }

        public void Deploy()
        {
            if (m_anyWeaponRef != null)
            {
                m_anyWeaponRef.Deploy();
            }
        }

        public void Holster()
        {
            if (m_anyWeaponRef != null)
            {
                m_anyWeaponRef.Holster();
            }
        }

        public bool Shoot()
        {
            if (m_anyWeaponRef != null)
            {
                return m_anyWeaponRef.Shoot();
            }
            return false;
        }

        public bool Reload()
        {
            if (m_anyWeaponRef != null)
            {
                return m_anyWeaponRef.Reload();
            }
            return false;
        }

        /// <summary>
        /// Empty slots report their configured type, so an empty any-weapon slot built with the
        /// default gives -1.
        /// </summary>
        public int GetWeaponType()
        {
            if (m_anyWeaponRef != null)
            {
                return m_anyWeaponRef.GetWeaponType();
            }
            return m_firearmType;
        }

        /// <summary>
        /// Also counts as empty when the mounted weapon's PickableItemAttachable returns true.
        /// </summary>
        public virtual bool IsEmpty()
        {
            return m_anyWeaponRef == null || m_anyWeaponRef.PickableItemAttachable();
        }

        public virtual ItemEntity AttachPickableObject(ItemEntity obj)
        {
            if (m_anyWeaponRef != null)
            {
                return m_anyWeaponRef.AttachPickableObject(obj);
            }
            return null;
        }
    }
}
