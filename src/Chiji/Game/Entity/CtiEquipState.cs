/*
 * Drives the weapon-equip animation state. Weapon pick and weapon-change events for this entity's
 * master cache the current weapon, and a change with a weapon present requests the state. The
 * state stops after a delay derived from the weapon's deploy time, or when animation event 3
 * arrives. Stopping, like a pick, runs Refresh, which deploys the current weapon and sets the
 * animator's weapon value from its type.
 */
using System;

using Chiji.Game.Entity;
using Chiji.Game.Weapon;
using Chiji.Game.Player;
using Chiji.Network;

using Chiji.Gameplay.Utilities;

namespace Chiji.Game.Entity
{
    public class CtiEquipState : CtiEntityState
    {
        EAnimLayer2 weaponLayer = EAnimLayer2.Fist;
        int weaponId;
        ItemEntity cachedWeapon;

        public CtiEquipState() : base() { }

        public override void Init()
        {
            base.Init();

            // Runs on animation track 1 with separatePause set, the same track as the idle, reload
            // and unequip states.
            separatePause = true;
            TrackIndex = 1;
        }

        /// <summary>
        /// Listeners are registered here rather than in Init, while Uninit removes them, so events
        /// reach this state only after Start has run.
        /// </summary>
        void Start()
        {
            Singleton<EventManager>.instance.RegisterListener<int>(EventID.Actor_CurWeapon_Pick, OnActorWeaponPicked);
            Singleton<EventManager>.instance.RegisterListener<int>(EventID.Actor_CurWeapon_Changed, OnActorWeaponChanged);
            Singleton<EventManager>.instance.RegisterListener<int,int>(EventID.Actor_AnimEvent_Notified, OnAnimEventNotified);
        }

        public override void Uninit()
        {
            Singleton<EventManager>.instance.RemoveListener<int>(EventID.Actor_CurWeapon_Pick, OnActorWeaponPicked);
            Singleton<EventManager>.instance.RemoveListener<int>(EventID.Actor_CurWeapon_Changed, OnActorWeaponChanged);
            Singleton<EventManager>.instance.RemoveListener<int,int>(EventID.Actor_AnimEvent_Notified, OnAnimEventNotified);
        }
        /// <summary>
        /// A pick refreshes the animator at once without requesting the state.
        /// </summary>
        void OnActorWeaponPicked(int playerId)
        {
            if (playerId == entityHandler.Master.entityUid)
            {
                cachedWeapon = entityHandler.Master.WeaponModule.GetCurrentWeapon();
                Refresh();
            }
        }
        void OnActorWeaponChanged(int playerId)
        {
            if (playerId == entityHandler.Master.entityUid)
            {
                cachedWeapon = entityHandler.Master.WeaponModule.GetCurrentWeapon();
                if (cachedWeapon != null)
                {
                    WillStart = true;
                }
                else
                {
                    // With no current weapon, the animator weapon value drops to 0 and the state
                    // is not requested.
                    animatorHandler.WeaponStateValue = 0;
                }
            }
        }

        void OnAnimEventNotified(int playerId, int animId)
        {
            if (playerId == entityHandler.Master.entityUid)
            {
                if (animId == 3)
                {
                    Refresh();
                    StopState();
                }
            }
        }

        protected override void OnStartState()
        {
            Single dur = 0;
            if (IsCurrentHotWeapon())
            {
                // The delay is four times the deploy time, so mfDeploy 0.5 gives a delay of 2; a
                // weapon that fails IsCurrentHotWeapon keeps 0.
                dur = (cachedWeapon as CtiBaseCombatWeapon).WeaponData.mfDeploy * 4f;
            }
            DelayStop(dur);
        }

        protected override void OnResumeState()
        {
            Single dur = 0;
            if (IsCurrentHotWeapon())
            {
                dur = (cachedWeapon as CtiBaseCombatWeapon).WeaponData.mfDeploy * 4f;
            }
            DelayStop(dur);
        }


        protected override void OnStopState()
        {
            Refresh();

            base.OnStopState();
        }

        void Refresh()
        {
            // Cleared first so that a missing weapon leaves the value at 0.
            animatorHandler.WeaponStateValue = 0;
            CtiBaseCombatWeapon weapon = entityHandler.Master.WeaponModule.GetCurrentWeapon();
            if (weapon != null)
            {
                if (!entityHandler.IsSwiming)
                {
                    // Swimming skips the deploy call, but the animation value is still set from
                    // the weapon type.
                    entityHandler.Master.WeaponModule.Deploy();
				}
				animatorHandler.WeaponStateValue = CtiWeaponModule.GetWeaponAnimValue(weapon.GetWeaponType());
            }
        }
    }
}
