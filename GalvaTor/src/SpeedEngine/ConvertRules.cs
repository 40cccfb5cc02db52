/*
 * Turns server-supplied JSON parameters, read from ParamDictionary, into the rule objects the
 * driver's Start takes: DNS rules, a blacklist and a list of flow groups. A rule entry is expanded
 * as a cross product of its process, port, protocol and destination arrays. The destinations are
 * used either literally as domains or IPs, or as IP ranges looked up by area and ISP id. Flow
 * group 1 is kept for a DNS whitelist and groups from the rules parameter are numbered from 2 up.
 * Each group id is recorded with ParamDictionary.AddRuleID so that log handling in
 * SpeedEngineService can map driver group ids back to server rule ids.
 */
using System;using System.Collections.Generic;using System.Linq;using System.Text;
using LonlifeFDS;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GalaSoft.MvvmLight.Messaging;
using GalvaTor.Areaisp;
using GalvaTor.Web;
using GalvaTor.Log;

namespace GalvaTor.SpeedEngine
{
    public class ConvertRules
    {
        #region dns
        /// <summary>
        /// Builds one DNS rule per dns_rule entry that has both keys and a dns_server that
        /// IPAddress.TryParse accepts; the address is stored in its normalized string form. Entries
        /// whose domain array is empty are dropped. A missing dns_rule parameter throws, and that
        /// exception reaches every caller, including Start.
        /// </summary>
        public static List<LonlifeFD.DnsRulesItem> FetchDns()
        {
            List<LonlifeFD.DnsRulesItem> list = new List<LonlifeFD.DnsRulesItem>();

            JArray jArrayDnsRule = ParamDictionary.GetValue(EParams.dns_rule) as JArray;
            if (jArrayDnsRule == null)
                throw new Exception("DNS规则为空");

            for (int i = 0; i < jArrayDnsRule.Count; i++)
            {
                if (jArrayDnsRule[i]["dns_server"] != null && jArrayDnsRule[i]["destination_domain"] != null)
                {
                    IPAddress tmpIP = null;
                    if (IPAddress.TryParse(jArrayDnsRule[i]["dns_server"].ToString(), out tmpIP))
                    {
                        LonlifeFD.DnsRulesItem dnsRulesItem = new LonlifeFD.DnsRulesItem();
                        dnsRulesItem.DnsServerIp = tmpIP.ToString();
                        JArray jarrayDomain = (JArray)jArrayDnsRule[i]["destination_domain"];
                        for (int j = 0; j < jarrayDomain.Count; j++)
                        {
                            // Wildcards are stripped: "*.example.com" becomes "example.com", and a
                            // lone "*" becomes an empty string, which still counts toward the
                            // non-empty check below.
                            dnsRulesItem.DomainList.Add(jarrayDomain[j].ToString().Replace("*.", "").Replace("*", ""));
                        }
                        if (dnsRulesItem.DomainList.Count > 0)
                            list.Add(dnsRulesItem);
                    }
                }

            }
            LOG.DEBUG(String.Format("一共获取[ {0} ]条DNS单规则", list.Count));
            return list;
        }
        #endregion

