/*
 * Small string utilities: substring extraction, in-order subsequence matching, digit checks,
 * random text, a uid wrapper with hash-derived digits, and a reversible scrambling used for stored
 * passwords. Encrypt inverts each UTF-8 byte, Base64-encodes the result, strips the padding and
 * records its length in a two-character marker, then prepends a random-length random prefix
 * announced by a second marker. Decrypt reverses these steps using the same two tables and returns
 * an empty string on any malformed input.
 */
using System;
using System.Text;

namespace GalvaTor
{
 public static class StringHelper
    {
        private static string[] RndEncryptTable = new string[] { "MA", "cQ", "cw", "Yw", "Zg", "dA", "aA", "bQ", "aw", "bw", "Ow" };
        private static string[] RndDecryptTable = new string[] { "MA", "cQ", "cw" };

        /// <summary>
        /// Returns the text between the first occurrence of left and the first occurrence of right
        /// after it, or empty when either is missing. For example, Between("a[b]c", "[", "]") gives
        /// "b".
        /// </summary>
        public static string Between(string src,string left,string right)
        {
            if (string.IsNullOrWhiteSpace(src))
                return string.Empty;

            int st = src.IndexOf(left);
            if (st < 0)
                return string.Empty;
            st += left.Length;

            if (st < 0 || src.IndexOf(right, st) < 0)
                return string.Empty;

            return src.Substring(st,  src.IndexOf(right, st) - st);

            
        }
        /// <summary>
        /// Checks whether strSon's characters appear in strMum in the same order, not necessarily
        /// adjacent, comparing in lowercase by default. For example, "ace" is found in "abcde" but
        /// "aec" is not. An empty strSon always matches, and a null argument lands in the catch and
        /// yields false.
        /// </summary>
        public static bool NoLinkSubString(string strMum, string strSon, bool bNocase = true)
        {
            try
            {
                if (bNocase)
                {
                    strMum = strMum.ToLower();
                    strSon = strSon.ToLower();
                }
                int Son_i = 0;
                for (int Mum_i = 0; Mum_i < strMum.Length && Son_i < strSon.Length; Mum_i++)
                {
                    if (strMum[Mum_i] == strSon[Son_i])
                        Son_i++;
                }
                if (Son_i == strSon.Length)
                    return true;
                else
                    return false;
            }
            catch { }
            return false;
        }
        /// <summary>
        /// Wraps uid between two two-digit numbers taken from the first and last hex byte of its
        /// MD5 string, each reduced mod 100. For example, a first byte "ff" is 255, giving "55". If
        /// hashing or parsing throws, fixed digits are used instead.
        /// </summary>
        public static string MixUid(string uid)
        {
            try
            {
                string md5hex = MD5Helper.MyMD5String(uid);
                int b1, b2;
                b1 = int.Parse(md5hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber) % 100;
                b2 = int.Parse(md5hex.Substring(md5hex.Length - 2, 2), System.Globalization.NumberStyles.HexNumber) % 100;
                return b1.ToString("00") + uid + b2.ToString("00");
            }
            catch
            {
                return "15" + uid + "54";
            }
        }

        public static bool IsMathString(string str)
        {
            if (string.IsNullOrWhiteSpace(str))
                return false;
            foreach (char nchar in str)
            {
                if (nchar < '0' || nchar > '9')
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Each of Length characters is drawn from the 64-character Base64 alphabet using the
        /// shared MyRnd. A Length of 0 or less gives an empty string.
        /// </summary>
        public static string GetRndString(int Length)
        {
            string table = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
            string Result = "";
            for (int CI = 0; CI < Length; CI++)
            {
                Result += table[MyRnd.Next(table.Length)];
            }
            return Result;
        }
        public static System.Random MyRnd = new Random();//随机数

        public static string Encrypt(string Buffer)
        {
            try
            {
                string Result = "";
                int CI = 0;
                byte[] bBuff = System.Text.UTF8Encoding.UTF8.GetBytes(Buffer);
                for (CI = 0; CI < bBuff.Length; CI++)
                    bBuff[CI] = (byte)~bBuff[CI];
                Result = Convert.ToBase64String(bBuff);
                // The number of trailing '=' characters (0, 1 or 2) picks the marker from
                // RndDecryptTable. For example, one input byte encodes to four characters ending
                // in "==", so the marker is index 2.
                if ((CI = Result.IndexOf('=')) != -1)
                {
                    int xTrim = Result.Length - CI;
                    Result = Result.Substring(0, CI);
                    Result = RndDecryptTable[xTrim] + Result;
                }
                else
                    Result = RndDecryptTable[0] + Result;
                // rnd ranges from 1 to 10. It picks the leading marker at that index and also sets
                // how many random characters follow, which is how Decrypt knows how much to skip.
                int rnd = MyRnd.Next(1, 11);
                return RndEncryptTable[rnd] + GetRndString(rnd) + Result;
            }
            catch (System.Exception)
            {
                return "";
            }
        }

        public static string Decrypt(this string Buffer)
        {
            try
            {
                string Result = "";
                int CI = 0;
                if (Buffer.Length < 2)
                    return "";
                Result = Buffer.Substring(0, 2);
                CI = Array.FindIndex(RndEncryptTable, (target) => { return target == Result; });
                if (CI == -1)
                    return "";
                // Skips the marker plus CI random characters. CI is the marker's table index, so
                // it equals the prefix length Encrypt wrote.
                Buffer = Buffer.Substring(2 + CI);
                if (Buffer.Length < 2)
                    return "";
                Result = Buffer.Substring(0, 2);
                CI = Array.FindIndex(RndDecryptTable, (target) => { return target == Result; });
                if (CI == -1)
                    return "";
                // Restores the recorded padding, then tops the length up to a multiple of 4. For
                // example, a length of 6 gets two more '=' characters, while a length of 8 gets
                // none because 4 - 0 is clamped to 0.
                Buffer = Buffer.Substring(2) + "".PadRight(CI, '=');
                CI = (4 - Buffer.Length % 4);
                CI = (CI >= 4) ? 0 : CI;
                Buffer += "".PadRight(CI, '=');

                byte[] bBuff = Convert.FromBase64String(Buffer);
                for (CI = 0; CI < bBuff.Length; CI++)
                    bBuff[CI] = (byte)~bBuff[CI];
                Result = Encoding.UTF8.GetString(bBuff);
                return Result;
            }
            catch (System.Exception)
            {
                return "";
            }
        }
    }
}
