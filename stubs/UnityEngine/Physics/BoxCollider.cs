// Stand-in for Unity's UnityEngine.BoxCollider.
namespace UnityEngine
{
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;

        private void World(out Vector3 c, out Quaternion rot, out Vector3 half)
        {
            Transform t = transform;
            c = WorldPoint(center);
            rot = t.rotation;
            half = PhysicsGeometry.Abs(Vector3.Scale(size, t.lossyScale)) * 0.5f;
        }

        internal override bool ShapeRaycast(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
        {
            Vector3 c, half;
            Quaternion rot;
            World(out c, out rot, out half);
            return PhysicsGeometry.RayBox(origin, direction, c, rot, half, out distance, out normal);
        }

        internal override bool ShapeSphereCast(Vector3 origin, Vector3 direction, float radius, out float distance)
        {
            Vector3 c, half;
            Quaternion rot;
            World(out c, out rot, out half);
            return PhysicsGeometry.SphereCastBox(origin, direction, radius, c, rot, half, out distance);
        }

        internal override Vector3 ShapeClosestPoint(Vector3 position)
        {
            Vector3 c, half;
            Quaternion rot;
            World(out c, out rot, out half);
            return PhysicsGeometry.ClosestPointOnBox(position, c, rot, half);
        }

        internal override Bounds ShapeBounds()
        {
            Vector3 c, half;
            Quaternion rot;
            World(out c, out rot, out half);
            return PhysicsGeometry.BoxBounds(c, rot, half);
        }
    }
}
