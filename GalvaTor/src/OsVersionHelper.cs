/*
 * Reports the running Windows version in two forms: the raw version number string, and a readable
 * name with bitness. HVersion builds its name by testing version-number prefixes in order through
 * the Is* checks, and each check re-reads FVersion.
 */
using System;

namespace GalvaTor
{
    public class OsVersionHelper
    {

        public static string FVersion
        {
            get
            {
                return System.Environment.OSVersion.Version.ToString();
            }
        }

        public static string HVersion
        {
            get
            {
                string Major = "windows ";
                // Prefixes are tested in this order. For example, a version starting "6.3." fails
                // the XP and 7 checks, matches the 8 check and gives "windows 8". Anything
                // unmatched, such as "6.0.", becomes "unknow".
                if (IsXP())
                    Major += "XP";
                else if (IsWindows7())
                    Major += "7";
                else if (IsWindows8())
                    Major += "8";
                else if (IsWindows10())
                    Major += "10";
                else
                    Major += "unknow";
                // Bitness comes from the operating system, not from the current process.
                if (IsX64())
                    Major += " x64";
                else
                    Major += " x32";
                return Major;
            }
        }

        public static bool IsX64()
        {
            return System.Environment.Is64BitOperatingSystem;
        }

        public static bool IsXP()
        {
            return FVersion.StartsWith("5.1.") || FVersion.StartsWith("5.2.");
        }

        public static bool IsWindows7()
        {
            return FVersion.StartsWith("6.1.");
        }

        public static bool IsWindows8()
        {
            return FVersion.StartsWith("6.2.") || FVersion.StartsWith("6.3.");
        }

        public static bool IsWindows10()
        {
            return FVersion.StartsWith("10.");
        }
    }
}
