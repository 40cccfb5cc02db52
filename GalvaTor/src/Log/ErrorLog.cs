/*
 * Sends queued ErrorLogModel entries to the server through WebApi.ReportErrorLog, one per worker
 * pass, as a form string that also carries the user id and client version from ParamDictionary. An
 * entry is dequeued only while islogin is "1"; before that it stays queued, and LogBase's size
 * limit drops the oldest when the queue is full.
 */
namespace GalvaTor.Log
{
    /// <summary>
    /// 日志记录
    /// </summary>
    public class ErrorLog : Logs.LogBase
    {

        private static ErrorLog _instance = null;
        private static readonly object _lockHelper = new object();

        private ErrorLog() { }

        /// <summary>
        /// 获取实例
        /// </summary>
        public static ErrorLog Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lockHelper)
                    {
                        if (_instance == null)
                            _instance = new ErrorLog();
                    }
                }
                return _instance;
            }
        }
        protected override void DoWork()
        {
            // Any failure, including a failed report, is swallowed, and the entry already dequeued
            // is lost.
            try
            {
                if (ParamDictionary.GetString(EParams.islogin) == "1")
                {
                    ErrorLogModel log = Pop() as ErrorLogModel;

                    string Parm = "";
                    Parm += "uid=" + ParamDictionary.GetString(EParams.uid);
                    Parm += "&client_version=" + ParamDictionary.GetString(EParams.client_version);
                    // Time and Text are URL-encoded so characters such as spaces or '&' cannot
                    // split the form fields; Code and the ParamDictionary values are appended
                    // unencoded.
                    Parm += "&occur_datetime=" + System.Web.HttpUtility.UrlEncode(log.Time);
                    Parm += "&error_id=" + log.Code;
                    Parm += "&details=" + System.Web.HttpUtility.UrlEncode(log.Text);

                    WebApi.ReportErrorLog(Parm);
                }
            }
            catch
            {
            }
        }
    }
}
