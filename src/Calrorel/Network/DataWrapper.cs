namespace Calrorel.Network
{
    /// <summary>
    /// Raw data on its way through a connector: a received datagram/frame (command = its control code)
    /// or a serialised packet waiting in the send window (with the packet and the send arguments).
    /// Pooled; releasing it gives back its shared buffer and its packet.
    /// </summary>
    public class DataWrapper : AbstractSmartObj
    {
        public int command;
        public byte[] data;
        public int length;
        public object userdata;
        public object packetObj;
        public SharedBuffer sharedBuffer;

        public DataWrapper()
        {
        }

        public override void OnRelease()
        {
            if (sharedBuffer != null)
            {
                sharedBuffer.Release();
                sharedBuffer = null;
            }

            AbstractSmartObj pkt = packetObj as AbstractSmartObj;
            packetObj = null;
            if (pkt != null)
            {
                pkt.Release();
            }

            command = 0;
            data = null;
            length = 0;
            userdata = null;
        }
    }
}
