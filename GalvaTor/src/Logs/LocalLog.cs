/*
 * Writes log entries to a file in the current working directory. Each DoWork call takes one entry
 * from Pop, prefixes a timestamp, encrypts the whole line with StringHelper.Encrypt, writes it as
 * one line and flushes. One shared instance is created lazily through Instance, which opens the
 * file before handing the instance out.
 */
using System;
using System.Text;
using System.IO;
using System.Windows;

namespace GalvaTor.Logs
{
    /// <summary>
    /// 本地日志
    /// </summary>
    class LocalLog:LogBase
    {
        private static LocalLog _instance = null;
        private static readonly Object _lockHelper = new Object();

        public StreamWriter _StreamWriter { get; set; }

        protected override void DoWork()
        {
            // Pop comes from LogBase. Blank or whitespace-only text is dropped before anything is
            // written.
            String logContent = Pop().ToString();
            if (String.IsNullOrWhiteSpace(logContent))
            {
                return;
            }


            StringBuilder stringBuilder = new StringBuilder();
            // The timestamp format ends in a space, so the content follows it. The stamp, the
            // content and the trailing space are encrypted as a single string, which gives one
            // encrypted line per entry.
            stringBuilder.Append(System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss "));
            stringBuilder.Append(logContent + " ");
            String encryptString = StringHelper.Encrypt(stringBuilder.ToString());
            stringBuilder.Clear();
            stringBuilder.Append(encryptString);
            _StreamWriter.WriteLine(stringBuilder);
            // Flushing after every line moves each entry to the file at once instead of leaving it
            // in the writer's buffer.
            _StreamWriter.Flush();
            stringBuilder.Clear();
        }

        private void Init()
        {
            // FileMode.Create truncates an existing file of the same name, so each time the
            // instance is created the log starts empty.
            FileStream fs = new FileStream(Environment.CurrentDirectory + "/" + LogSetting.Filename, FileMode.Create, FileAccess.Write);
            _StreamWriter = new StreamWriter(fs, Encoding.Default);
        }

        private LocalLog() {

        }
        /// <summary>
        /// Double-checked creation; the file is opened inside the lock and the instance is
        /// published only after that, so no caller gets one without its writer.
        /// </summary>
        public static LocalLog Instance{
            get{
                if (_instance == null){
                    lock (_lockHelper){
                        if (_instance == null){
                            LocalLog instance = new LocalLog();
                            instance.Init();
                            _instance = instance;
                        }
                    }            
                }
                return _instance;
            }        
        }
        
    }
}
