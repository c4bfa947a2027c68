/*
 * Scene-side part of a weapon accessory. Awake caches its material switcher and collider. The
 * entity class then drives it through the material, collider, render-layer and destroy calls here.
 */
using System;
using UnityEngine;
using Google.FlatBuffers;
using SA.Common;

namespace Chiji.Game.Weapon
{
	public class CtiWeaponComponentBaseView : MonoBehaviour
	{
		public CtiMaterialChange mMaterialChange;
		Collider mCollider;		
		public CtiWeaponComponentBaseView()
        {

		}

		void Awake()
		{
			mMaterialChange = gameObject.GetComponent<CtiMaterialChange>();
			mCollider = gameObject.GetComponent<Collider>();
		}

		public void Remove()
		{	
			UnityEngine.Object.Destroy(gameObject);
		}

        public void ChangeMaterail(CtiMaterialChange.E_STATE eState)
        {
            mMaterialChange.ChangeMaterial(eState);
        }

        /// <summary>
        /// Every renderer's GameObject, inactive ones included, is put on layer 25 when bWeapon is
        /// true and on 29 otherwise. The root object changes only if it has a renderer itself.
        /// </summary>
        public void ChangeLayer(bool bWeapon)
        {
            Renderer[] render = GetComponentsInChildren<Renderer>(true);
            for (int i = 0; i < render.Length; i++)
            {
                if (bWeapon)
                {
                    render[i].gameObject.layer = 25;
                }
                else
                {
                    render[i].gameObject.layer = 29;
                }
            }
        }

        /// <summary>
        /// A model without a Collider is left as it is.
        /// </summary>
        public void SetCollsion(bool bTrue)
        {
            if (mCollider != null)
            {
                mCollider.enabled = bTrue;
            }
        }
	}
}
