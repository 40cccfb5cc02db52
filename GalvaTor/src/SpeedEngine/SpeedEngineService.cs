/*
 * Owns the single driver object that carries the traffic and runs its lifecycle. Init creates and
 * loads the driver, Start feeds it rules built by ConvertRules, and Stop and Uninit stop and
 * unload it. Creation, Load and Unload are dispatched to the UI thread through DispatcherHelper. A
 * background loop queued together with the driver's creation polls it every three seconds for log
 * items. It turns them into connection logs, speed path reports, DNS logs or error and debug logs.
 * When the debug switches on Default.Model are on, it also publishes traffic figures through
 * Messenger. Start uses the driver without a null check, so it needs a prior Init that created it.
 */
using System;using System.Collections.Generic;using System.Linq;using System.Text;
using LonlifeFDS;
using System.Threading;
using GalvaTor.Service;
using GalvaTor.Resource;
using GalvaTor.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;

namespace GalvaTor.SpeedEngine
{
    public class SpeedEngineService
    {
        private static SpeedEngineService _instance = null;
        private static readonly object _lockHelper = new object();

        private SpeedEngineService()
        {
            IsLoad = false;
            this.uid = 0;
            this.flow_id = 0;
        }

        /// <summary>
        /// Double-checked locking: the second null check inside the lock keeps two threads that
        /// both passed the first check from each creating an instance.
        /// </summary>
        public static SpeedEngineService Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lockHelper)
                    {
                        if (_instance == null)
                        {
                            _instance = new SpeedEngineService();
                        }
                    }
                }

                return _instance;
            }
        }

        #region 串流展示统计
        /// <summary>
        /// Written only by the polling loop while StreamShow_OnOff is on, and read by receivers of
        /// UPDATE_TOTAL_STREAM_LIMIT.
        /// </summary>
        public static double TotalDownStreamLimit = 0.0;
        public static double TotalUpStreamLimit = 0.0;
        #endregion

        /// <summary>
        /// Set by Start and stamped on every connection log and speed report; they stay 0 until
        /// Start runs.
        /// </summary>
        public int uid { get; set; }
        public int flow_id { get; set; }

        public LonlifeFD LonlifeFDBuffer { get; set; }
        public bool IsLoad { get; set; }

        /// <summary>
        /// Creates the driver once, starts the log polling thread once, and loads the driver in
        /// stream mode. It blocks until the load has run on the UI thread, and fails when the load
        /// threw there.
        /// </summary>
        public bool Init()
        {
            try
            {
                LOG.DEBUG("开始初始化 LonlifeFDS");

                if (this.LonlifeFDBuffer == null)
                {
                    // Creation and the Load call below go through the same dispatcher, so creation
                    // is queued ahead of Load when this runs off the UI thread.
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        this.LonlifeFDBuffer = new LonlifeFD();
                    });
                    
                    LOG.DEBUG("LonlifeFDS 创建成功");
                   
                    // Queued only together with creation. Uninit keeps the driver object, so later
                    // Init calls reuse it and start no second loop.
                    ThreadPool.QueueUserWorkItem(LogService);
                }
                Thread.Sleep(100);
                // Written inside the UI-thread lambda and read by the wait loop below; together
                // with IsLoad it tells this thread how Load ended.
                Exception loadError = null;
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    try
                    {
                        this.LonlifeFDBuffer.Load(LonlifeFD.FDMode.Stream);
                        IsLoad = true;
                    }
                    catch (Exception ex)
                    {
                        loadError = ex;
                    }
                });
                LOG.DEBUG("LonlifeFDS LSP模式加载成功");

                // Has no timeout; it ends when Load has returned or thrown on the UI thread, and
                // a Load error goes to the catch below.
                while(!IsLoad && loadError == null)
                    Thread.Sleep(10);
                // Rethrowing sends the Load error to the catch, which logs it and shows a
                // non-blocking message box, so the caller sees only false.
                if (loadError != null)
                    throw loadError;

                return true;
            }
            catch (Exception ex)
            {
                LOG.ERROR("驱动加载失败，失败原因： " + ex.ToString());
                MsgBox.ShowUnblock(ex.Message, ResourceUiText.MB_TTL_SPEED_FAILED);
                return false;
            }
        }

        /// <summary>
        /// IsLoad is cleared before Unload is queued, and the driver object is kept for a later
        /// Init. When Unload runs later through the dispatcher, its exceptions do not reach this
        /// try.
        /// </summary>
        public void Uninit()
        {
            IsLoad = false;
            try
            {
                if (LonlifeFDBuffer != null)
                {
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        this.LonlifeFDBuffer.Unload();
                    });
                }
            }
            catch
            {

            }
        }

        public void Start()
        {
            this.uid = ParamDictionary.GetInt32(EParams.uid);
            this.flow_id = ParamDictionary.GetInt32(EParams.flow_id);

            //新版服务器要求上传连接日志
            if (ParamDictionary.GetString(EParams.enable_access_log) == "1")
            {
                List<LonlifeFD.EntranceServer> list = ConvertRules.FetchEntranceServerList();
                if (list.Count > 0)
                {
                    Random rand = new Random();
                    // Next(count) returns 0 to count−1, so with three servers index 0, 1 or 2 is
                    // chosen.
                    string ip = list[rand.Next(list.Count)].ServerIp;
                    Logs.LogSetting.IP = ip;
                    Logs.LogSetting.SaveConnectToServer = true;
                    LOG.DEBUG(String.Format("开启连接日志上传服务，目标服务器ip:[{0}]", ip));
                }           
            }

            LOG.DEBUG("使用串流模式");

            // Each Fetch call can throw when its parameter is missing, and that exception reaches
            // the caller of Start.
            this.LonlifeFDBuffer.Start(ConvertRules.FetchDns(),
                ConvertRules.FetchBlackList(),
                ConvertRules.FetchFlowGroupRulesList(),
                2, Default.Model.Wireshark);
        }

        /// <summary>
        /// Connection-log upload is turned off only after the driver's Stop returns; if Stop
        /// throws, the flag keeps its value.
        /// </summary>
        public void Stop()
        {
            try
            {
                this.LonlifeFDBuffer.Stop();
                Logs.LogSetting.SaveConnectToServer = false;
            }catch//引擎停止加速的时候会重启整个进程,这里防止业务没有执行完毕被关闭了。
            {
            
            }
        }

        /// <summary>
        /// Runs forever on a pool thread. Each pass drains GetLog and handles every item by its
        /// Code, then refreshes the debug figures and sleeps. Every failure is swallowed, so the
        /// loop never exits.
        /// </summary>
        private void LogService(object value)
        {
            LanguageHelper.LoadUsedLanguage();
            while (true)
            {
                try
                {
                    if (this.LonlifeFDBuffer != null)
                    {
                        List<LonlifeFD.LogItem> logList = this.LonlifeFDBuffer.GetLog();
                        foreach (LonlifeFD.LogItem logItem in logList)
                        {
                            if (logItem.Code == 10)
                            {
                                try
                                {
                                    // Code 10 is a connection record. remoteipportdomain is split
                                    // with StringHelper.Between at ':' and '[' ']' into ip, port
                                    // and domain, and a port that does not parse as ushort drops
                                    // the record.
                                    JToken jtoken = JToken.Parse(logItem.Content);
                                    Log.IPConnectModel ipConnectModel = new Log.IPConnectModel();
                                    ipConnectModel.time = DateTime.Now;
                                    ipConnectModel.uid = this.uid;
                                    ipConnectModel.flow_id = this.flow_id;
                                    // flowgroupid is looked up through GetRuleID in the ids
                                    // ConvertRules stored with AddRuleID.
                                    ipConnectModel.rule_id = ParamDictionary.GetRuleID(jtoken.Value<int>("flowgroupid"));
                                    ipConnectModel.progress = jtoken["process"].ToString();

                                    string result = jtoken["remoteipportdomain"].ToString();
                                    ipConnectModel.dst_ip = StringHelper.Between(result, "", ":");
                                    ipConnectModel.dst_port = ushort.Parse(StringHelper.Between(result, ":", "["));
                                    ipConnectModel.domain = StringHelper.Between(result, "[", "]");
                                    LOG.CONNECT(ipConnectModel);
                                }
                                catch { }
                                // continue skips the debug line at the end of the body, so handled
                                // codes 10, 20 and 1 are not echoed there.
                                continue;
                            }
                            else if (logItem.Code == 20)
                            {
                                try
                                {
                                    // Code 20 carries speed path measurements for one flow group.
                                    // Each info entry becomes one row with the user ids, entrance
                                    // and exit endpoints, and delays and losses truncated to int
                                    // (12.9 becomes 12). All rows go to WebApi in one call, so one
                                    // malformed entry drops the whole report.
                                    JToken jtoken = JToken.Parse(logItem.Content);
                                    JArray ja = new JArray();
                                    foreach (JToken item in jtoken["info"] as JArray)
                                    {
                                        JObject jobj = new JObject();
                                        jobj["uid"] = this.uid;
                                        jobj["mac"] = ParamDictionary.GetString(EParams.mac);
                                        jobj["flow_id"] = this.flow_id;
                                        jobj["entrance_ip"] = item["enterIp"];
                                        jobj["entrance_port"] = item["enterPort"];
                                        jobj["exit_addr"] = item["outAddr"];
                                        jobj["exit_nat"] = item["outIp"];
                                        jobj["delay_a"] = (int)item["delayA"].Value<double>();
                                        jobj["delay_b"] = (int)item["delayB"].Value<double>();
                                        jobj["lost_a"] = (int)item["lostA"].Value<double>();
                                        jobj["lost_b"] = (int)item["lostB"].Value<double>();

                                        jobj["traffic_level"] = jtoken["flowgrouplevel"];
                                        jobj["rule_id"] = ParamDictionary.GetRuleID(jtoken.Value<int>("flowgroupid"));

                                        ja.Add(jobj);
                                    }
                                    WebApi.ReportSpeedPath(JsonConvert.SerializeObject(ja));
                                }
                                catch { }
                                continue;
                            }
                            else if (logItem.Code == 1)
                            {
                                try
                                {
                                    // Code 1 is a DNS entry; newlines are removed so it stays on
                                    // one log line.
                                    JToken jtoken = JToken.Parse(logItem.Content);
                                    LOG.DNS(jtoken["title"].ToString().Replace("\n", ""));
                                }
                                catch { }
                                continue;
                            }
                            else if (logItem.Code != 0)
                                LOG.ERROR(logItem.Code, logItem.Content);

                            // Reached for code 0 and for any unhandled code, which has then also
                            // been logged as an error just above.
                            LOG.DEBUG(String.Format("{0}\t{1}", logItem.Code, logItem.Content));
                        }

                        if (Default.Model.StreamShow_OnOff)
                        {
                            try
                            {
                                // The totals are stored before the message is sent, so receivers
                                // read current values from the static fields.
                                TotalDownStreamLimit = this.LonlifeFDBuffer.TrafficAmountReceive;
                                TotalUpStreamLimit = this.LonlifeFDBuffer.TrafficAmountSend;
                                Messenger.Default.Send<object>(null, MessengerToken.UPDATE_TOTAL_STREAM_LIMIT);
                            }
                            catch
                            {
                            }
                        }

                        if (Default.Model.ProxyDetail_OnOff)
                        {
                            try
                            {
                                //每100个客户端 发送数据到托盘，避免数据量大导致UI线程阻塞
                                List<LonlifeFD.TrafficInfo> trafficInfos = this.LonlifeFDBuffer.GetTrafficInfo(100);

                                Messenger.Default.Send<List<LonlifeFD.TrafficInfo>>(trafficInfos, MessengerToken.PROXY_DETAIL_UPDATE);
                            }
                            catch
                            {
                            }
                        }
                    }
                }
                catch
                { }
                // This is outside the try, so the pause also applies after a failed pass and while
                // the driver is still null.
                Thread.Sleep(3000);
            }
        }
    }
}
