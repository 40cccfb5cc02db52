/*
 * Backs the main window: commands bound by the view open links, start or stop speed-up, log out or
 * exit, while Messenger registrations let other parts trigger exit, forced logout, parameter
 * refresh and a heartbeat-timeout stop. During a start, SpeedState moves from SD_NONE to SD_OPEN
 * to SD_RUNNING, and it goes back to SD_NONE on stop or failure. EParams.speed_state in
 * ParamDictionary mirrors it as "0" or "1". Work that may run off the UI thread reaches the view
 * only through DispatcherHelper.CheckBeginInvokeOnUI and the SpeedStart, SpeedCompleted and
 * SpeedReset messages. Exit and logout both go through ExitNoPop, which tears down speed-up, the
 * engine, the server session and the heartbeat.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using GalvaTor.Log;
using GalvaTor.Main;
using GalvaTor.News;
using GalvaTor.Resource;
using GalvaTor.SpeedEngine;
using GalvaTor.Utils;
using GalvaTor.Web;
using Newtonsoft.Json.Linq;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace GalvaTor
{
    public class MainModel : ViewModelBase
    {
        /// <summary>
        /// 加速初始状态
        /// </summary>
        public SpeedType SpeedState { get; set; }

        /// <summary>
        /// 主界面属性单例
        /// </summary>
        public MainAttribute Attributes { get; set; }

        /// <summary>
        /// 动态消息单例
        /// </summary>
        public NewsModel News { get; set; }

        /// <summary>
        /// 主窗口的加载命令
        /// </summary>
        public ICommand WindowLoadedCommand { get; set; }
        private void WindowLoadedCommandExcute()
        {
            ParamDictionary.AddString(EParams.speed_state, "0"); //在ParamDictionary加个参数记录加速状态
            // DispatcherHelper.Initialize captures the current thread's dispatcher. It runs here,
            // from the window's loaded command, before the heartbeat service or any speed command
            // can call CheckBeginInvokeOnUI.
            DispatcherHelper.Initialize(); //初始化线程调度
            Attributes.Update(); //拉更新属性  

            // A news load failure is ignored, so the tray icon, heartbeat and process watcher
            // still start.
            try
            {
                News.LoadNews();
            }
            catch {}

            SpeedState = SpeedType.SD_NONE; //加速按钮统一初始化

            // The first read of Instance builds the tray icon hidden; Show then makes it visible.
            NotifyIconView.Instance.Show(); // 开启任务栏

            HeartBeatService.Instance.Start(); //启动心跳服务
            FightProccessService.Working(); //启动游戏进程监听
        }

        /// <summary>
        /// 加速
        /// </summary>
        public ICommand SpeedUpCommand { get; set; }
        private void SpeedUpCommandExcute()
        {
            // ThreadSpeed does blocking engine and network work, so it runs on a pool thread and
            // the command returns at once.
            ThreadPool.QueueUserWorkItem(ThreadSpeed);
        }

        /// <summary>
        /// 关闭加速
        /// </summary>
        public ICommand SpeedStopCommand { get; set; }
        private void SpeedStopCommandExcute()
        {
            // The stop runs in a set order: engine stop (errors ignored), button reset queued to
            // the UI, server notified in the background, then state and speed_state back to none
            // and IPv6 re-enabled. This method is also reached from the heartbeat timeout handler
            // and ExitNoPop, possibly on non-UI threads, which is why the reset goes through the
            // dispatcher.
            try
            {
                try
                {
                    SpeedEngineService.Instance.Stop();
                }
                catch { }

                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    Messenger.Default.Send<string>(string.Empty, MessengerToken.SpeedReset);
                });

                // WebApi.SpeedEnd runs fire-and-forget; its failure is swallowed and does not
                // block the local reset below.
                Task.Factory.StartNew(() => {
                    try
                    {
                        WebApi.SpeedEnd();
                    }
                    catch { }
                });

                SpeedState = SpeedType.SD_NONE;
                ParamDictionary.AddString(EParams.speed_state, "0"); //在ParamDictionary加个参数记录加速状态

                //启用IPv6
                IPv6Helper.Enable();
                LOG.DEBUG("恢复禁用IPv6");
            }
            catch { }
        }

        private void HeartBeatTimeoutAndStopSpeed(object value)
        {
            // A heartbeat-timeout message stops speed-up unconditionally; when nothing was
            // running, it just sets SD_NONE and enables IPv6 again.
            try
            {
                SpeedStopCommandExcute();
            }
            catch { }
        }

        /// <summary>
        /// 充值
        /// </summary>
        public ICommand RechargeCommand { get; set; }
        private void RechargeCommandExcute()
        {
            // Recharge and SeeMore append WebApi.RequestWebPostfix() to their URL; the other link
            // commands open fixed URLs.
            SystemHelper.OpenStaticLink(UrlToken.Recharge + WebApi.RequestWebPostfix());
        }

        /// <summary>
        /// 邮件投诉
        /// </summary>
        public ICommand TousuCommand { get; set; }
        private void TousuCommandExcute()
        {
            SystemHelper.OpenStaticLink(UrlToken.FeedbackEmail);
        }

        /// <summary>
        /// 在线客服
        /// </summary>
        public ICommand AskKefuCommand { get; set; }
        private void AskKefuCommandExcute()
        {
            SystemHelper.OpenStaticLink(UrlToken.OnlineService);
        }

        /// <summary>
        /// 限制解除
        /// </summary>
        public ICommand LimitLinkCommand { get; set; }
        private void LimitLinkCommandExcute()
        {
            SystemHelper.OpenStaticLink(UrlToken.LimitLink);
        }

        /// <summary>
        /// 查看更多
        /// </summary>
        public ICommand SeeMoreCommand { get; set; }
        private void SeeMoreCommandExcute()
        {
            SystemHelper.OpenStaticLink(UrlToken.MoreNews + WebApi.RequestWebPostfix());
        }

        public ICommand RemoteHlperCommand { get; set; }
        private void RemoteHlperCommandExcute()
        {
            SystemHelper.Remote();
        }

        private void ExeExit(object value)
        {
            // SD_OPEN means ThreadSpeed is still starting, and exit is then refused with a
            // non-blocking notice.
            if (SpeedState == SpeedType.SD_OPEN)
            {
                MsgBox.ShowUnblock(ResourceUiText.MB_TXT_SPEEDUP_NOW_EXIT, ResourceUiText.MB_TTL_HINT);
                return;
            }


            // MsgBox.Show returns the result that the SHOW_MESSAGE_BOX receiver left on the model,
            // so this branch depends on that receiver answering before Send returns.
            if (MsgBox.Show(ResourceUiText.MB_TXT_SURE_EXIT, ResourceUiText.MB_TTL_HINT, MessageBox.MsgButton.Cancel, MessageBox.MsgButton.Yes) == MessageBox.MsgBoxResult.YES)
            {
                // ExitNoPop runs before MAIN_VIEW_CLOSE, so a running speed-up is stopped and the
                // engine unloaded before the view closes.
                ExitNoPop();

                Messenger.Default.Send<object>(null, MessengerToken.MAIN_VIEW_CLOSE); // 关闭EXE
            }
        }

        public void ExitNoPop()
        {
            // Only SD_RUNNING triggers a stop here; ExeExit and LogBackInExcute refuse to reach
            // this method while the state is SD_OPEN.
            if (SpeedState == SpeedType.SD_RUNNING)
                SpeedStopCommandExcute();

            try
            {
                SpeedEngineService.Instance.Uninit(); // 卸载掉加速引擎
            }
            catch {}

            // Logout runs in the background: after 600 ms it shows any pop-up attached to the
            // server's reply, and all its errors are ignored, so the caller never waits on the
            // server.
            Task.Factory.StartNew(new Action(() =>
            {
                try
                {
                    JToken result = WebApi.Logout();

                    Thread.Sleep(600);

                    if (WebService.HaveNewWebPop(result))
                        MsgBox.ShowUnblock(WebService.FetchWebPop(result));
                }
                catch { }
            }));


            HeartBeatService.Instance.Stop(); // 关闭心跳服务

            // This blocks the calling thread for 500 ms before returning; the logout task may
            // still be running afterwards.
            Thread.Sleep(500);
        }

        public ICommand LogBackIn { get; set; }
        private void LogBackInExcute()
        {
            // There are three cases: while running, the user must confirm stopping and logging
            // out; while a start is in progress, logout is refused; otherwise a plain logout
            // confirmation is asked.
            if (SpeedState == SpeedType.SD_RUNNING)
            {
                if (MsgBox.Show(ResourceUiText.MB_TXT_SURE_SPEED_LOGOUT, ResourceUiText.MB_TTL_HINT, MessageBox.MsgButton.Cancel, MessageBox.MsgButton.Yes) != MessageBox.MsgBoxResult.YES)
                    return;
            }
            else if (SpeedState == SpeedType.SD_OPEN)
            {
                MsgBox.Show(ResourceUiText.MB_TXT_SPEEDUP_NOW_LOGOUT, ResourceUiText.MB_TTL_HINT);
                return;
            }
            else if (MsgBox.Show(ResourceUiText.MB_TXT_SURE_LOGOUT, ResourceUiText.MB_TTL_HINT, MessageBox.MsgButton.Cancel, MessageBox.MsgButton.Yes) != MessageBox.MsgBoxResult.YES) 
                return;
            
            ExitNoPop();
            Messenger.Default.Send<object>(null, MessengerToken.MAIN_SHOW_LOGIN); // 通知登录界面启用了
        }

        /// <summary>
        /// 加速命令当启动加速时，这个值被更改
        /// </summary>
        /// <param name="value"></param>
        private void ThreadSpeed(object value)
        {
            try
            {
                // SD_OPEN is set first, so ExeExit and LogBackInExcute refuse while the start is
                // under way, and SpeedStart lets the view show its waiting state.
                SpeedState = SpeedType.SD_OPEN; //在大按钮显示等待加速动画  

                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    Messenger.Default.Send<string>(string.Empty, MessengerToken.SpeedStart);
                });         

                // The engine is initialised only when not yet loaded; if Init returns false, the
                // button is reset and the state returns to SD_NONE without any message box.
                if (!SpeedEngineService.Instance.IsLoad)
                {
                    if (!SpeedEngineService.Instance.Init()) // 初始化加速引擎
                    {
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Messenger.Default.Send<string>(string.Empty, MessengerToken.SpeedReset);
                        });

                        SpeedState = SpeedType.SD_NONE;
                        return;
                    }
                }

                #region 请求加速

                try
                {
                    // A pop-up carried by a successful reply is shown, but the start continues;
                    // only an exception aborts it.
                    JToken result = WebApi.RulesList(); // 请求服务器IP列表
                    if (WebService.HaveNewWebPop(result))
                        MsgBox.ShowUnblock(WebService.FetchWebPop(result));
                }
                catch (Exception ex)
                {
                    // A WebMessageBoxException carries a server-built box model, which is shown as
                    // is; any other exception shows its message under the speed-failed title.
                    if (ex is WebMessageBoxException webPop)
                        MsgBox.ShowUnblock(webPop.model); // 服务器返回的弹窗
                    else
                        MsgBox.ShowUnblock(ex.Message, ResourceUiText.MB_TTL_SPEED_FAILED);
                    
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        Messenger.Default.Send<string>(string.Empty, MessengerToken.SpeedReset);
                    });

                    SpeedState = SpeedType.SD_NONE;
                    return;
                }

                LOG.DEBUG("请求加速规则成功");

                #endregion

                #region 加速

                try
                {
                    // Engine start errors are shown to the user and reset the state the same way
                    // as a failed rule request.
                    SpeedEngineService.Instance.Start();
                }
                catch (Exception ex)
                {
                    MsgBox.ShowUnblock(ex.Message, ResourceUiText.MB_TTL_SPEED_FAILED);

                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        Messenger.Default.Send<string>(string.Empty, MessengerToken.SpeedReset);
                    });

                    SpeedState = SpeedType.SD_NONE;
                    return;
                }

                #endregion

                LOG.DEBUG("加速成功");

                DispatcherHelper.CheckBeginInvokeOnUI(() => {
                    Messenger.Default.Send<string>(string.Empty, MessengerToken.SpeedCompleted);
                });

                // SD_RUNNING and speed_state "1" are set only after SpeedCompleted is queued, and
                // IPv6 stays off until SpeedStopCommandExcute enables it again.
                SpeedState = SpeedType.SD_RUNNING;
                ParamDictionary.AddString(EParams.speed_state, "1"); //在ParamDictionary加个参数记录加速状态

                //禁用IPv6
                IPv6Helper.Disable();
                LOG.DEBUG("已禁用IPv6");
            }

            catch (Exception ex)
            {
                // Unexpected errors are logged with code WIN_EXC_SPEED_START; a start that had not yet
                // succeeded is reset like the failures above.
                LOG.ERROR(ERROR_CODE.WIN_EXC_SPEED_START, ex.Message);
                if (SpeedState == SpeedType.SD_OPEN)
                {
                    SpeedState = SpeedType.SD_NONE;
                    try
                    {
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Messenger.Default.Send<string>(string.Empty, MessengerToken.SpeedReset);
                        });
                    }
                    catch { }
                }
            }
        }

        private void ControlCodeWith101(string msg)
        {
            // This handles a forced logout on CONTROL_CODE_101: the session is torn down and the
            // login view requested first, then after 300 ms the server text is shown in a blocking
            // box.
            ExitNoPop();
            Messenger.Default.Send<object>(null, MessengerToken.MAIN_SHOW_LOGIN); // 通知登录界面启用了
            Thread.Sleep(300);
            MsgBox.Show(msg);
        }

        private void UpdateParams(object value)
        {
            Attributes.Update(); // 强制更新参数
        }
        
        public MainModel()
        {
            // speed_state is set to "0" here and again in WindowLoadedCommandExcute, so it reads
            // "0" even before the window loads.
            ParamDictionary.AddString(EParams.speed_state, "0");
            SpeedState = SpeedType.SD_NONE;
            Attributes = new MainAttribute();
            News = new NewsModel();

            WindowLoadedCommand = new RelayCommand(WindowLoadedCommandExcute);
            SpeedUpCommand = new RelayCommand(SpeedUpCommandExcute);
            SpeedStopCommand = new RelayCommand(SpeedStopCommandExcute);
            RechargeCommand = new RelayCommand(RechargeCommandExcute);
            TousuCommand = new RelayCommand(TousuCommandExcute);
            AskKefuCommand = new RelayCommand(AskKefuCommandExcute);
            SeeMoreCommand = new RelayCommand(SeeMoreCommandExcute);
            LogBackIn = new RelayCommand(LogBackInExcute);
            LimitLinkCommand = new RelayCommand(LimitLinkCommandExcute);
            RemoteHlperCommand = new RelayCommand(RemoteHlperCommandExcute);

            // Each registration ties a token to a handler on this instance, and the payload type
            // must match the sender's; for example, CONTROL_CODE_101 carries the string to
            // display.
            Messenger.Default.Register<object>(this, MessengerToken.ExeExit, ExeExit);
            Messenger.Default.Register<string>(this, MessengerToken.CONTROL_CODE_101, ControlCodeWith101);
            Messenger.Default.Register<object>(this, MessengerToken.MAIN_UPDATE_PARAMS, UpdateParams);
            Messenger.Default.Register<object>(this, MessengerToken.HEARTBEAT_TIMEOUT_STOP_SPEED, HeartBeatTimeoutAndStopSpeed);
        }
    }
}
