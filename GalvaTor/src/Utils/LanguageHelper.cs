/*
 * Sets only the calling thread's UI culture from the stored language parameter; a name that
 * CultureInfo rejects is logged and the previous culture stays.
 */
using System;
using System.Globalization;
using System.Threading;

namespace GalvaTor.Utils
{
    public class LanguageHelper
    {
        /// <summary>
        /// 按配置的语言设置当前线程的界面语言
        /// </summary>
        public static void LoadUsedLanguage()
        {
            try
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(ParamDictionary.GetString(EParams.language));
            }
            catch (Exception ex)
            {
                LOG.ERROR("加载语言失败：" + ex.Message);
            }
        }
    }
}
