/*
 * Keeps one crosshair view per crosshair type and shows the one that matches the equipped weapon.
 * SetCrossHair hides the current view, then reuses a cached view for the weapon's type or spawns
 * one from the weapon's prefab, and parents it under the battle panel. The panel transform is
 * looked up once and cached in mParent. UnInit clears that cache, the views map and the current
 * view.
 */
using System.Collections.Generic;
using UnityEngine;
using Chiji.Gameplay.UI;
using Chiji.Game.Weapon;
using Chiji.UI;
namespace Chiji.Game.UI
{
    public class CtiCrosshairCtrl : Singleton<CtiCrosshairCtrl>
    {
        /// <summary>
        /// Keyed by WeaponData.CrosshairType, so weapons that share a type also share one view
        /// instance.
        /// </summary>
        Dictionary<int, CtiCrosshairView> mCrosshairMap = new Dictionary<int, CtiCrosshairView>();
        Transform mParent;
        public CtiCrosshairView mCurrentCrosshair;

        /// <summary>
        /// Returns null without caching when the weapon has no crosshair prefab, so a later call
        /// for that type tries to spawn again. It is only called for types not yet in the map, so
        /// Add never meets a duplicate key.
        /// </summary>
        private CtiCrosshairView Spawn(CtiBaseHotWeapon weapon)
        {
            GameObject prefab = weapon.WeaponData.GetCrossHairPrefab();
            if (prefab != null)
            {
                Transform parent = GetBattleMainTrm();
                GameObject obj = GameObject.Instantiate(prefab, Vector3.zero, Quaternion.identity, parent);                
                obj.transform.localPosition = Vector3.zero;
                CtiCrosshairView view = obj.GetComponent<CtiCrosshairView>();
                view.SetData(weapon);
                mCrosshairMap.Add(weapon.WeaponData.CrosshairType, view);
                return view;
            }
            return null;
        }

        public void SetCrossHair(CtiBaseHotWeapon weapon)
        {
            if (mCurrentCrosshair != null)
            {
                mCurrentCrosshair.Reset();
                MonoExtension.SetActiveSafely(mCurrentCrosshair.gameObject, false);
                mCurrentCrosshair.SetData(weapon);
            }
            if (mCrosshairMap.ContainsKey(weapon.WeaponData.CrosshairType))
            {
                mCurrentCrosshair = mCrosshairMap[weapon.WeaponData.CrosshairType];
                if (mCurrentCrosshair != null)
                {
                    MonoExtension.SetActiveSafely(mCurrentCrosshair.gameObject, true);
                    mCurrentCrosshair.SetData(weapon);
                }
            }
            else
            {
                // This may leave mCurrentCrosshair null, and the check below then skips parenting.
                mCurrentCrosshair = Spawn(weapon);                
            }
            if (mCurrentCrosshair != null)
            {
                AttachParent(mCurrentCrosshair);
            }
        }
        /// <summary>
        /// Re-parents under the panel's first inventory object and resets local position and scale.
        /// This is needed because Spawn may have run before the panel could be found.
        /// </summary>
        private void AttachParent(CtiCrosshairView view)
        {
            if (mParent == null)
            {
                GetBattleMainTrm();
            }
            if (mParent != null)
            {
                view.GetComponent<RectTransform>().SetParent(mParent);
                view.transform.localPosition = Vector3.zero;
                view.transform.localScale = Vector3.one;                
            }
        }

        private Transform GetBattleMainTrm()
        {
            if (mParent == null)
            {
                // Tries the standard battle panel first, then the Titan variant. If neither window
                // is open, mParent stays null and is looked up again on the next call.
                var window = UIWindowManager.instance.GetWindow("Exporter/UI/Battle/Prefab/BattleMainPanel");
                if (window == null)
                {
                    window = UIWindowManager.instance.GetWindow("Exporter/UI/Battle/Prefab/BattleMainPanel_Titan");
                }
                if (window != null)
                {
                    var go = window.GetComponent<GameObjectInventory>();
                    mParent = go[0].transform;
                }
            }
            return mParent;
        }

        public override void UnInit()
        {
            mParent = null;
            mCrosshairMap.Clear();
            mCurrentCrosshair = null;
            base.UnInit();
        }
    }
}
