// Stand-in for Unity's UnityEngine.Rigidbody: holds its values; on each physics step a non-kinematic body falls under
// gravity, slows by its drag and moves by its velocity, stopping at the first solid collider in its way (no solver,
// no bounce, no rotation).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        private static readonly List<Rigidbody> s_Bodies = new List<Rigidbody>();

        public Rigidbody()
        {
            s_Bodies.Add(this);
        }

        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public float mass { get; set; } = 1f;
        public bool isKinematic { get; set; }

        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public Quaternion rotation
        {
            get { return transform.rotation; }
            set { transform.rotation = value; }
        }

        /// <summary>Changes the velocity as a force of this mode applied for one physics step would.</summary>
        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (isKinematic) return;
            switch (mode)
            {
                case ForceMode.Force: velocity += force / mass * Time.fixedDeltaTime; break;
                case ForceMode.Acceleration: velocity += force * Time.fixedDeltaTime; break;
                case ForceMode.Impulse: velocity += force / mass; break;
                case ForceMode.VelocityChange: velocity += force; break;
            }
        }

        public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }

        // The physics step, after FixedUpdate: a ray from the body's position along its move finds what stops it.
        internal static void Simulate(float dt)
        {
            s_Bodies.RemoveAll(b => b == null);
            foreach (Rigidbody b in s_Bodies.ToArray())
            {
                if (b.isKinematic || !b.gameObject.IsLive) continue;
                b.velocity = (b.velocity + Physics.gravity * dt) * Mathf.Clamp01(1f - b.drag * dt);
                Vector3 move = b.velocity * dt;
                RaycastHit hit;
                if (Physics.Raycast(b.position, move, out hit, move.magnitude, Physics.GetLayerCollisionMask(b.gameObject.layer), QueryTriggerInteraction.Ignore))
                {
                    b.position = hit.point + hit.normal * PhysicsGeometry.kSkin;
                    b.velocity = Vector3.zero;
                }
                else
                {
                    b.position += move;
                }
            }
        }
    }
}
