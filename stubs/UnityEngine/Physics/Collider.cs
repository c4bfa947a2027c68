// Stand-in for Unity's UnityEngine.Collider: a shape on a GameObject that the physics queries test.
namespace UnityEngine
{
    public class Collider : Component
    {
        private bool m_Enabled = true;
        private PhysicMaterial m_SharedMaterial;
        private bool m_MaterialInstanced;

        public Collider()
        {
            Physics.Register(this);
        }

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public bool isTrigger { get; set; }

        public PhysicMaterial sharedMaterial
        {
            get { return m_SharedMaterial; }
            set { m_SharedMaterial = value; m_MaterialInstanced = false; }
        }

        // Reading material gives this collider its own copy of the shared material, as Unity does.
        public PhysicMaterial material
        {
            get
            {
                if (!m_MaterialInstanced)
                {
                    m_SharedMaterial = m_SharedMaterial != null ? new PhysicMaterial(m_SharedMaterial) : new PhysicMaterial();
                    m_MaterialInstanced = true;
                }
                return m_SharedMaterial;
            }
            set { m_SharedMaterial = value; m_MaterialInstanced = true; }
        }

        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody rb = t.GetComponent<Rigidbody>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }

        /// <summary>World-space axis-aligned bounds of the shape (empty when disabled or inactive).</summary>
        public Bounds bounds
        {
            get
            {
                if (!IsLive) return new Bounds(Vector3.zero, Vector3.zero);
                return ShapeBounds();
            }
        }

        /// <summary>Casts a ray against this collider alone.</summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            if (!IsLive) return false;
            return RaycastHitOf(ray.origin, ray.direction, maxDistance, out hitInfo);
        }

        // Enabled, alive and on an active GameObject of the running scene (prefab templates are never hit).
        internal bool IsLive
        {
            get
            {
                if (this == null || !m_Enabled) return false;
                GameObject go = gameObject;
                return !ReferenceEquals(go, null) && go.IsLive;
            }
        }

        internal bool RaycastHitOf(Vector3 origin, Vector3 direction, float maxDistance, out RaycastHit hit)
        {
            hit = new RaycastHit();
            float t;
            Vector3 n;
            if (!ShapeRaycast(origin, direction, out t, out n) || t > maxDistance) return false;
            hit = new RaycastHit(this, origin + direction * t, n, t);
            return true;
        }

        internal bool SphereCastHitOf(Vector3 origin, float radius, Vector3 direction, float maxDistance, out RaycastHit hit)
        {
            hit = new RaycastHit();
            float t;
            if (!ShapeSphereCast(origin, direction, radius, out t) || t > maxDistance) return false;
            Vector3 c = origin + direction * t;
            Vector3 p = ShapeClosestPoint(c);
            Vector3 n = c - p;
            n = n.sqrMagnitude > 1E-12f ? n.normalized : -direction;
            hit = new RaycastHit(this, p, n, t);
            return true;
        }

        // Distance from segment a-b to the shape (0 when they touch), with the nearest points.
        internal float SegmentDistance(Vector3 a, Vector3 b, out Vector3 onSegment, out Vector3 onShape)
        {
            return ShapeSegmentDistance(a, b, out onSegment, out onShape);
        }

        // Shape queries in world space, written by each kind of collider. Directions are unit length.
        internal virtual bool ShapeRaycast(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            return false;
        }

        internal virtual bool ShapeSphereCast(Vector3 origin, Vector3 direction, float radius, out float distance)
        {
            distance = 0f;
            return false;
        }

        internal virtual Vector3 ShapeClosestPoint(Vector3 position)
        {
            return transform.position;
        }

        internal virtual Bounds ShapeBounds()
        {
            return new Bounds(transform.position, Vector3.zero);
        }

        internal virtual float ShapeSegmentDistance(Vector3 a, Vector3 b, out Vector3 onSegment, out Vector3 onShape)
        {
            // A convex shape: the distance along the segment is convex, so a golden-section search finds its minimum.
            float lo = 0f, hi = 1f;
            const float g = 0.618034f;
            float x1 = hi - g * (hi - lo), x2 = lo + g * (hi - lo);
            float f1 = PointDistance(Vector3.LerpUnclamped(a, b, x1)), f2 = PointDistance(Vector3.LerpUnclamped(a, b, x2));
            if ((b - a).sqrMagnitude > 1E-12f)
            {
                for (int i = 0; i < 40; i++)
                {
                    if (f1 <= f2)
                    {
                        hi = x2; x2 = x1; f2 = f1;
                        x1 = hi - g * (hi - lo);
                        f1 = PointDistance(Vector3.LerpUnclamped(a, b, x1));
                    }
                    else
                    {
                        lo = x1; x1 = x2; f1 = f2;
                        x2 = lo + g * (hi - lo);
                        f2 = PointDistance(Vector3.LerpUnclamped(a, b, x2));
                    }
                }
            }
            float s = (lo + hi) * 0.5f;
            float fa = PointDistance(a), fb = PointDistance(b);
            float fs = PointDistance(Vector3.LerpUnclamped(a, b, s));
            if (fa <= fs && fa <= fb) s = 0f;
            else if (fb <= fs) s = 1f;
            onSegment = Vector3.LerpUnclamped(a, b, s);
            onShape = ShapeClosestPoint(onSegment);
            return (onSegment - onShape).magnitude;
        }

        private float PointDistance(Vector3 p)
        {
            return (p - ShapeClosestPoint(p)).magnitude;
        }

        // The collider's frame in world space.
        internal Vector3 WorldPoint(Vector3 local)
        {
            Transform t = transform;
            return t.position + t.rotation * Vector3.Scale(local, t.lossyScale);
        }
    }
}
