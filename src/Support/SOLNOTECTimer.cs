using System;
using System.Threading;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// Calls the action once after the given seconds, or every that many seconds when repeating,
    /// until disposed.
    /// </summary>
    public class SOLNOTECTimer : IDisposable
    {
        private readonly Timer _timer;

        public SOLNOTECTimer(Action action, double seconds, bool repeat = false)
        {
            var due = TimeSpan.FromSeconds(seconds);
            _timer = new Timer(_ => action(), null, due, repeat ? due : Timeout.InfiniteTimeSpan);
        }

        public void Dispose()
        {
            _timer.Dispose();
        }
    }
}
