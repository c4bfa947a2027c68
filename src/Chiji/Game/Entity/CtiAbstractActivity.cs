/*
 * Base activity for an entity: it holds the movement, view and shoot state of a master entity,
 * keeps a bitmask of motion states, and moves the owning player between life states. The posture
 * and gait methods only flip bits through SetMotionState. The mask reaches the entity handler only
 * when the motionState setter runs ApplyMotion. Move reads the mask through GetMovementVelocity to
 * pick a speed, then turns 2D input into m_currentVelocity relative to the viewDir that LookAt
 * stores. Ride_AbilityStarted and Ride_AbilityStopped link and unlink an ActionPoint, and IsSteer,
 * IsSeatTitan and IsDriver read that link.
 */
using UnityEngine;
using Chiji.Game.Player;
using Chiji.Network;
using Chiji.Gameplay.Utilities;
namespace Chiji.Game.Entity
{
    /// <summary>
    /// Subclasses must supply ProcessEvent, Tick and FrameTick. Snapshot saving and loading do
    /// nothing unless overridden.
    /// </summary>
    public abstract class CtiAbstractActivity : IEntityActivity, IClientTickable, ISnapshotable
    {
        /// <summary>
        /// Riding lifecycle. Ride_AbilityStarted moves None to Enter to Stay, and
        /// Ride_AbilityStopped moves Stay to Exit to None. In this class Enter and Exit only last
        /// while those methods run.
        /// </summary>
        public enum ActionID : int
        {
            None = 0,
            Enter = 1,
            Stay = 2,
            Exit = 3,
        }

        /// <summary>
        /// Copy of the last mask that ApplyMotion pushed to the entity handler.
        /// </summary>
        protected int m_lastMotionState;
        /// <summary>
        /// Bitmask in which bit n is set while the EEntityMotionState with value n is active. For
        /// example, a state whose value is 3 uses bit 8.
        /// </summary>
        protected int m_motionState;

        /// <summary>
        /// Defaults to +Z so Move has a usable forward direction before LookAt is first called.
        /// </summary>
        protected Vector3 m_viewDir = new Vector3(0, 0, 1);
        protected Vector3 m_shootDir = Vector3.zero;
        protected float m_forwardVelocity;
        protected float m_rightVelocity;
        protected IEntity m_master;
        /// <summary>
        /// Filled lazily by the player getter.
        /// </summary>
        CtiAbstractPlayer m_player = null;
        /// <summary>
        /// Move overwrites x and z but carries y over from the previous value.
        /// </summary>
        protected Vector3 m_currentVelocity = new Vector3(0f, 0f, 0f);
        protected ActionID m_ActionID = ActionID.None;
        protected ActionPoint m_ActionPointer = null;

        public CtiAbstractActivity(IEntity masterEntity)
        {
            m_master = masterEntity;
        }


        /// <summary>
        /// The setter ignores its value here, so only overriding classes react to it.
        /// </summary>
        virtual public bool initalSnapShot
        {
            set { }
        }

        /// <summary>
        /// Each entity* getter falls back to a neutral value when the master or its transform is
        /// missing.
        /// </summary>
        public Vector3 entityPosition
        {
            get { return (m_master != null && m_master.cachedTrans != null) ? m_master.cachedTrans.position : Vector3.zero; }
        }

        public Quaternion entityRotation
        {
            get { return (m_master != null && m_master.cachedTrans != null) ? m_master.cachedTrans.rotation : Quaternion.identity; }
        }

        public Vector3 entityForward
        {
            get { return (m_master != null && m_master.cachedTrans != null) ? m_master.cachedTrans.forward : Vector3.forward; }
        }

        /// <summary>
        /// Assigning replaces the whole mask and publishes it through ApplyMotion. SetMotionState
        /// edits the field without publishing, so callers assign this property to push the bits
        /// they set.
        /// </summary>
        public int motionState
        {
			get { return m_motionState; }
            set 
			{
				m_motionState = value;
				ApplyMotion();
			}
        }

        public float forwardVelocity
        {
            get { return m_forwardVelocity; }
            set { m_forwardVelocity = value; }
        }

        public float rightVelocity
        {
            get { return m_rightVelocity; }
            set { m_rightVelocity = value; }
        }

