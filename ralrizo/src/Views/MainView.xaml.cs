/*
 * Code-behind of the main window that turns a close into an ExeExit message unless CanClose is
 * set, and passes the title button click to the model's RechargeCommand.
 */
namespace ralrizo.Views
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using GalaSoft.MvvmLight.Messaging;
    using GalvaTor;

    /// <summary>
    /// MainView.xaml 的交互逻辑
    /// </summary>
    public partial class MainView : Window
    {
        public MainView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 为true时窗口直接关闭；否则关闭按钮只发出退出请求，由MainModel确认
        /// </summary>
        public bool CanClose { get; set; }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            if (CanClose)
            {
                return;
            }
            // The close is cancelled before the message goes out, so the window stays open
            // whatever the handler of ExeExit decides.
            e.Cancel = true;
            Messenger.Default.Send<object>(null, MessengerToken.ExeExit);
        }

        private void OnTitleButtonClick(object sender, EventArgs e)
        {
            (this.DataContext as MainModel).RechargeCommand.Execute(null);
        }
    }
}
