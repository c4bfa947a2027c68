/*
 * Wraps a weapon accessory item, such as a scope or muzzle part, as a world entity. It creates or
 * reuses the accessory's scene model, mounts it onto a host weapon's view, and switches its
 * material, collider and render layer between ground and in-hand states. Spawn has to run first:
 * it sets the accessory data, precaches that data's assets, and creates the view and its
 * ItemSpawnWrapper when no view exists yet. Attach parents the model under a mount point of the
 * weapon. UnAttach and UnUse hide and detach it, and OnUse puts it back in the world at a
 * position.
 */
using Chiji.Game.Player;
using UnityEngine;

namespace Chiji.Game.Weapon
{
	//缩放、激光等武器配件基类
	public class CtiWeaponComponentBase:ItemEntity
	{
		public CtiAbstractPlayer mOwner;
		public CtiBaseHotWeapon mOwnerWeapon;	// 武器
		public CtiWeaponComponentData mWeaponComponentData;		
		public CtiWeaponComponentBaseView mView;
		public bool mbAttach = false;

		public CtiWeaponComponentBase()
		{

		}

		/// <summary>
		/// The cast throws InvalidCastException if dd is not accessory data. A pooled view is made
		/// only when none exists yet; if the data has no model prefab, mView and the wrapper both
		/// stay null.
		/// </summary>
		public override void Spawn(int uid, ItemData dd,Vector3 pos)
		{
			mWeaponComponentData = (CtiWeaponComponentData)dd;
			mWeaponComponentData.Precache();

			if (mView == null)
			{
				GameObject prefab = mWeaponComponentData.GetModelPrefab();
				if (prefab != null)
				{
					GameObject obj = ObjectPool.Instantiate(prefab, pos, Quaternion.identity);
					mView = obj.GetComponent<CtiWeaponComponentBaseView>();
					if (mView == null)
					{
						mView = obj.AddComponent<CtiWeaponComponentBaseView>();
					}

					// The wrapper links the spawned object back to this entity and its uid.
					mWrapper = mView.gameObject.AddComponent<ItemSpawnWrapper>();
					mWrapper.uid = uid;
					mWrapper.SetEntity(this);
				}
			}
			else
			{
				// Reuse path: the existing view is moved, shown and bound to the new uid through
				// the wrapper made alongside it.
				mView.transform.position = pos;
				SetVisible(true);
				mWrapper.uid = uid;
				mWrapper.SetEntity(this);
			}

		}

		/// <summary>
		/// Only accessories flagged to show get parented: sights go under the weapon's scope point
		/// and muzzles under its silencer point, and other types have no mount point and are left
		/// where they are. Hidden accessories lose collision, move to the weapon layer and are
		/// deactivated. mbAttach is set in every case.
		/// </summary>
		public void Attach(CtiBaseHotWeapon owner)
		{
			mOwnerWeapon = owner;
			if(mWeaponComponentData.mbShow)
			{
				Transform attach = null;
			    if(mWeaponComponentData.meType == io.dranonix.chiji_protocol.FirearmsAccessoriesType.SIGHT)
				{
					attach = mOwnerWeapon.GetView().mScope;
				}
				else if(mWeaponComponentData.meType == io.dranonix.chiji_protocol.FirearmsAccessoriesType.MUZZLE)
				{
					attach = mOwnerWeapon.GetView().mSliencer;
				}

				if(mView != null && attach != null)
				{
					// The accessory takes the weapon view's active state, so it stays hidden while
					// the weapon is inactive.
					mView.gameObject.SetActive(mOwnerWeapon.GetView().gameObject.activeInHierarchy);
					mView.transform.parent = attach;
					mView.transform.localPosition = Vector3.zero;
					mView.transform.localRotation = Quaternion.identity;
					// After reparenting, the scale is reset to the prefab's own local scale.
					mView.transform.localScale = mWeaponComponentData.GetModelPrefab().transform.localScale;

					mView.ChangeMaterail(CtiMaterialChange.E_STATE.E_ONHAND);
					mView.SetCollsion(false);
					mView.ChangeLayer(true);
				}
            }
            else if(mView != null)
			{
				mView.SetCollsion(false);
				mView.ChangeLayer(true);
				SetVisible(false);
			}
			mbAttach = true;
		}

		/// <summary>
		/// Hides and unparents the view, leaving it at its last world position; mOwner is kept.
		/// </summary>
		public void UnAttach()
		{
			mOwnerWeapon = null;
			if(mView != null)
			{
				SetVisible(false);
				mView.transform.parent = null;
			}
			mbAttach = false;
		}

        public override void Drop(Vector3 offset)
        {
            // The argument is used as the world position itself, not added to the current one.
            mView.transform.position = offset;
            base.Drop(offset);
        }

        /// <summary>
        /// Only the ground material is applied and collision stays off, unlike OnUse; parent and
        /// layer are unchanged.
        /// </summary>
        public void DropWithWeapon()
        {
           
            if (mView != null)
			{
                mView.ChangeMaterail(CtiMaterialChange.E_STATE.E_ONGROUND);
                mView.SetCollsion(false);
            }
        }

        /// <summary>
        /// The in-hand counterpart of DropWithWeapon; collision likewise stays off.
        /// </summary>
        public void PickUpWithWeapon()
        {
          
            if (mView != null)
            {
                mView.ChangeMaterail(CtiMaterialChange.E_STATE.E_ONHAND);
                mView.SetCollsion(false);
            }
        }

        public override void PickUp(CtiAbstractPlayer player)
        {
            mOwner = player;
            base.PickUp(player);
        }

        public void SetVisible(bool bVisible)
		{
			if(mView != null)
			{
				mView.gameObject.SetActive(bVisible);
			}
		}

        /// <summary>
        /// Destroys the view's GameObject before the base removal.
        /// </summary>
        public override void Remove()
        {
            if (mView != null)
            {
                mView.Remove();
            }
            base.Remove();
        }

        /// <summary>
        /// Shows the view with ground material, collider on, the non-weapon layer, the prefab scale
        /// and the given position; its parent is not changed here.
        /// </summary>
        public override void OnUse(int uid, Vector3 pos)
	    {
		    SetVisible(true);
			
            

		    if(mView != null)
		    {
				
                mView.ChangeMaterail(CtiMaterialChange.E_STATE.E_ONGROUND);
                mView.SetCollsion(true);
                mView.ChangeLayer(false);
			    mView.transform.position = pos;
			    mView.transform.localScale = mWeaponComponentData.GetModelPrefab().transform.localScale;
		    }
       
		    base.OnUse(uid, pos);
	    }

	    public override void UnUse()
	    {
		    SetVisible(false);
		    // UnAttach hides the view again, so the first SetVisible call repeats that step.
		    UnAttach();
		    base.UnUse();
		}
	}
}
