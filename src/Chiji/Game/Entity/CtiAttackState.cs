namespace Chiji.Game.Entity
{
    /// <summary>Hands state of a melee or skill attack animation; started on request and stopped after it plays.</summary>
    public class CtiAttackState : CtiEntityState
    {
        public CtiAttackState() : base() { }

        public override void Init()
        {
            base.Init();

            TrackIndex = 1;
            AutoStart = false;
        }

        /// <summary>
        /// Stops after 0.5 s of unblocked running. Being blocked stops it at once.
        /// </summary>
        protected override void OnStartState()
        {
            DelayStop(0.5f);
        }
    }
}
