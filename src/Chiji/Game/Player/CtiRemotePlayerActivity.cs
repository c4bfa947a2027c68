/*
 * Moves a remote player's entity each frame from network snapshots cached by CtiFrameSync.
 * FrameTick picks one of two paths from CtiAsyncClient.c_client_trusted. One path eases toward the
 * newest snapshot and then extrapolates with velocity. The other interpolates between the two
 * cached snapshots around a delayed sync time. Both decode compressed position, rotation, velocity
 * and a packed yaw/pitch view direction through the codec fields, and the position codec's
 * integer_data also drives the player's state. Riding parents the player transform to the ride
 * point or detaches it.
 */
using UnityEngine;
using Chiji;
using Chiji.Util;
using DG.Tweening;
using Chiji.Network;
using Chiji.Game.Entity;

namespace Chiji.Game.Player
{
	public class CtiRemotePlayerActivity : CtiAbstractActivity
	{
		private float m_lerp_duration;
		private float m_lerp_ticks;
		private Quaternion m_origin_rotation;
		private Quaternion m_target_rotation;
		private Vector3 m_origin_position;
		private Vector3 m_target_position;

		public CtiRemotePlayerActivity (IEntity masterEntity) : base(masterEntity){}

		public override bool ProcessEvent (CtiClientEvent e)
		{
			return false;
		}
		public override ActionID Ride_AbilityStarted (ActionPoint point)
		{
			// While steering, the current action is kept and the base ride logic is skipped.
			if(IsSteer)
			{
				return m_ActionID;
			}
			ActionID result = base.Ride_AbilityStarted(point);
			// On Stay the player is parented to the ride point with a reset local transform, so it
			// sits exactly on the point at unit scale.
			if(result == ActionID.Stay)
			{
				master.playerController.Transform.parent = point.transform;
				master.playerController.Transform.localPosition = Vector3.zero;
				master.playerController.Transform.localRotation = Quaternion.identity;
				master.playerController.Transform.localScale = Vector3.one;
			}
			return result;
		}
		public override ActionID Ride_AbilityStopped (int to_outside)
		{
			ActionID res = base.Ride_AbilityStopped (to_outside);
			// A None result means the ride ended, so the transform goes back to the scene root
			// with its scale reset.
			if(res == ActionID.None)
			{
				master.playerController.Transform.parent = null;
				master.playerController.Transform.localScale = Vector3.one;
			}
			return res;
		}

		/// <summary>
		/// Only a setter is offered; setting true makes the trusted path snap to the next snapshot
		/// instead of easing.
		/// </summary>
		public override bool initalSnapShot {
			set {
				_initalSnapShot = value;
			}
		}

		/// <summary>
		/// Pooled copy of one cached snapshot plus its frame id, fetched from SmartReferencePool
		/// and released by the caller after use.
		/// </summary>
		class CtiPlayerSyncSnapshot : AbstractSmartObj
		{
			public int frameID;
			public CtiCryptValue position;
			public CtiCryptValue velocity;
			public CtiCryptValue rotation;
			public CtiCryptValue viewDir;

			public CtiPlayerSyncSnapshot(){

			}

