/*
 * Defines the move state on animation track 0 with the auto-start flag set; it overrides no start
 * or stop checks.
 */
using Chiji.Game.Entity;
using Chiji.Game.Weapon;
using Chiji.Game.Player;


namespace Chiji.Game.Entity
{
    public class CtiMoveState : CtiEntityState
    {

        public CtiMoveState() : base() { }

        public override void Init()
        {
            base.Init();

            AutoStart = true;
            TrackIndex = 0;
        }

        protected override void OnUpdate(float deltaTime)
        {
            if (State == ESubState.Start)
            {
            }
        }
    }
}
