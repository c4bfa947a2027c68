/*
 * Represents a player driven from elsewhere: its sync state is fixed as remote and its vehicle
 * state at none, with both setters ignoring writes. Per-tick and per-frame updates are delegated
 * to the activity and targeting components built by the Create methods. On each frame while in
 * game, the transform pose and the activity's motion state and velocity are pushed to the entity
 * handler.
 */
using UnityEngine;
using Chiji.Game.Entity;

namespace Chiji.Game.Player
{
    public class CtiRemotePlayer : CtiAbstractPlayer
    {
        /// <summary>
        /// Backing field for playerState; reads E_PLAYER_ST_NONE until something assigns it.
        /// </summary>
        protected EPlayerState m_entityState = EPlayerState.E_PLAYER_ST_NONE;

        public override SyncEntityState syncState
        {
            get
            {
                return SyncEntityState.e_Remote_Entity;
            }
            // Writes are discarded, so the state always reads as remote.
            set{}
        }

        public override EPlayerState playerState 
        { 
            get 
            { 
                return m_entityState; 
            } 
            set
            {
                m_entityState = value;
                // Without a handler only the local field changes; the handler does not receive the
                // state later.
                if(entityHandler != null)
                {
                    entityHandler.PlayerState = value;
                }
            }
        }

        public override EVehicleState vehicleState 
        { 
            get { return EVehicleState.E_VEHICLE_ST_NONE; } 
            set { } 
        }

        protected override IEntityActivity CreateActivity()
        {
            return new CtiRemotePlayerActivity(this);
        }

        protected override IEntityDataSheet CreateDataSheet()
        {
            return new CtiPlayerData(this);
        }

        protected override CtiEntityWrapper CreateEntityWrapper()
        {
            // Unity's object test is false for a missing or destroyed object, giving null. An
            // existing wrapper is reused rather than adding a second component, and either way it
            // is bound to this player.
            if(cachedObject)
            {
                CtiEntityWrapper wrapper = null;
                if(cachedObject.GetComponent<CtiEntityWrapper>())
                {
                    wrapper = cachedObject.GetComponent<CtiEntityWrapper>();
                }                
                else
                {
                    wrapper = cachedObject.AddComponent<CtiEntityWrapper>();
                }
                wrapper.SetEntity(this);
                return wrapper;
            }
            return null;
        }

        protected override IEntityTargeting CreateTargeting()
        {
            return new CtiSimpleTargeting(this);
        }

        public override void Tick(float deltaTime)
        {
            if(m_entityActivity != null)
            {
                m_entityActivity.Tick(deltaTime);
            }

            if(m_entityTargeting != null)
            {
                m_entityTargeting.Tick(deltaTime);
            }
        }

        public override void FrameTick(float deltaTime)
        {
            if(m_entityActivity != null)
            {
                m_entityActivity.FrameTick(deltaTime);
            }

            if(m_entityTargeting != null)
            {
                m_entityTargeting.FrameTick(deltaTime);
            }

            // Runs after the activity's FrameTick so the handler gets this frame's motion state
            // and velocity; outside the in-game state the handler is not updated.
            if(gameState == EPlayerGameState.E_PLAYER_GS_IN_GAME && m_entityHandler != null)
            {
                m_entityHandler.Position = m_cachedTrans.position;
                m_entityHandler.Rotation = m_cachedTrans.rotation;
                m_entityHandler.MotionState = m_entityActivity.motionState;
                m_entityHandler.CurrentVelocity = m_entityActivity.currentVelocity;
            }

            // The buff module advances only per frame, after the handler update; Tick does not
            // touch it.
            if(m_buffModule != null)
            {
                m_buffModule.FrameTick(deltaTime);
            }
        }        
    }
}
