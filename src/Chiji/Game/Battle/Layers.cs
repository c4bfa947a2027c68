namespace Chiji.Game.Battle
{
    /// <summary>
    /// Render/physics layers of an actor's model (values are the layer table's numbers): the host's own parts,
    /// other actors' parts, and parts that rays must pass through. None of them is in the shot and camera masks
    /// (LayerMaskCache): shots hit the actors' CtiCollider spheres instead.
    /// </summary>
    public enum Layers
    {
        RAYCAST_IGNORE = 2,
        /// <summary>The host's own model ("Player").</summary>
        MOUSE_OVER = 8,
        /// <summary>Other actors' models ("Enemy").</summary>
        SURFACE = 9,
    }
}
