/*
 * Keeps a catalog of item definitions keyed by resource id (rid) and the live item entities of a
 * battle keyed by unique id (uid). Parse reads every item table from StaticDataManager once into
 * ItemDataCtx records, then lets weapons link their components. SpawnItem turns a rid into an
 * entity of the matching class, registers it by uid and parents its wrapper under a spawn point
 * found through the scene's ItemSpawnManager. SyncItemEnitiy reconciles the live map with the
 * fight scene proxy model, reusing entities from two recycle pools (by rid, or by uid for hot
 * weapons), then rebuilds parcels.
 */
using Chiji.Game.Weapon;
using System.Collections.Generic;
using UnityEngine;
using io.dranonix.chiji_protocol;
using io.dranonix.chiji.fbs;
using Io.Dranonix.ChijiProtocol.Pb;
using Chiji.cache.proxy_model;
using System;
using Vec3 = io.dranonix.chiji_protocol.Vec3;

namespace Chiji.Game.Data
{
    public class ItemDataManager : Singleton<ItemDataManager>
    {
        /// <summary>
        /// Display order of item types, read by GetItemTypeWeight as an index: packages sort first
        /// (0) and grenades last (6). E_TITAN_WEAPON and NONE are absent and fall back to
        /// Int32.MaxValue.
        /// </summary>
        private static readonly E_TYPE[] itemWeightArray = { E_TYPE.E_PACKAGE, E_TYPE.E_SUPPLY, E_TYPE.E_WEAPON_COMPONENT, E_TYPE.E_WEAPON, E_TYPE.E_EQUIPMENT, E_TYPE.E_AMMO, E_TYPE.E_GRENADE };
        /// <summary>
        /// Cached lazily by GetItemSpawnManager and stays null until a GameObject tagged
        /// ItemSpawnManage exists, so every caller re-checks it.
        /// </summary>
        private ItemSpawnManager mItemSpawnManager;
        /// <summary>
        /// Guards Parse so the tables are read once; a second read would hit Dictionary.Add with
        /// rids already present.
        /// </summary>
        private bool mbInit = false;
        /// <summary>
        /// Minimum (x) and maximum (y) distance from the drop point at which SpawnBulletRid
        /// scatters bullet items.
        /// </summary>
        private static readonly Vector2 mfBulletRadius = new Vector2(0.2f, 1f);
        public enum E_STATE
        {
            E_ONGROUND,
            E_PICKUP,
        }
        public enum E_TYPE
        {
            E_WEAPON,
            E_AMMO,
            E_WEAPON_COMPONENT,
            E_SUPPLY,
            E_EQUIPMENT,
            E_PACKAGE,
            E_GRENADE,
            E_TITAN_WEAPON,
            NONE = -1,
        }
        public enum E_TITAN_WEAPON_TYPE { E_GATLING_TITAN = 11 } // a titan gun's firearmsType: the gatling is FirearmsType.ASSAULT_RIFLE, the other (the cannon) is not

        /// <summary>
        /// Static definition of one item: its category, rid, localized name and the parsed data
        /// object that SpawnItem passes to the entity's Spawn.
        /// </summary>
        public class ItemDataCtx
        {
            public E_TYPE meType;
            public int mRId;
            public string msName;
            public ItemData mData;
        }

        /// <summary>
        /// Catalog filled only by the Parse methods. Keys are rids and must be unique across all
        /// tables, because each Parse method uses Add.
        /// </summary>
        private Dictionary<int, ItemDataCtx> mItemDataMap = new Dictionary<int, ItemDataCtx>();
		/// <summary>
		/// Live entities in the scene keyed by uid. SyncItemEnitiy replaces the whole dictionary
		/// object, so a reference held across a sync points at the old map.
		/// </summary>
		public Dictionary<int, ItemEntity> mItemEntityMap = new Dictionary<int, ItemEntity>();
        /// <summary>
        /// 回收数据，(EntityRID,Entity)
        /// </summary>
        private Dictionary<int, Stack<ItemEntity>> mRecycleItemRid = new Dictionary<int, Stack<ItemEntity>>();
        /// <summary>
        // 回收数据,(EntityUID,Entity)
        /// </summary>
        private Dictionary<int, ItemEntity> mRecycleItemUid = new Dictionary<int, ItemEntity>();

