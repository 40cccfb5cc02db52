/*
 * Wraps a named Mutex. Load creates it, requesting initial ownership, and reports whether this
 * call created it. Unload releases it only after a successful Load.
 */
using System.Web;
using System.Threading;

namespace GalvaTor.Utils
{
    public class AppMutex
    {
        private string name { get; set; }
        private Mutex mutex { get; set; }

        public AppMutex(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Returns true only when the named mutex was newly created here. If it already existed, or
        /// the constructor threw and ret stayed false, the reference is dropped and false is
        /// returned.
        /// </summary>
        public bool Load()
        {
            bool ret = false;
            try
            {
                mutex = new Mutex(true, name, out ret);
            }
            catch
            {
            }
            if (!ret)
            {
                mutex = null;
                return false;
            }
            return true;
        }

        public void Unload()
        {
            if (mutex != null)
            {
                try
                {
                    // ReleaseMutex throws unless the calling thread owns the mutex, and that
                    // exception is swallowed, leaving the reference set.
                    mutex.ReleaseMutex();
                    mutex = null;
                }
                catch
                {
                }
            }
        }
    }
}
