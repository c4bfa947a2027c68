using UnityEngine;
using SA.Common;
using io.dranonix.chiji.fbs;

namespace Chiji.Game.Weapon
{
    /// <summary>
    /// Flight, look and explosion of a flying bullet, shared by a prototype and every bullet spawned from it.
    /// Filled from a titan weapon's bullet behaviour or from a grenade's data.
    /// </summary>
    public class CtiBulletData : IBulletEntityData
    {
        // The explosion effect of grenades and shells, and the frag explosion sound (Sound table).
        private const string c_explodeEfxPath = "Exporter/Common/Effect/explosion";
        private const string c_shellPrefabPath = "Exporter/Common/Weapon/TitanShell";
        private const int c_explosionSound = 190012;

        public string prefabPath = c_shellPrefabPath;
        public string explodeEfxPath = c_explodeEfxPath;

        public GameObject prefab;
        public GameObject explodeEfx;

        public float mass = 1.0f;
        public float v0Value = 100.0f;
        public float dragValue = 0.0f;
        public float angularDrag = 0.05f;
        public float bounciness = 0.0f;
        public float staticFriction = 0.6f;
        public float dynamicFriction = 0.6f;

        /// <summary>Seconds a bullet flies before it goes off by itself.</summary>
        public float lifeTime = 5.0f;
        public float explodeRadius = 0.0f;
        /// <summary>Goes off when it touches something other than its owner.</summary>
        public bool explodeOnHit = true;
        /// <summary>True: the explosion spares the owner's team mates.</summary>
        public bool friendlyDamage = true;
        public int explosionSound = c_explosionSound;

        public float v0 { get { return v0Value; } }
        public float drag { get { return dragValue; } }

        public CtiBulletData()
        {
        }

        public CtiBulletData(FirearmBulletBehaviour behaviour)
        {
            explodeRadius = behaviour.Radius;
        }

        public CtiBulletData(CtiGrenadeData grenadeData)
        {
            mass = grenadeData.mass;
            // The grenade is thrown with an impulse: its speed at launch is impulse / mass.
            v0Value = grenadeData.mass > 0.0f ? grenadeData.impluse / grenadeData.mass : grenadeData.impluse;
            dragValue = grenadeData.drag;
            angularDrag = grenadeData.angluarDrag;
            bounciness = grenadeData.bounciness;
            staticFriction = grenadeData.staticFriction;
            dynamicFriction = grenadeData.dynamicFriction;
            lifeTime = grenadeData.lifeTime;
            explodeOnHit = false;
            explodeEfx = grenadeData.GetExplodePrefab();
        }

        public void Precache()
        {
            if (prefab == null && !string.IsNullOrEmpty(prefabPath))
            {
                prefab = ResourceManager.instance.GetPrefab(prefabPath, false);
            }
            if (explodeEfx == null && !string.IsNullOrEmpty(explodeEfxPath))
            {
                explodeEfx = ResourceManager.instance.GetPrefab(explodeEfxPath, false);
            }
        }
    }
}
