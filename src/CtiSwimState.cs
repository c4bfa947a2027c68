/*
 * An auto-starting track-0 state that follows the handler's IsSwiming flag. On start it holsters
 * the current weapon, stops any scope and hides the host's crosshair; on stop it deploys the
 * weapon and shows the crosshair again.
 */
using System;

using Chiji.Game.Entity;
using Chiji.Game.Weapon;
using Chiji.Game.UI;
using Chiji.Game.Player;

public class CtiSwimState : CtiEntityState
{

    public CtiSwimState() : base() { }

    public override void Init()
    {
        base.Init();

        AutoStart = true;
        TrackIndex = 0;
    }

    protected override Boolean CanStartState()
    {
        return entityHandler.IsSwiming;
    }

    protected override Boolean CanStopState()
    {
        return !entityHandler.IsSwiming;
    }

    protected override void OnStartState()
    {
        CtiBaseCombatWeapon weapon = entityHandler.Master.WeaponModule.GetCurrentWeapon();
        // With no weapon held, nothing happens, including the crosshair change.
        if (weapon != null)
        {
            weapon.Holster();

            // Only hot weapons have a scope to stop; other combat weapons are only holstered.
            CtiBaseHotWeapon hotweapon = weapon as CtiBaseHotWeapon;
            if (hotweapon != null)
                hotweapon.StopScope();

            // The crosshair is toggled only for the host's entity and only when one exists.
            if (entityHandler.player.entityUid == Singleton<CtiPlayerManager>.instance.HostPlayerID &&
               Singleton<CtiCrosshairCtrl>.instance.mCurrentCrosshair != null)
                Singleton<CtiCrosshairCtrl>.instance.mCurrentCrosshair.gameObject.SetActiveSafely(false);
        }
    }

    protected override void OnStopState()
    {
        CtiBaseCombatWeapon weapon = entityHandler.Master.WeaponModule.GetCurrentWeapon();
        if (weapon != null)
        {
            // The weapon is deployed but not scoped again.
            weapon.Deploy();

            if (entityHandler.player.entityUid == Singleton<CtiPlayerManager>.instance.HostPlayerID &&
               Singleton<CtiCrosshairCtrl>.instance.mCurrentCrosshair != null)
                Singleton<CtiCrosshairCtrl>.instance.mCurrentCrosshair.gameObject.SetActiveSafely(true);
        }
    }
}
