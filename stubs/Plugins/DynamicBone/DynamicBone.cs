// Stand-in for the DynamicBone asset's DynamicBone component (springy hair and cloth bones): only the update rate
// the project sets; the bones are not simulated.
using UnityEngine;

public class DynamicBone : MonoBehaviour
{
    /// <summary>Simulation steps per second.</summary>
    public float m_UpdateRate = 60.0f;
}
