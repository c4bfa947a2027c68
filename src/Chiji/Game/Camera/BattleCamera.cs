using UnityEngine;
using Chiji.Game;
using Chiji.Game.Entity;
using Chiji.Game.Player;
using Chiji.Network;
using Chiji.Game.Weapon;
using Chiji.Gameplay.Utilities;
using io.dranonix.chiji_protocol;

/// <summary>
/// The third-person battle camera: orbits the camera root of the entity it follows at the distance of its state
/// (CameraUtility), turned by the camera joysticks. While it follows the host, every change of the view is handed
/// to the host's activity as a look-at client event, so the body and the shots follow the camera.
/// </summary>
public class BattleCamera : MonoBehaviour
{
    /// <summary>Client event id of a look-at (ProcessEvent_LookAt); "forward" carries the view direction.</summary>
    const int c_lookAtEventID = 11;

    const float c_minPitch = -70f;
    const float c_maxPitch = 75f;
    const float c_summonAnimLength = 3f;

    private Camera m_camera;
    private CtiEntityWrapper m_attached;
    private GameObject m_attachedObject;
    private ECameraStateType m_state = ECameraStateType.Default;

    // view angles (pitch, yaw) driven by the joysticks, and the extra look of the eye button
    private Vector3 m_euler;
    private Vector3 m_extraEuler;
    private bool m_isControlling;
    private bool m_isControllingExtra;

    private Vector3 m_lastLookForward;

    private float m_shakeStrength;
    private float m_shakeTime;
    private float m_shakeInterval;
    private float m_shakeTimer;
    private Vector3 m_shakeOffset;

    private Transform m_summonTarget;
    private float m_summonTime;
    private float m_summonLerpTime;

    private LockTargetMode m_lockMode;
    private SearchTargetMode m_searchMode = new SearchTargetMode();

    /// <summary>Turn speed of the view, degrees per joystick pixel: the setting of the current view (normal, aiming,
    /// or the scope of the sight in use).</summary>
    public float sensitivity
    {
        get
        {
            if (m_state == ECameraStateType.Scope)
                return SettingManager.instance.GetFloat(ScopeSpeedSetting());
            return SettingManager.instance.GetFloat(m_state == ECameraStateType.Aim ? ESettingType.AimCameraSpeed : ESettingType.NormalCameraSpeed);
        }
    }

    // The speed setting of the followed player's sight: 2x, 4x or 8x; another sight (red dot) turns as aiming does.
    ESettingType ScopeSpeedSetting()
    {
        CtiAbstractPlayer player = AttachedEntity;
        CtiBaseHotWeapon weapon = player != null ? player.WeaponModule.GetCurrentWeapon() as CtiBaseHotWeapon : null;
        CtiWeaponComponentBase sight = weapon != null ? weapon.GetWeaponComponent(FirearmsAccessoriesType.SIGHT) : null;
        switch (sight != null ? (ushort)sight.mWeaponComponentData.mbAimRate : 0)
        {
            case 2: return ESettingType.Scope2CameraSpeed;
            case 4: return ESettingType.Scope4CameraSpeed;
            case 8: return ESettingType.Scope8CameraSpeed;
            default: return ESettingType.AimCameraSpeed;
        }
    }

    void Awake()
    {
        m_camera = GetComponent<Camera>();
        if (m_camera == null)
            m_camera = gameObject.AddComponent<Camera>();
        m_camera.nearClipPlane = CameraSystem.mfNearClipNormal;
        gameObject.tag = "MainCamera";
        m_lockMode = new SimpleLockTargetMode(this);
        DontDestroyOnLoad(gameObject);
    }

    public Camera Camera { get { return m_camera; } }

    public ECameraStateType State { get { return m_state; } }

    /// <summary>View angles (pitch x, yaw y) with the extra look added.</summary>
    public Vector3 EulerAngles { get { return m_euler + m_extraEuler; } }

    /// <summary>The player or vehicle followed (null when following a plain object such as the airplane).</summary>
    public CtiAbstractPlayer AttachedEntity { get { return m_attached != null ? m_attached.master as CtiAbstractPlayer : null; } }

    /// <summary>The object followed.</summary>
    public GameObject AttachedTarget
    {
        get
        {
            if (m_attached != null)
                return m_attached.gameObject;
            return m_attachedObject;
        }
    }

    /// <summary>The camera's view ray through the screen centre.</summary>
    public Ray Ray { get { return new Ray(transform.position, transform.forward); } }

    /// <summary>A camera joystick is held.</summary>
    public bool IsControlling
    {
        get { return m_isControlling; }
        set
        {
            m_isControlling = value;
            m_lockMode.IsControlling = value;
        }
    }

    public void Attach(CtiEntityWrapper target, bool immediately = false)
    {
        m_attached = target;
        m_attachedObject = null;
        if (target != null && (immediately || m_euler == Vector3.zero))
        {
            Vector3 fwd = target.transform.forward;
            m_euler = new Vector3(0f, Mathf.Atan2(fwd.x, fwd.z) * Mathf.Rad2Deg, 0f);
        }
        if (immediately)
            Follow(0f);
    }

    public void AttachGameObject(GameObject target, bool immediately)
    {
        m_attached = null;
        m_attachedObject = target;
        if (immediately)
            Follow(0f);
    }

    /// <summary>Follows another player (spectating after death).</summary>
    public void Watch(CtiEntityWrapper target, bool immediately)
    {
        Attach(target, immediately);
    }

    public void ChangeState(ECameraStateType state)
    {
        m_state = state;
    }

