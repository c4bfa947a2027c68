namespace Chiji.Game.Battle
{
    /// <summary>
    /// Render/physics layers of an actor's model (values are the layer table's numbers): the host's own parts,
    /// other actors' parts, and the other actors' hit boxes (their trigger colliders).
    /// </summary>
    public enum Layers
    {
        /// <summary>Other actors' hit boxes: the inner layer of the shot mask (LayerMaskCache CameraHit), which the
        /// targeting maps back to the actor (CtiPlayerManager.RegisterCollide).</summary>
        RAYCAST_IGNORE = 26,
        /// <summary>The host's own model ("Player").</summary>
        MOUSE_OVER = 8,
        /// <summary>Other actors' models ("Enemy").</summary>
        SURFACE = 9,
    }
}
