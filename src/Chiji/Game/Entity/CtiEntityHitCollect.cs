/*
 * Forwards trigger contacts from players to an owning entity wrapper. Awake makes sure the object
 * has a collider, adding a box collider when none exists. OnTriggerEnter resolves the entering
 * collider to a player and passes that player's controller to the owner's HitOnEntities, but only
 * once an owner has been set.
 */
using UnityEngine;
using Chiji.Game.Player;

namespace Chiji.Game.Entity
{
    public class CtiEntityHitCollect : MonoBehaviour
    {
        public CtiEntityWrapper Owner
        {
            set
            {
                m_Owner = value;
            }
        }

        private void Awake()
        {
            if (gameObject.GetComponent<Collider>() == null)
                gameObject.AddComponent<BoxCollider>();
        }

        void OnTriggerEnter(Collider other)
        {
            if (null != m_Owner)
            {
                CtiPlayerHandle player = Singleton<CtiPlayerManager>.instance.GetPlayer(other);
                if (null != player)
                    m_Owner.HitOnEntities(player.playerEntity.playerController);
            }
        }

        CtiEntityWrapper m_Owner;
    }
}
