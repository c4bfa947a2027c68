/*
 * Builds a player entity's character model and keeps its animator, attachments and effects in step
 * with the entity's networked state. Init must run first: it allocates the motion-state flags and
 * subscribes their change handlers. It then calls InitActor, which instantiates the model from the
 * fight scene's data for this entity, sets layers on the model's nodes by walking the hierarchy,
 * and finds the attachment roots, the parachute and the swim effect; the animator handler is
 * initialised only after that. Afterwards the MotionState, CurrentVelocity and ClientAction
 * setters turn incoming values into animator parameters and events. Update polls the player each
 * frame to set pitch, posture, yaw, the camera offset and the grounded flag, and it broadcasts any
 * change in player state.
 */
using io.dranonix.chiji_protocol;
using SA.Common;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Chiji.Game.Data;
using System;
using Chiji.Game.Weapon;
using Chiji.Game.Player;
using Chiji.Gameplay.Utilities;
using Chiji.UI;
using Chiji.Sound;
using Chiji.Game.Battle;
using Chiji.Game.UI;
using Chiji;
using Chiji.Util;
using Chiji.cache.proxy_model;
using EVP;

namespace Chiji.Game.Entity {

    public class CtiEntityHandler : MonoBehaviour {

        /// <summary>
        /// Values are indices into the model's GameObjectInventory, read in InitActor; after Hip =
        /// 0 they count up, so LeftHand is 1 and RightWaist is 9.
        /// </summary>
        private enum EBodyPart
        {
            Hip = 0, // 腰
            LeftHand = 1,
            RightHand,
            LeftBack,
            RightBack,
            Backpack, // 背包
            HeadMid,//头
            ParachuteRoot, // 伞
            LeftWaist,
            RightWaist,
        }

        /// <summary>
        /// Multiplier applied to trigger capsule and sphere radii in titan mode, so a radius of 0.5
        /// becomes 0.6.
        /// </summary>
        private const float ColliderRate = 1.2f;
        private CtiAnimatorHandler animatorHandler;

        public GameObject leftHandRoot;
        public GameObject rightHandRoot;
        public GameObject leftBackRoot;
        public GameObject rightBackRoot;
        public GameObject leftWaistRoot;
        public GameObject rightWaistRoot;
        public GameObject hipRoot;
        public GameObject headMidRoot;

        public float deltaHeightStand;
        public float deltaHeightCrouch;
        public float deltaHeightGrovel;

        /// <summary>
        /// Returns null when Master is not a CtiAbstractPlayer; Update reads it every frame.
        /// </summary>
        public GameObject cameraAttachRoot
        {
            get {
                if (player != null) {
                    return player.playerController.cameraAttachRoot;
                } else {
                    return null;
                }
            }
        }

        private GameObject actorModel;

        #region
        /// <summary>
        /// One flag per bit of MotionState, so bits 10 and above are ignored. Init ties index 0 to
        /// aim, 1 to aim scope and 2 to phy scope; IsSprinting reads index 5. The elements stay
        /// null until Init runs.
        /// </summary>
        private ListenedValue<bool>[] motionStates = new ListenedValue<bool>[10];
        /// <summary>
        /// Written only through PlayerState; its change handler broadcasts the new value. It is
        /// separate from m_playerState, which CheckGameState polls from player.playerState.
        /// </summary>
        ListenedValue<int> playerState = new ListenedValue<int>();

        public ListenedValue<bool> IsGround = new ListenedValue<bool>();

        /// <summary>
        /// Yaw from the previous frame, used by Update to turn the heading change into the
        /// animator's yaw value.
        /// </summary>
        private float preYaw;
        /// <summary>
        /// While true, Update skips yaw updates until protectYawTime, which starts at 0.2 seconds,
        /// counts below zero; CheckGameState sets this when parachuting begins.
        /// </summary>
        private bool protectYaw = false;
        private float protectYawTime = 0.2f;

        public CharacterFootsteps footstep;

        private GameObject m_parachuteObj;

        private GameObject m_swimWaterEffectObj;

        private bool grovelShooting = false;

        public bool GrovelShooting
        {
            get { return grovelShooting; }
            set { grovelShooting = value; }
        }

