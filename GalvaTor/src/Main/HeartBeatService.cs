/*
 * Sends a heartbeat to the server on a repeating timer whose interval is TIMEOUT_MIN minutes. A
 * response whose "code" is 0 triggers a MAIN_UPDATE_PARAMS message, and any web popup in the
 * response is shown without blocking. Failed heartbeats are counted only while speed_state is "1".
 * One failure short of TIMEOUT_TIMES warns the user, and reaching it sends
 * HEARTBEAT_TIMEOUT_STOP_SPEED and resets the count. A single instance is built through Instance,
 * and Start or Stop control the timer.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalvaTor.MessageBox;
using GalvaTor.Web;
using Newtonsoft.Json.Linq;
using System;
using System.Text;
using System.Timers;
using System.Windows;

namespace GalvaTor.Main
{
    public class HeartBeatService
    {
        /// <summary>
        /// Number of consecutive failed heartbeats while accelerating. A fully successful heartbeat
        /// resets it to 0.
        /// </summary>
        public Int32 ExceptionTimes { get; set; }
        private Timer m_Timer { get; set; }


        private static HeartBeatService _instance = null;
        private static readonly Object _lockHelper = new Object();

        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            try
            {
                JToken jobj = WebApi.HeartBeat();
                #region 主控更新
                // This has its own try so that a missing or non-numeric "code" does not stop popup
                // handling or count as a failure.
                try{
                    if (jobj.Value<Int32>("code") == 0){             
                        Messenger.Default.Send<Object>(null, MessengerToken.MAIN_UPDATE_PARAMS);
                    }
                }
                catch { }
                #endregion

                #region MsgBox
                if (WebService.HaveNewWebPop(jobj))
                {
                    MsgBox.ShowUnblock(WebService.FetchWebPop(jobj));
                } 
                #endregion

                // This is only reached if the request and the popup handling both succeeded.
                ExceptionTimes = 0;
                
            }
            catch(Exception ex){
                LOG.DEBUG(String.Format("心跳发生异常，异常信息是：{0}",ex.ToString()));
                // Example with TIMEOUT_TIMES = 3: the 2nd consecutive failure shows the warning,
                // and the 3rd stops acceleration and resets to 0. The warning's TIMEOUT_MIN
                // minutes equal one more timer interval.
                if (ParamDictionary.GetString(EParams.speed_state) == "1"){
                    ExceptionTimes += 1;
                    if (ExceptionTimes == Default.HeartBeat.TIMEOUT_TIMES - 1){
                        MsgBox.ShowUnblock("请求服务器超时\r\n" + Default.HeartBeat.TIMEOUT_MIN + " 分钟后将停止加速，请您保存好相关信息！");
                    }
                    else if (ExceptionTimes == Default.HeartBeat.TIMEOUT_TIMES){
                        MsgBox.ShowUnblock("请求服务器超时，请稍后重新启动加速！");
                        Messenger.Default.Send<Object>(null, MessengerToken.HEARTBEAT_TIMEOUT_STOP_SPEED);
                        ExceptionTimes = 0;
                    }
                }
                else {
                    // When not accelerating, failures are not accumulated, so a later acceleration
                    // starts counting from zero.
                    ExceptionTimes = 0;
                }               
            }
        }

        private void Init()
        {
            ExceptionTimes = 0;
            m_Timer = new System.Timers.Timer();
            m_Timer.Elapsed += new ElapsedEventHandler(OnTimedEvent);
            // Minutes to milliseconds: for example, 5 gives 300000.
            m_Timer.Interval = Default.HeartBeat.TIMEOUT_MIN * 60 * 1000;
            // AutoReset repeats the Elapsed event. System.Timers raises it on a thread-pool
            // thread, so a slow heartbeat can overlap the next one.
            m_Timer.AutoReset = true;
        }

        public void Start()
        {
            // Resets the count so failures from before a stop do not carry into the new run.
            ExceptionTimes = 0;
            m_Timer.Start();
        }

        public void Stop()
        {
            m_Timer.Stop();
        }

        private HeartBeatService() {
     
        }

        /// <summary>
        /// Double-checked creation; Init runs inside the lock and the instance is published after
        /// it, so no caller gets a timer-less instance.
        /// </summary>
        public static HeartBeatService Instance{
            get{
                if (_instance == null){
                    lock (_lockHelper){
                        if (_instance == null){
                            HeartBeatService instance = new HeartBeatService();
                            instance.Init();
                            _instance = instance;
                        }
                    }
                }
                return _instance;
            }
        }
    }
}
