/*
 * Hands out one sight camera per accessory id from a dictionary cache. GetWeaponCamera returns
 * null for accessories that are not sights. For a sight it reuses the cached camera, or
 * instantiates one and sets its field of view from the aim rate. Either way it attaches the camera
 * under the given parent. UnInit empties the cache before the base teardown.
 */
using UnityEngine;
using System.Collections.Generic;
using int64 = System.Int64;
using io.dranonix.chiji_protocol;
namespace Chiji.Game.Weapon
{
    public class CtiWeaponSightCtrl : Singleton<CtiWeaponSightCtrl>
    {
        private Dictionary<int, CtiWeaponCamera> mSightDict = new Dictionary<int, CtiWeaponCamera>();
        public CtiWeaponCamera GetWeaponCamera(CtiWeaponComponentData data, Transform parent)
        {
            CtiWeaponCamera weaponCamera = null;
            if (data.meType == FirearmsAccessoriesType.SIGHT)
            {
                // The cache is keyed by miRid, so the field of view is chosen only on first
                // creation. Every later caller with that rid gets the same camera, moved to its
                // parent.
                if (mSightDict.ContainsKey(data.miRid))
                {
                    weaponCamera = mSightDict[data.miRid];
                }
                else
                {
                    GameObject sight = GameObject.Instantiate(data.GetSightCamera());
                    weaponCamera = sight.AddComponent<CtiWeaponCamera>();
                    
                    // The cast truncates the aim rate. For example, a rate of 4 gives a field of
                    // view of 15. A rate other than 2, 4 or 8 leaves mfFov at its component
                    // default.
                    ushort right = (ushort)data.mbAimRate;
                    if (right == 2)
                    {
                        weaponCamera.mfFov = 30;
                    }
                    else if (right == 4)
                    {
                        weaponCamera.mfFov = 15;
                    }
                    else if (right == 8)
                    {
                        weaponCamera.mfFov = 8;
                    }
                    mSightDict.Add(data.miRid, weaponCamera);
                }

                // This runs for both cached and new cameras, snapping the camera to the parent's
                // origin and orientation.
                weaponCamera.transform.parent = parent;
                weaponCamera.transform.localPosition = Vector3.zero;
                weaponCamera.transform.localRotation = Quaternion.identity;
            }
            return weaponCamera;
        }
        public override void UnInit()
        {
            mSightDict.Clear();
            base.UnInit();
        }
    }
}
