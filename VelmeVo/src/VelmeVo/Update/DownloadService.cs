/*
 * Wraps WebClient for the updater. Two blocking downloads report success as a bool instead of
 * throwing, and an asynchronous one attaches the caller's delegates to the client's events and
 * returns the client. The blocking path writes to a ".temp" sibling first and replaces the target
 * only after the transfer has finished. The MD5 overload adds a single retry on top of it.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;

namespace VelmeVo.Update
{
    public class DownloadService
    {
        /// <summary>
        /// 通过Http下载文件
        /// </summary>
        /// <param name="Url">要下载的文件链接</param>
        /// <param name="filename">本地存储的文件名</param> 
        /// <returns>bool 下载成功返回true, 失败返回false</returns>
        public static bool HttpDownload(string Url, string filename)
        {
            // Any exception, whether from the transfer or from the file steps, becomes false.
            try
            {
                WebClient client = new WebClient();
                // Example: "FileMd5.inf" is fetched into "FileMd5.inf.temp", so a transfer that
                // fails leaves the existing target untouched.
                string file = filename + ".temp";
                try { File.Delete(file); }
                catch { }
                client.DownloadFile(Url, file);
                try { File.Delete(filename); }
                catch { }
                try
                {
                    // The temp file is copied and then deleted rather than moved. If the copy
                    // fails, the old target has already been deleted and false is returned.
                    File.Copy(file, filename);
                    File.Delete(file);
                }
                catch { return false; }
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// 通过Http下载文件，并验证下载后的MD5是否正确，不正确则重新下载，如果再次不正确则放弃下载
        /// </summary>
        /// <param name="Url">要下载的文件链接</param>
        /// <param name="SavePathWithName">本地存储的文件名</param>
        /// <param name="Md5">下载完成后的验证，如果传入null或空字符串则不验证</param>
        /// <returns>bool 下载成功返回true, 失败返回false</returns>
        public static bool HttpDownload(string Url, string SavePathWithName, string Md5)
        {
            // A null or empty Md5 skips verification, so true then only means that the transfer
            // finished. A mismatch triggers exactly one more download, and a second mismatch
            // returns false.
            if (false == HttpDownload(Url, SavePathWithName))
            {
                return false;
            }
            //验证文件完整性
            if (!string.IsNullOrEmpty(Md5) && false == UpdateFileService.FileCompare(Md5, SavePathWithName))
            {
                UpdateLog.Add(string.Format("文件 {0} MD5不正确，重新下载!", Url));
                //md5不正确，重新下载文件
                if (false == HttpDownload(Url, SavePathWithName))
                {
                    return false;
                }
                if (false == UpdateFileService.FileCompare(Md5, SavePathWithName))
                {
                    UpdateLog.Add(string.Format("文件 {0} 再次下载, MD5 仍然不正确", Url));
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// 异步Http下载文件
        /// </summary>
        /// <param name="url">要下载的文件链接</param>
        /// <param name="filename">本地存储的文件名</param> 
        /// <param name="downloadProgressChanged">委托：监视下载进度</param>
        /// <param name="downloadFileFinish">下载文件完成后</param>
        /// <param name="userToken">传递给异步下载的用户对象</param>
        /// <returns>WebClient实例</returns>
        public static WebClient AsyncHttpDownload(string url, string filename, DownloadProgressChanged downloadProgressChanged, DownloadFileFinish downloadFileFinish, object userToken)
        {
            // A new client is made for each call, and its events are attached before
            // DownloadFileAsync so that no notification is missed. The method returns once the
            // transfer has been started; completion, including errors and cancellation, arrives
            // only through downloadFileFinish.
            WebClient wc = new WebClient();
            if (downloadProgressChanged != null)
            {
                wc.DownloadProgressChanged += new DownloadProgressChangedEventHandler(downloadProgressChanged);
            }
            if (downloadFileFinish != null)
            {
                wc.DownloadFileCompleted += new AsyncCompletedEventHandler(downloadFileFinish);
            }
            wc.DownloadFileAsync(new Uri(url), filename, userToken);
            return wc;
        }

        /// <summary>
        /// 定义委托监视下载进度
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e);
        /// <summary>
        /// 定义下载文件完成后
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void DownloadFileFinish(object sender, AsyncCompletedEventArgs e);
    }
}
