/*
 * Holds the program's shared settings as static members of nested classes: logging switches, the
 * user config file location and registry names, log file names and limits, web timeout and API
 * hosts, heartbeat numbers and the no-tips process file. Most are mutable static fields, so a
 * change made anywhere is seen by every later reader. The const members are fixed at compile time
 * and copied into each caller. The two text getters rebuild their strings from resources and
 * TousuEmail on every read, so both follow a change to that field.
 */
using GalvaTor.Resource;
using GalvaTor.Utils;
using System;

namespace GalvaTor
{
    public class Default
    {
        /// <summary>
        /// 客服邮箱
        /// </summary>
        public static string TousuEmail = "tousu@ralrizo.example";

        /// <summary>
        /// These switches all start as false, and being plain static fields they are shared
        /// process-wide by whatever code turns them on.
        /// </summary>
        public class Model
        {
            public static bool ProxyDetail_OnOff = false;
            public static bool DnsLog_OnOff = false;
            public static bool ConnectLog_OnOff = false;
            public static bool StreamShow_OnOff = false;
            public static bool Wireshark = false;
        }

        /// <summary>
        /// 关于主界面
        /// </summary>
        public class UserConf
        {
            public static string MainProccessName = "ralrizo";

            public static string RemoteName = "NY.exe";

            /// <summary>
            /// 限制解除
            /// </summary>
            public static string SpeedLimit = "/help/posts/223";

            /// <summary>
            /// 需要从配置文件初始化的参数
            /// </summary>
            public static EParams[] InitParams = new EParams[] { 
                EParams.language, 
                EParams.user_type, 
                EParams.username, 
                EParams.password, 
                EParams.country_code, 
                EParams.remember_passsword, 
                EParams.auto_login, 
                EParams.boot_start,
                EParams.speed_tishi,
                EParams.is_union_login,
                EParams.union_openid,
                EParams.union_plat
            };

            /// <summary>
            /// 登录成功后需要保持的参数
            /// </summary>
            public static EParams[] LoginSucessSaveParams = new EParams[] { 
                EParams.user_type, 
                EParams.username, 
                EParams.password, 
                EParams.country_code 
            };

            public class INI
            {
                public static string Dir          = Environment.CurrentDirectory + @"\Data\"; // 配置目录
                public static string FileName     = Environment.CurrentDirectory + @"\Data\user_config.ini"; // 配置全路径
                public static string Section      = "info";
            }

            public class REG
            {
                public static string Major = "ralrizo";
                public static string Minor = "ralrizo";
                public static string Section = "UserInfo";
            }

            public class AppAutoText
            {
                /// <summary>
                /// string.Format puts TousuEmail into the resource's {0} placeholder on each read;
                /// a resource text naming a higher index would throw FormatException.
                /// </summary>
                public static string TB_BTN_CONTACT_US
                {
                    get
                    {
                        return string.Format(ResourceUiText.TB_BTN_CONTACT_US, TousuEmail);
                    }
                }

                public static string App_Title = "ralrizo";
            }
        }

        /// <summary>
        /// 日志级别
        /// </summary>
        public class Log
        {
            /// <summary>
            /// Being const, these file names and limits are compiled into their callers, so
            /// changing one means rebuilding each caller.
            /// </summary>
            public const string Filename = "running.log";
            public const string ConnectLogFilename = "connect.log";
            public const string DnsLogFilename = "dns.log";

            /// <summary>
            /// 是否保存文本 IP Connect 到本地
            /// </summary>
            public const bool SaveConnectToLocalFile = true;

            /// <summary>
            /// 是否保存文本 IP Connect 到测试服务器
            /// </summary>
            public const bool SaveConnectToServer = false;

            public const int MaxCacheCount = 10000; // 最多保持日志
            public const int Port = 9998;
            public const string IP = "";
        }

        /// <summary>
        /// 相关网络参数
        /// </summary>
        public class Web
        {
            /// <summary>
            /// 网址请求超时秒数
            /// </summary>
            public const int RequestTimeoutSec = 15;

            /// <summary>
            /// 静态链接-官网
            /// </summary>
            public static readonly string StaticDomain = "http://www.ralrizo.example";

            /// <summary>
            /// 反馈邮箱
            /// </summary>
            public static readonly string FeedbackEmail = "mailto:tousu@ralrizo.example";

            /// <summary>
            /// ACCESS API DOMAIN
            /// </summary>
            public static readonly string[] Domains = new string[] { "http://l3api.ralrizo.example", "http://203.0.113.10" };
        }

        /// <summary>
        /// 心跳包相关配置
        /// </summary>
        public class HeartBeat
        {
            public static int TIMEOUT_MIN = 2;
            public static int TIMEOUT_TIMES = 10;
        }

        public class ProccessName
        {
            /// <summary>
            /// The path is relative and uses a forward slash, so unlike INI.FileName it is resolved
            /// against whatever the working directory is when a file API opens it.
            /// </summary>
            public const string NO_TIPS_FILE_NAME = "Data/no_tips_processes.data";
        }

        /// <summary>
        /// This is plain concatenation, not string.Format: the email is appended right after the
        /// resource text, which must therefore end where the address should start.
        /// </summary>
        public static string MAIN_LAL_HELP_INFO
        {
            get
            {
                return ResourceUiText.MAIN_LAL_HELP_INFO + TousuEmail;
            }
        }
    }
}