        /// <summary>
        /// Maps a BulletType value to an ammo rid; SpawnBullet uses it to find the ammo for a
        /// weapon's meAmmo1Type.
        /// </summary>
        public Dictionary<int, int> mBulletType2Rid = new Dictionary<int, int>();


		/// <summary>
		/// Returns the spawn manager's own transform, which SpawnItem uses as the fallback parent
		/// when no spawn point matches a uid.
		/// </summary>
		public Transform GetItemSpawnManagerTrm()
		{
			GetItemSpawnManager();
			if (mItemSpawnManager != null) {
				return mItemSpawnManager.transform;
			}
			return null;
		}

        /// <summary>
        /// Linear search by position. For example, E_WEAPON sits at index 3 and returns 3, while
        /// E_TITAN_WEAPON is not found and returns Int32.MaxValue, sorting after every listed type.
        /// </summary>
        public int GetItemTypeWeight(E_TYPE type)
        {
            for (int i = 0; i < itemWeightArray.Length; ++i)
            {
                if ( itemWeightArray[i]==type )
                {
                    return i;
                }
            }
            return Int32.MaxValue;
        }

        /// <summary>
        /// Returns NONE for rids missing from the catalog without logging, unlike GetItem.
        /// </summary>
        public E_TYPE GetItemTypeFromRid(int rid)
        {
            if (mItemDataMap.ContainsKey(rid))
            {
                return mItemDataMap[rid].meType;
            }
            return E_TYPE.NONE;
        }

		/// <summary>
		/// Each Parse method builds one ItemDataCtx with the matching data subclass, reads the
		/// table row into it, localizes the title and stores it under rid. Dictionary.Add throws if
		/// the rid is already present.
		/// </summary>
		public void ParseWeapon(int rid, Firearms weapon)
		{
			ItemDataCtx ctx = new ItemDataCtx();
			ctx.meType = E_TYPE.E_WEAPON;
			ctx.mRId = rid;
			ctx.mData = new CtiWeaponData();
			ctx.mData.Read(weapon);
			ctx.msName = Singleton<StaticDataManager>.instance.GetLocalizationText(weapon.Title);
			mItemDataMap.Add(rid,ctx);
		}
		public void ParseWeaponComponent(int rid, FirearmsAccessories weaponAcc)
		{
			ItemDataCtx ctx = new ItemDataCtx();
			ctx.meType = E_TYPE.E_WEAPON_COMPONENT;
			ctx.mRId = rid;
			ctx.mData = new CtiWeaponComponentData();
			ctx.mData.Read(weaponAcc);
			ctx.msName = Singleton<StaticDataManager>.instance.GetLocalizationText(weaponAcc.Title);
			mItemDataMap.Add(rid, ctx);
		}
		public void ParseAmmo(int rid, Bullet bb)
		{
			ItemDataCtx ctx = new ItemDataCtx();
			ctx.meType = E_TYPE.E_AMMO;
			ctx.mRId = rid;
			ctx.mData = new CtiAmmoData();
			ctx.mData.Read(bb);
			ctx.msName = Singleton<StaticDataManager>.instance.GetLocalizationText(bb.Title);
			mItemDataMap.Add(rid, ctx);
            BulletType bbType = (BulletType)bb.BulletType;
            // Only the first ammo rid seen for each bullet type is kept, so later rows with the
            // same type do not change which rid SpawnBullet drops.
            if (!mBulletType2Rid.ContainsKey((int)bbType))
            {
                mBulletType2Rid.Add((int)bbType, rid);
            }
		}
		public void ParseSupply(int rid, Supply bb)
		{
			ItemDataCtx ctx = new ItemDataCtx();
			ctx.meType = E_TYPE.E_SUPPLY;
			ctx.mRId = rid;
			ctx.mData = new CtiSupplyData();
			ctx.mData.Read(bb);
			ctx.msName = Singleton<StaticDataManager>.instance.GetLocalizationText(bb.Title);
			mItemDataMap.Add(rid, ctx);
		}
        public void ParseEquipment(int rid, Equipment bb)
        {
            ItemDataCtx ctx = new ItemDataCtx();
            ctx.meType = E_TYPE.E_EQUIPMENT;
            ctx.mRId = rid;
            ctx.mData = new CtiEquipmentDataBase();
            ctx.mData.Read(bb);
            ctx.msName = Singleton<StaticDataManager>.instance.GetLocalizationText(bb.Title);
            mItemDataMap.Add(rid, ctx);
        }
        public void ParsePackage(int rid, Package bb)
        {
            ItemDataCtx ctx = new ItemDataCtx();
            ctx.meType = E_TYPE.E_PACKAGE;
            ctx.mRId = rid;
            ctx.mData = new CtiPackageData();
            ctx.mData.Read(bb);
            ctx.msName = Singleton<StaticDataManager>.instance.GetLocalizationText(bb.Title);
            (ctx.mData as CtiPackageData).Precache();
            mItemDataMap.Add(rid, ctx);
        }
        public void ParseGrenade(int rid, Grenade obj)
        {
            ItemDataCtx ctx = new ItemDataCtx();
            ctx.meType = E_TYPE.E_GRENADE;
            ctx.mRId = rid;
            ctx.mData = new CtiGrenadeData();
            ctx.mData.Read(obj);
            ctx.msName = Singleton<StaticDataManager>.instance.GetLocalizationText(obj.Title);
            mItemDataMap.Add(rid, ctx);
        }
        public void ParseTitanWeapon(int rid, TitanFirearm obj)
        {
            ItemDataCtx ctx = new ItemDataCtx();
            ctx.meType = E_TYPE.E_TITAN_WEAPON;
            ctx.mRId = rid;
            ctx.mData = new CtiTitanWeaponData();
            ctx.mData.Read(obj);
            // Titan rows carry their title inside the nested Res value rather than on the row
            // itself.
            ctx.msName = Singleton<StaticDataManager>.instance.GetLocalizationText(obj.Res.Value.Title);
            mItemDataMap.Add(rid, ctx);
        }
		/// <summary>
		/// Logs and returns null for an unknown rid, so callers must check the result before
		/// reading meType or mData.
		/// </summary>
		public ItemDataCtx GetItem(int rid)
		{
			if (!mItemDataMap.ContainsKey(rid))
			{
				Debug.Log("Item RID Empty: " + rid);
				return null;
			}
			return mItemDataMap[rid];
		}
		public ItemEntity GetItemEntity(int uid)
		{
            if (mItemEntityMap.ContainsKey(uid))
            {
                return mItemEntityMap[uid];
            }
            return null;
		}

