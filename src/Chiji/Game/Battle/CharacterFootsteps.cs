using UnityEngine;
using Chiji.Game.Player;
using Chiji.Gameplay.Utilities;

namespace Chiji.Game.Battle
{
    /// <summary>
    /// Footsteps of an actor's model: while the actor walks on the ground it makes a step at a pace that follows
    /// its speed, and each step is reported as a sound source (EventID.BattleSoundSource_Foot) for the sound
    /// signals of the battle UI.
    /// </summary>
    public class CharacterFootsteps : MonoBehaviour
    {
        /// <summary>Distance (m) one step is heard at.</summary>
        public const float c_max_distance = 30f;
        /// <summary>Stride length (m): one step each time the actor covers it.</summary>
        public const float c_stride = 1.6f;
        /// <summary>Slowest speed (m/s) that still makes steps.</summary>
        public const float c_min_speed = 0.5f;

        /// <summary>The collider that stands for the character's body.</summary>
        public GameObject _CharacterCollider;

        /// <summary>Entity uid of the actor.</summary>
        public int Uid;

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
            switch (m_player.playerState)
            {
                case EPlayerState.E_PLAYER_ST_STAND:
                case EPlayerState.E_PLAYER_ST_CROUCH:
                case EPlayerState.E_PLAYER_ST_GROVEL:
                    break;
                default:
                    m_distance = 0f;
                    return;
            }

            Vector3 velocity = m_player.entityActivity.currentVelocity;
            velocity.y = 0f;
            float speed = velocity.magnitude;
            if (speed < c_min_speed)
            {
                return;
            }
            m_distance += speed * Time.deltaTime;
            if (m_distance >= c_stride)
            {
                m_distance -= c_stride;
                float volume = m_player.playerState == EPlayerState.E_PLAYER_ST_STAND ? 1f : 0.5f;
                EventManager.instance.BroadCast<int, float, float>(EventID.BattleSoundSource_Foot, Uid, c_max_distance, volume);
            }
        }
    }
}
