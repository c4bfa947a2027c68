// Stand-in for Unity's UnityEngine.CharacterController: an upright capsule that Move slides along the other colliders.
using System;

namespace UnityEngine
{
    public class CharacterController : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public float slopeLimit { get; set; } = 45f;
        public float skinWidth { get; set; } = 0.08f;
        public float minMoveDistance { get; set; } = 0.001f;

        public bool isGrounded { get; private set; }
        public CollisionFlags collisionFlags { get; private set; }
        public Vector3 velocity { get; private set; }

        internal void World(out Vector3 a, out Vector3 b, out float r)
        {
            CapsuleCollider.CapsuleWorld(this, center, radius, height, 1, out a, out b, out r);
        }

        /// <summary>Moves by motion, stopping at and sliding along the solid colliders in the way.</summary>
        public CollisionFlags Move(Vector3 motion)
        {
            Transform t = transform;
            Vector3 start = t.position;
            CollisionFlags flags = CollisionFlags.None;
            if (motion.magnitude < minMoveDistance)
            {
                velocity = Vector3.zero;
                return collisionFlags;
            }

            Vector3 a, b;
            float r;
            World(out a, out b, out r);
            Vector3 moved = Vector3.zero;
            Vector3 remaining = motion;
            // Here slopeLimit only decides whether a contact counts as Below; the capsule still
            // slides up any steeper slope it meets, where Unity's controller refuses to climb
            // slopes steeper than the limit.
            float groundCos = (float)Math.Cos(slopeLimit * Mathf.Deg2Rad);
            int mask = Physics.GetLayerCollisionMask(gameObject.layer);
            for (int iteration = 0; iteration < 4; iteration++)
            {
                float length = remaining.magnitude;
                if (length < 1E-06f) break;
                Vector3 dir = remaining / length;
                RaycastHit nearest = new RaycastHit();
                bool blocked = false;
                foreach (Collider c in Physics.Candidates(mask, QueryTriggerInteraction.Ignore))
                {
                    if (c == this || c.gameObject == gameObject || Physics.GetIgnoreCollision(this, c)) continue;
                    RaycastHit hit;
                    bool overlap;
                    if (Physics.CapsuleSweep(c, a + moved, b + moved, r, dir, length + skinWidth, out hit, out overlap) && !overlap
                        && (!blocked || hit.distance < nearest.distance))
                    {
                        nearest = hit;
                        blocked = true;
                    }
                }
                if (!blocked)
                {
                    moved += remaining;
                    break;
                }
                float step = Math.Max(0f, Math.Min(length, nearest.distance - skinWidth));
                moved += dir * step;
                Vector3 n = nearest.normal;
                if (n.y >= groundCos) flags |= CollisionFlags.Below;
                else if (n.y <= -0.7f) flags |= CollisionFlags.Above;
                else flags |= CollisionFlags.Sides;
                remaining = dir * (length - step);
                float into = Vector3.Dot(remaining, n);
                if (into < 0f) remaining -= n * into;
            }

            t.position = start + moved;
            float dt = Time.deltaTime;
            velocity = dt > 0f ? moved / dt : Vector3.zero;
            collisionFlags = flags;
            isGrounded = (flags & CollisionFlags.Below) != 0;
            return flags;
        }

        internal override bool ShapeRaycast(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
        {
            Vector3 a, b;
            float r;
            World(out a, out b, out r);
            return PhysicsGeometry.RayCapsule(origin, direction, a, b, r, out distance, out normal);
        }

        internal override bool ShapeSphereCast(Vector3 origin, Vector3 direction, float radius, out float distance)
        {
            Vector3 a, b, n;
            float r;
            World(out a, out b, out r);
            return PhysicsGeometry.RayCapsule(origin, direction, a, b, r + radius, out distance, out n);
        }

        internal override Vector3 ShapeClosestPoint(Vector3 position)
        {
            Vector3 a, b;
            float r;
            World(out a, out b, out r);
            return PhysicsGeometry.CapsuleClosestPoint(position, a, b, r);
        }

        internal override Bounds ShapeBounds()
        {
            Vector3 a, b;
            float r;
            World(out a, out b, out r);
            return PhysicsGeometry.CapsuleBounds(a, b, r);
        }

        internal override float ShapeSegmentDistance(Vector3 p, Vector3 q, out Vector3 onSegment, out Vector3 onShape)
        {
            Vector3 a, b;
            float r;
            World(out a, out b, out r);
            return PhysicsGeometry.CapsuleSegmentDistance(p, q, a, b, r, out onSegment, out onShape);
        }
    }
}
