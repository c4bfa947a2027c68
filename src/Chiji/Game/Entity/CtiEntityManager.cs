/*
 * Keeps every live game entity in a dictionary keyed by entity uid and drives them. Spawn and
 * SpawnEX load a prefab and hand it to CreateEntity, which instantiates it, attaches a new entity
 * object, registers it and sends it an initial event. RemoveEntity and RemoveAllEntities detach
 * entities before dropping them. Tick and FrameTick update the entities that are awake, and
 * ProcessEvent broadcasts one event to all of them.
 */
using System.Collections.Generic;
using UnityEngine;
using Chiji.Network;

namespace Chiji.Game.Entity
{
    public class CtiEntityManager : Singleton<CtiEntityManager>
    {
        public delegate bool EntityFilterCallback(IEntity ent);

        public IEntity GetEntity(int entityUid)
        {
            IEntity entity = null;
            if (m_entities.TryGetValue(entityUid, out entity))
            {
                return entity;
            }

            return null;
        }

        /// <summary>
        /// PreDestory runs before Attach(null, null) detaches the entity from its object. An
        /// unknown uid is ignored.
        /// </summary>
        public void RemoveEntity(int entityUid)
        {
            IEntity entity = null;
            if (m_entities.TryGetValue(entityUid, out entity))
            {
                entity.PreDestory();
                entity.Attach(null, null);
                m_entities.Remove(entityUid);
            }
        }

        public void RemoveAllEntities()
        {
            foreach (KeyValuePair<int, IEntity> pair in m_entities)
            {
                pair.Value.PreDestory();
                pair.Value.Attach(null, null);
            }
            m_entities.Clear();
        }

        /// <summary>
        /// If the uid is already in use, the existing entity is returned unchanged and pos and
        /// viewDir are not applied to it.
        /// </summary>
        public IEntity Spawn<T>(string resPath, int entityID, Vector3 pos, Vector3 viewDir) where T : IEntity, new()
        {
            IEntity existing = null;
            if (m_entities.TryGetValue(entityID, out existing))
            {
                return existing;
            }

            Object prefab = Resources.Load(resPath);
            return CreateEntity<T>(prefab, entityID, pos, viewDir, null);
        }

        public IEntity SpawnEX<T>(string resPath, int entityID, Vector3 pos, Vector3 viewDir, EntityAttachableData attachData = null) where T : IEntity, new()
        {
            IEntity existing = null;
            if (m_entities.TryGetValue(entityID, out existing))
            {
                return existing;
            }

            Object prefab = null;
            // Paths that contain "Exporter" are loaded through the resource manager; all others go
            // through Unity's Resources.Load.
            if (resPath.Contains("Exporter"))
            {
                prefab = Singleton<SA.Common.ResourceManager>.instance.GetPrefab(resPath, false);
            }
            else
            {
                prefab = Resources.Load(resPath);
            }

            return CreateEntity<T>(prefab, entityID, pos, viewDir, attachData);
        }

        private IEntity CreateEntity<T>(Object prefab, int entityID, Vector3 pos, Vector3 viewDir, EntityAttachableData attachData) where T : IEntity, new()
        {
            // A missing prefab, or one that does not instantiate to a GameObject, yields null and
            // registers nothing.
            if (prefab == null)
                return null;

            GameObject instance = Object.Instantiate(prefab) as GameObject;
            if (instance == null)
                return null;

            instance.transform.position     = pos;
            instance.transform.rotation     = Quaternion.LookRotation(viewDir);
            // Copies the prefab's own scale onto the instance.
            instance.transform.localScale   = ((GameObject)prefab).transform.localScale;

            T entity = new T();
            entity.entityUid = entityID;
            entity.Attach(instance.transform, attachData);
            // Dictionary.Add throws on a duplicate uid; both Spawn methods check the uid before
            // reaching this point.
            m_entities.Add(entityID, entity);

            // The first event an entity receives has eventID 0. It carries the spawn position and
            // the rotation read back from the entity's transform after Attach.
            CtiClientEvent spawnEvent = Singleton<SmartReferencePool>.instance.Fetch<CtiClientEvent>(32, 4);
            spawnEvent.eventID = 0;
            spawnEvent.Set<Vector3>("pos", pos);
            spawnEvent.Set<Quaternion>("rot", entity.cachedTrans.rotation);
            entity.ProcessEvent(spawnEvent);

            return entity;
        }

        public void Tick(float deltaTime)
        {
            foreach (KeyValuePair<int, IEntity> pair in m_entities)
            {
                if (!pair.Value.isSleep)
                    pair.Value.Tick(deltaTime);
            }
        }

        public void FrameTick(float deltaTime)
        {
            foreach (KeyValuePair<int, IEntity> pair in m_entities)
            {
                if (!pair.Value.isSleep)
                    pair.Value.FrameTick(deltaTime);
            }
        }

        public void ProcessEvent(CtiClientEvent e)
        {
            foreach (KeyValuePair<int, IEntity> pair in m_entities)
            {
                pair.Value.ProcessEvent(e);
            }
            // The event goes back to the pool once every entity has seen it, so callers must not
            // use it after this call.
            PoolHandleExtension.Release(e);
        }

        public void GetEntities(EntityFilterCallback cb, ref List<IEntity> container)
        {
            if (cb == null || container == null)
                return;

            // The container is cleared only when both arguments are present; otherwise it keeps
            // its old contents.
            container.Clear();
            foreach (KeyValuePair<int, IEntity> pair in m_entities)
            {
                if (cb(pair.Value))
                    container.Add(pair.Value);
            }
        }

        private Dictionary<int, IEntity> m_entities = new Dictionary<int, IEntity>();
    }
}
