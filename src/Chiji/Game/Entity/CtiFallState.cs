/*
 * Defines the falling state on animation track 0. It may auto-start while the entity is airborne,
 * not swimming and moving downward. It ends on landing or entering water, or when animation event
 * 1 is notified for this entity's master.
 */
using System;

using Chiji.Game.Entity;
using Chiji.Game.Weapon;

using Chiji.Gameplay.Utilities;

namespace Chiji.Game.Entity
{
    public class CtiFallState : CtiEntityState
    {

        public CtiFallState() : base() { }

        public override void Init()
        {
            base.Init();

            AutoStart = true;
            TrackIndex = 0;

            // This listener is registered in Init and removed in Uninit.
            Singleton<EventManager>.instance.RegisterListener<int, int>(EventID.Actor_AnimEvent_Notified, OnAnimEventNotified);
        }

        public override void Uninit()
        {
            Singleton<EventManager>.instance.RemoveListener<int, int>(EventID.Actor_AnimEvent_Notified, OnAnimEventNotified);
        }

        protected override Boolean CanStartState()
        {
            // Velocity must be strictly negative, so at y == 0 neither this state nor the jump
            // state can start.
            return !entityHandler.IsGround.Value && !entityHandler.IsSwiming && entityHandler.Master.entityActivity.currentVelocity.y < 0;
        }

        protected override Boolean CanStopState()
        {
            return entityHandler.IsGround.Value || entityHandler.IsSwiming;
        }

        void OnAnimEventNotified(int playerId, int eventId)
        {
            if (playerId == entityHandler.Master.entityUid)
            {
                if (eventId == 1)
                {
                    StopState();
                }
            }
        }
    }
}
