/*
 * Builds and runs a vehicle entity. CtiVehicle.Attach creates its parts once, in a fixed order:
 * body model, attach points, weapon module, wrapper, a data sheet filled from static Titan or
 * vehicle data, activity and CtiSimpleTargeting; it then walks the transform tree to register hit
 * colliders. Tick and FrameTick forward to the activity and targeting, and FrameTick copies the
 * transform and motion state into the entity handler. AOI visibility, sync state and vehicle state
 * are pushed in through property setters, and CtiVehicleAttachPoint resolves attach slots through
 * a GameObjectInventory on the vehicle's transform.
 */
using System.Collections.Generic;
using UnityEngine;

using Chiji;
using Chiji.Game;
using Chiji.Game.Data;
using Chiji.Game.Entity;
using Chiji.Game.Weapon;
using Chiji.Network;
using Chiji.Sound;
using Chiji.Util;
using io.dranonix.chiji.fbs;

namespace Chiji.Game.Player
{
    /// <summary>
    /// Maps an attach index to a transform through the GameObjectInventory on the owner's cached
    /// transform.
    /// </summary>
    public class CtiVehicleAttachPoint : IEntityAttachPoint
    {
        public CtiVehicleAttachPoint(IEntity owner)
        {
            m_master = owner;
        }

        public IEntity master
        {
            get { return m_master; }
        }

        /// <summary>
        /// Returns null when there is no owner, no inventory component or no object at the index.
        /// The component is looked up again on each call until one is found, and cached from then
        /// on.
        /// </summary>
        public Transform GetAttachPoint(int index)
        {
            if (m_master != null)
            {
                if (m_cachedInv == null)
                {
                    m_cachedInv = m_master.cachedTrans.GetComponent<GameObjectInventory>();
                }

                if (m_cachedInv != null)
                {
                    var obj = m_cachedInv.Get(index);
                    if (obj != null)
                    {
                        return obj.transform;
                    }
                }
            }
            return null;
        }

        GameObjectInventory m_cachedInv = null;
        IEntity m_master = null;
    }

    public class CtiVehicle : CtiAbstractPlayer
    {
        protected EVehicleState m_entityState = EVehicleState.E_VEHICLE_ST_NONE;
        protected SyncEntityState _syncState;

        public CtiVehicle()
        {
        }

        /// <summary>
        /// Only the player controller decides; a vehicle without one never needs a snapshot.
        /// </summary>
        public override bool NeedSaveSnapshot()
        {
            if ((null != playerController) && (playerController.IsNeedSaveSnapshot()))
            {
                return true;
            }
            return false;
        }

        public override SyncEntityState syncState
        {
            get{ return _syncState; }
            // InitialSync runs only when the state changes, and before the new value is stored, so
            // setting the same state twice triggers it once.
            set
            {
                if (_syncState != value)
                    playerController.InitialSync(value);
                _syncState = value;
            }
        }

        // AOI list.
        public override bool InAOI
        {
            // Only a change from outside to inside the AOI asks the activity for an initial
            // snapshot; leaving, or setting true again, does not. The entity sleeps whenever it is
            // outside, and the handler and controller objects are toggled only when their active
            // state differs.
            set
            {
                if (!mbInAOI && value)
                {
                    m_entityActivity.initalSnapShot = true;
                }
                mbInAOI = value;
                isSleep = !value;

                // SetActive.
                if (m_entityHandler != null && m_entityHandler.gameObject.activeSelf != mbInAOI)
                {
                    m_entityHandler.gameObject.SetActive(mbInAOI);
                }
                if (null != playerController && playerController.gameObject.activeSelf != mbInAOI)
                {
                    playerController.gameObject.SetActive(mbInAOI);
                }
            }
            get
            {
                return mbInAOI;
            }
        }

        // Player state.
        public override EPlayerState playerState
        {
            // Vehicles carry no player state: the getter always returns E_PLAYER_ST_NONE and the
            // setter discards the value.
            get
            {
                return EPlayerState.E_PLAYER_ST_NONE;
            }
            set
            {
            }
        }

        public override EVehicleState vehicleState
        {
            get
            {
                return m_entityState;
            }
            // Setting the destroyed state calls DestroyCar on a CtiVehicleActivity before
            // m_entityState changes, passing true only when the vehicle is in the AOI and its
            // previous state was not NONE, so a vehicle first seen already destroyed passes false.
            set
            {
                if (EVehicleState.E_VEHICLE_ST_DSTROYED == value
                    && entityActivity is CtiVehicleActivity)
                {
                    (entityActivity as CtiVehicleActivity).DestroyCar(InAOI && m_entityState != EVehicleState.E_VEHICLE_ST_NONE);
                }

                m_entityState = value;
            }
        }

        protected override IEntityActivity CreateActivity()
        {
            return new CtiVehicleActivity(this);
        }

