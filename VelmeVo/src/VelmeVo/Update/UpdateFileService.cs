/*
 * Builds the list of files to update and supplies the file helpers used by the downloader and the
 * replacer. GetUpdateFileList fetches a table of "md5|relativePath" lines and turns each into an
 * UpdateFileModel. It drops lines that are malformed, resolve outside the working directory, are
 * blacklisted or are not whitelisted. Of the rest it keeps those whose local copy is missing or
 * has a different MD5. FileCompare is the MD5 check used both here and after each asynchronous
 * download. The directory helpers swallow every error.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace VelmeVo.Update
{
    class UpdateFileService
    {
        /// <summary>
        /// 获取文件更新包 md5相关的文件表中所有文件的【下载/替换】列表
        /// </summary>
        /// <param name="UrlMd5File">包含更新包文件位置相关的表文件的 HTTP 下载 路径</param>
        /// <param name="UrlBase">更新包的基础路径, 和表文件中对应的最底路径组成完整路径</param>
        /// <param name="BlackFiles">不需要下载的文件：黑名单</param>
        /// <param name="WhiteFiles">需要下载的文件：白名单</param>
        /// <returns></returns>
        public static List<UpdateFileModel> GetUpdateFileList(string UrlMd5File, string UrlBase, string[] BlackFiles, string[] WhiteFiles)
        {
            List<UpdateFileModel> UpdateFileList = new List<UpdateFileModel>();

            //下载表文件
            if (false == DownloadService.HttpDownload(UrlMd5File, "FileMd5.inf"))
            {
                // An unreachable table throws here, and this propagates out of the DalveLia
                // constructor.
                throw new Exception(string.Format("{0} 文件下载失败", UrlMd5File));
            }
            UpdateLog.Add(string.Format("{0} 文件下载成功", UrlMd5File));

            // The table is read from the current directory and deleted right after reading.
            string[] Lines = File.ReadAllLines("FileMd5.inf");
            File.Delete("FileMd5.inf");
            
            //解析表文件的每一行
            for (int i = 0; i < Lines.Length; i ++)
            {
                // Each line needs exactly one '|': text[0] is the MD5 and text[1] the relative
                // path. Example: "ab12|bin/x.dll" with UrlBase U gives Path "bin/x.dll", Name
                // "x.dll", Url U + "/bin/x.dll", and a temp file "bin_dir_x.dll" inside "_temp".
                string[] text = Lines[i].Split('|');
                if (2 != text.Length)
                {
                    UpdateLog.Add(string.Format("第【{0}】行需要下载的文件格式不正确,内容是：{1}", i + 1, Lines[i]));
                    continue;
                }
                var tempModel = new UpdateFileModel(text[1], text[0], UrlBase);
                // All three derived paths must resolve inside the current directory, so an entry
                // like "../x.dll" is skipped before anything is written.
                if (false == IsUnderCurrentDirectory(tempModel.Path)
                    || false == IsUnderCurrentDirectory(tempModel.TempFileFullName)
                    || false == IsUnderCurrentDirectory(tempModel.BakFileFullName))
                {
                    UpdateLog.Add(string.Format("第【{0}】行的文件路径不在程序目录内,内容是：{1}", i + 1, Lines[i]));
                    continue;
                }
                // The blacklist is checked first, so a name matched by both lists is excluded.
                if (true == FileNameExist(tempModel.Name, BlackFiles))
                {
                    continue;
                }

                if (false == FileNameExist(tempModel.Name, WhiteFiles))
                {
                    continue;
                }

                // A missing local file also fails the comparison, so new files are downloaded too.
                if (false == FileCompare(tempModel.Md5, tempModel.Path))
                {
                    UpdateLog.Add(string.Format("添加一个需要下载的文件：{0}", tempModel.Path));
                    UpdateFileList.Add(tempModel);
                }
            }
            return UpdateFileList;
        }

        /// <summary>
        /// 判断给定的相对路径解析后是否位于当前程序目录内
        /// </summary>
        /// <param name="relativePath"></param>
        /// <returns></returns>
        private static bool IsUnderCurrentDirectory(string relativePath)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(relativePath))
                {
                    return false;
                }
                // The trailing separator stops a sibling folder such as "C:\app2" from passing the
                // prefix test for base "C:\app". The relative path resolves against the same
                // current directory, and the comparison ignores case.
                string baseDir = Path.GetFullPath(Directory.GetCurrentDirectory())
                    .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string fullPath = Path.GetFullPath(relativePath);
                return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                // Paths that GetFullPath rejects, such as ones with invalid characters, count as
                // outside.
                return false;
            }
        }

        /// <summary>
        /// 和md5验证相关：比较指定文件是否符合给定的md5
        /// </summary>
        /// <param name="md5"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool FileCompare(string md5, string path)
        {
            // Hashes a copy at path + ".md5" instead of the file itself. A missing file, or a copy
            // that could not be made, gives false. Both strings are lower-cased before comparing.
            bool IsSame = false;
            if (!File.Exists(path))
            {
                return IsSame;
            }
            string TempPath = path + ".md5";
            try
            {
                File.Delete(TempPath);
            }
            catch { }
            try
            {
                File.Copy(path, TempPath);
            }
            catch
            {
            }
            if (File.Exists(TempPath))
            {
                if (md5.ToLower() == BribetroUtils.LFMd5.MyMD5File(TempPath).ToLower())
                {
                    IsSame = true;
                }
            }
            try
            {
                File.Delete(TempPath);
            }
            catch
            {
            }
            return IsSame;
        }

        /// <summary>
        /// 查找TargetFile是否在字符串数组AllFiles中存在，有排除标志 （当然如果TargetFile在AllFiles中不存在则一定排除）
        /// </summary>
        /// <param name="TargetFile"></param>
        /// <param name="AllFiles"></param>
        /// <returns></returns>
        private static bool FileNameExist(string TargetFile, string[] AllFiles)
        {
            // Blank entries are ignored and "*" matches any name. Other entries match as suffixes,
            // so ".dll" matches "x.dll" and "x.dll" also matches "ax.dll". An empty array matches
            // nothing, so an empty whitelist excludes every file.
            for (int i = 0; i < AllFiles.Length; i++)
            {
                if (string.IsNullOrWhiteSpace(AllFiles[i]))
                {
                    continue;
                }
                if (AllFiles[i] == "*")
                {
                    return true;
                }
                if (TargetFile.EndsWith(AllFiles[i]))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reached through DalveLia.Clear; it empties the temp folder and the backup folder.
        /// </summary>
        public static void DelOldFiles()
        {
            DelAllFile(UpdateDefault.TEMP_FILE_DIR);
            DelAllFile(UpdateDefault.BAK_FILE_DIR);
        }

        /// <summary>
        /// 删除文件夹下所有的文件及文件夹
        /// </summary>
        /// <param name="Dir">要删除的文件夹名</param>
        public static void DelAllFile(string Dir)
        {
            // Deletes only the top-level files. Directory.Delete is not recursive, so a folder
            // that still holds subfolders or locked files stays. A missing folder makes GetFiles
            // throw, and that is swallowed.
            try
            {
                DirectoryInfo dir = new DirectoryInfo(Dir); ;
                FileInfo[] files = dir.GetFiles();
                foreach (FileInfo fi in files)
                {
                    try { File.Delete(fi.FullName); }
                    catch { }
                }
                try
                {
                    Directory.Delete(Dir);
                }
                catch{ }
            }
            catch { }
        }

        /// <summary>
        /// 创建文件路径
        /// </summary>
        /// <param name="FileFullPath">要创建的文件的全称(不是全路径)</param>
        public static void CreateFileDir(string FileFullPath)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(FileFullPath))
                {
                    return;
                }
                // Without a '/', LastIndexOf returns -1 and Substring throws. The catch turns this
                // into a no-op, so files at the root create nothing. The directory is created
                // relative to the current directory.
                string TempDir = FileFullPath.Substring(0, FileFullPath.LastIndexOf('/'));
                if (string.IsNullOrWhiteSpace(TempDir))
                {
                    return;
                }
                if (false == Directory.Exists(TempDir))
                {
                    Directory.CreateDirectory(TempDir);
                }
            }
            catch
            {
            }
        }
    }
}
