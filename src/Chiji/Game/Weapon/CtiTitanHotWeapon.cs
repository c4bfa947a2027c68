/*
 * Titan-mounted weapon that takes its ammo count from the vehicle's weapon slot in the scene proxy
 * model, not from a local clip. Firing is gated by weapon state, sub-state and a cooldown in
 * seconds (realGameTime times 0.001). Each local shot submits a vehicle-shoot event with a
 * compressed direction, plays tracer, decal and muzzle effects, and spawns a bullet entity. Spawn
 * builds that bullet entity by reflection from the weapon data. Deploy and Holster move the weapon
 * between the hand and back attach points and add or remove FrameTick with physics when the host
 * player controls the vehicle.
 */
using UnityEngine;
using io.dranonix.chiji.fbs;
using Chiji.Game.Data;
using Chiji.Game.Entity;
using Chiji.Game.Player;
using Chiji.cache.proxy_model;
using Chiji.Network;
using Chiji.Util;
using Chiji.Game.UI;
using Chiji.PhysX;

namespace Chiji.Game.Weapon
{
    public class CtiTitanHotWeapon : CtiBaseHotWeapon
    {
		/// <summary>
		/// Cast to int and passed to Attach: hand is 0, back is 1.
		/// </summary>
		protected enum ETitanWeaponAttachPoint
		{
			E_ATTACH_POINT_ON_HAND,
			E_ATTACH_POINT_ON_BACK,
		};

        public CtiTitanHotWeapon()
			:base()
        {
			
        }

		/// <summary>
		/// Ammo lives on the vehicle found under the owner's entityUid, indexed by this weapon's
		/// slot. It returns 0 when there is no owner, no vehicle, or a slot index below 0 or at
		/// least weaponSlot.Count.
		/// </summary>
		public override int GetClip1()
		{
            // Stamp down the clip1 count changing method for current titan gun, fetch the clip data from the vehicle
            if (mOwner != null)
            {
                FightVehiclePM titanVeh = null;
                if (ProxyModelManager.instance.chijiProxyModelHandler().FightScenePM().vehicles.TryGetValue(mOwner.entityUid, out titanVeh))
                {
                    int slotIndex = (int)mOwner.WeaponModule.GetWeaponSlotIndex(this);

                    if (slotIndex >= 0 && slotIndex < titanVeh.weaponSlot.Count)
                    {
                        return titanVeh.weaponSlot[slotIndex].curAmmo;
                    }

                }
            }

			return 0;
		}

		public override int GetWeaponType()
		{
			// Only titan weapon data carries a firearm type; any other data yields -1.
			if (WeaponData is CtiTitanWeaponData)
				return (WeaponData as CtiTitanWeaponData).GetFirearmType();

			return -1; 

		}

		/// <summary>
		/// Returns true only when PrimaryAttack ran. A weapon in single reload that already has
		/// ammo finishes the reload first and becomes ready, so the same call can fire. Example:
		/// clip 5, m_flNextPrimaryAttack 10.0 and realGameTime 10200 ms give 10.2 s, which is at
		/// least 10.0, so it fires. With clip 0 it reloads instead.
		/// </summary>
		public override bool Shoot()
		{
			bool bShoot = false;

			if (m_iWeaponState == E_WEAPON_STATE.E_WEAPON_IS_ACTIVE)
			{
				// if the weapon not full reloaded, the weapon should be he subtype should be E_RELOAD_SINGLYING; 
				if (m_eSubType == E_WEAPON_SUB_STATE.E_RELOAD_SINGLY)
				{
					if ((GetClip1() > 0) && m_bInReload)
					{
						FinishReload();
						m_eSubType = E_WEAPON_SUB_STATE.E_READY;
					}
				}

				if (m_eSubType == E_WEAPON_SUB_STATE.E_READY)
				{
					if (GetClip1() <= 0)
					{
						Reload();
                    }
					else if (m_flNextPrimaryAttack <= CtiGameplayFramework.instance.realGameTime * 0.001f)
					{
						PrimaryAttack();
						KickBack();
						bShoot = true;
					}
				}
			}

			return bShoot;
		}