        /// <summary>
        /// Returns Vector3.zero when there is no spawn manager or no spawn context for uid, so a
        /// zero result can also mean the position is unknown.
        /// </summary>
        public Vector3 GetSpawnItemPosition(int uid)
        {
			Vector3 pos = Vector3.zero;
			GetItemSpawnManager();
			if (mItemSpawnManager != null)
			{
				ItemSpawnManager.Ctx ctx = mItemSpawnManager.FindItemSpawnCtx(uid);
				if (ctx != null)
				{
					pos = ctx.pos;
				}
			}
			return pos;
        }

		public Transform GetSpawnItemTransform(int uid)
		{
			GetItemSpawnManager();
			if (mItemSpawnManager != null)
			{
				ItemSpawnManager.Ctx ctx = mItemSpawnManager.FindItemSpawnCtx(uid);
				if (ctx != null)
				{
					return ctx.itemSpawnTrm;
				}
			}
			return null;
		}

		public ItemSpawnManager.Ctx GetSpawnItemCtx(int uid)
		{
			GetItemSpawnManager();
			if (mItemSpawnManager != null)
			{
				return mItemSpawnManager.FindItemSpawnCtx(uid);
			}
			return null;
		}

        /// <summary>
        /// Places the item at the position recorded for uid in the scene's spawn points, or at the
        /// origin if there is none.
        /// </summary>
        public ItemEntity SpawnItem(int uid, int rid, int count)
        {
			Vector3 pos = GetSpawnItemPosition(uid);
			return SpawnItem(uid, rid, count, pos);
        }

