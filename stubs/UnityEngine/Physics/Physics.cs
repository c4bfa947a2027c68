// Stand-in for Unity's UnityEngine.Physics: real scene queries against the live colliders (no dynamics solver).
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        private static readonly List<Collider> s_Colliders = new List<Collider>();
        private static readonly HashSet<Collider> s_Known = new HashSet<Collider>();
        private static readonly HashSet<long> s_IgnoredPairs = new HashSet<long>();
        /// <summary>
        /// Every layer's mask starts as all bits set and nothing in this class changes it, so the
        /// layer never filters what CharacterController.Move sweeps against, unlike Unity's layer
        /// collision matrix, which can exclude layer pairs.
        /// </summary>
        private static readonly int[] s_LayerCollisionMasks = NewLayerMasks();

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers { get; set; } = true;

        private static int[] NewLayerMasks()
        {
            int[] masks = new int[32];
            for (int i = 0; i < 32; i++) masks[i] = ~0;
            return masks;
        }

        internal static void Register(Collider collider)
        {
            if (s_Known.Add(collider)) s_Colliders.Add(collider);
        }

        // The colliders a query sees: alive, enabled, on an active GameObject, in the layer mask, triggers as asked.
        internal static List<Collider> Candidates(int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            bool hitTriggers = queryTriggerInteraction == QueryTriggerInteraction.Collide
                || (queryTriggerInteraction == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            List<Collider> result = new List<Collider>();
            for (int i = s_Colliders.Count - 1; i >= 0; i--)
            {
                Collider c = s_Colliders[i];
                if (c == null)
                {
                    s_Known.Remove(s_Colliders[i]);
                    s_Colliders.RemoveAt(i);
                    continue;
                }
                if (!c.IsLive) continue;
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.isTrigger && !hitTriggers) continue;
                result.Add(c);
            }
            result.Reverse();
            return result;
        }

        private static bool Direction(ref Vector3 direction)
        {
            float mag = direction.magnitude;
            if (mag < 1E-12f || float.IsNaN(mag)) return false;
            direction /= mag;
            return true;
        }

        private static int ByDistance(RaycastHit a, RaycastHit b) { return a.distance.CompareTo(b.distance); }

        // ---- Raycast ----

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = new RaycastHit();
            if (!Direction(ref direction)) return false;
            bool found = false;
            foreach (Collider c in Candidates(layerMask, queryTriggerInteraction))
            {
                RaycastHit hit;
                if (c.RaycastHitOf(origin, direction, maxDistance, out hit) && (!found || hit.distance < hitInfo.distance))
                {
                    hitInfo = hit;
                    found = true;
                }
            }
            return found;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit hit;
            return Raycast(origin, direction, out hit, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit hit;
            return Raycast(ray.origin, ray.direction, out hit, maxDistance, layerMask, queryTriggerInteraction);
        }

        /// <summary>Every collider the ray enters, nearest first.</summary>
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            if (Direction(ref direction))
            {
                foreach (Collider c in Candidates(layerMask, queryTriggerInteraction))
                {
                    RaycastHit hit;
                    if (c.RaycastHitOf(origin, direction, maxDistance, out hit)) hits.Add(hit);
                }
                // Sorting makes the result nearest first, while Unity's RaycastAll gives its hits
                // in no guaranteed order.
                hits.Sort(ByDistance);
            }
            return hits.ToArray();
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return RaycastAll(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction);
        }

        // ---- SphereCast ----

        /// <summary>Sweeps a sphere; colliders it already overlaps at the start are not reported.</summary>
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = new RaycastHit();
            if (!Direction(ref direction)) return false;
            bool found = false;
            foreach (Collider c in Candidates(layerMask, queryTriggerInteraction))
            {
                if (Overlaps(c, origin, origin, radius)) continue;
                RaycastHit hit;
                if (c.SphereCastHitOf(origin, radius, direction, maxDistance, out hit) && (!found || hit.distance < hitInfo.distance))
                {
                    hitInfo = hit;
                    found = true;
                }
            }
            return found;
        }

        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return SphereCast(ray.origin, radius, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool SphereCast(Ray ray, float radius, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit hit;
            return SphereCast(ray.origin, radius, ray.direction, out hit, maxDistance, layerMask, queryTriggerInteraction);
        }

        /// <summary>Every collider the sphere touches, nearest first; those overlapped at the start have distance 0.</summary>
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            if (Direction(ref direction))
            {
                foreach (Collider c in Candidates(layerMask, queryTriggerInteraction))
                {
                    RaycastHit hit;
                    if (Overlaps(c, origin, origin, radius)) hits.Add(new RaycastHit(c, Vector3.zero, -direction, 0f));
                    else if (c.SphereCastHitOf(origin, radius, direction, maxDistance, out hit)) hits.Add(hit);
                }
                // As in RaycastAll, the hits come back sorted by distance here, where Unity's
                // SphereCastAll gives no guaranteed order.
                hits.Sort(ByDistance);
            }
            return hits.ToArray();
        }

        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return SphereCastAll(ray.origin, radius, ray.direction, maxDistance, layerMask, queryTriggerInteraction);
        }

        // ---- CapsuleCast ----

        /// <summary>Sweeps the capsule point1-point2 of this radius; colliders it already overlaps at the start are not reported.</summary>
        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = new RaycastHit();
            if (!Direction(ref direction)) return false;
            bool found = false;
            foreach (Collider c in Candidates(layerMask, queryTriggerInteraction))
            {
                RaycastHit hit;
                bool overlap;
                if (CapsuleSweep(c, point1, point2, radius, direction, maxDistance, out hit, out overlap) && !overlap
                    && (!found || hit.distance < hitInfo.distance))
                {
                    hitInfo = hit;
                    found = true;
                }
            }
            return found;
        }

        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit hit;
            return CapsuleCast(point1, point2, radius, direction, out hit, maxDistance, layerMask, queryTriggerInteraction);
        }

        // Sweep of a capsule against one collider by conservative advancement (the capsule never passes through the shape).
        internal static bool CapsuleSweep(Collider c, Vector3 p1, Vector3 p2, float radius, Vector3 direction, float maxDistance,
            out RaycastHit hit, out bool initialOverlap)
        {
            hit = new RaycastHit();
            initialOverlap = false;
            float t = 0f;
            for (int i = 0; i < 512; i++)
            {
                Vector3 onSegment, onShape;
                Vector3 offset = direction * t;
                float gap = c.SegmentDistance(p1 + offset, p2 + offset, out onSegment, out onShape) - radius;
                if (gap <= PhysicsGeometry.kSkin)
                {
                    if (i == 0 && gap <= 0f)
                    {
                        initialOverlap = true;
                        return true;
                    }
                    Vector3 n = onSegment - onShape;
                    n = n.sqrMagnitude > 1E-12f ? n.normalized : -direction;
                    hit = new RaycastHit(c, onShape, n, t);
                    return true;
                }
                t += gap;
                if (t > maxDistance) return false;
            }
            return false;
        }

        // ---- Overlap ----

        private static bool Overlaps(Collider c, Vector3 a, Vector3 b, float radius)
        {
            Vector3 onSegment, onShape;
            return c.SegmentDistance(a, b, out onSegment, out onShape) <= radius;
        }

        /// <summary>The colliders touching or inside the sphere.</summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<Collider> result = new List<Collider>();
            foreach (Collider c in Candidates(layerMask, queryTriggerInteraction))
            {
                if (Overlaps(c, position, position, radius)) result.Add(c);
            }
            return result.ToArray();
        }

        // ---- Collision filtering (used by CharacterController.Move) ----

        private static long PairKey(Collider a, Collider b)
        {
            long ia = RuntimeHelpers.GetHashCode(a), ib = RuntimeHelpers.GetHashCode(b);
            if (ia > ib)
            {
                long t = ia; ia = ib; ib = t;
            }
            return (ia << 32) ^ (ib & 0xffffffffL);
        }

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (collider1 == null || collider2 == null) return;
            if (ignore) s_IgnoredPairs.Add(PairKey(collider1, collider2));
            else s_IgnoredPairs.Remove(PairKey(collider1, collider2));
        }

        public static bool GetIgnoreCollision(Collider collider1, Collider collider2)
        {
            return s_IgnoredPairs.Contains(PairKey(collider1, collider2));
        }

        internal static int GetLayerCollisionMask(int layer)
        {
            return layer >= 0 && layer < 32 ? s_LayerCollisionMasks[layer] : ~0;
        }
    }
}
