/*
 * Holds the fixed settings of one firearm, loaded from a FlatBuffers Firearms record. Read copies
 * art paths, ammo, timing, recoil, spread and crosshair values into fields, wrapping the numeric
 * tuning values in CtiCryptValue, and keeps the raw record in mRawData. Prefab and icon getters
 * load their objects through ResourceManager on first use and cache them. Precache calls all of
 * those getters once, preloads the three weapon sounds and reserves pooled instances.
 * ParseWeaponComponent turns accessory ids into component data grouped by type. Every member that
 * reads mRawData needs Read to have stored the record first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Google.FlatBuffers;
using SA.Common;
using Chiji.Game.Data;
using Chiji.Sound;
using Chiji.Game.Player;
using Chiji.Network;

namespace Chiji.Game.Weapon
{
	/// <summary>
	/// Weapon-specific item data; Read overrides the ItemData loader, and Write produces nothing
	/// here.
	/// </summary>
	public class CtiWeaponData : ItemData
	{
		/// <summary>
		/// Picks which sound id WeaponSoundRid returns; E_MAX matches no branch there, so it yields
		/// 0.
		/// </summary>
		public enum E_SOUND_TYPE
		{
			E_SHOOT,//射击
			E_RELOAD,//换弹
			E_DEPLOY,//拿到枪
			E_MAX
		}

		/// <summary>
		/// Sentinel clip size of -1, meaning the ammo slot does not use clips; UsesClipsForAmmo1
		/// and UsesClipsForAmmo2 compare against it.
		/// </summary>
		public static readonly int WEAPON_NOCLIP = -1;

		//Ammo
		public int miMaxClip1 = WEAPON_NOCLIP;
		/// <summary>
		/// Read never assigns this, so it stays -1 unless set from outside, and UsesClipsForAmmo2
		/// then returns false.
		/// </summary>
		public int miMaxClip2 = WEAPON_NOCLIP;

		public io.dranonix.chiji_protocol.BulletType meAmmo1Type = io.dranonix.chiji_protocol.BulletType._9mm;
		/// <summary>
		/// Read fills only meAmmo1Type; this keeps its _9mm initial value unless assigned
		/// elsewhere.
		/// </summary>
		public io.dranonix.chiji_protocol.BulletType meAmmo2Type = io.dranonix.chiji_protocol.BulletType._9mm;

		public io.dranonix.chiji_protocol.FirearmsType meWeaponType = io.dranonix.chiji_protocol.FirearmsType.ASSAULT_RIFLE;


		/// <summary>
		/// Read does not assign either default clip, so both start at 0.
		/// </summary>
		public int miDefaultClip1;
		public int miDefaultClip2;

		/// <summary>
		/// Tuning floats are stored as CtiCryptValue through an explicit cast from float, both here
		/// and in Read.
		/// </summary>
		public CtiCryptValue mfReloadDuration = (CtiCryptValue)0.0f;			//装弹时间
		public CtiCryptValue mfFireDuration = (CtiCryptValue)0.0f;				//射击间隔

		public string msPrefabName;					//模型prefab
		public string msCrossHairSpr;					//准心Prefab
		public string msShootSound;				//射击音效
		public string msMuzzleEfx;				//枪口特效
		public string msSmokeEfx;					//枪口烟雾
		public string msShellEfx;					//弹壳特效
		public string msDecalEfx;					//弹孔特效
		public CtiCryptValue mfWeight;			//武器重量
		public CtiCryptValue mfDeploy;				//拿枪速度
		public int miRange;				//射击距离
		public Vector3 mvScale = Vector3.one;

		public int miFiringMode;
		public int miReloadMethod;

		//射击后座力
		public CtiCryptValue mfAimPrecision;//准度
		public CtiCryptValue mfLockRange;//瞄准范围

		public CtiCryptValue mRecoilUpBase;	//后座力上基础
		public CtiCryptValue mRecoilLateralBase; //后座力水平基础
		public CtiCryptValue mRecoilUpModifier;	//后座上点上限
		public CtiCryptValue mRecoilLateralModifier;//后座左右点上限
		public CtiCryptValue mRecoilUpMax; //后座力上点最大值
		public CtiCryptValue mRecoilLateralMax;//后座力水平最大值
		public CtiCryptValue mRecoilDirectionChange;//永久增加方向改变
		public CtiCryptValue mRecoilRecoverySpeed;//后座力恢复速度
		public CtiCryptValue mRecoilCrouchModifier;//蹲下修正
		public CtiCryptValue mRecoilWalkModifier;//走路修正
		public CtiCryptValue mRecoilRunModifier;//跑步修正
		public CtiCryptValue mRecoilJumpModifier;//跳跃修正
		/// <summary>
		/// A copy of the record's Sway struct, taken in Read through Sway.Value.
		/// </summary>
		public io.dranonix.chiji.fbs.FirearmsSWay mSway;

		//散射
		public CtiCryptValue mSpreadBaseSpread;//基础散布
		public CtiCryptValue mSpreadAimingModifier;	//瞄准修正
		public CtiCryptValue mSpreadAdsModifier;	//瞄准镜修正
		public CtiCryptValue mSpreadFiringModifier;//射击修正
		public CtiCryptValue mSpreadCrouchModifier;	//蹲下修正
		public CtiCryptValue mSpreadWalkModifier;	//走路修正
		public CtiCryptValue mSpreadRunModifier;	//跑步修正
		public CtiCryptValue mSpreadJumpModifier;	//跳跃修正

		//相机角度的改变
		public io.dranonix.chiji.fbs.FirearmsCameraAdjust mCameraAdjust;

		//Crosshair
		public CtiCryptValue mCrossHairCrosshairChange;	//最大散布
		public CtiCryptValue mCrossHairWalkCrosshair;	//走路
		public CtiCryptValue mCrossHairRunCrosshair;//跑步
		public CtiCryptValue mCrossHairCrouchCrosshair;//下蹲
		public CtiCryptValue mCrossHairJumpCrosshair; //跳跃
		public CtiCryptValue mCrossHairShootCrosshair;//射击散布
		public CtiCryptValue mCrossHairMaxShootCrosshair;//射击散布
		public CtiCryptValue mCrossHairCrosshairSpread;

		//UI Icon
		public Sprite mBigIcon;
		public Sprite mSmallIcon;
		public Sprite mNotifyIcon;

        /// <summary>
        /// Copied from BulletCount in Read and cast to int.
        /// </summary>
        public int miBulletCount;			// 弹片数量

		//配件数据
		public Dictionary<int, List<CtiWeaponComponentData>> mWeaponComponentData = 
			new Dictionary<int, List<CtiWeaponComponentData>>();

		//固定配件
		public Dictionary<int, CtiWeaponComponentData> mFixedComponentData =
			new Dictionary<int, CtiWeaponComponentData>();					

		//缓存当前武器的各种prefab
		private GameObject mPrefabModelObj;
		private GameObject mPrefabCrossHairObj;
		private GameObject mPrefabMuzzleObj;
		private GameObject mPrefabSmokeObj;
		private GameObject mPrefabShellObj;
		private GameObject mPrefabDecalObj;
		private GameObject mPrefabDecalSmokeObj;

		//缓存flatbuffer::raw数据
		private io.dranonix.chiji.fbs.Firearms mRawData;

		/// <summary>
		/// Layer mask for decal placement, set by Init at the end of Read.
		/// </summary>
		public int miDecalLayerMask;

		public CtiWeaponData(){}

		/// <summary>
		/// The base weapon has no bullet behaviour and returns the struct's default value;
		/// subclasses may override this.
		/// </summary>
		public virtual io.dranonix.chiji.fbs.FirearmBulletBehaviour GetBulletBehaviour()
		{
			return default(io.dranonix.chiji.fbs.FirearmBulletBehaviour);
		}

		/// <summary>
		/// Returns the shoot sound rid straight from the record, the same value WeaponSoundRid
		/// gives for E_SHOOT.
		/// </summary>
		public virtual int GetShootSound()
		{
			return mRawData.ShootSound;
		}

		public int GetMaxClip1()
		{
			return miMaxClip1;
		}
		public int GetMaxClip2()
		{
			return miMaxClip2;
		}
		/// <summary>
		/// True for any clip size other than -1. For example, a record with AmmoPerMag 30 gives 30,
		/// so this returns true.
		/// </summary>
		public bool UsesClipsForAmmo1()
		{
			return miMaxClip1 != WEAPON_NOCLIP;
		}
		public bool UsesClipsForAmmo2()
		{
			return miMaxClip2 != WEAPON_NOCLIP;
		}
		public int GetDefaultClip1()
		{
			return miDefaultClip1;
		}
		public int GetDefaultClip2()
		{
			return miDefaultClip2;
		}

		/// <summary>
		/// Unlike the other prefab getters, this one does not check the name for empty. A null
		/// result is not cached, so a failed load is tried again on every call.
		/// </summary>
		public GameObject GetModelPrefab()
		{
			if( mPrefabModelObj == null )
			{
				mPrefabModelObj = ResourceManager.instance.GetPrefab(msPrefabName);
			}
			return mPrefabModelObj;
		}

		public GameObject GetCrossHairPrefab()
		{
			// An empty path skips loading and returns null. A null cache slot is filled on the
			// next call that finds a usable path.
			if( mPrefabCrossHairObj == null && !string.IsNullOrEmpty(msCrossHairSpr))
			{
				mPrefabCrossHairObj = ResourceManager.instance.GetPrefab(msCrossHairSpr);
			}
			return mPrefabCrossHairObj;
		}

		public GameObject GetMuzzlePrefab()
		{
			if(mPrefabMuzzleObj == null  && !string.IsNullOrEmpty(msMuzzleEfx))
			{
				mPrefabMuzzleObj = ResourceManager.instance.GetPrefab(msMuzzleEfx);
			}
			return mPrefabMuzzleObj;
		}

		public GameObject GetSmokePrefab()
		{
			if(mPrefabSmokeObj == null && !string.IsNullOrEmpty(msSmokeEfx))
			{
				mPrefabSmokeObj = ResourceManager.instance.GetPrefab(msSmokeEfx);
			}
			return mPrefabSmokeObj;
		}

		public GameObject GetShellPrefab()
		{
			if(mPrefabShellObj == null && !string.IsNullOrEmpty(msShellEfx))
			{
				mPrefabShellObj = ResourceManager.instance.GetPrefab(msShellEfx);
			}
			return mPrefabShellObj;
		}

		public GameObject GetDecalPrefab()
		{
			if(mPrefabDecalObj == null && !string.IsNullOrEmpty( msDecalEfx ))
			{
				mPrefabDecalObj = ResourceManager.instance.GetPrefab(msDecalEfx);
			}
			return mPrefabDecalObj;
		}

		/// <summary>
		/// Loads the prefab named by Art.Weaponicon and takes the sprite from its SpriteRenderer.
		/// If the prefab or renderer is missing, mBigIcon stays null and the lookup runs again next
		/// time.
		/// </summary>
		public virtual Sprite GetBigIcon()
		{
            if (mBigIcon == null)
            {
                GameObject obj = ResourceManager.instance.GetPrefab(mRawData.Art.Value.Weaponicon);
                if (obj != null)
                {
                    SpriteRenderer render = obj.GetComponent<SpriteRenderer>();
                    if (render != null)
                    {
                        mBigIcon = render.sprite;
                    }
                }
            }

			return mBigIcon;
		}

		/// <summary>
		/// Works like GetBigIcon, but uses the Art.Icon path.
		/// </summary>
		public virtual Sprite GetSmallIcon()
        {
            if (mSmallIcon == null)
            {
                GameObject obj = ResourceManager.instance.GetPrefab(mRawData.Art.Value.Icon);
                if (obj != null)
                {
                    SpriteRenderer render = obj.GetComponent<SpriteRenderer>();
                    if (render != null)
                    {
                        mSmallIcon = render.sprite;
                    }
                }
            }
			return mSmallIcon;
		}

		/// <summary>
		/// Works like GetBigIcon, but uses the Art.UseWeaponIcon path.
		/// </summary>
		public virtual Sprite GetNotifyIcon()
		{
            if (mNotifyIcon == null)
            {
                GameObject obj = ResourceManager.instance.GetPrefab(mRawData.Art.Value.UseWeaponIcon);
                if (obj != null)
                {
                    SpriteRenderer render = obj.GetComponent<SpriteRenderer>();
                    if (render != null)
                    {
                        mNotifyIcon = render.sprite;
                    }
                }
            }
			return mNotifyIcon;
		}

		/// <summary>
		/// Set once Precache has finished, so later calls do nothing.
		/// </summary>
		private bool mbInit = false;
		/// <summary>
		/// Fills every prefab and icon cache, preloads sounds, then reserves pooled copies: 30
		/// decals, 10 muzzle flashes and 10 shells.
		/// </summary>
		public virtual void Precache()
		{
			if(!mbInit)
			{
				GetModelPrefab();
				GetCrossHairPrefab();

				GetMuzzlePrefab();
				GetSmokePrefab();
				GetShellPrefab();
				GetDecalPrefab();

				GetBigIcon();
				GetSmallIcon();
				GetNotifyIcon();

				PrecacheSound();

				// Reservation reads the cache fields directly, so it must come after the getter
				// calls above; a prefab that failed to load is skipped.
				if(mPrefabDecalObj != null)
					ObjectPool.instance.Reserve(mPrefabDecalObj, 30);

				if(mPrefabMuzzleObj != null)
					ObjectPool.instance.Reserve(mPrefabMuzzleObj, 10);

				if(mPrefabShellObj != null)
					ObjectPool.instance.Reserve(mPrefabShellObj, 10);

				if(mPrefabDecalSmokeObj != null)
					ObjectPool.instance.Reserve(mPrefabDecalSmokeObj, 30);

				mbInit = true; 
			}
		}

		/// <summary>
		/// Asks BattleSoundClipPreload for the reload, shoot and deploy clips so they are loaded
		/// before the first shot.
		/// </summary>
		protected virtual void PrecacheSound()
		{
			BattleSoundClipPreload.instance.GetAudioClip(mRawData.ReloadSound);
			BattleSoundClipPreload.instance.GetAudioClip(mRawData.ShootSound);
			BattleSoundClipPreload.instance.GetAudioClip(mRawData.DeploySound);
		}

		/// <summary>
		/// Casts fb to Firearms, so a record of any other type throws here. Art, Recoil, Spread,
		/// Sway, Camera and Crosshair are read through .Value without a check, so the record must
		/// contain them. Offset and Rotation are optional.
		/// </summary>
		public override void Read (IFlatbufferObject fb)
		{
			mRawData = (io.dranonix.chiji.fbs.Firearms)fb;

			miRid = (int)mRawData.Rid;
			msName = (StaticDataManager.instance.GetLocalizationText(mRawData.Title));
			msDescription = (StaticDataManager.instance.GetLocalizationText(mRawData.Overview));
			msPrefabName = (mRawData.Art.Value.Pickup);
			msMuzzleEfx = (mRawData.Art.Value.MuzzleFlash);
			msShellEfx = (mRawData.Art.Value.Shell);
			msSmokeEfx = (mRawData.Art.Value.Smoke);
			msDecalEfx = (mRawData.Art.Value.Decal);
			// The magazine size sets miMaxClip1; a value of -1 would mark the weapon as clipless.
			miMaxClip1 = mRawData.AmmoPerMag;
			mfFireDuration = (CtiCryptValue)(mRawData.TimeBetweenShots);
			// The reload time comes from the record's Duration field.
			mfReloadDuration = (CtiCryptValue)(mRawData.Duration);

			miRange = (int)mRawData.Range;
			// Casts to the protocol enum by number, so both enums must use the same numeric
			// values.
			meAmmo1Type = (io.dranonix.chiji_protocol.BulletType)mRawData.BulletType;

			meWeaponType = (io.dranonix.chiji_protocol.FirearmsType)mRawData.FirearmsType;

			miFiringMode = mRawData.FiringMode;
			miReloadMethod = mRawData.ReloadMethod;

			mRecoilUpBase = (CtiCryptValue)(mRawData.Recoil.Value.UpBase);
			mRecoilLateralBase = (CtiCryptValue)(mRawData.Recoil.Value.LateralBase);
			mRecoilUpModifier = (CtiCryptValue)(mRawData.Recoil.Value.UpModifier);
			mRecoilLateralModifier = (CtiCryptValue)(mRawData.Recoil.Value.LateralModifier);
			mRecoilUpMax = (CtiCryptValue)(mRawData.Recoil.Value.UpMax);
			mRecoilLateralMax = (CtiCryptValue)(mRawData.Recoil.Value.LateralMax);
			mRecoilDirectionChange = (CtiCryptValue)(mRawData.Recoil.Value.DirectionChange);
			mRecoilRecoverySpeed = (CtiCryptValue)(mRawData.Recoil.Value.RecoverySpeed);
			mRecoilCrouchModifier = (CtiCryptValue)(mRawData.Recoil.Value.CrouchModifier);
			mRecoilWalkModifier = (CtiCryptValue)(mRawData.Recoil.Value.WalkModifier);
			mRecoilRunModifier = (CtiCryptValue)(mRawData.Recoil.Value.RunModifier);
			mRecoilJumpModifier = (CtiCryptValue)(mRawData.Recoil.Value.JumpModifier);

			mfDeploy = (CtiCryptValue)(mRawData.Deploy);
			mfWeight = (CtiCryptValue)(mRawData.Weight);

			mSpreadBaseSpread = (CtiCryptValue)(mRawData.Spread.Value.BaseSpread);
			mSpreadAimingModifier = (CtiCryptValue)(mRawData.Spread.Value.AimingModifier);
			mSpreadAdsModifier = (CtiCryptValue)(mRawData.Spread.Value.AdsModifier);
			mSpreadFiringModifier = (CtiCryptValue)(mRawData.Spread.Value.FiringModifier);
			mSpreadCrouchModifier = (CtiCryptValue)(mRawData.Spread.Value.CrouchModifier);
			mSpreadWalkModifier = (CtiCryptValue)(mRawData.Spread.Value.WalkModifier);
			mSpreadRunModifier = (CtiCryptValue)(mRawData.Spread.Value.RunModifier);
			mSpreadJumpModifier = (CtiCryptValue)(mRawData.Spread.Value.JumpModifier);

			mSway  = mRawData.Sway.Value;

			mCameraAdjust = mRawData.Camera.Value;

			//Crosshair
			msCrossHairSpr = (mRawData.Crosshair.Value.CrosshairPath);
			mCrossHairCrosshairChange = (CtiCryptValue)(mRawData.Crosshair.Value.CrosshairChange);
			mCrossHairWalkCrosshair = (CtiCryptValue)(mRawData.Crosshair.Value.WalkCrosshair);
			mCrossHairRunCrosshair = (CtiCryptValue)(mRawData.Crosshair.Value.RunCrosshair);
			mCrossHairCrouchCrosshair = (CtiCryptValue)(mRawData.Crosshair.Value.CrouchCrosshair);
			mCrossHairJumpCrosshair = (CtiCryptValue)(mRawData.Crosshair.Value.JumpCrosshair);
			mCrossHairShootCrosshair = (CtiCryptValue)(mRawData.Crosshair.Value.ShootCrosshair);
			mCrossHairMaxShootCrosshair = (CtiCryptValue)(mRawData.Crosshair.Value.MaxShootCrosshair);
			mCrossHairCrosshairSpread = (CtiCryptValue)(mRawData.Crosshair.Value.CrosshairSpread);

			miBulletCount = (int)(mRawData.BulletCount);
			mfAimPrecision = (CtiCryptValue)(mRawData.AimPrecision);
			mfLockRange = (CtiCryptValue)(mRawData.AimRange);

			// Without an offset, the position stays at its zero default and the rotation stays at
			// identity.
			if (mRawData.Offset.HasValue) {
				mOffsetPos = Vec3ToVector3(mRawData.Offset.Value);
			}
			if (mRawData.Rotation.HasValue) {
				// Quaternion.Euler reads the stored vector as angles in degrees.
				mOffsetRot = Quaternion.Euler(Vec3ToVector3(mRawData.Rotation.Value));
			}

			// Runs last so the decal mask is set once loading is done.
			Init();
		}

		/// <summary>
		/// Reads the title and overview again from the stored record ids, so the name and
		/// description follow the current localization.
		/// </summary>
		public override void ResetLocalize()
		{
			msName = (StaticDataManager.instance.GetLocalizationText(mRawData.Title));
			msDescription = (StaticDataManager.instance.GetLocalizationText(mRawData.Overview));
			base.ResetLocalize();
		}

		public Vector3 mOffsetPos = new Vector3(); 
		public Quaternion mOffsetRot = Quaternion.identity;

		/// <summary>
		/// Looks up each accessory rid with ItemDataManager. Ids of 0 or less are skipped, and so
		/// is any item whose data is not a CtiWeaponComponentData. For example, two scopes and one
		/// grip give two lists, one with two entries and one with one.
		/// </summary>
		public virtual void ParseWeaponComponent()
		{
			int length = (int)mRawData.AccessoriesLength;
			for(int i = 0; i < length; i++)
			{
				int rid = (int)mRawData.Accessories(i);
				if(rid <= 0)
					continue;

				CtiWeaponComponentData cd = ItemDataManager.instance.GetItem(rid).mData as CtiWeaponComponentData;
				if(cd == null)
					continue;

				// Casts meType through sbyte to build the key, so negative type values also become
				// negative keys.
				int keyType = (sbyte)cd.meType;

				if(!mWeaponComponentData.ContainsKey(keyType))
				{
					mWeaponComponentData.Add(keyType, new List<CtiWeaponComponentData>());
				}
				mWeaponComponentData[keyType].Add(cd) ;
			}

			length = (int)mRawData.FixedAccessoriesLength;
			for(int i = 0; i < length; i++)
			{
				int rid = (int)mRawData.FixedAccessories(i);
				if(rid <= 0)
					continue;

				CtiWeaponComponentData cd = ItemDataManager.instance.GetItem(rid).mData as CtiWeaponComponentData;
				if(cd == null)
					continue;

				int keyType = (sbyte)cd.meType;

				// The first fixed accessory of each type wins; later ones of the same type are
				// dropped silently.
				if(!mFixedComponentData.ContainsKey(keyType))
				{
					mFixedComponentData.Add(keyType, cd);
				}
			}
		}

		protected void Init()
		{
			// Builds the mask from layers named Default, RemoteCollider, Door and Vehicle;
			// LayerMask.GetMask leaves out any name that does not exist.
			miDecalLayerMask = LayerMask.GetMask("Default", "RemoteCollider", "Door", "Vehicle");
		}

		/// <summary>
		/// Weapon data is only read in; nothing is serialized back, so this returns null.
		/// </summary>
		public override FlatBuffers.IFlatbufferObject Write()
		{
			return null;
		}

		private Vector3 Vec3ToVector3(io.dranonix.chiji.fbs.Vec3 vec)
		{
			return new Vector3(vec.X, vec.Y, vec.Z);
		}

		/// <summary>
		/// Reads straight from the record, independent of what ParseWeaponComponent stored.
		/// </summary>
		public virtual int FixedAccessoriesLength
		{
			get 
			{
				return mRawData.FixedAccessoriesLength;
			}
		}

		public virtual int FixedAccessories(int i)
		{
			return mRawData.FixedAccessories(i);
		}

		public virtual int ReloadMethod
		{
			get { return mRawData.ReloadMethod; }
		}

		public virtual int CrosshairType
		{
			get { return mRawData.Crosshair.Value.CrosshairType; }
		}

		/// <summary>
		/// Maps the sound type to the matching rid in the record; any type without a branch returns
		/// 0.
		/// </summary>
		public virtual int WeaponSoundRid(CtiWeaponData.E_SOUND_TYPE type)
		{
			int rid = 0;
			if(type == E_SOUND_TYPE.E_RELOAD)
			{
				rid = mRawData.ReloadSound;
			}
			else if(type == E_SOUND_TYPE.E_SHOOT)
			{
				rid = mRawData.ShootSound;
			}
			else if(type == E_SOUND_TYPE.E_DEPLOY)
			{
				rid = mRawData.DeploySound;
			}
			return rid;
		}
	}
}