        public Vector3 viewDir
        {
            get { return m_viewDir; }
        }

        public Vector3 shootDir
        {
            get { return m_shootDir; }
            set { m_shootDir = value; }
        }

        public IEntity master
        {
            get { return m_master; }
        }

        /// <summary>
        /// Casts the master once and caches the result. While the master is not a CtiAbstractPlayer
        /// this returns null and retries the cast on every call.
        /// </summary>
        public CtiAbstractPlayer player
        {
            get
            {
                if(m_player == null && m_master is CtiAbstractPlayer)
                {
                    m_player = m_master as CtiAbstractPlayer;
                }
                return m_player;
            }
        }

        public virtual Vector3 currentVelocity
        {
            get { return m_currentVelocity; }
        }

		public bool IsAim
		{
			get { return GetMotionState(EEntityMotionState.e_EntityMotionSt_Aim); }
		}

		public bool IsAimScope
		{
			get { return GetMotionState(EEntityMotionState.e_EntityMotionSt_AimScope); }
		}

		public bool IsPhyScope
		{
			get { return GetMotionState(EEntityMotionState.e_EntityMotionSt_PhyScope); }
		}

        public bool IsWalk
        {
            get { return GetMotionState(EEntityMotionState.e_EntityMotionSt_Walk); }
        }

        public bool IsRun
        {
            get { return GetMotionState(EEntityMotionState.e_EntityMotionSt_Run); }
        }

        public bool IsSprint
        {
            get { return GetMotionState(EEntityMotionState.e_EntityMotionSt_Sprint); }
        }

		/// <summary>
		/// Derived from the crouch and grovel bits only. The Stand bit that Stand() sets is not
		/// consulted.
		/// </summary>
		public bool IsStand
		{
			get { return !IsCrouch && !IsGrovel; }
		}

        public bool IsCrouch
        {
            get { return GetMotionState(EEntityMotionState.e_EntityMotionSt_Crouch); }
        }

        public bool IsGrovel
        {
            get { return GetMotionState(EEntityMotionState.e_EntityMotionSt_Grovel); }
        }
            
        /// <summary>
        /// True after a successful Ride_AbilityStarted while the action point is still held.
        /// </summary>
        public bool IsSteer
        {
            get { return ActionType() == ActionID.Stay && ActionPointer() != null; }
        }

        public bool IsSeatTitan
        {
            get { return IsSteer ? ActionPointer().Owner is ActorEntityWrapper : false; }
        }

        public bool IsDriver
        {
            get { return IsSteer && ActionPointer().m_ActionType == ActionPoint.Action_Type.E_Vehicle_Steer; }
        }

        /// <summary>
        /// The first matching case wins, in this order: dying, grovel, crouch, run, walk, sprint. A
        /// crouched player with the Run bit set gets the crouch speed. With none of these bits set
        /// the speed is 0.
        /// </summary>
        protected float GetMovementVelocity()
        {
            float movementVelocity = 0f;
            if (player.playerState == EPlayerState.E_PLAYER_ST_DYING)
            {
                movementVelocity = m_master.entityData.baseVictimVelocity;
            }
            else if (IsGrovel)
            {
                movementVelocity = m_master.entityData.baseGrovelVelocity;
            }
            else if (IsCrouch)
            {
                movementVelocity = m_master.entityData.baseCrouchVelocity;
            }
            else if (IsRun)
            {
                movementVelocity = m_master.entityData.baseRunVelocity;
            }
            else if (IsWalk)
            {
                movementVelocity = m_master.entityData.baseWalkVelocity;
            }
            else if (IsSprint)
            {
                movementVelocity = m_master.entityData.baseSprintVelocity;
            }
            return movementVelocity;
        }

