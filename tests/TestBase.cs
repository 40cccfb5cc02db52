using System;
using System.Diagnostics;
using System.IO;
using GalvaTor;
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
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "ralrizo-tests-" + Guid.NewGuid().ToString("N"));

        static TestBase()
        {
            Directory.CreateDirectory(Root);
            Environment.CurrentDirectory = Root;
            LOG.INFO("tests start");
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
        }

        public virtual void Dispose()
        {
            Environment.CurrentDirectory = Root;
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
