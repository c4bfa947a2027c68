namespace Chiji.Gameplay.UI
{
    /// <summary>Auto parachute target chosen in AutoParachuteUI: none, the recommended spot or the player's own spot.</summary>
    public enum E_AUTO_TYPE
    {
        E_NONE,
        E_RECOMMEND,
        E_CUSTOM,
    }
}
