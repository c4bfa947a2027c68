/*
 * Sets up and updates the player entity controlled on this machine. Attach keeps the given
 * transform and, on the first call only, builds the equipment, pack, buff and skill modules, the
 * wrapper, data sheet, activity, targeting, attach point and colliders; every call then runs
 * PostAttach and weapon setup. FrameTick works only while the game state is in-game: it advances
 * activity and targeting, copies the transform's position and rotation plus motion state and
 * velocity into the entity handler, then ticks buffs and skills. Sync state, vehicle state and AOI
 * are fixed values, and their setters discard what they are given.
 */
using UnityEngine;
using Chiji.Game.Entity;
namespace Chiji.Game.Player
{
	public class CtiLocalPlayer : CtiAbstractPlayer
	{
		/// <summary>
		/// Backing field for playerState; unlike the sync and vehicle states, this one is stored
		/// and can change.
		/// </summary>
		protected EPlayerState m_entityState = EPlayerState.E_PLAYER_ST_NONE;

		public CtiLocalPlayer() : base()
		{
		}

		// override
		public override bool NeedSaveSnapshot()
		{
			return true;
		}
						
		public override Chiji.Game.Entity.SyncEntityState syncState
		{
			get
			{
				return Chiji.Game.Entity.SyncEntityState.e_Local_Entity;
			}
			set{}
		}

		public override EPlayerState playerState
		{
			get
			{
				return m_entityState;
			}
			set
			{
				m_entityState = value;
			}
		}

		public override EVehicleState vehicleState
		{
			get
			{
				return EVehicleState.E_VEHICLE_ST_NONE;
			}
			set{}
		}

		protected override Chiji.Game.Entity.IEntityActivity CreateActivity()
		{
			return new CtiTPCPlayerActivity(this);
		}

		protected override Chiji.Game.Entity.IEntityDataSheet CreateDataSheet()
		{
			return new CtiPlayerData(this);
		}

		protected override CtiEntityWrapper CreateEntityWrapper()
		{
			// Reuses a wrapper already on the cached object and binds it to this player; none is
			// added, so null comes back when the object or component is missing.
			if (cachedObject != null && cachedObject.GetComponent<CtiEntityWrapper>())
			{
				CtiEntityWrapper wrapper = cachedObject.GetComponent<CtiEntityWrapper>();
				wrapper.SetEntity(this);
				return wrapper;
			}
			return null;
		}


		protected override Chiji.Game.Entity.IEntityTargeting CreateTargeting()
		{
			return new CtiSimpleTargeting(this);
		}

		// override
		public override void FrameTick(float deltaTime)
		{
			if (m_gameState == EPlayerGameState.E_PLAYER_GS_IN_GAME)
			{
				if (m_entityActivity != null)
				{
					m_entityActivity.FrameTick(deltaTime);
				}
				if (m_entityTargeting != null)
				{
					m_entityTargeting.FrameTick(deltaTime);
				}
	
				if (m_entityHandler != null)
				{
					//data
					m_entityHandler.Position = m_cachedTrans.position;
					m_entityHandler.MotionState = m_entityActivity.motionState;					
					// The TPC activity reports an animation-driven velocity; any other activity
					// reports currentVelocity.
					if (m_entityActivity is CtiTPCPlayerActivity)
						m_entityHandler.CurrentVelocity = (m_entityActivity as CtiTPCPlayerActivity).animVelocity;
					else
						m_entityHandler.CurrentVelocity = m_entityActivity.currentVelocity;
					
					m_entityHandler.Rotation = m_cachedTrans.rotation;
				}
				if (m_buffModule != null)
				{
					m_buffModule.FrameTick(deltaTime);
				}
				if (m_skillModule != null)
				{
					m_skillModule.FrameTick(deltaTime);
				}
			}
		}

		// override
	    public override void Attach(Transform trans, Chiji.Game.Entity.EntityAttachableData attachData=null)
	    {
			if (attachData != null)
			{
				// With null attachData the previous rid stays.
				m_rid = attachData.rid;
			}			
			m_cachedTrans = trans;

			// First time the Components Creator
			if (!m_compCreated)
			{
				// Set first so that later attaches to a new transform reuse every module and
				// component.
				m_compCreated = true;
				m_equipmentModule = new CtiEquipmentModule();
				m_packModule = new CtiPackModule();
				m_buffModule = new CtiBuffModule();
				m_skillModule = new CitSkillModule();

				m_entityWrapper = CreateEntityWrapper();
				m_entityDataSheet = CreateDataSheet();
				m_entityActivity = CreateActivity();
				m_entityTargeting = CreateTargeting();
				m_entityAttachPoint = CreateEntityAttachPoint();
				// Slot i is bound to collider type (EEntityColliderType)i, so slots 0 to 2 map to
				// the first three types. Without a GameObjectInventory all three slots stay null.
				m_colliders = new Chiji.Game.Entity.CtiCollider[3];
				
				GameObjectInventory inventory = trans.GetComponent<GameObjectInventory>();
				if (inventory != null)
				{
					for (int i = 0; i < m_colliders.Length; ++i)
					{
						m_colliders[i] = inventory.AddComponent<Chiji.Game.Entity.CtiCollider>((int)i);
						m_colliders[i].Attach(this, (EEntityColliderType)i);
					}
				}	
			}

			// Create Post Component
			PostAttach(trans);

			// Create Singleton Component For Display Weapon
			if (trans != null)
            {
				CreateWeaponSystem(attachData);
            }			
	    }

		// override
		public override bool InAOI
		{
			get
			{
				// A local player is always treated as inside its own area of interest.
				return true;
			}
			set
			{
			}
		}
	};

}
