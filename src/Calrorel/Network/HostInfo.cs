/*
 * Holds a connection target: host, port, origin, protocol, uid, token, and a second host and port
 * pair exposed as speedIp and speedPort. Strings default to empty, numbers to zero and the token
 * to null. RenewConnection moves an instance of this onto a renewed connector.
 */
using System;

namespace Calrorel.Network
{
    public class HostInfo
    {
        private string _host = String.Empty;
        private int _port = 0;
        private string _origin = String.Empty;
        private string _protocol = String.Empty;
        private int _uid = 0;
        private byte[] _token = null;
        private string _speedHost = String.Empty;
        private int _speedPort = 0;

        public HostInfo()
        {
        }

        public string ip
        {
            get { return _host; }
            set { _host = value; }
        }

        public int port
        {
            get { return _port; }
            set { _port = value; }
        }

        public string origin
        {
            get { return _origin; }
            set { _origin = value; }
        }

        public string protocol
        {
            get { return _protocol; }
            set { _protocol = value; }
        }

        public byte[] token
        {
            get { return _token; }
            set { _token = value; }
        }

        public int uid
        {
            get { return _uid; }
            set { _uid = value; }
        }

        public string speedIp
        {
            get { return _speedHost; }
            set { _speedHost = value; }
        }

        public int speedPort
        {
            get { return _speedPort; }
            set { _speedPort = value; }
        }

        /// <summary>
        /// Copies all eight fields from info, which must not be null. The token array is shared by
        /// reference, so changing its bytes affects both instances.
        /// </summary>
        public void Set( HostInfo info)
        {
            _host = info._host;
            _port = info._port;
            _origin = info._origin;
            _protocol = info._protocol;
            _uid = info._uid;
            _token = info._token;
            _speedHost = info._speedHost;
            _speedPort = info._speedPort;
        }

    }
}
