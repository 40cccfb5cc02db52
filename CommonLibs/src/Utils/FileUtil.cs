/*
 * Reads an application resource into a string using an encoding chosen by the caller.
 */
using System;
using System.IO;
using System.Windows;
using System.Text;
using System.Windows.Resources;

namespace CommonLibs.Utils
{
    /// <summary>
    /// 文件资源工具类
    /// </summary>
    public class FileUtil
    {
        /// <summary>
        /// 读取Resources里的纯文本资源文件
        /// </summary>
        /// <param name="filePath">Resources资源文件路径 相对路径或绝对路径</param>
        /// <param name="encoding">文件编码类型 UTF-8 Gb2312 Unicode</param>
        /// <returns>资源文件文本内容 出错则为空字符串</returns>
        public static string ReadResourceText(string filePath,Encoding encoding)
        {
            // A null result from GetResourceStream yields an empty string. Disposing the reader
            // also closes the resource stream, so the outer using only repeats that.
            StreamResourceInfo resourceInfo = Application.GetResourceStream(new Uri(filePath, UriKind.RelativeOrAbsolute));
            if(resourceInfo!=null){
                using(Stream stream=resourceInfo.Stream){
                    using (StreamReader reader = new StreamReader(stream, encoding)) {
                        return reader.ReadToEnd();
                    }
                }
            }
            return string.Empty;
        }
    }
}
