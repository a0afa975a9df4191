// Stand-in for the Android phone: the UI thread. One queue, pumped by the thread that calls Run*,
// used by BeginInvokeOnMainThread, StartTimer, the Ticker and every await continuation of the app.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace Phone
{
    public sealed class UiLoop : SynchronizationContext
    {
        readonly Queue<(SendOrPostCallback Callback, object State)> queue = new Queue<(SendOrPostCallback, object)>();
        readonly AutoResetEvent posted = new AutoResetEvent(false);
        int pendingOperations;
        int httpInFlight;
        Thread thread;

        public static UiLoop Current { get; private set; }

        // Set by the phone while the app waits for the user (an alert, a dialog, a fingerprint).
        public Func<bool> IsWaitingForUser { get; set; } = () => false;

        // Set by the phone while the app shows that it is loading: the user waits for it.
        public Func<bool> IsShowingProgress { get; set; } = () => false;

        public UiLoop()
        {
            Current = this;
            Bind();
            DiagnosticListener.AllListeners.Subscribe(new HttpCounter(this));
        }

        public bool IsUiThread => Thread.CurrentThread == thread;

        // The thread that pumps the queue is the UI thread (a test may run on another thread
        // than the one before it).
        public void Bind()
        {
            thread = Thread.CurrentThread;
            SetSynchronizationContext(this);
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (queue)
                queue.Enqueue((d, state));
            posted.Set();
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsUiThread)
            {
                d(state);
                return;
            }
            using var done = new ManualResetEventSlim();
            Post(s => { try { d(s); } finally { done.Set(); } }, state);
            done.Wait();
        }

        // Device.StartTimer runs on the phone's clock, which moves while the user thinks between
        // two actions (AdvanceClock) and while the phone waits (`wait MS`), so a page's timers
        // fire as they would between the user's touches.
        readonly List<(TimeSpan Due, TimeSpan Interval, Func<bool> Callback)> timers = new List<(TimeSpan, TimeSpan, Func<bool>)>();
        TimeSpan clock;

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            lock (timers)
                timers.Add((clock + interval, interval, callback));
        }

        public void AdvanceClock(TimeSpan time)
        {
            var end = clock + time;
            while (true)
            {
                (TimeSpan Due, TimeSpan Interval, Func<bool> Callback) next;
                lock (timers)
                {
                    if (timers.Count == 0)
                        break;
                    next = timers.OrderBy(t => t.Due).First();
                    if (next.Due > end)
                        break;
                    timers.Remove(next);
                }
                clock = next.Due;
                bool again;
                try
                {
                    again = next.Callback();
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("[phone] unhandled: " + ex);
                    again = false;
                }
                if (again)
                    StartTimer(next.Interval, next.Callback);
                RunUntilIdle();
            }
            clock = end;
        }

        public override void OperationStarted() => Interlocked.Increment(ref pendingOperations);

        public override void OperationCompleted() => Interlocked.Decrement(ref pendingOperations);

        public override SynchronizationContext CreateCopy() => this;

        bool RunOne()
        {
            (SendOrPostCallback Callback, object State) item;
            lock (queue)
            {
                if (queue.Count == 0)
                    return false;
                item = queue.Dequeue();
            }
            try
            {
                item.Callback(item.State);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("[phone] unhandled: " + ex);
            }
            return true;
        }

        // Runs the queue until the app is idle: nothing queued, no request in flight, every async
        // handler finished or waiting for the user, and no loading dialog that something may still
        // end. Gives up waiting after the timeout.
        public void RunUntilIdle(int timeoutMs = 15000)
        {
            Bind();
            var watch = Stopwatch.StartNew();
            var quiet = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < timeoutMs)
            {
                if (RunOne())
                {
                    quiet.Restart();
                    continue;
                }
                var busy = Volatile.Read(ref httpInFlight) > 0
                    || (Volatile.Read(ref pendingOperations) > 0 && !IsWaitingForUser());
                // Work the app runs off the UI thread shows only as its loading dialog: while that
                // is up, the phone waits longer for the next thing to happen.
                var patience = IsShowingProgress() && !IsWaitingForUser() ? 2000 : 30;
                if (!busy && quiet.ElapsedMilliseconds >= patience)
                    return;
                posted.WaitOne(10);
            }
        }

        // Runs the queue for a while, whatever the app does, and moves the clock (`wait MS`).
        public void RunFor(int milliseconds)
        {
            Bind();
            AdvanceClock(TimeSpan.FromMilliseconds(milliseconds));
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < milliseconds)
            {
                if (!RunOne())
                    posted.WaitOne(5);
            }
        }

        sealed class HttpCounter : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
        {
            readonly UiLoop loop;

            public HttpCounter(UiLoop loop) => this.loop = loop;

            public void OnNext(DiagnosticListener listener)
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                    listener.Subscribe(this, name => name.StartsWith("System.Net.Http.HttpRequestOut"));
            }

            public void OnNext(KeyValuePair<string, object> e)
            {
                if (e.Key == "System.Net.Http.HttpRequestOut.Start")
                    Interlocked.Increment(ref loop.httpInFlight);
                else if (e.Key == "System.Net.Http.HttpRequestOut.Stop")
                    Interlocked.Decrement(ref loop.httpInFlight);
            }

            public void OnCompleted() { }

            public void OnError(Exception error) { }
        }
    }
}
