/*
 * Drives the weapon-holster animation state. On a weapon change for this entity's master, it
 * caches the previous weapon and requests a start when that weapon is a combat weapon or the
 * current slot index is 0. The state stops after twice the cached weapon's deploy time, or on
 * animation event 4, and stopping holsters the cached weapon. It listens to the same change event
 * as the equip state, which reads the current weapon instead.
 */
using System;

using Chiji.Game.Entity;
using Chiji.Game.Weapon;
using Chiji.Game.Player;
using Chiji.Network;

using Chiji.Gameplay.Utilities;

namespace Chiji.Game.Entity
{
    public class CtiUnequipState : CtiEntityState
    {
        ItemEntity cachedWeapon;

        public CtiUnequipState() : base() { }

        public override void Init()
        {
            base.Init();

            TrackIndex = 1;

            separatePause = true;

            Singleton<EventManager>.instance.RegisterListener<int>(EventID.Actor_CurWeapon_Changed, OnActorWeaponChanged);
            Singleton<EventManager>.instance.RegisterListener<int, int>(EventID.Actor_AnimEvent_Notified, OnAnimEventNotified);
        }

        public override void Uninit()
        {
            Singleton<EventManager>.instance.RemoveListener<int>(EventID.Actor_CurWeapon_Changed, OnActorWeaponChanged);
            Singleton<EventManager>.instance.RemoveListener<int, int>(EventID.Actor_AnimEvent_Notified, OnAnimEventNotified);
        }

        protected override void OnStartState()
        {
            Single dur = 0;
            // Twice the deploy time, half the equip factor: mfDeploy 0.5 gives 1, and a missing
            // weapon or WeaponData gives 0.
            if (cachedWeapon is CtiBaseCombatWeapon && (cachedWeapon as CtiBaseCombatWeapon).WeaponData != null)
            {
                dur = (cachedWeapon as CtiBaseCombatWeapon).WeaponData.mfDeploy * 2f;
            }
            DelayStop(dur);
        }

        void OnActorWeaponChanged(int playerId)
        {
            if (playerId == entityHandler.Master.entityUid)
            {
                cachedWeapon = entityHandler.Master.WeaponModule.GetLastWeapon();
                CtiBaseCombatWeapon weapon = cachedWeapon as CtiBaseCombatWeapon;
                if (weapon != null)
                {
                    WillStart = true;

                    CtiBaseHotWeapon hotweapon = weapon as CtiBaseHotWeapon;
                    // A hot weapon being put away also has its scope stopped.
                    if (hotweapon != null)
                        hotweapon.StopScope();
                }
                else if (entityHandler.Master.WeaponModule.GetCurrentWeaponSlotIndex() == 0)
                {
                    WillStart = true;
                }
            }
        }

        protected override void OnStopState()
        {
            Refresh();

            base.OnStopState();
        }

        void OnAnimEventNotified(int playerId, int animId)
        {
            if (playerId == entityHandler.Master.entityUid)
            {
                if ( animId == 4 )
                {
                    Refresh();
                    StopState();
                }
            }
        }
   
        void Refresh()
        {
            // A null cache, as before any weapon change, makes Refresh do nothing.
            if ( cachedWeapon == null )
                return;

            if (cachedWeapon is CtiBaseCombatWeapon)
			    (cachedWeapon as CtiBaseCombatWeapon).Holster();
        }
    }
}
