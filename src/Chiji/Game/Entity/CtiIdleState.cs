/*
 * Sets up the idle state on animation track 1, flagged to start automatically.
 */
namespace Chiji.Game.Entity
{
    public class CtiIdleState : CtiEntityState
    {
        public CtiIdleState() : base() { }

        public override void Init()
        {
            base.Init();

            TrackIndex = 1;

            AutoStart = true;
        }
    }
}
