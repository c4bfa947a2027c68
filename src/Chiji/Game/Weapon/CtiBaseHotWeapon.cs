/*
 * Runs the client side of a firearm: clip and reserve ammo checks, full and one-round-at-a-time
 * reloading, firing with spread, recoil and scoped aiming, plus attachable accessories held in a
 * dictionary keyed by accessory type. Shoot decides between firing, reloading or flagging an empty
 * shot, and PrimaryAttack turns each bullet into a pooled client event for the owner. FrameTick
 * drives the timed parts every frame: it decays the shot counter that scales recoil, finishes or
 * continues reloads through CheckReload, and refreshes the lazily built weapon attributes. Recoil
 * is a DOTween tween on the owner's PunchAngle that kicks out and then recovers to zero. All
 * timestamps compare against realGameTime scaled by 1.0e-3.
 */
using UnityEngine;

using System.Collections.Generic;

using Chiji.Game.Data;
using Chiji.PhysX;
using Chiji.Game.Entity;
using Chiji.Game.Player;
using Chiji.Game.UI;
using Chiji.Network;
using Chiji.Sound;
using Chiji.Gameplay;
using Chiji.Gameplay.Utilities;

using DG.Tweening;

namespace Chiji.Game.Weapon
{
    /// <summary>
    /// Base firearm built on the combat weapon; the recoil, reload and accessory logic below all
    /// share the timing fields declared here.
    /// </summary>
    public class CtiBaseHotWeapon : CtiBaseCombatWeapon
    {
        /// <summary>
        /// True from the moment DefaultReload starts a reload until FinishReload clears it;
        /// CheckReload and Shoot both test it.
        /// </summary>
        protected bool m_bInReload = false;

        /// <summary>
        /// Chosen in Spawn from the weapon data's ReloadMethod (1 means one round per reload
        /// cycle).
        /// </summary>
        protected bool m_bReloadsSingly = false;

        /// <summary>
        /// Time at which the current single-round reload step ends; only the E_RELOAD_SINGLY branch
        /// of DefaultReload sets it, and CheckReload compares it with the current time.
        /// </summary>
        float m_fReloadSinglyTime = 0.0f;

        /// <summary>
        /// Set by Shoot when both the clip and the owner's reserve are empty; nothing in this class
        /// clears it.
        /// </summary>
        protected bool m_bFireOnEmpty = false;

        //scope
        bool mbScope;
        /// <summary>
        /// Camera handed out by the sight controller while scoped; StopScope toggles it off and
        /// drops the reference.
        /// </summary>
        CtiWeaponCamera mWeaponCamera;

        /// <summary>
        /// -1 until Spawn runs, then the data's default clip or WEAPON_NOCLIP. GetClip1 does not
        /// read this field.
        /// </summary>
        public int m_iClip1 = -1;
        public int m_iClip2 = -1;

        /// <summary>
        /// Filled in Precache from the data's ammo enums; HasAmmo treats -1 in both as a weapon
        /// that needs no ammo.
        /// </summary>
        public int m_iPrimaryAmmoType = -1;
        public int m_iSecondaryAmmoType = -1;

        /// <summary>
        /// Accessories keyed by the int value of their FirearmsAccessoriesType, so each type holds
        /// at most one component; a key may map to null after UnAttachComponent.
        /// </summary>
        public Dictionary<int, CtiWeaponComponentBase> mWeaponComponent = new Dictionary<int, CtiWeaponComponentBase>();
        /// <summary>
        /// Scratch list used by UnAttachComponentAll so keys are removed after enumeration, since a
        /// Dictionary cannot be changed while it is being enumerated.
        /// </summary>
        List<int> _rmComponent = new List<int>(5);

        /// <summary>
        /// Consecutive shots used to grow recoil; PrimaryAttack increments it, FrameTick decays it
        /// and ResetKickOff zeroes it.
        /// </summary>
        protected int m_iShotsFired = 0;
        /// <summary>
        /// Horizontal recoil side, 0 or 1; KickBack pushes punch yaw positive for 1 and negative
        /// for 0.
        /// </summary>
        protected int m_iDirection = 0;

        /// <summary>
        /// Next time FrameTick may drop m_iShotsFired by one.
        /// </summary>
        protected float m_flDecreaseShotsFired = 0;

        /// <summary>
        /// The single recoil tween currently running; each new kick or recovery kills the previous
        /// one first.
        /// </summary>
        DG.Tweening.Tweener mTweener = null;

        /// <summary>
        /// Created on first use by GetWeaponAttribute; FrameTick updates it only once it exists.
        /// </summary>
        CtiWeaponAttribute mWeaponAttr = null; 

        #region HotWeapon Interface
        public CtiBaseHotWeapon()
            : base()
        {
        }

        public bool ReloadSingly
        {
            get
            {
                return m_bReloadsSingly;
            }
        }
        #endregion 

