/*
 * A timer that runs its action on the UI thread through Device.StartTimer, every interval while
 * repeat is true, else once. Stop cancels the run that Start began.
 */
using System;
using System.Threading;
using Xamarin.Forms;

namespace bridavel
{
    public class MyTimer
    {
        private readonly TimeSpan timespan;
        private readonly Action callback;
        private readonly bool repeat;
        private CancellationTokenSource cancellation;

        public MyTimer(TimeSpan timespan, Action callback, bool repeat)
        {
            this.timespan = timespan;
            this.callback = callback;
            this.repeat = repeat;
        }

        public void Start()
        {
            Stop();
            CancellationTokenSource cts = cancellation = new CancellationTokenSource();
            Device.StartTimer(timespan, () =>
            {
                if (cts.IsCancellationRequested) return false;
                callback.Invoke();
                return repeat && !cts.IsCancellationRequested;
            });
        }

        public void Stop()
        {
            Interlocked.Exchange(ref cancellation, null)?.Cancel();
        }
    }
}
