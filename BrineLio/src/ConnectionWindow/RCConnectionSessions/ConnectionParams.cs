/*
 * Value type holding a connection's type and, for gateway connections, its protocol, gateway and
 * port strings; setters are private, and ToString renders the display text.
 */
using System;
using System.Web;

namespace ConnectionWindow.RCConnectionSessions
{
    internal struct ConnectionParams
    {
        #region Constructor
        public ConnectionParams(ConnectionType type)
        {
            Type = type;
            // Only the type is known here, so all three strings start as null.
            Protocol = Gateway = Port = null;
        }

        public ConnectionParams(ConnectionType type, string protocol, string gateway, string port)
        {
            Type = type;
            Protocol = protocol;
            Gateway = gateway;
            Port = port;
        }
        #endregion 

        public ConnectionType Type { get; private set; }
        public string Protocol { get; private set; }
        public string Gateway { get; private set; }
        public string Port { get; private set; }

        public override string ToString()
        {
            // A port that is empty, unparsable or "0" leaves nPort at 0, so it is left out: "443"
            // gives "Gateway: gw1 on tcp|443", and "abc" gives "Gateway: gw1 on tcp".
            int nPort = 0;
            if (string.IsNullOrEmpty(Port) == false)
                int.TryParse(Port, out nPort);
            // Disk recordings ignore the gateway fields entirely.
            if (Type != ConnectionType.DiskRecording)
            {
                if (nPort == 0)
                    return string.Format("Gateway: {0} on {1}", Gateway, Protocol); 
                else
                    return string.Format("Gateway: {0} on {1}|{2}", Gateway, Protocol, Port);
            }
            else
            {
                return "Disk Recording";
            }
        }
    }
}
