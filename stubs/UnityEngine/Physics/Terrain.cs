// Stand-in for Unity's UnityEngine.Terrain and UnityEngine.TerrainCollider: a flat ground at the terrain's height.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Terrain : Behaviour
    {
        private static readonly List<Terrain> s_Terrains = new List<Terrain>();

        public Terrain()
        {
            s_Terrains.Add(this);
        }

        /// <summary>The first live terrain (enabled, on an active GameObject), or null.</summary>
        public static Terrain activeTerrain
        {
            get
            {
                for (int i = s_Terrains.Count - 1; i >= 0; i--)
                {
                    if (s_Terrains[i] == null) s_Terrains.RemoveAt(i);
                }
                foreach (Terrain t in s_Terrains)
                {
                    if (t.enabled && !ReferenceEquals(t.gameObject, null) && t.gameObject.IsLive) return t;
                }
                return null;
            }
        }

        public float heightmapPixelError { get; set; } = 5f;
        public float detailObjectDensity { get; set; } = 1f;
        public float detailObjectDistance { get; set; } = 80f;

        /// <summary>Height of the ground under worldPosition relative to the terrain's own position: the ground is flat, so 0.</summary>
        public float SampleHeight(Vector3 worldPosition)
        {
            // Unity samples the terrain's heightmap here, but this stub always gives 0.
            return 0f;
        }

        /// <summary>
        /// Does nothing here, where Unity applies pending terrain changes.
        /// </summary>
        public void Flush()
        {
        }
    }

    // The ground as a collider: everything at or below the terrain's height is solid.
    public class TerrainCollider : Collider
    {
        private float GroundY { get { return transform.position.y; } }

        internal override bool ShapeRaycast(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
        {
            return Plane(origin, direction, GroundY, out distance, out normal);
        }

        internal override bool ShapeSphereCast(Vector3 origin, Vector3 direction, float radius, out float distance)
        {
            Vector3 normal;
            return Plane(origin, direction, GroundY + radius, out distance, out normal);
        }

        private static bool Plane(Vector3 origin, Vector3 direction, float y, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.up;
            if (origin.y <= y || direction.y >= 0f) return false;
            distance = (origin.y - y) / -direction.y;
            return true;
        }

        internal override Vector3 ShapeClosestPoint(Vector3 position)
        {
            float y = GroundY;
            return position.y <= y ? position : new Vector3(position.x, y, position.z);
        }

        internal override Bounds ShapeBounds()
        {
            float y = GroundY;
            Bounds b = new Bounds();
            // The bounds are a slab 2E+06 wide whose top is the ground height, whatever the
            // terrain's size, whereas Unity's bounds follow the size of the terrain data.
            b.SetMinMax(new Vector3(-1E+06f, y - 1E+06f, -1E+06f), new Vector3(1E+06f, y, 1E+06f));
            return b;
        }

        internal override float ShapeSegmentDistance(Vector3 a, Vector3 b, out Vector3 onSegment, out Vector3 onShape)
        {
            onSegment = a.y <= b.y ? a : b;
            onShape = ShapeClosestPoint(onSegment);
            return System.Math.Max(0f, onSegment.y - GroundY);
        }
    }
}
