/*
 * Abstract base for player entities. It holds a player's ids and game state, and owns the
 * equipment, pack, buff, skill and weapon modules. It also wires in the activity, data sheet,
 * wrapper, targeting and attach-point objects that subclasses supply through factory methods.
 * Attach must run first: it builds those parts once, then PostAttach instantiates the ActorRoot
 * resource under the wrapper's transform and initialises the modules, and finally the weapon slots
 * are laid out. Tick and FrameTick forward time only while the player is in game; events go to
 * activity, then targeting, then each owned object, and InAOI drives sleep, which drives the
 * colliders.
 */
using Chiji.Game.Entity;
using Chiji.Game.Weapon;
using Chiji.Network;
using UnityEngine;
using System.Collections.Generic;
using Chiji.Util;

namespace Chiji.Game.Player
{
    public abstract class CtiAbstractPlayer : IEntity, ISnapshotable, IClientTickable
    {
        public int entityUid
        {
            get { return m_playerUid; }
            set { m_playerUid = value; }
        }

        public int entityRid
        {
            get { return m_rid; }
            set { m_rid = value; }
        }

        public EPlayerGameState gameState
        {
            get { return m_gameState; }
            set { m_gameState = value; }
        }

        /// <summary>
        /// The base class always reports E_PLAYER_ST_NONE and ignores writes, which makes
        /// LoadSnapshot return early until a subclass overrides this property.
        /// </summary>
        public virtual EPlayerState playerState
        {
            get { return EPlayerState.E_PLAYER_ST_NONE; }
            set { }
        }

        public virtual EVehicleState vehicleState
        {
            get { return EVehicleState.E_VEHICLE_ST_NONE; }
            set { }
        }

        public virtual bool isMute
        {
            get { return m_isMute; }
            set { m_isMute = value; }
        }

        public virtual bool isReduceRecoil
        {
            get { return m_reduceRecoil; }
            set { m_reduceRecoil = value; }
        }

        public virtual float actionVolume
        {
            get { return m_actionVolume; }
            set { m_actionVolume = value; }
        }

        /// <summary>
        /// Acts only on a real change: sleeping deactivates each collider's GameObject and waking
        /// reactivates it, skipping null entries, which stay null when Attach found no
        /// GameObjectInventory.
        /// </summary>
        public virtual bool isSleep
        {
            get { return m_isSleep; }
            set
            {
                if (m_isSleep != value)
                {
                    m_isSleep = value;
                    if (m_colliders != null)
                    {
                        for (int i = 0; i < m_colliders.Length; i++)
                        {
                            if (m_colliders[i] != null)
                                m_colliders[i].gameObject.SetActiveSafely(!m_isSleep);
                        }
                    }
                }
            }
        }

        public virtual SyncEntityState syncState
        {
            get { return SyncEntityState.e_Unname_Entity; }
            set { }
        }

        protected float m_actionVolume = 1.0f;

        private List<IClientTickable> m_OwnedObjects = new List<IClientTickable>();  // 当前玩家拥有的可更新的对象列表。

        /// <summary>
        /// Null and duplicate entries are ignored, so each owned object is offered an event at most
        /// once per ProcessEvent pass.
        /// </summary>
        public void AddOwnedObject(IClientTickable obj)
        {
            if (obj != null && !m_OwnedObjects.Contains(obj))
                m_OwnedObjects.Add(obj);
        }

        public void RemoveOwnedObject(IClientTickable obj)
        {
            // Removes one occurrence; an object not in the list is ignored.
            if (m_OwnedObjects.Contains(obj))
                m_OwnedObjects.Remove(obj);
        }

        public bool ContainsOwnedObject(IClientTickable obj)
        {
            return m_OwnedObjects.Contains(obj);
        }

        #region ------ Weapon System Methods ------

        public CtiPlayerHandle Owner
        {
            get { return m_owner; }
            set { m_owner = value; }
        }

        public CtiAbstractWeaponSystem WeaponModule { get { return m_weaponModule; } }

        public CtiEquipmentModule EquipmentModule { get { return m_equipmentModule; } }

        public CtiPackModule PackModule {  get { return m_packModule; } }

        public CtiCollider[] Colliders { get { return m_colliders; } }

