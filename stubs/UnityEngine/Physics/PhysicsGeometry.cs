// Stand-in for the geometry inside Unity's physics engine: ray, sphere and capsule tests against boxes, spheres and capsules.
using System;

namespace UnityEngine
{
    // World-space shape tests used by the colliders. Directions passed in are unit length.
    internal static class PhysicsGeometry
    {
        internal const float kSkin = 1E-04f;

        internal static Vector3 ClosestPointOnSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            float len2 = Vector3.Dot(ab, ab);
            if (len2 < 1E-12f) return a;
            float t = Mathf.Clamp01(Vector3.Dot(p - a, ab) / len2);
            return a + ab * t;
        }

        // Closest points between segments p1-q1 and p2-q2.
        internal static void ClosestPointsSegmentSegment(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 c1, out Vector3 c2)
        {
            Vector3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
            float a = Vector3.Dot(d1, d1), e = Vector3.Dot(d2, d2), f = Vector3.Dot(d2, r);
            float s, t;
            if (a <= 1E-12f && e <= 1E-12f)
            {
                c1 = p1;
                c2 = p2;
                return;
            }
            if (a <= 1E-12f)
            {
                s = 0f;
                t = Mathf.Clamp01(f / e);
            }
            else
            {
                float c = Vector3.Dot(d1, r);
                if (e <= 1E-12f)
                {
                    t = 0f;
                    s = Mathf.Clamp01(-c / a);
                }
                else
                {
                    float b = Vector3.Dot(d1, d2);
                    float denom = a * e - b * b;
                    s = denom > 1E-12f ? Mathf.Clamp01((b * f - c * e) / denom) : 0f;
                    t = (b * s + f) / e;
                    if (t < 0f)
                    {
                        t = 0f;
                        s = Mathf.Clamp01(-c / a);
                    }
                    else if (t > 1f)
                    {
                        t = 1f;
                        s = Mathf.Clamp01((b - c) / a);
                    }
                }
            }
            c1 = p1 + d1 * s;
            c2 = p2 + d2 * t;
        }

        // First entry of a ray into a sphere; false when the ray starts inside or misses.
        internal static bool RaySphere(Vector3 o, Vector3 d, Vector3 c, float r, out float t, out Vector3 normal)
        {
            t = 0f;
            normal = Vector3.zero;
            Vector3 oc = o - c;
            float cc = Vector3.Dot(oc, oc) - r * r;
            if (cc <= 0f) return false;
            float b = Vector3.Dot(oc, d);
            if (b > 0f) return false;
            float h = b * b - cc;
            if (h < 0f) return false;
            t = -b - (float)Math.Sqrt(h);
            if (t < 0f) t = 0f;
            normal = (o + d * t - c).normalized;
            return true;
        }

        // First entry of a ray into a capsule (segment a-b, radius r); false when the ray starts inside or misses.
        internal static bool RayCapsule(Vector3 o, Vector3 d, Vector3 a, Vector3 b, float r, out float t, out Vector3 normal)
        {
            t = float.PositiveInfinity;
            normal = Vector3.zero;
            if ((o - ClosestPointOnSegment(o, a, b)).sqrMagnitude <= r * r) return false;
            bool hit = false;
            float ts;
            Vector3 ns;
            if (RaySphere(o, d, a, r, out ts, out ns) && ts < t) { t = ts; normal = ns; hit = true; }
            if (RaySphere(o, d, b, r, out ts, out ns) && ts < t) { t = ts; normal = ns; hit = true; }
            Vector3 ba = b - a;
            float baba = Vector3.Dot(ba, ba);
            if (baba > 1E-12f)
            {
                Vector3 oa = o - a;
                float bard = Vector3.Dot(ba, d), baoa = Vector3.Dot(ba, oa), rdoa = Vector3.Dot(d, oa), oaoa = Vector3.Dot(oa, oa);
                float qa = baba - bard * bard;
                float qb = baba * rdoa - baoa * bard;
                float qc = baba * oaoa - baoa * baoa - r * r * baba;
                if (qa > 1E-12f)
                {
                    float h = qb * qb - qa * qc;
                    if (h >= 0f)
                    {
                        float tc = (-qb - (float)Math.Sqrt(h)) / qa;
                        float y = baoa + tc * bard;
                        if (tc >= 0f && y > 0f && y < baba && tc < t)
                        {
                            t = tc;
                            Vector3 p = o + d * tc;
                            normal = (p - (a + ba * (y / baba))).normalized;
                            hit = true;
                        }
                    }
                }
            }
            return hit;
        }

