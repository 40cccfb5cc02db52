/*
 * Returns the version numbers of the operating system and of the entry assembly as dotted strings.
 */
using System;
using System.Reflection;

namespace CommonLibs.Utils
{
    /// <summary>
    /// 系统参数工具类
    /// </summary>
    public class SystemUtil
    {
        /// <summary>
        /// 获取操作系统版本号
        /// </summary>
        /// <returns></returns>
        public static string GetOSVersion()
        {
            return Environment.OSVersion.Version.ToString();
        }

        /// <summary>
        /// 获取当前程序版本
        /// </summary>
        /// <returns></returns>
        public static string GetAppVersion()
        {
            // Reads the version of the executable that started the process, not of this library.
            return Assembly.GetEntryAssembly().GetName().Version.ToString();
        }   
    }
}
