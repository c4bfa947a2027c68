// Stand-in for ootii's com.ootii.Actors.ActorController (Actor Controller asset, with this project's additions
// CollisionOverlapEX, GetGroundDistance, IgnoreUseTransform, ForceGroundingDistance): a kinematic character
// body moved through the engine's Transform, kept on the ground found by physics rays, pulled by gravity; while
// UseTransformPosition it stays where others place its Transform (a seat).
using System.Collections.Generic;
using UnityEngine;

namespace com.ootii.Actors
{
    /// <summary>Ground contact of the actor after its last update.</summary>
    public class ActorState
    {
        public bool IsGrounded;
        public Vector3 GroundSurfaceDirectNormal = Vector3.up;
    }

    public class ActorController : MonoBehaviour
    {
        /// <summary>Body shapes in use, one bit each (1 standing, 2 crouching, 8 prone, 16 seated).</summary>
        public int BodyShapeLayers = 1;
        public int CollisionTriggerLayer;
        public bool OrientToGround;
        public bool IsGravityEnabled = true;
        public bool FreezeRotationX;
        public bool FreezeRotationZ;
        public bool ForceGrounding = true;
        public float ForceGroundingDistance = 0.3f;
        public bool IsEnabled = true;
        public bool ShowDebug;
        public bool UseTransformPosition;
        public bool UseTransformRotation;
        public bool IgnoreUseTransform;
        /// <summary>Speed (m/s) at which the actor follows the ground down a step.</summary>
        public float StepDownSpeed = 10f;
        public float OverlapRadius = 0.4f;
        /// <summary>Height (m) of the body shapes' lowest sphere above the ground under the feet.</summary>
        const float kGroundClearance = 0.05f;
        public float MaxSlopeAngle = 45f;
        public float Mass = 1f;

        public ActorState State = new ActorState();

        private Vector3 m_velocity;
        private Vector3 m_fallVelocity;
        private Vector3 m_pendingMove;
        private Vector3 m_groundNormal = Vector3.up;
        private Transform m_ground;
        private Vector3 m_groundLastPos;
        private readonly HashSet<Collider> m_ignored = new HashSet<Collider>();

        public Transform Transform { get { return transform; } }

        public Vector3 Position { get { return transform.position; } }

        /// <summary>Velocity of the last update (m/s).</summary>
        public Vector3 Velocity { get { return m_velocity; } }

        public bool IsGrounded { get { return State.IsGrounded; } }

        /// <summary>Slope (degrees) of the ground under the actor.</summary>
        public float WorldGroundSurfaceAngle { get { return Vector3.Angle(State.GroundSurfaceDirectNormal, Vector3.up); } }

        /// <summary>Moves by a world offset at the next update.</summary>
        public void Move(Vector3 movement)
        {
            m_pendingMove += movement;
        }

        /// <summary>Moves by an offset in the actor's own frame at the next update.</summary>
        public void RelativeMove(Vector3 movement)
        {
            m_pendingMove += transform.rotation * movement;
        }

        /// <summary>Adds a push (N·s): the velocity changes by impulse / Mass.</summary>
        public void AddImpulse(Vector3 impulse)
        {
            m_fallVelocity += impulse / Mathf.Max(Mass, 0.0001f);
            if (impulse.y > 0f)
                State.IsGrounded = false;
        }

        public void SetPosition(Vector3 position)
        {
            transform.position = position;
            m_pendingMove = Vector3.zero;
        }

        /// <summary>Turns the actor to the yaw of the given rotation.</summary>
        public void SetYaw(Quaternion yaw)
        {
            Vector3 e = yaw.eulerAngles;
            transform.rotation = Quaternion.Euler(0f, e.y, 0f);
        }

        public void Rotate(Quaternion rotation)
        {
            transform.rotation = rotation * transform.rotation;
        }

        /// <summary>The ground's up the actor is kept to (while OrientToGround).</summary>
        public void ForceGroundNormal(Vector3 normal)
        {
            m_groundNormal = normal;
        }

        /// <summary>Stands on a moving object (a vehicle seat): the actor is carried along; null to leave it.</summary>
        public void SetGround(Transform ground)
        {
            m_ground = ground;
            if (ground != null)
                m_groundLastPos = ground.position;
        }

