// Stand-in for Unity's physics value types: UnityEngine.RaycastHit, QueryTriggerInteraction, ForceMode,
// CollisionFlags, PhysicMaterial and Collision.
using System;

namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal = 0,
        Ignore = 1,
        Collide = 2
    }

    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        VelocityChange = 2,
        Acceleration = 5
    }

    [Flags]
    public enum CollisionFlags
    {
        None = 0,
        Sides = 1,
        Above = 2,
        Below = 4
    }

    public struct RaycastHit
    {
        private Vector3 m_Point;
        private Vector3 m_Normal;
        private float m_Distance;
        private Collider m_Collider;

        internal RaycastHit(Collider collider, Vector3 point, Vector3 normal, float distance)
        {
            m_Collider = collider;
            m_Point = point;
            m_Normal = normal;
            m_Distance = distance;
        }

        public Vector3 point { get { return m_Point; } set { m_Point = value; } }
        public Vector3 normal { get { return m_Normal; } set { m_Normal = value; } }
        public float distance { get { return m_Distance; } set { m_Distance = value; } }
        public Collider collider { get { return m_Collider; } }
        /// <summary>
        /// Unity gives the attached Rigidbody's Transform when there is one; this stub always gives
        /// the collider's own Transform.
        /// </summary>
        public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }
    }

    public class PhysicMaterial : Object
    {
        public PhysicMaterial()
        {
            name = "";
        }

        public PhysicMaterial(string name)
        {
            this.name = name;
        }

        internal PhysicMaterial(PhysicMaterial source)
        {
            name = source.name + " (Instance)";
            bounciness = source.bounciness;
            staticFriction = source.staticFriction;
            dynamicFriction = source.dynamicFriction;
        }

        public float bounciness { get; set; }
        public float staticFriction { get; set; } = 0.6f;
        public float dynamicFriction { get; set; } = 0.6f;
    }

    public class Collision
    {
        internal Collision(Collider collider, Vector3 relativeVelocity)
        {
            this.collider = collider;
            this.relativeVelocity = relativeVelocity;
        }

        public Collider collider { get; private set; }
        public Vector3 relativeVelocity { get; private set; }
        /// <summary>
        /// Unity gives the attached Rigidbody's GameObject and Transform when there is one; these
        /// two properties give the collider's.
        /// </summary>
        public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }
}