    /// <summary>Turns the view by joystick deltas (pixels): x turns around, y looks up and down.</summary>
    public void InputCamera(float dx, float dy)
    {
        m_euler.y = Mathf.Repeat(m_euler.y + dx * sensitivity, 360f);
        m_euler.x = Mathf.Clamp(m_euler.x + dy * sensitivity, c_minPitch, c_maxPitch);
        m_lockMode.InputRot(new Vector3(dy * sensitivity, dx * sensitivity, 0f));
    }

    /// <summary>Looks around (eye button) without turning the body; dropped when the button is released.</summary>
    public void InputExtra(float dx, float dy)
    {
        float eye = SettingManager.instance.GetFloat(ESettingType.EyeCameraSpeed);
        m_extraEuler.y += dx * eye;
        m_extraEuler.x = Mathf.Clamp(m_extraEuler.x + dy * eye, c_minPitch - m_euler.x, c_maxPitch - m_euler.x);
    }

    public void IsControllingExtra(bool controlling)
    {
        m_isControllingExtra = controlling;
        if (!controlling)
            m_extraEuler = Vector3.zero;
    }

    /// <summary>Takes the extra look into the view (a shot is fired where the camera looks).</summary>
    public void ApplyExtra()
    {
        if (m_extraEuler == Vector3.zero)
            return;
        m_euler.y = Mathf.Repeat(m_euler.y + m_extraEuler.y, 360f);
        m_euler.x = Mathf.Clamp(m_euler.x + m_extraEuler.x, c_minPitch, c_maxPitch);
        m_extraEuler = Vector3.zero;
    }

    /// <summary>Far view for the airplane and the parachute, normal view on the ground.</summary>
    public void SetCameraFarNear(bool far)
    {
        m_camera.farClipPlane = far ? 3000f : 1000f;
        m_camera.nearClipPlane = far ? 1f : CameraSystem.mfNearClipNormal;
    }

    public void SetFieldOfView(float fov)
    {
        m_camera.fieldOfView = fov;
    }

    /// <summary>Locks the nearest target within the view angle.</summary>
    public void SearchTarget()
    {
        m_lockMode.LockTarget(m_searchMode.SearchNearestAngleTarget(), true);
    }

    /// <summary>Shakes the view: strength in degrees, for duration seconds, a new offset every interval.</summary>
    public void ShakeCamera(float strength, float duration, float interval)
    {
        m_shakeStrength = strength;
        m_shakeTime = duration;
        m_shakeInterval = interval;
        m_shakeTimer = 0f;
    }

    /// <summary>Swings the camera round the summoning player for GetSummonAnimLength() seconds.</summary>
    public void StartSummonAnim(Transform target, float lerpTime)
    {
        m_summonTarget = target;
        m_summonTime = 0f;
        m_summonLerpTime = lerpTime;
    }

    public float GetSummonAnimLength()
    {
        return c_summonAnimLength;
    }

    void LateUpdate()
    {
        float dt = Time.deltaTime;
        m_lockMode.Update(dt);
        Follow(dt);
        SubmitLookAt();
    }

    void Follow(float dt)
    {
        GameObject target = AttachedTarget;
        if (target == null)
            return;

        Vector3 root = target.transform.position;
        if (m_attached != null && m_attached.cameraAttachRoot != null)
            root = m_attached.cameraAttachRoot.transform.position;

        Quaternion rot = Quaternion.Euler(EulerAngles);

        if (m_summonTarget != null)
        {
            m_summonTime += dt;
            float t = m_summonLerpTime > 0f ? Mathf.Clamp01(m_summonTime / m_summonLerpTime) : 1f;
            rot = Quaternion.Euler(EulerAngles + new Vector3(20f * t, 180f * t, 0f));
            root = Vector3.Lerp(root, m_summonTarget.position, t);
            if (m_summonTime >= c_summonAnimLength)
                m_summonTarget = null;
        }

        if (m_shakeTime > 0f)
        {
            m_shakeTime -= dt;
            m_shakeTimer -= dt;
            if (m_shakeTimer <= 0f)
            {
                m_shakeTimer = m_shakeInterval;
                m_shakeOffset = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), 0f) * m_shakeStrength;
            }
            rot = rot * Quaternion.Euler(m_shakeOffset * Mathf.Clamp01(m_shakeTime));
        }

        transform.rotation = rot;
        transform.position = CameraUtility.GetCameraPosition(root, rot, m_state);
    }

    // The host's body turns with the camera: the view goes to its actor each frame, a new forward to its activity.
    void SubmitLookAt()
    {
        IEntity entity = AttachedEntity;
        if (entity == null || m_isControllingExtra || entity.entityUid != Singleton<CtiPlayerManager>.instance.HostPlayerID)
            return;
        if (!(entity is CtiAbstractPlayer))
            return;

        Vector3 forward = Quaternion.Euler(m_euler) * Vector3.forward;
        ActorEntityWrapper actor = m_attached as ActorEntityWrapper;
        if (actor != null)
            actor.SetView(m_euler, forward);
        if ((forward - m_lastLookForward).sqrMagnitude < 1e-6f)
            return;
        m_lastLookForward = forward;

        CtiClientEvent lookAt = Singleton<SmartReferencePool>.instance.Fetch<CtiClientEvent>(32, 4);
        lookAt.eventID = c_lookAtEventID;
        lookAt.Set<Vector3>("forward", forward);
        CtiLocalEventService.SubmitLocalEvent(lookAt);
    }
}
