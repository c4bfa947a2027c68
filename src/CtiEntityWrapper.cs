/*
 * Base MonoBehaviour that ties a scene object to its entity and exposes the object's geometry,
 * action points and hit effect. Awake caches the Transform. Start finds the camera attach node,
 * collects child colliders and action points, marks each point as owned by this wrapper, picks the
 * steer point and preloads the hit effect. SetEntity links the entity and copies its uid. Many
 * virtual members are empty or return defaults, leaving the behavior to subclasses.
 */
using UnityEngine;
using Chiji.Game.Entity;
using Chiji.Game.Player;
using Chiji.Network;

public class CtiEntityWrapper : MonoBehaviour
{
    public int MasterID                 { get { return miID; } }
    public virtual Vector3 localVelocity{ get { return Vector3.zero; } }
    public virtual float maxSpeed       { get { return 0.0f; } }
    /// <summary>
    /// With no entity attached, isUnname, isLocal and isServer all report true. Otherwise they
    /// follow the entity's sync state, and isServer is true for every state other than local,
    /// including unnamed.
    /// </summary>
    public virtual bool isUnname        { get{ return master == null || (master != null && master.syncState == SyncEntityState.e_Unname_Entity); } }
    public bool isLocal                 { get { return master == null || (master != null && master.syncState == SyncEntityState.e_Local_Entity); } }
    public bool isServer                { get { return master == null || (master != null && master.syncState != SyncEntityState.e_Local_Entity); } }

    public virtual void InitialSync(SyncEntityState inital)
    {
    }

    /// <summary>
    /// A snapshot is wanted only for an entity that is awake and locally controlled.
    /// </summary>
    public virtual bool IsNeedSaveSnapshot()
    {
        return true != master.isSleep && isLocal;
    }

    public virtual void SaveMiscData( ref CtiSnapShotData args )
    {
    }
    
    public virtual void loadMiscData( int param0, int param1 )
    {
    }

    public virtual void Reset()
    {
    }

    public virtual bool Destroy(System.Object AnyEffectRef, bool bPlayEfx = true)
    {
        return false;
    }

    public virtual bool Burning(System.Object AnyEffectRef)
    {
        return false;
    }

    public Chiji.Game.Player.ActionPoint SteerPoint
    {
        get
        {
            return _steerPoint;
        }
    }

    public CtiEntityWrapper Steer
    {
        get
        {
            // Returns the entity linked to the steer point, or null when this object has no steer
            // point.
            return null != _steerPoint ? _steerPoint._linkEntity : null;
        }
    }

    public Chiji.Game.Player.ActionPoint[] LinkPoints
    {
        get
        {
            return _actPoints;
        }
    }

    public Transform Transform
    {
        get
        {
            return _Transform;
        }
    }

    public virtual Vector3 center
    {
        get 
        { 
            return _Transform != null ? _Transform.position : Vector3.zero; 
        }
    }

    public virtual float radius
    {
        get { return _radius; }
        set { _radius = value; }
    }

    public virtual float height
    {
        get { return _height; }
        set { _height = value; }
    }

    /// <summary>
    /// The foot position is the transform's position itself. Without a transform it reads as zero,
    /// and writes are ignored.
    /// </summary>
    public virtual Vector3 footPosition
    {
        get
        {
            if (null != _Transform)
            {
                Vector3 position = _Transform.position;
                return position;
            }

            return Vector3.zero;
        }

        set
        {
            if (null != _Transform)
            {
                Vector3 position = value;
                _Transform.position = position;
            }
        }
    }

    public IEntity master
    {
        get
        {
            return m_master;
        }
    }

    public Collider[] Colliders
    {
        get
        {
            return _colliders;
        }
    }

    protected virtual void Awake()
    {
        _Transform = gameObject.GetComponent<Transform>();
    }

    protected virtual void Start()
    {
        // A camera root assigned beforehand is kept. Otherwise the child named by cameraAttachName
        // is looked up, and the root stays null if no such child exists.
        if (cameraAttachRoot == null)
        {
            Transform trans = _Transform.Find(cameraAttachName);
            cameraAttachRoot = null != trans ? trans.gameObject : null;
        }

        _colliders  = GetComponentsInChildren<Collider>();
        _actPoints  = GetComponentsInChildren<ActionPoint>();

        // Every action point learns its owner. When several points are steer or Titan-enter
        // points, the last one found becomes the steer point.
        for (int index = 0;_actPoints != null && index < _actPoints.Length; ++index)
        {
            _actPoints[index].Owner = this;
            if (_actPoints[index].m_ActionType == Chiji.Game.Player.ActionPoint.Action_Type.E_Vehicle_Steer
                || _actPoints[index].m_ActionType == Chiji.Game.Player.ActionPoint.Action_Type.E_Titan_Enter)
            {
                _steerPoint = _actPoints[index];
            }
        }

        Precache();
    }

    /// <summary>
    /// Copies the entity uid into miID, which backs MasterID.
    /// </summary>
    public virtual void SetEntity( IEntity inMaster )
    {
        m_master    = inMaster;
        miID        = m_master.entityUid;
    }

    public virtual void EnableSteer()
    {
    }

    public virtual void DisableSteer()
    {
    }

    public virtual void FrameTick( float deltaTime )
    {
    }

    public virtual void HitOnEntities( CtiEntityWrapper ent )
    {

    }

    /// <summary>
    /// Caches the hit-blood prefab that PlayHitEffect spawns.
    /// </summary>
    protected virtual void   Precache()
    {
        mHitEffect  = Singleton<Chiji.Game.BattlePrefabPreload>.instance.GetPrefab(Chiji.Game.BattlePrefabPreload.E_PREFAB_ID.E_HITBLOOD);
    }

    public virtual void PlayHitEffect(Vector3 offset, float distance)
    {
        if (master != null)
        {
            // No effect is spawned while the entity's object is inactive.
            if (false == m_master.cachedObject.activeSelf)
                return;

            Vector3 pos = master.cachedTrans.position + offset;
            GameObject v = ObjectPool.Instantiate( mHitEffect, pos, Quaternion.identity );

            // The effect is scaled evenly on all axes by Distance2Scale of the distance. A
            // ParticleRemover is added if the pooled object does not already have one.
            float scale = Chiji.Util.CtiUtility.Distance2Scale( distance );
            v.transform.localScale = new Vector3( scale, scale, scale );

            ParticleRemover remover = v.GetComponent<ParticleRemover>();
            if (null == remover)
            {
                remover = v.AddComponent<ParticleRemover>();
            }
        }
    }

    private float                   _radius;
    private float                   _height;

    protected Chiji.Game.Player.ActionPoint _steerPoint;
    protected Chiji.Game.Player.ActionPoint[] _actPoints;

    protected IEntity               m_master;
    protected GameObject            mHitEffect;
    
    protected Transform               _Transform;

    public int miID;

    private Collider[] _colliders;

    public GameObject cameraAttachRoot;                     // hero camera root. ex: main camera.
    private const string cameraAttachName = "CameraAttach"; // hero camera node name.
}