        /// <summary>
        /// Creates a new entity whose concrete class follows the catalog type of rid. Returns null
        /// when rid is unknown.
        /// </summary>
        public ItemEntity SpawnItem(int uid, int rid, int count, Vector3 pos)
        {
			ItemEntity entity = null;
			ItemDataCtx ctx = GetItem(rid);
			if (ctx == null)
			{
				Debug.LogError(rid + " is not In StaticData");
				return null;
			}
			// Weapons are the only type checked for an existing entity under the same uid. That
			// entity is returned as is, without updating its rid, count or parent.
			if (ctx.meType == E_TYPE.E_WEAPON)
			{
				ItemEntity ett = GetItemEntity(uid);
				if (ett != null)
				{
					return ett;
				}
				entity = new CtiBaseHotWeapon();
				entity.Spawn(uid, ctx.mData, pos);
			}
            else if (ctx.meType == E_TYPE.E_WEAPON_COMPONENT)
            {
                entity = new CtiWeaponComponentBase();
                entity.Spawn(uid, ctx.mData, pos);
            }
            else if (ctx.meType == E_TYPE.E_AMMO)
            {
                entity = new CtiAmmoBase();
                entity.Spawn(uid, ctx.mData, pos);
            }
            else if (ctx.meType == E_TYPE.E_SUPPLY)
            {
                entity = new CtiSupplyBase();
                entity.Spawn(uid, ctx.mData, pos);
            }
            else if (ctx.meType == E_TYPE.E_EQUIPMENT)
            {
                entity = new RenbetixEquipmentBase();
                entity.Spawn(uid, ctx.mData, pos);
            }
            else if (ctx.meType == E_TYPE.E_PACKAGE)
            {
                entity = new CtiPackageBase();
                entity.Spawn(uid, ctx.mData, pos);
            }
            else if (ctx.meType == E_TYPE.E_GRENADE)
            {
                // Grenades are built through a factory that also spawns them, instead of
                // construction followed by Spawn.
                entity = CtiBaseGrenade.Create(uid, ctx.mData as CtiGrenadeData, pos);
            }
            else if (ctx.meType == E_TYPE.E_TITAN_WEAPON)
            {
                entity = new CtiTitanHotWeapon();
                entity.Spawn(uid, ctx.mData, pos);
            }

			// A type with no branch above (such as NONE) leaves entity null and skips registration
			// and parenting.
			if (entity != null)
			{
                entity.miRid = rid;
				entity.Uid = uid;
                entity.miCount = count;
				// If uid is already registered, the old entry stays in the map; the new entity is
				// still returned, and the clash is only logged.
				if (!mItemEntityMap.ContainsKey(uid))
				{
					mItemEntityMap.Add(uid, entity);
				}
				else
				{
					Debug.Log("find exist uid: "+uid+",rid:"+rid);
				}

				// Parent the wrapper under the spawn point for uid, otherwise under the spawn
				// manager itself. With no spawn manager the wrapper keeps its current parent.
				GetItemSpawnManager();
				if (mItemSpawnManager != null)
				{
					Transform itemSpawnTrm = mItemSpawnManager.FindItemSpawnTrm(uid);
					if (itemSpawnTrm != null)
					{
						entity.mWrapper.transform.parent = itemSpawnTrm;
					}
					else
					{
						Transform parentPms = GetItemSpawnManagerTrm();
						if (parentPms != null)
						{
							entity.mWrapper.transform.parent = parentPms;
						}
					}
				}
			}
			return entity;
        }
		/// <summary>
		/// Finds the manager by tag and calls ConvertCtx once, on first discovery, before any
		/// FindItemSpawnCtx lookup; later calls reuse the cached component. If the tag lookup
		/// fails, the search is repeated on the next call.
		/// </summary>
		private ItemSpawnManager GetItemSpawnManager() {
			if (mItemSpawnManager == null) {
				GameObject parentPms = GameObject.FindGameObjectWithTag ("ItemSpawnManage");
				if (parentPms != null) {
					mItemSpawnManager = parentPms.GetComponent<ItemSpawnManager> ();
					if (mItemSpawnManager != null) {
						mItemSpawnManager.ConvertCtx ();
					}
				}
			}
			return mItemSpawnManager;
		}
        /// <summary>
        /// Removes the entity from the live map and tears it down instead of pooling it; uid must
        /// be present in the map.
        /// </summary>
        public void Delete(int uid)
		{
			ItemEntity ett = GetItemEntity(uid);
			mItemEntityMap.Remove(uid);
			ett.Remove();
        }

