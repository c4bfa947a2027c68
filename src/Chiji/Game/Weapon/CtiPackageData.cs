/*
 * Static definition of a package type, read from a FlatBuffers Package record. Read sets the
 * localized name and description, the prefab path and the type. PackageType 11 gives a death
 * package and 12 an air supply; any other value keeps the default E_DEADPACKAGE. Prefab and icon
 * load lazily through ResourceManager, and Precache forces both once. All of these need Read to
 * have run first.
 */
using UnityEngine;
using io.dranonix.chiji.fbs;
using Chiji.Game.Data;

namespace Chiji.Game.Weapon
{
    public class CtiPackageData : ItemData
    {
        public enum E_TYPE
        {
            E_AIRSUPPLY = 0,
            E_DEADPACKAGE
        }
        public string               msPrefabName;
        private GameObject          mPrefabModelObj;
        private Sprite              mIcon;

        private io.dranonix.chiji.fbs.Package   mRawData;
        /// <summary>
        /// Shared across instances and overwritten by each Read, so each holds the rid of the last
        /// record of its type that was read.
        /// </summary>
        public static int mPackageRid = 0;
        public static int mAirDropRid = 0;
        public E_TYPE mePackageType = E_TYPE.E_DEADPACKAGE; //0 空投 1 死亡背包
        private bool mbInit;
        public CtiPackageData()
        {

        }

        /// <summary>
        /// Caches the prefab; a null result is looked up again on the next call.
        /// </summary>
        public GameObject GetModelPrefab()
        {
            if (mPrefabModelObj == null)
            {
                mPrefabModelObj = SA.Common.ResourceManager.instance.GetPrefab(msPrefabName, false);
            }
            return mPrefabModelObj;
        }

        /// <summary>
        /// mbInit is set before loading, so Precache runs its loads once even if they return null.
        /// </summary>
        public void Precache()
        {
            if (!mbInit)
            {
                mbInit = true;
                GetModelPrefab();
                GetIcon();
            }
        }

        /// <summary>
        /// The icon is the sprite of a SpriteRenderer on the prefab named by the record's Icon
        /// path; it stays null if either is absent.
        /// </summary>
        public Sprite GetIcon()
        {
            if (mIcon == null)
            {
                var path = mRawData.Icon;
                var pref = SA.Common.ResourceManager.instance.GetPrefab(path, false);
                if (pref != null)
                {
                    var sr = pref.GetComponent<SpriteRenderer>();
                    if (sr != null)
                    {
                        mIcon = sr.sprite;
                    }
                }
            }
            return mIcon;
        }

        public override void Read(FlatBuffers.IFlatbufferObject fb)
        {
            mRawData = (io.dranonix.chiji.fbs.Package)fb;
            miRid = mRawData.Rid;
            msDescription = StaticDataManager.instance.GetLocalizationText(mRawData.Overview);
            msName = StaticDataManager.instance.GetLocalizationText(mRawData.Title);
            msPrefabName = mRawData.Path;
            if(mRawData.PackageType == 11)
            {
                mePackageType = CtiPackageData.E_TYPE.E_DEADPACKAGE;
                mPackageRid = mRawData.Rid;
            }
            else if(mRawData.PackageType == 12)
            {
                mePackageType = CtiPackageData.E_TYPE.E_AIRSUPPLY;
                mAirDropRid = mRawData.Rid;
            }
        }

        /// <summary>
        /// Re-reads name and description through the localization lookup, using the stored record.
        /// </summary>
        public override void ResetLocalize()
        {
            msName = StaticDataManager.instance.GetLocalizationText(mRawData.Title);
            msDescription = StaticDataManager.instance.GetLocalizationText(mRawData.Overview);

            base.ResetLocalize();
        }

        public override FlatBuffers.IFlatbufferObject Write()
        {
            return null;
        }
    }
}
