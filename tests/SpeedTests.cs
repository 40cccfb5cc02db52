/*
 * Runs the speed engine against the LonlifeFD class under stubs. Its Start keeps its arguments and
 * its queues take the log and traffic items a test feeds in, so a test can read what the engine
 * handed over and what it made of driver output. SpeedEngineService is a single instance, loaded
 * once per process through LoadEngine. StartSpeed goes login, rule fetch, load, Start, in that
 * order. Reflection clears the cached area table and reaches the non-public
 * WebService.DownloadFile. Output from background work is polled with WaitFor, from local logs
 * through ReadShared and from the server's log files.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Threading;
using GalvaTor;
using GalvaTor.Areaisp;
using GalvaTor.Logs;
using GalvaTor.ProxyDetail;
using GalvaTor.SpeedEngine;
using LonlifeFDS;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ralrizo.Tests
{
    /// <summary>Speed-up, the area/ISP table, the driver's logs and the proxy detail, with the
    /// driver and server stand-ins.</summary>
    public class SpeedTests : TestBase
    {
        /// <summary>
        /// This is the driver object the engine itself holds, so what Start received and what a
        /// test queues go through the engine's own instance.
        /// </summary>
        private static LonlifeFD Driver
        {
            get { return SpeedEngineService.Instance.LonlifeFDBuffer; }
        }

        /// <summary>
        /// Init hands its driver calls to the thread where DispatcherHelper was initialised (under
        /// Mono it can't hand them to another), so the engine is loaded once, from this thread.
        /// </summary>
        private static void LoadEngine()
        {
            if (!SpeedEngineService.Instance.IsLoad)
            {
                DispatcherHelper.Initialize();
                Assert.True(SpeedEngineService.Instance.Init());
            }
        }

        /// <summary>As MainModel.ThreadSpeed does it, after login.</summary>
        private static void StartSpeed()
        {
            LoginAsPhoneUser();
            ParamDictionary.Add(EParams.enable_access_log, "1");
            WebApi.RulesList();
            LoadEngine();
            SpeedEngineService.Instance.Start();
        }

        /// <summary>The table is cached for the process; each test reads it afresh.</summary>
        private static void ForgetAreaList()
        {
            typeof(AreaispService).GetProperty("m_AreaList", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        private static string Rule(LonlifeFD.RulesItem rule)
        {
            // Joins the four fields with | so a whole rule compares as one string, such as
            // "game.exe|*.game.example|*|TCP".
            return string.Join("|", rule.ProcessName, rule.Host, rule.Port, rule.Protocol);
        }

        [Fact]
        public void SpeedUpHandsTheRulesToTheDriverAndStopEndsIt()
        {
            ForgetAreaList();
            StartSpeed();

            Assert.True(Driver.IsStarted);
            LonlifeFD.DnsRulesItem dns = Assert.Single(Driver.DnsRules);
            Assert.Equal("127.0.0.53", dns.DnsServerIp);
            Assert.Equal(new[] { "game.example", "login.game.example" }, dns.DomainList);
            // Next to the ad host, the blacklist must hold the server's own address on ports 80
            // and 443 for the process ralrizo.
            Assert.Equal(new[] { "*|ads.game.example|80|TCP", "ralrizo|http://127.0.0.2|80|TCP", "ralrizo|http://127.0.0.2|443|TCP" },
                Driver.BlackList.Select(Rule));

            // Groups are numbered from 1, and all carry the current flow id, the 512 and 2048
            // limits, and the one entrance with ports 30001 and 30002.
            Assert.Equal(new uint[] { 1, 2, 3 }, Driver.FlowGroups.Select(group => group.FlowGroupId));
            uint flowId = uint.Parse(ParamDictionary.GetString(EParams.flow_id));
            Assert.All(Driver.FlowGroups, group =>
            {
                Assert.Equal(flowId, group.FlowId);
                Assert.Equal(512, group.UploadLimit);
                Assert.Equal(2048, group.DownloadLimit);
                Assert.Equal(new[] { 30001, 30002 }, Assert.Single(group.EntranceServerList).PortList);
            });
            Assert.Equal(new[] { "*|127.0.0.53|*|*" }, Driver.FlowGroups[0].RulesList.Select(Rule));
            Assert.Equal("127.0.0.2:30003", Assert.Single(Driver.FlowGroups[0].ExitServerList).Addr);
            // Group 2 crosses each host with each protocol: two hosts by TCP, then by UDP, give
            // four rules at level 3.
            Assert.Equal(new[] { "game.exe|*.game.example|*|TCP", "game.exe|198.51.100.7|*|TCP", "game.exe|*.game.example|*|UDP", "game.exe|198.51.100.7|*|UDP" },
                Driver.FlowGroups[1].RulesList.Select(Rule));
            Assert.Equal(3, Driver.FlowGroups[1].FlowGroupLevel);
            // Area 1 of any ISP: the two ranges of area 1 in the stand-in's table.
            Assert.Equal(new[] { "game.exe|1.1.1.0-1.1.1.255|*|UDP", "game.exe|1.1.2.0-1.1.2.255|*|UDP" },
                Driver.FlowGroups[2].RulesList.Select(Rule));
            // GetRuleID gives -1 for the DNS group, and the server's rule ids 501 and 502 for the
            // other two.
            Assert.Equal(new[] { -1, 501, 502 }, new[] { 1, 2, 3 }.Select(ParamDictionary.GetRuleID));

            // Starting also points LogSetting at the server address and turns on sending
            // connections to it. Stop turns that off again.
            Assert.Equal("127.0.0.2", LogSetting.IP);
            Assert.True(LogSetting.SaveConnectToServer);

            // The next start gets a new flow id.
            WebApi.RulesList();
            Assert.NotEqual(flowId, uint.Parse(ParamDictionary.GetString(EParams.flow_id)));

            SpeedEngineService.Instance.Stop();
            Assert.False(Driver.IsStarted);
            Assert.False(LogSetting.SaveConnectToServer);
            Assert.Equal(0, WebApi.SpeedEnd().Value<int>("code"));
        }

        [Fact]
        public void AreaTableIsDownloadedWhenItDiffersAndKeptOnlyWhenItsSha1Matches()
        {
            WebApi.initok = true;
            string local = Path.Combine(Dir, "Data", "l3_area_isp.data");
            // The local file gets one short line that differs from the server's file, so
            // GetAreaList has to download it.
            File.WriteAllText(local, "1\t2\t3\t4\n");
            ForgetAreaList();

            var list = AreaispService.GetAreaList();

            // After the download, the local copy must match the server's byte for byte.
            Assert.Equal(File.ReadAllBytes(Path.Combine(ServerData, "l3_area_isp.data")), File.ReadAllBytes(local));
            // Five lines, one of which is not four numbers.
            Assert.Equal(new[] { "1.1.1.0-1.1.1.255 1/1", "1.1.2.0-1.1.2.255 1/2", "2.2.2.0-2.2.2.255 2/1", "3.3.3.0-3.3.3.255 3/3" },
                list.Select(row => string.Format("{0}-{1} {2}/{3}", row.ipBegin, row.ipEnd, row.areaNo, row.ispNo)));

            // A download whose SHA-1 is not the one asked for is not kept.
            File.WriteAllText(local, "1\t2\t3\t4\n");
            // WebService is not public, so DownloadFile is found by reflection. It takes the URL,
            // the target path and the expected SHA-1, here a 40-digit hex value the file does not
            // have. It must return false and leave the old file in place.
            MethodInfo download = typeof(WebApi).Assembly.GetType("GalvaTor.Web.WebService").GetMethod("DownloadFile");
            Assert.False((bool)download.Invoke(null, new object[] { Domain + ApiServer.ApiServer.AreaIspPath, local, "0123456789abcdef0123456789abcdef01234567" }));
            Assert.Equal("1\t2\t3\t4\n", File.ReadAllText(local));
        }

        [Fact]
        public void DriverLogsReachTheirLogsWithinAPoll()
        {
            // Both logs are switched on before the start, so the driver items below reach
            // connect.log and dns.log.
            Default.Model.ConnectLog_OnOff = true;
            Default.Model.DnsLog_OnOff = true;
            ForgetAreaList();
            StartSpeed();
            string mark = Guid.NewGuid().ToString("N");

            // Code 10 is a connection in flow group 2. It must be written encrypted to connect.log
            // with rule_id:501, and sent to the server with uid 10001, rule 501 and port 27015
            // taken from the address.
            Driver.QueueLog(new LonlifeFD.LogItem { Code = 10, Content = "{\"flowgroupid\":2,\"process\":\"game.exe\",\"remoteipportdomain\":\"198.51.100.7:27015[" + mark + ".game.example]\"}" });
            // Code 20 reports the path of flow group 3. The server must get rule 502, level 2, and
            // delayA 12.9 read back as 12.
            Driver.QueueLog(new LonlifeFD.LogItem { Code = 20, Content = "{\"flowgroupid\":3,\"flowgrouplevel\":2,\"info\":[{\"enterIp\":\"127.0.0.2\",\"enterPort\":30001,\"outAddr\":\"" + mark + "\",\"outIp\":\"127.0.0.2\",\"delayA\":12.9,\"delayB\":30.2,\"lostA\":0,\"lostB\":1.5}]}" });
            Driver.QueueLog(new LonlifeFD.LogItem { Code = 1, Content = "{\"title\":\"" + mark + ".game.example\\n -> 198.51.100.7\"}" });
            // Code 1040 with plain text must reach the server's error.log with error_id=1040.
            Driver.QueueLog(new LonlifeFD.LogItem { Code = 1040, Content = "driver " + mark });

            Assert.True(WaitFor(() => ReadShared(Path.Combine(Dir, "connect.log")).Any(line => StringHelper.Decrypt(line).Contains("198.51.100.7:27015[" + mark + ".game.example]"))));
            Assert.Contains("rule_id:501", ReadShared(Path.Combine(Dir, "connect.log")).Select(StringHelper.Decrypt).Single(line => line.Contains(mark)));

            Assert.True(WaitFor(() => ServerLog("connect.log").Any(line => line.Contains(mark))));
            JObject connection = JObject.Parse(ServerLog("connect.log").Single(line => line.Contains(mark)));
            Assert.Equal(10001, connection.Value<int>("uid"));
            Assert.Equal(501, connection.Value<int>("rule_id"));
            Assert.Equal(27015, connection.Value<int>("dst_port"));

            Assert.True(WaitFor(() => ServerLog("report.log").Any(line => line.Contains(mark))));
            JObject path = (JObject)JArray.Parse(ServerLog("report.log").Single(line => line.Contains(mark))).Single();
            Assert.Equal(502, path.Value<int>("rule_id"));
            Assert.Equal(12, path.Value<int>("delay_a"));
            Assert.Equal(2, path.Value<int>("traffic_level"));
            Assert.Equal(10001, path.Value<int>("uid"));

            Assert.True(WaitFor(() => ReadShared(Path.Combine(Dir, "dns.log")).Any(line => StringHelper.Decrypt(line).Contains(mark + ".game.example -> 198.51.100.7"))));

            Assert.True(WaitFor(() => ServerLog("error.log").Any(line => line.Contains(mark))));
            Assert.Contains("error_id=1040", ServerLog("error.log").Single(line => line.Contains(mark)));
        }

        /// <summary>IPv6Helper runs netsh through ExeCmd when a speed-up starts and stops.</summary>
        [Fact]
        public void CommandWithMuchErrorOutputRunsToItsEnd()
        {
            // The child writes 1,000,000 bytes to standard error before it creates finished. The
            // command must end within 10 seconds and the file must exist, which a child blocked on
            // a full, unread error pipe would not manage.
            Task command = Task.Run(() => SystemHelper.ExeCmd("sh", "-c \"head -c 1000000 /dev/zero >&2; echo done > finished\""));

            Assert.True(command.Wait(10000));
            Assert.True(File.Exists("finished"));
        }

        [Fact]
        public void ProxyDetailMergesTrafficBatchesAndClears()
        {
            // Only Init runs, with no Start, so the rows below must come from the driver's queue
            // while the engine is merely loaded.
            LoadEngine();
            Default.Model.ProxyDetail_OnOff = true;
            try
            {
                ProxyDetailModel model = new ProxyDetailModel();
                // The rows show amounts in millions: game.exe has 1,000,000 down and 500,000 up,
                // and chat.exe 2,000,000 down, which reads 2.00.
                Driver.QueueTrafficInfo(new LonlifeFD.TrafficInfo { ProcessName = "game.exe", Domain = "play.game.example", RemoteIpString = "198.51.100.7", RemotePortString = "27015", ProtocolString = "UDP", DownloadTrafficAmount = 1000000, UploadTrafficAmount = 500000 });
                Driver.QueueTrafficInfo(new LonlifeFD.TrafficInfo { ProcessName = "chat.exe", Domain = "chat.game.example", RemoteIpString = "198.51.100.8", RemotePortString = "443", ProtocolString = "TCP", DownloadTrafficAmount = 2000000 });
                Assert.True(WaitFor(() => model.ProxyItemSource.Count == 2));
                // chat.exe comes first with the larger total, 2,000,000 against 1,500,000. After
                // the merge, game.exe leads with 2,500,000, so rows follow total traffic, largest
                // first.
                Assert.Equal(new[] { "chat.exe", "game.exe" }, model.ProxyItemSource.Select(item => item.ProccessName));

                // Same process, domain, address, port and protocol: merged into its row.
                Driver.QueueTrafficInfo(new LonlifeFD.TrafficInfo { ProcessName = "game.exe", Domain = "play.game.example", RemoteIpString = "198.51.100.7", RemotePortString = "27015", ProtocolString = "UDP", DownloadTrafficAmount = 1000000 });
                // The total is 2.00 + 0.50 + 2.00 = 4.50 once the third item is counted.
                Assert.True(WaitFor(() => model.ShowTotalStreamLimit == "4.50"));
                Assert.Equal(new[] { "1 game.exe 198.51.100.7:27015 2.00/0.50", "2 chat.exe 198.51.100.8:443 2.00/0.00" },
                    model.ProxyItemSource.Select(item => string.Format("{0} {1} {2} {3}/{4}", item.Index, item.ProccessName, item.IpAndPort, item.ShowDownStreamLimit, item.ShowUpStreamLimit)));

                // StreamLimitClear zeroes the amounts but keeps the rows. DataClear then removes
                // the rows.
                model.StreamLimitClear.Execute(null);
                Assert.Equal(2, model.ProxyItemSource.Count);
                Assert.All(model.ProxyItemSource, item => Assert.Equal(0, item.RealDownStreamLimit + item.RealUpStreamLimit));
                Assert.Equal("0.00", model.ShowTotalStreamLimit);

                model.DataClear.Execute(null);
                Assert.Empty(model.ProxyItemSource);
            }
            finally
            {
                // Resetting in finally keeps the switch from staying on for later tests when an
                // assert fails.
                Default.Model.ProxyDetail_OnOff = false;
            }
        }
    }
}