        /// <summary>
        /// Aim wins when aiming and an open scope are both true; Default is returned only when
        /// neither is set.
        /// </summary>
        public ECameraStateType CameraStateType
        {
            get {
                if (!IsAiming && !IsOpenScope) {
                    return ECameraStateType.Default;
                } else if (IsAiming) {
                    return ECameraStateType.Aim;
                } else {
                    return ECameraStateType.Scope;
                }
            }
        }

        public bool IsAiming
        {
            get { return (player.entityActivity as CtiAbstractActivity).IsAimScope; }
        }

        public bool IsOpenScope
        {
            get { return (player.entityActivity as CtiAbstractActivity).IsPhyScope; }
        }

        /// <summary>
        /// Uses the same test as IsDying.
        /// </summary>
        public bool IsProstrate
        {
            get { return player.playerState == EPlayerState.E_PLAYER_ST_DYING; }
        }

        public bool IsSwiming
        {
            get { return player.playerState == EPlayerState.E_PLAYER_ST_SWIM; }
        }

        public bool IsParachuting
        {
            get {
                return player.playerState == EPlayerState.E_PLAYER_ST_PARACHUTING;
            }
        }

        /// <summary>
        /// Reads the game state (not spawned) rather than the movement state used by the other
        /// checks.
        /// </summary>
        public bool IsInPlane
        {
            get {
                return player.gameState == EPlayerGameState.E_PLAYER_GS_NOT_SPAWNED;
            }
        }

        public bool IsDead
        {
            get { return player.playerState == EPlayerState.E_PLAYER_ST_DEAD; }
        }

        public bool IsDying
        {
            get { return player.playerState == EPlayerState.E_PLAYER_ST_DYING; }
        }

        #endregion
        #region
        public IEntity Master { get; set; }

        protected CtiAbstractPlayer m_player;

        /// <summary>
        /// Casts Master once and caches the result; it stays null while Master is not a
        /// CtiAbstractPlayer.
        /// </summary>
        public CtiAbstractPlayer player
        {
            get {
                if (m_player == null && Master is CtiAbstractPlayer) {
                    m_player = Master as CtiAbstractPlayer;
                }
                return m_player;
            }
        }

        public CtiAnimatorHandler AnimatorHandler
        {
            get { return animatorHandler; }
        }

        private int motionState;

        private EPlayerState m_playerState;
        private EPlayerState m_previousPlayerState;

        public EPlayerState PlayerState
        {
            get
            {
                return (EPlayerState)playerState.Value;
            }
            set
            {
                playerState.Value = (int)value;
            }
        }

        public Vector3 Position
        {
            set
            {
            }
        }

        public Quaternion Rotation
        {
            set
            {
            }
        }

        /// <summary>
        /// Routes to SetClinetAction, which decides what the action triggers.
        /// </summary>
        public io.dranonix.chiji_protocol.ClientAction ClientAction
        {
            set { SetClinetAction(value); }
        }

        /// <summary>
        /// Index 0 is the flag that Init ties to the e_EntityMotionSt_Aim broadcast.
        /// </summary>
        public bool IsAim
        {
            get { return motionStates[0].Value; }
        }

        public bool IsCrouch
        {
            get { return motionStates[(int)EEntityMotionState.e_EntityMotionSt_Crouch].Value; }
        }

        public bool IsGrovel
        {
            get { return motionStates[(int)EEntityMotionState.e_EntityMotionSt_Grovel].Value; }
        }

        public bool IsStand
        {
            get { return !IsCrouch && !IsGrovel && !IsSwiming; }
        }

        public bool IsJumping
        {
            get { return (IsGround.Value && m_currentVelocity.y > 0f); }
        }

        public bool IsFalling
        {
            get { return (IsGround.Value && m_currentVelocity.y < 0f); }
        }

        /// <summary>
        /// Only horizontal movement counts; each axis must exceed 0.001 in world velocity.
        /// </summary>
        public bool IsMoving
        {
            get { return (Mathf.Abs(m_currentVelocity.x) > 0.001f) || (Mathf.Abs(m_currentVelocity.z) > 0.001f); }
        }

        public bool IsSprinting
        {
            get { return motionStates[5].Value; }
        }

        public GameObject ActorModel
        {
            get { return actorModel; }
        }