			public override void OnRelease ()
			{
				
			}

		}
		/// <summary>
		/// Only snapshots newer than lastFrame are taken. The easing time is the client tick
		/// interval in seconds (a 100 ms tick gives 0.1 s). t counts down from it, and each frame
		/// eases by deltaTime/lerpTime (0.016/0.1 = 0.16). After t runs out, position is
		/// extrapolated from velocity.
		/// </summary>
		private void FrameTick_TrustedByClient(float deltaTime)
		{
			CtiSnapShotData lastSnapShotData = GetRecvSnapshot ();
			if(lastSnapShotData != null && lastSnapShotData.frame > lastFrame)
			{
				lerpTime = (((float)CtiAsyncClient.c_client_tick_interval) * 0.001f);
				t = lerpTime;
				lastFrame = lastSnapShotData.frame;
				_toPos = c_pos.FromI64ToVector (lastSnapShotData.position);
				// The player state comes from integer_data of the position just decoded. Entering
				// REBORN raises _initalSnapShot, so the block below snaps position, rotation and
				// view direction in this same call.
				if(c_pos.integer_data != (int)player.playerState)
				{
					player.playerState = (EPlayerState)c_pos.integer_data;
					_initalSnapShot = player.playerState == EPlayerState.E_PLAYER_ST_REBORN ? true : false;
				}
				_toRot = c_quat.FromI32ToQuaternion (lastSnapShotData.rotation);
				Vector3 velocity = c_vel.FromI32ToVector (lastSnapShotData.LinearVel);
				short dirYaw = 0;
				short dirPitch = 0;
				// param0 holds yaw and pitch packed as two shorts.
				CtiBitUtility.UnpackInt2Short (lastSnapShotData.param0, out dirYaw, out dirPitch);
				_toViewDir = CtiUtility.YawPitch2Forward (dirYaw, dirPitch);
				if (_initalSnapShot) {
					_initalSnapShot = false;
					m_viewDir = _toViewDir;
					SetEntityPosition (_toPos);
					SetEntityRotation (_toRot);
				}
				m_currentVelocity = velocity;
			}
			// Nothing moves until the first snapshot has snapped the entity, because
			// _initalSnapShot starts true.
			if(!_initalSnapShot)
			{
				float lerpRate = (deltaTime / lerpTime);
				Quaternion rot = this.entityRotation;
				Vector3 pos = this.entityPosition;
				if(t > 0)
				{
					pos = Vector3.Lerp (pos, _toPos, lerpRate);
				}
				else
				{
					// In extrapolation the vertical velocity is kept while the rest decays toward
					// zero. Steps whose squared length is 0.01 or less (length 0.1 or less) are
					// dropped.
					float originY = m_currentVelocity.y;
					Vector3 deltaMovement = currentVelocity * deltaTime;
					pos += deltaMovement.sqrMagnitude > 0.01f ? deltaMovement : Vector3.zero;
					m_currentVelocity = Vector3.Lerp(m_currentVelocity, Vector3.zero, lerpRate);
					m_currentVelocity.y = originY;
				}
				SetEntityPosition (pos);
				rot = Quaternion.Lerp (rot, _toRot, lerpRate);
				SetEntityRotation (rot);
				m_viewDir = Vector3.Lerp (m_viewDir, _toViewDir, lerpRate);
				t -= deltaTime;
			}
		}

