/*
 * Builds site links on demand: each getter appends a fixed path to WebSetting.StaticDomain on
 * every read, so a domain change at run time reaches all later links, and FeedbackEmail passes
 * WebSetting's value through unchanged. With domain D, Recharge is D/package and OnlineService is
 * D/#kefu.
 */
using GalvaTor.Web;

namespace GalvaTor
{
    public class UrlToken
    {
        public static string Recharge
        {
            get
            {
                return WebSetting.StaticDomain + "/package";
            }
        }

        public static string OnlineService
        {
            get
            {
                return WebSetting.StaticDomain + "/#kefu";
            }
        }

        public static string LimitLink
        {
            get
            {
                // The path comes from Default.UserConf.SpeedLimit, which is mutable; with its
                // initial value and domain D, this gives D/help/posts/223.
                return WebSetting.StaticDomain + Default.UserConf.SpeedLimit;
            }
        }

        public static string FindPassword
        {
            get
            {
                // FindPassword and Register, like OnlineService, use a fragment on the site root
                // rather than a separate path.
                return WebSetting.StaticDomain + "/#forget";
            }
        }

        public static string Register
        {
            get
            {
                return WebSetting.StaticDomain + "/#register";
            }
        }

        /// <summary>
        /// 查看更多消息
        /// </summary>
        public static string MoreNews
        {
            get
            {
                return WebSetting.StaticDomain + "/news";
            }
        }

        /// <summary>
        /// 第三方授权登陆 QQ
        /// </summary>
        public static string LoginQQ
        {
            get
            {
                // The four third-party login links differ only in the third_account_provider
                // value: qq, weibo, wechat or alipay.
                return WebSetting.StaticDomain + "/auth/third-account-login-for-windows?third_account_provider=qq";
            }
        }

        /// <summary>
        /// 第三方授权登陆 Weibo
        /// </summary>
        public static string LoginWeibo
        {
            get
            {
                return WebSetting.StaticDomain + "/auth/third-account-login-for-windows?third_account_provider=weibo";
            }
        }

        /// <summary>
        /// 第三方授权登陆 WeChat
        /// </summary>
        public static string LoginWeChat
        {
            get
            {
                return WebSetting.StaticDomain + "/auth/third-account-login-for-windows?third_account_provider=wechat";
            }
        }

        /// <summary>
        /// 第三方授权登陆 Alipay
        /// </summary>
        public static string LoginAlipay
        {
            get
            {
                return WebSetting.StaticDomain + "/auth/third-account-login-for-windows?third_account_provider=alipay";
            }
        }

        public static string FeedbackEmail
        {
            get
            {
                return WebSetting.FeedbackEmail;
            }
        }
    }
}
