/*
 * Keeps the hands-track aim state running while the actor holds a weapon. It starts by itself when
 * not blocked, and stops once holding ends: no handler, master or weapon module, swimming, or a
 * player dead or dying.
 */
using Chiji.Game.Weapon;
using Chiji.Game.Player;

namespace Chiji.Game.Entity
{
    /// <summary>Hands state while a weapon is held ready: the state in which the weapon may shoot.</summary>
    public class CtiAimState : CtiEntityState
    {
        public CtiAimState() : base() { }

        public override void Init()
        {
            base.Init();

            TrackIndex = 1;
            AutoStart = true;
        }

        protected override bool CanStartState()
        {
            return HoldsWeapon();
        }

        protected override bool CanStopState()
        {
            // Stopping is the exact opposite of starting, so aim never outlives a lost weapon, a
            // swim or a death.
            return !HoldsWeapon();
        }

        bool HoldsWeapon()
        {
            if (entityHandler == null || entityHandler.Master == null || entityHandler.Master.WeaponModule == null)
                return false;
            if (entityHandler.IsSwiming)
                return false;
            // Masters that are not players skip the death check.
            CtiAbstractPlayer player = entityHandler.Master as CtiAbstractPlayer;
            if (player != null && (player.playerState == EPlayerState.E_PLAYER_ST_DEAD || player.playerState == EPlayerState.E_PLAYER_ST_DYING))
                return false;
            return entityHandler.Master.WeaponModule.GetCurrentWeapon() != null;
        }
    }
}
