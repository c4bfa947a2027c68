namespace Calrorel.Network
{
    /// <summary>
    /// One end of an in-process link: pipes join and leave each other.
    /// </summary>
    public interface IPipe
    {
        void Join(IPipe pipe);
        void Leave(IPipe pipe);
    }
}
