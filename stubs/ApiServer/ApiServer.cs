// Stand-in for the servers the client talks to, which can't be had here: the web API
// (WebSetting.Urls), the update server, the third-party sign-in page and the connection-log
// receivers at the entrance addresses. It answers from its own data folder (server.json, the
// area/ISP table, the update folder) and appends what the client reports to logs in its log folder.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using GalvaTor;
using GalvaTor.Logs;
using GalvaTor.Utils;
using GalvaTor.Web;
using Newtonsoft.Json.Linq;

namespace ApiServer
{
    public class ApiServer
    {
        public const string UpdatePath = "/api/clientUpdate/clientUpdate/";
        public const string AreaIspPath = "/static/l3_area_isp.data";
        public const string ThirdPartyPagePath = "/auth/third-account-login-for-windows";
        public const string ThirdPartyCompletePath = "/auth/third-account-login-complete";

        private readonly string address;
        private readonly string dataDir;
        private readonly string logDir;
        private readonly JObject data;
        private readonly HttpListener http = new HttpListener();
        private readonly List<TcpListener> connectLogListeners = new List<TcpListener>();
        private readonly HashSet<int> sessions = new HashSet<int>();
        private readonly object logLock = new object();
        private int flowId = 1000;

        public ApiServer(string address, string dataDir, string logDir)
        {
            this.address = address;
            this.dataDir = dataDir;
            this.logDir = logDir;
            data = JObject.Parse(File.ReadAllText(Path.Combine(dataDir, "server.json")));
            Directory.CreateDirectory(logDir);
        }

        public void Start()
        {
            http.Prefixes.Add("http://" + address + ":80/");
            http.Start();
            new Thread(() => Serve(() => { HttpListenerContext context = http.GetContext(); return () => Handle(context); })) { IsBackground = true }.Start();

            IEnumerable<string> entrances = data["packages"].Children<JProperty>()
                .SelectMany(package => package.Value["entrance"].Select(entrance => entrance.Value<string>("ip"))).Distinct();
            foreach (string ip in entrances)
            {
                TcpListener listener = new TcpListener(IPAddress.Parse(ip), LogSetting.Port);
                listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                listener.Start();
                connectLogListeners.Add(listener);
                new Thread(() => Serve(() => { TcpClient client = listener.AcceptTcpClient(); return () => ReceiveConnectLog(client); })) { IsBackground = true }.Start();
            }
        }

        public void Stop()
        {
            http.Close();
            foreach (TcpListener listener in connectLogListeners)
            {
                listener.Stop();
            }
        }

        /// <summary>Accepts until the listener is closed, each request on a pool thread.</summary>
        private static void Serve(Func<Action> accept)
        {
            while (true)
            {
                Action work;
                try
                {
                    work = accept();
                }
                catch
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(state => work());
            }
        }

        public string LogFile(string name)
        {
            return Path.Combine(logDir, name);
        }

        private void AppendLog(string name, string line)
        {
            lock (logLock)
            {
                File.AppendAllText(LogFile(name), line + "\n");
            }
        }

        #region http

        private void Handle(HttpListenerContext context)
        {
            try
            {
                string path = context.Request.Url.AbsolutePath;
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                if (path.StartsWith(UpdatePath))
                {
                    SendFile(context, Path.Combine(dataDir, "update", path.Substring(UpdatePath.Length)));
                }
                else if (path == AreaIspPath)
                {
                    SendFile(context, Path.Combine(dataDir, "l3_area_isp.data"));
                }
                else if (path == ThirdPartyPagePath)
                {
                    string page = File.ReadAllText(Path.Combine(dataDir, "third-party-login.html"));
                    SendText(context, page.Replace("{provider}", HttpUtility.JavaScriptStringEncode(context.Request.QueryString["third_account_provider"] ?? "")), "text/html; charset=utf-8");
                }
                else if (path == ThirdPartyCompletePath)
                {
                    SendText(context, StringHelper.Encrypt(ThirdPartyLogin(HttpUtility.ParseQueryString(body)).ToString()), "text/plain; charset=utf-8");
                }
                else
                {
                    SendText(context, StringHelper.Encrypt(Api(context.Request, path, body).ToString()), "text/plain; charset=utf-8");
                }
            }
            catch (Exception ex)
            {
                try
                {
                    context.Response.StatusCode = 500;
                    SendText(context, ex.Message, "text/plain; charset=utf-8");
                }
                catch { }
            }
        }

