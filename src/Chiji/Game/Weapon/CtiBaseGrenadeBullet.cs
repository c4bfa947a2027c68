/*
 * A thrown grenade moved by physics. The prototype instance spawns copies; each copy takes a
 * pooled view object, a collision sensor and a Rigidbody set up from the prototype's data, and
 * gets its launch impulse on its first OnTick. OnCollided can end the flight by setting
 * m_breakTick, which OnTick returns. On explosion the local Apply shows effects and fills
 * m_targetList with players in range plus the last player hit directly, while RemoteApply only
 * shows effects. Release hands the view and effect objects back to ObjectPool.
 */
using UnityEngine;
using System.Collections.Generic;

using Chiji;
using Chiji.Game;
using Chiji.Game.Entity;
using Chiji.Game.Player;

namespace Chiji.Game.Weapon
{
    public class CtiBaseGrenadeBullet : CtiBulletPrototype, ICollisionSensor
    {
        /// <summary>
        /// Remote bullets also collide with the Player layer; local ones use the CameraHit mask
        /// alone. Assignments are ignored.
        /// </summary>
        public int layerMask
        {
            get
            {
                return remoteBullet ? m_remoteCollideLayer : m_collideLayerMask;
            }
            set{}
        }

        public override void Precache()
        {
            m_data.Precache();
            m_bulletView = ObjectPool.Instantiate(m_data.prefab, Vector3.zero, Quaternion.identity);
        }

        /// <summary>
        /// Called on the prototype: the copy is initialized from it, and its rigidbody, collider
        /// material and impulse use this prototype's data. Without a view the copy is returned
        /// unlaunched.
        /// </summary>
        public override IBulletEntity Spawn(Vector3 pos, Vector3 dir, float range)
        {
            CtiBaseGrenadeBullet bullet = new CtiBaseGrenadeBullet();
            bullet.Initialize(this);
            bullet.Precache();

            if (null != bullet.m_bulletView)
            {
                bullet.m_bulletView.transform.position = pos;
                bullet.m_bulletView.transform.rotation = Quaternion.LookRotation(dir);
                bullet.m_bulletView.transform.localScale = Vector3.one;

                bullet.m_hitDetect = bullet.m_bulletView.GetComponent<CtiCollisionHitDetection>();
                if (bullet.m_hitDetect == null)
                {
                    bullet.m_hitDetect = bullet.m_bulletView.AddComponent<CtiCollisionHitDetection>();
                }
                bullet.m_hitDetect.AddSensor(bullet);

                //（手雷）投掷物
                Rigidbody rb = bullet.m_bulletView.GetComponent<Rigidbody>();
                // The body starts at rest; the impulse is added later, on the first OnTick.
                if (rb == null)
                {
                    rb = bullet.m_bulletView.AddComponent<Rigidbody>();
                }
                rb.drag = m_data.drag;
                rb.angularDrag = m_data.angularDrag;
                rb.mass = m_data.mass;
                rb.isKinematic = false;
                rb.velocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;
                bullet.m_bulletCollider = bullet.m_bulletView.GetComponent<Collider>();
                if (bullet.m_bulletCollider != null)
                {
                    // The layer switches to Bullet only when the view has a collider.
                    bullet.m_bulletView.layer = LayerMask.NameToLayer("Bullet");

                    PhysicMaterial material = bullet.m_bulletCollider.material;
                    if (null != material)
                    {
                        material.bounciness = m_data.bounciness;
                        material.staticFriction = m_data.staticFriction;
                        material.dynamicFriction = m_data.dynamicFriction;
                    }
                }

                // Impulse is launch speed times mass, so ForceMode.Impulse gives a starting speed
                // of v0 whatever the mass: v0 = 20 and mass = 0.5 give an impulse of 10 along dir,
                // and 10 / 0.5 = 20 units per second.
                float impulse = m_data.v0 * m_data.mass;
                bullet.m_bulletBody = rb;
                bullet.m_impluseVec = impulse * dir;
                bullet.m_launchable = true;
            }

            return bullet;
        }

        protected override void RemoteApply()
        {
            Explode();
        }

