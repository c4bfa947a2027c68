using System.Collections.Generic;
using Chiji.Game.Entity;
using Chiji.Gameplay.Utilities;
using Chiji.Network;

namespace Chiji.Game.Weapon
{
    /// <summary>
    /// Ticks the flying bullets (titan mode). A bullet fired by this client reports what it hit as a
    /// local EVT_BULLET_HIT event (sent to the server with the user command); other players' bullets are only shown.
    /// </summary>
    public class CtiBulletSystem
    {
        /// <summary>Whose bullet a task ticks: the "bulletType" of the fire-bullet client event.</summary>
        public enum ETickableBulletTaskEnum
        {
            /// <summary>Fired by this client: its hits are reported.</summary>
            E_INSTANCE_BULLET = 0,
            /// <summary>Fired by another player: only shown.</summary>
            E_REMOTE_BULLET = 1,
        }

        private class BulletTask
        {
            public int weaponSlot;
            public CtiBulletPrototype bullet;
            public ETickableBulletTaskEnum taskType;
        }

        private List<BulletTask> m_tasks = new List<BulletTask>();

        public void Initialize()
        {
            m_tasks.Clear();
        }

        public void AddTask(int weaponSlot, CtiBulletPrototype bullet, ETickableBulletTaskEnum taskType)
        {
            if (bullet == null)
            {
                return;
            }

            bullet.remoteBullet = taskType != ETickableBulletTaskEnum.E_INSTANCE_BULLET;

            BulletTask task = new BulletTask();
            task.weaponSlot = weaponSlot;
            task.bullet = bullet;
            task.taskType = taskType;
            m_tasks.Add(task);
        }

        public void Tick(float deltaTime)
        {
            for (int i = m_tasks.Count - 1; i >= 0; --i)
            {
                BulletTask task = m_tasks[i];
                if (!task.bullet.Tick(deltaTime))
                {
                    continue;
                }

                m_tasks.RemoveAt(i);

                CtiTargetContext[] targets = task.bullet.Hit();
                if (task.taskType == ETickableBulletTaskEnum.E_INSTANCE_BULLET)
                {
                    CtiClientEvent hitEvent = Singleton<SmartReferencePool>.instance.Fetch<CtiClientEvent>(32, 4);
                    hitEvent.eventID = (int)EventID.EVT_BULLET_HIT;
                    hitEvent.Set<int>("slotIndex", task.weaponSlot);
                    hitEvent.Set<UnityEngine.Vector3>("explodePos", task.bullet.GetPosition());
                    hitEvent.Set<CtiTargetContext[]>("targetList", targets);
                    CtiLocalEventService.SubmitLocalEvent(hitEvent);
                }

                task.bullet.Release();
            }
        }

        public void Release()
        {
            for (int i = 0; i < m_tasks.Count; ++i)
            {
                m_tasks[i].bullet.Release();
            }
            m_tasks.Clear();
        }
    }
}
