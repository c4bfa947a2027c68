/*
 * Holds an entity's weapons in a fixed array of slots and routes weapon actions to them.
 * Initialize builds the slots from a list of initializers and then calls the subclass hook
 * OnInitialize. After that, every action takes either an explicit slot index or, in its
 * parameterless form, the current index set by ChangeWeapon. An out-of-range index or an empty
 * slot is not an error: actions do nothing, and queries return false, null or -1. The current
 * index and the previously selected index both start at -1, meaning no weapon has been chosen.
 */
using Chiji.Game.Weapon ;

namespace Chiji.Game.Entity
{
    public abstract class CtiAbstractWeaponSystem : IEntityWeaponSystem
    {
        public CtiAbstractWeaponSystem(IEntity owner)
        {
            m_entity = owner;
        }
        public IEntity              master      { get { return m_entity; } }
        public int                  ownerUid    { get { return m_entity != null ? m_entity.entityUid : 0; } }
        public int                  WeaponSlotCount
        {
            get { return m_weaponSlots != null ? m_weaponSlots.Length : 0; }
        }

        /// <summary>
        /// Each initializer yields one slot, in the same order. A supplied creator delegate builds
        /// a custom slot; otherwise a plain EntityWeaponSlot is made from the slot type and firearm
        /// type. An empty list still produces a zero-length array, so later length checks work.
        /// OnInitialize runs last, after all slots exist.
        /// </summary>
        public void Initialize(System.Collections.Generic.List<EntityWeaponSlot.Initializer> slotInitializer)
        {
            if (slotInitializer.Count > 0)
            {
                m_weaponSlots = new EntityWeaponSlot[slotInitializer.Count];
                for (int i = 0; i < slotInitializer.Count; ++i)
                {
                    if (slotInitializer[i].creator != null)
                    {
                        m_weaponSlots[i] = slotInitializer[i].creator( slotInitializer[i].slotT, slotInitializer[i].firearmType );
                    }
                    else
                    {
                        m_weaponSlots[i] = new EntityWeaponSlot(slotInitializer[i].slotT, slotInitializer[i].firearmType);
                    }
                }
            }
            else
            {
                m_weaponSlots = new EntityWeaponSlot[0];
            }

            OnInitialize();
        }

        abstract public void Refresh();

        /// <summary>
        /// Returns the slot's own Mount result, or false when the index is outside the array or the
        /// slot entry is missing.
        /// </summary>
        public bool MountWeapon( int slotIndex, CtiBaseCombatWeapon AnyWeaponRef )
        {
            if ( m_weaponSlots != null && slotIndex >= 0 && slotIndex < m_weaponSlots.Length
                && m_weaponSlots[slotIndex] != null )
            {
                return m_weaponSlots[slotIndex].Mount( AnyWeaponRef );
            }

            return false;
        }

        public CtiBaseCombatWeapon UnmountWeapon( int slotIndex )
        {
            if ( m_weaponSlots != null && slotIndex >= 0 && slotIndex < m_weaponSlots.Length
                && m_weaponSlots[slotIndex] != null )
            {
                return m_weaponSlots[slotIndex].Unmount();
            }

            return null;
        }

        public void Deploy( int slotIndex )
        {
            if ( m_weaponSlots != null && slotIndex >= 0 && slotIndex < m_weaponSlots.Length
                && m_weaponSlots[slotIndex] != null )
            {
                m_weaponSlots[slotIndex].Deploy();
            }
        }
        /// <summary>
        /// Acts on the current slot. Until ChangeWeapon has picked one, the index is -1 and the
        /// call does nothing.
        /// </summary>
        public void Deploy()
        {
            Deploy( m_currentWeaponIndex );
        }

        public void Holster( int slotIndex )
        {
            if ( m_weaponSlots != null && slotIndex >= 0 && slotIndex < m_weaponSlots.Length
                && m_weaponSlots[slotIndex] != null )
            {
                m_weaponSlots[slotIndex].Holster();
            }
        }
        public void Holster()
        {
            Holster( m_currentWeaponIndex );
        }

        public bool Shoot( int slotIndex )
        {
            if ( m_weaponSlots != null && slotIndex >= 0 && slotIndex < m_weaponSlots.Length
                && m_weaponSlots[slotIndex] != null )
            {
                return m_weaponSlots[slotIndex].Shoot();
            }

            return false;
        }
        /// <summary>
        /// Uses the current slot index; while that index is still -1 the range check fails and this
        /// returns false.
        /// </summary>
        public bool Shoot()
        {
            return Shoot( m_currentWeaponIndex );
        }

        public bool Reload( int slotIndex )
        {
            if ( m_weaponSlots != null && slotIndex >= 0 && slotIndex < m_weaponSlots.Length
                && m_weaponSlots[slotIndex] != null )
            {
                return m_weaponSlots[slotIndex].Reload();
            }

            return false;
        }
        public bool Reload()
        {
            return Reload( m_currentWeaponIndex );
        }