        /// <summary>
        /// Explode runs first; the hidden view still gives the blast position used below.
        /// </summary>
        protected override void Apply()
        {
            Explode();

            // Explode damage.
            if (m_bulletView != null)
            {
                Vector3 explodePosition = m_bulletView.transform.position;
                CtiPlayerHandle[] players = Singleton<CtiPlayerManager>.instance.GetPlayers(~0u);
                List<CtiAbstractPlayer> targets = new List<CtiAbstractPlayer>();

                if (players != null)
                {
                    for (int i = 0; i < players.Length; ++i)
                    {
                        // Only non-host players count, and players whose activity is steering are
                        // skipped.
                        if( !players[i].isHost )
                        {
                            var activity = players[i].entityActivity as CtiAbstractActivity;
                            if (null != activity && activity.IsSteer)
                            {
                                continue;
                            }
                            Vector3 hitPosition = players[i].playerEntity.playerController.footPosition;
                            // Range is measured from the player's foot position: with
                            // explodeRadius 5, a player 5.0 away is added and one 5.1 away is not.
                            float dist = Vector3.Distance(hitPosition, explodePosition);
                            if (dist <= m_data.explodeRadius)
                            {
                                Vector3 dir = (hitPosition - explodePosition).normalized;

                                // Check friendly damage.
                                bool findTarget = true;
                                // With friendlyDamage set, players in the local team list are
                                // skipped; for a vehicle the driver's uid is checked instead of
                                // the vehicle's own.
                                if(m_data.friendlyDamage)
                                {
                                    Chiji.cache.proxy_model.FightPlayerPM playerPM = 
                                        Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightPlayerPM();
                                    if (players[i].playerEntity as CtiVehicle != null)
                                    {
                                        int playerUid = Chiji.Util.CtiUtility.GetVehicleDriver(players[i].playerEntity.entityUid);
                                        findTarget = !playerPM.teamMembers.Contains(playerUid);
                                    }
                                    else
                                    {
                                        findTarget = !playerPM.teamMembers.Contains(players[i].playerEntity.entityUid);
                                    }
                                }

                                // Append target.
                                if (findTarget)
                                {
                                    // Area hits use hitPart 1 and no offset.
                                    var targetCtx = Singleton<SmartReferencePool>.instance.Fetch<CtiTargetContext>(32, 4);
                                    targetCtx.hitOffset = 0;
                                    targetCtx.hitPart = 1;
                                    targetCtx.targetUId = players[i].playerEntity.entityUid;
                                    m_targetList.Add(targetCtx);
                                }
                            }
                        }
                    }
                }
            }

            // The player hit directly keeps one entry with hitPart 2: an area context for the same
            // uid is reused, otherwise a new one is added.
            if (m_lastCollideUid != 0)
            {
                CtiTargetContext flyCtx = null;
                for (int i = 0; i < m_targetList.Count; ++i)
                {
                    if (m_targetList[i].targetUId == m_lastCollideUid)
                    {
                        flyCtx = m_targetList[i];
                    }
                }
                if (null == flyCtx)
                {
                    flyCtx = Singleton<SmartReferencePool>.instance.Fetch<CtiTargetContext>(32, 4);
                    m_targetList.Add(flyCtx);
                }
                flyCtx.hitOffset = 0;
                flyCtx.hitPart = 2;
                flyCtx.targetUId = m_lastCollideUid;
            }
        }

        /// <summary>
        /// Acts only when explodeOnHit is set. A non-player collider, or a player other than the
        /// owner, ends the flight; once ended, any later player collision, the owner's included,
        /// replaces m_lastCollideUid.
        /// </summary>
        public void OnCollided(Collider col)
        {
            if (m_data.explodeOnHit)
            {
                CtiPlayerHandle player = Singleton<CtiPlayerManager>.instance.GetPlayer(col);
                if (null == player || (null != player && player.uid != this.ownerUId))
                {
                    m_breakTick = true;
                }
                if (m_breakTick && null != player)
                {
                    m_lastCollideUid = player.uid;
                }
            }
        }

        /// <summary>
        /// The impulse is added once, on the first tick with a body; the result is the break flag
        /// set by OnCollided.
        /// </summary>
        protected override bool OnTick(float deltaTime)
        {
            if (null != m_bulletBody)
            {
                if (m_launchable)
                {
                    m_launchable = false;

                    m_bulletBody.AddForce(m_impluseVec, ForceMode.Impulse);
                }
            }
            return m_breakTick;
        }

        /// <summary>
        /// Needs m_bulletView and m_hitDetect, so only a spawned copy with a view can explode. The
        /// view is hidden rather than destroyed, so its position stays usable for the sound and for
        /// Apply.
        /// </summary>
        protected virtual void Explode()
        {
            // Efx.
            m_explodeEfxView = ObjectPool.Instantiate(
                m_data.explodeEfx,
                m_bulletView.transform.position,
                m_data.explodeEfx.transform.rotation);

            // Destroy.
            m_bulletView.SetActive(false);
            m_hitDetect.RemoveSensor(this);

            // Sound.
            PlayBulletSound(m_data.explosionSound, m_bulletView.transform.position);
        }

        /// <summary>
        /// View and effect go back to ObjectPool before the base release.
        /// </summary>
        public override void Release()
        {
            if (m_bulletView != null)
            {
                ObjectPool.Destroy(m_bulletView);
                m_bulletView = null;
            }

            if (m_explodeEfxView != null)
            {
                ObjectPool.Destroy(m_explodeEfxView);
                m_explodeEfxView = null;
            }

            m_bulletCollider = null;

            base.Release();
        }

        /// <summary>
        /// Falls back to the base pose once the view has been released.
        /// </summary>
        public override Vector3 GetPosition()
        {
            return m_bulletView != null ? m_bulletView.transform.position : base.GetPosition();
        }

        public override Quaternion GetRotation()
        {
            return m_bulletView != null ? m_bulletView.transform.rotation : base.GetRotation();
        }

        bool m_hasExploded = false;
        protected GameObject m_bulletView = null;
        protected GameObject m_explodeEfxView = null;

        CtiCollisionHitDetection m_hitDetect = null;
        Collider m_bulletCollider = null;
        protected bool m_breakTick = false;
        int m_lastCollideUid = 0;

        protected int m_collideLayerMask = LayerMaskCache.GetLayerMask(ELayerMaskType.CameraHit);
        protected int m_remoteCollideLayer = LayerMaskCache.GetLayerMask(ELayerMaskType.CameraHit) |
                                                (1 << LayerMask.NameToLayer("Player"));

        protected Rigidbody m_bulletBody = null;
        protected bool m_launchable = false;
        protected Vector3 m_impluseVec = Vector3.zero;
    }
}
