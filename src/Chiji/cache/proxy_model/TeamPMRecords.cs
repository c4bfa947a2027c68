using Io.Dranonix.ChijiProtocol.Pb;

namespace Chiji.cache.proxy_model
{
    /// <summary>
    /// Proxy-model record: one member of TeamPM.member, keyed by uid.
    /// </summary>
    public class TeamMemberPM
    {
        public int uid;
        public TeamMemberDTO data;
        public bool isReady;
        public int equipHat;
        public int equipBackpack;
        public int equipAgent;
    }
}
