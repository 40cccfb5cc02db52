/*
 * Wraps each server endpoint as one blocking call that builds its URL from WebSetting.Usedomain,
 * posts that endpoint's parameter list and, for some endpoints, folds the reply into
 * ParamDictionary. Startup picks the working domain by ping plus a successful request and sets
 * initok, which Login and Areaisp wait on in 50 ms sleeps. The other calls read Usedomain without
 * waiting, so before Startup finishes they use whatever domain is current. Failures arrive as
 * exceptions from WebService, except ReportErrorLog, whose network errors return null.
 */
using System.Threading;
using System.Web;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json.Linq;
using GalvaTor.Web;
using System;

namespace GalvaTor
{
    /// <summary>
    /// web接口列表
    /// </summary>
    public static class WebApi
    {

        // 初始化Web 请求已经完毕
        public static bool initok = false;

        /// <summary>
        /// 启动调用 获取 活动URL 和 提示图片URL
        /// </summary>
        /// <returns></returns>
        public static JToken Startup()
        {
            // Domains are tried in configured order. One that fails the ping, or whose request or
            // reply check throws, is skipped. initok is set on success and on total failure alike,
            // so waiting calls are released either way.
            foreach (string domain in WebSetting.Domains)
            {
                WebSetting.Usedomain = domain;
                // Reachability is judged by ICMP, so a domain that answers HTTP but blocks ping is
                // skipped.
                if (!SystemHelper.PingOk(domain))
                {
                    LOG.DEBUG(String.Format("域名[ {0} ]无法ping通", domain));
                    continue;
                }
                string url = WebSetting.Usedomain + WebSetting.Urls.Startup;
                try
                {
                    JToken jToken = WebService.POST(url, WebSetting.RequestParams.Startup);
                    WebService.CheckAndUpdateParams(jToken, WebSetting.ResponseParams.Startup);
                    initok = true;
                    return jToken;
                }
                catch (Exception e)
                {
                    LOG.DEBUG(e.ToString());
                }
            }
            initok = true;
            throw new Exception("无法请求到web服务器,请检查本地网络连接是否正常");
        }
        /// <summary>
        /// 登陆服务器 获取 认证和配置信息
        /// </summary>
        /// <returns></returns>
        public static JToken Login()
        {

            // Blocks the calling thread until Startup has finished, successfully or not; without a
            // Startup call this loop does not end.
            while (!WebApi.initok)
            {
                Thread.Sleep(50);
            }
            string url = WebSetting.Usedomain + WebSetting.Urls.Login;
            JToken jToken = WebService.POST(url, WebSetting.RequestParams.Login);
            WebService.CheckAndUpdateParams(jToken, WebSetting.ResponseParams.Login);
            //加速模式
            try
            {
                // proxy_mode is optional; if it is absent, the stored value stays as it was.
                if (jToken["data"]["proxy_mode"] != null)
                {
                    ParamDictionary.AddString(EParams.proxy_mode, jToken["data"]["proxy_mode"].ToString());
                }
            }
            catch
            {
               
            }

            //网速显示
            try
            {
                // Only the string '0' changes anything: it turns StreamShow_OnOff on, and any
                // other value leaves the setting as it was.
                if (jToken["data"]["flow_show"] != null && jToken["data"]["flow_show"].ToString() == "0")
                {
                    Default.Model.StreamShow_OnOff = true;
                }
            }
            catch
            {
                
            }
            return jToken;
        }
        /// <summary>
        /// 获取分流规则
        /// </summary>
        /// <returns></returns>
        public static JToken RulesList()
        {
            string url = WebSetting.Usedomain + WebSetting.Urls.RulesList;
            JToken jToken = WebService.POST(url, WebSetting.RequestParams.Rules);
            WebService.CheckAndUpdateParams(jToken, WebSetting.ResponseParams.Rules);
            return jToken;
        }
        /// <summary>
        /// 获取区域运营商服务IP列表 每次启动加速的时候上报。
        /// </summary>
        /// <returns></returns>
        public static JToken Areaisp()
        {
            while (!WebApi.initok)
            {
                Thread.Sleep(50);
            }
            string url = WebSetting.Usedomain + WebSetting.Urls.Areaisp;
            JToken jToken = WebService.POST(url, WebSetting.RequestParams.Areaisp);

            return jToken;

        }
        /// <summary>
        /// 当加速完毕时候请求Web 服务器发送本次加速的情况 关闭加速操作也是这个命令
        /// </summary>
        /// <returns></returns>
        public static JToken SpeedEnd()
        {
            string url = WebSetting.Usedomain + WebSetting.Urls.SpeedEnd;
            JToken jToken = WebService.POST(url, WebSetting.RequestParams.SpeedEnd);
            // The reply code is not checked here. Only a dialog with buttons is acted on, and it
            // is shown without blocking.
            if (WebService.HaveNewWebPop(jToken))
            {
                MsgBox.ShowUnblock(WebService.FetchWebPop(jToken));
            }
            return jToken;
        }
        /// <summary>
        /// 当用户退出系统时候发送状态请求 关闭有可能是用户关闭,也有可能是系统自身出错
        /// </summary>
        /// <returns></returns>
        public static JToken Logout()
        {

            string url = WebSetting.Usedomain + WebSetting.Urls.Logout;
            JToken jToken = WebService.POST(url, WebSetting.RequestParams.Logout);
            return jToken;
        }
        /// <summary>
        /// 客户端运行心跳
        /// </summary>
        /// <returns></returns>
        public static JToken HeartBeat()
        {
            string url = WebSetting.Usedomain + WebSetting.Urls.HeartBeat;
            JToken jToken = WebService.POST(url, WebSetting.RequestParams.HeartBeat);
            WebService.CheckAndUpdateParams(jToken, WebSetting.ResponseParams.HeartBeat);
            return jToken;
        }