        /// <summary>
        /// Reads m_rid, so Attach must set it first. Titan data is used when found; otherwise
        /// vehicle data is tried, and if neither exists the sheet keeps its defaults.
        /// </summary>
        protected override IEntityDataSheet CreateDataSheet()
        {
            RenbetixVehicleData data = new RenbetixVehicleData(this);
            TitanInfo info = new TitanInfo();
            if (Singleton<Chiji.Game.Data.StaticDataManager>.instance.getTitanInfo(m_rid, out info))
            {
                // Current and maximum values start equal, so a new vehicle has full health and
                // shield.
                data.Hp = info.Hp;
                data.MaxHp = info.Hp;

                data.Shield = info.Shield;
                data.MaxShield = info.Shield;

                data.baseRunVelocity = info.Speed;

                // The muzzle offset is only set when the Titan record carries one.
                if (info.MuzzleOffset.HasValue)
                {
                    data.muzzleOffset = new Vector3(info.MuzzleOffset.Value.X, info.MuzzleOffset.Value.Y, info.MuzzleOffset.Value.Z);
                }
            }
            else
            {
                io.dranonix.chiji.fbs.VehicleInfo extInfo = new io.dranonix.chiji.fbs.VehicleInfo();
                if (Singleton<Chiji.Game.Data.StaticDataManager>.instance.getVehicleInfo(m_rid, out extInfo))
                {
                    data.baseRunVelocity = extInfo.MaxVelocity;

                    data.Hp = extInfo.Hp;
                    data.MaxHp = extInfo.Hp;
                }
            }
            return data;
        }

        /// <summary>
        /// Reuses a CtiEntityWrapper already on cachedObject and binds it to this vehicle; none is
        /// added, so without one the result is null.
        /// </summary>
        protected override CtiEntityWrapper CreateEntityWrapper()
        {
            if (null != cachedObject && cachedObject.GetComponent<CtiEntityWrapper>())
            {
                CtiEntityWrapper wrapper = cachedObject.GetComponent<CtiEntityWrapper>();
                wrapper.SetEntity(this);
                return wrapper;
            }
            return null;
        }

        protected override IEntityTargeting CreateTargeting()
        {
            return new CtiSimpleTargeting(this);
        }

        protected override IEntityAttachPoint CreateEntityAttachPoint()
        {
            return new CtiVehicleAttachPoint(this);
        }

        public override void Tick(float deltaTime)
        {
            if (null != m_entityActivity)
            {
                m_entityActivity.Tick(deltaTime);
            }

            if (null != m_entityTargeting)
            {
                m_entityTargeting.Tick(deltaTime);
            }
        }

        /// <summary>
        /// The activity ticks before its state is read, so the handler gets this frame's motion
        /// state and velocity.
        /// </summary>
        public override void FrameTick(float deltaTime)
        {
            if (null != m_entityActivity)
            {
                m_entityActivity.FrameTick(deltaTime);
            }

            if (null != m_entityTargeting)
            {
                m_entityTargeting.FrameTick(deltaTime);
            }

            // Synchronize entity data with hardware data.
            if (m_entityHandler != null)
            {
                m_entityHandler.Position = m_cachedTrans.position;
                m_entityHandler.Rotation = m_cachedTrans.rotation;
                m_entityHandler.MotionState = m_entityActivity.motionState;
                m_entityHandler.CurrentVelocity = m_entityActivity.currentVelocity;
            }
        }

