namespace Chiji.Game.Weapon
{
    /// <summary>How a bullet flies: what the throw preview needs to draw its path.</summary>
    public interface IBulletEntityData
    {
        /// <summary>Speed at launch (m/s).</summary>
        float v0 { get; }

        /// <summary>Air drag of the bullet's rigidbody.</summary>
        float drag { get; }
    }
}