        virtual public void Move(Vector2 dir)
        {
            if (m_master == null) { return; }

            if (player.playerState == EPlayerState.E_PLAYER_ST_DEAD) { return; }
            Vector3 movedDir = Vector3.zero;

            // Normalize gives any non-tiny input unit length and very small input zero length, so
            // the check below only separates "no input" from "some input", and stick deflection
            // does not scale speed. For example, (0.3, 0.4) becomes (0.6, 0.8); at a speed of 5
            // that gives forward 4 and right 3.
            dir.Normalize();
            float magnitude = dir.magnitude;
            if (magnitude < 0.001f)
            {
                // Clears the gait bits without publishing them. The velocities still come out zero
                // because dir is zero.
                SetMotionState(EEntityMotionState.e_EntityMotionSt_Walk, false);
                SetMotionState(EEntityMotionState.e_EntityMotionSt_Run, false);
                SetMotionState(EEntityMotionState.e_EntityMotionSt_Sprint, false);
            }
            float movenVelocity = GetMovementVelocity();
            m_forwardVelocity = movenVelocity * dir.y;
            m_rightVelocity = movenVelocity * dir.x;

            // Flattening to the horizontal keeps pitch from shortening forward motion. In Unity,
            // Cross(up, forward) gives the entity's right, e.g. Cross((0,1,0), (0,0,1)) = (1,0,0).
            // A straight vertical viewDir flattens to zero, and then no horizontal movement
            // results.
            Vector3 viewDirection = viewDir;
            viewDirection.y = 0f;
            viewDirection.Normalize();
            Vector3 rightDir = Vector3.Cross(m_master.cachedTrans.up, viewDirection);

            movedDir = m_forwardVelocity * viewDirection + m_rightVelocity * rightDir;

            // Keeps the previous vertical component, so Move only changes horizontal motion.
            movedDir.y = m_currentVelocity.y;
            m_currentVelocity = movedDir;
        }

        virtual public void LookAt(Vector3 forward)
        {
            if (m_master == null) { return; }

            if (player.playerState == EPlayerState.E_PLAYER_ST_DEAD) { return; }

            // Stores forward unflattened, pitch included. The transform then turns to face it,
            // including any tilt.
            m_viewDir = forward;
            if (m_master != null && m_master.cachedTrans != null)
            {
                m_master.cachedTrans.rotation = Quaternion.LookRotation(forward);
            }
        }

        /// <summary>
        /// Writes the rotation to both the transform and the entity handler so the two agree. It is
        /// also blocked once the game state reaches death-destroy.
        /// </summary>
        public void SetEntityRotation(Quaternion rot)
        {
            if (m_master == null) { return; }

            if (player.playerState == EPlayerState.E_PLAYER_ST_DEAD) { return; }
            if (player.gameState == EPlayerGameState.E_GAME_PLAYER_ST_DEATH_DESTROY) { return; }

            if (m_master.cachedTrans != null)
            {
                m_master.cachedTrans.rotation = rot;
            }

            if (m_master.entityHandler != null)
            {
                m_master.entityHandler.Rotation = rot;
            }
        }

        /// <summary>
        /// Sets both the transform and the controller's footPosition so neither is left behind.
        /// </summary>
        public void SetEntityPosition(Vector3 pos)
        {
            if (m_master == null) { return; }

            if (player.playerState == EPlayerState.E_PLAYER_ST_DEAD) { return; }
            if (player.gameState == EPlayerGameState.E_GAME_PLAYER_ST_DEATH_DESTROY) { return; }

            if (m_master != null && m_master.cachedTrans != null)
            {
                m_master.cachedTrans.position = pos;
            }
            if (m_master.playerController != null)
            {
                m_master.playerController.footPosition = pos;
            }
        }

        /// <summary>
        /// Walk, Run and Sprint each set their own gait bit and clear the other two, keeping gaits
        /// mutually exclusive.
        /// </summary>
        virtual public void Walk()
        {
            if (player.playerState == EPlayerState.E_PLAYER_ST_DEAD) { return; }
            SetMotionState(EEntityMotionState.e_EntityMotionSt_Walk, true);
            SetMotionState(EEntityMotionState.e_EntityMotionSt_Run, false);
            SetMotionState(EEntityMotionState.e_EntityMotionSt_Sprint, false);
        }

        virtual public void Run()
        {
            if (player.playerState == EPlayerState.E_PLAYER_ST_DEAD) { return; }
            SetMotionState(EEntityMotionState.e_EntityMotionSt_Walk, false);
            SetMotionState(EEntityMotionState.e_EntityMotionSt_Run, true);
            SetMotionState(EEntityMotionState.e_EntityMotionSt_Sprint, false);
        }

