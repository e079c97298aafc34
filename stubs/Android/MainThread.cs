// Stands in for Android's main (UI) thread and its looper: one dedicated thread with its own
// SynchronizationContext and a work queue. Device.BeginInvokeOnMainThread posts here, the launcher
// runs the activity's OnCreate here, so the app's awaits come back here as they do on a phone.
// Tests and the host use Run/RunAsync to act on the app from this thread, as a user's touch does.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace AndroidStandIn
{
    public static class MainThread
    {
        private static readonly List<Exception> s_errors = new List<Exception>();
        private static Looper s_looper = new Looper();

        /// <summary>The app's process is gone (Android starts each launch in a fresh one): the old main
        /// thread stops and the work still queued for it, its timers included, is dropped.</summary>
        public static void Restart()
        {
            var old = s_looper;
            s_looper = new Looper();
            old.Queue.CompleteAdding();
        }

        /// <summary>Posts to the main thread of the process now running; what was posted for an
        /// earlier one is dropped.</summary>
        internal static Action<Action> CurrentPoster => s_looper.Add;

        /// <summary>How long Run waits for the main thread before it gives up (Android's ANR).</summary>
        public static TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(60);

        public static bool IsMainThread => Thread.CurrentThread == s_looper.Thread;

        /// <summary>Exceptions that escaped work on the main thread (on a phone: a crash).</summary>
        public static IReadOnlyList<Exception> Errors
        {
            get { lock (s_errors) return s_errors.ToArray(); }
        }

        public static event Action<Exception> UnhandledException;

        /// <summary>Queues the action on the main thread and returns at once.</summary>
        public static void Post(Action action)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));
            s_looper.Add(action);
        }

        /// <summary>Runs the action on the main thread and waits for it; its exception is rethrown here.</summary>
        public static void Run(Action action)
        {
            Run<object>(() => { action(); return null; });
        }

        /// <summary>Runs the function on the main thread, waits, and returns its result.</summary>
        public static T Run<T>(Func<T> func)
        {
            if (IsMainThread)
                return func();
            var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() =>
            {
                try { tcs.SetResult(func()); }
                catch (Exception e) { tcs.SetException(e); }
            });
            if (!tcs.Task.Wait(Timeout))
                throw new TimeoutException($"The main thread did not answer within {Timeout.TotalSeconds} s.");
            return tcs.Task.GetAwaiter().GetResult();
        }

        /// <summary>Starts the async function on the main thread (its awaits return there) and returns
        /// a task that ends when it does.</summary>
        public static Task RunAsync(Func<Task> func)
        {
            return RunAsync<object>(async () => { await func(); return null; });
        }

        public static Task<T> RunAsync<T>(Func<Task<T>> func)
        {
            var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(async () =>
            {
                try { tcs.SetResult(await func()); }
                catch (Exception e) { tcs.SetException(e); }
            });
            return tcs.Task;
        }

        /// <summary>Checks the condition on the main thread every 20 ms until it holds or the time is up.
        /// Not for use on the main thread itself.</summary>
        public static bool WaitUntil(Func<bool> condition, TimeSpan timeout)
        {
            if (IsMainThread)
                throw new InvalidOperationException("WaitUntil would block the main thread it waits on.");
            var end = DateTime.UtcNow + timeout;
            while (true)
            {
                if (Run(condition))
                    return true;
                if (DateTime.UtcNow >= end)
                    return false;
                Thread.Sleep(20);
            }
        }

        private sealed class Looper
        {
            public readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();
            public readonly Thread Thread;

            public Looper()
            {
                Thread = new Thread(Loop) { IsBackground = true, Name = "main" };
                Thread.Start();
            }

            public void Add(Action action)
            {
                try { Queue.Add(action); }
                catch (InvalidOperationException) { }
            }

            private void Loop()
            {
                SynchronizationContext.SetSynchronizationContext(new MainContext(this));
                foreach (var action in Queue.GetConsumingEnumerable())
                {
                    if (Queue.IsAddingCompleted)
                        return;
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        lock (s_errors)
                            s_errors.Add(e);
                        Console.Error.WriteLine("[main thread] unhandled: " + e);
                        try { UnhandledException?.Invoke(e); } catch { }
                    }
                }
            }
        }

        private sealed class MainContext : SynchronizationContext
        {
            private readonly Looper _looper;

            public MainContext(Looper looper) => _looper = looper;

            public override void Post(SendOrPostCallback d, object state) => _looper.Add(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => Run(() => d(state));

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
