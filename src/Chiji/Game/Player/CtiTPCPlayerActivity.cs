/*
 * Drives the local player's character body through an actor controller, switching its physics
 * setup as the player state changes. Each in-game FrameTick compares the state with the one from
 * the previous frame. On a change it runs a Do* routine once to set gravity, grounding, rotation
 * freezes, trigger layer and a body-shape bit, then runs that state's per-frame update.
 * ProcessEvent turns incoming events into calls such as Move, LookAt, Jump or Shoot. Move routes
 * input by state into velocity fields that the frame updates then consume. Parachuting keeps fall
 * and forward speeds within altitude-dependent limits until the player lands in water or on
 * ground.
 */
using UnityEngine;
using com.ootii.Actors;
using Chiji.Game.Entity;
using Chiji.Network;
using Chiji.Util;
using Chiji.Sound;
using Chiji.Gameplay.Utilities;

namespace Chiji.Game.Player
{
    /// <summary>
    /// Player movement activity built on the actor controller; most members dereference
    /// _Controller, so it assumes the master entity's controller was an ActorEntityWrapper at
    /// construction.
    /// </summary>
    public class CtiTPCPlayerActivity : CtiAbstractActivity
    {
        /// <summary>
        /// Body-shape values are distinct bits (1, 2, 4, 8, 16, 32), and each Do* routine assigns
        /// exactly one of them to BodyShapeLayers; dying reuses the grovel bit 8.
        /// </summary>
        public const int stand_BodyShape =1;
        public const int crouch_BodyShape = 2;
        public const int jump_BodyShape = 4;
        public const int grovel_BodyShape = 8;
        public const int dying_BodyShape = grovel_BodyShape;
        public const int swim_BodyShape = 16;
        public const int steer_BodyShape = 32;

        /// <summary>
        /// Read from the controller once in the constructor. DoParachute sets the controller's
        /// layer to 0, and the other Do* routines put this saved value back.
        /// </summary>
        private int _CollisionTriggerLayer = 0;//只赋值一次
        /// <summary>
        /// Stays null when the master entity's controller is not an ActorEntityWrapper; only
        /// currentVelocity and animVelocity check for that.
        /// </summary>
        private ActorController _Controller = null;
        /// <summary>
        /// State recorded at the end of the previous FrameTick, so a Do* entry routine runs once
        /// per transition rather than every frame.
        /// </summary>
        private EPlayerState _lastPlayerState;

        /// <summary>
        /// Compression helpers that SaveSnapshot and LoadSnapshot use to pack rotation, velocity
        /// and position into integers.
        /// </summary>
        private compressed_quaternion c_quat = new compressed_quaternion();//压缩了的四元数
        private compressed_linear_velocity c_vel = new compressed_linear_velocity();
        private compressed_64bit_postion c_pos = new compressed_64bit_postion();
        /// <summary>
        /// Posture held before the switch to falling; it is put back when the controller is
        /// grounded again.
        /// </summary>
        private EPlayerState m_playerStateSave = EPlayerState.E_PLAYER_ST_STAND;
		protected CtiCryptValue m_heightOfSwim = 0.0f;
        /// <summary>
        /// The constructor disables the controller, and the first in-game FrameTick re-enables it
        /// once.
        /// </summary>
        private bool _inital = true;

        /// <summary>
        /// Disabling the controller here keeps the body from moving before the player is in game;
        /// FrameTick turns it back on.
        /// </summary>
        public CtiTPCPlayerActivity(IEntity masterEntity) : base(masterEntity)
        {
            if (masterEntity != null && masterEntity.playerController is ActorEntityWrapper)
            {
                ActorEntityWrapper wrapper = masterEntity.playerController as ActorEntityWrapper;
                _Controller = wrapper.ActorCtr;
                _Controller.IsEnabled = false;
                _CollisionTriggerLayer = _Controller.CollisionTriggerLayer;
                _Controller.ShowDebug = false;
            }
            
        }
        
        /// <summary>
        /// Rate for UpdateSwim's blend factor 1 - exp(-MovementSharpness * dt); with 2 and dt 0.016
        /// the velocity moves about 3.2% toward its target per frame.
        /// </summary>
        public float MovementSharpness = 2f;
        /// <summary>
        /// Swoop flag, set only by the Parachuting event while parachuting; it switches the speed
        /// limits and modifiers used during descent.
        /// </summary>
        protected bool m_is_swoop;
        /// <summary>
        /// Forward and fall speeds of the parachute, and the per-second change rates ParachuteMove2
        /// picks for them. Fall speed is compared against negated limits, so downward is negative.
        /// </summary>
        protected CtiCryptValue m_parachute_forwardVel = 0.0f;
        protected CtiCryptValue m_parachute_fallVel = 0.0f;
        protected CtiCryptValue m_parachute_forwardVel_modifer = 0.0f;
        protected CtiCryptValue m_parachute_fallVel_modifier = 0.0f;
        protected bool m_is_high_zone_last_frame = true;
        /// <summary>
        /// Yaw rate fed to Quaternion.AngleAxis, hence degrees per second, set from horizontal
        /// input in ParachuteMove2.
        /// </summary>
        protected CtiCryptValue m_rotate_Vel = 0.0f;
        /// <summary>
        /// Speed limits filled by CalcMinMaxParachuteVel; during a swoop only the two maxima are
        /// refreshed, so the minima keep their last non-swoop values.
        /// </summary>
        protected CtiCryptValue fallMinVel = 0.0f;
        protected CtiCryptValue fallMaxVel = 0.0f;
        protected CtiCryptValue forwardMinVel = 0.0f;
        protected CtiCryptValue forwardMaxVel = 0.0f;

