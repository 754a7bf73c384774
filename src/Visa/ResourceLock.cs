/*
 * Guards a resource with a system mutex named by the caller, so holders using the same name in any
 * process exclude each other. It also records which thread of this instance holds the lock, and
 * Release must come from that thread.
 */
using System;
using System.Threading;

namespace Agilent.SS.Framework.Visa
{
    public class ResourceLock
    {
        private Mutex _Mutex;
        private Thread _AcquiredBy = null;
        private Mutex _AcquiredByMutex;

        public ResourceLock(string name)
        {
            _AcquiredBy = null;
            _AcquiredByMutex = new Mutex();
            _Mutex = new Mutex(false, name);
        }

        public bool Acquire(TimeSpan timeout)
        {
            double totalMilliseconds = timeout.TotalMilliseconds;
            // Negative timeouts other than -1 become 0, a single poll; -1 waits without limit;
            // larger values clamp to int.MaxValue milliseconds.
            int milliseconds = (totalMilliseconds < 0 && totalMilliseconds != -1) ? 0 : (int)Math.Min(int.MaxValue, totalMilliseconds);
            bool acquired = _Mutex.WaitOne(milliseconds, false);

            if (true == acquired)
            {
                _AcquiredByMutex.WaitOne();

                if (null == _AcquiredBy)
                {
                    _AcquiredBy = Thread.CurrentThread;
                }

                else
                {
                    // The named mutex lets its owning thread re-enter, so a repeated Acquire
                    // succeeds here; this releases that extra count and reports failure.
                    _Mutex.ReleaseMutex();
                    acquired = false;
                }

                _AcquiredByMutex.ReleaseMutex();
            }

            return acquired;
        }

        public void Release()
        {
            _AcquiredByMutex.WaitOne();

            // A call from any other thread does nothing.
            if (_AcquiredBy == Thread.CurrentThread)
            {
                _Mutex.ReleaseMutex();
                _AcquiredBy = null;
            }

            _AcquiredByMutex.ReleaseMutex();
        }
    }
}
