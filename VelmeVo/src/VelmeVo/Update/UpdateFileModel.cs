using System;

namespace VelmeVo.Update
{
    public class UpdateFileModel
    {
        /// <summary>
        /// 文件名
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 文件Md5
        /// </summary>
        public string Md5 { get; set; }
        /// <summary>
        /// 文件的更新路径
        /// </summary>
        public string Path { get; set; }
        /// <summary>
        /// 下载文件后的临时存放文件
        /// </summary>
        public string TempFileFullName { get; set; }

        /// <summary>
        /// 更新文件后替换文件前，原文件的备份
        /// </summary>
        public string BakFileFullName { get; set; }

        /// <summary>
        /// 文件Url
        /// </summary>
        public string Url { get; set; }
        /// <summary>
        /// 下载失败的次数
        /// </summary>
        public int DownloadFailTimes { get; set; }
        /// <summary>
        /// box文件更新包
        /// </summary>
        /// <param name="FullName">文件全路径</param>
        /// <param name="Md5">文件md5</param>
        /// <param name="Url">http download url</param>
        public UpdateFileModel(string FullName, string Md5, string Url)
        {
            this.Path = FullName;
            this.Name = FullName.Substring(FullName.LastIndexOf('/') + 1);
            this.Md5 = Md5;
            this.Url = Url + "/" + FullName;
            this.DownloadFailTimes = 0;

            this.TempFileFullName = System.IO.Path.Combine(UpdateDefault.TEMP_FILE_DIR, FullName.Replace("/", "_dir_"));
            this.BakFileFullName = System.IO.Path.Combine(UpdateDefault.BAK_FILE_DIR, FullName.Replace("/", "_dir_"));
        }
    }
}
