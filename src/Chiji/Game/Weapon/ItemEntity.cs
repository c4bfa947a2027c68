/*
 * Tracks a spawned item's lifecycle state, uid and rid, and links them to an ItemSpawnWrapper
 * scene object. Drop, PickUp and Remove only switch the state. The Uid setter copies the uid onto
 * the wrapper, and OnUse moves an inactive wrapper under the item spawn manager's transform.
 */
using Chiji.Game.Entity;
using Chiji.Game.Player;
using UnityEngine;

namespace Chiji.Game.Weapon
{
   public class ItemEntity : IItemInterface, IClientTickable
   {
      public enum E_STATE
      {
         E_ONGROUND = 0,
         E_PICKUP,
         E_REMOVE
      };

      public E_STATE meState = E_STATE.E_ONGROUND;

      public ItemSpawnWrapper mWrapper = null;

      public int miUid = -1;

      public int miCount = 0;

      public int miRid = -1;

      public virtual bool ProcessEvent(Chiji.Network.CtiClientEvent e)
      {
         return true;
      }

      public virtual void Tick(float deltaTime)
      {

      }

      public virtual void FrameTick(float deltaTime)
      {
      }


      public virtual void Release()
      {

      }

      public virtual void Spawn(int uid, ItemData itemData, Vector3 pos)
      {
      }
      public virtual void Drop(Vector3 offset)
      {
         meState = E_STATE.E_ONGROUND;
      }

      public virtual void PickUp(CtiAbstractPlayer player)
      {
         meState = E_STATE.E_PICKUP;
      }

      public virtual void Remove()
      {
         meState = E_STATE.E_REMOVE;
      }

      public virtual int Uid
      {
         get
         {
            return miUid;
         }
         set
         {
            // The wrapper's copy is updated only when a wrapper is attached; with a null wrapper,
            // only the field changes.
            miUid = value;
            if (mWrapper != null)
            {
               mWrapper.uid = value;
            }
         }
      }

      public virtual int Rid
      {
         get
         {
            return miRid;
         }
         set
         {
            miRid = value;
         }
      }

      public virtual void UnUse()
      {
      }

      public virtual void OnUse(int uid, Vector3 pos)
      {
         // Goes through the Uid property rather than the field, so the wrapper's uid stays in
         // step.
         Uid = uid;
         // Unlike the Uid setter, this assumes mWrapper is non-null; only a wrapper inactive in
         // the hierarchy is re-parented.
         if (!mWrapper.gameObject.activeInHierarchy)
         {
            mWrapper.transform.parent = Singleton<Data.ItemDataManager>.instance.GetItemSpawnManagerTrm();
         }
      }
   }
}
