/*
 * Scene object for a supply pickup, driven by client events. ProcessEvent switches on eventID:
 * spawn reads "supplydata", "position" and "uid" and calls Spawn, drop passes "offset" to Drop,
 * and pickup passes "player" to PickUp. Delete removes the model, and recycle hands the entity
 * back to ItemDataManager. The model comes from ObjectPool once and is re-shown and moved on later
 * spawns. The static OnPickUp picks a sound effect by rid.
 */
using UnityEngine;
using Chiji.Game.Data;
using Chiji.Game.Player;
using Chiji.Network;
using Chiji.Sound;

namespace Chiji.Game.Weapon
{
    public class CtiSupplyBase : ItemEntity
    {
        public enum E_SUPPLY_EVENT
        {
            E_EVENT_SPAWN_SUPPLY = 0,
            E_EVENT_DROP_SUPPLY,
            E_EVENT_PICKUP_SUPPLY,
            E_EVENT_DELETE_SUPPLY,
            E_EVENT_RECYCLE_SUPPLY
        }

        protected CtiSupplyData        mSupplyData;
        private GameObject          mObj;

        public CtiSupplyBase()
        {
        }

        public override void Spawn(int uid, ItemData wpData, Vector3 pos)
        {
            // Precache runs before SetModel so that the prefab it instantiates is already loaded.
            mSupplyData = (CtiSupplyData) wpData;
            mSupplyData.Precache();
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
        /// Reports the event as handled for every eventID, matched or not.
        /// </summary>
        public override bool ProcessEvent(CtiClientEvent e)
        {
            if( e.eventID == (int)E_SUPPLY_EVENT.E_EVENT_SPAWN_SUPPLY )
            {
                var sd = e.Get<CtiSupplyData>("supplydata");
                var pos = e.Get<Vector3>("position");
                var uid = e.Get<int>("uid");
                Spawn(uid, sd, pos);
            }
            else if( e.eventID == (int)E_SUPPLY_EVENT.E_EVENT_DROP_SUPPLY )
            {
                var offset = e.Get<Vector3>("offset");
                Drop( offset );
            }
            else if( e.eventID == (int)E_SUPPLY_EVENT.E_EVENT_PICKUP_SUPPLY )
            {
                var player = e.Get<CtiAbstractPlayer>("player");
                PickUp( player );
            }
            else if( e.eventID == (int)E_SUPPLY_EVENT.E_EVENT_DELETE_SUPPLY )
            {
                Remove();
            }
            else if( e.eventID == (int)E_SUPPLY_EVENT.E_EVENT_RECYCLE_SUPPLY )
            {
                ItemDataManager.instance.RecycleRid(this);
            }
            return true;
        }

        /// <summary>
        /// The first call creates the model and attaches an ItemSpawnWrapper bound to this entity;
        /// later calls reuse both, updating uid and position.
        /// </summary>
        private void SetModel(int uid, Vector3 pos)
        {
            if ( mObj == null )
            {
                mObj = ObjectPool.Instantiate(mSupplyData.GetModelPrefab(), pos, Quaternion.identity);
                mWrapper = mObj.AddComponent<ItemSpawnWrapper>();
                mWrapper.uid = uid;
                mWrapper.SetEntity( this );
            }
            else
            {
                mObj.SetActive(true);
                mObj.transform.position = pos;
                
                mWrapper.uid = uid;
                mWrapper.SetEntity(this);
            }
        }

        /// <summary>
        /// Shows the model at pos before running the base OnUse; UnUse hides it again.
        /// </summary>
        public override void OnUse(int uid, Vector3 pos)
        {
            mObj.SetActive(true);
            mObj.transform.position = pos;
            base.OnUse(uid, pos);
        }

        public override void UnUse()
        {
            mObj.SetActive(false);
            base.UnUse();
        }

        /// <summary>
        /// rids 15007 and 15009 both map to E_TITAN_ENERGE and 15008 to E_TITAN_BATTERY. Any other
        /// rid leaves E_MAX, which fails the range check below, so no sound plays.
        /// </summary>
        public static void OnPickUp(int rid, Vector3 pos)
        {
            BattleSoundClipPreload.E_AUDIO_CLIP_ID eac = BattleSoundClipPreload.E_AUDIO_CLIP_ID.E_MAX;
            if (rid == 15007)
            {
                eac = BattleSoundClipPreload.E_AUDIO_CLIP_ID.E_TITAN_ENERGE;
            }
            else if (rid == 15008)
            {
                eac = BattleSoundClipPreload.E_AUDIO_CLIP_ID.E_TITAN_BATTERY;
            }
            else if (rid == 15009)
            {
                eac = BattleSoundClipPreload.E_AUDIO_CLIP_ID.E_TITAN_ENERGE;
            }
            if (eac < BattleSoundClipPreload.E_AUDIO_CLIP_ID.E_MAX)
                MonoSingleton<SoundManagerEx>.instance.PlaySoundEfx((int)eac, pos);
        }
    }
}
