// Stand-in for Edy's Vehicle Physics' EVP.VehicleController, in the project's modified form that is an entity
// wrapper of a vehicle (MasterID, miID, LinkPoints come from CtiEntityWrapper). The car is driven kinematically:
// throttle and brake change its speed along its forward axis, steering turns it while it moves.
using UnityEngine;

namespace EVP
{
    public class VehicleController : CtiEntityWrapper
    {
        public float steerInput;
        public float throttleInput;
        public float brakeInput;
        public float handbrakeInput;

        /// <summary>Top speed (m/s).</summary>
        public float maxSpeedForward = 27.0f;
        public float acceleration = 6.0f;
        public float brakeDeceleration = 12.0f;
        /// <summary>Turn rate (degrees/s) at full steer.</summary>
        public float maxSteerRate = 60.0f;

        private float m_speed;

        /// <summary>Speed along the vehicle's forward axis (m/s), negative backwards.</summary>
        public float speed { get { return m_speed; } }

        public override Vector3 localVelocity { get { return new Vector3(0f, 0f, m_speed); } }

        public override float maxSpeed { get { return maxSpeedForward; } }

        void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            float throttle = Mathf.Clamp(throttleInput, -1f, 1f);
            m_speed += throttle * acceleration * dt;

            float braking = Mathf.Clamp01(brakeInput) + Mathf.Clamp01(handbrakeInput);
            if (braking > 0f)
                m_speed = Mathf.MoveTowards(m_speed, 0f, braking * brakeDeceleration * dt);
            m_speed = Mathf.Clamp(m_speed, -maxSpeedForward * 0.3f, maxSpeedForward);

            if (Mathf.Abs(m_speed) > 0.1f)
            {
                float turn = Mathf.Clamp(steerInput, -1f, 1f) * maxSteerRate * dt * Mathf.Sign(m_speed);
                transform.rotation = Quaternion.AngleAxis(turn, Vector3.up) * transform.rotation;
            }
            Vector3 level = new Vector3(transform.forward.x, 0f, transform.forward.z).normalized;   // on level ground
            transform.position += level * m_speed * dt;
        }
    }
}