        /// <summary>
        /// Builds a fresh CtiWeaponModule on every call and gives it five slots in this order:
        /// indices 0 and 3 use CtiBlockEntityWeaponSlot, indices 1 and 2 use slot1, which sets no
        /// creator, and index 4 uses CtiFixedEntityWeaponSlot; every slot is e_Slot_AnyWeapon with
        /// firearmType -1.
        /// </summary>
        protected virtual void CreateWeaponSystem(EntityAttachableData attachData)
        {
            // 装备管理器。
			m_weaponModule = new CtiWeaponModule(this);

            // 定义一些装备槽。
            var slots = new List<EntityWeaponSlot.Initializer>();

            var slot1 = new EntityWeaponSlot.Initializer();
            slot1.slotT = EntityWeaponSlot.ESlotType.e_Slot_AnyWeapon;
            slot1.firearmType = -1;

            var slot11 = new EntityWeaponSlot.Initializer();
            slot11.slotT = EntityWeaponSlot.ESlotType.e_Slot_AnyWeapon;
            slot11.firearmType = -1;
            slot11.creator = CtiBlockEntityWeaponSlot.Create;

            var slot12 = new EntityWeaponSlot.Initializer();
            slot12.slotT = EntityWeaponSlot.ESlotType.e_Slot_AnyWeapon;
            slot12.firearmType = -1;
            slot12.creator = CtiFixedEntityWeaponSlot.Create;    // 游戏中无法卸载这个武器槽

            slots.AddRange(new EntityWeaponSlot.Initializer[]
            {
                slot11, slot1, slot1, slot11, slot12
            });

            m_weaponModule.Initialize(slots);
        }

        #endregion

        #region ------ BufferManager and SkillModule(Season2 add) ------

        public CtiBuffModule buffModule
        {
            get { return m_buffModule; }
        }

        public CitSkillModule skillModule
        {
            get { return m_skillModule; }
        }

        #endregion

        #region ------ Unity Methods ------

        protected CtiAbstractPlayer()
        { }

        /// <summary>
        /// rid is taken from attachData only when it is given, otherwise the previous value stays.
        /// The component set is created once, guarded by m_compCreated, so a second Attach reuses
        /// the same modules, while m_cachedTrans, PostAttach and the weapon system are redone on
        /// every call.
        /// </summary>
        public virtual void Attach(Transform trans, EntityAttachableData attachData = null)
        {
            if (attachData != null)
            {
                m_rid = attachData.rid;
            }

            m_cachedTrans = trans;
            if (!m_compCreated)
            {
                m_compCreated = true;
                m_equipmentModule = new CtiEquipmentModule();
                m_packModule = new CtiPackModule();
                m_buffModule = new CtiBuffModule();
                m_skillModule = new CitSkillModule();
                m_entityDataSheet = this.CreateDataSheet();
                m_entityActivity = this.CreateActivity();
                m_entityWrapper = this.CreateEntityWrapper();
                m_entityTargeting = this.CreateTargeting();
                m_entityAttachPoint = this.CreateEntityAttachPoint();
                // Three colliders, one per index; the index is also cast to EEntityColliderType,
                // so entry i carries collider type i.
                m_colliders = new CtiCollider[3];
                GameObjectInventory inventory = trans.GetComponent<GameObjectInventory>();
                if (inventory != null)
                {
                    for (int i = 0; i < m_colliders.Length; i++)
                    {
                        m_colliders[i] = inventory.AddComponent<CtiCollider>(i);
                        m_colliders[i].Attach(this, (EEntityColliderType)i);
                    }
                }
            }
            // PostAttach depends on the wrapper and modules created above, since it parents under
            // playerController.Transform and calls Init on each module.
            PostAttach(trans);
            // Unity's bool conversion of a Transform is false for null or destroyed objects, so
            // detaching through a null transform builds no weapon system.
            if (trans)
            {
                this.CreateWeaponSystem(attachData);
            }
        }