		/// <summary>
		/// Pools an entity under its rid for reuse by GetFromRecycleRid. It leaves the live map
		/// only when its uid is positive. Because the pool is a stack, the most recently recycled
		/// entity of a rid is the first one reused.
		/// </summary>
		public void RecycleRid(ItemEntity item)
		{
			if (item.Uid > 0 && mItemEntityMap.ContainsKey(item.Uid))
			{
				mItemEntityMap.Remove(item.Uid);
			}
			if (!mRecycleItemRid.ContainsKey(item.miRid ))
			{
				mRecycleItemRid[item.miRid] = new Stack<ItemEntity>();
			}
			mRecycleItemRid[item.miRid].Push(item);
            item.UnUse();
		}
        /// <summary>
        /// Pools an entity under its own uid, so the same instance comes back when that uid is
        /// requested again. A second recycle of the same uid keeps the first entry but still calls
        /// UnUse. The entity is not removed from mItemEntityMap here.
        /// </summary>
        public void RecycleUid(ItemEntity item)
        {
            if (!mRecycleItemUid.ContainsKey(item.Uid))
            {
                mRecycleItemUid.Add(item.Uid, item);
            }
            item.UnUse();
        }
		public ItemEntity GetFromRecycleRid(int rid)
		{
			return GetFromRecycleRid(rid, 0, 1, Vector3.zero);
		}
		/// <summary>
		/// Reuses a pooled entity for rid if one exists, otherwise spawns a new one. Either way
		/// OnUse reactivates it at pos with uid, and count is set afterwards. A uid of 0, as the
		/// one-argument overload passes, skips registering a pooled entity in the live map.
		/// </summary>
		public ItemEntity GetFromRecycleRid(int rid, int uid, int count, Vector3 pos)
		{
			ItemEntity entity = null;
			if (mRecycleItemRid.ContainsKey(rid) && mRecycleItemRid[rid].Count > 0)
			{
				entity = mRecycleItemRid[rid].Pop();
				if (uid > 0)
				{
                    if (mItemEntityMap.ContainsKey(uid))
                    {
                        Debug.LogError("Same Key GetFromRecycleRid: " + uid + " rid: " + rid);
                    }
                    mItemEntityMap.Add(uid, entity);
				}
				entity.OnUse(uid, pos);
				entity.miCount = count;
			}
			else
			{
                // Fresh entities go through SpawnItem, which registers the uid itself; OnUse and
                // the count are then applied the same way as on the pooled path.
                entity = SpawnItem(uid, rid, count, pos);
                if (entity != null)
                {
                    entity.OnUse(uid, pos);
                    entity.miCount = count;
                }
			}
			return entity;
		}
        /// <summary>
        /// Returns null when nothing was pooled under uid. The pool keeps its entry after the
        /// entity is reused.
        /// </summary>
        public ItemEntity GetFromRecycleUid(int uid, Vector3 pos)
        {
            ItemEntity entity = null;
            if (mRecycleItemUid.ContainsKey(uid))
            {
                entity = mRecycleItemUid[uid];
                entity.OnUse(uid, pos);
            }
            return entity;
        }

