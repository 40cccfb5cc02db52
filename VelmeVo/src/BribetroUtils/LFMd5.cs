/*
 * Streams a file through MD5 and returns 32 lowercase hex characters; with no existence check, a
 * missing file throws from File.OpenRead.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace BribetroUtils
{
    public class LFMd5
    {
        /// <summary>
        /// 文件的MD5，小写十六进制
        /// </summary>
        public static string MyMD5File(string path)
        {
            using (MD5 md5 = MD5.Create())
            using (FileStream fs = File.OpenRead(path))
            {
                return BitConverter.ToString(md5.ComputeHash(fs)).Replace("-", "").ToLower();
            }
        }
    }
}