		protected override void PrimaryAttack()
		{
			// The caller is not required to have checked ammo, so an empty clip triggers a reload
			// here too.
			if (UsesClipsForAmmo1() && GetClip1() <= 0)
			{
				Reload();
				return; 
			}

			// Don't fire again until fire animation has completed
			if (mOwner == null)
				return; 

			WeaponSound(CtiWeaponData.E_SOUND_TYPE.E_SHOOT, (float)GetWeaponAttribute().mfSoundVolume);

			if (GetWeaponAttribute().mbEffect)
				PlayMuzzleFlash(); 

			// visual view 
			PlayWeaponPrimaryAttackAnim();

			int numBullets = 0;

			float defaultTime = mWeaponData.mfFireDuration;
			// The cooldown is measured from now, in seconds. Example: mfFireDuration 0.25 at
			// realGameTime 10200 ms gives a next attack at 10.45.
			m_flNextPrimaryAttack = CtiGameplayFramework.instance.realGameTime * 0.001f + defaultTime;

			// Can only shoot the bullets we have
			numBullets++;

			//Add them to the total bullets fired this reload
			m_iShotsFired++;

            if (numBullets > GetClip1())
                numBullets = GetClip1();

			var ray = Singleton<CameraSystem>.instance.GetHostShootDirection(); 

			// Each of miBulletCount iterations applies its own spread and sends its own events, so
			// a multi-bullet weapon gets one vehicle-shoot event per bullet.
			for (int BulletCount = 0; BulletCount < WeaponData.miBulletCount; BulletCount++)
			{
				int weaponInventoryIndex = (int)mOwner.WeaponModule.GetWeaponSlotIndex(this); 
				Vector3 firePoint = Vector3.zero; 
				if (mOwner != null)
				{
					// The fire point stays at the world origin when there is no owner.
					firePoint = mOwner.WeaponModule.GetFirePoint(weaponInventoryIndex);
				}

				Vector3 spread = ApplySpread(ray,
					(float)GetWeaponAttribute().mfSpread);




                // Pooled event; it is submitted to the local event service, which receives the
                // slot and the packed direction.
                CtiClientEvent playerShoot = SmartReferencePool.instance.Fetch<CtiClientEvent>(32, 4);
                playerShoot.eventID = ClientEventID.Player_VehicleShoot;

                playerShoot.Set<int>("slotIndex", weaponInventoryIndex);
                // pack the direction of the camera: all as Int32, can be reused?  ...
                Quaternion h = Quaternion.LookRotation(spread);
                // The compressor is a shared static, so Load must come directly before ToI32 reads
                // the packed rotation back as one int.
                CtiUtility.c_quat_compressor.Load(h);


                playerShoot.Set<int>("shootDir", CtiUtility.c_quat_compressor.ToI32());

                CtiLocalEventService.SubmitLocalEvent(playerShoot);

				// realize the cross hair ray test. 

				// upon send notification, play bullet tracer/decal effect directly! 
				var hitMsg = PlayDecalEfx(spread, 3);


				// The hit result from the decal trace feeds the shoot effect.
				PlayShootEffect(spread, hitMsg); 

                {
					if (m_bulletEntity != null)
					{
						// The bullet starts at the slot's fire point, travels along the spread
						// direction and is limited by GetRange. A null result means no bullet and
						// no fire-bullet event.
						IBulletEntity bullet = m_bulletEntity.Spawn(firePoint, spread, GetRange());
						if (bullet != null)
						{
							bullet.ownerUId = mOwner.entityUid;

                            CtiClientEvent fireBullet = SmartReferencePool.instance.Fetch<CtiClientEvent>(32, 4);
                            fireBullet.eventID = ClientEventID.Player_FireBullet;

                            fireBullet.Set<int>("weaponSlot", weaponInventoryIndex);
                            fireBullet.Set<int>("bulletType", (int)CtiEnumClientEvent.E_PLAYER_FIRE_BULLET_TYPE.E_INSTANCE_BULLET);
                            fireBullet.Set<CtiBulletPrototype>("bullet", bullet as CtiBulletPrototype);


                            // The event is processed synchronously and returned to the pool right
                            // after, so it is only valid during ProcessEvent.
                            CtiGameplayFramework.instance.ProcessEvent(fireBullet);

                            PoolHandleExtension.Release((ISmartObj)fireBullet);
					    }
                    }
                }
			}

			// The crosshair widens once per attack, after all bullets, not once per bullet.
			Singleton<CtiCrosshairCtrl>.instance.mCurrentCrosshair.ShootScale();
		}

