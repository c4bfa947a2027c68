/*
 * Static definition of a supply item, read from a FlatBuffers Supply record. It holds the
 * localized name and description, the healing, energy, titan score and titan HP gains, the weight,
 * the use time and limit, and the prefab name taken from the record's Art entry. Prefab and icon
 * load lazily through ResourceManager and are cached, and Precache forces both once. Read must run
 * first, since the loaders use its results.
 */
using UnityEngine;
using io.dranonix.chiji.fbs;
using Chiji.Game.Data;

namespace Chiji.Game.Weapon
{
    public class CtiSupplyData : ItemData
    {
        public string               msPrefabName;
        public float                mfHpPlusTo;
        private GameObject          mPrefabModelObj;
        private Sprite              mIcon;

        public int                  miHpPlus;
        public float                mfWeight;
        public float                mfUseTime;
        /// <summary>
        /// Filled from the record's UseHpLimit field.
        /// </summary>
        public float                mfUseLimit;
        public int                  miEnergyPlus;
        public int miScorePlus;
        public int miTitanHpPlus;

        /// <summary>
        /// True only when the record's UseType is 1.
        /// </summary>
        public bool mbAutoUse;

        private Supply              mRawData;
        private bool mbInit;
        public CtiSupplyData()
        {

        }

        public GameObject GetModelPrefab()
        {
            if (mPrefabModelObj == null)
            {
                mPrefabModelObj = SA.Common.ResourceManager.instance.GetPrefab(msPrefabName, false);
            }
            return mPrefabModelObj;
        }

        /// <summary>
        /// The icon path comes from the record's Art entry. The icon is the sprite of a
        /// SpriteRenderer on that prefab and stays null, to be retried on the next call, if either
        /// is missing.
        /// </summary>
        public Sprite GetIcon()
        {
            if (mIcon == null)
            {
                var path = mRawData.Art.Value.Icon;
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

        /// <summary>
        /// mbInit is set first, so the loads happen once per instance even when they return null;
        /// the getters still retry on their own.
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

        public override void Read(FlatBuffers.IFlatbufferObject fb)
        {
            mRawData = (io.dranonix.chiji.fbs.Supply)fb;
            miRid = mRawData.Rid;
            msName = StaticDataManager.instance.GetLocalizationText(mRawData.Title);
            msDescription = StaticDataManager.instance.GetLocalizationText(mRawData.Overview);
            mfHpPlusTo = mRawData.HpPlusTo;
            miHpPlus = mRawData.HpPlus;
            miEnergyPlus = mRawData.EnergyPlus;
            mfWeight = mRawData.Weight;
            msPrefabName = mRawData.Art.Value.Prefeb;
            mfUseTime = mRawData.UseTime;
            mfUseLimit = mRawData.UseHpLimit;
            miScorePlus = mRawData.TitanScorePlus;
            miTitanHpPlus = mRawData.TitanHpPlus;
            mbAutoUse = mRawData.UseType == 1;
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