        public bool isGrounded
        {
            get
            {
                return _Controller.IsGrounded;
            }
        }

        /// <summary>
        /// Tests the top of the overlap sphere, not the feet: position plus OverlapRadius along
        /// world up, or along the transform's forward when grovelling. With radius 0.3 and y = 1.0
        /// the test point is at 1.3.
        /// </summary>
        public bool isSwim
        {
            get
            {
                Vector3 up = IsGrovel ? _Controller.Transform.forward : Vector3.up;
                return (_Controller.Position + _Controller.OverlapRadius * up).y < CtiUtility.c_swim_height;
            }
        }

        /// <summary>
        /// While parachuting, reports the velocity UpdateParachute2 computed rather than the
        /// controller's; otherwise it reports the controller's, falling back if none exists.
        /// </summary>
        public override Vector3 currentVelocity
        {
            get
            {
                if (player.playerState == EPlayerState.E_PLAYER_ST_PARACHUTING)
                    return m_currentVelocity;
                return (_Controller!=null) ? _Controller.Velocity : m_currentVelocity;
            }
        }
        //修正后的垂直速度因为会有很小的负值，用来给动画判定状态
        public Vector3 animVelocity
        {
            get
            {
                // Horizontal components come from the computed velocity and the vertical one from
                // the controller.
                return (_Controller != null) ? new Vector3(m_currentVelocity.x, _Controller.Velocity.y, m_currentVelocity.z) : m_currentVelocity;
            }
        }

        public override void Tick(float deltaTime)
        {

        }

        /// <summary>
        /// Does nothing outside in-game. It dispatches on the state captured at entry, so a state
        /// written during this tick gets its entry routine on the next frame.
        /// </summary>
        public override void FrameTick(float deltaTime)
        {
            if (player.gameState != EPlayerGameState.E_PLAYER_GS_IN_GAME)
                return;
            EPlayerState playerstate = player.playerState;
            if (_inital)
            {
                _inital = false;
                _Controller.IsEnabled = true;
            }
            switch (playerstate)
            {
                // While in this state, an active ride is ended by passing the point's own action
                // type. The early return also skips updating _lastPlayerState.
                case EPlayerState.E_PLAYER_ST_IN2DS:
                    {
                        if (IsSteer)
                        {
                            ActionPoint point = ActionPointer();
                            Ride_AbilityStopped((int)point.m_ActionType);
                        }
                    }
                    return;
                default:
                    {
                        // Riding gets no movement here, because Ride_AbilityStarted parented the
                        // transform to the action point.
                        if (IsSteer)
                        {

                        }
                        else if (playerstate == EPlayerState.E_PLAYER_ST_DYING)
                        {
                            if (_lastPlayerState != EPlayerState.E_PLAYER_ST_DYING)
                            {
                                DoDying();
                            }
                            UpdateDying(deltaTime);
                        }
                        else if (playerstate == EPlayerState.E_PLAYER_ST_PARACHUTING)
                        {
                            // The wind sound and the parachute controller setup happen only on the
                            // frame the state is entered.
                            if (_lastPlayerState != playerstate)
                            {
                                PlayWindSE();
                                DoParachute();
                            }
                            UpdateParachute2(deltaTime);
                        }
                        else if (playerstate == EPlayerState.E_PLAYER_ST_SWIM)
                        {
                            if (_lastPlayerState != playerstate)
                            {
                                DoSwim();
                            }
                            UpdateSwim(deltaTime);
                        }
                        else
                        {
                            // ApplyMotion may rewrite player.playerState to a posture. For
                            // example, pressing crouch sets CROUCH now, and next frame the local
                            // state differs from _lastPlayerState, so DoCrouch runs.
                            ApplyMotion();
                            // Leaving the ground stores the posture and switches to falling;
                            // landing restores that stored posture, which later triggers its Do*
                            // routine.
                            if (!isGrounded && playerstate != EPlayerState.E_PLAYER_ST_FALLING)
                            {
                                m_playerStateSave = player.playerState;
                                player.playerState = EPlayerState.E_PLAYER_ST_FALLING;
                            }
                            else if(isGrounded && playerstate == EPlayerState.E_PLAYER_ST_FALLING)
                            {
                                player.playerState = m_playerStateSave;
                            }

                            if (_lastPlayerState != playerstate)
                            {
                                switch (playerstate)
                                {
                                    case EPlayerState.E_PLAYER_ST_STAND: DoStand(); break;
                                    case EPlayerState.E_PLAYER_ST_CROUCH: DoCrouch(); break;
                                    case EPlayerState.E_PLAYER_ST_GROVEL: DoGrovel(); break;
                                    case EPlayerState.E_PLAYER_ST_FALLING : DoJump(); break;
                                }
                            }

                            // A grovelling player in water is sent a crouch command instead of
                            // swimming. Otherwise the state becomes SWIM and the frame ends early;
                            // next frame SWIM differs from the recorded state, so DoSwim runs.
                            if (isSwim)
                            {
                                if (IsGrovel)
                                {
                                    Singleton<CtiCommoncmd>.instance.SendCrouch();
                                }
                                else
                                {
                                    player.playerState = EPlayerState.E_PLAYER_ST_SWIM;
                                    return;
                                }
                            }
                            // Displacement from the forward and right speeds times deltaTime; for
                            // example, forward 4, right 0 and dt 0.02 give 0.08 along
                            // Vector3.forward before RelativeMove applies it.
                            Vector3 deltaMove = (m_forwardVelocity * Vector3.forward +
                                m_rightVelocity  * Vector3.right) * deltaTime;
                            _Controller.RelativeMove(deltaMove);
                        }
                    }
                    break;
            }
            _lastPlayerState = playerstate;
        }

