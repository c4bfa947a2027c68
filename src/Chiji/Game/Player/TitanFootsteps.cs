using UnityEngine;
using Chiji.Gameplay.Utilities;

namespace Chiji.Game.Player
{
    /// <summary>
    /// Footsteps of a titan: while it walks it makes a heavy step each stride, reported as a sound source
    /// (EventID.BattleSoundSource_Foot) for the sound signals of the battle UI.
    /// </summary>
    public class TitanFootsteps : MonoBehaviour
    {
        /// <summary>Distance (m) one step is heard at.</summary>
        public const float c_max_distance = 80f;
        /// <summary>Stride length (m).</summary>
        public const float c_stride = 4f;

        private CtiAbstractPlayer m_player;
        private float m_distance;

        public void SetPlayer(CtiAbstractPlayer player)
        {
            m_player = player;
            m_distance = 0f;
        }

        void Update()
        {
            if (m_player == null || m_player.entityActivity == null)
            {
                return;
            }
            Vector3 velocity = m_player.entityActivity.currentVelocity;
            velocity.y = 0f;
            m_distance += velocity.magnitude * Time.deltaTime;
            if (m_distance >= c_stride)
            {
                m_distance -= c_stride;
                EventManager.instance.BroadCast<int, float, float>(EventID.BattleSoundSource_Foot, m_player.entityUid, c_max_distance, 1f);
            }
        }
    }
}
