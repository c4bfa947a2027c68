namespace Chiji.Sound
{
    /// <summary>The battle's ground-surface sounds; made for a battle and destroyed when it ends.</summary>
    public class SurfaceManager : MonoSingleton<SurfaceManager>
    {
    }
}