        /// <summary>
        /// Spreads a bit mask over the ten flags, with bit idx going to motionStates[idx]. For
        /// example, 33 (bits 0 and 5) sets aim and sprint and clears the other eight. Init must
        /// have run first.
        /// </summary>
        public int MotionState
        {
            get
            {
                return motionState;
            }
            set
            {
                motionState = value;
                for (int idx = 0; idx < motionStates.Length; ++idx)
                {
                    motionStates[idx].Value = (value & (1 << idx)) > 0;
                }
            }
        }

        protected Vector3 m_currentVelocity = Vector3.zero;

        /// <summary>
        /// Stores the world velocity, then works on its local-space copy to drive animator inputs.
        /// Speeds whose squared length is below 0.001 (about 0.032) snap to zero, so tiny jitter
        /// reads as standing still.
        /// </summary>
        public Vector3 CurrentVelocity
        {
            set
            {
                if (value.sqrMagnitude < 0.001f)
                {
                    value = Vector3.zero;
                }
                Vector3 vec = transform.InverseTransformDirection(value);
                m_currentVelocity = value;
                Vector3 nvec = vec.normalized;
                // While parachuting, forward input is local forward speed mapped from 3..30 to
                // 0..1; for example, z = 16.5 gives 0.5, and anything below 3 gives 0.
                if (player.playerState == EPlayerState.E_PLAYER_ST_PARACHUTING)
                {
                    AnimatorHandler.ForwardInputValue = Mathf.InverseLerp(3, 30, vec.z);
                }
                else
                {
                    // Scales the normalised local direction so the larger of |x| and |z| becomes
                    // 1. For example, local (3,0,4) normalises to (0.6,0,0.8), and dividing by 0.8
                    // gives horizontal 0.75 and forward 1. A zero vector gives max 0 and takes the
                    // else branch.
                    float max = Mathf.Max(Mathf.Abs(nvec.x), Mathf.Abs(nvec.z));
                    if (Mathf.Abs(max) > 0.001F)
                    {
                        AnimatorHandler.HorizontalInputValue = nvec.x / max;
                        AnimatorHandler.ForwardInputValue = nvec.z / max;
                    }
                    else
                    {
                        AnimatorHandler.HorizontalInputValue = 0f;
                        AnimatorHandler.ForwardInputValue = 0f;
                    }
                }
                // The raw local velocity components are always passed on, in every state.
                animatorHandler.VelocityXValue = vec.x;
                animatorHandler.VelocityYValue = vec.y;
                animatorHandler.VelocityZValue = vec.z;
            }
        }


        #endregion
        #region 跳伞数据
        public float parachuteCameraHeight = 2.2f;
        #endregion
        #region
        /// <summary>
        /// The order matters. The flags must exist before MotionState is set or handlers are
        /// attached, InitActor needs Master to be assigned, and animatorHandler.Init runs after the
        /// model exists.
        /// </summary>
        public virtual void Init()
        {
            animatorHandler = GetComponent<CtiAnimatorHandler>();
            for (int idx = 0; idx < motionStates.Length; ++idx)
            {
                ListenedValue<bool> flag = new ListenedValue<bool>();
                motionStates[idx] = flag;
            }

            motionStates[0].OnValueChanged += AimStateChanged;
            motionStates[1].OnValueChanged += AimScopeStateChanged;
            motionStates[2].OnValueChanged += PhyScopeStateChanged;

            playerState.OnValueChanged += OnPlayerStateChanged;

            InitActor();
            animatorHandler.Init(this);
        }


        /// <summary>
        /// Skipped when Master is null. CheckGameState also broadcasts the same event id when it
        /// polls player.playerState.
        /// </summary>
        void OnPlayerStateChanged(int pre, int cur) {
            if (Master != null) {
                EventManager.instance.BroadCast<int, int>(EventID.Actor_PlayerState_Changed, Master.entityUid, cur);
            }
        }

        void AimStateChanged(bool pre, bool cur)
        {
            BroadCastMotionStateChanged(EEntityMotionState.e_EntityMotionSt_Aim, cur);
        }

        void AimScopeStateChanged(bool pre, bool cur)
        {
            BroadCastMotionStateChanged(EEntityMotionState.e_EntityMotionSt_AimScope, cur);
        }