        /// <summary>
        /// Works in steps: collect every uid the server lists (spawn items with positive keys,
        /// their bullet uids and standalone bullet uids), create any missing spawn item, keep the
        /// listed entities and drop hot weapons again, recycle the rest, then rebuild parcels.
        /// </summary>
        public void SyncItemEnitiy()
        {
            FightScenePM scenePm = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM();
            if (scenePm == null)
            {
                return;
            }
            {
                Dictionary<int, SpawnItemPM>.Enumerator iter = scenePm.spawnItems.GetEnumerator();
                List<int> uidLst = new List<int>();
                Dictionary<int, ItemEntity> newItemMap = new Dictionary<int, ItemEntity>();
                while (iter.MoveNext())
                {
                    int parentUid = iter.Current.Key;
                    // An entry with a non-positive key is left out of uidLst, so an entity under
                    // that key is recycled later in this sync.
                    if(parentUid > 0)
                    {
                        uidLst.Add(iter.Current.Key);
                    }
                    SpawnItemPM pm = iter.Current.Value;
                    if (pm.bulletUIds!=null)
                    {
                        int ibulletUidCount = pm.bulletUIds.Count;
                        for (int i = 0; i < ibulletUidCount; i++)
                        {
                            uidLst.Add(pm.bulletUIds[i]);
                        }
                    }
                    if (!mItemEntityMap.ContainsKey(iter.Current.Key))
                    {
                        SpawnItemPM spawnPm = iter.Current.Value;
                        Vector3 pos = Vector3.zero;
                        if (spawnPm.pos != null)
                        {
                            // pos holds a serialized FlatBuffers Vec3; a null buffer leaves the
                            // item at the origin.
                            Vec3 rep = Vec3.GetRootAsVec3(new FlatBuffers.ByteBuffer(spawnPm.pos));
                            pos = new Vector3(rep.X, rep.Y, rep.Z);
                        }
                        int rid = spawnPm.rid;
                        // Missing weapons are looked up only in the uid pool, so a weapon with no
                        // pooled instance is not spawned here. Every other type is reused or
                        // spawned by rid with the server's count.
                        if (GetItem(rid).meType == E_TYPE.E_WEAPON)
                        {
                            GetFromRecycleUid(iter.Current.Key, pos);
                        }
                        else
                        {
                            GetFromRecycleRid(spawnPm.rid, iter.Current.Key, spawnPm.count, pos);
                        }
                    }
                }

                // Standalone bullet groups only add their uids to the keep list; nothing is
                // spawned for them in this pass.
                if (scenePm.spawnBullets.Bullets != null)
                {
                    int ibulletCount = scenePm.spawnBullets.Bullets.Count;
                    for (int i = 0; i < ibulletCount; ++i)
                    {
                        BulletItemDTO spawnPm = scenePm.spawnBullets.Bullets[i];
                        Vector3 pos = Singleton<ItemDataManager>.instance.GetSpawnItemPosition(spawnPm.FirearmUId);
                        if (spawnPm.BulletUIds != null)
                        {
                            int ibulentUidCount = spawnPm.BulletUIds.Count;
                            for (int j = 0; j < ibulentUidCount; ++j)
                            {
                                uidLst.Add(spawnPm.BulletUIds[j]);
                            }
                        }
                    }
                }

                Dictionary<int, ItemEntity>.Enumerator entityIter = mItemEntityMap.GetEnumerator();
                Dictionary<int, ItemEntity> recycleEnityUidMap = new Dictionary<int, ItemEntity>();

                while (entityIter.MoveNext())
                {
                    // Example: if the server lists uids 5 and 7 and the map holds 5, 7 and 9, then
                    // 5 and 7 move into newItemMap and 9 goes to the recycle pass below.
                    if (uidLst.Contains(entityIter.Current.Key))
                    {
                        newItemMap.Add(entityIter.Current.Key, entityIter.Current.Value);
                        // Kept hot weapons are placed again with Drop, at the server position from
                        // spawnItems or at the spawn point position when the server sends none.
                        if( (entityIter.Current.Value as CtiBaseHotWeapon)!=null )
                        {
                            SpawnItemPM spawnPm = scenePm.spawnItems[entityIter.Current.Key];
                            Vector3 pos = Vector3.zero;
                            if (spawnPm.pos != null)
                            {
                                Vec3 rep = Vec3.GetRootAsVec3(new FlatBuffers.ByteBuffer(spawnPm.pos));
                                pos = new Vector3(rep.X, rep.Y, rep.Z);
                            }
                            else
                            {
                                pos = GetSpawnItemPosition(entityIter.Current.Key);
                            }
                            entityIter.Current.Value.Drop(pos);
                        }
                    }
                    else
                    {
						int uidx = entityIter.Current.Key;
                        recycleEnityUidMap.Add(uidx, entityIter.Current.Value);
                    }
                }

                // Unlisted hot weapons go to the uid pool yet stay in the new live map; every
                // other unlisted entity goes to the rid pool and leaves the map.
                entityIter = recycleEnityUidMap.GetEnumerator();
                while (entityIter.MoveNext())
                {
                    ItemEntity removeEntity = null;
                    if (mItemEntityMap.TryGetValue(entityIter.Current.Key, out removeEntity))
                    {
                        if ((removeEntity as CtiBaseHotWeapon) != null)
                        {
                            RecycleUid(removeEntity);
                            newItemMap.Add(entityIter.Current.Key, removeEntity);
                        }
                        else
                        {
                            RecycleRid(removeEntity);
                        }
                    }
                }

                //将新的数据和旧的数据替换
                mItemEntityMap = newItemMap;


                // Parcels are rebuilt after the live map is replaced, so their GetItemEntity
                // lookups see the reconciled map.
                SyncParcelItem();
            }
        }