        /// <summary>
        /// 上报选路
        /// </summary>
        /// <param name="sPath"></param>
        /// <returns></returns>
        public static JToken ReportSpeedPath(string sPath)
        {
            string url = WebSetting.Usedomain + WebSetting.Urls.ReportPath;
            // sPath is sent as the raw payload instead of being built from ParamDictionary, with
            // the JSON marker added.
            JToken jToken = WebService.POST(url, sPath, isJson: true);
            return jToken;
        }
        /// <summary>
        /// 获取当前进程的提示
        /// </summary>
        /// <returns></returns>
        public static JToken FightProccess()
        {
            string url = WebSetting.Usedomain + WebSetting.Urls.ProccessPops;
            JToken jToken = WebService.POST(url, WebSetting.RequestParams.FightProccess);
            return jToken;
        }
        /// <summary>
        /// 上报 客户端错误日志
        /// </summary>
        /// <param name="sError"></param>
        /// <returns></returns>
        public static JToken ReportErrorLog(string sError)
        {
            string url = WebSetting.Usedomain + WebSetting.Urls.ErrorLog;
            // With isErrorLog set, a network failure logs nothing and returns null, so callers get
            // a null token rather than an exception.
            JToken jToken = WebService.POST(url, sError, isErrorLog: true);
            return jToken;
        }
        /// <summary>
        /// 大部分web接口后面用户的信息
        /// </summary>
        /// <returns></returns>
        public static string RequestWebPostfix()
        {
            
            // Builds a query suffix only when islogin is '1', producing '?logincode=' followed by
            // the encrypted fields. The result is empty when the user is not logged in or when any
            // lookup or encryption throws.
            string logincode = "";
            try
            {
                if (ParamDictionary.GetString(EParams.islogin) == "1")
                {
                    logincode += "system_name=windows";
                    logincode += "&os_version=" + HttpUtility.UrlEncode(ParamDictionary.GetString(EParams.os_version));
                    logincode += "&client_version=" + HttpUtility.UrlEncode(ParamDictionary.GetString(EParams.client_version));
                    logincode += "&system_plat=pc";
                    logincode += "&mac=" + HttpUtility.UrlEncode(ParamDictionary.GetString(EParams.mac));
                    logincode += "&uid=" + ParamDictionary.GetString(EParams.uid);
                    logincode += "&Language=" + HttpUtility.UrlEncode(ParamDictionary.GetString(EParams.language));
                    logincode += "&wx_installed=0";
                    // The already-encoded pairs are encrypted as one string, and the ciphertext is
                    // URL-encoded again for the query string.
                    logincode = "?logincode=" + HttpUtility.UrlEncode(StringHelper.Encrypt(logincode));
                }
            }
            catch
            {
                logincode = "";
            }
            return logincode;
        }
       
           
       


    }
}
