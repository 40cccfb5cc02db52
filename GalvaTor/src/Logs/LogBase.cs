/*
 * Base of the background loggers. Push adds an item to a bounded concurrent queue and signals an
 * AutoResetEvent; a background thread started by the constructor waits on that event and calls the
 * subclass's DoWork, which takes items with Pop. Any thread may push, while DoWork runs only on
 * that one thread per instance.
 */
using System.Collections.Concurrent;
using System.Threading;

namespace GalvaTor.Logs
{
    /// <summary>
    /// 日志基类
    /// </summary>
    public abstract class LogBase
    {
        protected abstract void DoWork();
        // Queue
        private ConcurrentQueue<object> _LogQueue { get; set; }
        private EventWaitHandle _EventHandle { get; set; }

        /// <summary>
        /// 添加
        /// </summary>
        public void Push(object sText)
        {
            // When the queue holds MaxCacheCount items or more, the oldest is dropped first; with
            // a limit of 100, the 101st push discards item 1.
            if (_LogQueue.Count >= LogSetting.MaxCacheCount)
            {
                Pop();
            }
            _LogQueue.Enqueue(sText);
            _EventHandle.Set();
        }

        /// <summary>
        /// 弹出
        /// </summary>
        public object Pop()
        {
            // On an empty queue callers get string.Empty, not null, also when another thread took
            // the last item first.
            object value = string.Empty;
            if (!_LogQueue.IsEmpty && !_LogQueue.TryDequeue(out value))
            {
                value = string.Empty;
            }
            return value;
        }

        public bool IsEmpty()
        {
            return _LogQueue.IsEmpty;
        }

        private void MessageLoop(object value)
        {
            while (true)
            {
                try
                {
                    // Waits only when the queue is empty, so DoWork runs once per pass while items
                    // remain; a signal left over from earlier pushes lets one pass run with
                    // nothing to pop.
                    if (IsEmpty())
                    {
                        _EventHandle.WaitOne();
                    }
                    // The catch swallows exceptions from DoWork, so the loop, and with it the
                    // logger, keeps running.
                    DoWork();
                }
                catch
                {
                }
            }
        }

        public LogBase()
        {
            _LogQueue = new ConcurrentQueue<object>();

            _EventHandle = new AutoResetEvent(false);
            // A background thread, so it does not keep the process alive at exit; it starts before
            // the derived constructor and Init run.
            Thread thread = new Thread(new ParameterizedThreadStart(MessageLoop))
            {
                IsBackground = true
            };
            thread.Start(null);
        }
    }
}
