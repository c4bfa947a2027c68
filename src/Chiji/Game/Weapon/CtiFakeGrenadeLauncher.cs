/*
 * Holds at most one grenade as a combat weapon and forwards most weapon behaviour to it. Uid and
 * Rid read and write the held grenade's values, and read as 0 when no grenade is held.
 * AttachPickableObject swaps a new grenade in and re-initializes a shared bullet entity with that
 * grenade's data. Shoot and ShootRemote fire the grenade and empty the slot. Drop registers the
 * grenade for recycling under its rid, so a later ShootRemote with that rid can still fire it. The
 * remaining ammo comes from the backpack entry for the grenade's rid.
 */
using Chiji.Game.Player;
using Chiji.Game.Data;
using Chiji.cache.proxy_model;

namespace Chiji.Game.Weapon
{
    public class CtiFakeGrenadeLauncher : CtiBaseCombatWeapon
    {
	    /// <summary>
	    /// Null means the slot is empty: GetClip1 then returns 0, PickableItemAttachable returns
	    /// true, and the Uid and Rid setters ignore writes.
	    /// </summary>
	    protected CtiBaseGrenade m_grenadeInstance = null;		

		public CtiFakeGrenadeLauncher()
			:base()
		{

		}

		public override int Uid
		{
			get
			{
				return m_grenadeInstance != null ? m_grenadeInstance.Uid : 0; 
			}
			
			set
			{
				if (m_grenadeInstance != null)
				{
					m_grenadeInstance.Uid = value; 
				}
			}
		}

		public override int Rid
		{
			get
			{
				return m_grenadeInstance != null ? m_grenadeInstance.Rid : 0; 
			}
			
			set
			{
				if (m_grenadeInstance != null)
				{
					m_grenadeInstance.Rid = value; 
				}
			}

        }

        public override void Spawn(int uid, ItemData wpData, UnityEngine.Vector3 pos)
 		{

		}

		protected override void Precache()
		{
			
		}

		protected override float GetReloadDuration()
		{
			return 0.0f;
		}

		public override void Deploy()
        {
			// Deploy runs PickUp again with the current owner, so the weapon state flags and the
			// held grenade's own pickup are both applied again.
			PickUp(mOwner); 
		}


		public override void Drop(UnityEngine.Vector3 offset)
		{
			if (m_grenadeInstance != null)
			{
				m_grenadeInstance.Drop(offset);

				// The rid is recorded before the slot is cleared, so ShootRemote can still find
				// this grenade through GetFromRecycleRid.
				ItemDataManager.instance.RecycleRid(m_grenadeInstance);
				m_grenadeInstance = null;
			}
		}

		public override ItemEntity AttachPickableObject(ItemEntity obj)
		{
			// Items that are not grenades are refused with null. For a grenade, the previously
			// held one is returned to the caller (it may be null) and is replaced without being
			// dropped.
			if (obj is CtiBaseGrenade) 
			{
				var ret = m_grenadeInstance; 
				m_grenadeInstance = obj as CtiBaseGrenade; 

				// The bullet entity is created on the first attach and reused after that. Every
				// attach initializes it again with the new grenade's data.
				if (m_bulletEntity == null)
				{
					var exploder = new CtiFakeGrenadeBullet();
					m_bulletEntity = exploder;
				}


				m_bulletEntity.Initialize(m_grenadeInstance.GrenadeData);

				return ret; 
			}

			return null;
		}

		
		public override void PickUp(CtiAbstractPlayer player)
		{
			mOwner = player;
			SetWeaponState(E_WEAPON_STATE.E_WEAPON_IS_CARRIED_BY_PLAYER);
			meState = ItemEntity.E_STATE.E_PICKUP;

			if (m_grenadeInstance != null)
			{
				m_grenadeInstance.PickUp(player);
			}

		}

		public override int GetRestAmmoCount()
		{
			// mOwner only gates the lookup. The count comes from the fight player's backpack in
			// the proxy model, keyed by the grenade data rid. A missing piece or an absent rid
			// gives 0.
			if (m_grenadeInstance != null &&
				m_grenadeInstance.GrenadeData != null &&
				mOwner != null)
			{
				ItemPM item = null;

				if (ProxyModelManager.instance.chijiProxyModelHandler().FightPlayerPM().backpack.items.TryGetValue(m_grenadeInstance.GrenadeData.rid, out item))
				{
					return item.count; 
				}
			}

			return 0; 
		}

		public override float GetUnEquipSpeed()
		{
			return 1.0f;
		}

		public override int GetWeaponType()
		{
			return (int)(ItemDataManager.E_TYPE.E_GRENADE); 
		}

		public override CtiBaseCombatWeapon.E_WEAPON_SUB_STATE GetCombatWeaponState()
		{
			if (m_grenadeInstance != null)
				return m_grenadeInstance.GetCombatWeaponState(); 


			return CtiBaseCombatWeapon.E_WEAPON_SUB_STATE.E_NONE; 
		}

		public override void Holster()
		{
			if (m_grenadeInstance != null)
			{
				m_grenadeInstance.Hide(); 
			}
		}

		public override int GetClip1()
		{
			// A held grenade counts as one round in the clip.
			if (m_grenadeInstance != null)
				return 1; 
			return 0;
		}

		public override bool Shoot(UnityEngine.Vector3 point, UnityEngine.Vector3 dir)
		{
			if (m_grenadeInstance != null)
			{
				bool bRet = m_grenadeInstance.Fire(point, dir); 

				// The slot is cleared only when Fire reports success. After a failed throw the
				// grenade stays held.
				if (bRet)
				{
					m_grenadeInstance = null; 
					return true; 
				}
			}

			return false;
		}

		public override ItemDataManager.E_TYPE GetItemType()
        {
			return ItemDataManager.E_TYPE.E_GRENADE;
        }

		public override bool PickableItemAttachable()
		{
			return ((this.m_grenadeInstance == null) ? true : false); 
		}

		public override void ShootRemote(int weaponRId, UnityEngine.Vector3 point, UnityEngine.Vector3 dir)
		{
			if (m_grenadeInstance != null)
			{
				// A remote shot clears the slot without checking a result. With no grenade held,
				// the grenade is looked up by weaponRId among the recycled ones, for example one
				// that Drop registered earlier.
				m_grenadeInstance.FireRemote(point, dir);
				m_grenadeInstance = null;
			}
			else
			{
				var grenade = ItemDataManager.instance.GetFromRecycleRid(weaponRId) as CtiBaseGrenade; 
				if (grenade != null)
				{
					grenade.FireRemote(point, dir);
				}
			}
		}
	}
}
