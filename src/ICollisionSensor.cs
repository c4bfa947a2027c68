using UnityEngine;

/// <summary>Told by CtiCollisionHitDetection when its object touches a collider on one of the sensor's layers.</summary>
public interface ICollisionSensor
{
    /// <summary>Layers (bit mask) the sensor reacts to.</summary>
    int layerMask { get; set; }

    void OnCollided(Collider col);
}
