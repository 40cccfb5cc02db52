/*
 * Read-only properties that compute machine identity values again on every access. Mac is taken
 * from the first active IPv4 Ethernet or Wi-Fi adapter, and the public IP is scraped from a
 * plain-text web page. Both catch every error and fall back to a fixed placeholder whenever the
 * result is blank, so callers always get a non-empty string.
 */
using System;
using System.Net.NetworkInformation;
using System.Text;

namespace GalvaTor
{
    public static class SystemParams
    {
        public static string Mac
        {
            get
            {
                string str = "";
                try
                {
                    NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
                    foreach (NetworkInterface adapter in interfaces)
                    {
                        if (adapter.Supports(NetworkInterfaceComponent.IPv4))
                        {
                            if (adapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet
                                || adapter.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                            {
                                if (adapter.OperationalStatus == OperationalStatus.Up)
                                {
                                    // Formats the first six address bytes as dash-separated hex
                                    // pairs: bytes 00 1A 2B 3C 4D 5E give '00-1A-2B-3C-4D-5E'. An
                                    // address shorter than six bytes throws, which ends the search
                                    // and leaves the placeholder.
                                    str = BitConverter.ToString(adapter.GetPhysicalAddress().GetAddressBytes(), 0, 6);
                                    if(!String.IsNullOrWhiteSpace(str))
                                    {
                                        break;
                                    }
                                }
                            }

                        }
                    }
                }
                catch
                {
                }
                if (String.IsNullOrWhiteSpace(str))
                {
                    str = "00-00-00-00-00-00";
                }
                return str;
            }
        }

        public static string IPAddress
        {
            get
            {
                string ip = string.Empty;
                System.Net.WebClient web = new System.Net.WebClient();
                web.Encoding = Encoding.UTF8;
                // With no proxy the request goes out directly, and the no-cache policy keeps a
                // stored copy of the page from being returned.
                web.Proxy = null;
                web.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
                try
                {
                    // Takes the text between the label 'IP：' (with a full-width colon) and the
                    // next space. A network failure leaves ip empty, and any blank result becomes
                    // 127.0.0.1.
                    ip = StringHelper.Between(web.DownloadString("http://myip.ipip.net/"), "IP：", " ");
                }
                catch
                {
                }
                if (string.IsNullOrWhiteSpace(ip))
                {
                    ip = "127.0.0.1";
                }
                return ip;
            }
        }

    }
}
