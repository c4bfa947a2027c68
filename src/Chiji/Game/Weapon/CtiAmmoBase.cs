/*
 * Represents an ammo item in the world, driven by client events that ProcessEvent maps to spawn,
 * drop, pick-up, removal or recycling. Spawn stores the ammo data, preloads its prefab and icon,
 * then places the model through SetModel. SetModel builds the scene object from the object pool
 * only once, then reactivates and moves it on later spawns. OnUse and UnUse show and hide that
 * same object, so SetModel must have run before either is called.
 */
using UnityEngine;
using Chiji.Game.Data;

namespace Chiji.Game.Weapon
{
    public class CtiAmmoBase : ItemEntity
    {
        /// <summary>
        /// ProcessEvent compares these values against the event's integer eventID.
        /// </summary>
        public enum E_AMMO_EVENT
        {
            E_EVENT_SPAWN_AMMO = 0,
            E_EVENT_DROP_AMMO = 1,
            E_EVENT_PICKUP_AMMO = 2,
            E_EVENT_DELETE_AMMO = 3,
            E_EVENT_RECYCLE_AMMO = 4,
        }

        protected CtiAmmoData mAmmoData;

        /// <summary>
        /// Created on the first SetModel call and reused after that; Remove destroys it.
        /// </summary>
        GameObject mObj;

        public CtiAmmoBase()
        {
        }

        /// <summary>
        /// The explicit cast throws InvalidCastException if wpData is another ItemData type.
        /// Precache runs before SetModel so the model prefab is already loaded when the object is
        /// built.
        /// </summary>
        public override void Spawn(int uid, ItemData wpData, Vector3 pos)
        {
            mAmmoData = (CtiAmmoData)wpData;
            mAmmoData.Precache();
            SetModel(uid, pos);
        }

        public override void Remove()
        {
            if (mObj != null)
            {
                GameObject.Destroy(mObj);
            }

            base.Remove();
        }

        /// <summary>
        /// Each branch reads its own payload keys from the event. Unknown event ids are ignored,
        /// and the result is true in every case.
        /// </summary>
        public override bool ProcessEvent(Network.CtiClientEvent e)
        {
            if (e.eventID == (int)E_AMMO_EVENT.E_EVENT_SPAWN_AMMO)
            {
                CtiAmmoData ammoData = e.Get<CtiAmmoData>("ammodata");
                Vector3 position = e.Get<Vector3>("position");
                int uid = e.Get<int>("uid");
                Spawn(uid, ammoData, position);
            }
            else if (e.eventID == (int)E_AMMO_EVENT.E_EVENT_DROP_AMMO)
            {
                Vector3 offset = e.Get<Vector3>("offset");
                Drop(offset);
            }
            else if (e.eventID == (int)E_AMMO_EVENT.E_EVENT_PICKUP_AMMO)
            {
                Player.CtiAbstractPlayer player = e.Get<Player.CtiAbstractPlayer>("player");
                PickUp(player);
            }
            else if (e.eventID == (int)E_AMMO_EVENT.E_EVENT_DELETE_AMMO)
            {
                Remove();
            }
            else if (e.eventID == (int)E_AMMO_EVENT.E_EVENT_RECYCLE_AMMO)
            {
                Singleton<ItemDataManager>.instance.RecycleRid(this);
            }
            return true;
        }

        /// <summary>
        /// The wrapper is added only when the object is first created. A reused object keeps its
        /// wrapper, which is re-pointed at the new uid and at this entity.
        /// </summary>
        void SetModel(int uid, Vector3 pos)
        {
            if (mObj == null)
            {
                mObj = SA.Common.Pattern.ObjectPool.Instantiate(mAmmoData.GetModelPrefab(), pos, Quaternion.identity);
                mWrapper = mObj.AddComponent<ItemSpawnWrapper>();
                mWrapper.uid = uid;
                mWrapper.SetEntity(this);
            }
            else
            {
                mObj.SetActive(true);
                mObj.transform.position = pos;
                mWrapper.uid = uid;
                mWrapper.SetEntity(this);
            }
        }

        public override void OnUse(int uid, Vector3 pos)
        {
            mObj.SetActive(true);
            mObj.transform.position = pos;
            base.OnUse(uid, pos);
        }

        /// <summary>
        /// The object is only hidden, not destroyed, so a later OnUse can show it again at a new
        /// position.
        /// </summary>
        public override void UnUse()
        {
            mObj.SetActive(false);
            base.UnUse();
        }
    }
}