		private int lastFromFrame = -1;
		private int lastToFrame = -1;
		/// <summary>
		/// lastFrame is read only by the trusted path, to reject old or repeated snapshots.
		/// </summary>
		private int lastFrame = -1;
		/// <summary>
		/// First this eases the foot position toward the last target and adds a velocity step. Then
		/// it computes render time as game seconds minus c_interpo_time, divided by the tick
		/// length, to get a fractional frame. For example, 10.4 gives from 10, to 11, rate 0.4. An
		/// exact integer gives the same frame twice with rate 0.
		/// </summary>
		private void FrameTick_Normally(float deltaTime)
		{
			Quaternion rot = entityRotation;
			Vector3 pos = m_master.playerController.footPosition;

			m_currentVelocity = Vector3.Lerp (m_currentVelocity, _toVelocity, deltaTime);
			if (!_inital) {
				pos = Vector3.Lerp (pos, _toPos, deltaTime);
				rot = Quaternion.Slerp (rot, _toRot, deltaTime);
			}
			Vector3 deltaMovement = m_currentVelocity * deltaTime;
			if(deltaMovement.sqrMagnitude > 0.001f)
			{
				pos += deltaMovement;
			}

			SetEntityPosition (pos);
			SetEntityRotation (rot);

			m_master.entityHandler.Rotation = rot;
			float syncTime = CtiAsyncClient.instance.realGameTime * 0.001f;
			float fromToRate = (syncTime - CtiUtility.c_interpo_time) / (((float)CtiAsyncClient.c_client_tick_interval) * 0.001f);
			int fromFrame = Mathf.FloorToInt (fromToRate);
			int toFrame = Mathf.CeilToInt (fromToRate);
			// The fractional frame is negative until more time than c_interpo_time has passed.
			if(fromFrame >= 0 && toFrame >= 0)
			{
				if(lastFromFrame != fromFrame || lastToFrame != toFrame)
				{
					lastFromFrame = fromFrame;
					lastToFrame = toFrame;
				}
				float lerpRate = fromToRate - fromFrame;
				CtiPlayerSyncSnapshot snapShotData_from = GetRecvSnapshot (fromFrame);
				CtiPlayerSyncSnapshot snapShotData_to = GetRecvSnapshot (toFrame);
				// If either frame is not cached, the pose from the easing step above stands.
				if(snapShotData_from == null || snapShotData_to == null)
				{
					return;
				}
				if(snapShotData_from.frameID != fromFrame || snapShotData_to.frameID != toFrame)
				{
					return;
				}

				Vector3 pos_from = c_pos.FromI64ToVector (snapShotData_from.position);
				Vector3 pos_to = c_pos.FromI64ToVector (snapShotData_to.position);
				// c_pos last decoded pos_to, so the state comes from the later frame.
				if(c_pos.integer_data != (int)player.playerState)
				{
					player.playerState = (EPlayerState)c_pos.integer_data;
				}

				Quaternion rot_from = c_quat.FromI32ToQuaternion (snapShotData_from.rotation);
				Quaternion rot_to = c_quat.FromI32ToQuaternion (snapShotData_to.rotation);
				Vector3 vel_from = c_vel.FromI32ToVector (snapShotData_from.velocity);
				Vector3 vel_to = c_vel.FromI32ToVector (snapShotData_to.velocity);

				short dirYaw = 0;
				short dirPitch = 0;
				CtiBitUtility.UnpackInt2Short (snapShotData_from.viewDir, out dirYaw, out dirPitch);
				Vector3 viewDir_from = CtiUtility.YawPitch2Forward (dirYaw, dirPitch);
				CtiBitUtility.UnpackInt2Short (snapShotData_to.viewDir, out dirYaw, out dirPitch);
				Vector3 viewDir_to = CtiUtility.YawPitch2Forward (dirYaw, dirPitch);

				Vector3 pos_target = Vector3.Lerp (pos_from, pos_to, lerpRate);
				Quaternion rot_target = Quaternion.Slerp (rot_from, rot_to, lerpRate);
				Vector3 viewDir_target = Vector3.Lerp (viewDir_from, viewDir_to, lerpRate);
				SetEntityRotation (rot_target);
				m_viewDir = viewDir_target;
				m_currentVelocity = Vector3.Lerp (vel_from, vel_to, lerpRate);
				// The foot position is written so the next frame's easing starts from this point.
				// The targets saved below feed that easing when no snapshot pair is found.
				m_master.playerController.footPosition = pos_target;
				SetEntityPosition (pos_target);
				_toVelocity = vel_to;
				_fromPos = pos_from;
				_toPos = pos_to;
				_toRot = rot_to;
				if(_inital)
				{
					_inital = false;
				}
				// Both pooled snapshots go back to the pool here.
				if(snapShotData_from != null)
				{
					snapShotData_from.Release ();
				}
				if(snapShotData_to != null)
				{
					snapShotData_to.Release ();
				}
			}
		}
		bool _inital = true;
		Vector3 _toVelocity = Vector3.zero;
		Vector3 _fromPos;
		Vector3 _toPos;
		Vector3 _toViewDir;
		Quaternion _toRot;
		/// <summary>
		/// Nothing happens with no player state, while steering or before spawning.
		/// </summary>
		public override void FrameTick(float deltaTime)
		{
			if(player.playerState == EPlayerState.E_PLAYER_ST_NONE) return;
			if(IsSteer) return;
			if(player.gameState == EPlayerGameState.E_PLAYER_GS_NOT_SPAWNED) return;
			if(!CtiAsyncClient.c_client_trusted)
			{
				FrameTick_Normally (deltaTime);
			}
			else
			{
				FrameTick_TrustedByClient (deltaTime);
			}
		}
		public override void Tick(float deltaTime)
		{}
		/// <summary>
		/// t is the easing time left in the trusted path; lerpTime gets its real value from the
		/// first accepted snapshot.
		/// </summary>
		float t = 1.0f;
		float lerpTime = float.MinValue;
		/// <summary>
		/// Returns a pooled copy only when the cached entry's frame matches the one asked for; the
		/// caller must Release it.
		/// </summary>
		private CtiRemotePlayerActivity.CtiPlayerSyncSnapshot GetRecvSnapshot(int frame)
		{
			CtiSnapShotData snapshotB = CtiFrameSync.instance.GetCachedSnapshot (m_master.entityUid, frame);
			if (snapshotB != null && snapshotB.frame == frame) {
				CtiPlayerSyncSnapshot snapObj = SmartReferencePool.instance.Fetch<CtiRemotePlayerActivity.CtiPlayerSyncSnapshot> (32, 4);
				snapObj.position = snapshotB.position;
				snapObj.rotation = snapshotB.rotation;
				snapObj.viewDir = snapshotB.param0;
				snapObj.velocity = snapshotB.LinearVel;
				snapObj.frameID = frame;
				return snapObj;
			}
			return null;
		}
		private CtiSnapShotData GetRecvSnapshot()
		{
			CtiSnapShotData snapshotB = CtiFrameSync.instance.GetLatestSnapshot (m_master.entityUid);
			return snapshotB;
		}
		/// <summary>
		/// The current pose is encoded with the same codecs, and 0 goes in the position's integer
		/// slot.
		/// </summary>
		public override void SaveSnapshot (CtiSnapShotData args)
		{
			args.rotation = (CtiCryptValue)c_quat.QuaternionToI32 (entityRotation);
			args.position = (CtiCryptValue)c_pos.VectorToI64 (entityPosition, 0);
			args.LinearVel = (CtiCryptValue)c_vel.VectorToI32 (currentVelocity);
		}
		/// <summary>
		/// After decoding and applying the pose, ApplyMotion runs, and then the motion state, the
		/// cached transform position and the velocity are pushed to entityHandler.
		/// </summary>
		public override void LoadSnapshot(CtiSnapShotData args)
		{ 
			m_currentVelocity = c_vel.FromI32ToVector (args.LinearVel);
			SetEntityRotation (c_quat.FromI32ToQuaternion (args.rotation));

			SetEntityPosition (c_pos.FromI64ToVector (args.position));
			this.ApplyMotion ();
			this.m_master.entityHandler.MotionState = this.m_motionState;
			this.m_master.entityHandler.Position = this.m_master.cachedTrans.position;
			this.m_master.entityHandler.CurrentVelocity = this.m_currentVelocity;
		}
		public override void Suicide ()
		{
			base.Suicide ();
			// Velocity is zeroed after the base handling, so no extrapolation carries on from the
			// old motion.
			m_currentVelocity = Vector3.zero;
		}
		Chiji.Util.compressed_quaternion c_quat = new Chiji.Util.compressed_quaternion ();
		Chiji.Util.compressed_linear_velocity c_vel = new Chiji.Util.compressed_linear_velocity ();
		/// <summary>
		/// c_pos keeps integer_data from its last decode, and the tick methods read it as player
		/// state, so decode order matters.
		/// </summary>
		Chiji.Util.compressed_64bit_postion c_pos = new Chiji.Util.compressed_64bit_postion ();
		bool _initalSnapShot = true;
	}
}
