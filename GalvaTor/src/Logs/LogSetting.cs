/*
 * Process-wide logging settings kept in static fields. Each is seeded from Default.Log when the
 * class is first used and can be changed at run time through its property. ConnectLog reads the
 * connection switches, IP and port on every record, and LogBase reads MaxCacheCount on every Push,
 * so changes apply from the next record. The file names are read only when a logger opens its file
 * at first access.
 */
namespace GalvaTor.Logs
{
    /// <summary>
    /// 日志参数设置
    /// </summary>
    public class LogSetting
    {
        private static string _Filename = Default.Log.Filename;

        private static string _ConnectLogFilename = Default.Log.ConnectLogFilename;
        private static string _DnsLogFilename = Default.Log.DnsLogFilename;

        /// <summary>
        /// 日志文件名
        /// </summary>
        public static string Filename
        {
            get { return LogSetting._Filename; }
            set { LogSetting._Filename = value; }
        }

        /// <summary>
        /// 连接日志文件名
        /// </summary>
        public static string ConnectLogFilename
        {
            get { return LogSetting._ConnectLogFilename; }
            set { LogSetting._ConnectLogFilename = value; }
        }
        /// <summary>
        /// dns日志文件名
        /// </summary>
        public static string DnsLogFilename
        {
            get { return LogSetting._DnsLogFilename; }
            set { LogSetting._DnsLogFilename = value; }
        }

        /// <summary>
        /// 是否将连接日志保存到本地
        /// </summary>
        public static bool SaveConnectToLocalFile
        {
            get { return LogSetting._SaveConnectToLocalFile; }
            set { LogSetting._SaveConnectToLocalFile = value; }
        }


        /// <summary>
        /// One of two switches for the connection file; ConnectLog also needs
        /// Default.Model.ConnectLog_OnOff before it writes.
        /// </summary>
        private static bool _SaveConnectToLocalFile = Default.Log.SaveConnectToLocalFile;


        /// <summary>
        /// 是否将连接日志保存到Server
        /// </summary>
        public static bool SaveConnectToServer
        {
            get { return LogSetting._SaveConnectToServer; }
            set { LogSetting._SaveConnectToServer = value; }
        }


        /// <summary>
        /// ConnectLog sets this to false after a failed connect, which stops forwarding until
        /// something sets it back to true.
        /// </summary>
        private static bool _SaveConnectToServer = Default.Log.SaveConnectToServer;



        /// <summary>
        /// 日志最大缓存数
        /// </summary>
        public static int MaxCacheCount
        {
            get { return LogSetting._MaxCacheCount; }
            set { LogSetting._MaxCacheCount = value; }
        }
        /// <summary>
        /// The queue limit checked by Push. At 0 or below every push first dequeues, so at most one
        /// item waits.
        /// </summary>
        private static int _MaxCacheCount = Default.Log.MaxCacheCount;

        /// <summary>
        /// 连接日志服务端端口
        /// </summary>
        public static int Port
        {
            get { return LogSetting._Port; }
            set { LogSetting._Port = value; }
        }

        /// <summary>
        /// Read together with IP each time ConnectLog connects, so a change applies at the next
        /// reconnect.
        /// </summary>
        private static int _Port = Default.Log.Port;


        /// <summary>
        /// 连接日志服务端IP
        /// </summary>
        public static string IP
        {
            get { return LogSetting._IP; }
            set { LogSetting._IP = value; }
        }

        private static string _IP = Default.Log.IP;
    }
}