        void PhyScopeStateChanged(bool pre, bool cur)
        {
            BroadCastMotionStateChanged(EEntityMotionState.e_EntityMotionSt_PhyScope, cur);
        }

        /// <summary>
        /// Sends the player's uid, the motion state's index and its new flag value.
        /// </summary>
        void BroadCastMotionStateChanged(EEntityMotionState motionState, bool flag)
        {
            EventManager.instance.BroadCast<int, int, bool>(EventID.Actor_MotionState_Changed, player.entityUid, (int)motionState, flag);
        }

        /// <summary>
        /// Takes the prefab name, parachute and cosmetic ids from the fight scene's remotePlayers
        /// entry for Master's uid. With no entry, modelName stays empty.
        /// </summary>
        private void InitActor()
        {
            string modelName = string.Empty;

            //外形相关
            RemoteFightPlayerPM mateInfo;
            var scene = ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM();
            if (scene.remotePlayers.TryGetValue(Master.entityUid, out mateInfo))
            {
                // Resolves the model prefab through the agent's art data for the player's rid.
                modelName = StaticDataManager.instance.GetAgent(mateInfo.rid).Art.Value.GamePrefab;

                // 生成伞
                ParachuteFactory factory = new ParachuteFactory();
                m_parachuteObj = factory.CreateParachute(mateInfo.parachuteBaseRId, mateInfo.parachuteRId).gameObject;
                Debug.LogWarningFormat(string.Format("{0}, {1}", mateInfo.parachuteBaseRId, mateInfo.parachuteRId));
            }

            GameObject model_prefab = ResourceManager.instance.GetPrefab(modelName);
            // The model is parented under this handler with an identity local position and
            // rotation and unit scale, so it follows the entity's transform.
            actorModel = UnityEngine.Object.Instantiate<GameObject>(model_prefab);
            actorModel.transform.SetParent(this.transform);
            actorModel.transform.localPosition = Vector3.zero;
            actorModel.transform.localEulerAngles = Vector3.zero;
            actorModel.transform.localScale = Vector3.one;

            bool isHost = CtiPlayerManager.instance.HostPlayerID == Master.entityUid;

            // 遍历加入碰撞数组
            Transform parent = this.transform;
            // Breadth-first walk using a list as a queue, covering this transform and all
            // descendants, including the model just parented. The parachute is parented later, so
            // its nodes are not visited here.
            List<Transform> forCollider = new List<Transform>();
            forCollider.Add(parent);
            while (forCollider.Count > 0) {
                Transform node = forCollider[0];
                forCollider.RemoveAt(0);
                Collider coll = node.GetComponent<Collider>();
                // 碰撞器
                if (coll != null && coll.isTrigger) {
                    // 大逃杀模式角色碰撞盒变大
                    if (CtiUtility.IsTitanMode()) {
                        // Only capsule and sphere colliders are enlarged; other collider types
                        // keep their size.
                        if (coll is CapsuleCollider) {
                            (coll as CapsuleCollider).radius *= ColliderRate;
                        } else if (coll is SphereCollider) {
                            (coll as SphereCollider).radius *= ColliderRate;
                        }
                    }

                    // Every trigger collider is registered under this entity's uid before the
                    // host's copies are destroyed.
                    CtiPlayerManager.instance.RegisterCollide(coll, Master.entityUid);
                    //主要玩家的碰撞有特殊处理
                    if (isHost) {
                        UnityEngine.Object.Destroy(coll);
                        node.gameObject.layer = (int)Layers.MOUSE_OVER;
                    } else {
                        node.gameObject.layer = (int)Layers.RAYCAST_IGNORE;
                    }
                }
                else {
                    // 主要玩家要忽略掉
                    node.gameObject.layer = isHost ? (int)Layers.MOUSE_OVER : (int)Layers.SURFACE;
                }
                // add child
                for (int i = 0; i < node.childCount; i++) {
                    forCollider.Add(node.GetChild(i));
                }

            }


            // Adds an animation event notifier to the model and initialises it with this entity's
            // uid.
            CtiAnimEventNotifier notifier = actorModel.AddComponent<CtiAnimEventNotifier>();
            notifier.Init(Master.entityUid);

            GameObjectInventory gameObjectIve = actorModel.GetComponent<GameObjectInventory>();
            // Replaces the public root fields with the model's own attachment points, looked up by
            // EBodyPart index.
            hipRoot = gameObjectIve.Get((int)EBodyPart.Hip);
            leftHandRoot = gameObjectIve.Get((int)EBodyPart.LeftHand);
            rightHandRoot = gameObjectIve.Get((int)EBodyPart.RightHand);
            leftBackRoot = gameObjectIve.Get((int)EBodyPart.LeftBack);
            rightBackRoot = gameObjectIve.Get((int)EBodyPart.RightBack);
            headMidRoot = gameObjectIve.Get((int)EBodyPart.HeadMid);
            leftWaistRoot = gameObjectIve.Get((int)EBodyPart.LeftWaist);
            rightWaistRoot = gameObjectIve.Get((int)EBodyPart.RightWaist);
            if (m_parachuteObj != null) {
                GameObject parachuteRoot = gameObjectIve.Get((int)EBodyPart.ParachuteRoot);
                // The parachute attaches to the ParachuteRoot point when the model has one,
                // otherwise to this handler. It is turned 90 degrees in yaw and stays hidden until
                // CheckGameState sees parachuting begin.
                m_parachuteObj.transform.SetParent(parachuteRoot != null ? parachuteRoot.transform : this.transform);
                m_parachuteObj.transform.localPosition = Vector3.zero;
                m_parachuteObj.transform.localScale = Vector3.one;
                m_parachuteObj.transform.localRotation = Quaternion.Euler(0, 90, 0);

                // 设置跳伞layer
                if (CtiPlayerManager.instance.HostPlayerID == Master.entityUid) {
                    // Only the parachute's root object changes layer, and only for the host.
                    m_parachuteObj.layer = (int)Layers.MOUSE_OVER;
                }

                m_parachuteObj.SetActiveSafely(false);
            }

            // 游泳特效
            GameObject swimPrefab = ResourceManager.instance.GetPrefab("exporter/common/effect/swim");
            // The swim effect is left unparented at the world origin and hidden. Update moves it
            // one unit above the entity while swimming.
            if (swimPrefab != null) {
                m_swimWaterEffectObj = UnityEngine.Object.Instantiate<GameObject>(swimPrefab);
                m_swimWaterEffectObj.transform.position = Vector3.zero;
                m_swimWaterEffectObj.transform.rotation = Quaternion.identity;
                m_swimWaterEffectObj.transform.localScale = Vector3.one;
                m_swimWaterEffectObj.SetActiveSafely(false);
            }

            // Expects a CharacterFootsteps component on the model; it receives this player's uid
            // and reference.
            footstep = actorModel.GetComponent<CharacterFootsteps>();
            footstep.Uid = player.entityUid;
            footstep.SetPlayer(player);
            // The footstep character collider follows the same host layer rule as the walk above.
            if (footstep._CharacterCollider != null) {
                footstep._CharacterCollider.layer =  isHost ? (int)Layers.MOUSE_OVER : (int)Layers.SURFACE;
            }

            // The hat and backpack are created after the layer walk, so their layers are set here
            // recursively with the same host rule.
            CtiAvatarPlayer avatarlayer = actorModel.GetComponent<CtiAvatarPlayer>();
            if (avatarlayer != null) {
                GameObject hat = avatarlayer.Wear(CtiAvatarPlayer.E_TYPE.E_HAT, mateInfo.hatRId, TeamMateContainer.GetAgentGender(mateInfo.rid));
                GameObject backpack = avatarlayer.Wear(CtiAvatarPlayer.E_TYPE.E_BACKPACK, mateInfo.backpackRId, TeamMateContainer.GetAgentGender(mateInfo.rid));
                int cl = isHost ? (int)Layers.MOUSE_OVER : (int)Layers.SURFACE;
                if (hat != null) {
                    hat.SetLayerRecursively(cl);
                }
                if (backpack != null) {
                    backpack.SetLayerRecursively(cl);
                }
                
            }

            // Only the host's CtiPlayerInCamera child is marked as local.
            if (isHost) {
                CtiPlayerInCamera p = base.gameObject.GetComponentInChildren<CtiPlayerInCamera>();
                if (p != null) {
                    p.SetLocal();
                }
            }

        }
        #endregion