        #region black list
        public static List<LonlifeFD.RulesItem> FetchBlackList()
        {
            List<LonlifeFD.RulesItem> list = new List<LonlifeFD.RulesItem>();

            JArray jArrayBlackList = ParamDictionary.GetValue(EParams.blacklist) as JArray;
            if (jArrayBlackList == null)
                throw new Exception("黑名单规则");

            // Each entry uses destination_ip_domain when present and falls back to the area/ISP
            // lookup only when both ids exist. An entry with neither contributes no rules.
            for (int i = 0; i < jArrayBlackList.Count; i++)
            {
                List<LonlifeFD.RulesItem> rulesList = new List<LonlifeFD.RulesItem>();
                if (jArrayBlackList[i]["destination_ip_domain"] != null)
                {
                    rulesList = FetchDomainItemList(jArrayBlackList[i]);
                }
                else if (jArrayBlackList[i]["destination_isp_id"] != null && jArrayBlackList[i]["destination_area_id"] != null)
                {
                    rulesList = FetchAreaispItemList(jArrayBlackList[i]);               
                }

                foreach (LonlifeFD.RulesItem item in rulesList)
                    list.Add(item);
            }

            //程序内部强制屏蔽HTTP/HTTPS协议
            for (int i = 0; i < WebSetting.Domains.Length; i++)
            {
                // Two TCP rules (ports 80 and 443) are added per entry of WebSetting.Domains,
                // scoped to the main process name. With three domains, six rules follow the
                // server-supplied ones.
                list.Add(new LonlifeFD.RulesItem { 
                    ProcessName = Default.UserConf.MainProccessName,
                    Host = WebSetting.Domains[i],
                    Port = "80",
                    Protocol = "TCP"
                });
                list.Add(new LonlifeFD.RulesItem
                {
                    ProcessName = Default.UserConf.MainProccessName,
                    Host = WebSetting.Domains[i],
                    Port = "443",
                    Protocol = "TCP"
                });
            }

            LOG.DEBUG(String.Format("一共获取[ {0} ]条黑名单规则", list.Count));
            return list;
        }
        #endregion

        #region flow group
        /// <summary>
        /// Returns the DNS whitelist group first when it exists, then one group per rules entry in
        /// array order. Every group gets flow_id and the stream limits from the same parameters,
        /// plus its own freshly fetched entrance server list. flowGroupId advances for every entry,
        /// even when building that group failed. With three entries where the second fails, groups
        /// 2 and 4 are returned, and ids 2, 3 and 4 are all passed to AddRuleID.
        /// </summary>
        public static List<LonlifeFD.FlowGroupRulesItem> FetchFlowGroupRulesList()
        {
            List<LonlifeFD.FlowGroupRulesItem> list = new List<LonlifeFD.FlowGroupRulesItem>();

            // Calls FetchDns again, so a missing dns_rule parameter throws out of this method as
            // well.
            LonlifeFD.FlowGroupRulesItem flowGroupRules = FetchDnsWhiteRules();
            if (flowGroupRules != null)
                list.Add(flowGroupRules);       //添加DNS白名单到第一个流量组

            uint flowGroupId = 2;           //流量组id从2开始，1留给dns规则用
            // If the rules parameter is missing, arrayRules is null and the foreach throws out of
            // this method.
            JArray arrayRules = ParamDictionary.GetValue(EParams.rules) as JArray;
            foreach (JToken jtokenRules in arrayRules)
            {
                try
                {
                    LonlifeFD.FlowGroupRulesItem flowGroup = new LonlifeFD.FlowGroupRulesItem();
                    // These shared values are parsed anew for each entry, so a bad flow_id or
                    // limit lands in the catch every time and skips every group.
                    flowGroup.FlowId = uint.Parse(ParamDictionary.GetString(EParams.flow_id));
                    flowGroup.UploadLimit = ushort.Parse(ParamDictionary.GetString(EParams.up_stream_limit));
                    flowGroup.DownloadLimit = ushort.Parse(ParamDictionary.GetString(EParams.down_stream_limit));
                    flowGroup.FlowGroupId = flowGroupId;
                    flowGroup.FlowGroupOffset = 1;
                    // traffic_level must parse as a byte (0 to 255), otherwise this group is
                    // skipped.
                    flowGroup.FlowGroupLevel = byte.Parse(jtokenRules["traffic_level"].ToString());
                    flowGroup.TestPingIp = "";
                    flowGroup.EntranceServerList = FetchEntranceServerList();

                    #region 规则
                    List<LonlifeFD.RulesItem> RulesList = new List<LonlifeFD.RulesItem>();
                    if (jtokenRules["destination_ip_domain"] != null)
                    {
                        RulesList = FetchDomainItemList(jtokenRules);
                    }
                    else if (jtokenRules["destination_isp_id"] != null && jtokenRules["destination_area_id"] != null)
                    {
                        RulesList = FetchAreaispItemList(jtokenRules);
                    }

                    foreach (LonlifeFD.RulesItem item in RulesList)
                        flowGroup.RulesList.Add(item);
                    #endregion

                    #region 出口服务器
                    // A missing exits array, or an exit without addr or nat, throws here, and the
                    // whole group is skipped together with the rules already collected for it.
                    foreach (JToken jtokenExit in jtokenRules["exits"] as JArray)
                    {
                        LonlifeFD.ExitServer exitServer = new LonlifeFD.ExitServer();
                        exitServer.Addr = jtokenExit["addr"].ToString();
                        exitServer.NatIp = jtokenExit["nat"].ToString();
                        flowGroup.ExitServerList.Add(exitServer);
                    }
                    #endregion

                    list.Add(flowGroup);

                    LOG.DEBUG(string.Format("流量分组[ {0} ]添加[ {1} ]条规则", flowGroupId, flowGroup.RulesList.Count));
                }
                catch (Exception ex)
                {
                    LOG.ERROR(string.Format("流量分组[ {0} ]创建失败，规则被跳过：{1}", flowGroupId, ex.Message));
                }

                try
                {
                    // This sits outside the group's try, so the id mapping is recorded even for
                    // skipped groups. An entry without a usable integer id is ignored silently.
                    ParamDictionary.AddRuleID((int)flowGroupId, jtokenRules.Value<int>("id"));
                }
                catch
                { }

                flowGroupId++;
            }

            return list;
        }
        #endregion