        /// <summary>
        /// With a transform it builds the visual actor; with null it tears down an existing actor
        /// by releasing the modules and destroying the ActorRoot instance.
        /// </summary>
        protected void PostAttach(Transform trans)
        {
            if (trans != null)
            {
                string pName = "ActorRoot";
                Object cloneObj = Resources.Load(pName);
                GameObject inObj = Object.Instantiate(cloneObj, playerController.Transform) as GameObject;
                // A zeroed local transform keeps the actor exactly on the wrapper's origin,
                // orientation and scale.
                inObj.transform.localPosition = Vector3.zero;
                inObj.transform.localRotation = Quaternion.identity;
                inObj.transform.localScale = Vector3.one;
                m_trans = inObj.transform;
                if (m_trans != null)
                {
                    // Naming the instance after entityUid ties each player's actor object in the
                    // hierarchy to that uid.
                    m_trans.name = entityUid.ToString();
                    m_entityHandler = m_trans.GetComponent<CtiEntityHandler>();
                    if (m_entityHandler != null)
                    {
                        m_entityHandler.Master = this;
                        m_entityHandler.Init();
                        // The handler starts at the attach transform's pose; FrameTick keeps its
                        // position updated afterwards.
                        m_entityHandler.Position = trans.position;
                        m_entityHandler.Rotation = trans.rotation;
                    }

                    m_equipmentModule.Init(this);
                    m_packModule.Init(this);
                    m_buffModule.Init(this);
                    if (m_skillModule != null)
                        m_skillModule.Init(this);
                }

                // Only remote players in Titan mode get a name bar over the actor.
                if(CtiUtility.IsTitanMode() && this is CtiRemotePlayer)
                    ActorNameBar.CreateTo(m_trans, this.entityUid, true);
            }
            else if (m_trans != null)
            {
                this.Release();
                GameObject.Destroy(m_trans.gameObject);
                m_entityHandler = null;
                m_trans = null;
            }
        }

        /// <summary>
        /// Fixed-step update; outside E_PLAYER_GS_IN_GAME nothing advances.
        /// </summary>
        public virtual void Tick(float deltaTime)
        {
            if (m_gameState == EPlayerGameState.E_PLAYER_GS_IN_GAME)
            {
                if (m_entityActivity != null)
                    m_entityActivity.Tick(deltaTime);
                if(m_entityTargeting != null)
                    m_entityTargeting.Tick(deltaTime);
            }
        }

        /// <summary>
        /// Per-frame update, also gated on the in-game state. After advancing activity and
        /// targeting it copies the cached transform's position and the activity's motion state and
        /// velocity onto the entity handler, then advances the skill module, which Tick does not
        /// touch.
        /// </summary>
        public virtual void FrameTick(float deltaTime)
        {
            if (m_gameState == EPlayerGameState.E_PLAYER_GS_IN_GAME)
            {
                if (m_entityActivity != null)
                    m_entityActivity.FrameTick(deltaTime);
                if(m_entityTargeting != null)
                    m_entityTargeting.FrameTick(deltaTime);
				
                if(m_entityHandler != null)
                {
                    m_entityHandler.Position = m_cachedTrans.position;
                    m_entityHandler.MotionState = m_entityActivity.motionState;
                    m_entityHandler.CurrentVelocity = m_entityActivity.currentVelocity;
                }
				
                if (m_skillModule != null)
                    m_skillModule.FrameTick(deltaTime);
            }
        }

        public UnityEngine.Transform cachedTrans { get { return m_cachedTrans; } }
        public UnityEngine.GameObject cachedObject { get { return m_cachedTrans.gameObject; } }
        public IEntityActivity entityActivity { get { return m_entityActivity; } }
        public IEntityDataSheet entityData { get { return m_entityDataSheet; } }
        public CtiEntityWrapper playerController { get { return m_entityWrapper; } }
        public IEntityTargeting entityTargeting { get { return m_entityTargeting; } }
        public IEntityAttachPoint entityAttachPoint { get { return m_entityAttachPoint; } }

        public CtiEntityHandler entityHandler
        {
            get { return m_entityHandler; }
        }

        /// <summary>
        /// Backs entityUid and names the ActorRoot instance in PostAttach.
        /// </summary>
        protected int m_playerUid;
        protected int m_rid;
        protected bool m_isHost;
        protected EPlayerGameState m_gameState;
        protected CtiAbstractWeaponSystem m_weaponModule;

        protected CtiEquipmentModule m_equipmentModule;
        protected CtiPackModule m_packModule;

        protected CtiCollider[] m_colliders;

        protected CtiEntityHandler m_entityHandler;
        protected IEntityActivity m_entityActivity;
        protected IEntityDataSheet m_entityDataSheet;