        /// <summary>
        /// Target depth is the swim height minus the overlap radius, so the sphere top that isSwim
        /// tests sits at the surface. For example, surface 0 and radius 0.3 give a target of -0.3.
        /// </summary>
        protected void UpdateSwim(float deltaTime)
        {
            float _heightOfSwim = CtiUtility.c_swim_height - _Controller.OverlapRadius;
            float _swimUpperBorder = _heightOfSwim + _Controller.ForceGroundingDistance;
            // Swimming ends when grounded above the target plus ForceGroundingDistance (walking
            // out of the water), or when airborne above the surface; both switch to standing and
            // notify with SendStand.
            if (isGrounded && _Controller.Position.y > _swimUpperBorder ||
                !isGrounded && _Controller.Position.y > CtiUtility.c_swim_height)
            {
                player.playerState = EPlayerState.E_PLAYER_ST_STAND;
                DoStand();
                Singleton<CtiCommoncmd>.instance.SendStand();
                return;
            }

            // Two successive lerps toward the target; their difference is the vertical step. With
            // y -1, target -0.3 and step factor 0.1, the results are -0.93 and -0.867, giving a
            // rise of 0.063.
            Vector3 deltaPos = _Controller.Position;
            deltaPos.y = Mathf.Lerp(deltaPos.y, _heightOfSwim, deltaTime * _Controller.StepDownSpeed);

            float newDeltaY = Mathf.Lerp(deltaPos.y, _heightOfSwim, _Controller.StepDownSpeed * deltaTime);

            // Swim input is horizontal only; the vertical part of the move comes solely from the
            // depth correction below.
            m_currentVelocity.y = 0;

            // Blends the controller velocity toward the swim input velocity, then multiplies by
            // deltaTime to get this frame's displacement; its y is then replaced by the depth
            // step.
            Vector3 velocity = Vector3.Lerp(_Controller.Velocity,
                (m_currentVelocity), (1f - Mathf.Exp(-MovementSharpness * deltaTime))) * deltaTime;
            velocity.y = newDeltaY - deltaPos.y;
            _Controller.Move(velocity);
        }

        /// <summary>
        /// Dying uses the same forward and right displacement as ground movement, without posture
        /// or swim checks.
        /// </summary>
        protected void UpdateDying(float deltaTime)
        {
            Vector3 deltaMove = (m_forwardVelocity * Vector3.forward +
                m_rightVelocity  * Vector3.right) * deltaTime;
            _Controller.RelativeMove(deltaMove);
        }

        /// <summary>
        /// Compares the entity's height with the high-zone threshold to pick either high-zone or
        /// low-zone limits, and returns which zone applies.
        /// </summary>
        protected bool CalcMinMaxParachuteVel()
        {
            bool isHighZone = m_master.cachedTrans.transform.position.y >
                CtiUtility.c_parachute_high_zone_height;
            if (!m_is_swoop)
            {
                fallMinVel = isHighZone ? CtiUtility.c_parachute_high_zone_fallMinVel :
                    CtiUtility.c_parachute_low_zone_fallMinVel;
                fallMaxVel = isHighZone ? CtiUtility.c_parachute_high_zone_fallMaxVel :
                    CtiUtility.c_parachute_low_zone_fallMaxVel;
                forwardMinVel = isHighZone ? CtiUtility.c_parachute_high_zone_forwardMinVel :
                    CtiUtility.c_parachute_low_zone_forwardMinVel;
                forwardMaxVel = isHighZone ? CtiUtility.c_parachute_high_zone_forwardMaxVel :
                    CtiUtility.c_parachute_low_zone_forwardMaxVel;
            }
            else
            {
                fallMaxVel = isHighZone ? CtiUtility.c_parachute_swoop_high_zone_fall_max_vel :
                    CtiUtility.c_parachute_swoop_low_zone_fall_max_vel;
                forwardMaxVel = isHighZone ? CtiUtility.c_parachute_swoop_high_zone_forward_max_vel :
                    CtiUtility.c_parachute_swoop_low_zone_forward_max_vel;
            }
            return isHighZone;
        }

        /// <summary>
        /// Starts the vertical speed at minus the gravity constant and disables gravity and
        /// grounding, so UpdateParachute2 alone moves the body. Unfreezing X and Z rotation lets
        /// SetYaw turn the body freely.
        /// </summary>
        protected void DoParachute()
        {
            _Parachute2Y = CtiUtility.kGravityAccelerator * -1;
            _Controller.ForceGroundNormal(Vector3.up);
            _Controller.CollisionTriggerLayer = 0;                 //不需要重力开启前置碰撞区域检测
            _Controller.OrientToGround = false;
            _Controller.IsGravityEnabled = false;
            _Controller.ForceGrounding = false;
            _Controller.FreezeRotationX = false;
            _Controller.FreezeRotationZ = false;
            _Controller.BodyShapeLayers = jump_BodyShape;
        }

        /// <summary>
        /// Gravity and ground forcing are off because UpdateSwim holds the depth itself;
        /// SetGround(null) detaches any ground or vehicle reference.
        /// </summary>
        public void DoSwim()
        {
            _Controller.ForceGroundNormal(Vector3.up);
            _Controller.CollisionTriggerLayer = _CollisionTriggerLayer;//不需要重力开启前置碰撞区域检测
            _Controller.OrientToGround = false;
            _Controller.IsGravityEnabled = false;
            _Controller.ForceGrounding = false;
            _Controller.FreezeRotationX = true;
            _Controller.FreezeRotationZ = true;
            _Controller.BodyShapeLayers = swim_BodyShape;
            _Controller.SetGround(null);
        }