        // Latest weapon method to fire shoot remote, used after add scene weapon 
        public override void ShootRemote(Vector3 dir)
        {
			// The direction arrives already final: no spread, cooldown or ammo check is applied
			// here, and no vehicle-shoot event is sent.
			if (GetWeaponAttribute().mbEffect)
				PlayMuzzleFlash();

			if (mOwner != null && mOwner.cachedTrans != null)
			{
				int weaponInventoryIndex = (int)mOwner.WeaponModule.GetWeaponSlotIndex(this); 
				Vector3 firePoint = mOwner.WeaponModule.GetFirePoint(weaponInventoryIndex);

				if (m_bulletEntity != null)
				{
					IBulletEntity bullet = m_bulletEntity.Spawn(firePoint, dir, GetRange());
					if (bullet != null)
					{
						bullet.ownerUId = mOwner.entityUid;

                        CtiClientEvent fireBullet = SmartReferencePool.instance.Fetch<CtiClientEvent>(32, 4);
                        fireBullet.eventID = ClientEventID.Player_FireBullet;

                        fireBullet.Set<int>("weaponSlot", weaponInventoryIndex);
                        fireBullet.Set<int>("bulletType", 1);
                        fireBullet.Set<CtiBulletPrototype>("bullet", bullet as CtiBulletPrototype);


                        CtiGameplayFramework.instance.ProcessEvent(fireBullet);

                        PoolHandleExtension.Release((ISmartObj)fireBullet);
                    }
				}

				// The decal is played only when the owner and its cached transform exist, after
				// the bullet spawn.
				PlayDecalEfx(dir, 3); 
			}

			// Sound and animation play even without an owner.
			WeaponSound(CtiWeaponData.E_SOUND_TYPE.E_SHOOT, (float)GetWeaponAttribute().mfSoundVolume);
			PlayWeaponPrimaryAttackAnim();
        }

        /// <summary>
        /// The bullet class is resolved by name under the Chiji.Game.Weapon namespace. Type.GetType
        /// without an assembly name searches only the calling assembly and the core library. If the
        /// type is missing or is not an IBulletEntity, m_bulletEntity is left as it was.
        /// </summary>
        public override void Spawn(int uid, ItemData wpData, UnityEngine.Vector3 pos)
        {
            base.Spawn(uid, wpData, pos);

			if (wpData is CtiTitanWeaponData)
			{
				var titanWpData = (wpData as CtiTitanWeaponData);

				FirearmBulletBehaviour behaviour = titanWpData.GetBulletBehaviour(); 

				string bulletEntityClassName = "Chiji.Game.Weapon." + behaviour.BehClass;
				System.Type bulletEntityClass = System.Type.GetType(bulletEntityClassName);
				if (bulletEntityClass != null)
				{
					m_bulletEntity = System.Activator.CreateInstance(bulletEntityClass) as IBulletEntity;

					if (m_bulletEntity != null)
					{
						// Initialize must run before Precache so the entity is set up from the
						// behaviour.
						m_bulletEntity.Initialize(behaviour); 
						m_bulletEntity.Precache(); 
					}
				}
			}
		}

        public override void Deploy()
        {
            // Local control means the vehicle driver is the host player; only then are the
            // crosshair and the per-frame tick touched.
            bool bLocalPlayerInCtrl = mOwner != null && (CtiUtility.GetVehicleDriver(mOwner.entityUid) == Singleton<CtiPlayerManager>.instance.HostPlayerID);

            ResetKickOff();
            // Both timers are reset to now, so a freshly deployed weapon can fire at once.
            m_flDecreaseShotsFired = CtiGameplayFramework.instance.realGameTime * 0.001f; // 现在使用不同玩家的不同的NetworkTime了. 
            m_flNextPrimaryAttack = m_flDecreaseShotsFired; 

            if (bLocalPlayerInCtrl)
            {
                Singleton<CtiCrosshairCtrl>.instance.SetCrossHair(this); 
            }

            // Only a carried weapon becomes active; deploying an already active weapon only resets
            // timers and the crosshair.
            if (mOwner != null && m_iWeaponState == E_WEAPON_STATE.E_WEAPON_IS_CARRIED_BY_PLAYER)
            {
                // We found the item in onclip or spawned at the player's hand, set it now ready for fire! 
                SetWeaponState(E_WEAPON_STATE.E_WEAPON_IS_ACTIVE);
                
                Attach((int)ETitanWeaponAttachPoint.E_ATTACH_POINT_ON_HAND); 

                m_eSubType = E_WEAPON_SUB_STATE.E_DEPLOY;
                
                WeaponSound(CtiWeaponData.E_SOUND_TYPE.E_DEPLOY);

                if (bLocalPlayerInCtrl)
                {
                    // FrameTick is registered only for the locally driven vehicle. Holster removes
                    // it under the matching host check.
                    CtiPhysics.instance().AddFrameTickableObj(FrameTick); 
                }

            }
        }

