/*
 * Grenade items that are pooled, picked up, thrown through a two-step local event and launch
 * queue, and then exploded. A grenade moves from NONE to HANDED when picked up. Fire submits event
 * 25, and ProcessEvent on the same grenade queues it as PENDING in a static ring of launch slots
 * keyed by seq. LaunchGrenade with the same seq and a uid calls InternalFire, which turns on
 * rigidbody physics, applies the throw impulse and registers Tick with CtiPhysics. Tick counts the
 * fuse, makes the host owner sync position, and explodes at lifeTime. About a second later it
 * hands the item to RecycleRid, while UnUse resets everything and unregisters the ticks.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Chiji.Game.Weapon;
using Chiji.Network;
using Chiji.cache.proxy_model;
using Chiji.Game.Data;
using Chiji.Game.Fight.Common;
using Chiji.Game.Player;
using Chiji.Util;
using Chiji.PhysX;
using Chiji.Gameplay.Utilities;

namespace Chiji.Game.Weapon
{
    /// <summary>
    /// Shared base for thrown grenades; subclasses supply only Explode and may hook OnInitialized,
    /// while model pooling, launch queueing, state and physics live here.
    /// </summary>
    public abstract class CtiBaseGrenade : ItemEntity
    {
        protected CtiBaseGrenadeView m_view;
        /// <summary>
        /// NONE is idle, on the ground or hidden; HANDED is set by PickUp; PENDING_THOWN is set by
        /// AddGrenadeForLaunch; THOWN is set by InternalFire; FINISH is set after Explode.
        /// </summary>
        protected enum E_GRENADE_STATE
        {
            E_STATE_NONE = 0,
            E_STATE_HANDED = 1,
            E_STATE_PENDING_THOWN = 2,
            E_STATE_THOWN = 3,
            E_STATE_FINISH = 4,
        };

        protected E_GRENADE_STATE _state;

        protected E_GRENADE_STATE m_state
        {
            get { return _state; }
            set { _state = value; }
        }

        /// <summary>
        /// Only a HANDED grenade reports E_READY; pending, thrown and finished grenades all report
        /// E_NONE, the same as an idle one.
        /// </summary>
        public CtiBaseCombatWeapon.E_WEAPON_SUB_STATE GetCombatWeaponState()
        {
            if (_state == E_GRENADE_STATE.E_STATE_HANDED)
                return CtiBaseCombatWeapon.E_WEAPON_SUB_STATE.E_READY;
            return CtiBaseCombatWeapon.E_WEAPON_SUB_STATE.E_NONE;
        }

        /// <summary>
        /// Seconds elapsed since the explosion; Tick calls OnFinish once this reaches 1.0.
        /// </summary>
        protected float m_finishTicks = 0.0f;
        protected CtiGrenadeData m_data;
        protected Collider mCollider;
        protected GameObject gameObj;
        protected Rigidbody entity;

        protected PhysicMaterial grenadeMat;
        private CtiMaterialChange mMaterialChange;
        /// <summary>
        /// Static, so one successful Fire on any grenade blocks Fire on every grenade until
        /// ElapsedTime passes 2000.
        /// </summary>
        protected static CtiStopWatch s_lockTimer = new CtiStopWatch();

        private static int s_spawnSeq = 0;
        private class CtiLaunchableGrenade
        {
            public Vector3 pos;
            public Vector3 dir;
            public CtiBaseGrenade g;
        }

        private const int c_max_launchable_grenade = 256;
        /// <summary>
        /// Ring of pending launches indexed by seq % 256; for example seq 300 uses slot 44, the
        /// same slot as seq 44 and seq 556. Slot objects are created lazily and then reused.
        /// </summary>
        private static CtiLaunchableGrenade[] m_grenadesForLaunch = new CtiLaunchableGrenade[c_max_launchable_grenade];

        protected GameObject mTrail = null;

        public bool IsHanded
        {
            get { return m_state == E_GRENADE_STATE.E_STATE_HANDED; }
        }

        public CtiGrenadeData GrenadeData
        {
            get
            {
                return m_data;
            }
        }

        public GameObject gameObject
        {
            get
            {
                return gameObj;
            }
        }

        protected int syncUid;

        public int SyncUid
        {
            get
            {
                return syncUid;
            }
            set
            {
                syncUid = value;
            }
        }

        /// <summary>
        /// The getter post-increments, so each read consumes a sequence number: with s_spawnSeq at
        /// 5, a read returns 5 and leaves 6.
        /// </summary>
        public static int spawnSeq
        {
            get
            {
                return s_spawnSeq++;
            }
            set
            {
                s_spawnSeq = value;
            }
        }

        /// <summary>
        /// If the slot still holds an unlaunched grenade, Finish(0,-1000,0) is called on it first.
        /// Finish acts only on THOWN grenades, so a grenade still PENDING_THOWN is simply replaced
        /// in the slot. The new grenade is marked pending and stores the position and direction for
        /// the later launch.
        /// </summary>
        public static void AddGrenadeForLaunch(int seq, CtiBaseGrenade g, Vector3 pos, Vector3 dir)
        {
            int index = seq % c_max_launchable_grenade;
            if (m_grenadesForLaunch[index] != null)
            {
                if (m_grenadesForLaunch[index].g != null)
                {
                    m_grenadesForLaunch[index].g.Finish(new Vector3(0, -1000, 0));
                }
            }

            if (m_grenadesForLaunch[index] == null)
            {
                m_grenadesForLaunch[index] = new CtiLaunchableGrenade();
            }

            g.m_state = E_GRENADE_STATE.E_STATE_PENDING_THOWN;
            m_grenadesForLaunch[index].g = g;
            m_grenadesForLaunch[index].pos = pos;
            m_grenadesForLaunch[index].dir = dir;
        }

        /// <summary>
        /// Does nothing unless AddGrenadeForLaunch was called with a seq mapping to the same slot.
        /// The uid becomes the syncUid sent by NotifySyncData. Clearing g afterwards means a
        /// repeated call for the same seq fires nothing.
        /// </summary>
        public static void LaunchGrenade(int seq, int uid)
        {
            int index = seq % c_max_launchable_grenade;
            if (m_grenadesForLaunch[index] != null)
            {
                if (m_grenadesForLaunch[index].g != null)
                {
                    m_grenadesForLaunch[index].g.syncUid = uid;
                    m_grenadesForLaunch[index].g.InternalFire(m_grenadesForLaunch[index].pos, m_grenadesForLaunch[index].dir);
                    m_grenadesForLaunch[index].g = null;
                    Singleton<EventManager>.instance.BroadCast(EventID.EVT_THROW_GRENADE);
                }
            }
        }

        /// <summary>
        /// UnUse is called on every grenade still waiting in a slot, and the slot is emptied; the
        /// slot objects themselves stay allocated.
        /// </summary>
        public static void CleanupLaunchedGrenade()
        {
            if (m_grenadesForLaunch != null)
            {
                for (int i = 0; i < c_max_launchable_grenade; i++)
                {
                    if (m_grenadesForLaunch[i] != null)
                    {
                        if (m_grenadesForLaunch[i].g != null)
                        {
                            m_grenadesForLaunch[i].g.UnUse();
                            m_grenadesForLaunch[i].g = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Seconds since InternalFire; Tick explodes the grenade when this reaches m_data.lifeTime.
        /// </summary>
        protected float lifeTicks = 0.0f;

        protected bool isInitialized = false;

        protected CtiAbstractPlayer m_owner;

        /// <summary>
        /// False with no owner; otherwise true only when the owner's entityUid equals the host
        /// player id. This gates position sync and the backpack count.
        /// </summary>
        protected bool isHostOwned
        {
            get
            {
                return m_owner != null ? m_owner.entityUid == Singleton<CtiPlayerManager>.instance.HostPlayerID : false;
            }
        }

        /// <summary>
        /// Pool of inactive model GameObjects keyed by (int)grenadeT. Add fills it, SpawnModel
        /// drains it and ReleasePool destroys it.
        /// </summary>
        protected static Dictionary<int, List<GameObject>> modelTable = new Dictionary<int, List<GameObject>>();

        /// <summary>
        /// Takes the first pooled model for this grenade type, or precaches and spawns a new one. A
        /// missing key yields a temporary empty list that is not stored, so it only leads to a
        /// fresh spawn. With no m_data, gameObj is left unchanged.
        /// </summary>
        protected void SpawnModel()
        {
            if (m_data == null)
                return;

            int gt = (int)m_data.grenadeT;
            List<GameObject> lis;
            GameObject obj = null;

            if (modelTable.ContainsKey(gt))
            {
                lis = modelTable[gt];
            }
            else
            {
                lis = new List<GameObject>();
            }

            if (lis.Count > 0)
            {
                obj = lis[0];
                lis.RemoveAt(0);
            }
            else
            {
                m_data.Precache();
                obj = m_data.SpawnModel();
            }

            gameObj = obj;
        }

        /// <summary>
        /// Returns the model to its type's list, creating the list on first use, and deactivates
        /// it; m_data must be set because its grenadeT is read.
        /// </summary>
        protected static void Add<T>(T obj) where T : CtiBaseGrenade
        {
            if (obj != null && obj.gameObj != null)
            {
                List<GameObject> lis;
                if (modelTable.ContainsKey((int)obj.m_data.grenadeT))
                {
                    lis = modelTable[(int)obj.m_data.grenadeT];
                }
                else
                {
                    lis = new List<GameObject>();
                    modelTable.Add((int)obj.m_data.grenadeT, lis);
                }
                lis.Add(obj.gameObj);
                obj.gameObj.SetActive(false);
            }
        }

        /// <summary>
        /// Destroys every pooled model and empties the table, so the next SpawnModel of any type
        /// spawns fresh.
        /// </summary>
        public static void ReleasePool()
        {
            foreach (KeyValuePair<int, List<GameObject>> kv in modelTable)
            {
                List<GameObject> lis = kv.Value;
                for (int i = 0; i < lis.Count; i++)
                {
                    GameObject.Destroy(lis[i]);
                }
                lis.Clear();
            }
            modelTable.Clear();
        }

        /// <summary>
        /// Reused scratch stack for ChangeLayer so that walking the hierarchy does not allocate a
        /// list on each call.
        /// </summary>
        List<GameObject> childList = new List<GameObject>();

        /// <summary>
        /// Adds the view component once; its collision callback plays the bounce sound through this
        /// grenade's data.
        /// </summary>
        protected virtual void CreateView()
        {
            if (gameObj != null)
            {
                if (m_view == null)
                {
                    m_view = gameObj.AddComponent<CtiBaseGrenadeView>();
                    m_view.owner = this;
                }
            }
        }

        /// <summary>
        /// The first call (or the first after UnUse clears isInitialized) fetches a model and wires
        /// its components. Later calls only reactivate the existing object. Both paths zero the
        /// rigidbody velocities.
        /// </summary>
        void Initialize()
        {
            if (isInitialized == false)
            {
                isInitialized = true;
                SpawnModel();

                if (gameObj != null)
                {
                    // The trail stays hidden until InternalFire so it draws only during flight.
                    TrailRenderer trail = gameObj.GetComponentInChildren<TrailRenderer>();
                    if (trail != null)
                    {
                        mTrail = trail.gameObject;
                        mTrail.SetActive(false);
                    }

                }

                // Tags the model with this entity's uid and links it back to this entity.
                mWrapper = gameObj.GetComponent<ItemSpawnWrapper>();
                if (mWrapper == null)
                {
                    mWrapper = gameObj.AddComponent<ItemSpawnWrapper>();
                }
                mWrapper.uid = miUid;
                mWrapper.SetEntity(this);

                mMaterialChange = gameObj.GetComponent<CtiMaterialChange>();

                CreateView();

                // Kinematic until InternalFire, so the body follows its parent or assigned
                // position instead of simulating.
                entity = gameObj.GetComponent<Rigidbody>();
                if (entity == null)
                    entity = gameObj.AddComponent<Rigidbody>();
                entity.isKinematic = true;

                // Collider.material returns this collider's own material instance, so the
                // bounciness and friction written in InternalFire affect only this grenade.
                mCollider = gameObj.GetComponent<Collider>();
                if (mCollider != null)
                {
                    grenadeMat = mCollider.material;
                }

                OnInitialized();
            }
            else
            {
                gameObj.SetActive(true);
            }
            // Clears motion left over from a pooled or previous use.
            if (entity != null)
            {
                entity.velocity = Vector3.zero;
                entity.angularVelocity = Vector3.zero;
            }
        }

        protected abstract void Explode(Vector3 point);

        protected virtual void OnInitialized()
        {

        }

        /// <summary>
        /// Runs only while registered with CtiPhysics, between InternalFire and UnUse. With
        /// lifeTime 3 and deltaTime 0.02, it explodes after about 150 ticks. The host owner sends a
        /// position sync on every thrown tick.
        /// </summary>
        public override void Tick(float deltaTime)
        {
            if (m_state == E_GRENADE_STATE.E_STATE_THOWN)
            {
                lifeTicks += deltaTime;
                if (isHostOwned)
                {
                    NotifySyncData();
                }

                if (lifeTicks >= m_data.lifeTime)
                {
                    Explode(entity.transform.position);
                    m_state = E_GRENADE_STATE.E_STATE_FINISH;
                    m_finishTicks = 0f;
                }
            }
            else if (m_state == E_GRENADE_STATE.E_STATE_FINISH)
            {
                m_finishTicks += deltaTime;
                if (m_finishTicks >= 1.0f)
                    OnFinish();
            }
        }

        /// <summary>
        /// Detonates early at the given point, such as on impact; it is ignored unless the grenade
        /// is in flight. Moving to FINISH stops Tick from exploding it again.
        /// </summary>
        public void Finish(Vector3 point)
        {
            if (m_state == E_GRENADE_STATE.E_STATE_THOWN)
            {
                Explode(point);
                m_state = E_GRENADE_STATE.E_STATE_FINISH;
                m_finishTicks = 0f;
            }
        }

        /// <summary>
        /// Only NormalFragGrenade maps to a class; any other type, or null data, returns null
        /// without spawning.
        /// </summary>
        public static CtiBaseGrenade Create(int uid, CtiGrenadeData data, Vector3 position)
        {
            CtiBaseGrenade obj = null;
            if (data != null)
            {
                switch (data.grenadeT)
                {
                    case S_GrenadeType.NormalFragGrenade:
                        obj = new CtiFragGrenade();
                        break;
              
                }

                if (obj != null)
                    obj.Spawn(uid, data, position);
            }

            return obj;
        }

        /// <summary>
        /// itemData must be a CtiGrenadeData, because its rid is read straight after the cast.
        /// Position is applied after Initialize has ensured a model exists.
        /// </summary>
        public override void Spawn(int uid, ItemData itemData, Vector3 pos)
        {
            CtiGrenadeData data = itemData as CtiGrenadeData;
            m_data = data;

            miRid = data.rid;
            miUid = uid;

            Initialize();
            gameObj.transform.position = pos;
        }

        public void FireRemote(Vector3 position, Vector3 dir)
        {
            InternalFire(position, dir);
        }

        /// <summary>
        /// Requests a throw rather than performing it, and returns false during the shared lockout
        /// (broadcasting an error), without data, or when not HANDED. On success it restarts the
        /// lockout, queues the local event and registers itself with the owner, so m_owner must be
        /// set.
        /// </summary>
        public bool Fire(Vector3 position, Vector3 dir)
        {
            if (s_lockTimer.isStarted)
            {
                if (s_lockTimer.ElapsedTime() < 2000)
                {
                    Singleton<EventManager>.instance.BroadCast<int>(EventID.BattleWrongNotify, Singleton<StaticDataManager>.instance.GetGameConfig().ErrorMapping.Value.UnableToAct);
                    return false;
                }
            }

            if (m_data != null)
            {
                if (m_state == E_GRENADE_STATE.E_STATE_HANDED)
                {
                    s_lockTimer.Reset();
                    s_lockTimer.Start();
                 
                    CtiClientEvent cEvent = Singleton<SmartReferencePool>.instance.Fetch<CtiClientEvent>(32, 4);
                    cEvent.eventID = 25;
                    cEvent.Set<Vector3>("position", position);
                    cEvent.Set<Vector3>("dir", dir);
                    // The model's instance id lets ProcessEvent recognise which grenade the event
                    // belongs to.
                    int instanceID = gameObj.GetInstanceID();
                    cEvent.Set<int>("sender", instanceID);
                    // Reading spawnSeq consumes the number, so every accepted throw gets its own
                    // launch slot until the counter wraps past 256.
                    int seq = spawnSeq;
                    cEvent.Set<int>("seq", seq);

                    CtiLocalEventService.SubmitLocalEvent(cEvent);
                    
                    m_owner.AddOwnedObject(this);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Order matters: state first, then unparenting from the owner's back, then switching to a
        /// solid, non-kinematic body. The impulse is dir*impluse; with a unit dir, impluse 10 and
        /// mass 0.5, the velocity change is 20.
        /// </summary>
        protected void InternalFire(Vector3 position, Vector3 dir)
        {
            m_state = E_GRENADE_STATE.E_STATE_THOWN;
            if (m_owner != null && m_owner.entityHandler != null && m_owner.entityHandler.AnimatorHandler != null)
                m_owner.entityHandler.AnimatorHandler.Attack();
            Detach();

            if (gameObj != null)
            {
                if (!gameObj.activeSelf)
                    gameObj.SetActive(true);
                gameObj.transform.position = position;

                entity.drag = m_data.drag;
                entity.angularDrag = m_data.angluarDrag;
                entity.mass = m_data.mass;

                entity.isKinematic = false;

                mCollider.enabled = true;
                mCollider.isTrigger = false;

                // Puts the model and all its children on layer 20, the same layer used while held.
                ChangeLayer(true);

                if (grenadeMat != null)
                {
                    grenadeMat.bounciness = m_data.bounciness;
                    grenadeMat.staticFriction = m_data.staticFriction;
                    grenadeMat.dynamicFriction = m_data.dynamicFriction;
                }

                if (mTrail != null)
                {
                    mTrail.SetActive(true);
                }

                lifeTicks = 0.0f;
                entity.AddForce(dir * m_data.impluse, ForceMode.Impulse);

                // Registering these callbacks is what makes Tick run during flight; UnUse removes
                // them.
                CtiPhysics.instance().AddFrameTickableObj(FrameTick);
                CtiPhysics.instance().AddTickableObj(Tick);
            }
        }

        /// <summary>
        /// Handles only event 25 whose sender matches this grenade's model, queueing it under the
        /// event's seq. The throw itself waits for LaunchGrenade with the same seq.
        /// </summary>
        public override bool ProcessEvent(CtiClientEvent e)
        {
            if (e.eventID == 25)
            {
                int sender = e.Get<int>("sender");
                if (gameObj != null)
                {
                    if (sender == gameObj.GetInstanceID())
                    {
                        int seq = e.Get<int>("seq");
                        Vector3 pos = e.Get<Vector3>("position");
                        Vector3 dir = e.Get<Vector3>("dir");
                        AddGrenadeForLaunch(seq, this, pos, dir);

                        return true;
                    }
                }
            }

            return false;
        }

        protected virtual void NotifySyncData()
        {
            if (gameObj != null && gameObj)
            {
                Singleton<CtiCommoncmd>.instance.SyncGrenade(syncUid, gameObj.transform.position);
            }
        }

        /// <summary>
        /// Resets the grenade to an idle NONE state, clears syncUid, makes the body kinematic,
        /// stops ticking and detaches from the owner. Clearing isInitialized makes the next
        /// Initialize take its full setup path again.
        /// </summary>
        public override void UnUse()
        {
            if (gameObj != null)
            {
                gameObj.SetActive(false);
            }
            if (mTrail != null)
            {
                mTrail.SetActive(false);
            }
            m_state = E_GRENADE_STATE.E_STATE_NONE;
            syncUid = 0;
            if (entity != null)
            {
                entity.isKinematic = true;
            }

            CtiPhysics.instance().RemoveFrameTickableObj(FrameTick);
            CtiPhysics.instance().RemoveTickableObj(Tick);

            if (m_owner != null)
            {
                m_owner.RemoveOwnedObject(this);
            }
            m_owner = null;
            isInitialized = false;
        }

        /// <summary>
        /// Places the grenade in the world with an enabled trigger collider, the ground material
        /// and layer 29, unparented and with its fuse counter reset.
        /// </summary>
        public override void OnUse(int uid, Vector3 pos)
        {
            if (gameObj != null)
            {
                gameObj.SetActive(true);
                gameObj.transform.position = pos;
            }

            ChangeMaterial(CtiMaterialChange.E_STATE.E_ONGROUND);
            if (mCollider != null)
            {
                mCollider.enabled = true;
                mCollider.isTrigger = true;
            }

            base.OnUse(uid, pos);
            ChangeLayer(false);
            if (gameObj != null)
            {
                gameObj.transform.parent = null;
            }
            lifeTicks = 0.0f;
        }

        /// <summary>
        /// Walks the whole hierarchy depth-first, using childList as a stack, so the root and every
        /// descendant get layer 20 when flag is true and 29 when false.
        /// </summary>
        public void ChangeLayer(bool flag)
        {
            childList.Clear();
            if (gameObject != null)
            {
                childList.Add(gameObject);
                while (childList.Count > 0)
                {
                    GameObject item = childList[childList.Count - 1];
                    childList.RemoveAt(childList.Count - 1);
                    if (item != null)
                    {
                        for (int i = 0; i < item.transform.childCount; i++)
                        {
                            childList.Add(item.transform.GetChild(i).gameObject);
                        }

                        if (flag)
                        {
                            item.layer = 20;
                        }
                        else
                        {
                            item.layer = 29;
                        }
                    }
                }
            }
        }

        public void ChangeMaterial(CtiMaterialChange.E_STATE eState)
        {
            if (mMaterialChange != null)
            {
                mMaterialChange.ChangeMaterial(eState);
            }
        }

        private void OnFinish()
        {
            Singleton<ItemDataManager>.instance.RecycleRid(this);
        }

        /// <summary>
        /// Parents the model to the owner's BACK attach point with zero local offset and rotation;
        /// m_owner must be set.
        /// </summary>
        protected void Attach()
        {
            if (gameObj != null)
            {
                gameObj.transform.parent = m_owner.entityAttachPoint.GetAttachPoint(E_ATTACH_POINT_TYPE.BACK);
                gameObj.transform.localPosition = Vector3.zero;
                gameObj.transform.localRotation = Quaternion.identity;
            }
        }

        protected void Detach()
        {
            if (gameObj != null)
            {
                gameObj.transform.parent = null;
            }
        }

        /// <summary>
        /// While held, the collider is disabled and the model sits on the owner's back with the
        /// in-hand material.
        /// </summary>
        public override void PickUp(CtiAbstractPlayer player)
        {
            base.PickUp(player);
            m_owner = player;
            ChangeLayer(true);
            if (mCollider != null)
            {
                mCollider.enabled = false;
            }

            m_state = E_GRENADE_STATE.E_STATE_HANDED;

            ChangeMaterial(CtiMaterialChange.E_STATE.E_ONHAND);
            Attach();

            if (gameObj != null)
            {
                gameObj.SetActive(true);
            }
        }

        /// <summary>
        /// Hides the model without clearing the owner; Drop still accepts a hidden grenade because
        /// it is NONE and has a model.
        /// </summary>
        public void Hide()
        {
            m_state = E_GRENADE_STATE.E_STATE_NONE;
            gameObj.SetActive(false);
        }
        
        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this runs for HANDED, or for NONE with a model;
        /// pending, thrown and finished grenades are ignored. offset is used as the world position.
        /// </summary>
        public override void Drop(Vector3 offset)
        {
            if (m_state == E_GRENADE_STATE.E_STATE_HANDED || gameObj != null && m_state == E_GRENADE_STATE.E_STATE_NONE)
            {
                base.Drop(offset);
                m_owner = null;
                m_state = E_GRENADE_STATE.E_STATE_NONE;
                
                Detach();

                Singleton<ItemDataManager>.instance.RecycleRid(this);
                mCollider.enabled = true;
                if (gameObj != null)
                {
                    gameObj.transform.position = offset;
                    gameObj.transform.parent = null;
                }
            }
        }

        public void SetOwner(CtiAbstractPlayer player)
        {
            m_owner = player;
        }

        /// <summary>
        /// For the host's grenades, this takes the count of the last backpack entry with this rid,
        /// or 0 when none matches.
        /// </summary>
        private void OnBackPackUpdate(ProxyModelUpdateEvent e)
        {
            if (isHostOwned)
            {
                Dictionary<int, ItemPM>.Enumerator enumerator = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightPlayerPM().backpack.items.GetEnumerator();

                bool find = false;
                while (enumerator.MoveNext())
                {
                    if (enumerator.Current.Value.rid == miRid)
                    {
                        miCount = enumerator.Current.Value.count;
                        find = true;
                    }
                }

                if (!find)
                {
                    miCount = 0;
                }
            }
        }
    }

    /// <summary>
    /// Unity raises OnCollisionEnter only for non-trigger contacts, so bounce sounds play while the
    /// grenade is thrown, not while it lies on the ground as a trigger.
    /// </summary>
    public class CtiBaseGrenadeView : MonoBehaviour
    {
        public CtiBaseGrenade owner;

        private void OnCollisionEnter()
        {
            if (owner != null)
            {
                owner.GrenadeData.PlayBounceSE(gameObject.transform);
            }
        }
    }
}
