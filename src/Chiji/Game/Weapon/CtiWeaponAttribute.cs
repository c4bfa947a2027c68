/*
 * Holds one weapon's effective stats after attached accessories are applied. Dirty is set from
 * outside, and UpdateAttribute then rebuilds the stats only once per change. The rebuild first
 * resets the values from WeaponData and the shoot sound info, then adds up modifiers from
 * accessory slots 11 through 15 and applies them. The stored values are CtiCryptValue but are
 * assigned and scaled with plain numbers.
 */
using UnityEngine;

namespace Chiji.Game.Weapon
{
    public class CtiWeaponAttribute
    {
        private CtiBaseHotWeapon mWeapon;
        /// <summary>
        /// Changes only through the Dirty property or UpdateAttribute, which clears it.
        /// </summary>
        private bool mbDirty;

        public CtiCryptValue mfReloadDuration;
        public CtiCryptValue miMaxClip1;
        public CtiCryptValue mfSpread;
        public CtiCryptValue mRecoilX;
        public CtiCryptValue mRecoilY;
        public CtiCryptValue mfAimPrecision;
        public CtiCryptValue mfLockRange;
        public CtiCryptValue mfSoundVolume;
        public bool mbEffect;

        public CtiWeaponAttribute(CtiBaseHotWeapon weapon)
        {
            mWeapon = weapon;
        }

        public bool Dirty
        {
            get { return mbDirty; }
            set { mbDirty = value; }
        }

        /// <summary>
        /// Reset must come before Refresh because Refresh multiplies the current values. Without
        /// the reset, each update would compound the earlier modifiers.
        /// </summary>
        public void UpdateAttribute()
        {
            if (mbDirty)
            {
                mbDirty = false;
                ResetAttribute();
                RefreshAttribute();
            }
        }

        public void ResetAttribute()
        {
            mRecoilX = mWeapon.WeaponData.mRecoilLateralBase;
            mRecoilY = mWeapon.WeaponData.mRecoilUpBase;

            miMaxClip1 = mWeapon.WeaponData.miMaxClip1;
            mfReloadDuration = mWeapon.WeaponData.mfReloadDuration;
            mfSpread = mWeapon.WeaponData.mSpreadBaseSpread;
            mfAimPrecision = mWeapon.WeaponData.mfAimPrecision;

            // These starting values are passed by ref, and only vol is copied into mfSoundVolume
            // afterwards.
            float time = 50;
            float vol = 1.0f;
            Singleton<Chiji.Sound.BattleSoundClipPreload>.instance.GetSoundInfo(mWeapon.WeaponData.GetShootSound(), ref vol, ref time);
            mfSoundVolume = vol;
            mbEffect = true;
        }

        public void RefreshAttribute()
        {
            //统计改变信息
            int iStart = 11;
            int iEnd = 16;
            float reloadTimeAdd = 0.0f;
            float clipAdd = 0.0f;
            float spreadAdd = 0.0f;
            float recoilXAdd = 0.0f;
            float recoilYAdd = 0.0f;
            float AimPrecisionAdd = 0.0f;
            float soundVolumeAdd = 0.0f;
            float lockRangeAdd = 0.0f;
            bool bEffect = true;
            // Slot numbers 11 to 15 are cast to the accessory enum, and empty slots are skipped,
            // so with no accessories every sum stays 0 and bEffect stays true.
            for (int i = iStart; i < iEnd; ++i)
            {
                CtiWeaponComponentBase component = mWeapon.GetWeaponComponent((io.dranonix.chiji_protocol.FirearmsAccessoriesType)(sbyte)i);
                if (component == null)
                {
                    continue;
                }
                CtiWeaponComponentData componentData = component.mWeaponComponentData;
                reloadTimeAdd += componentData.mfReloadTime;
                clipAdd += componentData.mfClipNumAdd;
                spreadAdd += componentData.mfSpread;
                recoilXAdd += componentData.mRecoilX;
                recoilYAdd += componentData.mRecoilY;
                AimPrecisionAdd += componentData.mfAimPrecision;
                soundVolumeAdd += componentData.mfSoundVolume;
                lockRangeAdd += componentData.mfLockRange;
                if (!componentData.mbEffect)
                {
                    bEffect = false;
                }
            }
            //根据改变重新计算属性
            mfReloadDuration *= Mathf.Clamp01(1.0f - reloadTimeAdd);
            // Reductions are summed and applied as a factor of 1 minus the sum, clamped to 0..1,
            // so a sum above 1 gives 0. A clip of 30 with clipAdd 0.25 gives 37.5, which rounds up
            // to 38.
            miMaxClip1 = Mathf.CeilToInt((int)miMaxClip1 * (1.0f + clipAdd));
            // For example, spread modifiers of 0.1 and 0.15 multiply the base spread by 0.75.
            mfSpread *= Mathf.Clamp01(1.0f - spreadAdd);
            mRecoilX *= Mathf.Clamp01(1.0f - recoilXAdd);
            mRecoilY *= Mathf.Clamp01(1.0f - recoilYAdd);
            // This is computed from WeaponData rather than the current value, and its factor is
            // not clamped.
            mfAimPrecision = mWeapon.WeaponData.mfAimPrecision * (1.0f + AimPrecisionAdd);
            // ResetAttribute never sets this field; here it is rebuilt as base plus bonuses,
            // capped at the weapon's range. A base of 50 with a bonus of 30 and range 70 gives 70.
            mfLockRange = Mathf.Min((float)mWeapon.WeaponData.mfLockRange + lockRangeAdd, mWeapon.WeaponData.miRange);
            // Unlike the stats above, this factor has no clamp.
            mfSoundVolume *= (1.0f - soundVolumeAdd);
            // A single accessory with mbEffect false turns the effect off for the whole weapon.
            mbEffect = bEffect;
        }
    }
}
