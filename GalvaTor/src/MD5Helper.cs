/*
 * Hashes the UTF-8 bytes of a string with MD5 and returns the 16-byte digest as 32 lowercase hex
 * characters, with BitConverter's dashes removed.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace GalvaTor
{
    public class MD5Helper
    {
        /// <summary>
        /// 字符串(UTF-8)的MD5，小写十六进制
        /// </summary>
        public static string MyMD5String(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "").ToLower();
            }
        }
    }
}
