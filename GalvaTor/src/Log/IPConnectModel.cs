/*
 * Connection record pushed to ConnectLog. Its fields, apart from progress, make up the JSON sent
 * to the server, and ToString builds the text written to the local file.
 */
using System;

namespace GalvaTor.Log
{
    public class IPConnectModel
    {
        public DateTime time { get; set; }

        public int uid { get; set; }

        public ushort dst_port { get; set; }

        public string dst_ip { get; set; }

        public string domain { get; set; }

        public int flow_id { get; set; }
        
        public int rule_id { get; set; }

        public string progress { get; set; }

        /// <summary>
        /// 重写父类ToString方法
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The argument order differs from the placeholder order. For example, progress p,
            // flow_id 3, rule_id 7, dst_ip h, port 443 and domain d give "p\t
            // flow_id:3\trule_id:7\th:443[d]".
            return string.Format("{0}\t flow_id:{4}\trule_id:{5}\t{1}:{2}[{3}]", new object[] { progress, dst_ip, dst_port, domain,flow_id,rule_id });
        }
    }
}