        /// <summary>
        /// May be called more than once: game state, transform and rid are refreshed each time, but
        /// the body, components and hit colliders are built only on the first call.
        /// </summary>
        public override void Attach(Transform trans, EntityAttachableData attachData)
        {
            m_gameState = EPlayerGameState.E_PLAYER_GS_IN_GAME;

            m_cachedTrans = trans;
            if (null != attachData)
            {
                m_rid = attachData.rid;
            }

            if (!m_compCreated)
            {
                if (attachData != null
                    && !string.IsNullOrEmpty(attachData.bodyModules))
                {
                    GameObject prefab = Singleton<SA.Common.ResourceManager>.instance.GetPrefab(attachData.bodyModules, false);
                    // The body model is parented under the attach transform with zero local
                    // position and rotation.
                    GameObject body = (GameObject)GameObject.Instantiate(prefab, m_cachedTrans);
                    body.transform.localPosition = Vector3.zero;
                    body.transform.localEulerAngles = Vector3.zero;
                }
                m_compCreated = true;

                // Order matters: the data sheet reads m_rid, and the hit collect components below
                // take m_entityWrapper as owner, so the wrapper must exist before the tree walk.
                m_entityAttachPoint = CreateEntityAttachPoint();
                CreateWeaponSystem(attachData);
                m_entityWrapper = CreateEntityWrapper();
                m_entityDataSheet = CreateDataSheet();
                m_entityActivity = CreateActivity();
                m_entityTargeting = CreateTargeting();

                // set hit collect
                if (trans != null)
                {
                    // Breadth-first walk over the whole hierarchy, root included, using the list
                    // as a queue.
                    List<Transform> transStack = new List<Transform>();
                    transStack.Add(trans);
                    // Only colliders on the RemoteCollider, Vehicle or Player layers are
                    // registered.
                    int colliderLayerMask = (1 << UnityEngine.LayerMask.NameToLayer("RemoteCollider"))
                                            | (1 << UnityEngine.LayerMask.NameToLayer("Vehicle"))
                                            | (1 << UnityEngine.LayerMask.NameToLayer("Player"));
                    while (transStack.Count > 0)
                    {
                        Transform child = transStack[0];
                        transStack.RemoveAt(0);

                        Collider col = child.GetComponent<Collider>();
                        if (null != col && ((1 << col.gameObject.layer) & colliderLayerMask) != 0)
                        {
                            // Each matching collider is registered with the player manager under
                            // this vehicle's uid and gets a CtiEntityHitCollect owned by the
                            // wrapper; trigger colliders also get a CtiCollisionHitResponse.
                            Singleton<CtiPlayerManager>.instance.RegisterCollide(
                                col,
                                entityUid
                            );

                            CtiEntityHitCollect hitCollect = child.gameObject.AddComponent<CtiEntityHitCollect>();
                            hitCollect.Owner = m_entityWrapper;
                            if (col.isTrigger)
                            {
                                child.gameObject.AddComponent<CtiCollisionHitResponse>();
                            }
                        }

                        for (int i = 0; i < child.childCount; ++i)
                        {
                            transStack.Add(child.GetChild(i));
                        }
                    }

                    // In Titan mode a name bar for the vehicle's driver is added, unless the
                    // driver is the host player.
                    if (CtiUtility.IsTitanMode())
                    {
                        int uid = CtiUtility.GetVehicleDriver(m_playerUid);
                        if (uid != Singleton<CtiPlayerManager>.instance.HostPlayerID)
                        {
                            ActorNameBar.CreateTo(trans, uid, false);
                        }
                    }
                }

                m_colliders = new CtiCollider[3];

                // An optional AutoPickCollider child gets a TitanAutoPick bound to this uid and
                // data sheet.
                Transform autoPickCollider = trans.Find("AutoPickCollider");
                if (null != autoPickCollider)
                {
                    TitanAutoPick collider = autoPickCollider.gameObject.AddComponent<TitanAutoPick>();
                    collider.Init(this.entityUid, m_entityDataSheet);
                }
            }
        }

        /// <summary>
        /// The weapon module is always created, even without attach data; slots and weapons are
        /// only set up when the proxy model holds an entry for this vehicle's uid.
        /// </summary>
        protected override void CreateWeaponSystem(EntityAttachableData attachData)
        {
            m_weaponModule = new CtiVehicleWeaponModule(this);
            if (attachData == null)
            {
                return;
            }

            if (attachData.weaponModules != null)
            {
                List<EntityWeaponSlot.Initializer> initList = new List<EntityWeaponSlot.Initializer>();
                List<CtiBaseCombatWeapon> weaponList = new List<CtiBaseCombatWeapon>();

                cache.proxy_model.FightVehiclePM vehicle = null;
                bool bFind = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().vehicles.TryGetValue(entityUid, out vehicle);
                if (bFind)
                {
                    // Modules without firearm data are skipped, and the proxy weapon slot is read
                    // at the same index i as the module.
                    for (int i = 0; i < attachData.weaponModules.Length; ++i)
                    {
                        EntityWeaponSlot.Initializer initItem = new EntityWeaponSlot.Initializer();

                        TitanFirearm firearmInfo = new TitanFirearm();
                        if (Singleton<Chiji.Game.Data.StaticDataManager>.instance.getTitanFirearm(attachData.weaponModules[i], out firearmInfo))
                        {
                            cache.proxy_model.FightVehicleWeaponPM weapon = vehicle.weaponSlot[i];

                            initItem.firearmType = firearmInfo.FirearmsType;
                            initItem.slotT = EntityWeaponSlot.ESlotType.e_Slot_Specified_Weapon;
                            // Every slot is a fixed slot holding one specified weapon.
                            initItem.creator = CtiFixedEntityWeaponSlot.Create;

                            initList.Add(initItem);

                            // The item is spawned with the uid from the proxy slot and the
                            // firearm's rid.
                            CtiTitanHotWeapon weapon1 = Singleton<Chiji.Game.Data.ItemDataManager>.instance.SpawnItem(weapon.uid, firearmInfo.Rid, 1) as CtiTitanHotWeapon;
                            weaponList.Add(weapon1);
                        }
                    }

                    // Slots are initialized before any weapon is mounted. Mount indices count only
                    // the weapons that were spawned, so a skipped module shifts the later weapons
                    // down by one.
                    m_weaponModule.Initialize(initList);
                    for (int i = 0; i < weaponList.Count; ++i)
                    {
                        weaponList[i].PickUp(this);
                        m_weaponModule.MountWeapon(i, weaponList[i]);

                        // The weapon whose index equals the proxy's activeWeapon becomes current;
                        // all others are holstered.
                        if (bFind)
                        {
                            if (vehicle.activeWeapon == i)
                            {
                                m_weaponModule.ChangeWeapon(i);
                            }
                            else
                            {
                                m_weaponModule.Holster(i);
                            }
                        }
                    }
                }
            }
        }

    }
}
