namespace Chiji.PhysX
{
    /// <summary>A per-tick callback taking the step's duration in seconds.</summary>
    public delegate void TickCallback(float deltaTime);
}