        virtual public void Sprint()
        {
            if (player.playerState == EPlayerState.E_PLAYER_ST_DEAD) { return; }

            // Broadcast on every call, even when the player is already sprinting, and before the
            // bits change.
            EventManager.instance.BroadCast(EventID.EVT_SPRINT);

            SetMotionState(EEntityMotionState.e_EntityMotionSt_Walk, false);
            SetMotionState(EEntityMotionState.e_EntityMotionSt_Run, false);
            SetMotionState(EEntityMotionState.e_EntityMotionSt_Sprint, true);
        }

		virtual public void Aim(bool flag)
		{
			if (player.playerState == EPlayerState.E_PLAYER_ST_DEAD) { return; }
			// The flag goes to CtiCommoncmd before the local Aim bit is set.
			CtiCommoncmd.instance.Aim(flag);
			SetMotionState(EEntityMotionState.e_EntityMotionSt_Aim, flag);
		}

		virtual public void AimScope(bool flag)
		{
			if (player.playerState == EPlayerState.E_PLAYER_ST_DEAD) { return; }
			SetMotionState(EEntityMotionState.e_EntityMotionSt_AimScope, flag);
		}

		virtual public void PhyScope(bool flag)
		{
			if (player.playerState == EPlayerState.E_PLAYER_ST_DEAD) { return; }
			SetMotionState(EEntityMotionState.e_EntityMotionSt_PhyScope, flag);
		}

        /// <summary>
        /// Stand, Crouch and Grovel set their own posture bit and clear the other two.
        /// </summary>
        virtual public void Stand()
        {
            if (player.playerState == EPlayerState.E_PLAYER_ST_DEAD) { return; }
            SetMotionState(EEntityMotionState.e_EntityMotionSt_Stand, true);
            SetMotionState(EEntityMotionState.e_EntityMotionSt_Crouch, false);
            SetMotionState(EEntityMotionState.e_EntityMotionSt_Grovel, false);
        }

        virtual public void Crouch()
        {
            if (player.playerState == EPlayerState.E_PLAYER_ST_DEAD) { return; }
            SetMotionState(EEntityMotionState.e_EntityMotionSt_Stand, false);
            SetMotionState(EEntityMotionState.e_EntityMotionSt_Crouch, true);
            SetMotionState(EEntityMotionState.e_EntityMotionSt_Grovel, false);
        }

        virtual public void Grovel()
        {
            if (player.playerState == EPlayerState.E_PLAYER_ST_DEAD) { return; }
            SetMotionState(EEntityMotionState.e_EntityMotionSt_Stand, false);
            SetMotionState(EEntityMotionState.e_EntityMotionSt_Crouch, false);
            SetMotionState(EEntityMotionState.e_EntityMotionSt_Grovel, true);
        }

        /// <summary>
        /// Only a dying player is revived. Any other state is left as it is.
        /// </summary>
        virtual public void Revive()
        {
            if (player.playerState == EPlayerState.E_PLAYER_ST_DYING)
            {
                player.playerState = EPlayerState.E_PLAYER_ST_STAND;
            }
        }

        /// <summary>
        /// Unconditionally returns the player to standing and announces it with the master's uid.
        /// </summary>
        virtual public void Reborn()
        {
            player.playerState = EPlayerState.E_PLAYER_ST_STAND;
            EventManager.instance.BroadCast<int>(EventID.Actor_Reborn, master.entityUid);
        }

        /// <summary>
        /// The death transition happens only once. The host check below still runs when the player
        /// is already dead, so the widget broadcast can repeat.
        /// </summary>
        virtual public void Suicide()
        {
            if (player.playerState != EPlayerState.E_PLAYER_ST_DEAD)
            {
                player.playerState = EPlayerState.E_PLAYER_ST_DEAD;
                master.entityHandler.AnimatorHandler.TryStartState(typeof(CtiDeadState));
                master.entityHandler.AnimatorHandler.Animator.applyRootMotion = true;
                EventManager.instance.BroadCast<int>(EventID.Actor_Dead, master.entityUid);
            }
            if (master.entityUid == CtiPlayerManager.instance.HostPlayerID)
            {
                EventManager.instance.BroadCast<int, bool>(EventID.Battle_Widget_HideFlag, 4, true);
            }
        }

