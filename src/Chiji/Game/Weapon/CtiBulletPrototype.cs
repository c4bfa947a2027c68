using System.Collections.Generic;
using UnityEngine;
using io.dranonix.chiji.fbs;
using Chiji.Game.Entity;

namespace Chiji.Game.Weapon
{
    /// <summary>
    /// Base of the flying bullets. A weapon keeps one prototype (Initialize + Precache) and spawns a bullet per
    /// shot; CtiBulletSystem ticks the spawned bullet (OnTick) until it breaks off or its life ends, then lets it
    /// go off: Apply on the shooter's client (gathers the hit targets into m_targetList), RemoteApply elsewhere.
    /// </summary>
    public abstract class CtiBulletPrototype : IBulletEntity
    {
        protected CtiBulletData m_data;
        protected List<CtiTargetContext> m_targetList = new List<CtiTargetContext>();
        private float m_elapsedTime;

        /// <summary>Uid of the entity that fired the bullet.</summary>
        public int ownerUId { get; set; }

        /// <summary>True for a bullet fired by another player: it is only shown, its hits are not reported.</summary>
        public bool remoteBullet { get; set; }

        public void Initialize(FirearmBulletBehaviour behaviour)
        {
            m_data = new CtiBulletData(behaviour);
        }

        public void Initialize(CtiGrenadeData grenadeData)
        {
            m_data = new CtiBulletData(grenadeData);
        }

        /// <summary>A spawned bullet shares the data of its prototype.</summary>
        protected void Initialize(CtiBulletPrototype prototype)
        {
            m_data = prototype.m_data;
            ownerUId = prototype.ownerUId;
        }

        public virtual void Precache()
        {
            if (m_data != null)
            {
                m_data.Precache();
            }
        }

        public abstract IBulletEntity Spawn(Vector3 pos, Vector3 dir, float range);

        public IBulletEntityData GetData()
        {
            return m_data;
        }

        /// <summary>Advances the bullet; true when it is done flying and goes off.</summary>
        public bool Tick(float deltaTime)
        {
            m_elapsedTime += deltaTime;
            bool breakTick = OnTick(deltaTime);
            return breakTick || (m_data != null && m_elapsedTime >= m_data.lifeTime);
        }

        /// <summary>Lets the bullet go off; on the shooter's client returns the targets it hit (handed to the caller).</summary>
        public CtiTargetContext[] Hit()
        {
            if (remoteBullet)
            {
                RemoteApply();
                return null;
            }

            Apply();
            CtiTargetContext[] targets = m_targetList.ToArray();
            m_targetList.Clear();
            return targets;
        }

        protected abstract bool OnTick(float deltaTime);

        /// <summary>Goes off on the shooter's client: shows the hit and collects the targets.</summary>
        protected abstract void Apply();

        /// <summary>Goes off on the other clients: shows the hit only.</summary>
        protected abstract void RemoteApply();

        protected void PlayBulletSound(int soundId, Vector3 position)
        {
            MonoSingleton<SoundManagerEx>.instance.PlaySoundEfx(soundId, position);
        }

        public virtual Vector3 GetPosition()
        {
            return Vector3.zero;
        }

        public virtual Quaternion GetRotation()
        {
            return Quaternion.identity;
        }

        public virtual void Release()
        {
            for (int i = 0; i < m_targetList.Count; ++i)
            {
                PoolHandleExtension.Release(m_targetList[i]);
            }
            m_targetList.Clear();
            m_elapsedTime = 0.0f;
        }
    }
}
