/*
 * Formats a 32-bit number as dotted IPv4 text by shifting out its four bytes, most significant
 * first.
 */
namespace GalvaTor.Utils
{
    public class IPAddressHelper
    {
        /// <summary>
        /// 主机字节序的数字转点分IPv4，16909060 => "1.2.3.4"
        /// </summary>
        public static string Uint32ToString(uint ip)
        {
            return string.Format("{0}.{1}.{2}.{3}", ip >> 24, (ip >> 16) & 0xFF, (ip >> 8) & 0xFF, ip & 0xFF);
        }
    }
}
