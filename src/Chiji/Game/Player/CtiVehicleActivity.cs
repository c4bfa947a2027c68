/*
 * Keeps a vehicle's motion in step between clients. When this client drives it, the controller
 * moves the body and FrameTick only derives a world velocity. Otherwise FrameTick takes the newest
 * server snapshot for the entity's uid and eases the transform towards it. SaveSnapshot and
 * LoadSnapshot pack and unpack position, rotation and velocity with the same three compressors,
 * and the controller carries two extra params.
 */
using UnityEngine;
using Chiji.Game.Entity;
using Chiji.Network;
using Chiji.Util;

namespace Chiji.Game.Player
{
    /// <summary>
    /// Activity of a vehicle (car or titan). The client that drives it moves it through its controller and puts
    /// its state into the client snapshot; on the other clients it follows the server's latest snapshot of it.
    /// Burning and destruction are shown by the vehicle's controller.
    /// </summary>
    public class CtiVehicleActivity : CtiAbstractActivity
    {
        /// <summary>
        /// Frame of the last snapshot taken. Starting at -1 lets the first snapshot with frame 0 or
        /// more be taken.
        /// </summary>
        private int m_lastFrame = -1;
        /// <summary>
        /// Seconds one easing window lasts. It stays 0 until a snapshot arrives, which blocks
        /// easing.
        /// </summary>
        private float m_lerpTime;
        private Vector3 m_toPos;
        private Quaternion m_toRot = Quaternion.identity;
        /// <summary>
        /// Starts true, so the first snapshot places the vehicle at once instead of gliding it
        /// there from where it spawned.
        /// </summary>
        private bool m_initalSnapShot = true;

        private compressed_quaternion c_quat = new compressed_quaternion();
        private compressed_linear_velocity c_vel = new compressed_linear_velocity();
        private compressed_64bit_postion c_pos = new compressed_64bit_postion();

        public CtiVehicleActivity(IEntity masterEntity) : base(masterEntity) { }

        public override bool initalSnapShot
        {
            set { m_initalSnapShot = value; }
        }

        /// <summary>True when this client drives the vehicle (its controller saves the snapshots).</summary>
        private bool isDrivenHere
        {
            get { return m_master.playerController != null && m_master.playerController.isLocal; }
        }

        public override bool ProcessEvent(CtiClientEvent e)
        {
            return false;
        }

        public override void Tick(float deltaTime)
        {
        }

        public override void FrameTick(float deltaTime)
        {
            if (m_master == null || m_master.cachedTrans == null)
            {
                return;
            }

            CtiEntityWrapper controller = m_master.playerController;
            if (isDrivenHere)
            {
                // Rotates the controller's local velocity into world space. The transform itself
                // is left to the controller.
                m_currentVelocity = m_master.cachedTrans.rotation * controller.localVelocity;
                return;
            }

            CtiSnapShotData latest = CtiFrameSync.instance.GetLatestSnapshot(m_master.entityUid);
            // Only a newer frame resets the target. A repeated frame keeps easing towards the
            // target already set.
            if (latest != null && latest.frame > m_lastFrame)
            {
                m_lastFrame = latest.frame;
                // The client tick interval is in milliseconds, so 100 gives a window of 0.1 s.
                m_lerpTime = CtiAsyncClient.c_client_tick_interval * 0.001f;
                m_toPos = c_pos.FromI64ToVector(latest.position);
                m_toRot = c_quat.FromI32ToQuaternion(latest.rotation);
                m_currentVelocity = c_vel.FromI32ToVector(latest.LinearVel);
                if (controller != null)
                {
                    controller.loadMiscData(latest.param0, latest.param1);
                }
                if (m_initalSnapShot)
                {
                    m_initalSnapShot = false;
                    SetEntityPosition(m_toPos);
                    SetEntityRotation(m_toRot);
                    // Returns so the same frame does not also ease after the jump.
                    return;
                }
            }
            // Returns while no snapshot has been applied yet.
            if (m_initalSnapShot || m_lerpTime <= 0f)
            {
                return;
            }

            // Each frame closes deltaTime/m_lerpTime of the remaining gap. For example, 0.02/0.1
            // closes a fifth of it. A frame longer than the window is clamped to 1 and lands on
            // the target.
            float rate = Mathf.Clamp01(deltaTime / m_lerpTime);
            SetEntityPosition(Vector3.Lerp(entityPosition, m_toPos, rate));
            SetEntityRotation(Quaternion.Lerp(entityRotation, m_toRot, rate));
        }

        public override void SaveSnapshot(CtiSnapShotData args)
        {
            args.position = (CtiCryptValue)c_pos.VectorToI64(entityPosition, 0);
            args.rotation = (CtiCryptValue)c_quat.QuaternionToI32(entityRotation);
            args.LinearVel = (CtiCryptValue)c_vel.VectorToI32(currentVelocity);
            if (m_master.playerController != null)
            {
                m_master.playerController.SaveMiscData(ref args);
            }
        }

        public override void LoadSnapshot(CtiSnapShotData args)
        {
            // Applies the snapshot at once, with no easing, unlike FrameTick.
            m_currentVelocity = c_vel.FromI32ToVector(args.LinearVel);
            SetEntityRotation(c_quat.FromI32ToQuaternion(args.rotation));
            SetEntityPosition(c_pos.FromI64ToVector(args.position));
            if (m_master.playerController != null)
            {
                m_master.playerController.loadMiscData(args.param0, args.param1);
            }
        }

        /// <summary>The vehicle is badly damaged: it starts burning.</summary>
        public void BurningCar()
        {
            if (m_master.playerController != null)
            {
                m_master.playerController.Burning(null);
            }
        }

        /// <summary>The vehicle is destroyed; with playEffect its explosion is shown.</summary>
        public void DestroyCar(bool playEffect)
        {
            // Clears velocity first, so the wreck reports no motion.
            m_currentVelocity = Vector3.zero;
            if (m_master.playerController != null)
            {
                m_master.playerController.Destroy(null, playEffect);
            }
        }
    }
}
