/*
 * Static helpers for starting outside programs and checking the network. One opens a URL with the
 * shell, then falls back to Internet Explorer, then to a non-blocking message. One starts the
 * configured remote-assistance executable from the working directory, one checks a host with a
 * single ICMP echo, and one runs a hidden command and drains its output. Every method but ExeCmd
 * catches its own failures; ExeCmd lets a failed Process.Start escape.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace GalvaTor
{
    public class SystemHelper
    {
        /// <summary>
        /// Tries the shell file association first. If that throws, it retries with Internet
        /// Explorer, passing the URL as an argument. If that also fails, it shows the URL in a
        /// non-blocking box so the user can copy it. Null or whitespace input does nothing.
        /// </summary>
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

        /// <summary>
        /// The executable name comes from Default.UserConf.RemoteName and is resolved against the
        /// current working directory, not the application folder. Changing the working directory
        /// changes which file is started.
        /// </summary>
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
            // 只留主机名，去掉协议和路径 比如 http://www.baidu.com、https://www.baidu.com/path
            try
            {
                host = new Uri(host.Contains("://") ? host : "http://" + host).Host;
                using (System.Net.NetworkInformation.Ping p = new System.Net.NetworkInformation.Ping())
                {
                    System.Net.NetworkInformation.PingOptions options = new System.Net.NetworkInformation.PingOptions();
                    options.DontFragment = true;
                    string data = "abcdefghijklmnopqrstuvwxyz";
                    byte[] buffer = Encoding.ASCII.GetBytes(data);
                    int timeout = 1000; // Timeout 时间，单位：毫秒
                    // Sends one echo with a 1000 ms timeout and a 26-byte payload. Any status
                    // other than Success, including TimedOut, returns false.
                    System.Net.NetworkInformation.PingReply reply = p.Send(host, timeout, buffer, options);
                    if (reply.Status == System.Net.NetworkInformation.IPStatus.Success)
                        return true;
                }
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
            // 错误输出同时异步读取，否则子进程写满错误输出管道后会和这里互相等待
            System.Threading.Tasks.Task<string> stdErrorTask = p.StandardError.ReadToEndAsync();
            strStdOutput = p.StandardOutput.ReadToEnd();
            strStdError = stdErrorTask.Result;
           
            // WaitForExit runs only after both streams have reached end of stream, so the call
            // blocks until the child has finished.
            p.WaitForExit();
            p.Dispose();
        }
    }
}
