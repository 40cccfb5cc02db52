/*
 * Drives the client's startup, login, third-party sign-in, heartbeat and error reports against the
 * local HTTP server that TestBase starts at Domain. Each test checks the result where the client
 * leaves it: in ParamDictionary, the news model, the MvvmLight Messenger or the server's log
 * files. ParamDictionary and WebApi.initok are static and outlive a test, so each test writes
 * every key its calls read, and sets initok itself when it skips Startup. The 101 message and the
 * held-back error report finish elsewhere, so they are polled for with WaitFor.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Web;
using GalaSoft.MvvmLight.Messaging;
using GalvaTor;
using GalvaTor.Login;
using GalvaTor.Main;
using GalvaTor.News;
using GalvaTor.Resource;
using GalvaTor.Service;
using GalvaTor.Web;
using Xunit;

namespace ralrizo.Tests
{
    /// <summary>Startup, login, third-party login, heartbeat and error reports, through the client's own
    /// classes against the server stand-in.</summary>
    public class AccountTests : TestBase
    {
        [Fact]
        public void StartupFailsOverToTheNextDomainAndLoadsTheNews()
        {
            // Nothing listens on the first address.
            WebSetting.Domains = new[] { "http://127.0.0.3", Domain };
            ParamDictionary.Add(EParams.client_version, "0.9.0.0");

            // The first address fails, so success means Startup moved on to Domain and recorded it
            // in WebSetting.Usedomain.
            WebApi.Startup();

            Assert.True(WebApi.initok);
            Assert.Equal(Domain, WebSetting.Usedomain);
            Assert.Equal("1", ParamDictionary.GetString(EParams.outdated));
            Assert.Equal("1", ParamDictionary.GetString(EParams.enable_access_log));
            Assert.Equal("1", ParamDictionary.GetString(EParams.log_mode));

            ParamDictionary.Add(EParams.client_version, "1.0.0.0");
            WebApi.Startup();
            Assert.Equal("0", ParamDictionary.GetString(EParams.outdated));

            // One LoadNews call fills both lists: two text notices, in this order, in Notices, and
            // exactly one picture item, typed NewsType.IMAGE, in Images.
            NewsModel news = new NewsModel();
            news.LoadNews();
            Assert.Equal(new[] { "新版本上线：加速更稳定", "周末线路维护通知" }, news.Notices.Select(item => item.Title));
            NewsItem picture = Assert.Single(news.Images);
            Assert.Equal("http://www.ralrizo.example/static/banner1.png", picture.Image);
            Assert.Equal(NewsType.IMAGE, picture.NewsType);
        }

        [Fact]
        public void LoginChecksTheFormThenTheServerAndFillsTheMainAttributes()
        {
            ParamDictionary.Add(EParams.user_type, "2");
            // With user_type 2 the phone fields are checked, and a password of a single space must
            // count as empty.
            UserModel user = new UserModel { UsernameOfPhone = "13800000000", PasswordOfPhone = " " };
            string error = null;
            Assert.False(SecurityManager.Authenticate(user, ref error));
            Assert.Equal(ResourceUiText.MB_TXT_USERNAME_PASSWORD_EMPTY, error);

            // Startup is not run here, so initok is set by hand. A refused login must throw, with
            // the server's text as the message.
            WebApi.initok = true;
            ParamDictionary.Add(EParams.username, "13800000000");
            ParamDictionary.Add(EParams.password, "wrong");
            ParamDictionary.Add(EParams.country_code, "86");
            Exception refused = Assert.ThrowsAny<Exception>(() => WebApi.Login());
            Assert.Equal("用户名或密码错误", refused.Message);

            ParamDictionary.Add(EParams.password, "pass1234");
            WebApi.Login();
            // The uid 10001 feeds ShowUserinfoA, whose expected 161000165 splits as 16, 10001, 65.
            Assert.Equal("10001", ParamDictionary.GetString(EParams.uid));
            Assert.Equal("测试用户", ParamDictionary.GetString(EParams.nick_name));
            Assert.Equal("标准套餐", ParamDictionary.GetString(EParams.package_name));

            // The uid is shown mixed with two digits from its MD5 on each side.
            Assert.Equal("测试用户(161000165)", new MainAttribute().ShowUserinfoA);
        }

        [Fact]
        public void ThirdPartyLoginReplyOfTheSignInPageLogsIn()
        {
            // islogin starts at "0", so the "1" asserted at the end can only have been set by
            // ParseData.
            ParamDictionary.Add(EParams.islogin, "0");
            using (WebClient client = new WebClient())
            {
                client.Encoding = System.Text.Encoding.UTF8;
                string page = client.DownloadString(UrlToken.LoginWeChat);
                Assert.Contains("InvokeFromJavascriptWithReturn(\"GetClientInfo\"", page);
                Assert.Contains("InvokeFromJavascript(\"OnLoginCompleted\"", page);

                // What the page's script posts once it has the client's details.
                string reply = client.UploadString(Domain + ApiServer.ApiServer.ThirdPartyCompletePath,
                    "provider=wechat&mac=" + HttpUtility.UrlEncode(ParamDictionary.GetString(EParams.mac)));

                // ParseData gets the raw body the server returned for this client's mac. It must
                // return true and fill uid 10003 and the nick name.
                Assert.True(LoginHelper.ParseData(reply));
            }
            Assert.Equal("1", ParamDictionary.GetString(EParams.islogin));
            Assert.Equal("10003", ParamDictionary.GetString(EParams.uid));
            Assert.Equal("第三方用户", ParamDictionary.GetString(EParams.nick_name));
        }

        [Fact]
        public void HeartbeatRefreshesLimitsAndAfterLogoutSendsCode101()
        {
            LoginAsPhoneUser();
            // Both limits are zeroed first, so 512 and 2048 can only come from the heartbeat's
            // reply.
            ParamDictionary.Add(EParams.up_stream_limit, "0");
            ParamDictionary.Add(EParams.down_stream_limit, "0");

            WebApi.HeartBeat();
            Assert.Equal("512", ParamDictionary.GetString(EParams.up_stream_limit));
            Assert.Equal("2048", ParamDictionary.GetString(EParams.down_stream_limit));
            Assert.Equal("2027-12-31", ParamDictionary.GetString(EParams.expire_date));

            // After Logout the next heartbeat must be refused, and the client must post the
            // refusal text under CONTROL_CODE_101.
            string message = null;
            object recipient = new object();
            Messenger.Default.Register<string>(recipient, MessengerToken.CONTROL_CODE_101, text => message = text);
            try
            {
                WebApi.Logout();
                WebApi.HeartBeat();
                Assert.True(WaitFor(() => message != null));
                Assert.Equal("登录已失效，请重新登录", message);
            }
            finally
            {
                // Unregistering in finally keeps a failed assert from leaving this handler live
                // for later tests.
                Messenger.Default.Unregister(recipient);
            }
        }

        [Fact]
        public void ErrorReportsWaitForLoginThenReachTheServer()
        {
            LoginAsPhoneUser();
            // islogin goes back to "0" after a real login, so the uid is known but reports must be
            // held.
            ParamDictionary.Add(EParams.islogin, "0");
            // A fresh Guid keeps the details unique in error.log, which every test in the run
            // shares.
            string details = "held back " + Guid.NewGuid().ToString("N");

            LOG.ERROR(19999, details);
            Thread.Sleep(1500);
            // The server log keeps the report form-encoded, so the search uses the encoded
            // details. ParseQueryString below decodes them for the exact comparison.
            Assert.DoesNotContain(ServerLog("error.log"), line => line.Contains(HttpUtility.UrlEncode(details)));

            // No other call follows, so the held report must be sent by the client on its own once
            // islogin is "1".
            ParamDictionary.Add(EParams.islogin, "1");
            Assert.True(WaitFor(() => ServerLog("error.log").Any(line => line.Contains(HttpUtility.UrlEncode(details)))));
            var report = HttpUtility.ParseQueryString(ServerLog("error.log").Last(line => line.Contains(HttpUtility.UrlEncode(details))));
            Assert.Equal("10001", report["uid"]);
            Assert.Equal("19999", report["error_id"]);
            Assert.Equal(details, report["details"]);
        }
    }
}
