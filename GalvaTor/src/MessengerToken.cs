namespace GalvaTor
{
    /// <summary>
    /// Tokens for Messenger.Default; sender and receiver must use the same string and the same
    /// message type, or the message is silently dropped.
    /// </summary>
    public class MessengerToken
    {
        /// <summary>
        /// 关掉登录页界面
        /// </summary>
        public const string LOGIN_VIEW_CLOSE = "LOGIN_VIEW_CLOSE";

        /// <summary>
        /// 调节登录界面出现是区号是否先隐藏
        /// </summary>
        public const string LOGIN_VIEW_HIDE_COUNTRY_CODE = "LOGIN_VIEW_HIDE_COUNTRY_CODE";

        /// <summary>
        /// 显示弹窗
        /// </summary>
        public const string SHOW_MESSAGE_BOX = "SHOW_MESSAGE_BOX";

        /// <summary>
        /// 显示弹窗（不带是）
        /// </summary>
        public const string SHOW_MESSAGE_BOX_UNBLOCK = "SHOW_MESSAGE_BOX_UNBLOCK";

        /// <summary>
        /// This token's value differs from its name, so it must be referenced through the constant
        /// rather than typed as a literal.
        /// </summary>
        public const string CLOSE_MESSAGE_BOX = "关闭弹窗";

        /// <summary>
        /// 当用户登录界面切换了登录方式时
        /// </summary>
        public const string CHANGE_LOGIN_TYPE = "CHANGE_LOGIN_TYPE";

        /// <summary>
        /// 当国家区号切换时
        /// </summary>
        public const string CHANGE_COUNTRY_CODE = "CHANGE_COUNTRY_CODE";

        public const string LOGIN_SUCCESS = "LOGIN_SUCCESS";

        // 呼出主界面
        public const string ShowMainWindowOfRightBottom = "ShowMainWindowOfRightBottom";

        // 呼出界面(如果已登录跳到主界面，否则登录界面)
        public const string ShowWindowInterface = "ShowWindowInterface";

        // 退出程序
        public const string ExeExit = "ExeExit";

        /// <summary>
        /// 关掉主界面
        /// </summary>
        public const string MAIN_VIEW_CLOSE = "MAIN_VIEW_CLOSE";

        /// <summary>
        /// 切换账户
        /// </summary>
        public const string LOG_BACK_IN = "LOG_BACK_IN";

        /// <summary>
        /// 显示登录界面来自MainView的Message
        /// </summary>
        public const string MAIN_SHOW_LOGIN = "MAIN_SHOW_LOGIN";

        /// <summary>
        /// 第三方登录
        /// </summary>
        public static string THIRD_PARTY_LOGIN = "THIRD_PARTY_LOGIN";

        /// <summary>
        /// 101强制登出
        /// </summary>
        public static string CONTROL_CODE_101 = "CONTROL_CODE_101";

        /// <summary>
        /// 强制更新参数
        /// </summary>
        public static string MAIN_UPDATE_PARAMS = "MAIN_UPDATE_PARAMS";

        /// <summary>
        /// 登出
        /// </summary>
        public static string Logout = "Logout";

        /// <summary>
        /// 流媒体监察
        /// </summary>
        public static string TrafficLimit = "TrafficLimit";

        /// <summary>
        /// 开始加速命令，用于让视图Command可以返回状态
        /// </summary>
        public static string SpeedStart = "SpeedStart";

        /// <summary>
        /// 重置加速按钮状态
        /// </summary>
        public static string SpeedReset = "SpeedReset";

        /// <summary>
        /// 视图等待加速完成
        /// </summary>
        public static string SpeedProgress = "SpeedProgress";

        /// <summary>
        /// 加速已完成
        /// </summary>
        public static string SpeedCompleted = "SpeedCompleted";

        /// <summary>
        /// 跳转到会员中心
        /// </summary>
        public static string JumpProfile = "JumpProfile";

        /// <summary>
        /// 点击登录
        /// </summary>
        public static string CLICK_ENTER_LOGIN = "CLICK_ENTER_LOGIN";

        /// <summary>
        /// 跟新总流量限制
        /// </summary>
        public static string UPDATE_TOTAL_STREAM_LIMIT = "UPDATE_TOTAL_STREAM_LIMIT";

        /// <summary>
        /// 打开连接与DNS监控
        /// </summary>
        public static string SHOW_PROXY_DETAILS_VIEW = "SHOW_PROXY_DETAILS_VIEW";

        /// <summary>
        /// 更新到监控界面
        /// </summary>
        public static string PROXY_DETAIL_UPDATE = "PROXY_DETAIL_UPDATE";

        /// <summary>
        /// 心跳超时，且在加速停止加速
        /// </summary>
        public static string HEARTBEAT_TIMEOUT_STOP_SPEED = "HEARTBEAT_TIMEOUT_STOP_SPEED";
    }
}
