/*
 * Streams a file through SHA-1 and returns the 20-byte digest as 40 lowercase hex characters; only
 * a missing file gives an empty string, while one that exists but cannot be opened still throws.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace GalvaTor.Utils
{
    public class MySha1
    {
        /// <summary>
        /// 文件的SHA-1，小写十六进制；文件不存在时返回空字符串
        /// </summary>
        public static string MySha1File(string path)
        {
            if (!File.Exists(path))
                return string.Empty;

            using (SHA1 sha1 = SHA1.Create())
            using (FileStream fs = File.OpenRead(path))
            {
                return BitConverter.ToString(sha1.ComputeHash(fs)).Replace("-", "").ToLower();
            }
        }
    }
}
