using UnityEngine;

namespace Chiji.Game.Weapon
{
    /// <summary>
    /// The bullet of the grenade launcher slot: the grenade itself is thrown (CtiBaseGrenade.Fire), so this
    /// bullet never flies; it only carries the grenade's flight data for the throw preview.
    /// </summary>
    public class CtiFakeGrenadeBullet : CtiBulletPrototype
    {
        public override IBulletEntity Spawn(Vector3 pos, Vector3 dir, float range)
        {
            return null;
        }

        protected override bool OnTick(float deltaTime)
        {
            return true;
        }

        protected override void Apply()
        {
        }

        protected override void RemoteApply()
        {
        }
    }
}