        /// <summary>
        /// Never downgrades a dead player and does not re-enter dying.
        /// </summary>
        virtual public void Dying()
        {
            if (player.playerState != EPlayerState.E_PLAYER_ST_DEAD && player.playerState != EPlayerState.E_PLAYER_ST_DYING)
            {
                player.playerState = EPlayerState.E_PLAYER_ST_DYING;
            }
        }

        /// <summary>
        /// The direction is stored before UpdateTargets runs, so targeting sees the new aim.
        /// </summary>
        virtual public void Shoot(Vector3 shootdir)
        {
            if (player.playerState != EPlayerState.E_PLAYER_ST_DEAD)
            {
                m_shootDir = shootdir;
                m_master.entityTargeting.UpdateTargets();
            }
        }

        /// <summary>
        /// The ray either goes to UpdateTargets or, for a dead player, is released here. In both
        /// cases this method does not keep it.
        /// </summary>
        virtual public void Shoot(CtiShootRay ray)
        {
            if (player.playerState != EPlayerState.E_PLAYER_ST_DEAD)
            {
                m_master.entityTargeting.UpdateTargets(ray);
            }
            else
            {
                ray.Release();
            }
        }

        public abstract bool ProcessEvent(CtiClientEvent e);

        public abstract void Tick(float deltaTime);
        public abstract void FrameTick(float deltaTime);

        /// <summary>
        /// Both snapshot hooks are empty by default.
        /// </summary>
        virtual public void SaveSnapshot(CtiSnapShotData args)
        {

        }

        virtual public void LoadSnapshot(CtiSnapShotData args)
        {

        }

        public void Release()
        {
        }

		/// <summary>
		/// Applies the motion state to the entity handler.
		/// </summary>
		protected virtual void ApplyMotion()
        {
            // While falling the mask stays only in the field, and m_lastMotionState is not
            // updated. The next assignment after falling publishes it.
            if(player.playerState == EPlayerState.E_PLAYER_ST_FALLING) { return; }
            m_lastMotionState = m_motionState;
            m_master.entityHandler.MotionState = m_motionState;
        }

        /// <summary>
        /// For example, with the mask at 0b0010 and a state whose value is 2, setting it gives
        /// 0b0110 and clearing it gives 0b0010 again. Clearing an unset bit changes nothing.
        /// </summary>
        public void SetMotionState(EEntityMotionState state, bool flag)
        {
            if (flag)
            {
                m_motionState |= (1 << (int)state);
            }
            else
            {
                m_motionState &= ~(1 << (int)state);
            }
        }

        public bool GetMotionState(EEntityMotionState state)
        {
            return (m_motionState & (1 << (int)state)) != 0;
        }

        public ActionPoint ActionPointer()
        {
            return m_ActionPointer;
        }

        public ActionID ActionType()
        {
            return m_ActionID;
        }

        /// <summary>
        /// If a ride is already in progress, the current id is returned unchanged. Otherwise the
        /// point is linked to the master's playerController, and the call always ends in Stay.
        /// </summary>
        virtual public ActionID Ride_AbilityStarted(ActionPoint point)
        {
            if (m_ActionID != ActionID.None) { return m_ActionID; }
            m_ActionID = ActionID.Enter;

            if (m_ActionID == ActionID.Enter)
            {
                m_ActionPointer = point;
                m_ActionPointer._linkEntity = master.playerController;
                m_ActionID = ActionID.Stay;
            }

            return m_ActionID;
        }

        /// <summary>
        /// Only a ride in Stay can be stopped. Stopping clears the point's link and the held point,
        /// then ends in None.
        /// </summary>
        virtual public ActionID Ride_AbilityStopped(int to_outside)
        {
            if (m_ActionID != ActionID.Stay) { return m_ActionID; }
            m_ActionID = ActionID.Exit;

            if (m_ActionID != ActionID.Exit) { return m_ActionID; }
            m_ActionPointer._linkEntity = null;
            m_ActionPointer = null;
            m_ActionID = ActionID.None;

            return m_ActionID;
        }
    }
}
