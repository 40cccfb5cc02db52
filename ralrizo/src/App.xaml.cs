/*
 * Drives the client's start-up and window switching. OnStartup enforces a single instance and can
 * redirect the web domains to a server named on the command line. It then loads parameters and
 * language, starts the background manager, and may run an update and restart before the first
 * login window appears. From then on windows open and close only in answer to messenger tokens
 * registered in RegisterMessages, each handled on the UI thread. loginView is cleared when its
 * window closes and mainView when MAIN_SHOW_LOGIN discards it, so the next request builds a fresh
 * window.
 */
using System;
using System.Diagnostics;
using System.Windows;
using CommonLibs.Extensions;
using CommonLibs.Utils;
using GalaSoft.MvvmLight.Messaging;
using GalvaTor;
using GalvaTor.Background;
using GalvaTor.Login;
using GalvaTor.ProxyDetail;
using GalvaTor.Utils;
using GalvaTor.Web;
using ralrizo.Views;

namespace ralrizo
{
    /// <summary>
    /// App.xaml 的交互逻辑：程序入口，创建窗口并处理视图模型发出的消息
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Win32 ShowWindow command that restores a minimized or maximized window to its previous
        /// size and position.
        /// </summary>
        private const int SW_RESTORE = 9;

        private AppMutex appMutex;
        private LoginView loginView;
        private MainView mainView;

        public App()
        {
            // 开机启动时工作目录不是程序目录；先切到程序所在目录，Data\、日志和更新文件都相对于它
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // 只允许运行一个实例，已运行时把它的窗口调到前台
            appMutex = new AppMutex(Default.UserConf.MainProccessName);
            if (!appMutex.Load())
            {
                // The running copy is found by its exact window title, so if no window has that
                // title nothing is brought forward and this copy still exits.
                IntPtr hWnd = Win32Util.FindWindow(null, Default.UserConf.AppAutoText.App_Title);
                if (hWnd != IntPtr.Zero)
                {
                    Win32Util.ShowWindowAsync(hWnd, SW_RESTORE);
                    Win32Util.SetForegroundWindow(hWnd);
                }
                // The return is needed because Shutdown does not stop this method; without it the
                // rest of start-up would still run in the second instance.
                Shutdown();
                return;
            }

            // 启动参数可把Web接口指向另一台服务器，如本机的 stubs/ApiServer：ralrizo.exe http://127.0.0.2
            if (e.Args.Length > 0)
            {
                // Only the first argument is read, and it replaces every domain and the static
                // domain at once.
                WebSetting.Domains = new string[] { e.Args[0] };
                WebSetting.StaticDomain = e.Args[0];
            }

            DalveLia.DalveLia.Clear(); // 清理上次更新的残余文件
            // Must come before LoadUsedLanguage, which reads the language entry from
            // ParamDictionary.
            ParamDictionary.LoadParamsFromLocal(Default.UserConf.InitParams);
            LanguageHelper.LoadUsedLanguage();

            BackgroundManager.Instance.Startup(null);

            if (ParamDictionary.GetString(EParams.outdated) == "1")
            {
                UpdateView updateView = new UpdateView();
                updateView.ShowDialog();
                if (updateView.updateResult)
                {
                    // 更新成功，重新启动程序
                    appMutex.Unload();
                    // The mutex is released before starting the new process so it passes the
                    // single-instance check, and the same arguments are handed on so a redirected
                    // server stays in effect.
                    Process.Start(Process.GetCurrentProcess().MainModule.FileName, string.Join(" ", e.Args));
                    Shutdown();
                    return;
                }
            }

            RegisterMessages();
            ShowLoginView();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            NotifyIconView.Instance.Close();
            if (appMutex != null)
            {
                appMutex.Unload();
            }
            base.OnExit(e);
        }

        /// <summary>
        /// 消息多由工作线程发出，处理都放到UI线程
        /// </summary>
        private void RegisterMessages()
        {
            // Invoke blocks the sending thread until the modal box is closed; the UNBLOCK variant
            // below uses BeginInvoke and Show, so its sender returns at once.
            Messenger.Default.Register<object>(this, MessengerToken.SHOW_MESSAGE_BOX, model => Dispatcher.Invoke(() =>
            {
                new MsgBoxView { DataContext = model }.ShowDialog();
            }));
            Messenger.Default.Register<object>(this, MessengerToken.SHOW_MESSAGE_BOX_UNBLOCK, model => Dispatcher.BeginInvoke((Action)(() =>
            {
                new MsgBoxView { DataContext = model }.Show();
            })));
            Messenger.Default.Register<object>(this, MessengerToken.LOGIN_SUCCESS, value => Dispatcher.Invoke(() =>
            {
                // The main window is shown before the login window closes, and an existing one is
                // reused rather than duplicated.
                if (mainView == null)
                {
                    mainView = new MainView();
                }
                mainView.Show();
                if (loginView != null)
                {
                    loginView.Close();
                }
            }));
            Messenger.Default.Register<object>(this, MessengerToken.LOGIN_VIEW_CLOSE, value => Dispatcher.Invoke(() => Shutdown()));
            Messenger.Default.Register<ThirdPartyType>(this, MessengerToken.THIRD_PARTY_LOGIN, type => Dispatcher.Invoke(() =>
            {
                new ThirdPartyLoginView { Owner = loginView }.Show(type);
            }));
            Messenger.Default.Register<object>(this, MessengerToken.SHOW_PROXY_DETAILS_VIEW, value => Dispatcher.Invoke(() =>
            {
                new ProxyDetailsView { DataContext = new ProxyDetailModel() }.Show();
            }));
            Messenger.Default.Register<object>(this, MessengerToken.ShowWindowInterface, value => Dispatcher.Invoke(() => ShowLoginView()));
            Messenger.Default.Register<object>(this, MessengerToken.ShowMainWindowOfRightBottom, value => Dispatcher.Invoke(() =>
            {
                if (mainView != null)
                {
                    mainView.Show();
                    mainView.WindowState = WindowState.Normal;
                    mainView.MoveToRightBottom();
                    mainView.Activate();
                }
            }));
            Messenger.Default.Register<object>(this, MessengerToken.MAIN_VIEW_CLOSE, value => Dispatcher.Invoke(() =>
            {
                if (mainView != null)
                {
                    // Set before Shutdown so that MainView.OnClosing lets the window go instead of
                    // cancelling and sending ExeExit again.
                    mainView.CanClose = true;
                }
                Shutdown();
            }));
            Messenger.Default.Register<object>(this, MessengerToken.MAIN_SHOW_LOGIN, value => Dispatcher.Invoke(() =>
            {
                // 主界面关闭后再次登录时重新创建，使其加载命令重新执行
                if (mainView != null)
                {
                    // CanClose has to be true first, or OnClosing would cancel this Close and send
                    // an exit request instead.
                    mainView.CanClose = true;
                    mainView.Close();
                    mainView = null;
                }
                ShowLoginView();
            }));
        }

        private void ShowLoginView()
        {
            if (loginView == null)
            {
                loginView = new LoginView();
                // A closed Window cannot be shown again, so the field is cleared here and
                // ShowLoginView makes a new one next time.
                loginView.Closed += (sender, e) => loginView = null;
            }
            loginView.Show();
            loginView.Activate();
        }
    }
}