        /// <summary>
        /// The parameterless attach places the weapon on the back; only Deploy puts it in the hand.
        /// </summary>
        protected override void Attach()
        {
            Attach((int)ETitanWeaponAttachPoint.E_ATTACH_POINT_ON_BACK);
        }

		public override void Holster()
		{
			// Only an active weapon is holstered, which reverses Deploy: carried state, back
			// attach point, holster sub-state.
			if (mOwner != null && m_iWeaponState == E_WEAPON_STATE.E_WEAPON_IS_ACTIVE)
			{
				SetWeaponState(E_WEAPON_STATE.E_WEAPON_IS_CARRIED_BY_PLAYER);

                Attach((int)ETitanWeaponAttachPoint.E_ATTACH_POINT_ON_BACK);

                this.m_eSubType = E_WEAPON_SUB_STATE.E_HOSTLE;

                var steer = mOwner.playerController.Steer;
                // The steer's MasterID is compared with the host player here, while Deploy uses
                // the vehicle driver.
                if (steer != null && steer.MasterID == Singleton<CtiPlayerManager>.instance.HostPlayerID)
                {
                    CtiPhysics.instance().RemoveFrameTickableObj(FrameTick); 
                }

			}
		}

		private void PlayShootEffect(UnityEngine.Vector3 dir, UnityEngine.RaycastHit ray)
		{
			GameObject prefab = (mWeaponData as CtiTitanWeaponData).GetShootEffectPrefab();
			if (prefab != null)
			{
				var distance = (ray.point - mView.transform.position).magnitude * 0.1f;
				distance = Mathf.Clamp(distance, 1.0f, 5.0f);

				// The effect is spawned from the object pool at the muzzle point with the muzzle's
				// rotation.
				GameObject go = ObjectPool.Instantiate(prefab, mView.mMuzzlePoint.position, mView.mMuzzlePoint.rotation);
			}

		}

		protected override void PlayWeaponIdleAnim()
		{
			base.PlayWeaponIdleAnim();
		}

		protected override void PlayWeaponPrimaryAttackAnim()
		{
			if (mOwner != null && mOwner.playerController is ActorEntityWrapper)
			{
				var ctr = (mOwner.playerController as ActorEntityWrapper);
				// The aim-shooter motion is looked up on layer 1. Form 0 selects the gatling titan
				// pose and 1 every other titan weapon.
				var shooter = ctr.MotionCtr.GetMotion<com.ootii.Actors.AnimationControllers.BasicAimShooterAttack>(1, false);

				if (shooter != null)
				{
					shooter.Form = (GetWeaponType() == (int)ItemDataManager.E_TITAN_WEAPON_TYPE.E_GATLING_TITAN) ? 0 : 1; 
					shooter.SetFiring(true);
					shooter.SetAiming(true); 
				}
			}

			base.PlayWeaponPrimaryAttackAnim();

		}

		protected override void PlayWeaponReloadAnim()
		{
			if (mOwner != null && mOwner.playerController is ActorEntityWrapper)
			{
				var ctr = (mOwner.playerController as ActorEntityWrapper);
				// The reload motion uses the same layer and the same Form rule as the attack
				// animation.
				var shooter = ctr.MotionCtr.GetMotion<com.ootii.Actors.AnimationControllers.BasicShooterReload>(1, false);

				shooter.Form = (GetWeaponType() == (int)ItemDataManager.E_TITAN_WEAPON_TYPE.E_GATLING_TITAN) ? 0 : 1; 
				shooter.SetReload(true);

                // The reload animation speed is driven by the weapon's reload duration.
                ctr.SetReloadSpeed((float)WeaponData.mfReloadDuration);
			}

			base.PlayWeaponReloadAnim();
		}

		protected override void PlayDecal(RaycastHit hit)
		{
		    Quaternion surfaceRot = Quaternion.LookRotation(hit.normal); 

			GameObject decalPrefab = mWeaponData.GetDecalPrefab();
			if (decalPrefab != null)
			{
				// The decal is raised 0.02 along the surface normal so it sits just above the
				// surface. Its rotation combines the prefab's own rotation with the surface
				// facing. It is parented to the hit transform so it follows moving objects.
				GameObject decalGo = DecalManager.Add(decalPrefab, hit.point + hit.normal * 0.02f,
					decalPrefab.transform.rotation * surfaceRot,
					hit.transform);

				// The impact sound always uses the sand decal type, played on the new decal's
				// transform.
				MonoSingleton<SoundManagerEx>.instance.PlaySoundEfx((int)DecalManager.E_DECAL_TYPE.E_SAND, decalGo.transform); 
			}
		}
	}

}
