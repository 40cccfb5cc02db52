using System;
using System.Diagnostics;
using System.IO;
using GalvaTor;
using GalvaTor.Web;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ralrizo.Tests
{
    /// <summary>
    /// Gives each test its own working directory under one temporary root; the process-wide logs
    /// (running.log and the like) open once, in the root.
    /// </summary>
    public abstract class TestBase : IDisposable
    {
        public static readonly string Root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "test-run");

        /// <summary>The server stand-in (stubs/ApiServer), on a copy of its data, for the whole run.</summary>
        public const string Domain = "http://127.0.0.2";
        public static readonly string ServerData = Path.Combine(Root, "server-data");
        public static readonly ApiServer.ApiServer Server;

        static TestBase()
        {
            if (Directory.Exists(Root))
                Directory.Delete(Root, true);
            Directory.CreateDirectory(Root);
            Environment.CurrentDirectory = Root;
            LOG.INFO("tests start");
            // Its default asks a public web service for the address.
            ParamDictionary.Add(EParams.client_ip, "127.0.0.1");

            CopyDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data"), ServerData);
            Server = new ApiServer.ApiServer("127.0.0.2", ServerData, Path.Combine(Root, "server-logs"));
            Server.Start();
        }

        private static void CopyDirectory(string from, string to)
        {
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(to, file.Substring(from.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        }

        protected readonly string Dir;

        protected TestBase()
        {
            Dir = Path.Combine(Root, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Dir, "Data"));
            Environment.CurrentDirectory = Dir;
            Default.UserConf.INI.Dir = Dir + @"\Data\";
            Default.UserConf.INI.FileName = Dir + @"\Data\user_config.ini";
            Default.UserConf.REG.Major = "ralrizo-test-" + Guid.NewGuid().ToString("N");
            WebSetting.Domains = new[] { Domain };
            WebSetting.Usedomain = Domain;
            WebSetting.StaticDomain = Domain;
        }

        /// <summary>Logs the stand-in's phone user in, as LoginModel does.</summary>
        protected static void LoginAsPhoneUser()
        {
            WebApi.initok = true;
            ParamDictionary.Add(EParams.username, "13800000000");
            ParamDictionary.Add(EParams.password, "pass1234");
            ParamDictionary.Add(EParams.country_code, "86");
            WebApi.Login();
            ParamDictionary.AddString(EParams.islogin, "1");
        }

        protected static string[] ServerLog(string name)
        {
            return File.Exists(Server.LogFile(name)) ? File.ReadAllLines(Server.LogFile(name)) : new string[0];
        }

        public virtual void Dispose()
        {
            Environment.CurrentDirectory = Root;
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\" + Default.UserConf.REG.Major, false);
            try { Directory.Delete(Dir, true); }
            catch { }
        }

        /// <summary>Reads a log file that its writer still holds open (Mono refuses a second open in
        /// the same process, so another process reads it).</summary>
        protected static string[] ReadShared(string path)
        {
            if (!File.Exists(path))
                return new string[0];
            var cat = Process.Start(new ProcessStartInfo("cat", "\"" + path + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            string text = cat.StandardOutput.ReadToEnd();
            cat.WaitForExit();
            return text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>Waits up to the given time for a condition that a background thread makes true.</summary>
        protected static bool WaitFor(Func<bool> condition, int milliseconds = 10000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < end)
            {
                if (condition())
                    return true;
                System.Threading.Thread.Sleep(50);
            }
            return condition();
        }
    }
}
