using UnityEngine;

namespace Chiji.Game.Weapon
{
    public class ItemSpawnWrapper : MonoBehaviour
    {
        public enum ItemSpawnPointType { Crafting } // the kind of an item spawn point of a scene (physx_port ItemSpawnPoint.itemSpawnPointType)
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
