/*
 * Routes log calls by kind: the three text levels add a "[LEVEL] " tag and push to the LocalLog
 * singleton, coded errors go as timestamped ErrorLogModel records to ErrorLog, and connection and
 * DNS entries go untagged to their own singletons.
 */
using GalvaTor.Log;
using GalvaTor.Logs;
using System;

namespace GalvaTor
{
    public class LOG
    {
        public static void INFO(string sText)
        {
            LocalLog.Instance.Push("[INFO] " + sText);
        }

        public static void DEBUG(string sText)
        {
            LocalLog.Instance.Push("[DEBUG] " + sText);
        }

        public static void ERROR(string sText)
        {
            LocalLog.Instance.Push("[ERROR] " + sText);
        }

        /// <summary>
        /// Unlike the other methods, this overload swallows any exception, so recording an error
        /// code never throws into the caller; the time is local, in 24-hour text.
        /// </summary>
        public static void ERROR(int code, string sText)
        {
            try
            {
                ErrorLogModel model = new ErrorLogModel
                {
                    Code = code.ToString(),
                    Text = sText,
                    Time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                };

                ErrorLog.Instance.Push(model);
            }
            catch { }
        }

        public static void CONNECT(IPConnectModel model)
        {
            ConnectLog.Instance.Push(model);
        }

        public static void DNS(string sText)
        {
            DnsLog.Instance.Push(sText);
        }

        public static bool IsEmpty()
        {
            return LocalLog.Instance.IsEmpty();
        }
    }
}
