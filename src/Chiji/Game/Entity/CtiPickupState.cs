/*
 * Defines the pickup state on track 0; starting it logs "PickUp" as a Unity error and stops it
 * immediately.
 */
namespace Chiji.Game.Entity
{
    public class CtiPickupState : CtiEntityState
    {
        public CtiPickupState() : base() {}

        public override void Init()
        {
            base.Init();

            TrackIndex = 0;
        }

        protected override void OnStartState()
        {
            UnityEngine.Debug.LogError("PickUp");
            StopState();
        }
    }
}
