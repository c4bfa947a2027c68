// Stand-in for ootii's com.ootii.Actors.AnimationControllers.MotionController (Motion Controller asset) and the
// motions this project reaches through it: WalkStrafe, BasicAimShooterAttack, BasicShooterReload,
// BasicWeaponEquip (the project names that one under com.ootii.AnimationControllers), the camera rig anchor and the
// input source the motions read.
using System.Collections.Generic;
using UnityEngine;

namespace com.ootii.Input
{
    /// <summary>The movement input (x right, y forward, -1..1) that a MotionController's motions read.</summary>
    public interface IInputSource
    {
        float MovementX { get; }
        float MovementY { get; }
    }
}

namespace com.ootii.Cameras
{
    /// <summary>A camera rig that follows an anchor.</summary>
    public interface IBaseCameraRig
    {
        Transform Anchor { get; set; }
    }
}

namespace com.ootii.Actors.AnimationControllers
{
    /// <summary>One motion of a MotionController layer.</summary>
    public class MotionControllerMotion
    {
        public MotionController MotionController;
    }

    public delegate void ControllerLateUpdateDelegate(MotionController rController, float rDeltaTime, int rUpdateIndex);

    /// <summary>Drives the actor's animator through layers of motions, turns the actor to the camera's heading, walks
    /// it with layer 0's WalkStrafe from its input source; calls OnControllerPostLateUpdate after each late update.</summary>
    public class MotionController : MonoBehaviour
    {
        public bool IsEnabled = true;

        public ControllerLateUpdateDelegate OnControllerPostLateUpdate;

        public com.ootii.Cameras.IBaseCameraRig CameraRig;

        public com.ootii.Input.IInputSource InputSource;

        /// <summary>Motions by layer index.</summary>
        public List<List<MotionControllerMotion>> MotionLayers = new List<List<MotionControllerMotion>>();

        /// <summary>The motions as the asset keeps them serialized, "layer index:motion type" each; MotionLayers is
        /// built from them on Awake.</summary>
        public string[] MotionDefinitions;

        private Animator m_animator;
        private com.ootii.Actors.ActorController m_actorController;
        private Camera m_camera;

        public Animator Animator
        {
            get
            {
                if (m_animator == null)
                    m_animator = GetComponentInChildren<Animator>();
                return m_animator;
            }
        }

        public Transform _Transform { get { return transform; } }

        /// <summary>The first motion of type T on the layer (activeOnly: only one that runs), or null.</summary>
        public T GetMotion<T>(int rLayerIndex, bool rActiveOnly = false) where T : MotionControllerMotion
        {
            if (rLayerIndex < 0 || rLayerIndex >= MotionLayers.Count)
                return null;
            // rActiveOnly is ignored in this stub, so the first motion of type T is returned
            // whether it runs or not; ootii's MotionController returns only a running one when
            // rActiveOnly is true.
            foreach (MotionControllerMotion m in MotionLayers[rLayerIndex])
            {
                if (m is T) return (T)m;
            }
            return null;
        }

        // The motions turn the actor to the heading of the camera (the main camera, the rig the actor's view
        // follows); an actor that takes its rotation from its transform (seated) is not turned. WalkStrafe moves it
        // along that heading by the input's movement at its RunSpeed.
        void Update()
        {
            if (m_actorController == null)
                m_actorController = GetComponent<com.ootii.Actors.ActorController>();
            if (m_camera == null)
                m_camera = Camera.main;
            if (!IsEnabled || m_camera == null || m_actorController == null || !m_actorController.IsEnabled || m_actorController.UseTransformRotation)
                return;
            Vector3 forward = m_camera.transform.forward;
            forward.y = 0f;
            if (forward.sqrMagnitude > 1e-6f)
                m_actorController.SetYaw(Quaternion.LookRotation(forward));
            WalkStrafe walk = GetMotion<WalkStrafe>(0);
            if (walk != null && InputSource != null)
                m_actorController.RelativeMove(new Vector3(InputSource.MovementX, 0f, InputSource.MovementY) * walk.RunSpeed * Time.deltaTime);
        }

        void LateUpdate()
        {
            if (IsEnabled && OnControllerPostLateUpdate != null)
                OnControllerPostLateUpdate(this, Time.deltaTime, 1);
        }

        void Awake()
        {
            for (int i = 0; MotionDefinitions != null && i < MotionDefinitions.Length; i++)
            {
                string[] d = MotionDefinitions[i].Split(':');
                int layer = int.Parse(d[0]);
                while (MotionLayers.Count <= layer)
                    MotionLayers.Add(new List<MotionControllerMotion>());
                MotionControllerMotion motion = (MotionControllerMotion)System.Activator.CreateInstance(GetType().Assembly.GetType(d[1], true));
                motion.MotionController = this;
                MotionLayers[layer].Add(motion);
            }
        }
    }

    /// <summary>Walking and running with strafing.</summary>
    public class WalkStrafe : MotionControllerMotion
    {
        public float WalkSpeed;
        public float RunSpeed;
    }

    /// <summary>Aiming and shooting of a held weapon; its animator state ids are read once with s_LoadAnimatorData.</summary>
    public class BasicAimShooterAttack : MotionControllerMotion
    {
        public static int s_STATE_RifleShoot = -1;
        public static int s_STATE_RocketShoot = -1;
        public static int s_STATE_RifleAimIdlePose = -1;
        public static int s_TRANS_RifleAimIdlePose_RifleIdlePoseExit = -1;

        /// <summary>Weapon form: 0 gatling, 1 rocket.</summary>
        public int Form;
        public bool IsFiring;
        public bool IsAiming;

        public static void s_LoadAnimatorData(Animator animator, int layerIndex)
        {
            s_STATE_RifleShoot = Animator.StringToHash("Base Layer.BasicAimShooterAttack-SM.RifleShoot");
            s_STATE_RocketShoot = Animator.StringToHash("Base Layer.BasicAimShooterAttack-SM.RocketShoot");
            s_STATE_RifleAimIdlePose = Animator.StringToHash("Base Layer.BasicAimShooterAttack-SM.RifleAimIdlePose");
            s_TRANS_RifleAimIdlePose_RifleIdlePoseExit = Animator.StringToHash("Base Layer.BasicAimShooterAttack-SM.RifleAimIdlePose -> Base Layer.BasicAimShooterAttack-SM.RifleIdlePose");
        }

        public void SetFiring(bool firing) { IsFiring = firing; }

        public void SetAiming(bool aiming) { IsAiming = aiming; }
    }

    /// <summary>Reloading of a held weapon.</summary>
    public class BasicShooterReload : MotionControllerMotion
    {
        public int Form;
        public bool IsReloading;

        public void SetReload(bool reload) { IsReloading = reload; }
    }
}

namespace com.ootii.AnimationControllers
{
    /// <summary>Drawing and holstering weapons; SetSwitch asks for a switch to the next weapon.</summary>
    public class BasicWeaponEquip : com.ootii.Actors.AnimationControllers.MotionControllerMotion
    {
        public bool SwitchRequested;

        public void SetSwitch() { SwitchRequested = true; }
    }
}
