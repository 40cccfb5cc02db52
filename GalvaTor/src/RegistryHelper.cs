/*
 * Reads and writes string values under HKEY_CURRENT_USER at Software\major\minor\section, built
 * from three name parts. Each call opens its own key handle, creating the path if needed, and
 * closes it in a finally block. Write reports failure as false, and Read reports it as an empty
 * string.
 */
using Microsoft.Win32;
using System;

namespace GalvaTor
{
    public class RegistryHelper
    {
        /// <summary>
        /// Opens the key writable, creating it when it does not exist. Any failure, including the
        /// key still being null, surfaces as a plain Exception with a fixed message, so the
        /// original cause is not passed on.
        /// </summary>
        private static RegistryKey OpenMyUserInfoKey(string major, string minor, string section)
        {
            try
            {
                RegistryKey key = null;
                string subKey = string.Format("Software\\{0}\\{1}\\{2}", major, minor, section);
                try
                {
                    key = Registry.CurrentUser.OpenSubKey(subKey, true);
                }
                catch { }
                if (key == null)
                {
                    key = Registry.CurrentUser.CreateSubKey(subKey);
                }
                if (key == null)
                {
                    throw new Exception("注册表打开失败");
                }
                return key;
            }
            catch (Exception)
            {
                throw new Exception("注册表打开失败");
            }
        }
        public static bool Write(string key, string value, string major, string minor, string section)
        {
            RegistryKey subKey = null;
            try
            {
                subKey = OpenMyUserInfoKey(major, minor, section);
                subKey.SetValue(key, value, RegistryValueKind.String);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (subKey != null)
                {
                    subKey.Close();
                }
            }
        }

        /// <summary>
        /// Reading also creates the key path if it is absent. A missing value makes GetValue return
        /// null, whose ToString throws into the catch, so a missing value and a registry error both
        /// read as an empty string.
        /// </summary>
        public static string Read(string key, string major, string minor, string section)
        {
            RegistryKey subKey = null;
            try
            {
                subKey = OpenMyUserInfoKey(major, minor, section);
                var value = subKey.GetValue(key, null);
                return value.ToString();
            }
            catch (Exception)
            {
                return "";
            }
            finally
            {
                if (subKey != null)
                {
                    subKey.Close();
                }
            }
        }
    }
}
