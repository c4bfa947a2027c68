/*
 * An equipment item entity driven by client events: ProcessEvent dispatches on eventID to spawn,
 * drop, pick up, recycle or remove the item. Spawn casts the incoming item data to
 * CtiEquipmentDataBase and precaches its prefab and icon. It then builds, or reuses, a pooled
 * model that carries a view component pointing back to the entity and an ItemSpawnWrapper holding
 * the uid. CtiEquipmentDataBase fills its fields from a flatbuffer Equipment record in Read and
 * loads its model and icon by name on first use. OnUse and UnUse toggle the view that Spawn
 * created.
 */
using System.Collections.Generic;
using UnityEngine;

using io.dranonix.chiji_protocol;
using Chiji.Network;
using Chiji.Game.Data;
using Chiji.Game.Entity;
using Chiji.Game.Player;

namespace Chiji.Game.Weapon
{
	public class RenbetixEquipmentBase : ItemEntity
    {
        /// <summary>
        /// Each value is compared against CtiClientEvent.eventID, cast to int, in ProcessEvent.
        /// </summary>
        public enum E_EQUIPMENT_EVENT 
        {
            E_EVENT_SPAWN_EQUIPMENT = 0,
            E_EVENT_DROP_EQUIPMENT = 1,
            E_EVENT_PICKUP_EQUIPMENT = 2,
            E_EVENT_RECYCLE_EQUIPMENT = 3,
            E_EVENT_DELETE_EQUIPMENT = 4,
        }
		public CtiEquipmentDataBase mEquipmentData;
		
		/// <summary>
		/// Created by the first SetModel call and reused by later spawns; Remove destroys its
		/// GameObject.
		/// </summary>
		RenbetixEquipmentViewBase mView;

		public RenbetixEquipmentBase ()
		{
            
		}

        public override void Spawn(int uid, ItemData wpData, Vector3 pos)
		{
            //init ammo data , 
			mEquipmentData = (CtiEquipmentDataBase)wpData;
            // Loads the prefab and icon before SetModel needs the prefab to instantiate.
            mEquipmentData.Precache();
            
            //set view
            SetModel(uid, pos);
        }

        public override void Remove()
        {
            //destroy view
            if(mView != null)
                GameObject.Destroy(mView.gameObject);
            
            base.Remove();
        }

		public override bool ProcessEvent(CtiClientEvent e)
		{
			if(e.eventID == (int)E_EQUIPMENT_EVENT.E_EVENT_SPAWN_EQUIPMENT)
			{
				// The spawn payload is read as CtiAmmoData under the key "equipmentdata", and
				// Spawn then casts it to CtiEquipmentDataBase.
				CtiAmmoData renbetixAmmo = e.Get<CtiAmmoData>("equipmentdata");
				Vector3 vPos = e.Get<Vector3>("position");
                int uid = e.Get<int>("uid");
				Spawn (uid, renbetixAmmo, vPos);
			}
			else if (e.eventID == (int)E_EQUIPMENT_EVENT.E_EVENT_DROP_EQUIPMENT)
			{
				Vector3 vOffset = e.Get<Vector3>("offset");
				Drop (vOffset);
			}
            else if (e.eventID == (int)E_EQUIPMENT_EVENT.E_EVENT_PICKUP_EQUIPMENT)
			{
				CtiAbstractPlayer player = e.Get<CtiAbstractPlayer>("player");
				PickUp (player);
			}
            else if (e.eventID == (int)E_EQUIPMENT_EVENT.E_EVENT_RECYCLE_EQUIPMENT)
            {
                // Hands this entity's uid back to ItemDataManager; the view is left as it is.
                ItemDataManager.instance.RecycleUid(this);
            }
            else if (e.eventID == (int)E_EQUIPMENT_EVENT.E_EVENT_DELETE_EQUIPMENT)
            {
                Remove();
            }
			// Returns true for every event, including IDs not listed above, which do nothing.
			return true;
		}
        
        void SetModel(int uid, Vector3 pos)
        {
            // The first call instantiates from the pool and attaches both components. Later calls
            // reactivate and move the same object and only rebind the uid.
            if (mView == null)
            {
                GameObject wpmodel = ObjectPool.Instantiate(mEquipmentData.GetModelPrefab(), pos, Quaternion.identity);
                mView = wpmodel.AddComponent<RenbetixEquipmentViewBase>();
                // A back-reference so anything holding the model can reach this entity.
                mView.mCtrl = this;

                mWrapper = wpmodel.AddComponent<ItemSpawnWrapper>();
                mWrapper.uid = uid;
                mWrapper.SetEntity(this);
            }
            else
            {
                // Reactivation is needed because UnUse deactivates this object.
                mView.gameObject.SetActive(true);
                mView.transform.position = pos;
                mWrapper.uid = uid;
                mWrapper.SetEntity(this);
            }
        }

