/// <summary>
/// A pooled byte buffer shared by the network code and the FlatBuffers builders:
/// fetch it from the pool (growing <c>buffer</c> when it is too small), use <c>buffer</c> from <c>offset</c>, release it.
/// </summary>
public class SharedBuffer : AbstractSmartObj
{
    public const int kDefaultSize = 1024;

    public byte[] buffer = new byte[kDefaultSize];
    public int offset;

    public SharedBuffer()
    {
    }

    public override void OnRelease()
    {
        offset = 0;
    }
}
