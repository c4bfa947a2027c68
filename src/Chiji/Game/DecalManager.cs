using System.Collections.Generic;
using UnityEngine;

namespace Chiji.Game
{
    /// <summary>
    /// The battle's bullet holes: each hit leaves a decal stuck to the object it hit; only the newest ones are kept,
    /// the oldest goes back to the pool when a new one would pass the limit. Made for a battle and destroyed when it ends.
    /// </summary>
    public class DecalManager : MonoSingleton<DecalManager>
    {
        /// <summary>The surface a decal is left on; the value is also the id of the sound a hit on it makes.</summary>
        public enum E_DECAL_TYPE
        {
            E_SAND = 3, // BattleSoundClipPreload.E_AUDIO_CLIP_ID.E_BULLET_HIT
        }

        private const int kMaxDecals = 64;

        private readonly Queue<GameObject> m_decals = new Queue<GameObject>();

        /// <summary>Leaves a copy of <paramref name="prefab"/> at the hit point, stuck to <paramref name="parent"/> (the hit object).</summary>
        public static GameObject Add(GameObject prefab, Vector3 position, Quaternion rotation, Transform parent)
        {
            if (prefab == null)
            {
                return null;
            }
            return instance.Place(prefab, position, rotation, parent);
        }

        private GameObject Place(GameObject prefab, Vector3 position, Quaternion rotation, Transform parent)
        {
            while (m_decals.Count >= kMaxDecals)
            {
                GameObject oldest = m_decals.Dequeue();
                if (oldest != null)
                {
                    ObjectPool.Destroy(oldest);
                }
            }

            GameObject decal = ObjectPool.Instantiate(prefab, position, rotation);
            if (decal != null)
            {
                if (parent != null)
                {
                    decal.transform.SetParent(parent, true);
                }
                m_decals.Enqueue(decal);
            }
            return decal;
        }

        protected override void UnInit()
        {
            while (m_decals.Count > 0)
            {
                GameObject decal = m_decals.Dequeue();
                if (decal != null)
                {
                    ObjectPool.Destroy(decal);
                }
            }
        }
    }
}
