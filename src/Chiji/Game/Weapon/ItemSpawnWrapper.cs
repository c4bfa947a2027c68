using UnityEngine;

namespace Chiji.Game.Weapon
{
    public class ItemSpawnWrapper : MonoBehaviour
    {
        public int uid;

        private ItemEntity mEntity = null;

        public void SetEntity(ItemEntity eni)
        {
            mEntity = eni;
        }

        public ItemEntity GetEntity()
        {
            return mEntity;
        }
    }
}