        /// <summary>
        /// Same setup as DoStand except for the jump body-shape bit.
        /// </summary>
        protected void DoJump()
        {
            _Controller.ForceGroundNormal(Vector3.up);
            _Controller.CollisionTriggerLayer = _CollisionTriggerLayer;//开启重力开启前置碰撞区域检测
            _Controller.OrientToGround = false;
            _Controller.IsGravityEnabled = true;
            _Controller.ForceGrounding = true;
            _Controller.FreezeRotationX = true;
            _Controller.FreezeRotationZ = true;
            _Controller.BodyShapeLayers = jump_BodyShape;
        }

        public void DoStand()
        {
            _Controller.ForceGroundNormal(Vector3.up);
            _Controller.CollisionTriggerLayer = _CollisionTriggerLayer;//开启重力开启前置碰撞区域检测
            _Controller.OrientToGround = false;
            _Controller.IsGravityEnabled = true;
            _Controller.ForceGrounding = true;
            _Controller.FreezeRotationX = true;
            _Controller.FreezeRotationZ = true;
            _Controller.BodyShapeLayers = stand_BodyShape;
        }

        public void DoCrouch()
        {
            _Controller.ForceGroundNormal(Vector3.up);
            _Controller.CollisionTriggerLayer = _CollisionTriggerLayer;//开启重力开启前置碰撞区域检测
            _Controller.OrientToGround = false;
            _Controller.IsGravityEnabled = true;
            _Controller.ForceGrounding = true;
            _Controller.FreezeRotationX = true;
            _Controller.FreezeRotationZ = true;
            _Controller.BodyShapeLayers = crouch_BodyShape;
        }

        /// <summary>
        /// The only posture that aligns to the slope: it uses the ground surface normal when
        /// grounded and turns on OrientToGround.
        /// </summary>
        public void DoGrovel()
        {
            _Controller.ForceGroundNormal(_Controller.IsGrounded? _Controller.State.GroundSurfaceDirectNormal :Vector3.up);
            _Controller.CollisionTriggerLayer = _CollisionTriggerLayer;//开启重力开启前置碰撞区域检测
            _Controller.OrientToGround = true;
            _Controller.IsGravityEnabled = true;
            _Controller.ForceGrounding = true;
            _Controller.FreezeRotationX = true;
            _Controller.FreezeRotationZ = true;
            _Controller.BodyShapeLayers = grovel_BodyShape;
        }

        private void DoDying()
        {
            _Controller.ForceGroundNormal(Vector3.up);
            _Controller.CollisionTriggerLayer = _CollisionTriggerLayer;//开启重力开启前置碰撞区域检测
            _Controller.OrientToGround = false;
            _Controller.IsGravityEnabled = true;
            _Controller.ForceGrounding = true;
            _Controller.FreezeRotationX = true;
            _Controller.FreezeRotationZ = true;
            _Controller.BodyShapeLayers = dying_BodyShape;
        }

        /// <summary>
        /// Airborne jumps are refused only in the IN2DS state. Forward speed above half the base
        /// run speed selects the sprint impulse; for example, run speed 6 sets a threshold of 3, so
        /// forward 4 sprint-jumps.
        /// </summary>
        protected void Jump()
        {
            if (player.playerState == EPlayerState.E_PLAYER_ST_IN2DS && _Controller.IsGrounded == false)
                return;
            float imply = (m_forwardVelocity > m_master.entityData.baseRunVelocity * 0.5f) ? CtiUtility.c_sprint_jump_impluse : CtiUtility.c_jump_impluse;
            _Controller.AddImpulse(Vector3.up * imply);
        }

        /// <summary>
        /// Returns the current action id unchanged if already riding or if the point refuses the
        /// controller. Only a Stay result from the base binds the body to the seat.
        /// </summary>
        public override CtiAbstractActivity.ActionID Ride_AbilityStarted(ActionPoint point)
        {
            if (IsSteer)
            {
                return m_ActionID;
            }
            if (point.ActorControllerEnter(_Controller)!= CtiAbstractActivity.ActionID.Enter)
            {
                return m_ActionID;
            }
            CtiAbstractActivity.ActionID id =
                base.Ride_AbilityStarted(point);
            if (id == CtiAbstractActivity.ActionID.Stay)
            {
                // The controller follows the transform, which is then parented to the seat with
                // zero local offset, so the body moves with the action point.
                _Controller.IgnoreUseTransform = false;                            //固定乘坐位置时启用
                _Controller.UseTransformPosition = true;
                _Controller.UseTransformRotation = true;
                _Controller.BodyShapeLayers = steer_BodyShape;
                _Controller.SetGround(point._cacheTransform);                      //乘坐到车上会看到车移动超出允许的步距上升速度
                master.playerController.Transform.parent = point.transform;
                master.playerController.Transform.localPosition = Vector3.zero;
                master.playerController.Transform.localRotation = Quaternion.identity;
                master.playerController.Transform.localScale = Vector3.one;            //changing parent may causes lossyScale != localScale
                //enable steering
                if ((int)point.m_ActionType == 0)
                {
                    point.Owner.EnableSteer();
                }
                // The camera and the vehicle-state broadcast are updated with whether this seat is
                // a steering seat, and whether the player drives or sits.
                Singleton<CameraSystem>.instance.EnableEntity(point.Owner, point.m_ActionType == ActionPoint.Action_Type.E_Vehicle_Steer);
                Singleton<EventManager>.instance.BroadCast<bool, int>(EventID.HostActor_VehicleState_Update, IsSeatTitan, (int)(IsDriver ? io.dranonix.chiji_protocol.VehicleUseType.Drive : io.dranonix.chiji_protocol.VehicleUseType.Sit));
            }
            return id;
        }

