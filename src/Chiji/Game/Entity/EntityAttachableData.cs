using UnityEngine;

namespace Chiji.Game.Entity
{
    public class EntityAttachableData
    {
        /// <summary>
        /// general info
        /// </summary>
        public int rid;
        /// <summary>
        /// body modules
        /// </summary>
        public string bodyModules;
        /// <summary>
        /// weapon modules
        /// </summary>
        public int[] weaponModules;
    }
}
