// Host: the phone's main (UI) thread. Work posted from any thread waits in one queue; the thread that drives
// the phone (the Launcher's or a test's) runs it until the app is quiet.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace AndroidHost
{
    public static class UiThread
    {
        static readonly object gate = new object();
        static readonly List<(long due, Action work)> queue = new List<(long, Action)>();
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static Thread thread;
        static int requestsInFlight;
        static int appWorkers;

        // Set on the UI thread; it flows into the work the app starts from there (Task.Run, continuations,
        // timers), so the pool threads running the app's work can be counted apart from anyone else's.
        static readonly AsyncLocal<object> appWork = new AsyncLocal<object>(change =>
        {
            if (!change.ThreadContextChanged || !Thread.CurrentThread.IsThreadPoolThread || Thread.CurrentThread == thread) return;
            if (change.CurrentValue != null && !runsAppWork)
            {
                runsAppWork = true;
                Interlocked.Increment(ref appWorkers);
            }
            else if (change.CurrentValue == null && runsAppWork)
            {
                runsAppWork = false;
                Interlocked.Decrement(ref appWorkers);
            }
        });

        // Whether this pool thread is counted in appWorkers (a former UI thread leaving the marker is not).
        [ThreadStatic] static bool runsAppWork;

        /// <summary>The SynchronizationContext of the UI thread: `await` in screen code comes back to it.</summary>
        public static readonly SynchronizationContext Context = new UiSynchronizationContext();

        /// <summary>Errors the app let escape on the UI thread (a phone would show "the app stopped").</summary>
        public static readonly List<Exception> Crashes = new List<Exception>();

        public static bool IsCurrent => Thread.CurrentThread == thread;

        public static void Post(Action work) => PostDelayed(work, 0);

        public static void PostDelayed(Action work, long delayMillis)
        {
            lock (gate)
            {
                long due = clock.ElapsedMilliseconds + Math.Max(0, delayMillis);
                int at = queue.FindIndex(q => q.due > due);
                queue.Insert(at < 0 ? queue.Count : at, (due, work));
                Monitor.PulseAll(gate);
            }
        }

        /// <summary>Runs the work now when called on the UI thread, else posts it.</summary>
        public static void Run(Action work)
        {
            if (IsCurrent) work();
            else Post(work);
        }

        // Requests of any other HttpClient (the AWS SDK's ...) count too, through .NET's HTTP diagnostics.
        static UiThread() => DiagnosticListener.AllListeners.Subscribe(new HttpRequests());

        /// <summary>HTTP requests of the app (ModernHttpClient.NativeMessageHandler) count here.</summary>
        public static void RequestStarted() => Interlocked.Increment(ref requestsInFlight);

        public static void RequestEnded()
        {
            Interlocked.Decrement(ref requestsInFlight);
            lock (gate) Monitor.PulseAll(gate);
        }

        /// <summary>Makes the calling thread the UI thread.</summary>
        public static void Attach()
        {
            thread = Thread.CurrentThread;
            // A phone runs the app's background work at once; a test runner may hold the few pool threads a
            // small machine starts with, so enough are kept ready.
            ThreadPool.GetMinThreads(out int workers, out int io);
            if (workers < 16) ThreadPool.SetMinThreads(16, io);
            SynchronizationContext.SetSynchronizationContext(Context);
            appWork.Value = gate;
        }

        /// <summary>
        /// Runs queued work on the calling thread until the app is quiet: nothing queued, no HTTP request in
        /// flight, no pool thread running the app's work, and that for a short settling time.
        /// </summary>
        public static bool RunUntilQuiet(int timeoutMillis = 30000)
        {
            Attach();
            var limit = Stopwatch.StartNew();
            long quietSince = -1;
            while (limit.ElapsedMilliseconds < timeoutMillis)
            {
                Action next = null;
                long wait;
                lock (gate)
                {
                    long now = clock.ElapsedMilliseconds;
                    if (queue.Count > 0 && queue[0].due <= now)
                    {
                        next = queue[0].work;
                        queue.RemoveAt(0);
                    }
                    wait = queue.Count > 0 ? Math.Min(20, queue[0].due - now) : 20;
                }
                if (next != null)
                {
                    Execute(next);
                    quietSince = -1;
                    continue;
                }
                bool idle;
                lock (gate) idle = queue.Count == 0;
                // Work queued on the pool but not started yet (a busy machine may start it late) may be the app's.
                idle = idle && Volatile.Read(ref requestsInFlight) == 0 && Volatile.Read(ref appWorkers) == 0 && ThreadPool.PendingWorkItemCount == 0;
                if (!idle) quietSince = -1;
                else if (quietSince < 0) quietSince = limit.ElapsedMilliseconds;
                else if (limit.ElapsedMilliseconds - quietSince >= 30) return true;
                lock (gate) Monitor.Wait(gate, (int)Math.Max(1, wait));
            }
            return false;
        }

        /// <summary>Runs work of the UI thread; what the app lets escape is kept as a crash (host errors go on).</summary>
        internal static void Execute(Action work)
        {
            try
            {
                work();
            }
            catch (Exception e) when (!(e is HostException))
            {
                Crashes.Add(e);
                Console.Error.WriteLine("app error on the UI thread: " + e);
            }
        }

        /// <summary>Drops queued work (a new process starts with an empty queue).</summary>
        public static void Clear()
        {
            lock (gate) queue.Clear();
            Crashes.Clear();
        }

        sealed class HttpRequests : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
        {
            public void OnNext(DiagnosticListener listener)
            {
                if (listener.Name == "HttpHandlerDiagnosticListener") listener.Subscribe(this, name => name.StartsWith("System.Net.Http.HttpRequestOut"));
            }

            public void OnNext(KeyValuePair<string, object> e)
            {
                    if (e.Key == "System.Net.Http.HttpRequestOut.Start") RequestStarted();
                else if (e.Key == "System.Net.Http.HttpRequestOut.Stop") RequestEnded();
            }

            public void OnCompleted() { }
            public void OnError(Exception error) { }
        }

        sealed class UiSynchronizationContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => UiThread.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsCurrent)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    UiThread.Post(() => { try { d(state); } finally { done.Set(); } });
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
