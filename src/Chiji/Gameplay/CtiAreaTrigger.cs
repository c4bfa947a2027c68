using UnityEngine;
using Chiji.Game.Player;
using Chiji.Gameplay.Utilities;

namespace Chiji.Gameplay
{
    /// <summary>
    /// A tutorial area (TResAreaTrigger): when the host player gets inside, EventID.Enter_AreaTrigger is broadcast
    /// once. Inside = within the bounds of the trigger's colliders, or within radius of it when it has none.
    /// </summary>
    public class CtiAreaTrigger : MonoBehaviour
    {
        /// <summary>Rid of the TResAreaTrigger this object stands for.</summary>
        public int triggerID;

        /// <summary>Reach (m) of a trigger without collider.</summary>
        public float radius = 3f;

        private bool m_entered;

        void OnTriggerEnter(Collider other)
        {
            CtiPlayerHandle player = Singleton<CtiPlayerManager>.instance.GetPlayer(other);
            if (player != null && player.isHost)
                Enter();
        }

        void Update()
        {
            if (m_entered || !Singleton<CtiPlayerManager>.HasInstance())
                return;
            CtiPlayerHandle host = Singleton<CtiPlayerManager>.instance.HostPlayer;
            if (host == null || host.playerEntity == null || host.playerEntity.cachedTrans == null)
                return;

            Vector3 pos = host.playerEntity.cachedTrans.position;
            Collider[] colliders = GetComponentsInChildren<Collider>();
            bool inside = false;
            if (colliders.Length > 0)
            {
                for (int i = 0; i < colliders.Length && !inside; i++)
                    inside = colliders[i].enabled && colliders[i].bounds.Contains(pos);
            }
            else
            {
                Vector3 d = pos - transform.position;
                d.y = 0f;
                inside = d.sqrMagnitude <= radius * radius;
            }
            if (inside)
                Enter();
        }

        void Enter()
        {
            if (m_entered)
                return;
            m_entered = true;
            Singleton<EventManager>.instance.BroadCast(EventID.Enter_AreaTrigger);
        }
    }
}
