/*
 * Holds a serializable list of spawn entries, each pairing an item spawn point type with a
 * position, with no behavior of its own.
 */
using Chiji.Game.Weapon;
using System.Collections.Generic;
using UnityEngine;

public class CtiItemSpawnRoot : MonoBehaviour
{

   [System.Serializable]
   public class CtiItemCtx
   {
      public ItemSpawnWrapper.ItemSpawnPointType meType = ItemSpawnWrapper.ItemSpawnPointType.Crafting;
      public Vector3 mPos;
      public CtiItemCtx(ItemSpawnWrapper.ItemSpawnPointType eType, Vector3 vv)
      {
         meType = eType;
         mPos = vv;
      }
   }

   public List<CtiItemCtx> mItemList;
}
