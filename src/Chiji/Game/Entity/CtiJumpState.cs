/*
 * Defines the jump state on animation track 0, auto-starting while the entity is airborne, not
 * swimming and rising.
 */
using System;

using Chiji.Game.Entity;
using Chiji.Game.Weapon;


namespace Chiji.Game.Entity
{
    public class CtiJumpState : CtiEntityState
    {

        public CtiJumpState() : base() { }

        public override void Init()
        {
            base.Init();

            AutoStart = true;
            TrackIndex = 0;
        }

        protected override Boolean CanStartState()
        {
            return !entityHandler.IsGround.Value && !entityHandler.IsSwiming && entityHandler.Master.entityActivity.currentVelocity.y > 0;
        }

        protected override Boolean CanStopState()
        {
            // Stops as soon as vertical velocity turns negative, the moment the fall state's start
            // check becomes true, or on landing or entering water.
            return entityHandler.Master.entityActivity.currentVelocity.y < 0 || entityHandler.IsGround.Value || entityHandler.IsSwiming;
        }
    }
}
