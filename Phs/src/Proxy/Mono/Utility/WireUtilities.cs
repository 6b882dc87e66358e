/*
 * Decodes little-endian unsigned 16- and 32-bit integers from a byte array at offset o, with the
 * lowest byte first.
 */
namespace Proxy.Mono.Utility
{
    public class WireUtilities { 
        public static ushort ReadWordData(byte[] e, int o) {
            // For example, bytes 0x34 then 0x12 give 0x1234.
            return (ushort)(e[o] + (e[o + 1] << (sizeof(byte) * 8)));
        }

        public static uint ReadDWordData(byte[] e, int o) {
            return e[o] + ((uint)e[o + 1] << (sizeof(byte) * 8)) + ((uint)e[o + 2] << (sizeof(byte) * 8 * 2)) + ((uint)e[o + 3] << (sizeof(byte) * 8 *3));
        }
    }
}