        /// <summary>
        /// Detaches only when to_outside matches the point's action type and the point accepts the
        /// exit; otherwise the seat binding stays.
        /// </summary>
        public override ActionID Ride_AbilityStopped(int to_outside)
        {
            ActionPoint point = ActionPointer();
            if (point == null)
            {
                return m_ActionID;
            }
            if (to_outside == (int)point.m_ActionType)
            {
                if (m_ActionPointer.ActorControllerExit(m_master.playerController as ActorEntityWrapper) != CtiAbstractActivity.ActionID.Exit)
                {
                    return m_ActionID;
                }
                if (point != null && point.Owner != null)
                {
                    if ((int)point.m_ActionType == 0)
                    {
                        point.Owner.DisableSteer();
                    }
                    Singleton<CameraSystem>.instance.DisableEntity(point.Owner, point.m_ActionType == ActionPoint.Action_Type.E_Vehicle_Steer);
                    //跳下去继承载物速度
                    Vector3 take_over_vel = Vector3.zero;
                    if (point.Owner.master != null && point.Owner.master.entityActivity != null)
                    {
                        take_over_vel = point.Owner.master.entityActivity.currentVelocity;
                    }
                    else
                    {
                        take_over_vel = point.Owner.localVelocity;
                    }
                    if (take_over_vel.magnitude > float.Epsilon)
                    {
                        _Controller.AddImpulse(take_over_vel * _Controller.Mass);
                    }
                }
                // Reverses the seat binding: the controller stops following the transform and the
                // body is moved under the scene root with unit scale.
                _Controller.UseTransformPosition = false;
                _Controller.UseTransformRotation = false;
                _Controller.BodyShapeLayers = stand_BodyShape;
                _Controller.SetGround(null);
                master.playerController.Transform.parent = null;                   //改成世界根节点之下的节点
                master.playerController.Transform.localScale = Vector3.one;
            }
            // Read before the base call so the Leave broadcast reports the seat as it was before
            // stopping; the broadcast is sent only when the base returns None.
            bool isTitan = IsSeatTitan;
            ActionID stopped = base.Ride_AbilityStopped(to_outside);
            if (stopped == ActionID.None)
                Singleton<EventManager>.instance.BroadCast<bool, int>(EventID.HostActor_VehicleState_Update, isTitan, (int)io.dranonix.chiji_protocol.VehicleUseType.Leave);
            return stopped;
        }

        /// <summary>
        /// Returns true for every handled action; the Parachuting and default cases return false.
        /// </summary>
        public override bool ProcessEvent(CtiClientEvent e)
        {
            bool toReturn = false;

            // An event marked to transmit is not handled here. A copy with the flag cleared is
            // resubmitted locally, so the copy is processed on its next pass instead of being
            // forwarded again.
            if (e.Get<bool>("transmit"))
            {
                CtiClientEvent e2 = (CtiClientEvent)e.Clone();
                e2.Set<bool>("transmit", false);
                CtiLocalEventService.SubmitLocalEvent(e2);
                return true;
            }

            switch (e.eventID)
            {
                case (byte)EventType.ProcessEvent_Revive://复活 
                    {
                        Vector3 pos = e.Get<Vector3>("pos");
                        Quaternion rot = e.Get<Quaternion>("rot");
                        m_master.cachedTrans.position = pos;
                        m_master.cachedTrans.rotation = rot;
                        Revive();
                        toReturn = true;
                        break;
                    }
                case (byte)EventType.ProcessEvent_Crouch://蹲下
                    Crouch();
                    toReturn = true;
                    break;
                case (byte)EventType.ProcessEvent_Grovel://趴下
                    Grovel();
                    toReturn = true;
                    break;
                case (byte)EventType.ProcessEvent_Stand://站起
                    Stand();
                    toReturn = true;
                    break;
                case (byte)EventType.ProcessEvent_Jump://跳跃
                    Jump();
                    toReturn = true;
                    break;
                case (byte)EventType.ProcessEvent_Suicide://自杀
                    Suicide();
                    toReturn = true;
                break;
                case (byte)EventType.ProcessEvent_LookAt://面朝方向更新
                    {
                        Vector3 forward = e.Get<Vector3>("forward");
                        LookAt(forward);
                        toReturn = true;
                    }
                    break;
                case (byte)EventType.ProcessEvent_Move://移动
                    {
                        Vector2 dir = e.Get<Vector2>("dir");
                        Move(dir);
                        toReturn = true;
                    }
                    break;
                case (byte)EventType.ProcessEvent_ReviveDirect://直接执行出生事件 
                    Revive();
                    toReturn = true;
                    break;
                // Without client trust only a direction is passed; with it the full shoot ray is
                // used. The entity handler's attack runs in both cases.
                case (byte)EventType.ProcessEvent_Shoot:
                    {
                        if (!CtiAsyncClient.c_client_trusted)
                        {
                            Vector3 shootDir = e.Get<Vector3>("shootDir");
                            Shoot(shootDir);
                        }
                        else
                        {
                            Shoot(e.Get<CtiShootRay>("shootRay"));
                        }
                    }
                    master.entityHandler.Attack();
                    toReturn = true;
                    break;
                case (byte)EventType.ProcessEvent_Aim:
                    {
                        bool flag = e.Get<bool>("flag");
                        Aim(flag);
                        toReturn = true;
                        break;
                    }
                case (byte)EventType.ProcessEvent_Walk:
                    {
                        Walk();
                    toReturn = true;
                        break;
                    }
                case (byte)EventType.ProcessEvent_Run:
                    {
                        Run();
                    toReturn = true;
                        break;
                    }
                case (byte)EventType.ProcessEvent_Sprint:
                    {
                        Sprint();
                    toReturn = true;
                        break;
                    }
                case (byte)EventType.ProcessEvent_AimScope:
                    {
                        bool flag = e.Get<bool>("flag");
                        AimScope(flag);
                        toReturn = true;
                        break;
                    }
                case (byte)EventType.ProcessEvent_PhyScope:
                    {
                        bool flag = e.Get<bool>("flag");
                        PhyScope(flag);
                        toReturn = true;
                        break;
                    }
                case (byte)EventType.ProcessEvent_Parachuting:
                    {
                        // The swoop request is ignored unless the player is currently parachuting.
                        if (player.playerState == EPlayerState.E_PLAYER_ST_PARACHUTING)
                        {
                            bool flag = e.Get<bool>("flag");
                            m_is_swoop = flag;
                        }
                    }
                    break;
                default:
                    break;
            }
            return toReturn;
        }

