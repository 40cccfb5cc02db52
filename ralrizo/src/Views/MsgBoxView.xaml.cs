/*
 * Window that closes itself when any object is sent with the CLOSE_MESSAGE_BOX messenger token.
 * The close runs through the window's dispatcher, so senders on other threads are handled, and all
 * of this window's registrations are dropped on Unloaded.
 */
namespace ralrizo.Views
{
    using System;
    using System.Windows;
    using GalaSoft.MvvmLight.Messaging;
    using GalvaTor;

    /// <summary>
    /// MsgBoxView.xaml 的交互逻辑
    /// </summary>
    public partial class MsgBoxView : Window
    {
        public MsgBoxView()
        {
            InitializeComponent();

            Messenger.Default.Register<object>(this, MessengerToken.CLOSE_MESSAGE_BOX, MsgBoxViewClose);

            this.Unloaded += this.OnUnloaded;
        }

        public void MsgBoxViewClose(object value)
        {
            this.Dispatcher.Invoke((Action)(() => { this.Close(); }));
        }
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Unregister(this);
        }

    }
}