        // First entry of a ray into an oriented box; false when the ray starts inside or misses.
        internal static bool RayBox(Vector3 o, Vector3 d, Vector3 center, Quaternion rot, Vector3 half, out float t, out Vector3 normal)
        {
            t = 0f;
            normal = Vector3.zero;
            Quaternion inv = Quaternion.Inverse(rot);
            Vector3 lo = inv * (o - center), ld = inv * d;
            if (Math.Abs(lo.x) <= half.x && Math.Abs(lo.y) <= half.y && Math.Abs(lo.z) <= half.z) return false;
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            int axis = -1;
            float sign = 0f;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(ld[i]) < 1E-12f)
                {
                    if (lo[i] < -half[i] || lo[i] > half[i]) return false;
                    continue;
                }
                float t1 = (-half[i] - lo[i]) / ld[i], t2 = (half[i] - lo[i]) / ld[i];
                float s = -1f;
                if (t1 > t2)
                {
                    float tmp = t1; t1 = t2; t2 = tmp;
                    s = 1f;
                }
                if (t1 > tMin) { tMin = t1; axis = i; sign = s; }
                if (t2 < tMax) tMax = t2;
                if (tMin > tMax) return false;
            }
            if (axis < 0 || tMax < 0f || tMin < 0f) return false;
            t = tMin;
            Vector3 ln = Vector3.zero;
            ln[axis] = sign;
            normal = rot * ln;
            return true;
        }

        // First contact of a sphere (radius r) moving along a ray with an oriented box: a ray against the box grown by r.
        internal static bool SphereCastBox(Vector3 o, Vector3 d, float r, Vector3 center, Quaternion rot, Vector3 half, out float t)
        {
            t = float.PositiveInfinity;
            bool hit = false;
            float ts;
            Vector3 ns;
            for (int i = 0; i < 3; i++)
            {
                Vector3 grown = half;
                grown[i] += r;
                if (RayBox(o, d, center, rot, grown, out ts, out ns) && ts < t) { t = ts; hit = true; }
            }
            if (r > 0f)
            {
                // the twelve edges, rounded by r
                for (int axis = 0; axis < 3; axis++)
                {
                    int u = (axis + 1) % 3, v = (axis + 2) % 3;
                    for (int su = -1; su <= 1; su += 2)
                    {
                        for (int sv = -1; sv <= 1; sv += 2)
                        {
                            Vector3 a = Vector3.zero;
                            a[u] = su * half[u];
                            a[v] = sv * half[v];
                            Vector3 b = a;
                            a[axis] = -half[axis];
                            b[axis] = half[axis];
                            if (RayCapsule(o, d, center + rot * a, center + rot * b, r, out ts, out ns) && ts < t) { t = ts; hit = true; }
                        }
                    }
                }
            }
            return hit;
        }

        internal static Vector3 ClosestPointOnBox(Vector3 p, Vector3 center, Quaternion rot, Vector3 half)
        {
            Vector3 lp = Quaternion.Inverse(rot) * (p - center);
            lp = new Vector3(Mathf.Clamp(lp.x, -half.x, half.x), Mathf.Clamp(lp.y, -half.y, half.y), Mathf.Clamp(lp.z, -half.z, half.z));
            return center + rot * lp;
        }

        // World axis-aligned bounds of an oriented box.
        internal static Bounds BoxBounds(Vector3 center, Quaternion rot, Vector3 half)
        {
            Vector3 ax = rot * new Vector3(half.x, 0f, 0f), ay = rot * new Vector3(0f, half.y, 0f), az = rot * new Vector3(0f, 0f, half.z);
            Vector3 ext = new Vector3(
                Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x),
                Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y),
                Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
            return new Bounds(center, ext * 2f);
        }

        internal static Vector3 Abs(Vector3 v) { return new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z)); }
        internal static float MaxComponent(Vector3 v) { return Math.Max(Math.Max(v.x, v.y), v.z); }

        /// <summary>The capsule's point nearest to position (position itself when inside).</summary>
        internal static Vector3 CapsuleClosestPoint(Vector3 position, Vector3 a, Vector3 b, float r)
        {
            Vector3 c = ClosestPointOnSegment(position, a, b);
            Vector3 d = position - c;
            if (d.sqrMagnitude <= r * r) return position;
            return c + d.normalized * r;
        }

        internal static Bounds CapsuleBounds(Vector3 a, Vector3 b, float r)
        {
            Bounds bounds = new Bounds(a, new Vector3(r, r, r) * 2f);
            bounds.Encapsulate(new Bounds(b, new Vector3(r, r, r) * 2f));
            return bounds;
        }

        /// <summary>The gap between the segment p-q and the capsule, with the nearest points on each.</summary>
        internal static float CapsuleSegmentDistance(Vector3 p, Vector3 q, Vector3 a, Vector3 b, float r, out Vector3 onSegment, out Vector3 onShape)
        {
            Vector3 c;
            ClosestPointsSegmentSegment(p, q, a, b, out onSegment, out c);
            onShape = CapsuleClosestPoint(onSegment, a, b, r);
            return Math.Max(0f, (onSegment - c).magnitude - r);
        }
    }
}
