using System.Diagnostics;

namespace CommonLibs.Utils
{
    /// <summary>
    /// 进程工具类
    /// </summary>
    public class ProcessUtil
    {
        /// <summary>
        /// 启动进程
        /// </summary>
        /// <param name="fileName"></param>
        public void Start(string fileName)
		{
            // Process.Start with a bare string goes through the shell, so a document path or URL
            // opens in its associated program as well as an executable.
            Process.Start(fileName);
		}   
    }
}
