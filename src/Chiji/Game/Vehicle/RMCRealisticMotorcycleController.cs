// Stand-in for the Realistic Motorcycle Controller asset's RMCRealisticMotorcycleController, in the project's form.
using UnityEngine;

/// <summary>
/// Stand-in for the Realistic Motorcycle Controller asset's controller, in the project's form: a two-wheeled
/// VehicleController that crashes (and throws its rider) when it leans over too far.
/// </summary>
public class RMCRealisticMotorcycleController : EVP.VehicleController
{
    /// <summary>Lean (degrees) beyond which the bike has crashed.</summary>
    public float crashAngle = 70f;

    public bool IsCrashed()
    {
        return Vector3.Angle(transform.up, Vector3.up) > crashAngle;
    }
}
