using System;
using System.Collections.Generic;
using UnityEngine;

using Chiji.Game.Weapon;

namespace Chiji.Game.Entity
{
    /// <summary>
    /// One ability of an actor's animator (move, jump, aim, reload ...). The states are components on the actor
    /// object; CtiAnimatorHandler sorts them into tracks by TrackIndex and updates each track from its highest
    /// state (last added) down: a started state blocks the states below it on the same track, which then pause
    /// (separatePause) or stop, unless CanIgnoreSuperior lets them run on. The first state of a track starts when
    /// nothing else on it runs.
    /// </summary>
    public class CtiEntityState : MonoBehaviour
    {
        public enum ESubState
        {
            Stop = 0,
            Start,
            Pause,
        }

        /// <summary>Track of the animator handler this state belongs to.</summary>
        public int TrackIndex;

        /// <summary>Starts by itself whenever CanStartState() holds.</summary>
        public bool AutoStart;

        /// <summary>Asked to start at the next update (kept while a superior state blocks it).</summary>
        public bool WillStart;

        /// <summary>When blocked by a superior state: pause and resume afterwards instead of stopping.</summary>
        public bool separatePause;

        protected CtiEntityHandler entityHandler;
        protected CtiAnimatorHandler animatorHandler;

        /// <summary>
        /// Every state begins stopped. Init resets it and any pending delayed stop.
        /// </summary>
        private ESubState m_state = ESubState.Stop;
        private bool m_delayStop;
        private float m_stopTimer;

        public CtiEntityState() { }

        public ESubState State { get { return m_state; } }

        public virtual void Init()
        {
            entityHandler = GetComponentInParent<CtiEntityHandler>();
            animatorHandler = GetComponentInParent<CtiAnimatorHandler>();
            m_state = ESubState.Stop;
            m_delayStop = false;
        }

        public virtual void Uninit()
        {
        }

        /// <summary>Starts (or resumes) the state at once.</summary>
        public void StartState()
        {
            WillStart = false;
            if (m_state == ESubState.Start)
                return;
            // Resuming from Pause calls OnResumeState, not OnStartState.
            ESubState old = m_state;
            m_state = ESubState.Start;
            if (old == ESubState.Pause)
                OnResumeState();
            else
                OnStartState();
        }

        /// <summary>Stops the state at once.</summary>
        public void StopState()
        {
            WillStart = false;
            // Cleared so a later start without DelayStop is not stopped by an old timer.
            m_delayStop = false;
            if (m_state == ESubState.Stop)
                return;
            m_state = ESubState.Stop;
            OnStopState();
        }

        /// <summary>One update of the state; superiors are the states above it on its track that run now.</summary>
        public ESubState UpdateState(float deltaTime, List<CtiEntityState> superiors)
        {
            // Blocked when any running superior exists and CanIgnoreSuperior refuses.
            bool blocked = superiors != null && superiors.Count > 0 && !CanIgnoreSuperior(superiors);

            switch (m_state)
            {
                case ESubState.Stop:
                    if (WillStart || AutoStart)
                    {
                        // A refused start drops a WillStart request, while AutoStart retries on
                        // every update. A start that is only blocked keeps WillStart for later.
                        if (!CanStartState())
                            WillStart = false;
                        else if (!blocked)
                            StartState();
                    }
                    break;

                case ESubState.Pause:
                    // Stopping wins over resuming.
                    if (CanStopState())
                        StopState();
                    else if (!blocked)
                    {
                        m_state = ESubState.Start;
                        OnResumeState();
                    }
                    break;

                case ESubState.Start:
                    // Checked before blocking, so a state whose stop condition holds stops rather
                    // than pausing.
                    if (CanStopState())
                        StopState();
                    else if (blocked)
                    {
                        if (separatePause)
                        {
                            m_state = ESubState.Pause;
                            OnPauseState();
                        }
                        else
                            StopState();
                    }
                    else
                    {
                        OnUpdate(deltaTime);
                        // Checked again because OnUpdate may stop the state. The timer runs only
                        // during unblocked updates.
                        if (m_delayStop && m_state == ESubState.Start)
                        {
                            m_stopTimer -= deltaTime;
                            if (m_stopTimer <= 0f)
                                StopState();
                        }
                    }
                    break;
            }
            return m_state;
        }

        /// <summary>Stops the state after the given time (seconds) of running.</summary>
        protected void DelayStop(float duration)
        {
            m_delayStop = true;
            m_stopTimer = duration;
        }

        /// <summary>Whether the actor's current weapon is a firearm.</summary>
        protected bool IsCurrentHotWeapon()
        {
            if (entityHandler == null || entityHandler.Master == null || entityHandler.Master.WeaponModule == null)
                return false;
            return entityHandler.Master.WeaponModule.GetCurrentWeapon() is CtiBaseHotWeapon;
        }

        /// <summary>
        /// By default a state may always start and never stops by itself.
        /// </summary>
        protected virtual bool CanStartState()
        {
            return true;
        }

        protected virtual bool CanStopState()
        {
            return false;
        }

        protected virtual bool CanIgnoreSuperior(List<CtiEntityState> stateList)
        {
            return false;
        }

        protected virtual void OnStartState()
        {
        }

        protected virtual void OnStopState()
        {
        }

        protected virtual void OnPauseState()
        {
        }

        protected virtual void OnResumeState()
        {
        }

        protected virtual void OnUpdate(float deltaTime)
        {
        }

        /// <summary>
        /// Adds the actor's abilities to the actor object, in priority order per track (lowest first): the ones
        /// CtiAnimatorHandler is expected to hold.
        /// </summary>
        public static CtiEntityState[] AddActorStates(GameObject actor)
        {
            // Order sets priority within a track, later entries being higher. CtiDeadState, last
            // on track 0, blocks every body state. CtiReloadState tops the hands.
            return new CtiEntityState[]
            {
                // track 0: the body
                actor.AddComponent<CtiMoveState>(),
                actor.AddComponent<CtiFallState>(),
                actor.AddComponent<CtiJumpState>(),
                actor.AddComponent<CtiProstrateState>(),
                actor.AddComponent<CtiGrovelState>(),
                actor.AddComponent<CtiSwimState>(),
                actor.AddComponent<CtiPickupState>(),
                actor.AddComponent<CtiDeadState>(),
                // track 1: the hands
                actor.AddComponent<CtiIdleState>(),
                actor.AddComponent<CtiScopeState>(),
                actor.AddComponent<CtiAimState>(),
                actor.AddComponent<CtiAttackState>(),
                actor.AddComponent<CtiEquipState>(),
                actor.AddComponent<CtiUnequipState>(),
                actor.AddComponent<CtiReloadState>(),
            };
        }
    }
}
