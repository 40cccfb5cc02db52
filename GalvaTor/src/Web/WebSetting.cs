/*
 * Holds mutable static network settings, seeded once from Default.Web when the type is
 * initialized, plus each endpoint's path and its request and response parameter lists. WebApi
 * appends a path from Urls to Usedomain and posts the matching RequestParams list. For calls that
 * check their reply, it also passes the ResponseParams list to CheckAndUpdateParams. Adding a
 * field to a response list therefore makes that field required in every code-0 reply to that call.
 */
namespace GalvaTor.Web
{
    public class WebSetting
    {
        /// <summary>
        /// Replacing Domains changes which hosts Startup probes but not Usedomain, which keeps its
        /// value until Startup runs.
        /// </summary>
        public static string[] Domains { get { return WebSetting._Domains; } set { WebSetting._Domains = value; } }
        private static string[] _Domains = Default.Web.Domains;

        public static string StaticDomain = Default.Web.StaticDomain;
        public static string FeedbackEmail = Default.Web.FeedbackEmail;

        /// <summary>
        /// Starts as the first configured domain. WebApi.Startup overwrites it while probing, so it
        /// ends as the domain that worked or as the last one tried. An empty Domains array makes
        /// type initialization throw.
        /// </summary>
        private static string _Usedomain = Default.Web.Domains[0];
        public static string Usedomain { get { return WebSetting._Usedomain; } set { WebSetting._Usedomain = value; } }


        /// <summary>
        /// The value is in seconds; WebService multiplies it by 1000 for HttpWebRequest.Timeout.
        /// </summary>
        private static int _RequestTimeoutSec = Default.Web.RequestTimeoutSec;
        public static int RequestTimeoutSec { get { return WebSetting._RequestTimeoutSec; } set { WebSetting._RequestTimeoutSec = value; } }


        /// <summary>
        /// Each path is appended directly to the domain and starts with '/', so a domain ending in
        /// '/' gives a double slash.
        /// </summary>
        public static class Urls
        {
            public static string Startup = @"/l3client/parameters/startup";

            public static string Login = @"/l3client/user/login";

            public static string RulesList = @"/l3client/rule/list";

            public static string Areaisp = @"/l3client/rule/area-isp-list";

            public static string SpeedEnd = @"/l3client/speed/end";

            public static string Logout = "/l3client/user/logout";

            public static string HeartBeat = "/l3client/user/heartbeat";

            public static string ReportPath = "/l3client/path/batch-report";

            public static string ProccessPops = "/l3client/windows-pops/windows-pops";

            public static string ErrorLog = "/l3client/client-error-log/report";
        }

        /// <summary>
        /// 请求参数的配置
        /// </summary>
        public static class RequestParams
        {
            /// <summary>
            /// Each enum name is sent verbatim as the form key, and the array order is the order of
            /// the pairs in the payload. Every entry must be in ParamDictionary or have a default,
            /// or the request throws before it is sent.
            /// </summary>
            public static EParams[] Startup = new EParams[]{               
                EParams.client_version ,//应用程序的版本
                EParams.language,       //系统语言
                EParams.platform        //系统平台
            };

            /// <summary>
            /// The password travels through ParamDictionary like any other field, so WebService
            /// masks the whole logged payload when it contains 'password='.
            /// </summary>
            public static EParams[] Login = new EParams[]{
                EParams.username , //用户名
                EParams.password , //密码
                EParams.mac , //mac地址
                EParams.client_version , //应用程序的版本
                EParams.system_plat , //系统平台
                EParams.system , //操作系统
                EParams.os_version , //系统版本
                EParams.client_ip , //本地电脑IP
                EParams.country_code , //国家代码
                EParams.language //系统语言
            };

            public static EParams[] Rules = new EParams[] {
                EParams.uid,EParams.mac,EParams.language
            };

            public static EParams[] Areaisp = new EParams[]{
                EParams.mac
            };

            public static EParams[] SpeedEnd = new EParams[]{
                EParams.uid,EParams.mac,EParams.flow_id
            };

            public static EParams[] Logout = new EParams[]{
                EParams.uid,EParams.mac,EParams.system
            };

            public static EParams[] HeartBeat = new EParams[]{
                EParams.uid,EParams.mac,EParams.language
            };

            /// <summary>
            /// Sent to the windows-pops path in Urls.
            /// </summary>
            public static EParams[] FightProccess = new EParams[]{
                EParams.mac,EParams.language              
            };
        

            
        }

        /// <summary>
        /// 响应参数的配置
        /// </summary>
        public static class ResponseParams
        {
            /// <summary>
            /// Every listed field must appear in data of a code-0 reply, or CheckAndUpdateParams
            /// throws. The values then replace those in ParamDictionary.
            /// </summary>
            public static EParams[] Startup = new EParams[]{
                EParams.log_mode,//是否启动日志
                EParams.enable_access_log,//是否忽略日志
                EParams.outdated,//客户端是否过期
                EParams.article,//广告活动链接
                EParams.picture_news//图片新闻    
            };

            public static EParams[] Login = new EParams[]{
                //认证信息
                EParams.uid , //uid
                EParams.expire_date, //用户有效期
                //配置信息
                EParams.package_name , //套餐信息
                EParams.nick_name , //你的帐户
                EParams.log_mode , //日志记录模式
                EParams.low_speed // 低速线路
            };

            public static EParams[] Rules = new EParams[]{
                EParams.blacklist , //黑名单
                EParams.dns_rule , //本地域名分析列表
                EParams.dns_rule_exits , //域名分析模式
                EParams.dns_rule_traffic_level , //特权级别
                EParams.up_stream_limit , //上行速度限制 XX Kb/s
                EParams.down_stream_limit , //下行速度限制 XX Kb/s
                EParams.flow_id , //流水ID
                EParams.entrance , //线路入口代码
                EParams.rules //分流规则
            };

            /// <summary>
            /// WebApi passes none of these three endpoints' replies to CheckAndUpdateParams, and an
            /// empty list would update nothing anyway.
            /// </summary>
            public static EParams[] Areaisp = new EParams[0];

            public static EParams[] SpeedEnd = new EParams[0];

            public static EParams[] Logout = new EParams[0];

            /// <summary>
            /// Refreshes part of what Login and RulesList stored, so expiry, package and speed
            /// limits can change while the client runs.
            /// </summary>
            public static EParams[] HeartBeat = new EParams[]{
                EParams.expire_date,
                EParams.package_name,
                EParams.low_speed,
                EParams.up_stream_limit,
                EParams.down_stream_limit,
            };
        }
    }
}
