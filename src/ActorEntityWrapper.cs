/*
 * Wraps a networked character whose movement comes from an ootii ActorController and
 * MotionController, whose animation comes from an Animator and whose upper body aims with a
 * FinalIK AimIK solver. Start or InitialSync picks the local path, where the controllers run on
 * player input, or the remote path, where they are disabled and the transform drives the actor. On
 * the local copy, the motion controller's post-late-update event sets move speeds, captures
 * animator parameters into mLocalState and runs IK. SaveMiscData then packs the view rotation and
 * that state into two ints. On a remote copy, loadMiscData unpacks them, LateUpdate replays the
 * state onto the Animator, and the aim rotation eases toward the received one.
 */
using System.Collections.Generic;
using UnityEngine;
using RootMotion.FinalIK;
using com.ootii.Actors.AnimationControllers;
using com.ootii.Actors;
using com.ootii.Cameras;
using com.ootii.Networking;
using Chiji.Network;
using Chiji.Util;

public class ActorEntityWrapper : CtiEntityWrapper
{
    protected Animator mAnimator;
    private ActorController _actorController;
    private MotionController _motionController;
    protected Transform _aimTransform;
    protected AimIK _aim;
    [Tooltip("The time it takes to switch targets.")]
    public float targetSwitchSmoothTime = 0.3f;
    [Tooltip("The time it takes to blend in/out of AimIK weight.")]
    public float weightSmoothTime = 0.3f;

    [Tooltip("The position of the pivot that the aim target is rotated around relative to the root of the character.")]
    public Vector3 pivotOffsetFromRoot = Vector3.up;
    [Tooltip("Minimum distance of aiming from the first bone. Keeps the solver from failing if the target is too close.")]
    public float minDistance = 1f;
    [Tooltip("Character root will be rotate around the Y axis to keep root forward within this angle from the aiming direction.")]
    [Header("RootRotation")]
    [Range(0f, 180f)] public float maxRootAngle = 45f;

    /// <summary>
    /// Shared SmoothDamp velocity for IKPositionWeight; both SelectIK's blend and RootRotation's
    /// fade-out write through it.
    /// </summary>
    protected float weightV;
    /// <summary>
    /// Blend factor from the previous hit point to the current one, reset to 0 whenever the hit
    /// jumps by more than 0.1 units.
    /// </summary>
    private float switchWeight;
    private float switchWeightV;
    private Vector3 _hitPoint;
    private List<int> _hitEntities = new List<int>();

    /// <summary>
    /// _RayDir is the view rotation the aim ray uses; _toRayDir is the last rotation received in a
    /// snapshot, which remote copies ease toward.
    /// </summary>
    private Quaternion _toRayDir;
    private Quaternion _RayDir;

    /// <summary>
    /// Packs _RayDir into one int for snapshots and unpacks received ones.
    /// </summary>
    private compressed_quaternion comp_quat = new compressed_quaternion();

    public bool _SyncMotionPhase = true;

    public bool _SyncAnimatorParams = true;

    public bool _SyncActorParams = true;

    /// <summary>
    /// Animator and actor parameters exchanged in snapshots: filled from the Animator on the local
    /// copy, filled from snapshots and applied to the Animator on remote copies.
    /// </summary>
    protected ActorNetworkState mLocalState = new ActorNetworkState();

    public override Vector3 localVelocity
    {
        get
        {
            // Zero when the GameObject has no ActorController.
            return _actorController != null ? _actorController.Velocity : Vector3.zero;
        }
    }

    public override float maxSpeed
    {
        get
        {
            // OnControllerPostLateUpdate reads this only after checking that master is not null.
            return this.master.entityData.baseRunVelocity;
        }
    }

    public ActorController ActorCtr
    {
        get
        {
            return _actorController;
        }
    }

    public MotionController MotionCtr
    {
        get
        {
            return _motionController;
        }
    }

    public Animator ActorAnimator
    {
        get
        {
            return mAnimator;
        }
    }

