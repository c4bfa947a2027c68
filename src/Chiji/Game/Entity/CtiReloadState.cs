/*
 * Handles weapon reloads on animation track 1. A Weapon_Reload event whose uid matches the current
 * weapon requests the state and plays the reload animation at a speed scaled to the weapon's
 * reload duration. The state may stop only after the current hot weapon leaves both reload
 * sub-states. A bubble handler on proxy event handler 23012 is attached in Init and detached in
 * Uninit.
 */
using System;

using Chiji.Game.Entity;
using Chiji.Game.Weapon;
using Chiji.Network;

using Chiji.Game.Player;
using Chiji.Gameplay.Utilities;

namespace Chiji.Game.Entity
{
    public class CtiReloadState : CtiEntityState
    {
        public CtiReloadState() : base() { }

        public override void Init()
        {
            base.Init();

            TrackIndex = 1;
            AutoStart = false;

            // 收到换弹事件
            Singleton<EventManager>.instance.RegisterListener<int, int>(EventID.Weapon_Reload, OnWeaponReload);


            Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[23012]
                .BubbleEventHandler += OnReloadACK;
        }

        public override void Uninit()
        {
            Singleton<EventManager>.instance.RemoveListener<int, int>(EventID.Weapon_Reload, OnWeaponReload);

            Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().eventHandlers[23012]
                .BubbleEventHandler -= OnReloadACK;
        }

        void OnReloadACK(ProxyModelUpdateEvent bubbleevent)
        {
        }

        protected override Boolean CanStopState()
        {
            CtiBaseCombatWeapon weapon = entityHandler.Master.WeaponModule.GetCurrentWeapon();

            if (weapon != null && IsCurrentHotWeapon())
            {
                return weapon.GetCombatWeaponState() != CtiBaseCombatWeapon.E_WEAPON_SUB_STATE.E_RELOAD && weapon.m_eSubType != CtiBaseCombatWeapon.E_WEAPON_SUB_STATE.E_RELOAD_SINGLY;
            }

            // With no current weapon, or one that fails IsCurrentHotWeapon, the state reports that
            // it cannot stop.
            return false;
        }

        void OnWeaponReload(int playerId, int uid)
        {
            CtiBaseCombatWeapon weapon = entityHandler.Master.WeaponModule.GetCurrentWeapon();

            // The playerId argument is not checked; only the weapon uid decides.
            if (weapon != null && weapon.Uid == uid)
            {
                WillStart = true;
                // A reload duration of 2.6 gives speed 0.5 and 1.3 gives speed 1, so longer
                // reloads play slower.
                animatorHandler.ReloadSpeed = 1.3f / (float)weapon.WeaponData.mfReloadDuration;
                animatorHandler.Reload();
            }
        }
    }
}
