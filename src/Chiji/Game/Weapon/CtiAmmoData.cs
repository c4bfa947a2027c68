/*
 * Holds the static data for one ammo type, read from a flatbuffer Bullet record. Read copies the
 * id, localized texts, prefab name, bullet type, box count and weight into fields. The model
 * prefab and icon are loaded lazily and cached, and Precache loads both once. GetIcon and
 * ResetLocalize read the stored record, so Read must run before either of them.
 */
using Google.FlatBuffers;
using Chiji.Game.Data;
using io.dranonix.chiji.fbs;
using io.dranonix.chiji_protocol;
using SA.Common;
using UnityEngine;

namespace Chiji.Game.Weapon
{
    public class CtiAmmoData : ItemData
    {
        public string msPrefabName;
        public int miMaxClip;
        public float mfWeight;
        /// <summary>
        /// Default used until Read overwrites it with the record's bullet type.
        /// </summary>
        public BulletType meAmmoType = BulletType._9mm;
        
        GameObject mPrefabModelObj;
        Sprite mIcon;
        Bullet mRawData;
        /// <summary>
        /// Set by the first Precache call so that later calls skip loading.
        /// </summary>
        bool mbInit;

        /// <summary>
        /// Looks up the prefab by msPrefabName and caches it. A null result is not cached, so the
        /// lookup is tried again on the next call.
        /// </summary>
        public GameObject GetModelPrefab()
        {
            if (mPrefabModelObj == null)
            {
                mPrefabModelObj = ResourceManager.instance.GetPrefab(msPrefabName, false);
            }
            return mPrefabModelObj;
        }

        /// <summary>
        /// Loads the asset named by the record's art icon field and takes the sprite from its
        /// SpriteRenderer. If the asset or renderer is missing, null is returned and the lookup is
        /// retried on the next call.
        /// </summary>
        public Sprite GetIcon()
        {
            if (mIcon == null)
            {
                var asset = ResourceManager.instance.GetPrefab(mRawData.Art.Value.Icon, false);
                if (asset != null)
                {
                    var icon = asset.GetComponent<SpriteRenderer>();
                    if (icon != null)
                    {
                        mIcon = icon.sprite;
                    }
                }
            }
            return mIcon;
        }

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
        /// The cast throws InvalidCastException if fb is not a Bullet. The record is kept for the
        /// later icon and localization lookups.
        /// </summary>
        public override void Read(FlatBuffers.IFlatbufferObject fb)
        {
            mRawData = (Bullet)fb;

            miRid = mRawData.Rid;
            msDescription = StaticDataManager.instance.GetLocalizationText(mRawData.Overview);
            msName = StaticDataManager.instance.GetLocalizationText(mRawData.Title);
            msPrefabName = mRawData.Art.Value.Prefeb;
            meAmmoType = (BulletType)mRawData.BulletType;
            miMaxClip = mRawData.BoxCount;
            mfWeight = mRawData.Weight;
        }

        public override FlatBuffers.IFlatbufferObject Write()
        {
            return null;
        }

        /// <summary>
        /// Looks the name and description up again from the stored title and overview keys, so both
        /// follow the current localization text.
        /// </summary>
        public override void ResetLocalize()
        {
            msName = StaticDataManager.instance.GetLocalizationText(mRawData.Title);
            msDescription = StaticDataManager.instance.GetLocalizationText(mRawData.Overview);
            
            base.ResetLocalize();
        }
    }
}
