/*
 * Switches address selection by setting the precedence of the IPv4-mapped prefix ::ffff:0:0/96
 * with netsh. A value of 60 ranks IPv4 above native IPv6, since ::/0 has 40 in the Windows default
 * table, and 35 puts back the default value. Failures are only logged.
 */
using System;

namespace GalvaTor.Utils
{
    /// <summary>
    /// 加速时让IPv4优先于IPv6，停止后恢复
    /// </summary>
    public class IPv6Helper
    {
        public static void Disable()
        {
            SetPrefixPolicy("60");
        }

        public static void Enable()
        {
            SetPrefixPolicy("35");
        }

        private static void SetPrefixPolicy(string precedence)
        {
            try
            {
                SystemHelper.ExeCmd("netsh", "interface ipv6 set prefixpolicy ::ffff:0:0/96 " + precedence + " 4");
            }
            catch (Exception ex)
            {
                LOG.ERROR("设置IPv6前缀策略失败：" + ex.Message);
            }
        }
    }
}