        public void IgnoreCollision(Collider collider, bool ignore)
        {
            if (collider == null) return;
            if (ignore) m_ignored.Add(collider);
            else m_ignored.Remove(collider);
        }

        /// <summary>Whether the body shapes given by bodyLayers, placed at position, overlap something solid (the
        /// lowest sphere rests kGroundClearance above the feet: the ground stood on is no obstacle).</summary>
        public bool CollisionOverlapEX(Vector3 position, Quaternion rotation, float radiusScale, int bodyLayers)
        {
            float radius = OverlapRadius * radiusScale;
            float height = BodyHeight(bodyLayers);
            Vector3 up = rotation * Vector3.up;
            for (float h = radius + kGroundClearance; h <= Mathf.Max(radius + kGroundClearance, height - radius) + 0.001f; h += radius)
            {
                foreach (Collider c in Physics.OverlapSphere(position + up * h, radius))
                {
                    if (IsSolidOther(c)) return true;
                }
            }
            return false;
        }

        /// <summary>Distance from position down (against up) to the ground; float.MaxValue when there is none.</summary>
        public float GetGroundDistance(Vector3 position, Vector3 up)
        {
            RaycastHit hit;
            if (FindGround(position + up * 0.1f, -up, float.MaxValue, out hit))
                return Mathf.Max(0f, hit.distance - 0.1f);
            return float.MaxValue;
        }

        void Update()
        {
            if (!IsEnabled)
                return;
            float dt = Time.deltaTime;
            if (dt <= 0f)
                return;

            Vector3 start = transform.position;
            Vector3 pos = start + m_pendingMove;
            m_pendingMove = Vector3.zero;

            Vector3 carried = Vector3.zero;
            if (m_ground != null)
            {
                carried = m_ground.position - m_groundLastPos;
                m_groundLastPos = m_ground.position;
            }
            if (UseTransformPosition)
            {
                // placed by others (the seat it is a child of): it stays there, moving as its ground moves
                m_velocity = carried / dt;
                return;
            }
            pos += carried;

            if (IsGravityEnabled && !(State.IsGrounded && m_fallVelocity.y <= 0f))
                m_fallVelocity += Physics.gravity * dt;
            pos += m_fallVelocity * dt;

            // ground under the body, searched over the whole drop of this frame (a fast fall does not pass through it)
            RaycastHit hit;
            float drop = Mathf.Max(0f, start.y - pos.y);
            float probe = 0.5f + drop;
            float reach = probe + (ForceGrounding && State.IsGrounded ? ForceGroundingDistance + StepDownSpeed * dt : 0.05f);
            if (m_fallVelocity.y <= 0f && FindGround(pos + Vector3.up * probe, Vector3.down, reach, out hit))
            {
                pos.y = hit.point.y;
                State.IsGrounded = true;
                State.GroundSurfaceDirectNormal = hit.normal;
                m_fallVelocity = Vector3.zero;
            }
            else
            {
                State.IsGrounded = false;
                State.GroundSurfaceDirectNormal = Vector3.up;
            }

            transform.position = pos;
            if (OrientToGround)
            {
                Vector3 fwd = Vector3.ProjectOnPlane(transform.forward, m_groundNormal);
                if (fwd.sqrMagnitude > 1e-6f)
                    transform.rotation = Quaternion.LookRotation(fwd, m_groundNormal);
            }
            m_velocity = (pos - start) / dt;
        }

        bool FindGround(Vector3 origin, Vector3 dir, float distance, out RaycastHit ground)
        {
            ground = default(RaycastHit);
            bool found = false;
            foreach (RaycastHit h in Physics.RaycastAll(origin, dir, distance))
            {
                if (!IsSolidOther(h.collider)) continue;
                if (!found || h.distance < ground.distance)
                {
                    ground = h;
                    found = true;
                }
            }
            return found;
        }

        bool IsSolidOther(Collider c)
        {
            if (c == null || c.isTrigger || !c.enabled || m_ignored.Contains(c)) return false;
            return !c.transform.IsChildOf(transform);
        }

        static float BodyHeight(int bodyLayers)
        {
            if ((bodyLayers & 1) != 0 || (bodyLayers & 16) != 0) return 1.8f;
            if ((bodyLayers & 2) != 0) return 1.2f;
            return 0.5f;
        }
    }
}
