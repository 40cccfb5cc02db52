/*
 * Runs a client self-update. The constructor stores the server base URL and the black and white
 * lists in UpdateDefault's static fields, asks UpdateFileService for every listed file whose local
 * MD5 differs, and then runs Start on a background task. Files download one at a time through
 * WebClient callbacks. Each completion checks the MD5, then retries the same file or moves on, and
 * starts the next transfer from inside the completion handler. Progress, finish and error are
 * announced as MVVM Light Messenger messages keyed by the string tokens below. Replace moves the
 * temp files over the originals, keeping backups, and DeleteFolder removes the temp and backup
 * folders.
 */
using VelmeVo.Update;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace DalveLia
{
    public class DalveLia
    {
        /// <summary>
        /// Messenger tokens: listeners register on these strings, and every Send in this class
        /// passes a null message object, so the token alone carries the meaning.
        /// </summary>
        public const string DownloadError = "DownloadError";
        public const string DownloadFinish = "DownloadFinish";
        public const string DownloadChange = "DownloadChange";
        public const string DownloadQuit = "DownloadQuit";

        /// <summary>
        /// Files still to be fetched, in download order. AlreadyDownloadCount indexes into this
        /// list, and Replace walks it again afterwards.
        /// </summary>
        private List<UpdateFileModel> UpdateFileList = new List<UpdateFileModel>();
        /// <summary>
        /// Retries allowed after an MD5 mismatch for one file. With 2, fail counts 0 and 1 lead to
        /// a retry and count 2 stops, so a file is downloaded at most three times. The field is
        /// static, so all instances share it.
        /// </summary>
        public static int DownloadFaileMaxTimes = 2;

        /// <summary>
        /// 停止下载
        /// </summary>
        public bool StopDownload
        {
            // Both WebClient callbacks check this first; once it is true they return without
            // changing counters or sending messages.
            get;
            set;
        }

        private WebClient downloadClient
        {
            // Client of the file currently in transfer, replaced for every new file and kept so
            // Quit can cancel it.
            get;
            set;
        }

        /// <summary>
        /// 需要更新的文件个数
        /// </summary>
        public int NeedDownloadCount
        {
            get;
            private set;
        }

        /// <summary>
        /// 现在正在下载的文件
        /// </summary>
        public string NowDownloadFileName
        {
            get;
            private set;
        }
        /// <summary>
        /// 已经下载的个数
        /// </summary>
        public int AlreadyDownloadCount
        {
            // Start sets this to -1 before the first file. After that it is the index of the file
            // in transfer, and it equals the list count once all files have verified.
            get;
            private set;
        }
        /// <summary>
        /// 下载进度
        /// </summary>
        public int DownloadProgress
        {
            // Percentage of the current file only; it is reset to 0 each time a new file starts.
            get;
            private set;
        }

        /// <summary>
        /// 当前文件的下载进度， 监控者文件下载时通过异步Http下载文件来调用的 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            if (StopDownload)
            {
                //此时下载被终止了
                return;
            }
            // Raised repeatedly during a transfer. Each call publishes DownloadChange so listeners
            // reread DownloadProgress.
            DownloadProgress = e.ProgressPercentage;
            Messenger.Default.Send<object>(null, DownloadChange);
        }

        /// <summary>
        /// 当前文件下载完成
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DownloadFileFinish(object sender, AsyncCompletedEventArgs e)
        {
            if (StopDownload)
            {
                //此时下载被终止了
                return;
            }

            //验证已经下载的这个文件是否正确

            if (AlreadyDownloadCount >= 0
                && AlreadyDownloadCount < UpdateFileList.Count)
            {
                // The range check skips verification on the first call from Start, where the index
                // is still -1. A missing temp file also makes FileCompare return false, so it is
                // handled as a mismatch.
                if ( false == UpdateFileService.FileCompare(
                    UpdateFileList[AlreadyDownloadCount].Md5, 
                    UpdateFileList[AlreadyDownloadCount].TempFileFullName))
                {
                    //下载失败
                    if (UpdateFileList[AlreadyDownloadCount].DownloadFailTimes < DownloadFaileMaxTimes)
                    {
                        //没到最大下载次数，再次下载
                        UpdateFileList[AlreadyDownloadCount].DownloadFailTimes += 1;
                        // The decrement below cancels the increment further down so the same index
                        // is fetched again. Example: index 3 fails with DownloadFailTimes 0, the
                        // count becomes 1, and the index goes 3→2→3, so file 3 restarts.
                        UpdateLog.Add(string.Format("文件 {0} MD5不正确，重新下载!", UpdateFileList[AlreadyDownloadCount].Url));
                        //下面的AlreadyDownloadCount += 1; 还能起作用
                        AlreadyDownloadCount = AlreadyDownloadCount - 1;
                    }
                    else
                    {
                        //失败次数过多 终止下载
                        UpdateLog.Add(string.Format("文件 {0} MD5依然不正确，终止下载!", UpdateFileList[AlreadyDownloadCount].Url));
                        // No further download is started after this message, so the chain of
                        // transfers ends here.
                        Messenger.Default.Send<object>(null, DownloadError);
                        return;
                    }

                }
                else
                {
                    //下载成功
                    UpdateLog.Add(string.Format("文件{0}下载成功", UpdateFileList[AlreadyDownloadCount].Url));
                }
            }

            // Moves to the next file, or to index 0 on the first call from Start.
            AlreadyDownloadCount += 1;

            // Reached when every file has verified. It is also reached on the first call when the
            // list is empty, so an update with no files finishes at once.
            if (AlreadyDownloadCount == UpdateFileList.Count)
            {
                //文件下载成功
                Messenger.Default.Send<object>(null, DownloadFinish);
                return;
            }

            // The next transfer is started from inside this completion handler, which keeps the
            // files strictly sequential. If starting throws (for example new Uri on a malformed
            // URL), the error is logged and DownloadError is sent.
            try
            {
                //开始下载下一个文件
                downloadClient = DownloadService.AsyncHttpDownload(
                    UpdateFileList[AlreadyDownloadCount].Url,
                    UpdateFileList[AlreadyDownloadCount].TempFileFullName,
                    new DownloadService.DownloadProgressChanged(DownloadProgressChanged),
                    new DownloadService.DownloadFileFinish(DownloadFileFinish),
                    null);
            }
            catch (Exception ex)
            {
                UpdateLog.Add(ex.ToString());
                Messenger.Default.Send<object>(null, DownloadError);
                return;
            }
            // Progress and the current name are set after the transfer has already begun;
            // DownloadChange then tells listeners that a new file started.
            DownloadProgress = 0;
            NowDownloadFileName = UpdateFileList[AlreadyDownloadCount].Name;
            Messenger.Default.Send<object>(null, DownloadChange);

        }

        /// <summary>
        /// 开始下载
        /// </summary>
        public void Start()
        {
            // TEMP_FILE_DIR is relative, so the folder is created under the process's current
            // directory, where every TempFileFullName points.
            if (!Directory.Exists(UpdateDefault.TEMP_FILE_DIR))
            {
                Directory.CreateDirectory(UpdateDefault.TEMP_FILE_DIR);
            }
            //现在可以开始下载了
            AlreadyDownloadCount = -1;
            //通知前端下载：进入 “未下载” 状态， 因为第一个参数表示已经下载了多少个文件， 之前的以下载进度为0的代价过度了
            DownloadFileFinish(null, null);
        }

        /// <summary>
        /// 客户端程序初始化时， 检测如果本地有补丁残余文件， 删除这些多余文件
        /// </summary>
        public static void Clear()
        {
            // Static, so it can run before any instance exists; it empties the temp and backup
            // folders left by an earlier run.
            UpdateFileService.DelOldFiles();
        }

        /// <summary>
        /// 本次更新失败后，删除临时文件夹
        /// </summary>
        public void DeleteFolder()
        {
            //删除文件夹下载的临时文件
            try
            {
                // Each folder is emptied file by file through DelAllFile. Any exception is
                // swallowed, so the caller never sees a cleanup error.
                if (Directory.Exists(UpdateDefault.TEMP_FILE_DIR))
                {
                    UpdateFileService.DelAllFile(UpdateDefault.TEMP_FILE_DIR);
                    Directory.Delete(UpdateDefault.TEMP_FILE_DIR);
                }
                if (Directory.Exists(UpdateDefault.BAK_FILE_DIR))
                {
                    UpdateFileService.DelAllFile(UpdateDefault.BAK_FILE_DIR);
                    Directory.Delete(UpdateDefault.BAK_FILE_DIR);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 更新文件
        /// </summary>
        /// <returns>所有文件都已替换时为true</returns>
        public bool Replace()
        {
            // Starts true and turns false for any file whose final move fails. The loop keeps
            // going, so later files are still replaced.
            bool result = true;
            if (!Directory.Exists(UpdateDefault.BAK_FILE_DIR))
            {
                Directory.CreateDirectory(UpdateDefault.BAK_FILE_DIR);
            }
            for (int i = 0; i < UpdateFileList.Count; i ++ )
            {
                // Path is relative with '/' separators; only the part before the last '/' is
                // created, and a file at the root needs no directory.
                UpdateFileService.CreateFileDir(UpdateFileList[i].Path);
                try
                {
                    //先删除Bak文件
                    File.Delete(UpdateFileList[i].BakFileFullName);
                }
                catch
                {
                }
                // For a file that does not exist locally yet, this move throws and the error is
                // ignored.
                try
                {
                    //备份原文件
                    File.Move(UpdateFileList[i].Path, UpdateFileList[i].BakFileFullName);
                }
                catch
                { }
                try
                {
                    //删除原文件
                    File.Delete(UpdateFileList[i].Path);
                }
                catch
                { }

                // Only this move decides the result; the backup and delete steps above can fail
                // silently.
                try
                {
                    //更新文件
                    File.Move(UpdateFileList[i].TempFileFullName, UpdateFileList[i].Path);
                }
                catch (Exception ex)
                {
                    //更新失败，还原备份的原文件
                    result = false;
                    UpdateLog.Add(string.Format("文件 {0} 替换失败：{1}", UpdateFileList[i].Path, ex.Message));
                    try
                    {
                        // Puts the backed-up original back under its name after a failed
                        // replacement; an error here is also ignored.
                        File.Move(UpdateFileList[i].BakFileFullName, UpdateFileList[i].Path);
                    }
                    catch
                    { }
                }
            }
            UpdateLog.Add(result ? "软件更新成功,重新启动！" : "软件更新失败！");
            return result;
        }

        /// <summary>
        /// 退出
        /// </summary>
        private void Quit()
        {
            // Cancels the running transfer, then raises StopDownload so any callback still raised
            // by the cancelled client returns early.
            try
            {
                if (downloadClient != null)
                {
                    downloadClient.CancelAsync();
                }
                StopDownload = true;
            }
            catch
            { }
            finally
            {
                // In finally, so the Messenger registrations of this instance are removed even if
                // cancelling throws.
                Messenger.Default.Unregister(this);
            }
        }
        
        /// <summary>
        /// Writes static UpdateDefault fields, so every instance shares them. A null list keeps the
        /// current value (by default no blacklist and a whitelist of "*"). GetUpdateFileList
        /// downloads the MD5 table synchronously and throws if it cannot, so this constructor can
        /// throw.
        /// </summary>
        public DalveLia(string DownloadUrl, string[] BlackFiles, string[] WhiteFiles)
        {
            this.StopDownload = false;
            this.DownloadProgress = 0;
            //默认变量
            UpdateDefault.URLBASE_BOX = DownloadUrl;

            if (null != BlackFiles)
            {
                UpdateDefault.BOX_BLACK_FILES = BlackFiles;
            }

            if (null != WhiteFiles)
            {
                UpdateDefault.BOX_WHITE_FILES = WhiteFiles;
            }
            this.UpdateFileList.AddRange(UpdateFileService.GetUpdateFileList(
                UpdateDefault.URL_BOX_MD5_INF,
                UpdateDefault.URL_BOX_CLIENT_PATH,
                UpdateDefault.BOX_BLACK_FILES,
                UpdateDefault.BOX_WHITE_FILES
                ));
            //防止空引用
            this.NeedDownloadCount = this.UpdateFileList.Count;
            // Gives listeners valid values (count 0 and the first file's name) before Start resets
            // the count to -1.
            this.AlreadyDownloadCount = 0;
            if (this.NeedDownloadCount > 0)
            {
                this.NowDownloadFileName = this.UpdateFileList[0].Name;
            }

            // Start then runs on a thread-pool task, so the constructor returns before any
            // download begins, and messages may arrive off the calling thread.
            UpdateLog.Add(string.Format("一共获取到【{0}】个需要更新的文件", this.UpdateFileList.Count));

            //开启一个线程开始下载
            Task.Factory.StartNew(new Action(()=>{this.Start();}));
        }
    }
}
