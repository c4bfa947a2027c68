/*
 * Titan scene states as sbyte; the first three match SceneState's numbers and INTERCEPT adds 3.
 */
namespace io.dranonix.chiji_protocol
{
    public enum TitanSceneState : sbyte
    {
        INIT,
        LOADING,
        START,
        INTERCEPT,
    };
}