        /// <summary>
        /// Selecting the slot that is already current returns false and leaves the last-changed
        /// index as it is. Example: with current 0, ChangeWeapon(2) sets current to 2 and last to
        /// 0; calling ChangeWeapon(2) again changes nothing. This method only records indices and
        /// does not call Deploy or Holster.
        /// </summary>
        public virtual bool ChangeWeapon( int slotIndex )
        {
            if ( slotIndex >= 0 && slotIndex < m_weaponSlots.Length && slotIndex != m_currentWeaponIndex )
            {
                m_lastChangedWeaponIndex    = m_currentWeaponIndex;
                m_currentWeaponIndex        = slotIndex;
                
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Returns the first slot whose IsWeapon matches, or -1 when no slot holds the weapon.
        /// </summary>
        public int GetWeaponSlotIndex( CtiBaseCombatWeapon AnyWeaponRef )
        {
            if ( m_weaponSlots != null ) for ( int i = 0; i < m_weaponSlots.Length; ++i )
            {
                if ( m_weaponSlots[i] != null && m_weaponSlots[i].IsWeapon( AnyWeaponRef ) )
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// The out value is cleared first, so it is null on every false return. A valid slot that
        /// holds no weapon also returns false.
        /// </summary>
        public bool GetWeapon( int slotIndex, out CtiBaseCombatWeapon AnyWeaponRef )
        {
            AnyWeaponRef = null;

            if ( m_weaponSlots != null && slotIndex >= 0 && slotIndex < m_weaponSlots.Length
                && m_weaponSlots[slotIndex] != null )
            {
                AnyWeaponRef = m_weaponSlots[slotIndex].AnyWeaponRef;
                return AnyWeaponRef != null ? true : false;
            }

            return false;
        }

        /// <summary>
        /// Unlike the public actions, this can return a null slot entry at a valid index, so
        /// callers check the result for null.
        /// </summary>
        protected EntityWeaponSlot SafeGetWeaponSlot( int index )
        {
            if ( m_weaponSlots != null && index >= 0 && index < m_weaponSlots.Length )
            {
                return m_weaponSlots[index];
            }

            return null;
        }

        public CtiBaseCombatWeapon GetCurrentWeapon()
        {
            CtiBaseCombatWeapon v = null;
            GetWeapon( m_currentWeaponIndex, out v );
            return v;
        }

        public int GetWeaponType( int slotIndex )
        {
            if ( m_weaponSlots != null && slotIndex >= 0 && slotIndex < m_weaponSlots.Length
                && m_weaponSlots[slotIndex] != null )
            {
                return m_weaponSlots[slotIndex].GetWeaponType();
            }

            return -1;
        }

        public int GetCurrentWeaponSlotIndex()
        {
            return m_currentWeaponIndex;
        }

        public bool IsCurrentWeapon( CtiBaseCombatWeapon AnyWeaponRef )
        {     
            // The null test stops a null argument from matching when there is no current weapon,
            // because GetCurrentWeapon also returns null in that case.
            return AnyWeaponRef != null && AnyWeaponRef == GetCurrentWeapon();
        }

        public bool ContainsWeapon( CtiBaseCombatWeapon AnyWeaponRef )
        {
            if ( m_weaponSlots != null ) for ( int i = 0; i < m_weaponSlots.Length; ++i )
            {
                if ( m_weaponSlots[i] != null && m_weaponSlots[i].IsWeapon( AnyWeaponRef ) )
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True only for an existing slot that is empty; an invalid index counts as not available.
        /// </summary>
        public bool IsSlotAvaiable( int slotIndex )
        {
            EntityWeaponSlot weaponSlot = SafeGetWeaponSlot( slotIndex );
            
            if ( weaponSlot != null ) 
            {
                return weaponSlot.IsEmpty();
            }

            return false;
        }

        public int GetCurrentWeaponType()
        {
            EntityWeaponSlot weaponSlot = SafeGetWeaponSlot(m_currentWeaponIndex);
            if (weaponSlot != null)
            {
                return weaponSlot.GetWeaponType();
            }

            return -1;
        }

        public int GetLastWeaponSlotIndex()
        {
            return m_lastChangedWeaponIndex;
        }

        /// <summary>
        /// Returns null before any switch has happened, because the last index is still -1.
        /// </summary>
        public CtiBaseCombatWeapon GetLastWeapon()
        {
            EntityWeaponSlot weaponSlot = SafeGetWeaponSlot(m_lastChangedWeaponIndex);
            if (weaponSlot != null)
            {
                return weaponSlot.AnyWeaponRef;
            }
            return null;
        }

        abstract protected void OnInitialize();
        
        /// <summary>
        /// The default fire point is the owner's foot position raised by its data sheet's muzzle
        /// offset, and it is the same for every slot. With no owner it is the world origin.
        /// </summary>
        public virtual UnityEngine.Vector3 GetFirePoint( int slotIndex )
        {
            if( master != null )
            {
                return master.playerController.footPosition + master.entityData.muzzleOffset;
            }

            return UnityEngine.Vector3.zero;
        }

        /// <summary>
        /// Replaces the slots with an empty array rather than null, so the length-checked methods
        /// keep working and report zero slots.
        /// </summary>
        public virtual void Release()
        {
            m_weaponSlots                           = new EntityWeaponSlot[0];
        }

        protected IEntity                           m_entity;

        protected EntityWeaponSlot[]                m_weaponSlots;
        protected int                               m_currentWeaponIndex        = -1;
        protected int                               m_lastChangedWeaponIndex    = -1;
    }
}
