/*
 * Turns start at sign-in on or off for the current user by writing or deleting a value under the
 * HKEY_CURRENT_USER Run key, named after the configured process name. Any registry failure comes
 * back as false instead of an exception.
 */
using Microsoft.Win32;
using System.Windows.Forms;

namespace GalvaTor.Utils
{
    /// <summary>
    /// 开机启动：当前用户的 Run 注册表项
    /// </summary>
    public class BootStartHelper
    {
        private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

        public static bool Enable()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RunKey))
                {
                    key.SetValue(Default.UserConf.MainProccessName, "\"" + Application.ExecutablePath + "\"");
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static bool Disable()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RunKey))
                {
                    // Passing false makes a missing value no error, so disabling twice still
                    // returns true.
                    key.DeleteValue(Default.UserConf.MainProccessName, false);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