    /// <summary>
    /// Reads come from the transform, but writes go through ActorController.SetPosition rather than
    /// the transform.
    /// </summary>
    public override Vector3 footPosition
    {
        get
        {
            return _Transform.position;
        }
        set
        {
            _actorController.SetPosition(value);
        }
    }

    public bool SyncMotionPhase
    {
        get
        {
            return _SyncMotionPhase;
        }
        set
        {
            _SyncMotionPhase = value;
        }
    }

    public bool SyncAnimatorParams
    {
        get
        {
            return _SyncAnimatorParams;
        }
        set
        {
            _SyncAnimatorParams = value;
        }
    }

    public bool SyncActorParams
    {
        get
        {
            return _SyncActorParams;
        }
        set
        {
            _SyncActorParams = value;
        }
    }

    /// <summary>
    /// Actor origin used as the rotation pivot in RootRotation.
    /// </summary>
    private Vector3 pivot
    {
        get
        {
            return this.Transform.position;
        }
    }

    /// <summary>
    /// Caches components before base.Awake runs. The AimIK component is disabled and its target
    /// cleared, so it does not solve on its own; RootRotation sets IKPosition and calls
    /// solver.Update itself. The solver's current transform is kept as the aim bone for shooting
    /// states.
    /// </summary>
    protected override void Awake()
    {
        _actorController = gameObject.GetComponent<ActorController>();
        _motionController = gameObject.GetComponent<MotionController>();
        mAnimator = gameObject.GetComponent<Animator>();
        _aim = gameObject.GetComponent<AimIK>();

        if (_aim != null)
        {
            _aimTransform = _aim.solver.transform;
            _aim.solver.target = null;
            _aim.enabled = false;
        }

        base.Awake();
    }

    /// <summary>
    /// Removing the handler before adding it keeps it registered once, even if the component is
    /// enabled again.
    /// </summary>
    protected void OnEnable()
    {
        if (_motionController != null)
        {
            if (_motionController.OnControllerPostLateUpdate != null)
            {
                _motionController.OnControllerPostLateUpdate
                    -= OnControllerPostLateUpdate;
            }

            _motionController.OnControllerPostLateUpdate
                += OnControllerPostLateUpdate;
        }
    }

    protected void OnDisable()
    {
        if (_motionController != null)
        {
            if (_motionController.OnControllerPostLateUpdate != null)
            {
                _motionController.OnControllerPostLateUpdate
                    -= OnControllerPostLateUpdate;
            }
        }
    }

    /// <summary>
    /// Runs after the motion controller's late update. Walk speed is half the run speed; for
    /// example, a baseRunVelocity of 6 gives run 6 and walk 3. Animator state is captured first,
    /// then IK runs.
    /// </summary>
    public void OnControllerPostLateUpdate(MotionController rController, float rDeltaTime, int rUpdateIndex)
    {
        WalkStrafe lMoveMotion = rController.GetMotion<WalkStrafe>(0, false);

        if (lMoveMotion != null && this.master != null)
        {
            lMoveMotion.RunSpeed = this.maxSpeed;
            lMoveMotion.WalkSpeed =
                lMoveMotion.RunSpeed * 0.5f;
        }

        SetAnimatorState();
        IKUpdate();
    }

