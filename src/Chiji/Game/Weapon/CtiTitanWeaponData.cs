/*
 * Turns one TitanFirearm flatbuffer record into weapon data. Read stores the record in mRawData,
 * copies its resource, recoil, spread, crosshair and bullet values into inherited fields, and then
 * calls Init. Sound ids, bullet behaviour, crosshair type and icon keys are read from mRawData on
 * demand, so those members depend on Read having run first. Icons and the shoot-effect prefab are
 * loaded lazily through the resource manager and cached after the first successful lookup. The
 * accessory members report zero slots.
 */
using UnityEngine;
using io.dranonix.chiji.fbs;

namespace Chiji.Game.Weapon
{
    public class CtiTitanWeaponData : CtiWeaponData
    {
        /// <summary>
        /// Kept after Read so that later getters can pull sounds, icons, bullet behaviour and
        /// crosshair type straight from the record.
        /// </summary>
        private TitanFirearm mRawData;
        private int mFirearmType;
        private string msShootEffectStr;
        public float mfBulletRadius;
        /// <summary>
        /// Set by Precache after the first shoot-effect load, so repeated Precache calls skip that
        /// load and go only to the base.
        /// </summary>
        private bool mbTitanDataInit = false;
        /// <summary>
        /// Stays null while the effect name is empty or the lookup finds nothing, so
        /// GetShootEffectPrefab tries the lookup again on its next call.
        /// </summary>
        private GameObject mPrefabShootEfxObj;

        public CtiTitanWeaponData() : base()
        {
        }

        public int GetFirearmType()
        {
            return mFirearmType;
        }

        /// <summary>
        /// The explicit cast throws InvalidCastException for any record that is not a TitanFirearm.
        /// Each .Value read needs the Res, Recoil, Spread, Crosshair and BulletBeh sub-tables to be
        /// present in the record.
        /// </summary>
        public override void Read( FlatBuffers.IFlatbufferObject fb)
        {
            mRawData = (io.dranonix.chiji.fbs.TitanFirearm)fb;
            miRid = mRawData.Rid;
            // Title and Overview are localization keys, not display text. ResetLocalize repeats
            // these two lookups so that the name and description can be resolved again later.
            msName = Singleton<Chiji.Game.Data.StaticDataManager>.instance.GetLocalizationText(mRawData.Res.Value.Title);
            msDescription = Singleton<Chiji.Game.Data.StaticDataManager>.instance.GetLocalizationText(mRawData.Res.Value.Overview);
            msPrefabName = mRawData.Res.Value.Pickup;
            msMuzzleEfx = mRawData.Res.Value.MuzzleFlash;
            msShellEfx = mRawData.Res.Value.Shell;
            msSmokeEfx = mRawData.Res.Value.Smoke;
            msDecalEfx = mRawData.Res.Value.Decal;
            miMaxClip1 = mRawData.AmmoPerMag;
            mfFireDuration = mRawData.TimeBetweenShots;
            mfReloadDuration = mRawData.ReloadTime;
            miRange = mRawData.Range;
            mFirearmType = mRawData.FirearmsType;
            miReloadMethod = mRawData.ReloadMethod;

            mRecoilUpBase = mRawData.Recoil.Value.UpBase;
            mRecoilLateralBase = mRawData.Recoil.Value.LateralBase;
            mRecoilUpModifier = mRawData.Recoil.Value.UpModifier;
            mRecoilLateralModifier = mRawData.Recoil.Value.LateralModifier;
            mRecoilUpMax = mRawData.Recoil.Value.UpMax;
            mRecoilLateralMax = mRawData.Recoil.Value.LateralMax;
            mRecoilDirectionChange = mRawData.Recoil.Value.DirectionChange;
            mRecoilRecoverySpeed = mRawData.Recoil.Value.RecoverySpeed;
            mRecoilCrouchModifier = mRawData.Recoil.Value.CrouchModifier;
            mRecoilWalkModifier = mRawData.Recoil.Value.WalkModifier;
            mRecoilRunModifier = mRawData.Recoil.Value.RunModifier;
            mRecoilJumpModifier = mRawData.Recoil.Value.JumpModifier;

            // Deploy time is fixed at zero for this type and is not taken from the record.
            mfDeploy = 0.0f;
            mfWeight = mRawData.Weight;

            mSpreadBaseSpread = mRawData.Spread.Value.BaseSpread;
            mSpreadAimingModifier = mRawData.Spread.Value.AimingModifier;
            mSpreadAdsModifier = mRawData.Spread.Value.AdsModifier;
            mSpreadFiringModifier = mRawData.Spread.Value.FiringModifier;
            mSpreadCrouchModifier = mRawData.Spread.Value.CrouchModifier;
            mSpreadWalkModifier = mRawData.Spread.Value.WalkModifier;
            mSpreadRunModifier = mRawData.Spread.Value.RunModifier;
            mSpreadJumpModifier = mRawData.Spread.Value.JumpModifier;

            msCrossHairSpr = mRawData.Crosshair.Value.CrosshairPath;
            mCrossHairCrosshairChange = mRawData.Crosshair.Value.CrosshairChange;
            mCrossHairWalkCrosshair = mRawData.Crosshair.Value.WalkCrosshair;
            mCrossHairRunCrosshair = mRawData.Crosshair.Value.RunCrosshair;
            mCrossHairCrouchCrosshair = mRawData.Crosshair.Value.CrouchCrosshair;
            mCrossHairJumpCrosshair = mRawData.Crosshair.Value.JumpCrosshair;
            mCrossHairShootCrosshair = mRawData.Crosshair.Value.ShootCrosshair;
            mCrossHairMaxShootCrosshair = mRawData.Crosshair.Value.MaxShootCrosshair;
            mCrossHairCrosshairSpread = mRawData.Crosshair.Value.CrosshairSpread;

            miBulletCount = mRawData.BulletCount;
            mfBulletRadius = mRawData.BulletBeh.Value.Radius;
            // The view offset is always reset to no translation and no rotation rather than read
            // from data.
            mOffsetPos = Vector3.zero;
            mOffsetRot = Quaternion.identity;
            msShootEffectStr = mRawData.Res.Value.Shooteffect;
            // Init runs only after every field above has been assigned.
            Init();
        }

