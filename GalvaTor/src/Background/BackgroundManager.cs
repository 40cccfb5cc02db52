/*
 * A process-wide singleton that runs background startup work on the thread pool. StartWorking
 * queues the area list load, which fills AreaispService's cache. Exceptions thrown by the queued
 * work are discarded.
 */
using System.Threading;
using GalvaTor.Log;
using GalvaTor.Web;
using GalvaTor.Areaisp;

namespace GalvaTor.Background
{
    public class BackgroundManager 
    {
        private static BackgroundManager _instance = null;
        private static readonly object _lockHelper = new object();
        public static BackgroundManager Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists.
                // The inner test stops two threads that both saw null from each creating an
                // instance.
                if (_instance == null)
                {
                    lock (_lockHelper)
                    {
                        if (_instance == null)
                        {
                            _instance = new BackgroundManager();
                        }
                    }
                }
                return _instance;
            }
        }

        public void StartWorking()
        {
            ThreadPool.QueueUserWorkItem(DownloadAreaisp);
        }

        public void StopWorking()
        {
        }

        public void DownloadAreaisp(object value)
        {
            try
            {
                AreaispService.GetAreaList();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Has the WaitCallback signature. Any exception from WebApi.Startup is discarded.
        /// </summary>
        public void Startup(object value)
        {
            try
            {
                WebApi.Startup();
            }
            catch
            { 
            }
        }

        private void SelectBestWebUrl()
        { 
        }

        private BackgroundManager()
        { 
            
        }
    }
}
