/*
 * Scene states as sbyte, with INIT 0, LOADING 1 and START 2.
 */
namespace io.dranonix.chiji_protocol
{
    public enum SceneState : sbyte
    {
        INIT,
        LOADING,
        START,
    };
}