        /// <summary>
        /// Clears the yaw animation value and resyncs preYaw to the current heading, so the next
        /// Update measures yaw change from here instead of producing a jump.
        /// </summary>
        public void ResetYaw()
        {
            animatorHandler.SetYawValue(0);
            preYaw = transform.eulerAngles.y;
        }

        /// <summary>
        /// Runs a networked action on this character. It returns early unless the newbie guide is
        /// active or Master's uid is in the fight scene's aoi set.
        /// </summary>
        private void SetClinetAction(io.dranonix.chiji_protocol.ClientAction value)
        {
            bool isHost = Master.entityUid == CtiPlayerManager.instance.HostPlayerID;

            // 不是新手引导就判断是否在这个玩家的视野内
            if (!CtiUtility.IsNewbieGuid() && !ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().aoi.Contains(Master.entityUid)) {
                return;
            }

            // The current weapon is fetched once, before the switch; shoot and reload use it only
            // for non-host players.
            var weapon = Master.WeaponModule.GetCurrentWeapon();
            switch (value)
            {
                case io.dranonix.chiji_protocol.ClientAction.CLIENT_ACTION_SHOOT:
                    {
                        // Every shot broadcasts Actor_Attack and plays the attack animation.
                        // Non-host shooters with a weapon also flash the map cursor and fire the
                        // weapon's remote shot.
                        Attack();

                        //非自己发射：别人发射逻辑
                        if (!isHost && weapon != null)
                        {
                            EventManager.instance.BroadCast<int>(EventID.BattleMap_CursorSignal_Flash, Master.entityUid);
                            weapon.ShootRemote();
                        }
                    }
                    break;
                // Reloads do nothing for the host.
                case io.dranonix.chiji_protocol.ClientAction.CLIENT_ACTION_RELOAD:
                    {
                        //非自己换弹：别人换弹逻辑
                        if (!isHost && weapon != null)
                        {
                            weapon.ReloadRemote();
                        }
                    }
                    break;
                case io.dranonix.chiji_protocol.ClientAction.CLIENT_ACTION_THROW_GRENADE:
                    {
                        // Grenade throws play the attack animation without the Actor_Attack
                        // broadcast that Attack sends.
                        animatorHandler.Attack();
                    }
                    break;
                case io.dranonix.chiji_protocol.ClientAction.CLIENT_ACTION_CAST_SKILL:
                    {
                        // Skill casts need both the player and its skill module. The skill id is
                        // set on the animator before the skill starts, then broadcast with the
                        // uid.
                        if (player != null && player.skillModule != null) {
                            int skillId = player.skillModule.GetSkillID();
                            animatorHandler.SkillId = skillId;
                            animatorHandler.StartSkill();
                            EventManager.instance.BroadCast<int, int>(EventID.Actor_CastSkill, Master.entityUid, skillId);
                        }
                        
                    }
                    break;
                case io.dranonix.chiji_protocol.ClientAction.CLIENT_ACTION_USE:
                    {
                        animatorHandler.StartAid();
                    }
                    break;
                case io.dranonix.chiji_protocol.ClientAction.CLIENT_ACTION_FINISH_USE:
                    {
                        animatorHandler.StopAid();
                    }
                    break;
            }
        }