        /// <summary>
        /// Skipped while parachuting or falling so airborne velocity is not overwritten. Otherwise
        /// it derives the posture from the crouch and grovel flags, except while dying or swimming.
        /// </summary>
        protected override void ApplyMotion()
        {
            if (player.playerState != EPlayerState.E_PLAYER_ST_PARACHUTING &&
                player.playerState != EPlayerState.E_PLAYER_ST_FALLING)
            {
                base.ApplyMotion();
                if (player.playerState != EPlayerState.E_PLAYER_ST_DYING &&
                player.playerState != EPlayerState.E_PLAYER_ST_SWIM)
                {
                    if (IsCrouch)
                    player.playerState = EPlayerState.E_PLAYER_ST_CROUCH;
                    else if (IsGrovel)
                    player.playerState = EPlayerState.E_PLAYER_ST_GROVEL;
                    else
                    player.playerState = EPlayerState.E_PLAYER_ST_STAND;
                }
                // Keeps the horizontal direction and rescales it to the movement speed. For
                // example, (3,0,4) normalizes to (0.6,0,0.8), and speed 2 gives x 1.2 and z 1.6;
                // zero velocity stays zero.
                Vector3 currentDir = new Vector3(
                m_currentVelocity.x, 0, m_currentVelocity.z).normalized;
                float mag = GetMovementVelocity();
                m_currentVelocity.x = currentDir.x * mag;
                m_currentVelocity.z = currentDir.z * mag;
            }
        }

        /// <summary>
        /// Smoothed vertical speed actually applied during parachuting; it trails
        /// m_parachute_fallVel.
        /// </summary>
        protected float _Parachute2Y = 0;

        protected void UpdateParachute2(float deltaTime)
        {
            bool isHighZone = CalcMinMaxParachuteVel();
            if (m_is_high_zone_last_frame != isHighZone)
            {
                m_is_high_zone_last_frame = isHighZone;
            }
            // Turns the view direction about world up by the yaw rate times deltaTime, then aligns
            // the body to it.
            Quaternion rotation = Quaternion.AngleAxis((m_rotate_Vel) * deltaTime, Vector3.up);
            m_viewDir = rotation * m_viewDir;
            Parachute2LookAt(m_viewDir);
            float modifierSign = 0.0f;
            // Fall speed is negative. With fallMinVel 10, a value above -9 forces sign -1, and one
            // below -(fallMaxVel+1) forces +1. Otherwise input sets the sign opposite to its y,
            // and with no input, speeds past -10 get +1.
            if (!m_is_swoop && m_parachute_fallVel > -(fallMinVel - 1.0f))
            {
                modifierSign = -1;
            }
            else if (m_parachute_fallVel < -(fallMaxVel + 1.0f))
            {
                modifierSign = 1;
            }
            else if (Mathf.Abs(m_lastInput.y) > 0.0f)
            {
                modifierSign = -Mathf.Sign(m_lastInput.y);
            }
            else if (m_parachute_fallVel < -fallMinVel)
            {
                modifierSign = 1;
            }
            else
            {
                modifierSign = 0.0f;
            }
            if (!m_is_swoop)
            {
                m_parachute_fallVel += m_parachute_fallVel_modifier * deltaTime * modifierSign;
            }
            else
            {
                float direct = 0.0f;
                // During a swoop, the swoop add is applied with sign -1 until fall speed passes
                // -0.7 times fallMaxVel (with max 50, until -35), on top of the regular modifier.
                if (m_parachute_fallVel > -0.7f * fallMaxVel)
                {
                    direct = -1.0f;
                }
                m_parachute_fallVel += (CtiUtility.c_parachute_swoop_fall_vel_add * direct * deltaTime + m_parachute_fallVel_modifier * modifierSign * deltaTime);
            }

            // Forward speed uses its own sign: it is pushed back inside the min and max limits
            // first, then follows input. With no input it drifts down toward the minimum; in a
            // swoop only the maximum is enforced.
            if (!m_is_swoop && m_parachute_forwardVel < forwardMinVel)
            {
                modifierSign = 1;
            }
            else if (!m_is_swoop && m_parachute_forwardVel > forwardMaxVel)
            {
                modifierSign = -1;
            }
            else if (!m_is_swoop)
            {
                if (Mathf.Abs(m_lastInput.y) > 0.0f)
                {
                    modifierSign = Mathf.Sign(m_lastInput.y);
                }
                else if (m_parachute_forwardVel > forwardMinVel)
                {
                    modifierSign = -1;
                }
                else
                {
                    modifierSign = 0.0f;
                }
            }
            else if (m_parachute_forwardVel > forwardMaxVel)
            {
                modifierSign = -1;
            }
            else
            {
                modifierSign = 0.0f;
            }
            m_parachute_forwardVel += (m_parachute_forwardVel_modifer * deltaTime * modifierSign);
            // Mathf.SmoothStep with t 0.9 gives an eased factor of 0.972, so each frame moves
            // 97.2% of the way toward the fall speed regardless of deltaTime.
            _Parachute2Y = Mathf.SmoothStep(_Parachute2Y, m_parachute_fallVel, 0.9f);
            Vector3 motionDir = m_viewDir * m_parachute_forwardVel;

            // Horizontal motion follows the view direction scaled by forward speed; vertical
            // motion is the smoothed fall speed.
            m_currentVelocity.z = motionDir.z;
            m_currentVelocity.y = _Parachute2Y;
            m_currentVelocity.x = motionDir.x;
            _Controller.Move(m_currentVelocity * deltaTime);
            // Dropping below the swim height ends the descent in water: the body is placed 0.05
            // under the surface, the state becomes SWIM, weapons are switched back, and the
            // landing event is broadcast.
            if (m_master.cachedTrans.position.y < CtiUtility.c_swim_height)
            {
                //重新选枪
                if (player.playerState == EPlayerState.E_PLAYER_ST_PARACHUTING)
                {
                    Singleton<CtiCommoncmd>.instance.ChangeWeapon(1);
                }
                m_currentVelocity = Vector3.zero;
                player.playerState = EPlayerState.E_PLAYER_ST_SWIM;
                Vector3 pos = entityPosition;
                pos.y = CtiUtility.c_swim_height - 0.05f;
                m_heightOfSwim = pos.y;
                _Controller.SetPosition(pos);
                PlayCloseParachuteSE();
                StopWindSE();
                Singleton<EventManager>.instance.BroadCast(EventID.EVT_PARACHUTE_LANDED);
            }
            else if (isGrounded)
            {
                //重新选枪
                if (player.playerState == EPlayerState.E_PLAYER_ST_PARACHUTING)
                {
                    Singleton<CtiCommoncmd>.instance.ChangeWeapon(1);
                }
                m_currentVelocity = Vector3.zero;
                player.playerState = EPlayerState.E_PLAYER_ST_STAND;
                PlayCloseParachuteSE();
                StopWindSE();
                if (player.WeaponModule != null)
                {
                    player.WeaponModule.Refresh();
                }
                Singleton<EventManager>.instance.BroadCast(EventID.EVT_PARACHUTE_LANDED);
            }
        }

