namespace Chiji.Game.Weapon
{
    /// <summary>An item of the battle: a scene uid and a static-data rid.</summary>
    public interface IItemInterface
    {
        /// <summary>
        /// ItemEntity also copies this value onto its spawn wrapper when it is set.
        /// </summary>
        int Uid { get; set; }

        int Rid { get; set; }
    }
}
