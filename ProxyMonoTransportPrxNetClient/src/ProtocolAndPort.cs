/*
 * Pairs a protocol name with a port, parsed from and written back as "protocol|port", where port 0
 * stands for no port.
 */
using System;

namespace Proxy.Mono.Transport.PrxNetClient
{
    public class ProtocolAndPort
    {
        public ProtocolAndPort(String i, int j)
        {
            Protocol = i;
            Port = j;
        }

        public ProtocolAndPort(String i)
        {
            String[] parts = i.Split('|');
            Protocol = parts[0];
            // A missing or non-ushort second part, such as "tcp|abc" or "tcp|70000", leaves Port
            // at 0, and any parts after the second are ignored.
            if (parts.Length > 1)
                Port = ((ushort.TryParse(parts[1], out ushort num)) ? ((int)num) : 0);
            else
                Port = 0;
        }

        public String Protocol { get; set; }
        public int Port { get; set; }

        public override String ToString()
        {
            // Port 0 drops the suffix, so "udp|0" is written back as "udp".
            return (Port == 0) ? Protocol : (string.Format("{0}|{1}", Protocol, Port.ToString()));
        }
    }
}
