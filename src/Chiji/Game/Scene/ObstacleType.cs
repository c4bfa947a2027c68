namespace Chiji.Game.Scene
{
    /// <summary>The obstacle role of a dynamic scene object (PhysxDynamicWrapper.meType); only plain doors (None) open and close.</summary>
    public enum ObstacleType
    {
        eObstacleTypeNone = 0,
    }
}