        /// <summary>
        /// Sends Actor_Attack with this entity's uid, then plays the attack animation.
        /// </summary>
        public void Attack()
        {
            EventManager.instance.BroadCast<int>(EventID.Actor_Attack, Master.entityUid);
            animatorHandler.Attack();
        }

        /// <summary>
        /// Per-frame sync. It sets pitch, walk and sprint, eases the camera offset, handles state
        /// transitions, picks the posture, updates yaw and crosshair spread, and checks grounding.
        /// </summary>
        void Update()
        {
            if ((Master.entityActivity as CtiAbstractActivity) != null)
            {
                var activity = Master.entityActivity as CtiAbstractActivity;
                // Pitch comes from the direction between the muzzle (muzzleOffset plus foot
                // position) and the rough hit point along the view direction. Its Euler x is
                // wrapped into -180..180, so 350 becomes Repeat(530,360) − 180 = −10.
                var hitPoint = CameraUtility.GetHitPoint(Master, Quaternion.LookRotation(activity.viewDir), CameraStateType, ECameraCalcType.Rough);
                var resultEuler = Quaternion.LookRotation(hitPoint - (Master.entityData.muzzleOffset + Master.playerController.footPosition)).eulerAngles;
                animatorHandler.PitchValue = Mathf.Repeat(resultEuler.x + 180, 360) - 180;
                animatorHandler.IsWalk = activity.IsWalk;
                animatorHandler.IsSprint = activity.IsSprint;
            }

            //柔和插值
            Vector3 lp = Master.entityData.cameraOffset;
            // Moves 20% of the remaining distance toward entityData.cameraOffset each frame. It
            // snaps once the squared gap is at most 1e-6, a distance of 0.001.
            if ((lp - cameraAttachRoot.transform.localPosition).sqrMagnitude > 0.000001f) {
                cameraAttachRoot.transform.localPosition = Vector3.Lerp(cameraAttachRoot.transform.localPosition, lp, 0.2f);
            } else {
                cameraAttachRoot.transform.localPosition = lp;
            }

            // Runs before the posture choice, so effects for a new state are shown or hidden
            // first.
            CheckGameState();

            // Posture priority runs swim 3, parachute 5, dead 6, dying 4, vehicle, grovel 2,
            // crouch 1, stand 0; the first match wins.
            if (IsSwiming)
            {
                animatorHandler.PostureStateValue = 3;
                Vector3 pos = this.transform.position;
                m_swimWaterEffectObj.transform.position = pos + Vector3.up;
            }
            else if (IsParachuting)
            {
                animatorHandler.PostureStateValue = 5;
            }
            else if (IsDead)
            {
                animatorHandler.PostureStateValue = 6;
            }
            else if (IsDying)
            {
                animatorHandler.PostureStateValue = 4;
            }
            else if ((Master.entityActivity as CtiAbstractActivity).IsSteer)
            {
                // 骑摩托车或开车
                AnimatorHandler.IsDriver = (Master.entityActivity as CtiAbstractActivity).IsDriver;

                var activity = Master.entityActivity as CtiAbstractActivity;
                // Motorcycles use posture 8 and other vehicles use 7. StartDrive fires only on the
                // frame the posture changes, and for any other owner type the posture stays as it
                // was.
                if (activity.ActionPointer().Owner is RMCRealisticMotorcycleController)
                {
                    if (animatorHandler.PostureStateValue != 8)
                    {
                        animatorHandler.PostureStateValue = 8;
                        animatorHandler.StartDrive();
                    }
                }
                else if (activity.ActionPointer().Owner is VehicleController)
                {
                    if (animatorHandler.PostureStateValue != 7)
                    {
                        animatorHandler.PostureStateValue = 7;
                        animatorHandler.StartDrive();
                    }
                }

            }
            else if (IsGrovel)
            {
                animatorHandler.PostureStateValue = 2;
            }
            else if (IsCrouch)
            {
                animatorHandler.PostureStateValue = 1;
            }
            else if (IsStand)
            {
                animatorHandler.PostureStateValue = 0;
            }

            // During the protection window the yaw value is not written. Otherwise the frame's
            // heading change is divided by 0.3, so a 6 degree turn gives 20.
            if (protectYaw) {
                protectYawTime -= Time.deltaTime;
                if (protectYawTime < 0) {
                    protectYaw = false;
                }
            } else {
                animatorHandler.SetYawValue(AngleUtility.RestrictInnerAngle(transform.eulerAngles.y - preYaw) / 0.3f);
            }
            
            // preYaw updates every frame, including protected ones, so no turn built up while
            // protected is replayed.
            preYaw = transform.eulerAngles.y;

            // 角色在空中角度会扩散
            if (Master.entityUid == CtiPlayerManager.instance.HostPlayerID && CtiCrosshairCtrl.instance.mCurrentCrosshair != null) {
                if (!IsGround.Value) {
                    CtiCrosshairCtrl.instance.mCurrentCrosshair.JumpScale();
                } else if (IsMoving) {
                    CtiCrosshairCtrl.instance.mCurrentCrosshair.RunScale();
                }
            }


            UpdateCheck();
        }

