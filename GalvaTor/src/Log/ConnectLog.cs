/*
 * Background loggers for connection and DNS records, each a lazily created singleton over LogBase
 * whose worker thread calls DoWork once per queued item. ConnectLog takes IPConnectModel records
 * and, when enabled, sends each as a JSON line over a TCP connection that it keeps open between
 * records. It then appends a timestamped line, passed through StringHelper.Encrypt, to a local
 * file opened in Init. DnsLog only writes its local file. Both files are opened with
 * FileMode.Create, so an existing file of the same name is emptied when Instance is first read.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using GalvaTor.Logs;
using System.Collections.Concurrent;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;

namespace GalvaTor.Log
{
    /// <summary>
    /// 连接日志
    /// </summary>
    class ConnectLog : LogBase
    {

        /// <summary>
        /// Created lazily on first access to Instance; Init runs inside the lock and the instance is
        /// published after it, so no caller sees an instance before Init has run.
        /// </summary>
        private static ConnectLog _instance = null;
        /// <summary>
        /// Guards only the creation in Instance; the double check on _instance keeps the lock off
        /// the path once the singleton exists.
        /// </summary>
        private static readonly object _lockHelper = new object();

        /// <summary>
        /// Private, so Instance is the only way to get an object; the LogBase constructor has
        /// already started the worker thread before Init runs, but that thread waits until the
        /// first Push.
        /// </summary>
        private ConnectLog() { }


        /// <summary>
        /// 获取实例
        /// </summary>
        public static ConnectLog Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lockHelper)
                    {
                        if (_instance == null)
                        {
                            ConnectLog instance = new ConnectLog();
                            instance.Init();
                            _instance = instance;
                        }
                    }
                }
                return _instance;
            }
        }


        /// <summary>
        /// Tcp and TcpStream are set together on connect and cleared together on failure or when
        /// forwarding is off; only DoWork touches them, and it runs on the one LogBase worker
        /// thread, so there is no lock.
        /// </summary>
        private TcpClient Tcp = null;

        private NetworkStream TcpStream = null;

        /// <summary>
        /// A 1 MiB (1048576-byte) receive buffer reused for every reply; each record does at most
        /// one Read into it, so no more than that many bytes are taken per record.
        /// </summary>
        private byte[] TcpStreamReadBytes = new byte[1048576] ;


        /// <summary>
        /// Stays null when ConnectLog_OnOff was false at Init; DoWork writes to it only behind that
        /// same switch.
        /// </summary>
        public StreamWriter _StreamWriter
        {
            get;
            set;
        }

        /// <summary>
        /// Handles one queued record. When forwarding is enabled it sends the record to the server;
        /// otherwise it closes any open connection. Last, it appends the record to the local file.
        /// serverRecv carries any server reply into that file line.
        /// </summary>
        protected override void DoWork()
        {

            IPConnectModel connectInfo = Pop() as IPConnectModel;
            string text = connectInfo.ToString();
            string serverRecv = string.Empty;

            if (string.IsNullOrWhiteSpace(text))
                return;  

            // Forwarding needs both the switch and a non-blank IP; if either is missing, the else
            // branch closes any connection left from an earlier record.
            if (Logs.LogSetting.SaveConnectToServer
                && !string.IsNullOrWhiteSpace(Logs.LogSetting.IP))
            {
                // The JSON carries the record's own time, to the second, not the send time;
                // progress is not sent, although it leads the file text.
                JObject msg = new JObject {
                        { "time", connectInfo.time.ToString("yyyy-MM-dd HH:mm:ss") },
                        { "uid", connectInfo.uid },
                        { "dst_port", connectInfo.dst_port },
                        { "dst_ip", connectInfo.dst_ip },
                        { "domain", connectInfo.domain },
                        { "flow_id", connectInfo.flow_id },
                        { "rule_id", connectInfo.rule_id }
                    };

                string logJson = msg.ToString();

                if (string.IsNullOrWhiteSpace(logJson)) return;
                
                try
                {
                    // The connection is opened on the first record after (re)connecting, and the
                    // record is then sent on it.
                    if (Tcp == null)
                    {

                        try 
                        {
                            Tcp = new TcpClient(Logs.LogSetting.IP, Logs.LogSetting.Port);
                        }
                        catch 
                        {
                            LOG.ERROR(string.Format( "Tcp连接创建失败！Server:[{0}]未开启连接日志接收服务", Logs.LogSetting.IP));
                            // A refused connection turns server forwarding off for the rest of the
                            // run, so one failure stops all later attempts; the record still goes
                            // to the local file below.
                            Logs.LogSetting.SaveConnectToServer = false;
                            throw;
                        }

                        TcpStream = Tcp.GetStream();
                    }

                    {
                        // Each record is one line, the transformed JSON plus CRLF, UTF-8 encoded,
                        // so the receiver can split records on line breaks.
                        string LogWithKey = StringHelper.Encrypt(logJson) + "\r\n";
                        Byte[] writeBytesLength = Encoding.UTF8.GetBytes(LogWithKey);
                        TcpStream.Write(writeBytesLength, 0, writeBytesLength.Length);
                        // DataAvailable reports only bytes that have already arrived; a reply
                        // arriving after this check stays in the stream and can be read with a
                        // later record.
                        if (TcpStream.DataAvailable)
                        {
                            int readCount = TcpStream.Read(TcpStreamReadBytes, 0, TcpStreamReadBytes.Length);
                            serverRecv = Encoding.ASCII.GetString(TcpStreamReadBytes, 0, readCount);// ascii是英文编码
                        }

                    }
                }
                catch
                {
                    // Any send or read error drops the connection and this record; the next record
                    // reconnects.
                    try
                    {
                        if (TcpStream != null)
                        {
                            TcpStream.Close();
                        }
                    }
                    catch { }


                    try
                    {
                        if (Tcp != null)
                        {
                            // Shutdown comes before Close so both directions end. Each cleanup
                            // step has its own catch, so one failing step does not keep the fields
                            // from being cleared.
                            Tcp.Client.Shutdown(SocketShutdown.Both);
                            Tcp.Close();
                        }
                    }
                    catch { }

                    Tcp = null;
                    TcpStream = null;
                }
            }
            else
            {
                // Close and clear any connection from earlier records, so switching
                // SaveConnectToServer back on later starts with a fresh connect.
                try
                {
                    try
                    {
                        if (TcpStream != null)
                        {
                            TcpStream.Close();
                        }
                    }
                    catch { }


                    try
                    {
                        if (Tcp != null)
                        {
                            Tcp.Client.Shutdown(SocketShutdown.Both);
                            Tcp.Close();
                        }
                    }
                    catch { }

                    Tcp = null;
                    TcpStream = null;
                }
                catch { }
            }

            // The file line needs both LogSetting.SaveConnectToLocalFile and ConnectLog_OnOff;
            // ConnectLog_OnOff is the same switch Init checked before opening the file.
            if (Logs.LogSetting.SaveConnectToLocalFile
                && Default.Model.ConnectLog_OnOff
            )
            {

                if (!string.IsNullOrWhiteSpace(serverRecv))
                {
                    // With a server reply of OK, the text gains a tab and Result:OK; an empty or
                    // blank reply adds nothing.
                    text = text + "\tResult:" + serverRecv;
                }

                StringBuilder sb = new StringBuilder();
                // The timestamp is the write time, not the record's time. Timestamp, space, text
                // and a trailing space go through StringHelper.Encrypt as one string.
                sb.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss "));
                sb.Append(text + ' ');

                string LogToSave = StringHelper.Encrypt(sb.ToString());
                sb.Clear();
                sb.Append(LogToSave);

                _StreamWriter.WriteLine(sb);
                // Flushed after every line, so the file holds each record as soon as it is
                // written.
                _StreamWriter.Flush();
                sb.Clear();
            }
        }


        /// <summary>
        /// Opens the file only when ConnectLog_OnOff is set at first access; FileMode.Create
        /// empties an existing file of that name in the current directory.
        /// </summary>
        private void Init()
        {
            if (!Default.Model.ConnectLog_OnOff) return;

            FileStream fs = new FileStream(Environment.CurrentDirectory + '/' + Logs.LogSetting.ConnectLogFilename, FileMode.Create, FileAccess.Write);
            _StreamWriter = new StreamWriter(fs, Encoding.Default);
        }
    }




    /// <summary>
    /// DNS日志
    /// </summary>
     class DnsLog : LogBase
    {
        /// <summary>
        /// Same lazy singleton as ConnectLog: Init runs inside the lock, before the instance is
        /// published.
        /// </summary>
        private static DnsLog _instance = null;
        private static readonly object _lockHelper = new object();

        private DnsLog() { }


        /// <summary>
        /// 获取实例
        /// </summary>
        public static DnsLog Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lockHelper)
                    {
                        if (_instance == null)
                        {
                            DnsLog instance = new DnsLog();
                            instance.Init();
                            _instance = instance;
                        }
                    }
                }
                return _instance;
            }
        }

        public StreamWriter _StreamWriter
        {
            get;
            set;
        }

        /// <summary>
        /// Writes the item's ToString text with the write time in front, as one transformed line.
        /// There is no server path, and DnsLog_OnOff is checked again on every record.
        /// </summary>
        protected override void DoWork()
        {
            string text = Pop().ToString();

            if (string.IsNullOrWhiteSpace(text) || !Default.Model.DnsLog_OnOff)
                return;

            StringBuilder sb = new StringBuilder();
            sb.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss "));
            sb.Append(text + ' ');
            string LogToSave = StringHelper.Encrypt(sb.ToString());
            sb.Clear();
            sb.Append(LogToSave);



            _StreamWriter.WriteLine(sb);
            _StreamWriter.Flush();
            sb.Clear();
        }

        /// <summary>
        /// Creates or empties the DNS log file in the current directory, only when DnsLog_OnOff is
        /// set at first access.
        /// </summary>
        private  void Init()
        {
            if (!Default.Model.DnsLog_OnOff) return;

            FileStream fs = new FileStream(Environment.CurrentDirectory + '/' + Logs.LogSetting.DnsLogFilename, FileMode.Create, FileAccess.Write);
            _StreamWriter = new StreamWriter(fs, Encoding.Default);
        }
    }

}
