/*
 * Keeps the plain-text update log in the current directory, under the name in
 * UpdateDefault.LOG_NAME. One static lock serializes all access, because entries come from the
 * constructor's thread, the download task and the WebClient callbacks.
 */
using System;
using System.IO;

namespace VelmeVo.Update
{
    public class UpdateLog
    {
        private static readonly object m_LockHelper = new object();
          
        /// <summary>
        /// 更新日志初始化
        /// </summary>
        public static void Init()
        {
            lock (UpdateLog.m_LockHelper)
            {
                if (File.Exists(UpdateDefault.LOG_NAME))
                {
                    try
                    {
                        File.Delete(UpdateDefault.LOG_NAME);
                    }
                    catch { }
                }
            }
        }
        
        /// <summary>
        /// 更新日志：添加一条更新记录
        /// </summary>
        /// <param name="strContent">更新内容</param>
        public static void Add(string strContent)
        {
            try
            {
                lock (UpdateLog.m_LockHelper)
                {
                    // Each entry is the local time in the current culture's format, a tab, the
                    // text and CRLF. Any I/O error drops the entry silently.
                    strContent = DateTime.Now.ToString() + "\t" + strContent + "\r\n";
                    File.AppendAllText(UpdateDefault.LOG_NAME, strContent);
                }
            }
            catch
            {
            }
        }
    }
}