        #region dns白名单规则
        /// <summary>
        /// Returns null only when FetchDns yields no rules. Otherwise it returns group 1, even
        /// partly filled when a later step threw, because the catch only logs. Its rules match
        /// every process, port and protocol to each dns_server host, and group 1 is mapped to rule
        /// id -1.
        /// </summary>
        private static LonlifeFD.FlowGroupRulesItem FetchDnsWhiteRules()
        {
            var dnsRule = FetchDns();
            if (dnsRule.Count == 0)
            {
                return null;
            }

            LonlifeFD.FlowGroupRulesItem flowGroup = new LonlifeFD.FlowGroupRulesItem();
            try
            {
                flowGroup.FlowId = uint.Parse(ParamDictionary.GetString(EParams.flow_id));
                flowGroup.UploadLimit = ushort.Parse(ParamDictionary.GetString(EParams.up_stream_limit));
                flowGroup.DownloadLimit = ushort.Parse(ParamDictionary.GetString(EParams.down_stream_limit));
                flowGroup.FlowGroupId = 1;                  //DNS规则默认使用 流量组id1
                flowGroup.FlowGroupOffset = 1;              //DNS规则
                flowGroup.FlowGroupLevel = byte.Parse(ParamDictionary.GetString(EParams.dns_rule_traffic_level));
                flowGroup.TestPingIp = "";
                flowGroup.EntranceServerList = FetchEntranceServerList();

                // A missing dns_rule_exits parameter throws here. The group is then returned
                // without exits or rules, and the AddRuleID call below is skipped.
                foreach (JToken jtokenExit in ParamDictionary.GetValue(EParams.dns_rule_exits) as JArray)
                {
                    LonlifeFD.ExitServer exitServer = new LonlifeFD.ExitServer();
                    exitServer.Addr = jtokenExit["addr"].ToString();
                    exitServer.NatIp = jtokenExit["nat"].ToString();
                    flowGroup.ExitServerList.Add(exitServer);
                }

                JArray jArrayDnsRule = ParamDictionary.GetValue(EParams.dns_rule) as JArray;

                for (int i = 0; i < jArrayDnsRule.Count; i++)
                {
                    if (jArrayDnsRule[i]["dns_server"] != null)
                    {
                        // Unlike FetchDns, the address is not validated here. It becomes a rule
                        // matching any process, port and protocol to that host.
                        string ip = jArrayDnsRule[i]["dns_server"].ToString();
                        flowGroup.RulesList.Add(new LonlifeFD.RulesItem { ProcessName = "*", Host = ip, Port = "*", Protocol = "*" });
                    }
                }

                // This runs only when every step above succeeded.
                ParamDictionary.AddRuleID(1, -1);              //添加默认dns白名单到流量组
            }
            catch (Exception ex)
            {
                LOG.ERROR("提取DNS白名单规则失败！失败原因：" + ex.ToString());
            }

            return flowGroup;
        }
        #endregion

