/*
 * Validates login input and recognises a fixed debug account that turns on diagnostic features.
 * Authenticate checks only the fields of the chosen login type, phone or email. It reports the
 * first broken rule through a localized message in strError and contacts no server.
 * OpenSpecialMode reads the same field pair. When the pair matches a fixed debug username and one
 * of five fixed passwords, it sets one switch on the shared Default.Model, and some of those
 * switches are later read by SpeedEngineService.
 */
using System;
using GalvaTor.MessageBox;
using GalvaTor.Resource;
using System.Windows;
using GalvaTor.Login;
using GalaSoft.MvvmLight.Messaging;

namespace GalvaTor.Service
{
    public class SecurityManager
    {
        /// <summary>
        /// Checks run in order (empty, then length, then format), so strError holds the message of
        /// the first failure and is left untouched when true is returned. Any LoginType other than
        /// Phone takes the email branch. Lengths are exclusive limits: a 64-character username or a
        /// 32-character password is rejected, while 63 and 31 pass.
        /// </summary>
        public static bool Authenticate(UserModel user, ref string strError)
        {
            if (user.Type == LoginType.Phone)
            {
                if (String.IsNullOrWhiteSpace(user.UsernameOfPhone) || String.IsNullOrWhiteSpace(user.PasswordOfPhone))
                {
                    strError = ResourceUiText.MB_TXT_USERNAME_PASSWORD_EMPTY;
                    return false;
                }

                if (user.UsernameOfPhone.Length >= 64 || user.PasswordOfPhone.Length >= 32)
                {
                    strError = ResourceUiText.MB_TXT_USERNAME_PASSWORD_ERROR;
                    return false;
                }

                // The format check on a phone username happens only after the length check, so an
                // over-long username reports the length message instead.
                if (!StringHelper.IsMathString(user.UsernameOfPhone))
                {
                    strError = ResourceUiText.MB_TXT_ENTRY_LEGAL_PHONE;
                    return false;
                }
            }
            else
            {
                if (String.IsNullOrWhiteSpace(user.UsernameOfEmail) || String.IsNullOrWhiteSpace(user.PasswordOfEmail))
                {
                    strError = ResourceUiText.MB_TXT_USERNAME_PASSWORD_EMPTY;
                    return false;
                }

                if (user.UsernameOfEmail.Length >= 64 || user.PasswordOfEmail.Length >= 32)
                {
                    strError = ResourceUiText.MB_TXT_USERNAME_PASSWORD_ERROR;
                    return false;
                }

                // Only the presence of '@' is tested, so "a@" passes and "user.example" fails.
                if (user.UsernameOfEmail.IndexOf('@') < 0)
                {
                    strError = ResourceUiText.MB_TXT_ENTRY_LEGAL_EMAIL;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns true only when one of the fixed pairs matched and its switch was set. These
        /// switches are only ever set to true here, never cleared. A null user throws inside the
        /// try, which is swallowed, and the method returns false.
        /// </summary>
        public static bool OpenSpecialMode(UserModel user)
        {
            try
            {
                // Takes the pair of the active login type, the same branch choice Authenticate
                // makes.
                string username = (user.Type == LoginType.Phone) ? user.UsernameOfPhone : user.UsernameOfEmail;
                string password = (user.Type == LoginType.Phone) ? user.PasswordOfPhone : user.PasswordOfEmail;

                if (username == "ralrizo-debug" && password == "proxy-detail")
                {
                    // The proxy-detail pair asks the UI through Messenger to show its view before
                    // the flag is set, while the other pairs show a message box.
                    Messenger.Default.Send<object>(null, MessengerToken.SHOW_PROXY_DETAILS_VIEW);
                    Default.Model.ProxyDetail_OnOff = true;
                    return true;
                }

                if (username == "ralrizo-debug" && password == "dns-log")
                {
                    MsgBox.Show("您已成功开启DNS日志记录服务", "n2ping调试提醒");
                    Default.Model.DnsLog_OnOff = true;
                    return true;
                }

                if (username == "ralrizo-debug" && password == "connect-log")
                {
                    MsgBox.Show("您已成功开启'连接'日志记录服务", "n2ping调试提醒");
                    Default.Model.ConnectLog_OnOff = true;
                    return true;
                }

                if (username == "ralrizo-debug" && password == "streamlimit-show")
                {
                    MsgBox.Show("您已成功开启流量展示服务", "n2ping调试提醒");
                    Default.Model.StreamShow_OnOff = true;
                    return true;
                }

                if (username == "ralrizo-debug" && password == "wireshark")
                {
                    MsgBox.Show("您已成功开启wireshark数据记录服务", "n2ping调试提醒");
                    Default.Model.Wireshark = true;
                    return true;
                }
            }
            catch { }

            return false;
        }
    }
}
