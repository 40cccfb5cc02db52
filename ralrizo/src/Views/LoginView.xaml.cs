/*
 * Code-behind of the login window that keeps the two PasswordBoxes and LoginModel.User in step,
 * shows the phone or email panel for the current login type, and sends CLICK_ENTER_LOGIN on Enter.
 * Its messenger registration for CHANGE_LOGIN_TYPE is dropped when the window closes, so a closed
 * view stops reacting.
 */
namespace ralrizo.Views
{
    using System;
    using System.Windows;
    using System.Windows.Input;
    using GalaSoft.MvvmLight.Messaging;
    using GalvaTor;
    using GalvaTor.Login;

    /// <summary>
    /// LoginView.xaml 的交互逻辑
    /// </summary>
    public partial class LoginView : Window
    {
        public LoginView()
        {
            InitializeComponent();

            this.Loaded += this.OnLoaded;
            this.Closed += (sender, e) => Messenger.Default.Unregister(this);
            Messenger.Default.Register<LoginType>(this, MessengerToken.CHANGE_LOGIN_TYPE, ShowLoginType);
        }

        private LoginModel Model
        {
            get { return this.DataContext as LoginModel; }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // PasswordBox 不能绑定，从模型填入
            this.phonePassword.Password = Model.User.PasswordOfPhone ?? string.Empty;
            this.emailPassword.Password = Model.User.PasswordOfEmail ?? string.Empty;
            // The model's current type is applied at load; later changes arrive through
            // CHANGE_LOGIN_TYPE.
            ShowLoginType(Model.User.Type);
        }

        /// <summary>
        /// 切换手机/邮箱输入框
        /// </summary>
        private void ShowLoginType(LoginType type)
        {
            // Invoke lets the message come from any thread; called on the UI thread it runs the
            // delegate directly.
            this.Dispatcher.Invoke((Action)(() =>
            {
                // A LoginType other than Phone or Email hides both panels.
                this.phonePanel.Visibility = type == LoginType.Phone ? Visibility.Visible : Visibility.Collapsed;
                this.emailPanel.Visibility = type == LoginType.Email ? Visibility.Visible : Visibility.Collapsed;
            }));
        }

        private void OnPhonePasswordChanged(object sender, RoutedEventArgs e)
        {
            // Also fires when OnLoaded fills the box, which just writes the same value back to the
            // model.
            Model.User.PasswordOfPhone = this.phonePassword.Password;
        }

        private void OnEmailPasswordChanged(object sender, RoutedEventArgs e)
        {
            Model.User.PasswordOfEmail = this.emailPassword.Password;
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                Messenger.Default.Send<object>(null, MessengerToken.CLICK_ENTER_LOGIN);
            }
        }
    }
}
