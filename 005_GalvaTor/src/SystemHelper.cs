using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace GalvaTor
{
    public class SystemHelper
    {
        public static void OpenStaticLink(string Url)
        {
            if (String.IsNullOrWhiteSpace(Url))
            {
                return;
            }
            try
            {
                Process.Start(Url);
            }
            catch
            {
                try
                {
                    Process.Start("iexplore.exe", Url);
                }
                catch
                {
                    String pop=String.Format("无法打开默认浏览器，请尝试复制链接 【{0}】 然后在浏览器里面打开。", Url);
                    try
                    {
                        MsgBox.ShowUnblock(pop);
                    }
                    catch
                    {

                    }
                }
            }
          
        }

        public static void Remote()
        {
            try
            {
                Process.Start(new ProcessStartInfo(){FileName = System.IO.Path.Combine(System.Environment.CurrentDirectory, Default.UserConf.RemoteName), Arguments = "", WindowStyle = ProcessWindowStyle.Normal});
            }
            catch
            {
                try
                {
                    MsgBox.Show("打开远程协助工具失败！请联系客服进行处理");
                }
                catch
                { 
                }
            }
        }

        public static bool PingOk(string host)
        {
            // 去掉http:// 比如 http://www.baidu.com
            try
            {
                host = host.Replace("http://", "");
                System.Net.NetworkInformation.Ping p = new System.Net.NetworkInformation.Ping();
                System.Net.NetworkInformation.PingOptions options = new System.Net.NetworkInformation.PingOptions();
                options.DontFragment = true;
                string data = "abcdefghijklmnopqrstuvwxyz";
                byte[] buffer = Encoding.ASCII.GetBytes(data);
                int timeout = 1000; // Timeout 时间，单位：毫秒
                System.Net.NetworkInformation.PingReply reply = p.Send(host, timeout, buffer, options);
                if (reply.Status == System.Net.NetworkInformation.IPStatus.Success)
                    return true;
            }
            catch
            {
            }
            return false;
        }


        public static void ExeCmd(string Cmd, string Args)
        {
            
            Process p = new Process
            {
                StartInfo =
                {
                    FileName = Cmd,
                    Arguments = Args,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    CreateNoWindow = true
                }
            };
            p.Start();
            
            //在黑窗口中显示内容输出（silence，沉默也可以理解，表示并不显示，有些时候这个属性为false则脚本执行到这里就无法继续执行了，造成卡死现象）
            string strStdOutput;
            string strStdError;
            strStdOutput = p.StandardOutput.ReadToEnd();
            strStdError = p.StandardError.ReadToEnd();
           
            p.WaitForExit();
        }
    }
}
