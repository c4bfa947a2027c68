// Stand-in for Unity's UnityEngine.CapsuleCollider.
using System;

namespace UnityEngine
{
    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        /// <summary>The axis of the capsule: 0 = x, 1 = y, 2 = z.</summary>
        public int direction { get; set; } = 1;

        internal void World(out Vector3 a, out Vector3 b, out float r)
        {
            CapsuleWorld(this, center, radius, height, direction, out a, out b, out r);
        }

        // The segment and radius of a capsule shape in world space, scaled as Unity scales capsules.
        internal static void CapsuleWorld(Collider col, Vector3 center, float radius, float height, int direction, out Vector3 a, out Vector3 b, out float r)
        {
            Transform t = col.transform;
            Vector3 s = PhysicsGeometry.Abs(t.lossyScale);
            int axis = Mathf.Clamp(direction, 0, 2);
            float radial = 0f;
            for (int i = 0; i < 3; i++) if (i != axis) radial = Math.Max(radial, s[i]);
            r = Math.Abs(radius) * radial;
            float half = Math.Max(Math.Abs(height) * s[axis] * 0.5f, r);
            Vector3 dir = Vector3.zero;
            dir[axis] = 1f;
            dir = t.rotation * dir;
            Vector3 c = col.WorldPoint(center);
            a = c - dir * (half - r);
            b = c + dir * (half - r);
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
