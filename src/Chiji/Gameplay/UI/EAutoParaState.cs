namespace Chiji.Gameplay.UI
{
    /// <summary>Phase of the automatic parachute navigation (AutoParachuteUI), broadcast as an int.</summary>
    public enum EAutoParaState
    {
        e_None = 0,
        /// <summary>Falling towards the chosen spot.</summary>
        e_Move_Y,
        /// <summary>Gliding horizontally towards the chosen spot.</summary>
        e_Move_XZ,
    }
}
