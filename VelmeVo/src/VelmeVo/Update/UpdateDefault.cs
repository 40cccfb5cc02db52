namespace VelmeVo.Update
{
    /// <summary>
    /// 更新默认常量
    /// 大写表示常量
    /// </summary>
    class UpdateDefault
    {
        /// <summary>
        /// 更新日志文件名
        /// </summary>
        public static string LOG_NAME = "BoxUpdate.log";
        /// <summary>
        /// 文件更新临时文件目录
        /// </summary>
        public static string TEMP_FILE_DIR = "_temp";
        /// <summary>
        /// 文件更新备份文件目录
        /// </summary>
        public static string BAK_FILE_DIR = "_bak";

        /// <summary>
        /// box 更新包的客户端文件路径
        /// </summary>
        public static string URL_BOX_MD5_INF
        {
            // URLBASE_BOX starts as null and must be set first. Concatenating null gives an empty
            // string, so this would yield "/FileMd5.inf".
            get { return URLBASE_BOX + "/FileMd5.inf"; }
        }

        /// <summary>
        /// 更新包路径  URL_BASE+ “/” + "client"
        /// </summary>
        public static string URL_BOX_CLIENT_PATH
        {
            // The path is rebuilt on every read, so later changes to URLBASE_BOX take effect.
            get { return URLBASE_BOX + "/client"; }
        }
        
        //需要更新的路径
        /// <summary>
        /// 更新基础文件路径
        /// </summary>
        public static string URLBASE_BOX = null;

        /// <summary>
        /// 需要更新的文件黑名单, 当前配置表示不排除任何文件, 只是一个默认配置
        /// </summary>
        public static string[] BOX_BLACK_FILES = new string[0];

        /// <summary>
        /// 需要更新的文件白名单, 当前配置表示全部需要更新, 只是一个默认配置
        /// </summary>
        public static string[] BOX_WHITE_FILES = new string[] { "*" };
    }
}