        /// <summary>
        /// Polls player.playerState against the cached m_playerState and acts once per change.
        /// m_playerState starts at the enum's zero value, so the first frame broadcasts if the
        /// state differs from it.
        /// </summary>
        private void CheckGameState()
        {
            if (m_playerState != player.playerState)
            {
                EventManager.instance.BroadCast<int, int>(EventID.Actor_PlayerState_Changed, Master.entityUid, (int)player.playerState);

                m_previousPlayerState = m_playerState;
                m_playerState = player.playerState;

                // Entering parachuting shows the parachute and starts yaw protection; entering
                // swimming shows the water effect.
                if (m_playerState == EPlayerState.E_PLAYER_ST_PARACHUTING)
                {
                    m_parachuteObj.SetActiveSafely(true);
                    protectYaw = true;
                }
                else if (m_playerState == EPlayerState.E_PLAYER_ST_SWIM)
                {
                    m_swimWaterEffectObj.SetActiveSafely(true);

                }

                // Leaving parachuting hides the parachute. For the host it also announces the end
                // of the parachute, reattaches the battle camera in Default state, and restores
                // the normal near clip plane and camera quality.
                if (m_previousPlayerState == EPlayerState.E_PLAYER_ST_PARACHUTING)
                {
                    if (m_parachuteObj != null)
                    {
                        if (CtiPlayerManager.instance.HostPlayerID == Master.entityUid) {
                            EventManager.instance.BroadCast(EventID.HostActor_Parachute_End);
                            CameraSystem.instance.battleCamera.Attach(Master.playerController);
                            CameraSystem.instance.battleCamera.ChangeState(ECameraStateType.Default);
                            CameraSystem.instance.battleCamera.Attach(Master.playerController);
                            CameraSystem.instance.battleCamera.Camera.nearClipPlane = CameraSystem.mfNearClipNormal;
                            CameraSystem.instance.SetCameraQuality();
                        }
                        m_parachuteObj.SetActiveSafely(false);
                    }
                }
                else if (m_previousPlayerState == EPlayerState.E_PLAYER_ST_SWIM)
                {
                    m_swimWaterEffectObj.SetActiveSafely(false);
                }
            }
        }