    /// <summary>
    /// Chooses which bone the aim solver rotates and how strongly, from the Animator's layer 1
    /// state. Called only from IKUpdate, which returns first when _aim is null.
    /// </summary>
    void SelectIK()
    {
        if (mAnimator != null)
        {
            AnimatorStateInfo stateInfo = mAnimator.GetCurrentAnimatorStateInfo(1);
            AnimatorTransitionInfo transInfo = mAnimator.GetAnimatorTransitionInfo(1);
            int state = stateInfo.fullPathHash;
            float normalizedTime = stateInfo.normalizedTime;
            int ttype = transInfo.fullPathHash;
            float ttime = transInfo.normalizedTime;
            float totalWeight = 1f;
            // A value of -1 means the static state hashes are not loaded yet, so they are read
            // from layer 1 of the Animator.
            if (BasicAimShooterAttack.s_STATE_RifleShoot == -1)
            {
                BasicAimShooterAttack.s_LoadAnimatorData(_motionController.Animator, 1);
            }
            // The default target is the last bone of the solver chain, or the actor transform if
            // the chain is empty. In rifle or rocket shoot states, or in rifle aim idle outside
            // its exit transition, the aim transform cached in Awake is used instead.
            Transform target = (_aim.solver.bones.Length > 0)
                ? _aim.solver.bones[_aim.solver.bones.Length - 1].transform
                : this.Transform;
            if (state == BasicAimShooterAttack.s_STATE_RifleShoot
                || state == BasicAimShooterAttack.s_STATE_RocketShoot
                || (state == BasicAimShooterAttack.s_STATE_RifleAimIdlePose
                && ttype != BasicAimShooterAttack.s_TRANS_RifleAimIdlePose_RifleIdlePoseExit))
            {
                target = _aimTransform;
            }

            if (_aim.solver.transform != target)
            {
                totalWeight = 0f;
            }

            // Weight follows whichever of the state and its transition is further along; for
            // example, state 0.4 and transition 0.7 give 0.7. Looping states past 1 clamp to 1.
            totalWeight = Mathf.Clamp01(Mathf.Max(normalizedTime, ttime));

            _aim.solver.IKPositionWeight = Mathf.SmoothDamp(_aim.solver.IKPositionWeight, totalWeight, ref weightV, weightSmoothTime);
            // SmoothDamp only approaches its goal, so weights within 0.001 of either end are
            // snapped to exactly 1 or 0.
            if (_aim.solver.IKPositionWeight >= 0.999f)
            {
                _aim.solver.IKPositionWeight = 1f;
            }

            if (_aim.solver.IKPositionWeight <= 0.001f)
            {
                _aim.solver.IKPositionWeight = 0f;
            }

            _aim.solver.transform = target;
        }
    }

    /// <summary>
    /// Skips all aiming when there is no AimIK, or when the motion controller is present but turned
    /// off, as during a summon.
    /// </summary>
    void IKUpdate()
    {
        if (_aim == null)
        {
            return;
        }

        if (_motionController != null && _motionController.IsEnabled == false)
        {
            return;
        }

        SelectIK();
        RootRotation();
    }

    /// <summary>
    /// Remote copies only: applies the replicated parameters to the Animator, then aims. Local
    /// copies do this work in OnControllerPostLateUpdate instead.
    /// </summary>
    void LateUpdate()
    {
        if (isLocal)
        {
            return;
        }

        if (mAnimator != null)
        {
            mLocalState.SetAnimatorParam(this
                , this._SyncMotionPhase
                , _SyncActorParams
                , _SyncAnimatorParams);
        }
        IKUpdate();
    }

