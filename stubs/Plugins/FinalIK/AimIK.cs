// Stand-in for Final IK's RootMotion.FinalIK.AimIK (RootMotion): the aim solver turns its aiming transform
// toward IKPosition, by IKPositionWeight, when Update() is called.
using UnityEngine;

namespace RootMotion.FinalIK
{
    /// <summary>A bone of an IK chain.</summary>
    public class IKBone
    {
        public Transform transform;
    }

    public class IKSolverAim
    {
        public float IKPositionWeight = 1f;
        public Vector3 IKPosition;
        /// <summary>The transform that should point at IKPosition (a gun barrel, a head).</summary>
        public Transform transform;
        /// <summary>When set, IKPosition follows it.</summary>
        public Transform target;
        public IKBone[] bones = new IKBone[0];

        public void Update()
        {
            if (target != null)
                IKPosition = target.position;
            if (transform == null || IKPositionWeight <= 0f)
                return;
            Vector3 dir = IKPosition - transform.position;
            if (dir.sqrMagnitude < 1e-6f)
                return;
            Quaternion aimed = Quaternion.FromToRotation(transform.forward, dir.normalized) * transform.rotation;
            transform.rotation = Quaternion.Slerp(transform.rotation, aimed, Mathf.Clamp01(IKPositionWeight));
        }
    }

    public class AimIK : MonoBehaviour
    {
        public IKSolverAim solver = new IKSolverAim();
    }
}