        void UpdateCheck()
        {
            CheckGround();
        }

        /// <summary>
        /// The host's third-person activity reports its own grounded flag. Anyone else counts as
        /// grounded unless falling or parachuting.
        /// </summary>
        void CheckGround()
        {
            // 自己的用跳跃控制
            if (player.Owner != null && player.Owner.isHost && player.entityActivity is CtiTPCPlayerActivity) {
                IsGround.Value = (player.entityActivity as CtiTPCPlayerActivity).isGrounded;
            } else {
                IsGround.Value = player.playerState != EPlayerState.E_PLAYER_ST_FALLING && player.playerState != EPlayerState.E_PLAYER_ST_PARACHUTING;
            }
            
            // The animator treats swimming as grounded even when IsGround is false.
            AnimatorHandler.IsGrounded = IsSwiming || IsGround.Value;
        }

        /// <summary>
        /// Drops the vertical part and scales the direction so its larger horizontal axis becomes
        /// 2; for example, (1,0,1) gives horizontal 2 and forward 2.
        /// </summary>
        void MoveDir(Vector3 vec)
        {
            vec.y = 0f;
            var tempVec = vec.normalized;
            var max = Mathf.Max(Mathf.Abs(tempVec.x), Mathf.Abs(tempVec.z));
            AnimatorHandler.HorizontalInputValue = tempVec.x * 2 / max;
            AnimatorHandler.ForwardInputValue = tempVec.z * 2 / max;
        }

        void StopMove()
        {
            AnimatorHandler.HorizontalInputValue = 0f;
            AnimatorHandler.ForwardInputValue = 0f;
        }

        /// <summary>
        /// Waits the given number of seconds, then hands the object to ObjectPool.Destroy.
        /// </summary>
        IEnumerator DelayDestroy(GameObject obj, float time)
        {
            yield return new WaitForSeconds(time);
            ObjectPool.Destroy(obj);
        }

        /// <summary>
        /// Only sends the aim request; the local aim flag changes when a new MotionState is
        /// applied.
        /// </summary>
        public void StartAim()
        {
            CtiCommoncmd.instance.SendAim(true);
        }
    }

}