    /// <summary>
    /// Aims the IK at whatever the view ray hits and, on the local copy, yaws the body to keep up
    /// with it.
    /// </summary>
    private void RootRotation()
    {
        if (isLocal == false)
        {
            // The tick interval is treated as milliseconds. With a 50 ms interval and a 60 fps
            // frame, t is about 0.33, so the rotation covers a third of the remaining gap each
            // frame; Lerp clamps t, so longer frames land exactly on the target.
            float lFrameRate = Chiji.Network.CtiAsyncClient.c_client_tick_interval * 0.001f;
            _RayDir = Quaternion.Lerp(_RayDir, _toRayDir, Time.deltaTime / lFrameRate);
        }
        Ray ray = CameraUtility.GetRay(this.cameraAttachRoot, _RayDir, ECameraStateType.Titan, ECameraCalcType.Rough);
        float distance = CameraUtility.GetCameraRaycastDistance(this.master);
        // Without a hit, the target sits on the ray at the raycast distance, never closer than
        // minDistance.
        _aim.solver.IKPosition = ray.GetPoint(Mathf.Max(minDistance, distance));
        RaycastHit hit;
        if (CameraUtility.GetHit(ray, distance, ECameraCalcType.Rough,  out hit))
        {
            // A hit closer than minDistance to the aim bone fades the IK weight out instead of
            // aiming at it.
            if (Vector3.Distance(_aim.solver.transform.position, hit.point) > minDistance)
            {
                // A jump of more than 0.1 units restarts the blend from the previous point toward
                // the new one.
                if (Vector3.Distance(_hitPoint, hit.point) > 0.1f)
                {
                    switchWeight = 0f;
                }

                switchWeight = Mathf.SmoothDamp(switchWeight, 1f, ref switchWeightV, targetSwitchSmoothTime);
                if (switchWeight >= 0.999f)
                {
                    switchWeight = 1f;
                }
                _aim.solver.IKPosition = Vector3.Lerp(_hitPoint, hit.point, switchWeight);
                _hitPoint = hit.point;
            }
            else
            {
                _aim.solver.IKPositionWeight = Mathf.SmoothDamp(_aim.solver.IKPositionWeight, 0f, ref weightV, weightSmoothTime);
            }
        }

        // The component is disabled in Awake, so the solver is advanced here explicitly.
        _aim.solver.Update();

        float maxAngle = maxRootAngle;
        // A maxRootAngle of 180 turns body rotation off.
        if (isLocal && maxAngle < 180f && _actorController.IsEnabled)
        {
            Vector3 aimDirection = _aim.solver.IKPosition;
            Vector3 localAim = Quaternion.Inverse(_actorController.Transform.rotation) * (aimDirection - pivot);
            // Yaw of the target around the actor, measured from its forward direction in its own
            // frame. With maxRootAngle 45, an angle of 60 rotates the actor 15 degrees, -50
            // rotates it -5 degrees, and anything within ±45 leaves it unchanged.
            float aimAngle = Mathf.Atan2(localAim.x, localAim.z) * Mathf.Rad2Deg;
            float ammount = 0f;
            if (aimAngle > maxAngle) ammount = aimAngle - maxAngle;
            if (aimAngle < -maxAngle) ammount = aimAngle + maxAngle;

            _actorController.Rotate(Quaternion.AngleAxis(ammount, _actorController.Transform.up));
        }
    }