        private static void SendText(HttpListenerContext context, string text, string contentType)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static void SendFile(HttpListenerContext context, string file)
        {
            if (!File.Exists(file))
            {
                context.Response.StatusCode = 404;
                context.Response.Close();
                return;
            }
            byte[] bytes = File.ReadAllBytes(file);
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static JObject Reply(int code, string info, JToken replyData)
        {
            return new JObject { { "code", code }, { "info", info }, { "data", replyData ?? new JObject() } };
        }

        /// <summary>
        /// One request of the web API: body "info=" + encrypted text (not URL-encoded), plus
        /// "&amp;encrypt-type=pc-json" when the text is JSON; otherwise the text is a form.
        /// </summary>
        private JObject Api(HttpListenerRequest request, string path, string body)
        {
            string plain = StringHelper.Decrypt(StringHelper.Between(body + "&", "info=", "&"));
            NameValueCollection form = body.Contains("&encrypt-type=pc-json") ? new NameValueCollection() : HttpUtility.ParseQueryString(plain);

            if (path == WebSetting.Urls.Startup)
                return Startup(form);
            if (path == WebSetting.Urls.Login)
                return Login(form);
            if (path == WebSetting.Urls.RulesList)
                return WithSession(form, user => Rules(user));
            if (path == WebSetting.Urls.HeartBeat)
                return WithSession(form, user => HeartBeat(user));
            if (path == WebSetting.Urls.Areaisp)
                return Reply(0, "ok", new JObject { { "file", "http://" + request.Url.Host + AreaIspPath }, { "sha1", MySha1.MySha1File(Path.Combine(dataDir, "l3_area_isp.data")) } });
            if (path == WebSetting.Urls.Logout)
            {
                lock (sessions)
                {
                    sessions.Remove(Uid(form));
                }
                return Reply(0, "ok", null);
            }
            if (path == WebSetting.Urls.SpeedEnd)
                return Reply(0, "ok", null);
            if (path == WebSetting.Urls.ReportPath)
            {
                AppendLog("report.log", plain);
                return Reply(0, "ok", null);
            }
            if (path == WebSetting.Urls.ErrorLog)
            {
                AppendLog("error.log", plain);
                return Reply(0, "ok", null);
            }
            if (path == WebSetting.Urls.ProccessPops)
                return Reply(0, "ok", data["pops"]);
            return Reply(1, "unknown path " + path, null);
        }

        private JObject Startup(NameValueCollection form)
        {
            bool outdated;
            try
            {
                outdated = new Version(form["client_version"]) < new Version(data.Value<string>("latest_version"));
            }
            catch
            {
                outdated = true;
            }
            return Reply(0, "ok", new JObject
            {
                { "log_mode", data["log_mode"] },
                { "enable_access_log", data["enable_access_log"] },
                { "outdated", outdated ? "1" : "0" },
                { "article", data["article"] },
                { "picture_news", data["picture_news"] },
            });
        }

        private JObject Login(NameValueCollection form)
        {
            JObject user = data["users"].Children<JObject>().FirstOrDefault(u =>
                u.Value<string>("username") == form["username"]
                && u.Value<string>("password") == form["password"]
                && (u["country_code"] == null || u.Value<string>("country_code") == form["country_code"]));
            if (user == null)
                return Reply(1, "用户名或密码错误", null);
            return LoginReply(user);
        }

        /// <summary>
        /// What the sign-in page (Data/third-party-login.html) posts, in plain form, once its script
        /// has the client's details: the stand-in's third-party user of that provider is logged in.
        /// </summary>
        private JObject ThirdPartyLogin(NameValueCollection form)
        {
            JObject user = data["users"].Children<JObject>().FirstOrDefault(u =>
                u["third_party"] != null && u["third_party"].Values<string>().Contains(form["provider"]));
            if (user == null || string.IsNullOrEmpty(form["mac"]))
                return Reply(1, "第三方登录失败", null);
            return LoginReply(user);
        }

        private JObject LoginReply(JObject user)
        {
            lock (sessions)
            {
                sessions.Add(user.Value<int>("uid"));
            }
            JObject package = Package(user);
            return Reply(0, "登录成功", new JObject
            {
                { "uid", user["uid"] },
                { "expire_date", user["expire_date"] },
                { "package_name", package["package_name"] },
                { "nick_name", user["nick_name"] },
                { "log_mode", data["log_mode"] },
                { "low_speed", package["low_speed"] },
            });
        }

        private JObject WithSession(NameValueCollection form, Func<JObject, JObject> work)
        {
            int uid = Uid(form);
            bool open;
            lock (sessions)
            {
                open = sessions.Contains(uid);
            }
            if (!open)
                return Reply(uid == 0 ? 1 : 101, "登录已失效，请重新登录", null);
            return work(data["users"].Children<JObject>().First(u => u.Value<int>("uid") == uid));
        }

        private JObject Rules(JObject user)
        {
            JObject package = Package(user);
            JObject rules = new JObject { { "flow_id", Interlocked.Increment(ref flowId) } };
            foreach (string key in new[] { "blacklist", "dns_rule", "dns_rule_exits", "dns_rule_traffic_level", "up_stream_limit", "down_stream_limit", "entrance", "rules" })
            {
                rules[key] = package[key];
            }
            return Reply(0, "ok", rules);
        }

        private JObject HeartBeat(JObject user)
        {
            JObject package = Package(user);
            return Reply(0, "ok", new JObject
            {
                { "expire_date", user["expire_date"] },
                { "package_name", package["package_name"] },
                { "low_speed", package["low_speed"] },
                { "up_stream_limit", package["up_stream_limit"] },
                { "down_stream_limit", package["down_stream_limit"] },
            });
        }

        private JObject Package(JObject user)
        {
            return (JObject)data["packages"][user.Value<string>("package")];
        }

        private static int Uid(NameValueCollection form)
        {
            int uid;
            return int.TryParse(form["uid"], out uid) ? uid : 0;
        }

        #endregion

        #region connection log

        /// <summary>Each line is one encrypted record: it is decrypted, logged and answered "ok".</summary>
        private void ReceiveConnectLog(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            using (StreamReader reader = new StreamReader(stream))
            {
                string line;
                byte[] ok = Encoding.ASCII.GetBytes("ok");
                while ((line = reader.ReadLine()) != null)
                {
                    AppendLog("connect.log", StringHelper.Decrypt(line).Replace("\r", "").Replace("\n", " "));
                    stream.Write(ok, 0, ok.Length);
                }
            }
        }

        #endregion
    }
}
