// Stand-in for Windows.System.Threading.ThreadPoolTimer, on System.Threading.Timer.
using System;
using System.Threading;

namespace Windows.System.Threading
{
    public delegate void TimerElapsedHandler(ThreadPoolTimer timer);

    /// <summary>
    /// Lacks the Delay and Period properties and the destroyed-handler overloads of Windows'
    /// ThreadPoolTimer.
    /// </summary>
    public sealed class ThreadPoolTimer
    {
        readonly Timer timer;
        volatile bool isCanceled;

        ThreadPoolTimer(TimerElapsedHandler handler, TimeSpan delay, TimeSpan period)
        {
            timer = new Timer(state =>
            {
                if (!isCanceled)
                {
                    handler(this);
                }
            }, null, delay, period);
        }

        public static ThreadPoolTimer CreateTimer(TimerElapsedHandler handler, TimeSpan delay)
        {
            return new ThreadPoolTimer(handler, delay, Timeout.InfiniteTimeSpan);
        }

        public static ThreadPoolTimer CreatePeriodicTimer(TimerElapsedHandler handler, TimeSpan period)
        {
            return new ThreadPoolTimer(handler, period, period);
        }

        public void Cancel()
        {
            isCanceled = true;
            timer.Dispose();
        }
    }
}