        public override int GetShootSound()
        {
            return mRawData.Res.Value.ShootSound;
        }

        public override void ResetLocalize()
        {
            msName = Singleton<Chiji.Game.Data.StaticDataManager>.instance.GetLocalizationText(mRawData.Res.Value.Title);
            msDescription = Singleton<Chiji.Game.Data.StaticDataManager>.instance.GetLocalizationText(mRawData.Res.Value.Overview);
        }

        public override FirearmBulletBehaviour GetBulletBehaviour()
        {
            return mRawData.BulletBeh.Value;
        }

        /// <summary>
        /// The clips that come back are discarded; only the side effects of each preload lookup
        /// matter here.
        /// </summary>
        protected override void PrecacheSound()
        {
            Singleton<Chiji.Sound.BattleSoundClipPreload>.instance.GetAudioClip(mRawData.Res.Value.ReloadSound);
            Singleton<Chiji.Sound.BattleSoundClipPreload>.instance.GetAudioClip(mRawData.Res.Value.ShootSound);
        }

        /// <summary>
        /// No accessory data is parsed. FixedAccessories returns 0 for any index and
        /// FixedAccessoriesLength is 0, so a loop bounded by that length never calls it.
        /// </summary>
        public override void ParseWeaponComponent(){
            
        }
        public override int FixedAccessories(int i){
            return 0;
        }
        public override int ReloadMethod { get { return mRawData.ReloadMethod; } }
        public override int CrosshairType { get { return mRawData.Crosshair.Value.CrosshairType; } }
        public override int FixedAccessoriesLength { get { return 0; } }
    /// <summary>
    /// Maps a sound kind to its record id: E_RELOAD gives ReloadSound, E_SHOOT gives ShootSound,
    /// and any other kind gives 0.
    /// </summary>
    public override int WeaponSoundRid(E_SOUND_TYPE type){
        int ret = 0;
        if(type == E_SOUND_TYPE.E_RELOAD ){
            ret = mRawData.Res.Value.ReloadSound;
        }
        else if(type == E_SOUND_TYPE.E_SHOOT ){
            ret = mRawData.Res.Value.ShootSound;
        }
        return ret;
    }

    /// <summary>
    /// Caches the sprite only when the prefab exists and has a SpriteRenderer. Otherwise the method
    /// returns null and looks again on the next call. GetBigIcon and GetNotifyIcon follow the same
    /// pattern with the Weaponicon and UseWeaponIcon keys.
    /// </summary>
    public override Sprite GetSmallIcon()
    {
        if (mSmallIcon == null)
        {
            GameObject iconObj = Singleton<SA.Common.ResourceManager>.instance.GetPrefab(mRawData.Res.Value.Icon);
            if (iconObj != null)
            {
                SpriteRenderer ren = iconObj.GetComponent<SpriteRenderer>();
                if (ren != null)
                {
                    mSmallIcon = ren.sprite;
                }
            }
        }
        return mSmallIcon;
    }

    public override Sprite GetBigIcon()
    {
        if (mBigIcon == null)
        {
            GameObject iconObj = Singleton<SA.Common.ResourceManager>.instance.GetPrefab(mRawData.Res.Value.Weaponicon);
            if (iconObj != null)
            {
                SpriteRenderer ren = iconObj.GetComponent<SpriteRenderer>();
                if (ren != null)
                {
                    mBigIcon = ren.sprite;
                }
            }
        }
        return mBigIcon;
    }

    public override Sprite GetNotifyIcon()
    {
        if (mNotifyIcon == null)
        {
            GameObject iconObj = Singleton<SA.Common.ResourceManager>.instance.GetPrefab(mRawData.Res.Value.UseWeaponIcon);
            if (iconObj != null)
            {
                SpriteRenderer ren = iconObj.GetComponent<SpriteRenderer>();
                if (ren != null)
                {
                    mNotifyIcon = ren.sprite;
                }
            }
        }
        return mNotifyIcon;
    }

    public GameObject GetShootEffectPrefab()
    {
        // Both checks are needed. A cached prefab skips the lookup, and an empty name, as before
        // Read, never reaches the resource manager.
        if (mPrefabShootEfxObj == null && !string.IsNullOrEmpty(msShootEffectStr))
        {
            mPrefabShootEfxObj = Singleton<SA.Common.ResourceManager>.instance.GetPrefab(msShootEffectStr);
        }

        return mPrefabShootEfxObj;
    }
        /// <summary>
        /// The shoot effect is fetched at most once through this guard, while base.Precache runs on
        /// every call.
        /// </summary>
        public override void Precache()
        {
            if (!mbTitanDataInit)
            {
                GetShootEffectPrefab();
                mbTitanDataInit = true;
            }
            base.Precache();
        }
    }
}
