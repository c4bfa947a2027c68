using Chiji.Game.Player;

namespace Chiji.Game.Entity
{
    /// <summary>Body state of a dead actor: started by the activity's Suicide, held until the actor lives again.</summary>
    public class CtiDeadState : CtiEntityState
    {
        public CtiDeadState() : base() { }

        public override void Init()
        {
            base.Init();

            TrackIndex = 0;
            AutoStart = false;
        }

        /// <summary>
        /// Starts only when the player is dead and stops once not. A master that is not a
        /// CtiAbstractPlayer never counts as dead.
        /// </summary>
        protected override bool CanStartState()
        {
            return IsDead();
        }

        protected override bool CanStopState()
        {
            return !IsDead();
        }

        bool IsDead()
        {
            CtiAbstractPlayer player = entityHandler != null ? entityHandler.Master as CtiAbstractPlayer : null;
            return player != null && player.playerState == EPlayerState.E_PLAYER_ST_DEAD;
        }
    }
}