        #region CtiAbstractWeapon Overrides
        /// <summary>
        /// Sets both clips from the data, builds a component for every fixed accessory and picks
        /// the reload style. Fixed accessories are stored through SetWeaponComponent without
        /// calling Attach, unlike AttachComponent.
        /// </summary>
        public override void Spawn(int uid, ItemData wpData, Vector3 pos)
        {
            base.Spawn(uid, wpData, pos);

            if (mWeaponData.UsesClipsForAmmo1())
            {
                m_iClip1 = mWeaponData.GetDefaultClip1();
            }
            else
            {
                m_iClip1 = CtiWeaponData.WEAPON_NOCLIP;
            }

            if (mWeaponData.UsesClipsForAmmo2())
            {
                m_iClip2 = mWeaponData.GetDefaultClip2();
            }
            else
            {
                m_iClip2 = CtiWeaponData.WEAPON_NOCLIP;
            }

            int iLen = mWeaponData.FixedAccessoriesLength;
            for (int i = 0; i < iLen; ++i)
            {
                int wcId = mWeaponData.FixedAccessories(i);
                CtiWeaponComponentData wcData = Chiji.Game.Data.ItemDataManager.instance.GetItem(wcId).mData as CtiWeaponComponentData;

                CtiWeaponComponentBase wcObj = new CtiWeaponComponentBase();
                wcObj.mWeaponComponentData = wcData;

                SetWeaponComponent(wcData.meType, wcObj);
            }

            //clip reload
            if (mWeaponData.ReloadMethod == 1)
            {
                m_bReloadsSingly = true;
            }
            else
            {
                m_bReloadsSingly = false;
            }
        }

        /// <summary>
        /// Copies the data's ammo types into the int fields HasAmmo checks.
        /// </summary>
        protected override void Precache()
        {
            base.Precache();

            m_iPrimaryAmmoType = (int)mWeaponData.meAmmo1Type;
            m_iSecondaryAmmoType = (int)mWeaponData.meAmmo2Type;
        }

        /// <summary>
        /// Clears recoil state and stamps the current time into both the shot decay and next-attack
        /// timestamps, so a freshly drawn weapon can fire at once; the local player's crosshair is
        /// switched to this weapon before the base deploy runs.
        /// </summary>
        public override void Deploy()
        {
            ResetKickOff();

            m_flDecreaseShotsFired = CtiGameplayFramework.instance.realGameTime * 1.0e-3f;

            m_flNextPrimaryAttack = m_flDecreaseShotsFired;

            mbScope = false;
            if (mOwner is CtiLocalPlayer)
            {
                CtiCrosshairCtrl.instance.SetCrossHair(this);
            }

            base.Deploy();
        }

        /// <summary>
        /// Tells each accessory it is dropping, then hides the crosshair only when the local player
        /// is dropping the weapon the host currently holds.
        /// </summary>
        public override void Drop(Vector3 offset)
        {
            foreach (CtiWeaponComponentBase component in mWeaponComponent.Values)
            {
                if (component != null)
                {
                    component.DropWithWeapon();
                }
            }

            if (mOwner is CtiLocalPlayer)
            {
                if (CtiPlayerManager.instance.HostPlayer.playerEntity.WeaponModule.IsCurrentWeapon(this) &&
                    CtiCrosshairCtrl.instance.mCurrentCrosshair != null)
                {
                    CtiCrosshairCtrl.instance.mCurrentCrosshair.gameObject.SetActive(false);
                }
            }

            base.Drop(offset);
        }

        /// <summary>
        /// Tells each accessory it is being picked up and resets then refreshes the attributes
        /// before the base pickup assigns the new owner.
        /// </summary>
        public override void PickUp(CtiAbstractPlayer player)
        {
            foreach (CtiWeaponComponentBase component in mWeaponComponent.Values)
            {
                if (component != null)
                {
                    component.PickUpWithWeapon();
                }
            }

            //reset attribute
            GetWeaponAttribute().ResetAttribute();
            GetWeaponAttribute().RefreshAttribute();

            base.PickUp(player);
        }

