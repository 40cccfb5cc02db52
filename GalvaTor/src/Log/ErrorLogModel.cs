namespace GalvaTor.Log
{
    /// <summary>
    /// 输出窗口日志实体
    /// </summary>
    public class ErrorLogModel
    {
        /// <summary>
        /// 输出日志时间
        /// </summary>
        public string Time { get; set; }

        /// <summary>
        /// 输出日志编码
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// 输出日志信息
        /// </summary>
        public string Text { get; set; }
    }
}