        /// <summary>
        /// Rebuilds each parcel from the proxy model. Weapons listed inside it are stripped of
        /// attachments and pooled by uid, then the parcel itself is taken from the rid pool or
        /// spawned.
        /// </summary>
        private void SyncParcelItem()
        {
            FightScenePM scenePm = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM();
            if (scenePm == null)
            {
                return;
            }
            {
                Dictionary<int, SpawnParcelPM>.Enumerator iter = scenePm.spawnParcels.GetEnumerator();
                while (iter.MoveNext())
                {
                    SpawnParcelPM spawnPm = iter.Current.Value;

                    Vec3 rep = Vec3.GetRootAsVec3(new FlatBuffers.ByteBuffer(spawnPm.pos));
                    Vector3 pos = new Vector3(rep.X, rep.Y, rep.Z);

                    // An air drop is placed from the parachuting height down onto the terrain,
                    // then raised by half its size so that it rests on the ground.
                    if (spawnPm.rid == CtiPackageData.mAirDropRid)
                    {
                        pos.y = Singleton<StaticDataManager>.instance.GetFightSceneConfig().ParachutingHeight;
                        pos = CommonUtility.GetTerrainPosition(pos, 3f);
                        pos.y += CtiPackageBase.mfAirDropHalfSize;
                    }

                    Dictionary<int, ParcelItemPM>.Enumerator iter2 = spawnPm.items.GetEnumerator();
                    while (iter2.MoveNext())
                    {
                        ParcelItemPM parcelItemPm = iter2.Current.Value;
                        ItemEntity removeEntity = Singleton<ItemDataManager>.instance.GetItemEntity(parcelItemPm.uid);

                        // Only combat weapons inside the parcel are handled; other parcel items
                        // are left as they are. UnAttach runs before UnAttachComponentAll, and
                        // both run before the weapon is pooled.
                        CtiBaseCombatWeapon ctiWeapon = removeEntity as CtiBaseCombatWeapon;
                        if (ctiWeapon != null)
                        {
                            ctiWeapon.UnAttach(); //去掉配件的附件
                            CtiBaseHotWeapon eni = ctiWeapon as CtiBaseHotWeapon;
                            if(eni!=null)
                            {
                                eni.UnAttachComponentAll();
                            }
                            Singleton<ItemDataManager>.instance.RecycleUid(ctiWeapon);
                        }
                    }
                    // 生成背包
                    ItemEntity newItem = Singleton<ItemDataManager>.instance.GetFromRecycleRid(spawnPm.rid, spawnPm.uid, 1, pos);

                    if (newItem != null)
                    {
                        // Ordinary parcels fall from pos to the terrain point below it. Air drops
                        // were already placed on the ground above, so they only complete.
                        if (spawnPm.rid != CtiPackageData.mAirDropRid)
                        {
                            Vector3 fixPos = CommonUtility.GetTerrainPosition(pos, 0);
                            // 背包降落开始
                            CtiPackageBase package = newItem as CtiPackageBase;
                            if (package != null)
                            {
                                package.DropDownPackage(pos, fixPos, 0f);
                            }
                        }
                        else
                        {
                            CtiPackageBase package = newItem as CtiPackageBase;
                            if (package != null)
                            {
                                package.OnCompleteAirSupply();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Empties both pools and the live map but keeps the parsed catalog and mbInit, so Parse
        /// does not run again afterwards.
        /// </summary>
        public void Clear()
        {
            mRecycleItemRid.Clear();
            mRecycleItemUid.Clear();
			mItemEntityMap.Clear();
        }

        /// <summary>
        /// Runs after every table is parsed, so each weapon's ParseWeaponComponent runs only once
        /// all rows are in the catalog.
        /// </summary>
        private void CombineWeaponComponent()
        {
            foreach (var item in mItemDataMap.Values)
            {
                if (item.meType == E_TYPE.E_WEAPON)
                {
                    CtiWeaponData data = item.mData as CtiWeaponData;
                    data.ParseWeaponComponent();
                }
            }
        }

		// The item data is read as soon as the manager exists, so that every way into a battle (login, tutorial,
		// reconnection) finds it.
		public override void Init()
		{
			Parse();
		}

		/// <summary>
		/// All tables share one dictionary keyed by rid. Table order affects which rid wins in
		/// mBulletType2Rid, and CombineWeaponComponent has to run last.
		/// </summary>
		public void Parse()
		{
			if (!mbInit)
			{
				mbInit = true;
				foreach (int rid in Singleton<StaticDataManager>.instance._firearmsSlots.Keys)
				{
					ParseWeapon(rid, Singleton<StaticDataManager>.instance._firearmsSlots[rid]);
				}
				foreach (int rid in Singleton<StaticDataManager>.instance._firearmsAccessoriesesSlots.Keys)
				{
					ParseWeaponComponent(rid, Singleton<StaticDataManager>.instance._firearmsAccessoriesesSlots[rid]);
				}
				foreach (int rid in Singleton<StaticDataManager>.instance._bulletSlots.Keys)
				{
					ParseAmmo(rid, Singleton<StaticDataManager>.instance._bulletSlots[rid]);
				}
				foreach (int rid in Singleton<StaticDataManager>.instance._supplySlots.Keys)
				{
					ParseSupply(rid, Singleton<StaticDataManager>.instance._supplySlots[rid]);
				}
                foreach (int rid in Singleton<StaticDataManager>.instance._equipmentSlots.Keys)
                {
                    ParseEquipment(rid, Singleton<StaticDataManager>.instance._equipmentSlots[rid]);
                }
                foreach (int rid in Singleton<StaticDataManager>.instance._packageSlots.Keys)
                {
                    ParsePackage(rid, Singleton<StaticDataManager>.instance._packageSlots[rid]);
                }
                foreach (int rid in Singleton<StaticDataManager>.instance._grenadeSlots.Keys)
                {
                    ParseGrenade(rid, Singleton<StaticDataManager>.instance._grenadeSlots[rid]);
                }
                foreach (int rid in Singleton<StaticDataManager>.instance._titanFirearmMap.Keys)
                {
                    ParseTitanWeapon(rid, Singleton<StaticDataManager>.instance._titanFirearmMap[rid]);
                }

                CombineWeaponComponent();
            }
        }

		/// <summary>
		/// Localizes every entry again and copies the data object's new name into msName, so msName
		/// follows mData after a language change.
		/// </summary>
		public void ChangeLocalize()
		{
			foreach (var item in mItemDataMap.Values)
			{
				item.mData.ResetLocalize();
				item.msName = item.mData.msName;
			}
		}

        /// <summary>
        /// 创建Bullet
        /// </summary>
        public void SpawnBulletRid(Google.Protobuf.Collections.RepeatedField<int> bulletUid,int bulletRid, Vector3 pos, Transform parent)
        {
            // Each bullet item carries a full clip: miMaxClip from the ammo data, or 1 when the
            // rid is unknown.
            int bulletCount = 1;
            var data = GetItem(bulletRid);
            if ( data != null )
            {
                bulletCount = (GetItem(bulletRid).mData as CtiAmmoData).miMaxClip;
            }

            for (int i =0; i<bulletUid.Count; ++i )
            {
                // Random polar offset around the drop point: for example, dis 0.5 and angle π/2
                // give an x offset of 0 and a z offset of 0.5.
                float dis = UnityEngine.Random.Range(mfBulletRadius.x, mfBulletRadius.y);
                float angle = UnityEngine.Random.Range(0f, Mathf.PI * 2);
                float posx = dis * Mathf.Cos(angle);
                float posz = dis * Mathf.Sin(angle);
                pos.x += posx;
                pos.z += posz;
                ItemEntity ett = SpawnItem(bulletUid[i], bulletRid,  bulletCount, pos);
                ett.mWrapper.transform.parent = parent;
            }
        }

        /// <summary>
        /// Drops ammo that matches the weapon's first ammo type, found through mBulletType2Rid. It
        /// logs and returns without spawning when the weapon data or the bullet type is unknown.
        /// </summary>
        public void SpawnBullet(Google.Protobuf.Collections.RepeatedField<int> bulletUid, int weaponRid, Vector3 pos, Transform parent)
        {
            CtiWeaponData dt = GetItem(weaponRid).mData as CtiWeaponData;
            if (dt==null)
            {
                Debug.LogError("No such weapon: " + weaponRid);
                return; 
            }

            int bulletRid = 0;
            if (!mBulletType2Rid.TryGetValue((int)dt.meAmmo1Type, out bulletRid))
            {
                Debug.LogError("No Such bullet type: " + dt.meAmmo1Type);
                return;
            }

            SpawnBulletRid(bulletUid, bulletRid, pos, parent);
        }

    }




}
