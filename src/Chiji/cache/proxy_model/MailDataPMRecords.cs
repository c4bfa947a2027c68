using Io.Dranonix.ChijiProtocol.Pb;

namespace Chiji.cache.proxy_model
{
    /// <summary>
    /// Proxy-model record: one mail of MailDataPM.mails, keyed by uid.
    /// </summary>
    public class MailPM
    {
        public int uid;
        public int status;
        public MailDTO data;
    }
}
