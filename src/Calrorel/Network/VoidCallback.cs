namespace Calrorel.Network
{
    /// <summary>A notification without arguments (connected, closed, timed out).</summary>
    public delegate void VoidCallback();
}