        #region 提取入口服务器列表
        /// <summary>
        /// Entries lacking ip or ports are skipped. A missing entrance parameter, an ip that
        /// IPAddress.Parse rejects, or a non-integer port throws out of this method. Each call
        /// builds a new list, so every flow group holds its own copy.
        /// </summary>
        public static List<LonlifeFD.EntranceServer> FetchEntranceServerList()
        {
            List<LonlifeFD.EntranceServer> list = new List<LonlifeFD.EntranceServer>();

            JArray jArrayEntrance = ParamDictionary.GetValue(EParams.entrance) as JArray;
            foreach (JToken jtokenEnterIpList in jArrayEntrance)
            {
                if (jtokenEnterIpList["ip"] != null && jtokenEnterIpList["ports"] != null)
                {
                    string enterIp = IPAddress.Parse(jtokenEnterIpList["ip"].ToString()).ToString();
                    LonlifeFD.EntranceServer entranceServer = new LonlifeFD.EntranceServer();
                    entranceServer.ServerIp = enterIp;
                    entranceServer.PortList = ((JArray)jtokenEnterIpList["ports"]).ToObject<List<int>>();
                    list.Add(entranceServer);
                }
            }

            return list;
        }
        #endregion

        #region 地域运营商规则提取
        /// <summary>
        /// Checks that all five keys exist; if one is missing, it logs the first absent key and
        /// returns an empty list. For each combination of process, port, protocol, area id and ISP
        /// id, it selects ranges from AreaispService's list, where 65535 means any value on one
        /// side. Area 65535 with ISP 3 selects all ranges of ISP 3, and area 7 with ISP 65535
        /// selects all ranges of area 7. When both are 65535 nothing is selected, and non-numeric
        /// ids are skipped.
        /// </summary>
        private static List<LonlifeFD.RulesItem> FetchAreaispItemList(JToken jTokenRules)
        {
            List<LonlifeFD.RulesItem> list = new List<LonlifeFD.RulesItem>();

            if (jTokenRules["process"] == null)
            {
                LOG.ERROR("jsonRulesItem process is null");
                return list;
            }
            if (jTokenRules["port"] == null)
            {
                LOG.ERROR("jsonRulesItem port is null");
                return list;
            }
            if (jTokenRules["protocol"] == null)
            {
                LOG.ERROR("jsonRulesItem protocol is null");
                return list;
            }
            if (jTokenRules["destination_area_id"] == null)
            {
                LOG.ERROR("jsonRulesItem destination_area_id is null");
                return list;
            }
            if (jTokenRules["destination_isp_id"] == null)
            {
                LOG.ERROR("jsonRulesItem destination_isp_id is null");
                return list;
            }

            JArray arrayProcess = (JArray)jTokenRules["process"];
            JArray arrayPort = (JArray)jTokenRules["port"];
            JArray arrayProtocol = (JArray)jTokenRules["protocol"];
            JArray arrayAreaId = (JArray)jTokenRules["destination_area_id"];
            JArray arrayIspId = (JArray)jTokenRules["destination_isp_id"];

            // When this list is null the loops still run but add nothing.
            List<AreaispModel> areaispList = AreaispService.GetAreaList();

            foreach (JToken pro in arrayProcess)
            {
                foreach (JToken port in arrayPort)
                {
                    foreach (JToken prot in arrayProtocol)
                    {
                        foreach (JToken areaId in arrayAreaId)
                        {
                            foreach (JToken ispId in arrayIspId)
                            {
                                if (areaispList != null)
                                {
                                    uint areaNo = 0;
                                    uint ispNo = 0;
                                    if (uint.TryParse(areaId.ToString(), out areaNo) && uint.TryParse(ispId.ToString(), out ispNo))
                                    {
                                        List<AreaispModel> retList = new List<AreaispModel>();
                                        if (areaNo == 65535 && ispNo != 65535)
                                        {
                                            retList = areaispList.FindAll(target => target.ispNo == ispNo);
                                        }
                                        else if (areaNo != 65535 && ispNo == 65535)
                                        {
                                            retList = areaispList.FindAll(target => target.areaNo == areaNo);
                                        }
                                        else if (areaNo != 65535 && ispNo != 65535)
                                        {
                                            retList = areaispList.FindAll(target => target.areaNo == areaNo && target.ispNo == ispNo);
                                        }

                                        foreach (AreaispModel areaItem in retList)
                                        {
                                            LonlifeFD.RulesItem rulesItem = new LonlifeFD.RulesItem();
                                            rulesItem.ProcessName = pro.ToString();
                                            // One rule per matched range, with the range written
                                            // as "begin-end" in Host.
                                            rulesItem.Host = areaItem.ipBegin + "-" + areaItem.ipEnd;
                                            rulesItem.Port = port.ToString();
                                            rulesItem.Protocol = prot.ToString();
                                            list.Add(rulesItem);
                                        }                                    
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return list;
        }
        #endregion

        #region 域名IP规则提取
        /// <summary>
        /// Produces the full cross product, one rule per process × port × protocol × destination: 2
        /// processes, 1 port, 2 protocols and 3 destinations give 12 rules. Destinations are taken
        /// as given, without the wildcard stripping FetchDns applies. A key that is present but not
        /// an array makes the cast throw.
        /// </summary>
        private static List<LonlifeFD.RulesItem> FetchDomainItemList(JToken jTokenRules)
        {
            List<LonlifeFD.RulesItem> list = new List<LonlifeFD.RulesItem>();

            if (jTokenRules["destination_ip_domain"] == null)
            {
                LOG.ERROR("jsonRulesItem destination_domain is null");
                return list;
            }
            if (jTokenRules["process"] == null)
            {
                LOG.ERROR("jsonRulesItem process is null");
                return list;
            }
            if (jTokenRules["port"] == null)
            {
                LOG.ERROR("jsonRulesItem port is null");
                return list;
            }
            if (jTokenRules["protocol"] == null)
            {
                LOG.ERROR("jsonRulesItem protocol is null");
                return list;
            }

            JArray arrayProcess = (JArray)jTokenRules["process"];
            JArray arrayPort = (JArray)jTokenRules["port"];
            JArray arrayProtocol = (JArray)jTokenRules["protocol"];
            JArray arrayDomain = (JArray)jTokenRules["destination_ip_domain"];

            foreach (JToken pro in arrayProcess)
            {
                foreach (JToken port in arrayPort)
                {
                    foreach (JToken prot in arrayProtocol)
                    {
                        foreach (JToken des in arrayDomain)
                        {
                            LonlifeFD.RulesItem rulesItem = new LonlifeFD.RulesItem();
                            rulesItem.ProcessName = pro.ToString();
                            rulesItem.Host = des.ToString();
                            rulesItem.Port = port.ToString();
                            rulesItem.Protocol = prot.ToString();

                            list.Add(rulesItem);
                        }
                    }
                }
            }

            return list;
        }
        #endregion
    }
}
