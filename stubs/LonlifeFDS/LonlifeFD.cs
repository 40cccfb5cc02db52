// Stand-in for the packet-redirect driver wrapper LonlifeFDS.LonlifeFD, which drives a kernel
// device that is not rebuilt here. It redirects no packets: it only checks the order of calls,
// keeps what Start was handed so a caller can read it back, and hands out the log items and
// traffic records that a caller queued on it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace LonlifeFDS
{
    public class LonlifeFD
    {
        public enum FDMode
        {
            Stream,
        }

        public class DnsRulesItem
        {
            public string DnsServerIp { get; set; }
            public List<string> DomainList { get; set; } = new List<string>();
        }

        public class RulesItem
        {
            public string ProcessName { get; set; }
            public string Host { get; set; }
            public string Port { get; set; }
            public string Protocol { get; set; }
        }

        public class EntranceServer
        {
            public string ServerIp { get; set; }
            public List<int> PortList { get; set; } = new List<int>();
        }

        public class ExitServer
        {
            public string Addr { get; set; }
            public string NatIp { get; set; }
        }

        public class FlowGroupRulesItem
        {
            public uint FlowId { get; set; }
            public uint FlowGroupId { get; set; }
            public uint FlowGroupOffset { get; set; }
            public byte FlowGroupLevel { get; set; }
            public ushort UploadLimit { get; set; }
            public ushort DownloadLimit { get; set; }
            public string TestPingIp { get; set; }
            public List<EntranceServer> EntranceServerList { get; set; } = new List<EntranceServer>();
            public List<ExitServer> ExitServerList { get; set; } = new List<ExitServer>();
            public List<RulesItem> RulesList { get; set; } = new List<RulesItem>();
        }

        public class LogItem
        {
            public int Code { get; set; }
            public string Content { get; set; }
        }

        public class TrafficInfo
        {
            public string ProcessName { get; set; }
            public string Domain { get; set; }
            public string RemoteIpString { get; set; }
            public string RemotePortString { get; set; }
            public string ProtocolString { get; set; }
            public double DownloadTrafficAmount { get; set; }
            public double UploadTrafficAmount { get; set; }
            public double TotalTrafficAmount { get { return DownloadTrafficAmount + UploadTrafficAmount; } }
        }

        private readonly ConcurrentQueue<LogItem> logs = new ConcurrentQueue<LogItem>();
        private readonly ConcurrentQueue<TrafficInfo> traffic = new ConcurrentQueue<TrafficInfo>();

        public bool IsLoaded { get; private set; }
        public bool IsStarted { get; private set; }
        public List<DnsRulesItem> DnsRules { get; private set; }
        public List<RulesItem> BlackList { get; private set; }
        public List<FlowGroupRulesItem> FlowGroups { get; private set; }
        public double TrafficAmountReceive { get; private set; }
        public double TrafficAmountSend { get; private set; }

        public void Load(FDMode mode)
        {
            IsLoaded = true;
        }

        public void Unload()
        {
            IsStarted = false;
            IsLoaded = false;
        }

        public void Start(List<DnsRulesItem> dnsRules, List<RulesItem> blackList, List<FlowGroupRulesItem> flowGroups, int workMode, bool wireshark)
        {
            if (!IsLoaded)
            {
                throw new InvalidOperationException("LonlifeFD is not loaded");
            }
            DnsRules = dnsRules;
            BlackList = blackList;
            FlowGroups = flowGroups;
            IsStarted = true;
        }

        public void Stop()
        {
            IsStarted = false;
        }

        public void QueueLog(LogItem item)
        {
            logs.Enqueue(item);
        }

        public void QueueTrafficInfo(TrafficInfo item)
        {
            traffic.Enqueue(item);
        }

        public List<LogItem> GetLog()
        {
            List<LogItem> list = new List<LogItem>();
            LogItem item;
            while (logs.TryDequeue(out item))
            {
                list.Add(item);
            }
            return list;
        }

        public List<TrafficInfo> GetTrafficInfo(uint maxCount)
        {
            List<TrafficInfo> list = new List<TrafficInfo>();
            TrafficInfo item;
            while (list.Count < maxCount && traffic.TryDequeue(out item))
            {
                TrafficAmountReceive += item.DownloadTrafficAmount;
                TrafficAmountSend += item.UploadTrafficAmount;
                list.Add(item);
            }
            return list;
        }
    }
}
