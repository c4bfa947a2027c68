// Stand-in for Unity's UnityEngine.SphereCollider.
namespace UnityEngine
{
    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;

        private void World(out Vector3 c, out float r)
        {
            c = WorldPoint(center);
            r = System.Math.Abs(radius) * PhysicsGeometry.MaxComponent(PhysicsGeometry.Abs(transform.lossyScale));
        }

        internal override bool ShapeRaycast(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
        {
            Vector3 c;
            float r;
            World(out c, out r);
            return PhysicsGeometry.RaySphere(origin, direction, c, r, out distance, out normal);
        }

        internal override bool ShapeSphereCast(Vector3 origin, Vector3 direction, float radius, out float distance)
        {
            Vector3 c, n;
            float r;
            World(out c, out r);
            return PhysicsGeometry.RaySphere(origin, direction, c, r + radius, out distance, out n);
        }

        internal override Vector3 ShapeClosestPoint(Vector3 position)
        {
            Vector3 c;
            float r;
            World(out c, out r);
            Vector3 d = position - c;
            if (d.sqrMagnitude <= r * r) return position;
            return c + d.normalized * r;
        }

        internal override Bounds ShapeBounds()
        {
            Vector3 c;
            float r;
            World(out c, out r);
            return new Bounds(c, new Vector3(r, r, r) * 2f);
        }

        internal override float ShapeSegmentDistance(Vector3 a, Vector3 b, out Vector3 onSegment, out Vector3 onShape)
        {
            Vector3 c;
            float r;
            World(out c, out r);
            onSegment = PhysicsGeometry.ClosestPointOnSegment(c, a, b);
            onShape = ShapeClosestPoint(onSegment);
            return System.Math.Max(0f, (onSegment - c).magnitude - r);
        }
    }
}
