/// <summary>Layer mask sets of LayerMaskCache, by index in its list.</summary>
public enum ELayerMaskType
{
    /// <summary>Ground and obstacles (layers 0 and 28).</summary>
    ObjectHit = 0,
    /// <summary>What the camera and shots hit: ground, obstacles and the body colliders (layers 21 and 26).</summary>
    CameraHit = 1,
    /// <summary>The outer lock spheres (layer 21).</summary>
    LockHit = 3,
    /// <summary>Ground, obstacles and the inner body colliders of remote actors (layer 26).</summary>
    RemoteAccurateHit = 5,
}