        /// <summary>
        /// The yaw is applied only while parachuting, using the forward vector flattened to the
        /// horizontal plane; the view direction is stored in any state.
        /// </summary>
        public void Parachute2LookAt(Vector3 forward)
        {
            if (m_master==null)
                return;
            if (player.playerState == EPlayerState.E_PLAYER_ST_PARACHUTING)
            {
                Vector3 forv = forward;
                forv.y = 0.0f;
                Quaternion q = Quaternion.LookRotation(forv, Vector3.up);
                _Controller.SetYaw(q);
            }
            m_viewDir = forward;
        }

        /// <summary>
        /// View changes are ignored in IN2DS; elsewhere only the stored direction changes, and
        /// movement code reads it later.
        /// </summary>
        public override void LookAt(Vector3 forward)
        {
            if (m_master == null)
                return;
            if (player.playerState == EPlayerState.E_PLAYER_ST_IN2DS)
                return;
            m_viewDir = forward;
        }

        /// <summary>
        /// Routes input by state: ground movement to the base, swimming to SwimMove, parachuting to
        /// ParachuteMove2.
        /// </summary>
        public override void Move(Vector2 dir)
        {
            if (player.playerState != EPlayerState.E_PLAYER_ST_PARACHUTING &&
                player.playerState != EPlayerState.E_PLAYER_ST_SWIM)
                base.Move(dir);
            else if (player.playerState == EPlayerState.E_PLAYER_ST_SWIM)
                SwimMove(dir);
            else if(player.playerState == EPlayerState.E_PLAYER_ST_PARACHUTING)
                ParachuteMove2(dir);
        }

        /// <summary>
        /// Last normalized parachute input; UpdateParachute2 reads its y to choose speed-change
        /// signs.
        /// </summary>
        protected Vector2 m_lastInput = Vector2.zero;

        /// <summary>
        /// Vertical input picks the upshift or downshift change rates scaled by its size. With no
        /// input, the downshift rates apply until a speed sits exactly at its minimum, where the
        /// rate is 0.
        /// </summary>
        private void ParachuteMove2(Vector2 dir)
        {
            dir.Normalize();
            float power = Mathf.Abs(dir.y);
            if (dir.y > 0.001f)
            {
                m_parachute_forwardVel_modifer = (CtiUtility.c_parachute_forward_vel_add_upshift * power);
                m_parachute_fallVel_modifier = (CtiUtility.c_parachute_fall_vel_add_upshift * power);
            }
            else if (dir.y < -0.001f)
            {
                m_parachute_forwardVel_modifer = (CtiUtility.c_parachute_forward_vel_add_downshift * power);
                m_parachute_fallVel_modifier = (CtiUtility.c_parachute_fall_vel_add_downshift * power);
            }
            else
            {
                if (m_parachute_forwardVel != forwardMinVel)
                {
                    m_parachute_forwardVel_modifer = (CtiCryptValue)CtiUtility.c_parachute_forward_vel_add_downshift;
                }
                else
                {
                    m_parachute_forwardVel_modifer = 0.0f;
                }
                if (m_parachute_fallVel != -fallMinVel)
                {
                    m_parachute_fallVel_modifier = (CtiCryptValue)CtiUtility.c_parachute_fall_vel_add_downshift;
                }
                else
                {
                    m_parachute_fallVel_modifier = 0.0f;
                }
            }
            // A swoop always uses the swoop forward rate, whatever the input.
            if (m_is_swoop)
            {
                m_parachute_forwardVel_modifer = (CtiCryptValue)CtiUtility.c_parachute_swoop_forward_vel_add;
            }
            // Horizontal input sets the yaw rate; for example, full right input turns at
            // c_parachute_angular_vel degrees per second.
            m_rotate_Vel = dir.x * CtiUtility.c_parachute_angular_vel;

            Vector2 rotation = Vector2.zero;
            rotation.y = (Mathf.Abs(dir.x) > 0.001f) ? CtiUtility.c_parachute_rotate_lean_angle * dir.x : 0.0f;
            if (!m_is_swoop)
            {
                rotation.x = (Mathf.Abs(dir.y) > 0.001f) ? CtiUtility.c_parachute_forward_lean_angle * dir.y : 0.0f;
            }
            else
            {
                rotation.x = CtiUtility.c_parachute_forward_lean_angle;
            }

            if (m_lastInput != dir || m_is_swoop)
            {
                m_lastInput = dir;
            }
        }