        protected abstract IEntityActivity CreateActivity();

        protected abstract IEntityDataSheet CreateDataSheet();

        protected CtiEntityWrapper m_entityWrapper;
        protected abstract CtiEntityWrapper CreateEntityWrapper();
        protected IEntityTargeting m_entityTargeting;
        protected abstract IEntityTargeting CreateTargeting();

        protected IEntityAttachPoint m_entityAttachPoint;

        protected CtiPlayerHandle m_owner;

        protected CtiBuffModule m_buffModule;
        protected CitSkillModule m_skillModule;

        protected Transform m_cachedTrans;
        protected bool m_isMute;
        protected bool m_reduceRecoil;
        protected bool m_isSleep;
        /// <summary>
        /// Set on the first Attach so the component set is built only once per player object.
        /// </summary>
        protected bool m_compCreated;
        protected Transform m_trans;
        protected bool mbInAOI;

        protected virtual IEntityAttachPoint CreateEntityAttachPoint()
        {
            return new CtiPlayerAttachPoint(this);
        }

        /// <summary>
        /// Defaults to false; subclasses that need snapshots override it.
        /// </summary>
        public virtual bool NeedSaveSnapshot()
        {
            return false;
        }

        /// <summary>
        /// Activity writes first, then targeting, into the same args; LoadSnapshot reads back in
        /// that same order.
        /// </summary>
        public void SaveSnapshot(CtiSnapShotData args)
        {
            if (m_entityActivity != null)
                m_entityActivity.SaveSnapshot(args);
            if(m_entityTargeting != null)
                m_entityTargeting.SaveSnapshot(args);
        }

        public void LoadSnapshot(CtiSnapShotData args)
        {
            // Skips null args and any player whose playerState is E_PLAYER_ST_NONE, which holds
            // for the base class.
            if (args == null || this.playerState == EPlayerState.E_PLAYER_ST_NONE)
                return;

            if (m_entityActivity != null)
                m_entityActivity.LoadSnapshot(args);
            if (m_entityTargeting != null)
                m_entityTargeting.LoadSnapshot(args);
        }

        /// <summary>
        /// Returns true as soon as one handler consumes the event, so later handlers never see it;
        /// null owned entries are skipped, and false means no handler took it.
        /// </summary>
        public bool ProcessEvent(CtiClientEvent e)
        {
            if (m_entityActivity != null && m_entityActivity.ProcessEvent(e))
                return true;
            if (m_entityTargeting != null && m_entityTargeting.ProcessEvent(e))
                return true;

            for (int i = 0; i < m_OwnedObjects.Count; i++)
            {
                if (m_OwnedObjects[i] != null && m_OwnedObjects[i].ProcessEvent(e))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Releases the weapon, equipment and pack modules; PostAttach calls this when detaching.
        /// </summary>
        public virtual void Release()
        {
            if (m_weaponModule != null)
                m_weaponModule.Release();
            if (m_equipmentModule != null)
                m_equipmentModule.Release();
            if (m_packModule != null)
                m_packModule.Release();
        }

        public void PreDestory()
        { }

        /// <summary>
        /// Entering range (false to true) sets initalSnapShot on the activity. Every assignment
        /// then puts the player to sleep when out of range and wakes it when in range, and matches
        /// the handler GameObject's active state to the new value.
        /// </summary>
        public virtual bool InAOI
        {
            get
            {
                return mbInAOI;
            }
            set
            {
                if (!mbInAOI && value)
                {
                    m_entityActivity.initalSnapShot = true;
                }
                mbInAOI = value;

                isSleep = !value;
                if (m_entityHandler != null && m_entityHandler.gameObject.activeSelf != mbInAOI)
                {
                    m_entityHandler.gameObject.SetActiveSafely(mbInAOI);
                }
            }
        }

        //玩家攻击导致的射击震动
        private Vector3 mPunchAngle;

        /// <summary>
        /// 玩家攻击导致的射击震动
        /// </summary>
        public Vector3 PunchAngle
        {
            get { return mPunchAngle; }
            set { mPunchAngle = value; }
        }

        protected static Vector3[] dummiesLocs = new Vector3[]
        { new Vector3(0, 0.75f, 0.0f), new Vector3(0, 0.5f, 0), new Vector3(0, 0.18f, 0.8f) };
        #endregion
    }
}
