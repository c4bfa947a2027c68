/*
 * Holds one weapon accessory's static table row. Read copies it out of a FlatBuffers accessory
 * record, resolving title and overview through localization and wrapping the numeric stats in
 * CtiCryptValue. The raw record is kept, so ResetLocalize can redo the text and GetIcon can reach
 * the icon path. Model, sight camera and icon assets load lazily and are cached. Precache loads
 * all three at most once, and it must follow Read because the icon lookup goes through the raw
 * record.
 */
using Chiji.Game.Data;
using UnityEngine;
using SA.Common;
using Google.FlatBuffers;
using Chiji.Network;

namespace Chiji.Game.Weapon
{
	public class CtiWeaponComponentData : ItemData
	{
		public static readonly int miMaxComponent = 5;
		public io.dranonix.chiji_protocol.FirearmsAccessoriesType meType ;
		public CtiCryptValue mfSpread;			        //散布
		public CtiCryptValue mRecoilX;			//水平后座力
		public CtiCryptValue mRecoilY;			//垂直后座力
		public CtiCryptValue mfClipNumAdd;		    //空仓数影响
		public CtiCryptValue mfReloadTime;	        //换弹加速
		public CtiCryptValue mfSoundVolume;	        //枪声减低
		public bool mbShow = false;			        //是否显示
		public bool mbEffect = false;			    //是否有特效

		public CtiCryptValue mfAimPrecision; //准度
		public CtiCryptValue mfLockRange; //瞄准范围

		public CtiCryptValue mbAimRate; //射速

		public CtiCryptValue mfWeight;			//武器重量

		/// <summary>
		/// With an empty path, GetModelPrefab returns null, and the same holds for the camera path
		/// and GetSightCamera.
		/// </summary>
		public string msModelPrefab;
		public string msCameraPrefab;

		private GameObject mPrefabModelObj;
		private GameObject mPrefabCamerarObj;
		private Sprite mIcon;

		io.dranonix.chiji.fbs.FirearmsAccessories mRawData;

		public CtiWeaponComponentData() {}

		/// <summary>
		/// Loads on the first call that has a non-empty path and caches the result; if the lookup
		/// yields null, the next call tries again.
		/// </summary>
		public GameObject GetModelPrefab()
		{
			if (mPrefabModelObj == null && !string.IsNullOrEmpty(msModelPrefab))
			{
				mPrefabModelObj = ResourceManager.instance.GetPrefab(msModelPrefab);
			}
			return mPrefabModelObj;
        }
        /// <summary>
        /// Only sight accessories load a camera prefab; for any other type this returns null.
        /// </summary>
        public GameObject GetSightCamera()
        {
			if (meType == io.dranonix.chiji_protocol.FirearmsAccessoriesType.SIGHT &&
			    !string.IsNullOrEmpty(msCameraPrefab) && mPrefabCamerarObj == null)
			{
				mPrefabCamerarObj = ResourceManager.instance.GetPrefab(msCameraPrefab);
			}
			return mPrefabCamerarObj;
        }

        /// <summary>
        /// mbInit is set before loading, so the loads in Precache run once even if some of them
        /// come back null.
        /// </summary>
        private bool mbInit = false;
		public void Precache()
		{
			if(!mbInit)
			{           
				mbInit = true;
				GetModelPrefab();
                GetSightCamera();
				GetIcon();
			}
		}

		/// <summary>
		/// The sprite is taken from the SpriteRenderer on the prefab named by the record's icon
		/// path. If the prefab or renderer is missing, null is returned and the lookup repeats on
		/// the next call.
		/// </summary>
		public Sprite GetIcon()
        {
            if (mIcon == null)
            {
			    GameObject obj = ResourceManager.instance.GetPrefab(mRawData.Icon);
			    if(obj != null)
			    {
				    SpriteRenderer render = obj.GetComponent<SpriteRenderer>();
				    if(render != null)
				    {
					    mIcon = render.sprite;
				    }
                }
            }

			return mIcon;
        }

		public override void Read(IFlatbufferObject fb)
		{
			// A record of any other type makes this cast throw InvalidCastException.
			mRawData = (io.dranonix.chiji.fbs.FirearmsAccessories)fb;

            miRid = (int)(mRawData.Rid);
            msName = (StaticDataManager.instance.GetLocalizationText(mRawData.Title));
            msDescription = (StaticDataManager.instance.GetLocalizationText(mRawData.Overview));
            meType = (io.dranonix.chiji_protocol.FirearmsAccessoriesType)(mRawData.AccessoriesType);
            msModelPrefab =(mRawData.ModelPrefab);
            msCameraPrefab = (mRawData.CameraPrefab);
            mfSoundVolume  = (CtiCryptValue)(mRawData.Sound);
            mfClipNumAdd = (CtiCryptValue)(mRawData.AmmoPerMag);
            mfReloadTime = (CtiCryptValue)(mRawData.Duration);
            mfSpread = (CtiCryptValue)(mRawData.BaseSpread);
            mRecoilX = (CtiCryptValue)(mRawData.LateralBase);
            mRecoilY = (CtiCryptValue)(mRawData.UpBase);
            // Show and Effect are stored as numbers, and any non-zero value counts as true.
            mbShow = mRawData.Show == 0 ? false : true;
            mbEffect = mRawData.Effect == 0 ? false : true;

			mfAimPrecision = (CtiCryptValue)(mRawData.AimPrecision);
			mfLockRange = (CtiCryptValue)(mRawData.AimRange);

			// Unlike the other stats, AimRate is narrowed to ushort before it is wrapped.
			mbAimRate = (CtiCryptValue)(ushort)(mRawData.AimRate);

			mfWeight = (CtiCryptValue)(mRawData.Weight);
        }

        /// <summary>
        /// Re-reads name and description from the stored raw record in the current language.
        /// </summary>
        public override void ResetLocalize()
        {
            msName = (StaticDataManager.instance.GetLocalizationText(mRawData.Title));
            msDescription = (StaticDataManager.instance.GetLocalizationText(mRawData.Overview));
            base.ResetLocalize();
        }

		public override FlatBuffers.IFlatbufferObject Write()
		{
			return null;
		}
	}
}