        /// <summary>
        /// Pure forward or backward input uses the forward swim speed; any sideways part switches
        /// both axes to the horizontal speed. For example, input (0.6, 0.8) moves forward at 0.8
        /// and sideways at 0.6 of that speed.
        /// </summary>
        protected void SwimMove(Vector3 dir)
        {
            if (m_master == null)
                return;
            if (player.playerState == EPlayerState.E_PLAYER_ST_IN2DS)
                return;
            Vector3 motion = Vector3.zero;
            dir.Normalize();
            float vel = 0;
            if (dir.y > 0.001f && Mathf.Abs(dir.x) < 0.001f)
            {
                vel = CtiUtility.c_swim_forward_vel;
            }
            else if (dir.y < -0.001f && Mathf.Abs(dir.x) < 0.001f)
            {
                vel = CtiUtility.c_swim_forward_vel;
            }
            else if (Mathf.Abs(dir.x) > 0.001f)
            {
                vel = CtiUtility.c_swim_horizontal_vel;
            }
            m_forwardVelocity = vel * dir.y;
            m_rightVelocity = vel * dir.x;
            Vector3 forward = viewDir;
            forward.y = 0;
            forward.Normalize();
            // Cross(up, forward) yields the right vector in Unity's left-handed axes;
            // (0,1,0)×(0,0,1) is (1,0,0).
            Vector3 right = Vector3.Cross(m_master.cachedTrans.up, forward);

            motion = m_forwardVelocity * forward +
                m_rightVelocity * right;
            m_currentVelocity = motion;
            m_currentVelocity.y = 0;
        }

        /// <summary>
        /// Packs rotation and velocity into 32-bit values and position into a 64-bit value for the
        /// snapshot.
        /// </summary>
        public override void SaveSnapshot(CtiSnapShotData args)
        {
            args.rotation = c_quat.QuaternionToI32(entityRotation);
            args.position = c_pos.VectorToI64(entityPosition, 0);
            args.LinearVel = c_vel.VectorToI32(currentVelocity);
        }

        public override void LoadSnapshot(CtiSnapShotData args)
        {
            SetEntityRotation(c_quat.FromI32ToQuaternion((int)args.rotation));//不正确的生存点
            Vector3 current_position = c_pos.FromI64ToVector((long)args.position);
            // A decoded zero position is treated as carrying no position, so the body is not
            // moved.
            if (current_position != Vector3.zero)
            {
                _Controller.SetPosition(current_position);
                master.entityHandler.Position = m_master.cachedTrans.position;
            }
            // Recomputes motion and posture, then copies motion state, position and rotation to
            // the entity handler.
            ApplyMotion();
            m_master.entityHandler.MotionState = m_motionState;
            m_master.entityHandler.Position = m_master.cachedTrans.position;
            m_master.entityHandler.Rotation = m_master.cachedTrans.rotation;
        }

        protected void PlayCloseParachuteSE()
        {
            // Fills volume ratio and distance for the sound entry and plays the clip as a UI sound
            // at that ratio.
            float ratio = 1.0f; float maxDis = 10.0f;
            Singleton<BattleSoundClipPreload>.instance.GetSoundInfo(7, ref ratio, ref maxDis);
            AudioClip clip = Singleton<BattleSoundClipPreload>.instance.GetAudioClip(7);
            MonoSingleton<SoundManager>.instance.PlayUISound(clip, ratio);
        }

        protected void PlayWindSE()
        {
            float ratio = 1.0f; float maxDis = 10.0f;
            Singleton<BattleSoundClipPreload>.instance.GetSoundInfo(8, ref ratio, ref maxDis);
            AudioClip clip = Singleton<BattleSoundClipPreload>.instance.GetAudioClip(BattleSoundClipPreload.E_AUDIO_CLIP_ID.E_WIND);
            // Keeps the returned sound id so StopWindSE can find this clip later.
            miWindSE_ID = MonoSingleton<SoundManager>.instance.PlayUISound(clip,ratio,true);
        }

        protected int miWindSE_ID = 0;

        public void StopWindSE()
        {
            // Looks the sound up by the stored id and stops it only if it still exists.
            AudioComponent audio = MonoSingleton<SoundManager>.instance.GetUISoundAudio(miWindSE_ID);
            if (audio!=null)
                audio.Stop();
        }

        /// <summary>
        /// Has no effect in IN2DS; otherwise it runs the base suicide and switches the battle
        /// camera to its dead state, except in Titan mode.
        /// </summary>
        public override void Suicide()
        {
            if (player.playerState != EPlayerState.E_PLAYER_ST_IN2DS)
            {
                base.Suicide();
                if (!CtiUtility.IsTitanMode())
                    Singleton<CameraSystem>.instance.battleCamera.ChangeState(ECameraStateType.Dead);
            }
        }
    
    }
    
}