        /// <summary>
        /// Scopes only when the weapon is active, ready and has a SIGHT component. The sight's data
        /// selects the weapon camera, the crosshair is hidden while it is on, and the open-scope
        /// event is broadcast only when the owner is the host player.
        /// </summary>
        public virtual void Scope()
        {
            if (m_iWeaponState == E_WEAPON_STATE.E_WEAPON_IS_ACTIVE &&
                m_eSubType == E_WEAPON_SUB_STATE.E_READY)
            {
                if (HasSight())
                {
                    mbScope = true;
                    CtiWeaponComponentData sightData = GetWeaponComponent(io.dranonix.chiji_protocol.FirearmsAccessoriesType.SIGHT).mWeaponComponentData as CtiWeaponComponentData;
                    mWeaponCamera = CtiWeaponSightCtrl.instance.GetWeaponCamera(sightData, mOwner.cachedTrans);

                    if (CtiCrosshairCtrl.instance.mCurrentCrosshair != null)
                    {
                        CtiCrosshairCtrl.instance.mCurrentCrosshair.gameObject.SetActive(false);
                    }

                    mWeaponCamera.Toogle(true);

                    if (mOwner.entityUid == CtiPlayerManager.instance.HostPlayerID)
                    {
                        EventManager.instance.BroadCast(EventID.EVT_OPEN_SCOPE);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing unless Scope has set mbScope; it switches the sight camera off and shows
        /// the crosshair again.
        /// </summary>
        public virtual void StopScope()
        {
            if (mbScope)
            {
                if (mWeaponCamera != null)
                {
                    mWeaponCamera.Toogle(false);
                    mWeaponCamera = null;
                }

                if (CtiCrosshairCtrl.instance.mCurrentCrosshair != null)
                {
                    CtiCrosshairCtrl.instance.mCurrentCrosshair.gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// GetWeaponComponent returns null both for a missing key and for a slot emptied by
        /// UnAttachComponent, so either counts as no sight.
        /// </summary>
        public bool HasSight()
        {
            return GetWeaponComponent(io.dranonix.chiji_protocol.FirearmsAccessoriesType.SIGHT) != null;
        }

        public override bool Reload()
        {
            return DefaultReload();
        }

        /// <summary>
        /// Returns true only when a round was actually fired. While loading rounds singly, a
        /// trigger pull with ammo in the clip cuts the reload short and makes the weapon ready.
        /// Once ready and the next-attack time has passed, the cases are tried in order: no reserve
        /// and no clip sets m_bFireOnEmpty; an empty clip with reserve starts a reload; otherwise
        /// it fires and applies recoil.
        /// </summary>
        public override bool Shoot()
        {
            bool bShooted = false;

            if (m_iWeaponState == E_WEAPON_STATE.E_WEAPON_IS_ACTIVE)
            {
                if ((m_eSubType == E_WEAPON_SUB_STATE.E_RELOAD_SINGLY) && (GetClip1() > 0) && m_bInReload)
                {
                    FinishReload();
                    m_eSubType = E_WEAPON_SUB_STATE.E_READY;
                }

                if ((m_eSubType == E_WEAPON_SUB_STATE.E_READY) &&
                    (m_flNextPrimaryAttack <= CtiGameplayFramework.instance.realGameTime * 1.0e-3f))
                {
                    CtiPlayerData ownerEntityData = mOwner.entityData as CtiPlayerData;
                    if ((ownerEntityData.GetAmmoCount(mWeaponData.meAmmo1Type) <= 0) && (GetClip1() <= 0))
                    {
                        if (m_flNextEmptySoundTime < CtiGameplayFramework.instance.realGameTime * 1.0e-3f)
                        {
                            m_flNextEmptySoundTime = CtiGameplayFramework.instance.realGameTime * 1.0e-3f + 0.5f;
                        }

                        m_bFireOnEmpty = true;
                    }
                    else if (GetClip1() <= 0)
                    {
                        Reload();
                    }
                    else
                    {
                        PrimaryAttack();
                        KickBack();
                        bShooted = true;
                    }
                }
            }

            return bShooted;
        }
        #endregion

        #region Fire Overrides
        /// <summary>
        /// Replays a shot fired by another player: the aim is the owner's camera hit point
        /// converted to a direction from this slot's fire point, and each bullet gets spread and an
        /// impact decal only, with no client event. The plain attribute spread is used here,
        /// without the scope or ADS modifiers PrimaryAttack applies.
        /// </summary>
        public override void ShootRemote()
        {
            if (GetWeaponAttribute().mbEffect)
            {
                PlayMuzzleFlash();
            }

            if (mOwner != null)
            {
                CtiAbstractActivity activity = mOwner.entityActivity as CtiAbstractActivity;
                Vector3 newDir = CameraUtility.GetHitPoint(mOwner, Quaternion.LookRotation(activity.viewDir),
                    mOwner.entityHandler.CameraStateType, ECameraCalcType.Accurate);

                int slotIndex = mOwner.WeaponModule.GetWeaponSlotIndex(this);
                Vector3 fpos = mOwner.WeaponModule.GetFirePoint(slotIndex);

                newDir = (newDir - fpos).normalized;

                for (int i = 0; i < WeaponData.miBulletCount; ++i)
                {
                    Vector3 dir = ApplySpread(newDir, (float)GetWeaponAttribute().mfSpread);

                    PlayDecalEfx(dir);
                }
            }

            
            WeaponSound(CtiWeaponData.E_SOUND_TYPE.E_SHOOT, (float)GetWeaponAttribute().mfSoundVolume);
            PlayWeaponPrimaryAttackAnim();
        }

        /// <summary>
        /// Plays reload sound and animation and broadcasts Weapon_Reload for a remote owner; no
        /// owner means nothing happens.
        /// </summary>
        public override void ReloadRemote()
        {
            if (mOwner == null)
            {
                return;
            }

            WeaponSound(CtiWeaponData.E_SOUND_TYPE.E_RELOAD);
            PlayWeaponReloadAnim();
            EventManager.instance.BroadCast<int, int>(EventID.Weapon_Reload, mOwner.entityUid, Uid);

            base.ReloadRemote();
        }
        #endregion

        #region HotWeapon Overrides
        /// <summary>
        /// Fires one trigger pull for the local side. An empty clip on a clip weapon turns the call
        /// into a reload. Otherwise it plays sound and effects, pushes the next attack fireDuration
        /// ahead and counts the shot for recoil, then builds one event per bullet.
        /// </summary>
        protected virtual void PrimaryAttack()
        {
            if (UsesClipsForAmmo1() && GetClip1() <= 0)
            {
                Reload();
                return;
            }

            if (mOwner == null)
            {
                return;
            }

            WeaponSound(CtiWeaponData.E_SOUND_TYPE.E_SHOOT, (float)GetWeaponAttribute().mfSoundVolume);

            // Muzzle flash is skipped while the owner is scoped.
            if (mOwner != null && !mOwner.entityHandler.IsOpenScope && GetWeaponAttribute().mbEffect)
            {
                PlayMuzzleFlash();
            }

            PlaySmokeEfx();
            PlayShellEfx();
            PlayWeaponPrimaryAttackAnim();

            int ammoInClip = 0;
            float fireDuration = (float)mWeaponData.mfFireDuration;
            m_flNextPrimaryAttack = CtiGameplayFramework.instance.realGameTime * 1.0e-3f + fireDuration;
            ammoInClip++;

            ++m_iShotsFired;

            if (ammoInClip > GetClip1())
            {
                ammoInClip = GetClip1();
            }

            if (mOwner != null)
            {
                Vector3 vecAiming = Singleton<CameraSystem>.instance.GetHostShootDirection();
                List<CtiShootRay> shootRayForPredict = new List<CtiShootRay>();

                bool bOpenScope = mOwner.entityHandler.IsOpenScope;
                bool bAiming = mOwner.entityHandler.IsAiming;

                for (int i = 0; i < WeaponData.miBulletCount; ++i)
                {
                    // Scope takes priority over ADS: mSpreadAimingModifier applies when scoped,
                    // mSpreadAdsModifier when only aiming, otherwise 1.
                    float fSpreadModifier = 1.0f;

                    if (bOpenScope)
                    {
                        fSpreadModifier = (float)mWeaponData.mSpreadAimingModifier;
                    }
                    else if (bAiming)
                    {
                        fSpreadModifier = (float)mWeaponData.mSpreadAdsModifier;
                    }

                    Vector3 vecDir = ApplySpread(vecAiming, (float)GetWeaponAttribute().mfSpread * fSpreadModifier);

                    // Each bullet becomes a pooled event with ID 12 carrying the weapon,
                    // direction, scope flag and game time, processed by the owner and released
                    // right after, so the pooled object is reused by the next fetch.
                    CtiClientEvent newEvent = Singleton<SmartReferencePool>.instance.Fetch<CtiClientEvent>(32, 4);
                    newEvent.eventID = 12;
                    newEvent.Set("weapon", this);
                    newEvent.Set("duration", mWeaponData.mfFireDuration);
                    newEvent.Set("shootDir", vecDir);
                    newEvent.Set("transmit", true);
                    newEvent.Set("openScope", bOpenScope);
                    newEvent.Set("gameTime", CtiGameplayFramework.instance.realGameTime);

                    // When c_client_trusted is set the event also carries a ray starting 0.5 units
                    // along the direction from this slot's fire point, with the weapon's range as
                    // its length.
                    if (CtiAsyncClient.c_client_trusted)
                    {
                        CtiShootRay shootRay = Singleton<SmartReferencePool>.instance.Fetch<CtiShootRay>(32, 4);
                        int slotIndex = mOwner.WeaponModule.GetWeaponSlotIndex(this);
                        shootRay.origin = mOwner.WeaponModule.GetFirePoint(slotIndex) + vecDir * 0.5f;
                        shootRay.direction = vecDir;
                        shootRay.distance = GetRange();

                        newEvent.Set("shootRay", shootRay);
                    }

                    mOwner.ProcessEvent(newEvent);

                    PoolHandleExtension.Release(newEvent);

                    PlayDecalEfx(vecDir);
                }

                Singleton<CtiCrosshairCtrl>.instance.mCurrentCrosshair.ShootScale();
            }
        }

        /// <summary>
        /// True for weapons with no ammo types; otherwise true if either clip or either reserve
        /// holds more than zero, and false with no owner.
        /// </summary>
        public bool HasAmmo()
        {
            if ((m_iPrimaryAmmoType == -1) && (m_iSecondaryAmmoType == -1))
            {
                return true;
            }

            if (mOwner == null)
            {
                return false;
            }

            CtiPlayerData playerData = mOwner.entityData as CtiPlayerData;

            return (GetClip1() > 0)
                || (playerData.GetAmmoCount(mWeaponData.meAmmo1Type) > 0)
                || (m_iClip2 > 0)
                || (playerData.GetAmmoCount(mWeaponData.meAmmo2Type) > 0) ;
        }
        #endregion

        #region Attach Component
        /// <summary>
        /// Stores the component under its own type, replacing any component already there, then
        /// lets it attach itself to this weapon.
        /// </summary>
        public void AttachComponent(CtiWeaponComponentBase component)
        {
            SetWeaponComponent(component.mWeaponComponentData.meType, component);
            component.Attach(this);
        }

        /// <summary>
        /// Detaches the component of the given type and leaves that key mapped to null instead of
        /// removing it; returns the detached component or null.
        /// </summary>
        public CtiWeaponComponentBase UnAttachComponent(io.dranonix.chiji_protocol.FirearmsAccessoriesType tt)
        {
            CtiWeaponComponentBase wc = GetWeaponComponent(tt);
            if (wc != null)
            {
                wc.UnAttach();
            }

            SetWeaponComponent(tt, null);

            return wc;
        }

        //卸载枪械配件
        public void UnAttachComponentAll()
        {
            // For each key, the fixed accessory list is scanned; keys matching a fixed accessory
            // type are kept, while every other non-null component is detached and queued for
            // removal.
            int idLen = mWeaponData.FixedAccessoriesLength;
            foreach (int key in mWeaponComponent.Keys)
            {
                bool isFixed = false;
                for (int i = 0; i < idLen; ++i)
                {
                    int wcId = mWeaponData.FixedAccessories(i);
                    CtiWeaponComponentData wcData = Chiji.Game.Data.ItemDataManager.instance.GetItem(wcId).mData as CtiWeaponComponentData;
                    if ((int)wcData.meType == key)
                    {
                        isFixed = true;
                        break;
                    }
                }

                if (isFixed) continue;

                CtiWeaponComponentBase component = mWeaponComponent[key];
                if (component != null)
                {
                    component.UnAttach();
                    _rmComponent.Add(key);
                }
            }

            // Removal happens after the foreach because removing during enumeration would throw;
            // the scratch list is cleared so the next call starts empty.
            for (int i = 0; i < _rmComponent.Count; ++i)
            {
                mWeaponComponent.Remove(_rmComponent[i]);
            }

            _rmComponent.Clear();
        }
        #endregion

        /// <summary>
        /// Only accessories whose data sets mbShow follow the weapon's visibility.
        /// </summary>
        public override void SetWeaponVisible(bool bVisible)
        {
            foreach (CtiWeaponComponentBase wc in mWeaponComponent.Values)
            {
                if (wc != null)
                {
                    if (wc.mWeaponComponentData.mbShow)
                        wc.SetVisible(bVisible);
                }
            }

            base.SetWeaponVisible(bVisible);
        }

        /// <summary>
        /// Once m_flDecreaseShotsFired has passed, the shot counter drops by one and the next decay
        /// is set 0.4 later, so a burst of 5 shots falls back to zero after about five such steps.
        /// </summary>
        public override void FrameTick(float deltaTime)
        {
            if ((m_iShotsFired > 0) && (m_flDecreaseShotsFired < CtiGameplayFramework.instance.realGameTime * 1.0e-3f))
            {
                m_flDecreaseShotsFired = CtiGameplayFramework.instance.realGameTime * 1.0e-3f + 0.4f;
                --m_iShotsFired;
            }

            CheckReload();

            if (mWeaponAttr != null)
                mWeaponAttr.UpdateAttribute();

            base.FrameTick(deltaTime);
        }

        /// <summary>
        /// A clip is in use whenever miMaxClip1 differs from WEAPON_NOCLIP.
        /// </summary>
        protected bool UsesClipsForAmmo1()
        {
            return mWeaponData.miMaxClip1 != CtiWeaponData.WEAPON_NOCLIP;
        }

        /// <summary>
        /// Starts a reload and returns true, or returns false when there is no owner, no reserve of
        /// the primary ammo type, or the clip equals the attribute's max clip.
        /// </summary>
        private bool DefaultReload()
        {
            if (mOwner == null)
            {
                return false;
            }

            IEntityDataSheet ownerEntityData = mOwner.entityData;
            
            if (ownerEntityData.GetAmmoCount(mWeaponData.meAmmo1Type) <= 0)
            {
                return false;
            }

            if (GetClip1() == (int)GetWeaponAttribute().miMaxClip1)
            {
                return false;
            }

            // Already loading rounds singly: replays the feedback, sends the reload command again
            // and arms the single-round timer that CheckReload waits on.
            if (m_iWeaponState == E_WEAPON_STATE.E_WEAPON_IS_ACTIVE &&
                m_eSubType == E_WEAPON_SUB_STATE.E_RELOAD_SINGLY)
            {
                WeaponSound(CtiWeaponData.E_SOUND_TYPE.E_RELOAD);

                PlayWeaponReloadAnim();

                EventManager.instance.BroadCast<int, int>(EventID.Weapon_Reload, mOwner.entityUid, Uid);
                // A local player sends the plain reload command; a vehicle sends its slot index so
                // the right mounted weapon reloads.
                if (mOwner is CtiLocalPlayer)
                {
                    CtiCommoncmd.instance.ReloadWeapon();
                }
                else if (mOwner is CtiVehicle)
                {
                    int slotIndex = mOwner.WeaponModule.GetWeaponSlotIndex(this);
                    CtiCommoncmd.instance.ReloadVehicleWeapon(slotIndex);
                }

                ResetKickOff();

                m_fReloadSinglyTime = CtiGameplayFramework.instance.realGameTime * 1.0e-3f + GetReloadDuration();
                m_bInReload = true;

                return true;
            }
            else if (m_iWeaponState == E_WEAPON_STATE.E_WEAPON_IS_ACTIVE &&
                m_eSubType == E_WEAPON_SUB_STATE.E_READY)
            {
                WeaponSound(CtiWeaponData.E_SOUND_TYPE.E_RELOAD);

                PlayWeaponReloadAnim();

                EventManager.instance.BroadCast<int,int>(EventID.Weapon_Reload, mOwner.entityUid, Uid);
                if (mOwner is CtiLocalPlayer)
                {
                    CtiCommoncmd.instance.ReloadWeapon();
                }
                else if (mOwner is CtiVehicle)
                {
                    int slotIndex = mOwner.WeaponModule.GetWeaponSlotIndex(this);
                    CtiCommoncmd.instance.ReloadVehicleWeapon(slotIndex);
                }

                if (m_bReloadsSingly)
                {
                    m_eSubType = E_WEAPON_SUB_STATE.E_RELOAD_SINGLY;
                }
                else
                {
                    m_eSubType = E_WEAPON_SUB_STATE.E_RELOAD;
                }

                float reloadFinish = CtiGameplayFramework.instance.realGameTime * 1.0e-3f + GetReloadDuration();
                m_flNextPrimaryAttack = m_flNextSecondaryAttack = reloadFinish;

                ResetKickOff();

                m_bInReload = true;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Called every frame from FrameTick. For single-round reloading it waits for
        /// m_fReloadSinglyTime, then ends the reload when the reserve is empty, starts another
        /// round while the clip is below the max, or ends it with a full clip and re-enables firing
        /// at once. For a full reload it ends once the next-attack time set by DefaultReload has
        /// passed.
        /// </summary>
        private void CheckReload()
        {
            if (m_bReloadsSingly)
            {
                //reload
                if (mOwner == null)
                {
                    return;
                }

                if ((m_eSubType == E_WEAPON_SUB_STATE.E_RELOAD_SINGLY) && m_bInReload &&
                    m_fReloadSinglyTime <= CtiGameplayFramework.instance.realGameTime * 1.0e-3f)
                {
                    CtiPlayerData playerData = mOwner.entityData as CtiPlayerData;
                    if (playerData.GetAmmoCount(mWeaponData.meAmmo1Type) <= 0)
                    {
                        FinishReload();
                    }
                    else if (GetClip1() < (int)GetWeaponAttribute().miMaxClip1)
                    {
                        Reload();
                    }
                    else
                    {
                        FinishReload();

                        m_flNextPrimaryAttack = CtiGameplayFramework.instance.realGameTime * 1.0e-3f;
                        m_flNextSecondaryAttack = CtiGameplayFramework.instance.realGameTime * 1.0e-3f;
                    }
                }
            }
            else
            {
                if (m_bInReload && m_flNextPrimaryAttack <= CtiGameplayFramework.instance.realGameTime * 1.0e-3f)
                {
                    FinishReload();

                    m_flNextPrimaryAttack = CtiGameplayFramework.instance.realGameTime * 1.0e-3f;
                    m_flNextSecondaryAttack = CtiGameplayFramework.instance.realGameTime * 1.0e-3f;
                }
            }
        }

        /// <summary>
        /// Clears m_bInReload only when there is an owner; the sub-state goes back to E_READY just
        /// for single-round reloads, so the E_RELOAD state is left untouched here.
        /// </summary>
        public void FinishReload()
        {
            if (mOwner != null)
            {
                if (m_bReloadsSingly)
                {
                    if (m_eSubType == E_WEAPON_SUB_STATE.E_RELOAD_SINGLY)
                    {
                        m_eSubType = E_WEAPON_SUB_STATE.E_READY;
                    }
                }

                m_bInReload = false;
            }
        }

        #region Fire Effect Functions
        /// <summary>
        /// Spawns the muzzle flash from the object pool at the view's muzzle point, parented to it,
        /// combining the point's rotation with the prefab's own local rotation.
        /// </summary>
        protected void PlayMuzzleFlash()
        {
            if (mWeaponData != null && mView != null && mView.mMuzzlePoint != null && mWeaponData.GetMuzzlePrefab() != null)
            {
                GameObject prefab = ObjectPool.Instantiate(mWeaponData.GetMuzzlePrefab(), mView.mMuzzlePoint.position, mView.mMuzzlePoint.rotation * mWeaponData.GetMuzzlePrefab().transform.localRotation, mView.mMuzzlePoint.transform);
            }
        }

        /// <summary>
        /// Spawns smoke unparented at the smoke point when both the prefab and the point exist.
        /// </summary>
        protected void PlaySmokeEfx()
        {
            if (mWeaponData != null && mWeaponData.GetSmokePrefab() != null && mView.mSmokePoint != null)
            {
                ObjectPool.Instantiate(mWeaponData.GetSmokePrefab(),
                                mView.mSmokePoint.position,
                                mView.mSmokePoint.rotation);
            }
        }

        /// <summary>
        /// Spawns an unparented shell at the shell point, rotated the same way as the muzzle flash.
        /// </summary>
        protected void PlayShellEfx()
        {
            if (mWeaponData != null && mView != null && mView.mShellPoint != null && mWeaponData.GetShellPrefab())
            {
                GameObject prefab = ObjectPool.Instantiate(mWeaponData.GetShellPrefab(), mView.mShellPoint.position, mView.mShellPoint.rotation * mWeaponData.GetShellPrefab().transform.localRotation);
            }
        }
        #endregion


        #region Decal
        /// <summary>
        /// Casts from the owner's foot position plus muzzle offset, starting length units along
        /// dir, up to the weapon range against the decal layer mask; on a hit PlayDecal picks the
        /// effect. Returns the hit, or a default RaycastHit when nothing is hit or there is no
        /// data.
        /// </summary>
        protected RaycastHit PlayDecalEfx(Vector3 dir, float length = 0.5f)
        {
            RaycastHit shootHit = new RaycastHit();

            if (mWeaponData != null)
            {
                Vector3 shootPos = mOwner.playerController.footPosition;
                shootPos += mOwner.entityData.muzzleOffset;

                if (CtiPhysics.instance().Raycast(shootPos + dir * length, dir, out shootHit,
                    mWeaponData.miRange, mWeaponData.miDecalLayerMask))
                {
                    PlayDecal(shootHit);
                }
            }

            return shootHit;
        }

        //虚函数
        protected virtual void PlayDecal(RaycastHit hit)
        {
            // Layer 26 gets the car sparkle, layer 21 gets nothing, every other layer gets a
            // bullet decal.
            if (hit.collider.gameObject.layer == 26)
            {
                PlayCarSparkle(hit.transform, hit.point, hit.normal);
            }
            else if (hit.collider.gameObject.layer != 21)
            {
                PlayDecalEfx(hit.transform, hit.point, hit.normal);
            }
        }

        //播放枪械命中特效
        protected void PlayDecalEfx(Transform hitTransform, Vector3 hitPoint, Vector3 hitNormal)
        {
            // Uses the weapon's own decal prefab, falling back to the common bullet hole resource
            // when it has none.
            Quaternion rot = Quaternion.LookRotation(hitNormal);
            GameObject prefab = mWeaponData.GetDecalPrefab();
            if (prefab == null)
            {
                prefab = Singleton<SA.Common.ResourceManager>.instance.GetPrefab("Exporter/Common/Effect/bullet_hole", false);
            }

            // The decal is placed 0.02 along the surface normal so it sits just in front of the
            // hit surface, and is parented to the hit transform so it moves with it.
            GameObject decalObj = DecalManager.Add(
                                    prefab,
                                    hitPoint + hitNormal * 0.02f,
                                    prefab.transform.rotation * rot,
                                    hitTransform);

            // 1.0 and 50.0 are the starting values passed by ref to GetSoundInfo before the hit
            // sound is played at the decal and its 3D range is set.
            float volumeScale = 1.0f;
            float max_distance = 50.0f;
            BattleSoundClipPreload.instance.GetSoundInfo(3, ref volumeScale, ref max_distance);

            AudioComponent source = SoundManager.instance.PlaySoundEx(BattleSoundClipPreload.instance.GetAudioClip(BattleSoundClipPreload.E_AUDIO_CLIP_ID.E_BULLET_HIT),
                                                                                     volumeScale, false, false, decalObj.transform);

            source.Set3DMaxDistance(max_distance);
        }

        void PlayDecalSmoke(Vector3 pos, Vector3 dir)
        {
            // Spawns the directional smoke prefab with its up axis turned to face dir and starts
            // its UV animation.
            GameObject prefab = BattlePrefabPreload.instance.GetPrefab(BattlePrefabPreload.E_PREFAB_ID.E_SMOKEDIR);
            Quaternion rot = Quaternion.identity;
            rot.SetFromToRotation(Vector3.up, dir.normalized);
            GameObject decalObj = ObjectPool.Instantiate(prefab, pos, rot);

            UVTextureAnimator animator = decalObj.GetComponent<UVTextureAnimator>();
            animator.PlayEx();
        }

        /// <summary>
        /// Spawns the car sparkle at the hit point facing along the normal, parented to the hit
        /// transform.
        /// </summary>
        void PlayCarSparkle(Transform hitTransform, Vector3 hitPoint, Vector3 hitNormal)
        {
            Quaternion rot = Quaternion.LookRotation(hitNormal);
            GameObject prefab = BattlePrefabPreload.instance.GetPrefab(BattlePrefabPreload.E_PREFAB_ID.E_CAR_SPARKLE);

            ObjectPool.Instantiate(prefab,
                                    hitPoint,
                                    rot, 
                                    hitTransform);
        }
        #endregion

        #region KickBack
        /// <summary>
        /// Feeds the current attribute recoil and the data's recoil modifiers, limits, direction
        /// change count and recovery speed into the full KickBack.
        /// </summary>
        protected void KickBack()
        {
            KickBack((float)GetWeaponAttribute().mRecoilY, (float)GetWeaponAttribute().mRecoilX, 
                (float)WeaponData.mRecoilUpModifier, (float)WeaponData.mRecoilLateralModifier, 
                (float)WeaponData.mRecoilUpMax, (float)WeaponData.mRecoilLateralMax, 
                (int)WeaponData.mRecoilDirectionChange, (float)WeaponData.mRecoilRecoverySpeed);
        }

        /// <summary>
        /// Recoil grows with the shot count: with up_base 1, up_modifier 0.2 and 3 shots, front = 1
        /// + 3 * 0.2 = 1.6. Pitch is pushed negative and yaw toward m_iDirection, and each is
        /// clamped to its max times a random factor between 0.95 and 1.05, so an up_max of 5 clamps
        /// to between -4.75 and -5.25.
        /// </summary>
        protected void KickBack(float up_base, float lateral_base, float up_modifier, float lateral_modifier, float up_max, float lateral_max, int direction_change, float recoverSpeed)
        {
            if (mOwner == null)
            {
                return;
            }

            float front;
            float side;

            if (m_iShotsFired == 1)
            {
                front = up_base;
                side = lateral_base;
            }
            else
            {
                front = (up_base + (m_iShotsFired) * up_modifier);
                side = (lateral_base + (m_iShotsFired) * lateral_modifier);
            }

            Vector3 punchAngle = mOwner.PunchAngle;
            float randomAngle = Random.Range(0.95f, 1.05f);
            punchAngle.x -= front;
            if (punchAngle.x < -1 * up_max)
            {
                punchAngle.x = -randomAngle * up_max;
            }

            if (m_iDirection == 1)
            {
                punchAngle.y += side;
                if (punchAngle.y > lateral_max)
                {
                    punchAngle.y = randomAngle * lateral_max;
                }
            }
            else
            {
                punchAngle.y -= side;
                if (punchAngle.y < -1 * lateral_max)
                {
                    punchAngle.y = -randomAngle * lateral_max;
                }
            }

            // Flips the lateral side when CheckRecoilDirection says its count is reached.
            if (CheckRecoilDirection(direction_change))
            {
                m_iDirection = 1 - m_iDirection;
            }

            // With the reduce-recoil flag set, the target punch is scaled by buff 7's data value
            // clamped into 0..1.
            float punchScale = 1;
            if (mOwner.isReduceRecoil)
            {
                punchScale = Mathf.Clamp01(Singleton<StaticDataManager>.instance.GetBuffWrapInfo(7).BuffSpecial.Value.DataValue);
            }

            {
                if (mTweener != null)
                {
                    mTweener.Kill();
                }

                // Tweens PunchAngle from its current value to the scaled target over recoverSpeed
                // with OutCubic easing, then KickOffComplete starts the recovery.
                mTweener = DOTween.To(() =>
                {
                    return mOwner.PunchAngle;
                },
                    (x) =>
                    {
                        mOwner.PunchAngle = x;
                    },
                    punchAngle * punchScale,
                    recoverSpeed).SetEase(Ease.OutCubic).OnComplete(KickOffComplete);
            }
        }

        /// <summary>
        /// Recovers PunchAngle back to zero over a fixed 1.0 duration and resets the recoil
        /// counters when done.
        /// </summary>
        void KickOffComplete()
        {
            if (mTweener != null)
            {
                mTweener.Kill();
            }

            float recoverSpeed = 1.0f;
            mTweener = DOTween.To(() =>
            {
                return mOwner.PunchAngle;
            },
                (x) =>
                {
                    mOwner.PunchAngle = x;
                },
                Vector3.zero,
                recoverSpeed).SetEase(Ease.OutCubic).OnComplete(ResetKickOff);
        }

        /// <summary>
        /// Zeroes the shot count, the direction counter and the side; the direction counter is
        /// static, so this resets it for every instance.
        /// </summary>
        protected void ResetKickOff()
        {
            m_iShotsFired = 0;
            msiDirectionCount = 0;
            m_iDirection = 0;
        }

        /// <summary>
        /// Returns true and restarts the count once it reaches directionchange, else counts up:
        /// with 3 the calls return false, false, false, true, so the side flips every fourth shot;
        /// with 0 it flips every shot.
        /// </summary>
        bool CheckRecoilDirection(int directionchange)
        {
            if (msiDirectionCount >= directionchange)
            {
                msiDirectionCount = 0;
                return true;
            }

            ++msiDirectionCount;
            return false;
        }

        /// <summary>
        /// Static, so all hot weapons share a single direction counter.
        /// </summary>
        static int msiDirectionCount = 0;
        #endregion

        #region Utility Functions
        /// <summary>
        /// Adds or replaces the component for a type, then flags the attributes dirty so accessory
        /// changes are reflected.
        /// </summary>
        protected void SetWeaponComponent(io.dranonix.chiji_protocol.FirearmsAccessoriesType tt, CtiWeaponComponentBase cp)
        {
            int index = (int)tt;
            if (!mWeaponComponent.ContainsKey(index))
            {
                mWeaponComponent.Add(index, cp);
            }
            else
            {
                mWeaponComponent[(int)tt] = cp;
            }

            GetWeaponAttribute().Dirty = true;
        }

        public CtiWeaponComponentBase GetWeaponComponent(io.dranonix.chiji_protocol.FirearmsAccessoriesType tt)
        {
            CtiWeaponComponentBase wcp = null;

            if (mWeaponComponent.ContainsKey((int)tt))
            {
                wcp = mWeaponComponent[(int)tt];
            }

            return wcp;
        }

        /// <summary>
        /// Looks for a non-null component whose miRid matches rid.
        /// </summary>
        public bool HasWeaponComponent(int rid)
        {
            bool isHave = false;
            foreach (CtiWeaponComponentBase comp in mWeaponComponent.Values)
            {
                if (comp != null && comp.miRid == rid)
                {
                    isHave = true;
                    break;
                }
            }

            return isHave;
        }

        /// <summary>
        /// Reads rest_ammo from the host player's proxy model for the weapon slot this weapon
        /// occupies in its owner's module, returning 0 when there is no proxy model, no owner or no
        /// entry for that slot.
        /// </summary>
        public override int GetClip1()
        {
            int playerId = CtiPlayerManager.instance.HostPlayerID;

            cache.proxy_model.RemoteFightPlayerPM pm = null;
            if (ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().remotePlayers.ContainsKey(playerId))
            {
                pm = ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().remotePlayers[playerId];
            }

            if (pm != null && mOwner != null)
            {
                int slotIndex = mOwner.WeaponModule.GetWeaponSlotIndex(this);
                cache.proxy_model.WeaponPM weaponPm = null;
                if (pm.weaponSlot.TryGetValue(slotIndex, out weaponPm))
                {
                    return weaponPm.rest_ammo;
                }
            }

            return 0;
        }

        /// <summary>
        /// Each of x and y is a sum of two uniform values in -0.5..0.5, giving a range of -1..1
        /// weighted toward zero, and pairs outside the unit circle are redrawn. The offset is
        /// scaled by tan of half the spread angle along the view's right and up axes: a 2 degree
        /// spread gives f = tan(1 degree), about 0.0175, so x = 0.5 adds about 0.0087 to the right
        /// before normalizing.
        /// </summary>
        protected Vector3 ApplySpread(Vector3 shootDir, float spreadAngle)
        {
            float r2;
            float x;
            float y;

            do
            {
                x = Random.Range(-0.5f, 0.5f) + Random.Range(-0.5f, 0.5f);
                y = Random.Range(-0.5f, 0.5f) + Random.Range(-0.5f, 0.5f);
                r2 = x * x + y * y;
            }
            while (r2 > 1.0f);

            Vector3 dir;
            dir = new Vector3();

            float f = Mathf.Tan(spreadAngle * 0.5f * Mathf.Deg2Rad);
            dir = shootDir + x * f * this.mView.transform.right + y * f * this.mView.transform.up;
            dir.Normalize();

            return dir;
        }

        /// <summary>
        /// Builds the attribute object on first request; callers across this class rely on it never
        /// returning null.
        /// </summary>
        public CtiWeaponAttribute GetWeaponAttribute()
        {
            if (mWeaponAttr == null)
            {
                mWeaponAttr = new CtiWeaponAttribute(this);
            }

            return mWeaponAttr;
        }

        /// <summary>
        /// Reload time comes from the attributes, so accessories affecting mfReloadDuration change
        /// it.
        /// </summary>
        protected override float GetReloadDuration()
        {
            return (float)GetWeaponAttribute().mfReloadDuration;
        }
        #endregion
    }
}