        public override void OnUse(int uid, Vector3 pos)
        {
            // Relies on mView having been created by an earlier Spawn.
            mView.gameObject.SetActive(true);
            mView.transform.position = pos;
            base.OnUse(uid, pos);
        }

        public override void UnUse()
        {
            mView.gameObject.SetActive(false);
            base.UnUse();
        }
	}
	/// <summary>
	/// Static definition of one equipment item. Read fills it from the raw record, and the model
	/// prefab and icon are cached on first request.
	/// </summary>
	public class CtiEquipmentDataBase : ItemData
	{
		public EquipmentType meEquipmentType = EquipmentType.BODY;
		public	string			msPrefabName;
		public float			mfWeight;
		public int              miDurability = 0;
        public string           msBodyPath;
        public int              miLv = 0;       //從1開始
		
		/// <summary>
		/// A null prefab means not yet loaded. If GetPrefab also returns null, the next
		/// GetModelPrefab call tries again.
		/// </summary>
		GameObject mPrefabModelObj;
		Sprite          mIcon;
        /// <summary>
        /// Kept from Read so GetIcon and ResetLocalize can reread the icon name and text keys, so
        /// Read must run before either of them.
        /// </summary>
        io.dranonix.chiji.fbs.Equipment mRawData;
		bool			mbInit = false;
        public CtiEquipmentDataBase()
        {

        }

		public GameObject GetModelPrefab()
		{
			if(mPrefabModelObj==null)
			{
				mPrefabModelObj = SA.Common.ResourceManager.instance.GetPrefab(msPrefabName, false);
			}
			return mPrefabModelObj;
		}

		public Sprite GetIcon()
		{
			if(mIcon == null)
			{
                // The icon comes from the SpriteRenderer on the prefab named in the raw record. If
                // the prefab or the component is missing, mIcon stays null and the lookup repeats
                // on the next call.
                GameObject go = SA.Common.ResourceManager.instance.GetPrefab(mRawData.Icon, false);
                if (go != null)
                {
                    SpriteRenderer sprit = go.GetComponent<SpriteRenderer>();
                    if (sprit != null)
                        mIcon = sprit.sprite;
                }
			}
			return mIcon;
		}

        public void Precache()
		{
            if (!mbInit)
            {
                // The flag is set before loading, so Precache never repeats, even after a null
                // load. Direct calls to GetModelPrefab and GetIcon still retry.
                mbInit = true;
                GetModelPrefab();
                GetIcon();
            }
		}

        public override void Read(FlatBuffers.IFlatbufferObject fb)
        {
            mRawData = (io.dranonix.chiji.fbs.Equipment)fb;
            miRid = mRawData.Rid;
            // Overview and Title are localization keys resolved to text here, while the other
            // fields are copied as they are.
            msDescription = StaticDataManager.instance.GetLocalizationText(mRawData.Overview);
            msName = StaticDataManager.instance.GetLocalizationText(mRawData.Title);
            msPrefabName = mRawData.ArtResource;
            msBodyPath = mRawData.ArtBody;
            // The slot type is converted into EquipmentType by numeric value.
            meEquipmentType = (EquipmentType)mRawData.EquipmentSlotType;
            mfWeight = mRawData.Weight;
            miLv = mRawData.Level;
            miDurability = mRawData.Durability;
        }

        public override void ResetLocalize()
        {
            // Re-resolves the name and description from the stored keys, for example after a
            // language change.
            msName = StaticDataManager.instance.GetLocalizationText(mRawData.Title);
            msDescription = StaticDataManager.instance.GetLocalizationText(mRawData.Overview);
            base.ResetLocalize();
        }

        public override FlatBuffers.IFlatbufferObject Write()
        {
            return null;
        }
    }

	/// <summary>
	/// Component added to a spawned model to link it back to its entity.
	/// </summary>
	public class RenbetixEquipmentViewBase  : MonoBehaviour
	{
        public RenbetixEquipmentBase mCtrl;
    }
}
