/*
 * Serves the range list and keeps it in a static property after the first successful load. Before
 * reading, it asks the web API for the current checksum and download location. It compares that
 * checksum with one computed from the local data file and downloads a new copy over the file when
 * they differ. Whatever is on disk afterwards is then parsed by LocalAreaispService.
 */
using System;
using System.Collections.Generic;
using GalvaTor.Log;
using GalvaTor.Web;
using GalvaTor.Utils;

namespace GalvaTor.Areaisp
{
    public static class AreaispService
    {
        /// <summary>
        /// Null means the list has not been loaded yet or the last parse failed. Later calls return
        /// any non-null list, even an empty one, as is.
        /// </summary>
        private static List<AreaispModel> m_AreaList
        {
            get;
            set;
        }

        public static List<AreaispModel> GetAreaList()
        {
            if (m_AreaList != null)
            {
                return m_AreaList;
            }
            m_AreaList = new List<AreaispModel>();

            try
            {
                var result = WebApi.Areaisp();
                if (result != null)
                {
                    var md5 = MySha1.MySha1File(Environment.CurrentDirectory + "\\Data\\l3_area_isp.data");
                    LOG.DEBUG(String.Format("Local File Md5 is {0}", md5));

                    // The comparison ignores case, so a hex digest in either letter case matches.
                    // A missing key in the response throws, the catch below logs it, and the
                    // existing local file is still read.
                    if (!String.Equals(md5, result["data"]["sha1"].ToString(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        var success = WebService.DownloadFile(result["data"]["file"].ToString(), Environment.CurrentDirectory + "\\Data\\l3_area_isp.data", result["data"]["sha1"].ToString());
                        if (!success)
                        {                            
                            LOG.ERROR("文件下载失败 !!!");
                        }
                        else
                        {                            
                            LOG.DEBUG("文件下载成功 !!!");
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                LOG.ERROR(String.Format("Exception:{0}", exc.ToString()));
            }

            // Runs even when the check or the download failed. If parsing returns null, the cache
            // stays null and the next call repeats the whole check.
            LocalAreaispService service = new LocalAreaispService();
            m_AreaList = service.GetAllAreaisp();
            return m_AreaList;
        }
    }
}
