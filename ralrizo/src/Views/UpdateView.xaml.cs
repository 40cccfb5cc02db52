/*
 * Update window that creates the updater on a worker thread, listens for its three download
 * messages and shows progress in two bars and a label. Each handler switches to the UI thread with
 * Dispatcher.Invoke, which blocks the sending thread until the UI work is done. updateResult ends
 * true only when the finish message arrives and Replace returns true; an error message or a failed
 * creation sets it false, and both paths close the window. Unloaded removes every registration of
 * this window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using DalveLia;

namespace ralrizo.Views
{
    /// <summary>
    /// UpdateView.xaml 的交互逻辑
    /// </summary>
    public partial class UpdateView : Window
    {
        /// <summary>
        /// Created on a worker thread in Window_Loaded. The updater starts sending messages before
        /// its constructor returns, so the handlers wait for the creation to finish.
        /// </summary>
        Task<DalveLia.DalveLia> creating;
        /// <summary>
        /// Result blocks until creation finishes; if the constructor threw, it throws an
        /// AggregateException instead.
        /// </summary>
        DalveLia.DalveLia dalveLia { get { return creating.Result; } }
        public bool updateResult { set; get; }
        public UpdateView()
        {
            InitializeComponent();
            // Registered in the constructor, before Window_Loaded starts the updater, so no early
            // message is missed.
            Messenger.Default.Register<object>(this, DalveLia.DalveLia.DownloadChange, DownloadFileChanged);
            Messenger.Default.Register<object>(this, DalveLia.DalveLia.DownloadError, DownloadError);
            Messenger.Default.Register<object>(this, DalveLia.DalveLia.DownloadFinish, DownloadFinish);

            Unloaded += (s, e) =>
            {
                Messenger.Default.Unregister(this);
            };
        }

        private void MainWindowMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is no longer down; that exception is
                // ignored.
                this.DragMove();
            }
            catch { }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Topmost = true;
            creating = Task.Factory.StartNew(() =>
            {
                return new DalveLia.DalveLia(GalvaTor.Web.WebSetting.Usedomain+"/api/clientUpdate/clientUpdate", null, null);
            });
            // Runs only if the updater's constructor throws, and goes through the same path as a
            // download error: updateResult false and close.
            creating.ContinueWith(task => DownloadError(null), TaskContinuationOptions.OnlyOnFaulted); // 获取更新列表失败

            // Both bars start empty and the label blank until the first progress message.
            procressNow.Width = 0;
            progressAll.Width = 0;
            LabShow.Content = "";
        }

        private void DownloadFileChanged(object value)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                // DownloadProgress is scaled against a 0 to 100 range: with MaxWidth 300 and
                // progress 40, the width is 300 / 100 * 40 = 120.
                procressNow.Width = procressNow.MaxWidth / 100 * dalveLia.DownloadProgress;
                // The overall bar grows per finished file: with MaxWidth 300, 4 files needed and 1
                // done, the width is 300 / 4 * 1 = 75.
                progressAll.Width = progressAll.MaxWidth / dalveLia.NeedDownloadCount * dalveLia.AlreadyDownloadCount;
                LabShow.Content = string.Format("正在下载：{0} / {1} {2}", dalveLia.AlreadyDownloadCount, dalveLia.NeedDownloadCount, dalveLia.NowDownloadFileName);
            }));
        }

        private void DownloadError(object value)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                GalvaTor.LOG.ERROR("更新出错");
                // Set before Close so the caller reads false once the window has closed.
                updateResult = false;
                this.Close();
            }));
        }

        private void DownloadFinish(object value)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                // Replace runs before Close, while the updater instance still exists; the update
                // counts only when every file was replaced.
                GalvaTor.LOG.ERROR("更新成功");
                updateResult = dalveLia.Replace();
                this.Close();
            }));
        }
    }
}
