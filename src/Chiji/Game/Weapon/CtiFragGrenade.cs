/*
 * On explosion, and only if it has a scene object, this frag grenade spawns the explosion effect
 * from the object pool at its position and plays the explosion sound. If it has an owner, it also
 * broadcasts a grenade sound event carrying the owner uid, position, range and volume.
 */
using SA.Common;
using Chiji.Util;
using Chiji.Sound;
using Chiji.Network;
using Chiji.Gameplay.Utilities; 
namespace Chiji.Game.Weapon
{
    public class CtiFragGrenade : CtiBaseGrenade
    {
        public CtiFragGrenade()
			:base()
        {
        }

        protected override void Explode(UnityEngine.Vector3 point)
        {
            if (gameObj != null)
			{
				var explodeEfxPrefab = GrenadeData.GetExplodePrefab();
				var efxGo = ObjectPool.Instantiate(explodeEfxPrefab, gameObj.transform.position, UnityEngine.Quaternion.identity); 
                                                   
				GrenadeData.PlayExplodeSE(gameObj.transform); 

                //broadcast the event that this grenade had exploded: 
                if (m_owner != null)
                {
					EventManager.instance.BroadCast(EventID.BattleSoundSource_Grenade, m_owner.entityUid, gameObj.transform.position, GrenadeData.mfExplosionMaxDistance, GrenadeData.mfExplosionVolume); 
                }
            }
        }
    }
}
