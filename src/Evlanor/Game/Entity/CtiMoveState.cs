using Evlanor.Game.Action;
using Evlanor.Game.Entity;
using Evlanor.Game.Weapon;
using Evlanor.Game.Gameplay;
using Evlanor.Game.Player;


namespace Evlanor.Game.Entity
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