    /// <summary>
    /// Seeding both rotations from the transform keeps remote copies from easing in from the
    /// Quaternion struct's default value.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        if (this.isLocal)
        {
            LocalStart();
        }
        else
        {
            RemoteStart();
        }
        _RayDir = this.Transform.rotation;
        _toRayDir = _RayDir;
    }

    public override void HitOnEntities(CtiEntityWrapper ent)
    {
    }

    /// <summary>
    /// Records the view direction for the aim ray. Without a MotionController, only the yaw from
    /// eulerAngles is applied to the ActorController.
    /// </summary>
    public void SetView(Vector3 eulerAngles, Vector3 viewDir)
    {
        this._RayDir
            = Quaternion.LookRotation(viewDir);

        if (this.MotionCtr == null)
        {
            float lYaw = eulerAngles.y;
            Quaternion yaw = Quaternion.Euler(0f, lYaw, 0f);

            this.ActorCtr.SetYaw(yaw);
        }
    }

    /// <summary>
    /// Falls back to the motion controller's Animator when Awake found none on this GameObject.
    /// </summary>
    public override void FrameTick(float deltaTime)
    {
        if (_motionController != null
            && this.mAnimator == null)
        {
            mAnimator = _motionController.Animator;
            
        }
    }

    /// <summary>
    /// Picks the same local or remote setup as Start, based on the given sync state.
    /// </summary>
    public override void InitialSync(Chiji.Game.Entity.SyncEntityState inital)
    {
        if (inital == Chiji.Game.Entity.SyncEntityState.e_Local_Entity)
        {
            LocalStart();
        }
        else
        {
            RemoteStart();
        }
    }

    /// <summary>
    /// Local only: timestamps mLocalState and captures the Animator parameters chosen by the sync
    /// flags, ready for the next SaveMiscData.
    /// </summary>
    void SetAnimatorState()
    {
        if (!isLocal) return;
        mLocalState.Time = Time.time;
        mLocalState.GetAnimatorParam(mAnimator
            , _SyncMotionPhase
            , _SyncActorParams
            , _SyncAnimatorParams);
    }

    /// <summary>
    /// param0 carries the compressed view rotation and param1 the packed animator and actor state;
    /// loadMiscData reads them in that order.
    /// </summary>
    public override void SaveMiscData(ref CtiSnapShotData args)
    {
        args.param0 = (CtiCryptValue)comp_quat.QuaternionToI32(this._RayDir);
        int reg = mLocalState.ToInt32();
        args.param1 = (CtiCryptValue)reg;
    }

    public override void loadMiscData(int param0, int param1)
    {
        // While the motion controller is disabled, as between StartSummon and EndSummon, incoming
        // data is dropped and the layer 0 and 1 motion parameters are held at 0.
        if (this._motionController != null
            && this._motionController.IsEnabled == false)
        {
            if (_SyncMotionPhase
                && this.mAnimator != null)
            {
                mAnimator.SetInteger("L0MotionPhase", 0);
                mAnimator.SetInteger("L0MotionForm", 0);
                mAnimator.SetInteger("L0MotionParameter", 0);
                mAnimator.SetInteger("L1MotionPhase", 0);
                mAnimator.SetInteger("L1MotionParameter", 0);
            }
            return;
        }

        // Only the target rotation is set here; RootRotation eases _RayDir toward it.
        _toRayDir = comp_quat.FromI32ToQuaternion(param0);
        mLocalState.FromInt32(param1, this);
        mLocalState.Time = Time.time;
    }

    /// <summary>
    /// On the local copy, the controllers drive the transform and read player input, and the camera
    /// rig follows this character.
    /// </summary>
    protected void LocalStart()
    {
        if (this._actorController != null)
        {
            this._actorController.enabled = true;
            this._actorController.UseTransformPosition = false;
            this._actorController.UseTransformRotation = false;
        }
        
        if (this._motionController != null)
        {
            this._motionController.enabled = true;
            this._motionController.InputSource = InputHandler.instance.EntityInput;
            if (_motionController.CameraRig != null)
            {
                this._motionController.CameraRig.Anchor
                    = _motionController._Transform;
            }
        }
    }

    /// <summary>
    /// Controllers are disabled and set to take position and rotation from the transform, so the
    /// transform drives the actor instead of them.
    /// </summary>
    protected void RemoteStart()
    {
        if (this._actorController != null)
        {
            this._actorController.enabled = false;
            this._actorController.UseTransformPosition = true;
            this._actorController.UseTransformRotation = true;
        }

        if (this._motionController != null)
        {
            this._motionController.enabled = false;
        }
    }

    public override bool Burning(object AnyEffectRef)
    {
        return base.Burning(AnyEffectRef);
    }

    public override void Reset()
    {
    }

    public override bool Destroy(object AnyEffectRef, bool bPlayEfx = true)
    {
        return base.Destroy(AnyEffectRef, bPlayEfx);
    }

    /// <summary>
    /// Halts both controllers and fires the Summon trigger; AlwaysAnimate keeps the animation
    /// running even when the renderer is not visible. EndSummon re-enables both controllers and
    /// sets culling to CullCompletely.
    /// </summary>
    public void StartSummon()
    {
        if (this._actorController != null)
        {
            this._actorController.IsEnabled = false;
        }
        if (this._motionController != null)
        {
            this._motionController.IsEnabled = false;
        }
        if (this.mAnimator != null)
        {
            mAnimator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
            this.mAnimator.SetTrigger("Summon");
        }
    }

    public void EndSummon()
    {
        if (this._actorController != null)
        {
            this._actorController.IsEnabled = true;
        }
        if (this._motionController != null)
        {
            this._motionController.IsEnabled = true;
        }
        if (this.mAnimator != null)
        {
            mAnimator.cullingMode = AnimatorCullingMode.CullCompletely;
        }
    }

    public void SetReloadSpeed(float speed)
    {
        if (this.mAnimator != null)
        {
            // The parameter is the inverse of speed, so a speed of 2 gives 0.5.
            this.mAnimator.SetFloat("ReloadSpeed", 1f / (speed + float.Epsilon));
        }
    }

    public override void PlayHitEffect(Vector3 offset, float distance)
    {
    }

    protected override void Precache()
    {  
    }
}
