/*
 * Swaps the material on up to two LOD renderers when the state changes between on ground and in
 * hand, indexing mMats by the state's integer value.
 */
using UnityEngine;
using System.Collections.Generic;


   public class CtiMaterialChange : MonoBehaviour
   {
      public enum E_STATE
      {
         E_ONGROUND = 0,
         E_ONHAND
      };

      private E_STATE meState = E_STATE.E_ONGROUND;

      public Renderer mRendererLod0;
      public Renderer mRendererLod1;
      /// <summary>
      /// Index 0 serves E_ONGROUND and index 1 serves E_ONHAND.
      /// </summary>
      public List<Material> mMats = new List<Material>();

      public void ChangeMaterial(E_STATE eState)
      {
         // The state starts as E_ONGROUND, so an early E_ONGROUND call changes nothing.
         if (eState != meState)
         {
            meState = eState;
            if (mRendererLod0 != null)
            {
               mRendererLod0.material = mMats[(int)eState];
            }
            if (mRendererLod1 != null)
            {
               mRendererLod1.material = mMats[(int)eState];
            }
         }
      }
   }
