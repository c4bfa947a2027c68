using Io.Dranonix.ChijiProtocol.Pb;

namespace Chiji.cache.proxy_model
{
    /// <summary>
    /// Proxy-model record: one friend of SNSDataPM.friends, keyed by uid.
    /// </summary>
    public class SNSFriendPM
    {
        public int uid;
        public SNSFriendStatusDTO status;
        public PlayerPortraitDTO data;
    }

    /// <summary>
    /// Proxy-model record: one friend invitation of SNSDataPM.invitation, keyed by uid.
    /// </summary>
    public class SNSInvitationPM
    {
        public int uid;
        public PlayerPortraitDTO data;
    }
}
